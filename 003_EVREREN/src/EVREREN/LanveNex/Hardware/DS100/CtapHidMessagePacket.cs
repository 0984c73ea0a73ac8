/*
 * Builds, parses and serializes single 64-byte packets of a CTAPHID-style framing layer. Each
 * packet carries a 4-byte channel ID followed by one of two headers: an initialization header (a
 * command with its top bit set, then a big-endian 16-bit byte count) or a continuation header (a
 * sequence byte with the top bit clear). Two constructors build each kind from parts, and a third
 * decodes raw bytes by testing that top bit. GetBytes writes the same layout back, so a parsed
 * packet reserializes to its input. Payload buffers are always the full fixed size, so the byte
 * count, not Data.Length, tells how much is real.
 */
using System;

namespace EVREREN.SecurID.Hardware.DS100
{
    /// <summary>
    /// A class representing the Ctap Hid Message Packet framing protocol layer (Packet level)
    /// </summary>
    internal class CtapHidMessagePacket
    {
        /// <summary>
        /// Every packet of either kind is exactly this many bytes on the wire; the byte-array
        /// constructor rejects any other length.
        /// </summary>
        public const int PacketSize = 64;
        /// <summary>
        /// 57 bytes: 64 minus the 4-byte channel ID, the command byte and the two byte-count bytes.
        /// </summary>
        public const int InitializationPacketDataSize = PacketSize - 4 - sizeof(byte) - sizeof(ushort);
        /// <summary>
        /// 59 bytes: 64 minus the channel ID and the single sequence byte.
        /// </summary>
        public const int ContinuationPacketDataSize = PacketSize - 4 - sizeof(byte);

        public CtapHidMessagePacketType PacketType { get; }

        /// <summary>
        /// Always a fresh 4-byte array filled by copying, so later changes to the caller's span or
        /// array do not alter the packet.
        /// </summary>
        public byte[] Cid {get;}

        private byte _cmd;

        /// <summary>
        /// High and low bytes of the byte count, kept exactly as given so GetBytes can write them
        /// back unchanged.
        /// </summary>
        private byte _bCntH;

        private byte _bCntL;

        /// <summary>
        /// The byte count assembled big-endian from _bCntH and _bCntL; set only for initialization
        /// packets.
        /// </summary>
        private ushort _bCnt;


        private byte _seq;

        /// <summary>
        /// Cmd and BCnt exist only on initialization packets and Seq only on continuation packets;
        /// reading the wrong one throws instead of returning a zero default.
        /// </summary>
        public byte Cmd {
            get
            {
                if (PacketType == CtapHidMessagePacketType.ContinuationPacket)
                { throw new Exception("Property not available because this is a continuation packet"); }

                return _cmd;
            }
        }

        public ushort BCnt
        {
            get
            {
                if (PacketType == CtapHidMessagePacketType.ContinuationPacket)
                { throw new Exception("Property not available because this is a continuation packet"); }

                return _bCnt;
            }
        }

        public byte Seq
        {
            get
            {
                if (PacketType == CtapHidMessagePacketType.InitializationPacket)
                { throw new Exception("Property not available because this is an initialization packet"); }

                return _seq;
            }
        }

        /// <summary>
        /// Always the full 57 or 59 bytes for the packet kind, zero-padded past whatever the caller
        /// supplied, so trailing padding cannot be told apart from payload here.
        /// </summary>
        public byte[] Data { get; }


        #region Constructors
        /// <summary>
        /// Builds an initialization packet; empty data is allowed here, unlike in the continuation
        /// constructor.
        /// </summary>
        public CtapHidMessagePacket(Span<byte> cid, byte cmd, byte bCntH, byte bCntL, Span<byte> data)
        {
            if (cid == null)
            {
                throw new ArgumentNullException("cid");
            }

            if (cid.Length != 4)
            { throw new ArgumentException("Length must be 4", "cid"); }

            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            if (data.Length > InitializationPacketDataSize)
            {
                throw new ArgumentException($"Length cannot be greater than {InitializationPacketDataSize}", "data");
            }

            PacketType = CtapHidMessagePacketType.InitializationPacket;

            Cid = new byte[4];
            cid.CopyTo(Cid);

            _cmd = cmd;
            _bCntH = bCntH;
            _bCntL = bCntL;

            // BitConverter reads in platform order, so the bytes are arranged to give a big-endian
            // result either way: H=0x01, L=0x02 gives 0x0102 = 258.
            byte[] bCntBytes;
            if (BitConverter.IsLittleEndian)
            {
                bCntBytes = new byte[] { _bCntL, _bCntH };
            }
            else
            {
                bCntBytes = new byte[] { _bCntH, _bCntL };
            }

            _bCnt = BitConverter.ToUInt16(bCntBytes);

            Data = new byte[InitializationPacketDataSize];
            data.CopyTo(Data);
        }

