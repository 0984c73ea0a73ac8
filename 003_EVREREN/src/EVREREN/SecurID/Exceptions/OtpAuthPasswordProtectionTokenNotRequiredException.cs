/*
 * Exception with a fixed message saying an unprotected OtpAuthMethod does not require an
 * OtpAuthPasswordProtection token; the constructor takes no arguments.
 */
using System;

namespace EVREREN.SecurID.Exceptions
{
    class OtpAuthPasswordProtectionTokenNotRequiredException : Exception
    {
        internal const string OtpAuthPasswordProtectionTokenNotRequiredExceptionMessage = "The OtpAuthMethod is not protected and does not require an OtpAuthPasswordProtectionToken.";
        public OtpAuthPasswordProtectionTokenNotRequiredException()
            : base(OtpAuthPasswordProtectionTokenNotRequiredExceptionMessage)
        {
        }
    }
}
