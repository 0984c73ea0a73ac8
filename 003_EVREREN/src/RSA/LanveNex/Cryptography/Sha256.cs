/*
 * Hashes input with SHA-256 through one SHA256 instance created with the object; string overloads
 * encode as UTF-8, and every path ends in ComputeHashToBytes(byte[]), whose 32-byte digest is
 * returned raw, as hex or as Base64.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace EVREREN.SecurID.Cryptography
{
    public class Sha256 : IDisposable
    {
        public void Dispose()
        {
            _sha256?.Dispose();
            // Clearing the field makes a second Dispose harmless, but any hash call afterwards
            // fails on the null field.
            _sha256 = null;
        }

        public byte[] ComputeHashToBytes(byte[] bytes)
        {
            return _sha256.ComputeHash(bytes);
        }

        public byte[] ComputeHashToBytes(string str)
        {
            var bytes = Encoding.UTF8.GetBytes(str);
            return ComputeHashToBytes(bytes);
        }

        public string ComputeHashToHexString(byte[] bytes)
        {
            // BitConverter.ToString writes byte pairs joined by dashes; removing them leaves 64
            // uppercase hex characters.
            return BitConverter.ToString(ComputeHashToBytes(bytes)).Replace("-", "");
        }

        public string ComputeHashToHexString(string str)
        {
            var bytes = Encoding.UTF8.GetBytes(str);
            return ComputeHashToHexString(bytes);
        }

        public string ComputeHashToBase64String(byte[] bytes)
        {
            // The 32 digest bytes encode to 44 Base64 characters ending in one '=' pad.
            return Convert.ToBase64String(ComputeHashToBytes(bytes));
        }

        public string ComputeHashToBase64String(string str)
        {
            var bytes = Encoding.UTF8.GetBytes(str);
            return ComputeHashToBase64String(bytes);
        }

        private SHA256 _sha256 = SHA256.Create();
    }
}
