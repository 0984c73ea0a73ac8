/*
 * Exception with a fixed message saying an unprotected OtpAuthMethod does not require an
 * OtpAuthPinProtection token; the text is an internal constant.
 */
using System;

namespace EVREREN.SecurID.Exceptions
{
    class OtpAuthPinProtectionTokenNotRequiredException : Exception
    {
        internal const string OtpAuthPinProtectionTokenNotRequiredExceptionMessage = "The OtpAuthMethod is not protected and does not require an OtpAuthPinProtectionToken.";
        public OtpAuthPinProtectionTokenNotRequiredException()
            : base(OtpAuthPinProtectionTokenNotRequiredExceptionMessage)
        {
        }
    }
}
