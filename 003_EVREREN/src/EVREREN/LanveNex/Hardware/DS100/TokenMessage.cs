/*
 * Models one message of the token protocol and converts it to and from a 12-byte header plus a
 * variable-length value. The header holds a channel byte that this class leaves zero, a target
 * byte, and a 16-bit word packing the modifier, operation and function ID. It then holds a 16-bit
 * status, a 16-bit sequence number and a 32-bit value length, all big-endian. The static Create
 * helpers build request messages and GetBytes serializes them. The byte-array constructor parses
 * replies, which the response classes then check and decode.
 */
using System;
using System.Text;

namespace EVREREN.SecurID.Hardware.DS100
{
    /// <summary>
    /// A class representing the Token Message framing protocol layer (Message level)
    /// </summary>
    internal class TokenMessage
    {
        public const int MaxSerialNumberLength = 16;
        public const int MaxDateLength = 16;
        public const int SeedLength = 16;

        /// <summary>
        /// Message length of a TokenMessage without the Value variable size byte field
        /// </summary>
        public const int HeaderLength = sizeof(byte) + sizeof(byte) + sizeof(short) + sizeof(short) + sizeof(ushort) + sizeof(int);

        #region Properties
        public Target Target { get; }
        public Modifier Mod { get; }
        public Operation Op { get; }
        public FunctionId FunctionId { get; }
        public Status Status { get; }
        /// <summary>
        /// Zero for every message built from parts; only a parsed message can carry a nonzero
        /// value.
        /// </summary>
        public ushort SequenceNumber { get; }

        /// <summary>
        /// Never null after construction, because both constructors fall back to an empty array.
        /// </summary>
        public byte[] Value { get; }

        /// <summary>
        /// Total serialized size, equal to the length of the array GetBytes returns; with no value
        /// it is 12.
        /// </summary>
        public int Length
        {
            get
            {
                return HeaderLength + Value.Length;
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Copies value, so later changes to the caller's array do not alter the message; null
        /// becomes an empty array.
        /// </summary>
        public TokenMessage(Target target, Modifier mod, Operation op, FunctionId functionId, Status status = Status.Ok, byte[] value = null)
        {
            FunctionId = functionId;
            Op = op;
            Mod = mod;
            Target = target;
            Status = status;

            if (mod == Modifier.Request || mod == Modifier.Response)
            {
                SequenceNumber = 0;
            }
            else if (mod == Modifier.Event)
            {
                SequenceNumber = 0;
            }

            if (value == null)
            {
                Value = Array.Empty<byte>();
            }
            else
            {
                Value = new byte[value.Length];
                Array.Copy(value, Value, value.Length);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TokenMessage"/> class from a raw byte array
        /// </summary>
        /// <param name="messageBytes"></param>
        public TokenMessage(byte[] messageBytes)
        {
            // Parses a full message laid out as GetBytes writes it, including the leading channel
            // byte, which is skipped unread.
            if (messageBytes == null)
            {
                throw new ArgumentNullException("messageBytes");
            }

            // At least the 12 header bytes are required; the value-length check further down
            // guards the rest.
            if (messageBytes.Length < HeaderLength)
            {
                throw new ArgumentException($"Message length must be at least {HeaderLength} bytes", "messageBytes");
            }

            int offset = 0;

            ++offset; // Skip the Channel byte. Channel is up the stack

            // Target
            Target = (Target)messageBytes[offset++];

            // Mod + Op + FunctionId
            byte[] bytes = new byte[2];
            Array.Copy(messageBytes, offset, bytes, 0, 2);

            // 1100 0000 >> 6
            Mod = (Modifier)((bytes[0] & 0xC0) >> 6);

            // 0011 0000 >> 4
            Op = (Operation)((bytes[0] & 0x30) >> 4);

            // 0000 1111
            bytes[0] &= 0x0F;

            // The reversal turns the big-endian wire order into the platform order BitConverter
            // expects; the same pattern repeats for each multi-byte field below.
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }

            FunctionId = (FunctionId)BitConverter.ToUInt16(bytes, 0);
            offset += 2;

            // Status
            bytes = new byte[2];
            Array.Copy(messageBytes, offset, bytes, 0, 2);

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }

            Status = (Status)BitConverter.ToUInt16(bytes, 0);
            offset += 2;

            // Sequence Number
            bytes = new byte[2];
            Array.Copy(messageBytes, offset, bytes, 0, 2);

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }

            SequenceNumber = BitConverter.ToUInt16(bytes, 0);
            offset += 2;

            // Value Length
            bytes = new byte[4];
            Array.Copy(messageBytes, offset, bytes, 0, 4);

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }

            // Example: length bytes 00 00 00 05 give 5, and the value is taken from bytes 12
            // through 16.
            uint ulength = BitConverter.ToUInt32(bytes, 0);
            offset += 4;

            // Checking against the bytes left after the header rejects a length larger than the
            // buffer before anything is allocated; any bytes past the stated length are ignored.
            if (ulength > (uint)(messageBytes.Length - offset))
            {
                throw new ArgumentException($"Value length {ulength} exceeds the {messageBytes.Length - offset} bytes remaining in the message", "messageBytes");
            }

            if (ulength == 0)
            {
                Value = Array.Empty<byte>();
            }
            else
            {
                Value = new byte[ulength];
                Array.Copy(messageBytes, offset, Value, 0, ulength);
            }
        }
        #endregion

        #region Helper methods

