/*
 * Exception with a fixed message saying OtpAuthPinProtection is already configured; the
 * constructor passes that text to the base Exception.
 */
using System;

namespace EVREREN.SecurID.Exceptions
{
    class OtpAuthPinProtectionAlreadyConfiguredException : Exception
    {
        internal const string OtpAuthPinProtectionAlreadyConfiguredExceptionMessage = "OtpAuthPinProtection is already configured.";
        public OtpAuthPinProtectionAlreadyConfiguredException()
            : base(OtpAuthPinProtectionAlreadyConfiguredExceptionMessage)
        {
        }
    }
}
