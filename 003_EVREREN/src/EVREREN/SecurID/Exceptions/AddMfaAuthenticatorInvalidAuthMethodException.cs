/*
 * Exception thrown with a fixed message when an MFA authenticator is added with an invalid auth
 * method; it carries no other data.
 */
using System;

namespace EVREREN.SecurID.Exceptions
{
    class AddMfaAuthenticatorInvalidAuthMethodException : Exception
    {
        internal const string AddMfaAuthenticatorInvalidAuthMethodExceptionMessage = "Invalid auth method specified for an MFA authenticator.";
        public AddMfaAuthenticatorInvalidAuthMethodException()
            : base(AddMfaAuthenticatorInvalidAuthMethodExceptionMessage)
        {
        }
    }
}
