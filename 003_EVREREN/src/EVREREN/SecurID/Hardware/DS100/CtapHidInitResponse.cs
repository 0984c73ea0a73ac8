/*
 * Parses the reply to a CTAPHID_INIT request into its fields. The constructor accepts only a
 * message of exactly one packet whose command is CTAPHID_INIT and whose byte count is 17. Anything
 * else throws ArgumentNullException or ArgumentException. The fields are then copied from fixed
 * offsets in that packet's data.
 */
using System;

namespace EVREREN.SecurID.Hardware.DS100
{
    class CtapHidInitResponse
    {
        public byte[] Nonce { get; }
        public byte[] Cid { get; }
        public byte ProtocolVersion { get; }
        public byte MajorDeviceVersionNumber { get; }
        public byte MinorDeviceVersionNumber { get; }
        public byte BuildDeviceVersionNumber { get; }
        public byte CapabilitiesFlags { get; }

        internal CtapHidInitResponse(CtapHidMessage ctapHidMessage)
        {
            if (ctapHidMessage == null)
            {
                throw new ArgumentNullException(nameof(ctapHidMessage));
            }

            if (ctapHidMessage.Packets == null || ctapHidMessage.Packets.Length != 1)
            {
                throw new ArgumentException("Invalid response - must contain a single packet", "ctapHidMessage");
            }

            CtapHidMessagePacket packet = ctapHidMessage.Packets[0];

            if (packet.Cmd != (byte)CtapHidCommand.CTAPHID_INIT)
            {
                throw new ArgumentException("Invalid response - command must be CTAPHID_INIT", "ctapHidMessage");
            }

            // 17 is 8 nonce bytes, plus 4 channel id bytes, plus the 5 single-byte fields read
            // below.
            if (packet.BCnt != 17)
            {
                throw new ArgumentException("Invalid response - data length be 17 bytes", "ctapHidMessage");
            }

            // Offsets are nonce 0–7, CID 8–11, then version and capability bytes at 12–16.
            Nonce = new byte[8];
            Array.Copy(packet.Data, 0, Nonce, 0, 8);

            Cid = new byte[4];
            Array.Copy(packet.Data, 8, Cid, 0, 4);

            ProtocolVersion = packet.Data[12];
            MajorDeviceVersionNumber = packet.Data[13];
            MinorDeviceVersionNumber = packet.Data[14];
            BuildDeviceVersionNumber = packet.Data[15];
            CapabilitiesFlags = packet.Data[16];
        }
    }
}
