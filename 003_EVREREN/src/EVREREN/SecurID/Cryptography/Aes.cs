using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace EVREREN.SecurID.Cryptography;

/// <summary>
/// An AES encryption class.
/// </summary>
internal class Aes
{
    /// <summary>
    /// AES Cipher Mode
    /// </summary>
    public enum CipherMode
    {
        ECB,
        CBC
    }

    /// <summary>
    /// The AES key size in bits.
    /// </summary>
    public const int KeySize = 128;

    /// <summary>
    /// The AES key size in bytes.
    /// </summary>
    public const int KeySizeBytes = KeySize / 8;

    /// <summary>
    /// The size of the AES block size in bits.
    /// </summary>
    public const int BlockSize = 128;

    /// <summary>
    /// The size of the AES block size in bytes.
    /// </summary>
    public const int BlockSizeBytes = BlockSize / 8;

    /// <summary>
    /// NIST Test Key
    /// </summary>
    public static readonly byte[] NistTestKey = new byte[] { 0x00, 0x01, 0x02, 0x03, 0x05, 0x06, 0x07, 0x08, 0x0A, 0x0B, 0x0C, 0x0D, 0x0F, 0x10, 0x11, 0x12 };

    /// <summary>
    /// NIST Plaintext
    /// </summary>
    public static readonly byte[] NistPlaintext = new byte[] { 0x50, 0x68, 0x12, 0xA4, 0x5F, 0x08, 0xC8, 0x89, 0xB9, 0x7F, 0x59, 0x80, 0x03, 0x8B, 0x83, 0x59 };

    /// <summary>
    /// NIST Expected Ciphertext
    /// </summary>
    public static readonly byte[] NistExpectedCiphertext = new byte[] { 0xD8, 0xF5, 0x32, 0x53, 0x82, 0x89, 0xEF, 0x7D, 0x06, 0xB5, 0x06, 0xA4, 0xFD, 0x5B, 0xE9, 0xC9 };

    private readonly System.Security.Cryptography.CipherMode _cipherMode;

    /// <summary>
    /// Only ECB and CBC map to a framework mode. Any other enum value is rejected here so that no
    /// instance carries an unset mode.
    /// </summary>
    public Aes(CipherMode cipherMode)
    {
        switch (cipherMode)
        {
        case CipherMode.ECB:
            _cipherMode = System.Security.Cryptography.CipherMode.ECB;
            break;
        case CipherMode.CBC:
            _cipherMode = System.Security.Cryptography.CipherMode.CBC;
            break;
        default:
            throw new ArgumentException("CipherMode not supported", nameof(cipherMode));
        }
    }

    /// <summary>
    /// Aes encryption of specified data using a 128-bit key.
    /// </summary>
    /// 
    /// <param name="keyBytes">128-bit key to use when encrypting the data.</param>
    /// <param name="ivBytes">The initialization vector. If null, a 128-bit zero array is used.</param>
    /// <param name="data">Data to be encrypted.</param>
    /// <returns>Encrypted data.</returns>
    public PinnedByteArray EncryptBlock(PinnedByteArray keyBytes, PinnedByteArray ivBytes, PinnedByteArray data)
    {
        if (keyBytes == null)
        {
            throw new ArgumentNullException(nameof(keyBytes));
        }
        if (keyBytes.Value.Length != KeySizeBytes)
        {
            throw new ArgumentException($"Argument length must be {KeySizeBytes}", nameof(keyBytes));
        }
        if (data == null)
        {
            throw new ArgumentNullException(nameof(data));
        }

        // A zero IV is created only when the caller passed none. The flag makes sure the finally
        // block wipes that buffer and never one the caller owns.
        bool disposeIv = false;
        if (ivBytes == null)
        {
            ivBytes = new PinnedByteArray(new byte[BlockSizeBytes]);
            disposeIv = true;
        }

        try
        {
            using var aes = System.Security.Cryptography.Aes.Create();
            aes.Mode = _cipherMode;
            aes.BlockSize = BlockSize;
            // With no padding, the data length must be a multiple of 16 bytes. Otherwise
            // FlushFinalBlock throws, because nothing here pads the input.
            aes.Padding = PaddingMode.None;

            using (var encryptor = aes.CreateEncryptor(keyBytes.Value, ivBytes.Value))
            {
                using var msEncrypt = new MemoryStream();
                using var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write);
                csEncrypt.Write(data.Value, 0, data.Value.Length);
                csEncrypt.FlushFinalBlock();
                return new PinnedByteArray(msEncrypt.ToArray());
            }
        }
        finally
        {
            if (disposeIv)
            {
                ivBytes?.Dispose();
            }
        }
    }

    /// <summary>
    /// Aes decryption of specified data using a 128-bit key.
    /// </summary>
    /// 
    /// <param name="keyBytes">128-bit key to use when decrypting the data.</param>
    /// <param name="ivBytes">The initialization vector. If null, a 128-bit zero array is used.</param>
    /// <param name="data">Data to be decrypted.</param>
    /// <returns>Decrypted data.</returns>
    public PinnedByteArray DecryptBlock(PinnedByteArray keyBytes, PinnedByteArray ivBytes, PinnedByteArray data)
    {
        if (keyBytes == null)
        {
            throw new ArgumentNullException(nameof(keyBytes));
        }
        if (keyBytes.Value.Length != KeySizeBytes)
        {
            throw new ArgumentException($"Argument length must be {KeySizeBytes}", nameof(keyBytes));
        }
        if (data == null)
        {
            throw new ArgumentNullException(nameof(data));
        }
        // Decryption accepts exactly one 16-byte block. Longer ciphertext has to be split by the
        // caller.
        if (data.Value.Length != BlockSizeBytes)
        {
            throw new ArgumentException($"Argument length must be {BlockSizeBytes}", nameof(data));
        }

        bool disposeIv = false;
        if (ivBytes == null)
        {
            ivBytes = new PinnedByteArray(new byte[BlockSizeBytes]);
            disposeIv = true;
        }

        try
        {
            using var aes = System.Security.Cryptography.Aes.Create();
            aes.Mode = _cipherMode;
            aes.BlockSize = BlockSize;
            aes.Padding = PaddingMode.None;

            using (var decryptor = aes.CreateDecryptor(keyBytes.Value, ivBytes.Value))
            {
                using var msDecrypt = new MemoryStream(data.Value);
                using var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read);
                var dataBytes = new byte[data.Value.Length];
                // A single Read on the CryptoStream is expected to return the whole block. A short
                // read is treated as an error rather than retried.
                var bytesRead = csDecrypt.Read(dataBytes, 0, data.Value.Length);
                if (bytesRead != dataBytes.Length)
                {
                    throw new Exception($"CryptoStream bytes read is {bytesRead}. Expected {dataBytes.Length}");
                }
                dataBytes = dataBytes.Take(bytesRead).ToArray(); // Trim the array size to match bytesRead

                return new PinnedByteArray(dataBytes);
            }
        }
        finally
        {
            if (disposeIv)
            {
                ivBytes?.Dispose();
            }
        }
    }
}