        /// <summary>
        /// Builds a continuation packet from 1 to 59 data bytes; seq should stay below 0x80,
        /// because the byte-array constructor reads a set top bit as an initialization packet.
        /// </summary>
        public CtapHidMessagePacket(Span<byte> cid, byte seq, Span<byte> data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            if (data.Length == 0)
            {
                throw new ArgumentException("data length cannot be 0", "data");
            }

            if (data.Length > ContinuationPacketDataSize)
            {
                throw new ArgumentException($"data length cannot be greater than {ContinuationPacketDataSize}", "data");
            }

            PacketType = CtapHidMessagePacketType.ContinuationPacket;

            Cid = new byte[4];
            cid.CopyTo(Cid);

            _seq = seq;

            Data = new byte[ContinuationPacketDataSize];
            data.CopyTo(Data);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CtapHidMessagePacket"/> class from a raw byte array
        /// </summary>
        /// <param name="bytes"></param>
        public CtapHidMessagePacket(byte[] bytes)
        {
            if (bytes.Length != PacketSize)
            {
                throw new ArgumentException($"Length must be {PacketSize}", "bytes");
            }

            int offset = 0;

            // CID
            Cid = new byte[4];
            Array.Copy(bytes, offset, Cid, 0, 4);
            offset += 4;

            // Check if it is a continuation packet or an initialization packet
            // 0 is continuation packet, 1 is initialization packet
            byte packetTypeAndCmdOrSeq = bytes[offset++];
            // The top bit of byte 4 picks the kind: 0x86 is an initialization packet with command
            // 0x06, while 0x05 is continuation sequence 5.
            if ((packetTypeAndCmdOrSeq & 0x80) != 0)
            {
                PacketType = CtapHidMessagePacketType.InitializationPacket;

                // XOR with 0x80 clears the flag bit, which is known to be set in this branch,
                // leaving the 7-bit command.
                _cmd = (byte)(packetTypeAndCmdOrSeq ^ 0x80);
                _bCntH = bytes[offset++];
                _bCntL = bytes[offset++];

                byte[] bCntBytes;
                if (BitConverter.IsLittleEndian)
                {
                    bCntBytes = new byte[] { _bCntL, _bCntH };
                }
                else
                {
                    bCntBytes = new byte[] { _bCntH, _bCntL };
                }

                _bCnt = BitConverter.ToUInt16(bCntBytes);

                Data = new byte[InitializationPacketDataSize];
                // Copies all remaining 57 bytes regardless of BCnt, so BCnt is what tells how many
                // of them are payload.
                Array.Copy(bytes, offset, Data, 0, InitializationPacketDataSize);
            }
            else
            {
                PacketType = CtapHidMessagePacketType.ContinuationPacket;

                _seq = packetTypeAndCmdOrSeq;

                Data = new byte[ContinuationPacketDataSize];
                Array.Copy(bytes, offset, Data, 0, ContinuationPacketDataSize);
            }
        }
        #endregion

        /// <summary>
        /// Lays out the 64 bytes in the same order the byte-array constructor reads them; Data
        /// fills the rest exactly (4+1+2+57 or 4+1+59).
        /// </summary>
        public byte[] GetBytes()
        {
            var bytes = new byte[PacketSize];

            int offset = 0;

            Array.Copy(Cid, 0, bytes, offset, 4);
            offset += 4;

            if (PacketType == CtapHidMessagePacketType.InitializationPacket)
            {
                // Restores the flag bit that the parser strips; reading Cmd cannot throw here
                // because this branch has already checked the packet type.
                bytes[offset++] = (byte)(Cmd | 0x80);
                bytes[offset++] = _bCntH;
                bytes[offset++] = _bCntL;
                Array.Copy(Data, 0, bytes, offset, Data.Length);
            }
            else
            {
                bytes[offset++] = Seq;
                Array.Copy(Data, 0, bytes, offset, Data.Length);
            }

            return bytes;
        }
    }

    /// <summary>
    /// Exception type for malformed packets, carrying only a message.
    /// </summary>
    internal class CtapHidMessagePacketMalformedException : Exception
    {
        internal CtapHidMessagePacketMalformedException(string message) : base(message) { }
    }

}
