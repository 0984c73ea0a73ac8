/*
 * Exception for a user account missing from the database; it carries one fixed message and its
 * constructor is internal to this assembly.
 */
using System;

namespace EVREREN.SecurID.DataAccess.Exceptions
{
    public class UserAccountNotFoundException : Exception
    {
        internal const string UserAccountNotFoundExceptionMessage = "User Account was not found in database.";

        internal UserAccountNotFoundException() : base(UserAccountNotFoundExceptionMessage)
        {
        }
    }
}
