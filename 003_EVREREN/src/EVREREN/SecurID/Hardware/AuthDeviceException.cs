using System;

namespace EVREREN.SecurID.Hardware
{
    /// <summary>
    /// A nonzero ErrorCode of a pipe response: positive for CTAP, negative for the FIDO library,
    /// -999 for an unexpected failure, or a DS100.Status.
    /// </summary>
    internal class AuthDeviceException : Exception
    {
        public int ErrorCode { get; }

        internal AuthDeviceException(int errorCode) : base($"Auth device error code {errorCode}")
        {
            ErrorCode = errorCode;
        }
    }
}
