/*
 * Holds an ordered list of authenticator extensions, built either from a CBOR map whose keys must
 * be known extension names or from a given sequence. ToCbor encodes the list back to a CBOR map
 * with text keys. Entries can be looked up by position or by name, where a name returns its first
 * entry or null.
 */
using System;
using System.Collections.Generic;
using System.Formats.Cbor;
using System.Linq;

namespace EVREREN.SecurID.FidoUtils
{
    public class Extensions
    {
        private readonly List<Extension> _extensions = new List<Extension>();

        public int Count { get { return _extensions.Count; } }

        public Extension this[int i] { get { return _extensions[i]; } }
        public Extension this[string name] { get { return _extensions.FirstOrDefault(x => x.Name == name); } }

        public Extensions(ReadOnlySpan<byte> buffer)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            byte[] bytes = buffer.ToArray();

            // Lax mode accepts input that is valid CBOR but not in canonical form.
            CborReader cborReader = new CborReader(new ReadOnlyMemory<byte>(bytes), CborConformanceMode.Lax);

            // A null count means an indefinite-length map, read until its end marker; otherwise
            // exactly that many entries are read.
            int? mapCount = cborReader.ReadStartMap();
            if (mapCount == null)
            {
                while (cborReader.PeekState() != CborReaderState.EndMap)
                {
                    ReadExtension(cborReader);
                }
            }
            else
            {
                for (int entryIndex = 0; entryIndex < mapCount; entryIndex++)
                {
                    ReadExtension(cborReader);
                }
            }
            cborReader.ReadEndMap();
        }

        public Extensions(IEnumerable<Extension> extensions)
        {
            if (extensions == null)
            {
                throw new ArgumentNullException("extensions");
            }

            _extensions.AddRange(extensions);
        }

        public byte[] ToCbor()
        {
            CborWriter writer = new CborWriter();

            int entryCount = _extensions.Count;
            // Always written as a definite-length map, so two extensions give a header count of 2
            // whatever encoding the input used.
            writer.WriteStartMap(entryCount);

            foreach (Extension ext in _extensions)
            {
                writer.WriteTextString(ext.Name);
                if (ext.Value is int)
                {
                    writer.WriteInt32((int)ext.Value);
                }
                else if (ext.Value is uint)
                {
                    writer.WriteUInt32((uint)ext.Value);
                }
                else if (ext.Value is bool)
                {
                    writer.WriteBoolean((bool)ext.Value);
                }
                else if (ext.Value is string)
                {
                    writer.WriteTextString((string)ext.Value);
                }
            }

            writer.WriteEndMap();
            return writer.Encode();
        }

        /// <summary>
        /// Each known key has a fixed value type, and a value of another type makes the CborReader
        /// throw. An unknown key throws ArgumentException, which aborts the whole parse, so a new
        /// extension needs its own case here.
        /// </summary>
        private void ReadExtension(CborReader cborReader)
        {
            string key = cborReader.ReadTextString();
            object value;
            switch (key)
            {
            case "batteryStatus":
                value = cborReader.ReadInt32();
                break;
            case "deviceModel":
                value = cborReader.ReadTextString();
                break;
            case "deviceSN":
                value = cborReader.ReadTextString();
                break;
            case "fwVersion":
                value = cborReader.ReadTextString();
                break;
            case "hwVersion":
                value = cborReader.ReadTextString();
                break;
            case "otpLength":
                value = cborReader.ReadInt32();
                break;
            case "credProtect":
                value = cborReader.ReadInt32();
                break;
            case "hmac-secret":
                value = cborReader.ReadBoolean();
                break;
            default:
                throw new ArgumentException("Extension name not supported");
            }
            _extensions.Add(new Extension(key, value));
        }
    }
}
