/*
 * Exception for a tenant missing from the database; its message is fixed and its constructor is
 * internal to this assembly.
 */
using System;

namespace EVREREN.SecurID.DataAccess.Exceptions
{
    public class TenantNotFoundException : Exception
    {
        internal const string TenantNotFoundExceptionMessage = "Tenant was not found in database.";

        internal TenantNotFoundException() : base(TenantNotFoundExceptionMessage)
        {
        }
    }
}
