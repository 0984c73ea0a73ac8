/*
 * Exception with a fixed message saying OtpAuthPasswordProtection is not configured; the text is
 * an internal constant passed to the base Exception.
 */
using System;

namespace EVREREN.SecurID.Exceptions
{
    class OtpAuthPasswordProtectionNotConfiguredException : Exception
    {
        internal const string OtpAuthPasswordProtectionNotConfiguredExceptionMessage = "OtpAuthPasswordProtection is not configured.";
        public OtpAuthPasswordProtectionNotConfiguredException()
            : base(OtpAuthPasswordProtectionNotConfiguredExceptionMessage)
        {
        }
    }
}
