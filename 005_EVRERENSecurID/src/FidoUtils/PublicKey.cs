/*
 * Reads and writes a curve public key as a COSE_Key CBOR map holding key type, algorithm, curve
 * and the X and Y coordinates. Parsing accepts labels as either COSE integers or their text names.
 * It also reports how many bytes the map used, so the key can be read out of a longer buffer such
 * as attested credential data. ToCbor always writes the five integer labels in one fixed order, so
 * a key read with text labels or extra entries is re-encoded in that single form.
 */
using System;
using System.Collections.Generic;
using System.Formats.Cbor;
using System.Linq;

namespace EVREREN.SecurID.FidoUtils
{
    public class PublicKey
    {
        /// <summary>
        /// The integer labels follow COSE: 1 is key type, 3 algorithm, -1 curve, -2 x and -3 y; the
        /// string constants are the matching names also accepted when parsing.
        /// </summary>
        private const int CborMapCount = 5;
        private const int KeyTypeKeyInt = 1;
        private const string KeyTypeKeyString = "kty";
        private const int AlgKeyInt = 3;
        private const string AlgKeyString = "alg";
        private const int CurveKeyInt = -1;
        private const string CurveKeyString = "crv";
        private const int XKeyInt = -2;
        private const string XKeyString = "x";
        private const int YKeyInt = -3;
        private const string YKeyString = "y";

        public CoseKeyType KeyType { get; private set; }
        public CoseAlg Alg { get; private set; }
        public CoseCurve Curve { get; private set; }
        public IReadOnlyList<byte> X { get; private set; }
        public IReadOnlyList<byte> Y { get; private set; }

        public PublicKey(ReadOnlyMemory<byte> buffer, out int bytesRead)
        {
            CborReader cborReader = new CborReader(buffer, CborConformanceMode.Lax);

            int? mapCount = cborReader.ReadStartMap();
            // A definite map of exactly five entries is read by count. Any other count, or an
            // indefinite map, is read until the reader reports the end of the map, which works in
            // both cases.
            if (mapCount == CborMapCount)
            {
                // use fast path
                for (int entryIndex = 0; entryIndex < mapCount; entryIndex++)
                {
                    ReadMapEntry(cborReader);
                }
            }
            else
            {
                while (cborReader.PeekState() != CborReaderState.EndMap)
                {
                    ReadMapEntry(cborReader);
                }
            }

            cborReader.ReadEndMap();
            // Bytes consumed equal the buffer length minus the bytes left in the reader; for
            // example, a 100-byte buffer with 23 bytes after the map gives 77.
            bytesRead = buffer.Length - cborReader.BytesRemaining;
        }

        /// <summary>
        /// Reads a key that stands alone in the buffer, where the count of bytes read is not needed.
        /// </summary>
        public PublicKey(ReadOnlyMemory<byte> buffer) : this(buffer, out _)
        {
        }

        /// <summary>
        /// X and Y are copied into new lists, so later changes to the caller's sequences do not
        /// affect the key.
        /// </summary>
        public PublicKey(CoseKeyType keyType, CoseAlg alg, CoseCurve curve, IEnumerable<byte> x, IEnumerable<byte> y)
        {
            if (x == null)
            {
                throw new ArgumentNullException("x");
            }
            if (y == null)
            {
                throw new ArgumentNullException("y");
            }
            KeyType = keyType;
            Alg = alg;
            Curve = curve;
            X = new List<byte>(x);
            Y = new List<byte>(y);
        }

        /// <summary>
        /// Writes a definite map of five entries in label order 1, 3, -1, -2, -3, with the enum
        /// values written as their integer codes.
        /// </summary>
        public byte[] ToCbor()
        {
            CborWriter writer = new CborWriter();
            writer.WriteStartMap(CborMapCount);
            writer.WriteInt32(KeyTypeKeyInt);
            writer.WriteInt32((int)KeyType);
            writer.WriteInt32(AlgKeyInt);
            writer.WriteInt32((int)Alg);
            writer.WriteInt32(CurveKeyInt);
            writer.WriteInt32((int)Curve);
            writer.WriteInt32(XKeyInt);
            writer.WriteByteString(X.ToArray());
            writer.WriteInt32(YKeyInt);
            writer.WriteByteString(Y.ToArray());
            writer.WriteEndMap();

            return writer.Encode();
        }

        private void ReadMapEntry(CborReader cborReader)
        {
            // Entries with unknown keys are dropped, and their value is skipped so the next key
            // is read from the right place.
            if (cborReader.PeekState() == CborReaderState.TextString)
            {
                // key is a string
                string key = cborReader.ReadTextString();
                // Fields absent from the map keep their defaults: null X and Y, and the zero value
                // of each enum.
                switch (key)
                {
                case KeyTypeKeyString:
                    KeyType = (CoseKeyType)cborReader.ReadInt32();
                    break;
                case AlgKeyString:
                    Alg = (CoseAlg)cborReader.ReadInt32();
                    break;
                case CurveKeyString:
                    Curve = (CoseCurve)cborReader.ReadInt32();
                    break;
                case XKeyString:
                    // ReadByteString returns a new byte array, which is stored directly as the
                    // read-only list.
                    X = cborReader.ReadByteString();
                    break;
                case YKeyString:
                    Y = cborReader.ReadByteString();
                    break;
                default:
                    cborReader.SkipValue();
                    break;
                }
            }
            else
            {
                // key is an int
                int key = cborReader.ReadInt32();
                switch (key)
                {
                case KeyTypeKeyInt:
                    KeyType = (CoseKeyType)cborReader.ReadInt32();
                    break;
                case AlgKeyInt:
                    Alg = (CoseAlg)cborReader.ReadInt32();
                    break;
                case CurveKeyInt:
                    Curve = (CoseCurve)cborReader.ReadInt32();
                    break;
                case XKeyInt:
                    X = cborReader.ReadByteString();
                    break;
                case YKeyInt:
                    Y = cborReader.ReadByteString();
                    break;
                default:
                    cborReader.SkipValue();
                    break;
                }
            }
        }
    }
}
