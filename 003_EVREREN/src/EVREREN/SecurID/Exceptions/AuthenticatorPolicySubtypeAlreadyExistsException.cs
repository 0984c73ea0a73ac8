/*
 * Exception with a fixed message saying an instance of the AuthenticatorPolicy subtype already
 * exists; the message is kept in an internal constant.
 */
using System;

namespace EVREREN.SecurID.Exceptions
{
    class AuthenticatorPolicySubtypeAlreadyExistsException : Exception
    {
        internal const string AuthenticatorPolicySubtypeAlreadyExistsExceptionMessage = "An instance of the AuthenticatorPolicy subtype already exists.";
        public AuthenticatorPolicySubtypeAlreadyExistsException()
            : base(AuthenticatorPolicySubtypeAlreadyExistsExceptionMessage)
        {
        }
    }
}
