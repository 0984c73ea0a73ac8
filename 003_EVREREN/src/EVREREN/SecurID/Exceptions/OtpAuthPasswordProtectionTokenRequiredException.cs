/*
 * Exception with a fixed message saying a protected OtpAuthMethod requires an
 * OtpAuthPasswordProtection token; the text is an internal constant.
 */
using System;

namespace EVREREN.SecurID.Exceptions
{
    class OtpAuthPasswordProtectionTokenRequiredException : Exception
    {
        internal const string OtpAuthPasswordProtectionTokenRequiredExceptionMessage = "The OtpAuthMethod is protected and requires an OtpAuthPasswordProtectionToken.";
        public OtpAuthPasswordProtectionTokenRequiredException()
            : base(OtpAuthPasswordProtectionTokenRequiredExceptionMessage)
        {
        }
    }
}
