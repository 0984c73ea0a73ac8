using System;
using System.Buffers.Text;
using System.IO;
using System.Text.RegularExpressions;

namespace PrivoDor.Core.Helpers
{
    /// <summary>
    /// Tells the two kinds of software token file apart by their names (a GUID in hexadecimal, or
    /// Base64Url text) and reads them.
    /// </summary>
    public static class HexTypeImportFileBasedSoftwareTokenHelper
    {
        public static bool IsFileNameMatchHexadecimalGUIDPattern(string fileName, string hexadecimalGuidPattern)
        {
            return Regex.IsMatch(fileName, hexadecimalGuidPattern);
        }

        /// <summary>
        /// True when the file name, without extension, uses only the Base64Url alphabet.
        /// </summary>
        public static bool IsFileNameMatchBase64UrlPattern(string filePath)
        {
            return Regex.IsMatch(Path.GetFileNameWithoutExtension(filePath), "^[A-Za-z0-9_-]+$");
        }

        /// <summary>
        /// The GUID of the file name written with hyphens, e.g. "0f8fad5b-d9cb-469f-a165-70867728950e".
        /// </summary>
        public static string FormFilenameInSDKConvention(string filePath)
        {
            return Guid.ParseExact(Path.GetFileNameWithoutExtension(filePath), "N").ToString("D");
        }

        /// <summary>
        /// The bytes of a file whose content is Base64Url text.
        /// </summary>
        public static byte[] GetBase64UrlDecodedFileBytes(string filePath)
        {
            return Base64Url.DecodeFromChars(File.ReadAllText(filePath).Trim());
        }
    }
}
