/*
 * Parses and rebuilds the attested credential data block of WebAuthn authenticator data. The block
 * is a 16-byte AAGUID, a two-byte big-endian credential ID length, the credential ID, then a CBOR
 * COSE public key read by PublicKey. The parsing constructor reports how many bytes it consumed so
 * AuthData can continue with any extensions after it. GetBytes writes the same fields back in the
 * same order.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace EVREREN.SecurID.FidoUtils
{
    public class AttestedCredentialData
    {
        public Guid AAGuid { get; }
        public IReadOnlyList<byte> CredentialId { get; }
        public PublicKey PublicKey { get; }

        public AttestedCredentialData(ReadOnlySpan<byte> buffer, out int bytesRead)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            byte[] authDataBytes = buffer.ToArray();
            int bytesProcessed = 0;

            // read aaGUID
            int aaGuidLength = Marshal.SizeOf(typeof(Guid));
            // Marshal.SizeOf(Guid) is 16, so the first 16 bytes form the AAGUID, converted through
            // AAGuidConverter.
            byte[] aaGuidBytes = new byte[aaGuidLength];
            Array.Copy(authDataBytes, aaGuidBytes, aaGuidLength);
            AAGuid = AAGuidConverter.AAGuidBytesToGuid(aaGuidBytes);
            bytesProcessed += aaGuidLength;

            // read credential ID length
            byte[] credentialIdLengthBytes = new byte[2];
            Array.Copy(authDataBytes, bytesProcessed, credentialIdLengthBytes, 0, 2);
            bytesProcessed += 2;
            // The length is stored big-endian, so on little-endian hosts the two bytes are
            // reversed before BitConverter reads them; for example 0x00 0x40 gives 64.
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(credentialIdLengthBytes);
            }
            ushort credentialIdLength = BitConverter.ToUInt16(credentialIdLengthBytes, 0);

            // read credential ID
            byte[] credentialIdBytes = new byte[credentialIdLength];
            Array.Copy(authDataBytes, bytesProcessed, credentialIdBytes, 0, credentialIdLength);
            CredentialId = new List<byte>(credentialIdBytes);
            bytesProcessed += credentialIdLength;

            // read public key
            byte[] remainingBytes = new ReadOnlyMemory<byte>(authDataBytes, bytesProcessed, authDataBytes.Length - bytesProcessed).ToArray();
            // PublicKey receives everything after the credential ID and reports only the length of
            // its own CBOR map, so any trailing extension bytes stay unread.
            PublicKey = new PublicKey(remainingBytes, out int publicKeyBytesRead);
            bytesProcessed += publicKeyBytesRead;

            // Total consumed is 16 + 2 + credential ID length + key length, for example 16 + 2 +
            // 64 + 77 = 159.
            bytesRead = bytesProcessed;
        }

        public AttestedCredentialData(Guid aaGuid, byte[] credentialId, PublicKey publicKey)
        {
            AAGuid = aaGuid;
            CredentialId = new List<byte>(credentialId);
            PublicKey = publicKey;
        }

        public byte[] GetBytes()
        {
            List<byte> bytesList = new List<byte>();

            bytesList.AddRange(AAGuidConverter.GuidToAAGuidBytes(AAGuid));

            // Written big-endian, the same way the parsing constructor reads it.
            byte[] credentialIdLengthBytes = BitConverter.GetBytes((ushort)CredentialId.Count);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(credentialIdLengthBytes);
            }
            bytesList.AddRange(credentialIdLengthBytes);

            bytesList.AddRange(CredentialId);

            bytesList.AddRange(PublicKey.ToCbor());

            return bytesList.ToArray();
        }
    }
}
