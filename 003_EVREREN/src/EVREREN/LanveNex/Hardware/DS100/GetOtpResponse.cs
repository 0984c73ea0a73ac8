/*
 * Turns an Ok get-OTP response into the code string, after checking its function ID, modifier and
 * status and throwing ArgumentException on any mismatch.
 */
using System;
using System.IO;

namespace EVREREN.SecurID.Hardware.DS100
{
    internal class GetOtpResponse
    {
        public string Otp { get; private set; }

        #region Constructors
        public GetOtpResponse(TokenMessage tokenMessage)
        {
            if (tokenMessage == null)
            {
                throw new ArgumentNullException("tokenMessage");
            }

            if (tokenMessage.FunctionId != FunctionId.GetOtp)
            {
                throw new ArgumentException("FunctionId is not GetOtp", "tokenMessage");
            }

            if (tokenMessage.Mod != Modifier.Response)
            {
                throw new ArgumentException("Mod is not Response", "tokenMessage");
            }

            if (tokenMessage.Status != Status.Ok)
            {
                throw new ArgumentException("Status is not Ok", "tokenMessage");
            }

            // Only the first four payload bytes are read, as a little-endian unsigned integer;
            // fewer than four throw EndOfStreamException, and any extra bytes are ignored.
            using (var reader = new BinaryReader(new MemoryStream(tokenMessage.Value)))
            {
                var codeNumber = reader.ReadUInt32();
                // Pads to at least six digits: 12345 becomes "012345", while 1234567 keeps all
                // seven.
                Otp = $"{codeNumber:000000}";
            }
        }

        #endregion
    }
}
