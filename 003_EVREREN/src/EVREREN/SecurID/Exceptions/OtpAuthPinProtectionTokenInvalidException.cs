/*
 * Exception with a fixed message saying the OtpAuthPinProtection token is expired or invalid; the
 * constructor takes no arguments.
 */
using System;

namespace EVREREN.SecurID.Exceptions
{
    class OtpAuthPinProtectionTokenInvalidException : Exception
    {
        internal const string OtpAuthPinProtectionTokenInvalidExceptionMessage = "The OtpAuthPinProtectionToken is expired or invalid.";
        public OtpAuthPinProtectionTokenInvalidException()
            : base(OtpAuthPinProtectionTokenInvalidExceptionMessage)
        {
        }
    }
}
