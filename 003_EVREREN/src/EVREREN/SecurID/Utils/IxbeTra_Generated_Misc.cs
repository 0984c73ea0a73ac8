using System;
using System.Security;
using System.Security.Cryptography;


using EVREREN.SecurID.DataAccess.Models;
using EVREREN.SecurID.Cryptography;
using EVREREN.SecurID.Exceptions;
using EVREREN.SecurID.Logging;

using System.Linq;
using EVREREN.SecurID.CloudServices.Models;
using EVREREN.SecurID.DataAccess;

using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace EVREREN.SecurID.Utils
{
    internal static class DesktopBridgeHelper
    {
        /// <summary>
        /// The Desktop Bridge APIs are available in Windows 10 Version 1709 or newer
        /// clients.  We need to customize our behavior when running in a desktop
        /// bridge app.
        /// </summary>
        ///
        private const long APPMODEL_ERROR_NO_PACKAGE = 15700L;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int GetCurrentPackageFullName(
            ref int packageFullNameLength,
            System.Text.StringBuilder packageFullName);

        internal static bool IsRunningAsStoreApp()
        {
            try
            {
                int length = 0;
                System.Text.StringBuilder sb = new System.Text.StringBuilder(0);
                // This first call passes a length of 0 so that the required buffer length comes
                // back in length; its own return value is ignored.
                GetCurrentPackageFullName(ref length, sb);

                sb = new System.Text.StringBuilder(length);
                int result = GetCurrentPackageFullName(ref length, sb);

                // Only the no-package error code means the process is not packaged. Any other
                // result, including other errors, counts as running as a Store app.
                return !(result == APPMODEL_ERROR_NO_PACKAGE);
            }
            catch (Exception)
            {
                // Where kernel32 or the entry point is unavailable, the call throws, and that is
                // treated as not running as a Store app.
                return false;
            }
        }
    }

    /// <summary>
    /// String-related utility methods.
    /// </summary>
    public static class StringUtils
    {
        /// <summary>
        /// Converts a string to a secure string.
        /// </summary>
        /// <param name="str">The string to convert.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">str</exception>
        [ExcludeFromCodeCoverage]
        public static SecureString StringToSecureString(string str)
        {
            if (str == null)
                throw new ArgumentNullException(nameof(str));

            SecureString secureStr = new SecureString();
            foreach(char c in str)
            {
                secureStr.AppendChar(c);
            }
            // Once read-only, the secure string cannot be changed by the caller.
            secureStr.MakeReadOnly();

            return secureStr;
        }

        /// <summary>
        /// Converts a secure string to a string.
        /// </summary>
        /// <param name="secureString">The secure string to convert.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">secureString</exception>
        [ExcludeFromCodeCoverage]
        public static string SecureStringToString(SecureString secureString)
        {
            if (secureString == null)
                throw new ArgumentNullException(nameof(secureString));

            IntPtr intPtr = IntPtr.Zero;

            try
            {
                intPtr = Marshal.SecureStringToGlobalAllocUnicode(secureString);
                return Marshal.PtrToStringUni(intPtr);
            }
            finally
            {
                // The finally block clears and frees the unmanaged copy even if the conversion
                // fails; the managed string that is returned is not cleared.
                Marshal.ZeroFreeGlobalAllocUnicode(intPtr);
            }
        }

        /// <summary>
        /// Determines whether two secure strings are equal.
        /// </summary>
        /// <param name="secureString1">The secure string1.</param>
        /// <param name="secureString2">The secure string2.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">
        /// secureString1
        /// or
        /// secureString2
        /// </exception>
        [ExcludeFromCodeCoverage]
        public unsafe static bool AreSecureStringsEqual(SecureString secureString1, SecureString secureString2)
        {
            if (secureString1 == null)
                throw new ArgumentNullException(nameof(secureString1));

            if (secureString2 == null)
                throw new ArgumentNullException(nameof(secureString2));

            // Different lengths return false before any unmanaged copy is made.
            if (secureString1.Length != secureString2.Length)
                return false;

            IntPtr intPtr1 = IntPtr.Zero;
            IntPtr intPtr2 = IntPtr.Zero;

            try
            {
                intPtr1 = Marshal.SecureStringToGlobalAllocUnicode(secureString1);
                intPtr2 = Marshal.SecureStringToGlobalAllocUnicode(secureString2);

                char* ptr1 = (char*)intPtr1.ToPointer();
                char* ptr2 = (char*)intPtr2.ToPointer();

                // The loop returns at the first differing character, so how long the comparison
                // takes depends on where the strings first differ.
                for (int i = 0; i < secureString1.Length; ++i)
                {
                    if (ptr1[i] != ptr2[i])
                        return false;
                }

                return true;
            }
            finally
            {
                // Both buffers are zeroed and freed on every path, including the early return from
                // the loop.
                Marshal.ZeroFreeGlobalAllocUnicode(intPtr1);
                Marshal.ZeroFreeGlobalAllocUnicode(intPtr2);
            }
        }

        /// <summary>
        /// Prints a hexidecimal formatted dump of a byte array.
        /// </summary>
        /// <param name="bytes">The byte array to dump.</param>
        /// <returns></returns>
        public static string HexDump(byte[] bytes)
        {
            if (bytes == null)
                return "<null>";

            if (bytes.Length == 0)
                return "<empty>";

            int bytesPerLine = 16;
            int bytesLength = bytes.Length;

            char[] HexChars = "0123456789ABCDEF".ToCharArray();

            // With 16 bytes per line, hex starts at column 11, and text starts at 11 + 48 + 1 + 2
            // = 62; with a two-character newline, a line is 80 characters.
            int firstHexColumn =
                  8                   // 8 characters for the address
                + 3;                  // 3 spaces

            int firstCharColumn = firstHexColumn
                + bytesPerLine * 3       // - 2 digit for the hexadecimal value and 1 space
                + (bytesPerLine - 1) / 8 // - 1 extra space every 8 characters from the 9th
                + 2;                  // 2 spaces 

            int lineLength = firstCharColumn
                + bytesPerLine           // - characters to show the ascii value
                + Environment.NewLine.Length; // Carriage return and line feed (should normally be 2)

            char[] line = (new String(' ', lineLength - Environment.NewLine.Length) + Environment.NewLine).ToCharArray();
            // The capacity is rounded up to whole lines. For example, 17 bytes need 2 lines, which
            // is 160 characters.
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder((bytesLength + bytesPerLine - 1) / bytesPerLine * lineLength);

            for (int i = 0; i < bytesLength; i += bytesPerLine)
            {
                // The offset is written as 8 hex digits from the top nibble down. For example, an
                // offset of 32 prints as 00000020.
                line[0] = HexChars[(i >> 28) & 0xF];
                line[1] = HexChars[(i >> 24) & 0xF];
                line[2] = HexChars[(i >> 20) & 0xF];
                line[3] = HexChars[(i >> 16) & 0xF];
                line[4] = HexChars[(i >> 12) & 0xF];
                line[5] = HexChars[(i >> 8) & 0xF];
                line[6] = HexChars[(i >> 4) & 0xF];
                line[7] = HexChars[(i >> 0) & 0xF];

                int hexColumn = firstHexColumn;
                int charColumn = firstCharColumn;

                for (int j = 0; j < bytesPerLine; j++)
                {
                    // After the eighth byte, one extra space splits the hex into two groups of
                    // eight.
                    if (j > 0 && (j & 7) == 0) hexColumn++;
                    // The last line is padded with spaces, so every line keeps the same width.
                    if (i + j >= bytesLength)
                    {
                        line[hexColumn] = ' ';
                        line[hexColumn + 1] = ' ';
                        line[charColumn] = ' ';
                    }
                    else
                    {
                        byte b = bytes[i + j];
                        line[hexColumn] = HexChars[(b >> 4) & 0xF];
                        line[hexColumn + 1] = HexChars[b & 0xF];
                        // Bytes below 32 are shown as dots; every other byte is cast straight to a
                        // char.
                        line[charColumn] = (char)(b < 32 ? '.' : (char)b);
                    }

                    hexColumn += 3;
                    charColumn++;
                }
                stringBuilder.Append(line);
            }

            // A leading newline is added so the dump starts on a fresh line, for example when it
            // follows a log prefix.
            return $"{Environment.NewLine}{stringBuilder.ToString()}";
        }

        /// <summary>
        /// A pseudo hex dump for strings, but is actually just the string.
        /// </summary>
        /// <param name="str">The string to return.</param>
        /// <returns></returns>
        public static string StringDump(string str)
        {
            if (str == null)
                return "<null>";

            if (str.Length == 0)
                return "<empty>";

            return str;
        }
    }

    /// <summary>
    /// Represents a UTF8 string.
    /// </summary>
    public partial class UTF8 : IDisposable
    {
        /// <summary>
        /// Gets the length of a UTF8 character.
        /// </summary>
        /// <value>
        /// The length of a UTF8 character.
        /// </value>
        public int CharacterLength { get; }

        /// <summary>
        /// Gets the length of the UTF8 text.
        /// </summary>
        /// <value>
        /// The length of the UTF8 text.
        /// </value>
        public int UTF8Length { get; }

        /// <summary>
        /// Gets or sets the UTF8bytes.
        /// </summary>
        /// <value>
        /// The UTF8bytes.
        /// </value>
        public IntPtr UTF8Bytes { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="UTF8"/> class.
        /// </summary>
        /// <param name="str">The string.</param>
        /// <exception cref="ArgumentNullException">str</exception>
        /// <exception cref="Exception">
        /// WideCharToMultiByte() failed. GetLastError returned {System.Runtime.InteropServices.Marshal.GetLastWin32Error()}
        /// or
        /// WideCharToMultiByte() failed. GetLastError returned {System.Runtime.InteropServices.Marshal.GetLastWin32Error()}
        /// or
        /// WideCharToMultiByte() return unexpected result. bufferSize = {bufferSize}, ret value = {ret}
        /// </exception>
        [ExcludeFromCodeCoverage]
        public UTF8(SecureString str)
        {
            if (str == null)
                throw new ArgumentNullException(nameof(str));

            this.CharacterLength = str.Length;
            // An empty string allocates nothing, so UTF8Bytes stays IntPtr.Zero and the length is
            // 0.
            if (this.CharacterLength == 0)
            {
                this.UTF8Length = 0;
                this.UTF8Bytes = IntPtr.Zero;
                return;
            }

            IntPtr wideCharBytes = IntPtr.Zero;

            try
            {
                // Marshal the wide character version of the secure string
                wideCharBytes = Marshal.SecureStringToGlobalAllocUnicode(str);


                // Determine the number of bytes we need to store the UTF8 string
                int bufferSize = WideCharToMultiByte(
                        65001, //CP_UTF8
                        0,           // default flags
                        wideCharBytes,
                        -1,
                        IntPtr.Zero,
                        0,
                        IntPtr.Zero,
                        IntPtr.Zero);

                // Passing -1 as the length makes the native call include the terminating null, so
                // bufferSize counts that extra byte.
                if (bufferSize == 0)
                    throw new Exception($"WideCharToMultiByte() failed. GetLastError returned {Marshal.GetLastWin32Error()}");


                // Allocate the buffer to hold the UTF8 bytes
                this.UTF8Bytes = Marshal.AllocHGlobal(bufferSize);
                // The reported length leaves out the terminating null. For example, "abc" needs 4
                // bytes, so UTF8Length is 3.
                this.UTF8Length = bufferSize - 1;


                // Do the actual conversion from Unicode to UTF8
                int ret = WideCharToMultiByte(
                        65001, //CP_UTF8
                        0,           // default flags
                        wideCharBytes,
                        -1,
                        this.UTF8Bytes,
                        bufferSize,
                        IntPtr.Zero,
                        IntPtr.Zero);

                if (ret == 0)
                    throw new Exception($"WideCharToMultiByte() failed. GetLastError returned {Marshal.GetLastWin32Error()}");

                // A second count that differs from the first means the text changed or was cut
                // short, so that result is rejected.
                if (ret != bufferSize)
                    throw new Exception($"WideCharToMultiByte() return unexpected result. bufferSize = {bufferSize}, ret value = {ret}");
            }
            finally
            {
                // The wide-character copy is zeroed and freed on every path. If a check above
                // throws, the UTF8Bytes buffer already allocated is still held.
                Marshal.ZeroFreeGlobalAllocUnicode(wideCharBytes);
            }
        }

        private unsafe void SecureZeroMemory(IntPtr intPtr, int size)
        {
            byte* ptr = (byte*)intPtr.ToPointer();

            // The bytes are written one at a time through a pointer, so the buffer is overwritten
            // in place.
            for (int i = 0; i < size; ++i)
            {
                ptr[i] = 0;
            }
        }

        /// <summary>
        /// Maps a UTF-16 (wide character) string to a new character string.
        /// </summary>
        /// <param name="CodePage">Code page of the string.</param>
        /// <param name="dwFlags">Conversion flags.</param>
        /// <param name="lpWideCharStr">A pointer to the UTF-16 encoded wide-character string to be converted.</param>
        /// <param name="cchWideChar">The number of characters in the string indicated by the lpWideCharStr parameter.</param>
        /// <param name="lpMultiByteStr">A pointer to a character string to receive the converted string.</param>
        /// <param name="cbMultiByte">The maximum number of bytes to be written to the buffer indicated by the lpMultiByteStr parameter.</param>
        /// <param name="lpDefaultChar">A pointer to the character string used when there is no translation for a character.</param>
        /// <param name="lpUsedDefaultChar">A pointer to a Boolean value.</param>
        /// <returns>Returns an integer value.</returns>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern int WideCharToMultiByte(uint CodePage, uint dwFlags,
                [In] IntPtr lpWideCharStr, int cchWideChar, IntPtr lpMultiByteStr, int cbMultiByte,
                IntPtr lpDefaultChar, IntPtr lpUsedDefaultChar);
    }
}
