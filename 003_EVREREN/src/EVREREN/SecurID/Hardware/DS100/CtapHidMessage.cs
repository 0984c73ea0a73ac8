/*
 * Splits an outgoing payload into CTAPHID packets and joins incoming packets back into a payload.
 * The first constructor cuts a byte array into one initialization packet, which carries the total
 * length, followed by numbered continuation packets. The second constructor accepts already-parsed
 * packets and checks their types, channel id and sequence numbers. ReadCtapHidMessage pulls HID
 * reports from a caller-supplied function until the byte count announced in the first packet is
 * covered, then builds the message through the second constructor. GetPayloadData rejoins the data
 * to that length, and GetTokenMessage wraps it for CTAPHID_MSG messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVREREN.SecurID.Hardware.DS100
{
    class CtapHidMessage
    {
        public CtapHidMessagePacket[] Packets { get; }

        /// <summary>
        /// Reads only the first packet, so it relies on both constructors leaving at least one
        /// packet in Packets.
        /// </summary>
        public bool ContainsDS100TokenMessage { get { return Packets[0].Cmd == (byte)CtapHidCommand.CTAPHID_MSG; } }

        /// <summary>
        /// The cid is passed to every packet, but the command goes only into the first.
        /// Continuation sequence numbers start at 0 and rise by one per packet.
        /// </summary>
        public CtapHidMessage(Span<byte> cid, byte ctapHidCommand, byte[] messageBytes)
        {
            if (messageBytes == null)
            {
                throw new ArgumentNullException(nameof(messageBytes));
            }

            UInt16 totalLen = (UInt16)( messageBytes.Length );

            // The payload length is split big-endian over the two header bytes, so 150 bytes gives
            // 0x00 and 0x96.
            byte bcnt_h = (byte)( ( totalLen >> 8 ) & 0xFF );
            byte bcnt_l = (byte)( totalLen & 0xFF );      // low

            byte continuationPacketNumber = 0;

            //
            // Break messageBytes into packets
            //

            List<CtapHidMessagePacket> ctapHidMessagePackets = new List<CtapHidMessagePacket>();

            int bytesConsumed = 0;

            //
            // First packet consumes up to 57 bytes in the message
            //

            int bytesToUseInFirstPacket = Math.Min(57, messageBytes.Length);
            // 57 is the data room left in a 64-byte initialization report after the 4-byte channel
            // id, the command byte and the 2-byte length. An empty messageBytes still yields this
            // one packet, with no data.
            var data = new Span<byte>(messageBytes, bytesConsumed, bytesToUseInFirstPacket);

            ctapHidMessagePackets.Add(new CtapHidMessagePacket(cid, ctapHidCommand, bcnt_h, bcnt_l, data));

            //
            // Second packet through n are up to 59 bytes per packet
            //
            if (messageBytes.Length > bytesToUseInFirstPacket)
            {
                // Continuation packets spend only the channel id and a sequence byte, leaving 59
                // data bytes each. For example, 150 bytes become 57, then 59 at sequence 0, then
                // 34 at sequence 1.
                var messageLeftToBreakUp = new Span<byte>(messageBytes, bytesToUseInFirstPacket, messageBytes.Length - bytesToUseInFirstPacket);
                bytesConsumed = 0;
                while (true)
                {
                    int bytesLeft = messageLeftToBreakUp.Length - bytesConsumed;
                    int bytesToUseInContinuationPacket = Math.Min(bytesLeft, 59);
                    var dataOfContinuationPacket = messageLeftToBreakUp.Slice(bytesConsumed, bytesToUseInContinuationPacket);
                    // The loop ends when the slice comes out empty, once bytesConsumed reaches the
                    // end of the remainder.
                    if (dataOfContinuationPacket.Length == 0)
                    {
                        break;
                    }

                    ctapHidMessagePackets.Add(new CtapHidMessagePacket(cid, continuationPacketNumber++, dataOfContinuationPacket));

                    bytesConsumed += dataOfContinuationPacket.Length;
                }
            }

            Packets = ctapHidMessagePackets.ToArray();
        }

        /// <summary>
        /// The first packet must be an initialization packet. The rest must be continuation packets
        /// with the first packet's cid and consecutive sequence numbers. The array reference is
        /// stored as given.
        /// </summary>
        public CtapHidMessage(CtapHidMessagePacket[] packets)
        {
            if (packets == null)
            {
                throw new ArgumentNullException(nameof(packets));
            }
            if (packets.Length == 0)
            {
                throw new ArgumentException("There must be a minimum of one packet", nameof(packets));
            }

            if (packets[0].PacketType != CtapHidMessagePacketType.InitializationPacket)
            {
                throw new CtapHidMessagePacketMalformedException("Packet 0 is not an initialization packet");
            }

            var cid = packets[0].Cid;

            if (packets.Length > 1)
            {
                if (packets[1].PacketType != CtapHidMessagePacketType.ContinuationPacket)
                {
                    throw new CtapHidMessagePacketMalformedException("Packet 1 is not a continuation packet");
                }

                if (!packets[1].Cid.SequenceEqual(cid))
                {
                    throw new CtapHidMessagePacketMalformedException("Packets must all have the same CID");
                }

                // Sequence checking starts from packet 1, whatever its number, and compares each
                // later packet with the one before it.
                uint lastSeq = packets[1].Seq;
                for (int i = 2; i < packets.Length; i++)
                {
                    if (packets[i].PacketType != CtapHidMessagePacketType.ContinuationPacket)
                    {
                        throw new CtapHidMessagePacketMalformedException($"Packet {i} is not a continuation packet");
                    }

                    if (!packets[i].Cid.SequenceEqual(cid))
                    {
                        throw new CtapHidMessagePacketMalformedException("Packets do not share the same CID");
                    }

                    uint seq = packets[i].Seq;
                    if (seq != (lastSeq + 1))
                    {
                        throw new CtapHidMessagePacketMalformedException("Packets are not in contiguous order");
                    }

                    lastSeq = seq;
                }
            }

            Packets = packets;
        }

        public TokenMessage GetTokenMessage()
        {
            if (!ContainsDS100TokenMessage)
            {
                throw new Exception("Does not contain an DS100 token message");
            }

            return new TokenMessage(GetPayloadData());
        }

        public byte[] GetPayloadData()
        {
            // The total length comes from the initialization packet's BCnt. A packet's data may be
            // longer than what remains, so each copy is capped at the remainder.
            ushort payloadLength = Packets[0].BCnt;

            byte[] payload = new byte[payloadLength];

            int payloadBytesCollated = 0;
            foreach (var packet in Packets)
            {
                // every packet does not contain 59 bytes of payload, hence the Min. If
                // payload computes to 0 then a break transpired in the sequence.

                int dataBytesToCollate = Math.Min(payloadLength - payloadBytesCollated, packet.Data.Length);
                // A packet that arrives after BCnt bytes are already filled gets zero bytes here,
                // and the message is rejected as malformed.
                if (dataBytesToCollate <= 0)
                {
                    throw new CtapHidMessagePacketMalformedException("Total packet lengths exceed bCnt");
                }

                Array.Copy(packet.Data, 0, payload, payloadBytesCollated, dataBytesToCollate);

                payloadBytesCollated += dataBytesToCollate;
            }

            return payload;
        }

        //
        // Read CTAP HID message packets until it is complete or throws an exception.
        //
        public static CtapHidMessage ReadCtapHidMessage(Func<byte[]> readHidReportFunc)
        {
            if (readHidReportFunc == null)
            {
                throw new ArgumentNullException(nameof(readHidReportFunc));
            }

            var ctapHidMessagePackets = new List<CtapHidMessagePacket>();

            // Blocks on readHidReportFunc for each report, and an exception from it passes
            // straight to the caller.
            var packet = new CtapHidMessagePacket(readHidReportFunc());

            if (packet.PacketType != CtapHidMessagePacketType.InitializationPacket)
            {
                // Explicit error
                throw new CtapHidMessagePacketMalformedException("CTAPHID message packet type is not an initialization packet as expected.");
            }
            ctapHidMessagePackets.Add(packet);

            int totalBytesReceived = packet.Data.Length;
            int totalLength = packet.BCnt;

            // This stays null until the first continuation packet is read. That packet's sequence
            // number is accepted as it is, and each later one must be exactly one greater.
            byte? lastPacketSeq = null;

            // The running total counts each packet's full parsed data, so it can pass totalLength;
            // GetPayloadData trims the copy to BCnt.
            while (totalBytesReceived < totalLength)
            {
                packet = new CtapHidMessagePacket(readHidReportFunc());
                if (packet.PacketType != CtapHidMessagePacketType.ContinuationPacket)
                {
                    // Explicit error
                    throw new CtapHidMessagePacketMalformedException("CTAPHID message packet type is not a continuation packet as expected.");
                }

                if (lastPacketSeq != null && packet.Seq != lastPacketSeq.Value + 1)
                {
                    throw new CtapHidMessagePacketMalformedException("Packet sequence is not contiguous");
                }
                lastPacketSeq = packet.Seq;

                ctapHidMessagePackets.Add(packet);

                totalBytesReceived += packet.Data.Length;
            }

            // Building through the array constructor repeats the type, cid and sequence checks on
            // the collected packets.
            return new CtapHidMessage(ctapHidMessagePackets.ToArray());
        }
    }
}
