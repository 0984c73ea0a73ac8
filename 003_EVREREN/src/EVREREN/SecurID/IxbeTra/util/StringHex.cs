/*
 * Converts between hex text and byte arrays and fills byte ranges. FromString parses hex digit
 * pairs into bytes, then pads or trims the result to a requested width. FromHex renders bytes as
 * upper-case hex and returns a slice of the digits. SetBytes writes one value across a span of an
 * array. All members are static and share no state.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace EVREREN.SecurID.IxbeTra.util;

internal class StringHex
{
    public enum Justification : int { Left = 0, Right = 1 };

    public static void SetBytes(byte[] dest, int offset, int byteVal, int count)
    {
        if (dest == null)
            throw new ArgumentNullException(nameof(dest));

        if (dest.Length == 0)
            throw new ArgumentException("Argument cannot have length zero", "dest");

        if (offset < 0 || offset >= dest.Length)
            throw new ArgumentException("Argument must be a valid index of dest", "offset");

        if (count <= 0)
            throw new ArgumentException("Argument must be greater than zero", "count");

        // With the offset check, this keeps every written index inside dest; e.g. for length 8,
        // offset 6 and count 3, the last index would be 8, so the call is rejected.
        if (offset + count > dest.Length)
            throw new ArgumentException("Sum of offset and count cannot be greater than the length of dest");

        for (int idx = offset; idx < (offset + count); idx++)
        {
            dest[idx] =(byte)byteVal;
        }
    }

    public static string FromHex(byte[] hexBytes, int startingDigit, int numDigits)
    {
        if (hexBytes == null)
        {
            throw new ArgumentNullException(nameof(hexBytes));
        }

        if (hexBytes.Length == 0)
        {
            throw new ArgumentException("Argument cannot have zero lenth", "hexBytes");
        }

        if (startingDigit < 0)
        {
            throw new ArgumentException("Argument cannot be less than zero", "startingDigit");
        }

        if (numDigits <= 0)
        {
            throw new ArgumentException("Argument must be greater than zero", "hexBytes");
        }

        // Each byte gives two digits; e.g. with 2 bytes (4 digits), start 1 with 3 digits ends at
        // 4 and passes, while start 1 with 4 digits is rejected.
        if (startingDigit + numDigits > hexBytes.Length * 2)
        {
            throw new ArgumentException("hexBytes is not long enough for operation");
        }

        //Array sizes are guaranteed byte (hexBytes.Length) hexBytes.Length -> hexString (2 * hexBytes.Length) -> Substring only takes int
        return System.BitConverter.ToString(hexBytes).Replace("-", "").Substring(startingDigit, numDigits);
    }

    public static byte[] FromString(string hexStr, int numBytes, Justification justification)
    {
        if (string.IsNullOrEmpty(hexStr))
        {
            throw new ArgumentException("Argument cannot be null or empty", "hexStr");
        }

        if (numBytes == 0)
        {
            throw new ArgumentException("Argument cannot be zero", "numBytes");
        }

        if (numBytes < 0)
        {
            throw new ArgumentException("Argument cannot less than zero", "numBytes");
        }

        int nibbles = hexStr.Length;
        byte[] output = new byte[nibbles / 2];
        // Digits are consumed two at a time, so an odd-length string such as "0A1" gets an output
        // of length 1 and throws on Substring(2, 2); a non-hex digit makes Convert.ToByte throw.
        for (int i = 0; i < nibbles; i += 2)
        {
            output[i / 2] = Convert.ToByte(hexStr.Substring(i, 2), 16);
        }

        // When padding, Right puts the parsed bytes at the end after zero bytes, e.g. "ABCD" into
        // 4 bytes gives 00 00 AB CD; Left gives AB CD 00 00.
        if (numBytes > output.Length)
        {
            byte[] newOutput = new byte[numBytes];
            if (justification == Justification.Right)
            {
                Buffer.BlockCopy(output, 0, newOutput, numBytes - output.Length, output.Length);
            }
            else
            {
                Buffer.BlockCopy(output, 0, newOutput, 0, output.Length);
            }
            return newOutput;
        }
        else if (numBytes < output.Length)
        {
            // Trimming keeps the last numBytes bytes whatever the justification, e.g. "0102030405"
            // into 3 bytes gives 03 04 05.
            byte[] newOutput = new byte[numBytes];
            Buffer.BlockCopy(output, output.Length - numBytes, newOutput, 0, numBytes);
            return newOutput;
        }

        return output;
    }

    [ExcludeFromCodeCoverage] //for debugging only so no test coverage necessary
    public static void Dump(string szPrefix, byte[] aucBin, int bytesPerLine)
    {
        for (int i = 0; i < aucBin.Length; i++)
        {
            int mod = i % bytesPerLine;
        }
    }
}
