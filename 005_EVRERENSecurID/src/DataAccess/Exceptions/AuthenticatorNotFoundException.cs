/*
 * Exception for an authenticator missing from the database; it always carries one fixed message,
 * and its constructor is internal to this assembly.
 */
using System;

namespace EVREREN.SecurID.DataAccess.Exceptions
{
    public class AuthenticatorNotFoundException : Exception
    {
        internal const string AuthenticatorNotFoundExceptionMessage = "Authenticator was not found in database.";

        internal AuthenticatorNotFoundException() : base(AuthenticatorNotFoundExceptionMessage)
        {
        }
    }
}
