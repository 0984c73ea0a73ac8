/*
 * Exception with a fixed message saying OtpAuthPasswordProtection is already configured; the text
 * lives in an internal constant for reuse.
 */
using System;

namespace EVREREN.SecurID.Exceptions
{
    class OtpAuthPasswordProtectionAlreadyConfiguredException : Exception
    {
        internal const string OtpAuthPasswordProtectionAlreadyConfiguredExceptionMessage = "OtpAuthPasswordProtection is already configured.";
        public OtpAuthPasswordProtectionAlreadyConfiguredException()
            : base(OtpAuthPasswordProtectionAlreadyConfiguredExceptionMessage)
        {
        }
    }
}
