/*
 * Decodes the payload of an Ok device-status response into display strings, after checking the
 * message's function ID, modifier and status. The payload is read in sequence as a fixed 204-byte
 * layout: a 32-bit protocol version, five fixed-width text or binary fields, a 16-byte serial and
 * a 32-bit token state. Text fields are cut at their first zero byte, binary fields become
 * uppercase hex, and a provisioned-pending state is folded into provisioned.
 */
using System;
using System.IO;
using System.Text;

namespace EVREREN.SecurID.Hardware.DS100
{
    internal class GetDeviceStatusResponse
    {
        public string ProtocolVersion { get; }
        public string HwVersion { get; }
        public string ChipId { get; }
        public string BtldrDrVersion { get; }
        public string FwVersion { get; }
        public string FwHash { get; }
        public string TokenTime { get; }
        public string TokenSerialNumber { get; }

        public DS100TokenState TokenState { get; }

        public GetDeviceStatusResponse(TokenMessage tokenMessage)
        {
            if (tokenMessage == null)
            {
                throw new ArgumentNullException("tokenMessage");
            }

            if (tokenMessage.FunctionId != FunctionId.GetDeviceStatus)
            {
                throw new ArgumentException("FunctionId is not GetDeviceStatus", "tokenMessage");
            }

            if (tokenMessage.Mod != Modifier.Response)
            {
                throw new ArgumentException("Mod is not Response", "tokenMessage");
            }

            if (tokenMessage.Status != Status.Ok)
            {
                throw new ArgumentException("Status is not Ok", "tokenMessage");
            }

            // BinaryReader reads integers little-endian, unlike the big-endian header fields of
            // TokenMessage; a payload too short for a ReadUInt32 throws EndOfStreamException,
            // while a short ReadBytes just returns fewer bytes.
            using (var reader = new BinaryReader(new MemoryStream(tokenMessage.Value)))
            {
                var protoVersion = reader.ReadUInt32();
                // Zero-pads to at least three digits: 2 becomes "002".
                ProtocolVersion = protoVersion.ToString("D3");

                var hwVersion = reader.ReadBytes(32);
                HwVersion = AsciiBytesToString(hwVersion);

                var chipId = reader.ReadBytes(36);
                ChipId = AsciiBytesToString(chipId);

                var btldrDrVersion = reader.ReadBytes(32);
                BtldrDrVersion = AsciiBytesToString(btldrDrVersion);
                
                var fwVersion = reader.ReadBytes(32);
                FwVersion = AsciiBytesToString(fwVersion);

                var fwHash = reader.ReadBytes(32);
                // Kept as uppercase hex rather than text: 32 bytes give 64 characters.
                FwHash = Convert.ToHexString(fwHash);

                var tokenTime = reader.ReadBytes(16);
                TokenTime = Convert.ToHexString(tokenTime);

                var tokenSerialNumber = reader.ReadBytes(16);
                TokenSerialNumber = AsciiBytesToString(tokenSerialNumber);

                var tokenState = reader.ReadUInt32();
                TokenState = (DS100TokenState)tokenState;

                if (TokenState == DS100TokenState.ProvisionedPending)
                {
                    // A token in Provisioned Pending State is still provisioned, so we treat it as Provisioned for simplicity
                    TokenState = DS100TokenState.Provisioned;
                }
            }
        }

        /// <summary>
        /// Stops at the first zero byte, so 0x41 0x42 0x00 0x43 gives "AB"; each byte maps straight
        /// to the char with the same code, so values above 0x7F come out as Latin-1 characters.
        /// </summary>
        private static string AsciiBytesToString(byte[] bytes)
        {
            StringBuilder sb = new StringBuilder();

            foreach (var b in bytes)
            {
                if (b == 0)
                {
                    break;
                }

                sb.Append((char)b);
            }

            return sb.ToString();
        }
    }
}
