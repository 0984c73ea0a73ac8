/*
 * Exception with a fixed message saying a protected OtpAuthMethod requires an OtpAuthPinProtection
 * token; it passes that text to the base Exception.
 */
using System;

namespace EVREREN.SecurID.Exceptions
{
    class OtpAuthPinProtectionTokenRequiredException : Exception
    {
        internal const string OtpAuthPinProtectionTokenRequiredExceptionMessage = "The OtpAuthMethod is protected and requires an OtpAuthPinProtectionToken.";
        public OtpAuthPinProtectionTokenRequiredException()
            : base(OtpAuthPinProtectionTokenRequiredExceptionMessage)
        {
        }
    }
}
