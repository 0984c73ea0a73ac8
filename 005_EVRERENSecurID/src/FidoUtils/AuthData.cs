/*
 * Reads and writes WebAuthn authenticator data: a 32-byte RP ID hash, one flags byte and a 4-byte
 * signature counter. Attested credential data and a CBOR extensions map follow, each only when its
 * flag bit is set. One constructor parses raw bytes, and the other assembles the fields and
 * derives the flags from them. GetBytes serializes in the same order and chooses the optional
 * parts by Flags alone.
 */
using System;
using System.Collections.Generic;

namespace EVREREN.SecurID.FidoUtils
{
    public class AuthData
    {
        public const int RpIdHashLength = 32;
        public const int CounterLength = 4;

        /// <summary>
        /// Bit masks within Flags for user present, user verified, attested credential data
        /// included, and extension data included.
        /// </summary>
        private const byte UserPresentFlag = 0x01;
        private const byte UserVerifiedFlag = 0x04;
        private const byte AttestedCredentialDataFlag = 0x40;
        private const byte ExtensionDataFlag = 0x80;

        // hash of the RP Id
        public IReadOnlyList<byte> RpIdHash { get; }
        // meaning of flags https://www.w3.org/TR/webauthn-2/#flags
        public byte Flags { get; }
        public IReadOnlyList<byte> Counter { get; }
        public AttestedCredentialData AttestedCredentialData { get; }
        public Extensions Extensions { get; }

        /// <summary>
        /// Fields are read at a running offset; a buffer shorter than the 37-byte fixed part (32 +
        /// 1 + 4) makes Array.Copy or the indexer throw.
        /// </summary>
        public AuthData(byte[] authDataBytes)
        {
            if (authDataBytes == null)
            {
                throw new ArgumentNullException("authDataBytes");
            }

            int authDataIndex = 0;

            // get hash of RP ID
            byte[] rpIdHash = new byte[RpIdHashLength];
            Array.Copy(authDataBytes, rpIdHash, RpIdHashLength);
            RpIdHash = new List<byte>(rpIdHash);
            authDataIndex += RpIdHashLength;

            // get flags
            Flags = authDataBytes[authDataIndex++];

            // get counter
            byte[] counterBytes = new byte[CounterLength];
            Array.Copy(authDataBytes, authDataIndex, counterBytes, 0, CounterLength);
            // The counter is kept as its four raw bytes rather than converted to a number, so
            // GetBytes writes it back unchanged.
            Counter = new List<byte>(counterBytes);
            authDataIndex += CounterLength;

            // authenticator data has attested credential data
            if ((Flags & AttestedCredentialDataFlag) != 0)
            {
                // get attested authenticator data
                ReadOnlySpan<byte> authenticatorData = new ReadOnlySpan<byte>(authDataBytes, authDataIndex, authDataBytes.Length - authDataIndex);
                AttestedCredentialData = new AttestedCredentialData(authenticatorData, out int authenticatorDataBytesRead);
                authDataIndex += authenticatorDataBytesRead;
            }

            // get extensions if extension flag is set
            if ((Flags & ExtensionDataFlag) != 0)
            {
                // The extensions map is read from all bytes after the attested credential data, or
                // straight after the counter when that data is absent.
                ReadOnlySpan<byte> extensionBytes = new ReadOnlySpan<byte>(authDataBytes, authDataIndex, authDataBytes.Length - authDataIndex);
                Extensions = new Extensions(extensionBytes);
            }
        }

        public AuthData(byte[] rpIdHash, bool userPresent, bool userVerified, byte[] counter, AttestedCredentialData attestedCredentialData, Extensions extensions)
        {
            if (rpIdHash == null)
            {
                throw new ArgumentNullException("rpIdHash");
            }
            else if (rpIdHash.Length != RpIdHashLength)
            {
                throw new ArgumentException("Length must be 32", "rpIdHash");
            }
            if (counter == null)
            {
                throw new ArgumentNullException("counter");
            }
            else if (counter.Length != CounterLength)
            {
                throw new ArgumentException("Length must be 4", "counter");
            }

            RpIdHash = new List<byte>(rpIdHash);
            Counter = new List<byte>(counter);
            AttestedCredentialData = attestedCredentialData;
            Extensions = extensions;

            // Flags come from the arguments alone; for example, present and verified with
            // credential data and no extensions gives 0x01 | 0x04 | 0x40 = 0x45, and every other
            // bit stays zero.
            Flags = 0x00;
            if (userPresent)
            {
                Flags |= UserPresentFlag;
            }
            if (userVerified)
            {
                Flags |= UserVerifiedFlag;
            }
            if (AttestedCredentialData != null)
            {
                Flags |= AttestedCredentialDataFlag;
            }
            if (Extensions != null)
            {
                Flags |= ExtensionDataFlag;
            }
        }

        public byte[] GetBytes()
        {
            List<byte> bytesList = new List<byte>();

            bytesList.AddRange(RpIdHash);

            bytesList.Add(Flags);

            bytesList.AddRange(Counter);

            // The optional parts are chosen by Flags, so a parsed instance writes back the same
            // flag byte it read.
            if ((Flags & AttestedCredentialDataFlag) != 0)
            {
                bytesList.AddRange(AttestedCredentialData.GetBytes());
            }

            if ((Flags & ExtensionDataFlag) != 0)
            {
                bytesList.AddRange(Extensions.ToCbor());
            }

            return bytesList.ToArray();
        }

        /// <summary>
        /// Returns false when there is no extensions map or no entry with that exact name;
        /// otherwise returns the first entry with that name.
        /// </summary>
        public bool TryGetExtension(string extensionName, out Extension extension)
        {
            if (Extensions == null)
            {
                extension = null;
                return false;
            }
            extension = Extensions[extensionName];
            return extension != null;
        }
    }
}
