/*
 * Exception with a fixed message saying an invalid update request was given for an authenticator;
 * the constructor passes that text to the base Exception.
 */
using System;

namespace EVREREN.SecurID.Exceptions
{
    class UpdateAuthenticatorInvalidUpdateRequestException : Exception
    {
        internal const string UpdateAuthenticatorInvalidUpdateRequestExceptionMessage = "Invalid update request specified for an authenticator.";
        public UpdateAuthenticatorInvalidUpdateRequestException()
            : base(UpdateAuthenticatorInvalidUpdateRequestExceptionMessage)
        {
        }
    }
}