        /// <summary>
        /// The credential ID travels as its UTF-8 bytes with no terminator; the header's length
        /// field marks where it ends.
        /// </summary>
        public static TokenMessage CreateGetOtpMessage(string credentialId)
        {
            if (credentialId == null)
            {
                throw new ArgumentNullException("credentialId");
            }

            return new TokenMessage(Target.Token, Modifier.Request, Operation.Get, FunctionId.GetOtp, Status.Ok, Encoding.UTF8.GetBytes(credentialId));
        }

        public static TokenMessage CreateGetSeedRequestMessage()
        {
            return new TokenMessage(Target.Token, Modifier.Request, Operation.Get, FunctionId.GetSeedRequest);
        }

        public static TokenMessage CreateGetDeviceProfileMessage()
        {
            return new TokenMessage(Target.Token, Modifier.Request, Operation.Get, FunctionId.GetDeviceProfile);
        }

        public static TokenMessage CreateGetOtpCredCountMessage()
        {
            return new TokenMessage(Target.Token, Modifier.Request, Operation.Get, FunctionId.GetOtpCredCount);
        }

        /// <summary>
        /// The index is the whole value, a single byte, so only slots 0 to 255 can be addressed.
        /// </summary>
        public static TokenMessage CreateGetOtpCredMessage(byte index)
        {
            return new TokenMessage(Target.Token, Modifier.Request, Operation.Get, FunctionId.GetOtpCred, Status.Ok, new byte[]{index});
        }

        /// <summary>
        /// Sends the time as 8 big-endian bytes: time 1 becomes 00 00 00 00 00 00 00 01.
        /// </summary>
        public static TokenMessage CreateSetTimeMessage(long time)
        {
            byte[] timeBytes = BitConverter.GetBytes(time);

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(timeBytes);
            }

            return new TokenMessage(Target.Token, Modifier.Request, Operation.Set, FunctionId.SetTime, Status.Ok, timeBytes);
        }

        public static TokenMessage CreateDeleteOtpCredMessage(string credentialId)
        {
            if (credentialId == null)
            {
                throw new ArgumentNullException("credentialId");
            }

            return new TokenMessage(Target.Token, Modifier.Request, Operation.Set, FunctionId.DeleteOtpCred, Status.Ok, Encoding.UTF8.GetBytes(credentialId));
        }

        /// <summary>
        /// Passes the bytes through unchanged; the constructor copies them, so the caller may reuse
        /// its array.
        /// </summary>
        public static TokenMessage CreateSetSeedMessage(byte[] ds100OtpSeedResponseBytes)
        {
            if (ds100OtpSeedResponseBytes == null)
            {
                throw new ArgumentNullException("ds100OtpSeedResponseBytes");
            }

            return new TokenMessage(Target.Token, Modifier.Request, Operation.Set, FunctionId.SetSeed, Status.Ok, ds100OtpSeedResponseBytes);
        }

        /// <summary>
        /// Device info and status go to the Executive target, while every other helper here
        /// addresses Token.
        /// </summary>
        public static TokenMessage CreateGetDeviceInfoMessage()
        {
            return new TokenMessage(Target.Executive, Modifier.Request, Operation.Get, FunctionId.GetDeviceInfo);
        }
        
        public static TokenMessage CreateGetDeviceStatusMessage()
        {
            return new TokenMessage(Target.Executive, Modifier.Request, Operation.Get, FunctionId.GetDeviceStatus);
        }

        /// <summary>
        /// Writes the fields in the order the byte-array constructor reads them, so parsing the
        /// result gives back the same field values; byte 0 stays zero.
        /// </summary>
        public byte[] GetBytes()
        {
            int byteArrayLength = HeaderLength;

            if (Value != null)
            {
                byteArrayLength += Value.Length;
            }

            var bytes = new byte[byteArrayLength];
            int offset = 0;

            ++offset; // Skip the Channel byte. Channel is up the stack

            byte target = (byte)Target;
            bytes[offset++] = target;

            var functionId = BitConverter.GetBytes((ushort)FunctionId);

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(functionId);
            }

            byte modifiers = (byte)Mod;
            byte op = (byte)Op;

            // The modifier and operation are ORed into the top four bits of the big-endian
            // function ID, so FunctionId must fit in 12 bits and Mod and Op in 2 bits each, or
            // they overlap: Mod 1, Op 1 and FunctionId 0x020A give 0x52 0x0A.
            functionId[0] |= (byte)(modifiers << 6);
            functionId[0] |= (byte)(op << 4);

            Array.Copy(functionId, 0, bytes, offset, functionId.Length);
            offset += 2;

            var tokenStatus = BitConverter.GetBytes((ushort)Status);

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(tokenStatus);
            }

            Array.Copy(tokenStatus, 0, bytes, offset, tokenStatus.Length);
            offset += 2;

            var seqNumber = BitConverter.GetBytes(SequenceNumber);

            if (BitConverter.IsLittleEndian)
            {
                 Array.Reverse(seqNumber);
            }

            Array.Copy(seqNumber, 0, bytes, offset, seqNumber.Length);
            offset += 2;

            // The length is written as an unsigned 32-bit count of the value bytes alone, not of
            // the whole message.
            var valueLength = BitConverter.GetBytes((uint)Value.Length);

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(valueLength);
            }

            Array.Copy(valueLength, 0, bytes, offset, valueLength.Length);
            offset += 4;

            // An empty value leaves the array at exactly the 12 header bytes.
            if (Value.Length > 0)
            {
                Array.Copy(Value, 0, bytes, offset, Value.Length);
            }

            return bytes;
        }

        #endregion
    }
}
