using System;
using System.Collections.Generic;
using System.Linq;

namespace EVREREN.SecurID.FidoUtils
{
    /// <summary>
    /// Converts between the AAGUID byte order and System.Guid, whose byte-array form stores the
    /// first three fields little-endian.
    /// </summary>
    internal static class AAGuidConverter
    {
        /// <summary>
        /// Converts a binary AAGUID to a System.Guid object
        /// </summary>
        /// <param name="aaguidBytes">AAGUID</param>
        /// <returns>System.Guid corresponding to the AAGUID</returns>
        public static Guid AAGuidBytesToGuid(byte[] aaguidBytes)
        {
            // Expects at least 16 bytes; shorter input throws when a span is taken. Any bytes past
            // index 15 are ignored.
            var reorderedAAGuidBytes = new List<byte>();
            var aaguidBytesFormatIndex = 0; // The first 8 bytes of the GUID are little-endian encoded, so the bytes must be reordered
            // Example: AAGUID bytes 00 01 02 03 | 04 05 | 06 07 | 08..0F become 03 02 01 00 | 05
            // 04 | 07 06 | 08..0F for the Guid constructor.
            if (BitConverter.IsLittleEndian)
            {
                // Copy 4 bytes from aaguidBytes to reorderedAAGuidBytes and then reverse them
                var reverseOrderBytes = new ReadOnlySpan<byte>(aaguidBytes, aaguidBytesFormatIndex, 4).ToArray();
                aaguidBytesFormatIndex += 4;
                Array.Reverse(reverseOrderBytes);
                reorderedAAGuidBytes.AddRange(reverseOrderBytes);

                // Copy 2 bytes from aaguidBytes to reorderedAAGuidBytes and then reverse them
                reverseOrderBytes = new ReadOnlySpan<byte>(aaguidBytes, aaguidBytesFormatIndex, 2).ToArray();
                Array.Copy(aaguidBytes, aaguidBytesFormatIndex, reverseOrderBytes, 0, 2);
                aaguidBytesFormatIndex += 2;
                Array.Reverse(reverseOrderBytes);
                reorderedAAGuidBytes.AddRange(reverseOrderBytes);

                // Copy 2 bytes from aaguidBytes to reorderedAAGuidBytes and then reverse them
                reverseOrderBytes = new ReadOnlySpan<byte>(aaguidBytes, aaguidBytesFormatIndex, 2).ToArray();
                aaguidBytesFormatIndex += 2;
                Array.Reverse(reverseOrderBytes);
                reorderedAAGuidBytes.AddRange(reverseOrderBytes);
            }

            // Copy the last 8 bytes from aaguidBytes to reorderedAAGuidBytes
            reorderedAAGuidBytes.AddRange(new ReadOnlySpan<byte>(aaguidBytes, aaguidBytesFormatIndex, 8).ToArray());
            return new Guid(reorderedAAGuidBytes.ToArray());
        }

        /// <summary>
        /// Converts a System.Guid object to a binary AAGUID
        /// </summary>
        /// <param name="guid">Guid</param>
        /// <returns>A byte array corresponding to the AAGUID</returns>
        public static byte[] GuidToAAGuidBytes(Guid guid)
        {
            var reorderedAAGuidBytes = new List<byte>();
            // ToByteArray yields the 4-2-2 fields little-endian, and reversing them gives AAGUID
            // order.
            var guidBytes = guid.ToByteArray();
            var guidBytesIndex = 0; // The first 8 bytes of the GUID are little-endian encoded, so the bytes must be reordered
            if (BitConverter.IsLittleEndian)
            {
                // Copy 4 bytes from guidBytes to reorderedAAGuidBytes and then reverse them
                var reverseOrderBytes = new ReadOnlySpan<byte>(guidBytes, guidBytesIndex, 4).ToArray();
                guidBytesIndex += 4;
                Array.Reverse(reverseOrderBytes);
                reorderedAAGuidBytes.AddRange(reverseOrderBytes);

                // Then copy 2 bytes from guidBytes to reorderedAAGuidBytes and then reverse them
                Span<byte> twoBytes = new Span<byte>(guidBytes, guidBytesIndex, 2);
                guidBytesIndex += 2;
                reverseOrderBytes = twoBytes.ToArray();
                Array.Reverse(reverseOrderBytes);
                reorderedAAGuidBytes.AddRange(reverseOrderBytes);

                // Then copy 2 bytes from guidBytes to reorderedAAGuidBytes and then reverse them
                twoBytes = new Span<byte>(guidBytes, guidBytesIndex, 2);
                guidBytesIndex += 2;
                reverseOrderBytes = twoBytes.ToArray();
                Array.Reverse(reverseOrderBytes);
                reorderedAAGuidBytes.AddRange(reverseOrderBytes);
            }

            // And copy the last 8 bytes from guidBytes to reorderedAAGuidBytes
            reorderedAAGuidBytes.AddRange(new ReadOnlySpan<byte>(guidBytes, guidBytesIndex, 8).ToArray());
            return reorderedAAGuidBytes.ToArray();
        }

    }
}
