using System;

namespace PrivoDor.Core.Helpers
{
    /// <summary>
    /// Reads the seed out of the decoded content of a Base64Url-named software token file.
    /// </summary>
    public static class AppSid
    {
        /// <summary>
        /// The content starts with a header whose first byte is the format version; the seed is
        /// what follows the header.
        /// </summary>
        public static byte[] AppSid_ByteFilePhraseProact(byte[] fileBytes, byte version, int headerLength)
        {
            if (fileBytes == null || fileBytes.Length <= headerLength || fileBytes[0] != version)
            {
                throw new FormatException("Unsupported software token file format.");
            }

            return fileBytes.AsSpan(headerLength).ToArray();
        }
    }
}
