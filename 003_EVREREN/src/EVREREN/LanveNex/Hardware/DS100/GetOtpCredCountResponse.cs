/*
 * Accepts a token message only as an Ok response to a get-OTP-credential-count request, throwing
 * ArgumentException on any mismatch of function ID, modifier or status. It hands back the value
 * bytes without interpreting them.
 */
using System;

namespace EVREREN.SecurID.Hardware.DS100
{
    internal class GetOtpCredCountResponse
    {
        public byte[] OtpCredCountBytes { get; }

        public GetOtpCredCountResponse(TokenMessage tokenMessage)
        {
            if (tokenMessage == null)
            {
                throw new ArgumentNullException("tokenMessage");
            }

            if (tokenMessage.FunctionId != FunctionId.GetOtpCredCount)
            {
                throw new ArgumentException("FunctionId is not GetOtpCredCount", "tokenMessage");
            }

            if (tokenMessage.Mod != Modifier.Response)
            {
                throw new ArgumentException("Mod is not Response", "tokenMessage");
            }

            if (tokenMessage.Status != Status.Ok)
            {
                throw new ArgumentException("Status is not Ok", "tokenMessage");
            }

            // The raw bytes are not decoded into a number here, and the message's array is shared,
            // not copied.
            OtpCredCountBytes = tokenMessage.Value;
        }
    }
}
