/*
 * Exception with a fixed message saying an invalid auth method was given for an authenticator; the
 * text is an internal constant.
 */
using System;

namespace EVREREN.SecurID.Exceptions
{
    class UpdateAuthenticatorInvalidAuthMethodException : Exception
    {
        internal const string UpdateAuthenticatorInvalidAuthMethodExceptionMessage = "Invalid auth method specified for an authenticator.";
        public UpdateAuthenticatorInvalidAuthMethodException()
            : base(UpdateAuthenticatorInvalidAuthMethodExceptionMessage)
        {
        }
    }
}
