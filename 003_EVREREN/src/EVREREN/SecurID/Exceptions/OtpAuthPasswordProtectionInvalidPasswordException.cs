/*
 * Exception with a fixed message saying the OtpAuthPasswordProtection password does not meet
 * requirements; it takes no arguments and carries no details.
 */
using System;

namespace EVREREN.SecurID.Exceptions
{
    class OtpAuthPasswordProtectionInvalidPasswordException : Exception
    {
        internal const string OtpAuthPasswordProtectionInvalidPasswordExceptionMessage = "The OtpAuthPasswordProtectionPassword does not meet requirements.";
        public OtpAuthPasswordProtectionInvalidPasswordException()
            : base(OtpAuthPasswordProtectionInvalidPasswordExceptionMessage)
        {
        }
    }
}
