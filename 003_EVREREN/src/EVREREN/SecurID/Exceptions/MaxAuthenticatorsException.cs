/*
 * Exception with a fixed message saying the maximum authenticator limit has been reached; it takes
 * no arguments.
 */
using System;

namespace EVREREN.SecurID.Exceptions
{
    class MaxAuthenticatorsException : Exception
    {
        internal const string MaxAuthenticatorsExceptionExceptionMessage = "The maximum authenticator limit has been reached.";
        public MaxAuthenticatorsException()
            : base(MaxAuthenticatorsExceptionExceptionMessage)
        {
        }
    }
}
