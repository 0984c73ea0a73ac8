/*
 * Exception with a fixed message saying an instance of the given AuthMethod subclass already
 * exists; its constructor takes no arguments.
 */
using System;

namespace EVREREN.SecurID.Exceptions
{
    class AuthMethodSubtypeAlreadyExistsException : Exception
    {
        internal const string AuthMethodSubtypeAlreadyExistsExceptionMessage = "An instance of the specified AuthMethod subclass already exists.";
        public AuthMethodSubtypeAlreadyExistsException()
            : base(AuthMethodSubtypeAlreadyExistsExceptionMessage)
        {
        }
    }
}
