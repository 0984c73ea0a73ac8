/*
 * Exception with a fixed message saying the OtpAuthPinProtection PIN does not meet requirements;
 * the text is an internal constant.
 */
using System;

namespace EVREREN.SecurID.Exceptions
{
    class OtpAuthPinProtectionInvalidPinException : Exception
    {
        internal const string OtpAuthPinProtectionInvalidPinExceptionMessage = "The OtpAuthPinProtectionPin does not meet requirements.";
        public OtpAuthPinProtectionInvalidPinException()
            : base(OtpAuthPinProtectionInvalidPinExceptionMessage)
        {
        }
    }
}
