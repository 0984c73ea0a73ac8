/*
 * Converts a hex string to bytes, two characters per byte with the high nibble first.
 */
using System;

namespace EVREREN.SecurID.FidoUtils
{
    internal static class HexConverter
    {
        public static byte[] StringToByteArray(string hexString)
        {
            // Odd lengths are rejected; an empty string yields an empty array.
            if (hexString.Length % 2 == 1)
            {
                throw new Exception("The binary key cannot have an odd number of digits");
            }

            byte[] arr = new byte[hexString.Length >> 1];

            for (int i = 0; i < hexString.Length >> 1; ++i)
            {
                arr[i] = (byte)((GetHexVal(hexString[i << 1]) << 4) + (GetHexVal(hexString[(i << 1) + 1])));
            }

            return arr;
        }

        /// <summary>
        /// Maps ASCII codes to nibble values: digits subtract 48, 'A'–'F' subtract 55 and 'a'–'f'
        /// subtract 87, so 'F' and 'f' both give 15 and "1F" becomes 0x1F.
        /// </summary>
        private static int GetHexVal(char hex)
        {
            int val = (int)hex;
            return val - (val < 58 ? 48 : (val < 97 ? 55 : 87));
        }
    }
}
