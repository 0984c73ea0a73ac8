/*
 * Exception with a fixed message saying the OtpAuthPasswordProtection token is expired or invalid;
 * it carries no data beyond that message.
 */
using System;

namespace EVREREN.SecurID.Exceptions
{
    class OtpAuthPasswordProtectionTokenInvalidException : Exception
    {
        internal const string OtpAuthPasswordProtectionTokenInvalidExceptionMessage = "The OtpAuthPasswordProtectionToken is expired or invalid.";
        public OtpAuthPasswordProtectionTokenInvalidException()
            : base(OtpAuthPasswordProtectionTokenInvalidExceptionMessage)
        {
        }
    }
}
