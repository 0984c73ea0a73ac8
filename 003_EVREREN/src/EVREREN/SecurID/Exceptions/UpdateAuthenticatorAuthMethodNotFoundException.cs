/*
 * Exception with a fixed message saying no instance of the given AuthMethod subclass was found
 * during an authenticator update; it takes no arguments.
 */
using System;

namespace EVREREN.SecurID.Exceptions
{
    class UpdateAuthenticatorAuthMethodNotFoundException : Exception
    {
        internal const string UpdateAuthenticatorAuthMethodNotFoundExceptionMessage = "An instance of the specified AuthMethod subclass was not found.";
        public UpdateAuthenticatorAuthMethodNotFoundException()
            : base(UpdateAuthenticatorAuthMethodNotFoundExceptionMessage)
        {
        }
    }
}
