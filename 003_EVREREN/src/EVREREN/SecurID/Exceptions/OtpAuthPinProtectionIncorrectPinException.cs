/*
 * Exception with a fixed message saying the supplied OtpAuthPinProtection PIN is incorrect; it
 * takes no arguments.
 */
using System;

namespace EVREREN.SecurID.Exceptions
{
    class OtpAuthPinProtectionIncorrectPinException : Exception
    {
        internal const string OtpAuthPinProtectionIncorrectPinExceptionMessage = "The OtpAuthPinProtectionPin is incorrect.";
        public OtpAuthPinProtectionIncorrectPinException()
            : base(OtpAuthPinProtectionIncorrectPinExceptionMessage)
        {
        }
    }
}
