/*
 * Exception with a fixed message saying OtpAuthPinProtection is not configured; it carries no data
 * beyond that message.
 */
using System;

namespace EVREREN.SecurID.Exceptions
{
    class OtpAuthPinProtectionNotConfiguredException : Exception
    {
        internal const string OtpAuthPinProtectionNotConfiguredExceptionMessage = "OtpAuthPinProtection is not configured.";
        public OtpAuthPinProtectionNotConfiguredException()
            : base(OtpAuthPinProtectionNotConfiguredExceptionMessage)
        {
        }
    }
}
