/*
 * Validates that a token message is an Ok response to a get-OTP-credential request and exposes its
 * value bytes as the credential without parsing them. A wrong function ID, modifier or status
 * throws ArgumentException.
 */
using System;

namespace EVREREN.SecurID.Hardware.DS100
{
    internal class GetOtpCredResponse
    {
        public byte[] OtpCredBytes { get; }

        public GetOtpCredResponse(TokenMessage tokenMessage)
        {
            if (tokenMessage == null)
            {
                throw new ArgumentNullException("tokenMessage");
            }

            if (tokenMessage.FunctionId != FunctionId.GetOtpCred)
            {
                throw new ArgumentException("FunctionId is not GetOtpCred", "tokenMessage");
            }

            if (tokenMessage.Mod != Modifier.Response)
            {
                throw new ArgumentException("Mod is not Response", "tokenMessage");
            }

            if (tokenMessage.Status != Status.Ok)
            {
                throw new ArgumentException("Status is not Ok", "tokenMessage");
            }

            // Shares the message's array instead of copying it.
            OtpCredBytes = tokenMessage.Value;
        }
    }
}
