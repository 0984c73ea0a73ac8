/*
 * Exception with a fixed message saying the supplied OtpAuthPasswordProtection password is
 * incorrect; the constructor passes that text to the base Exception.
 */
using System;

namespace EVREREN.SecurID.Exceptions
{
    class OtpAuthPasswordProtectionIncorrectPasswordException : Exception
    {
        internal const string OtpAuthPasswordProtectionIncorrectPasswordExceptionMessage = "The OtpAuthPasswordProtectionPassword is incorrect.";
        public OtpAuthPasswordProtectionIncorrectPasswordException()
            : base(OtpAuthPasswordProtectionIncorrectPasswordExceptionMessage)
        {
        }
    }
}
