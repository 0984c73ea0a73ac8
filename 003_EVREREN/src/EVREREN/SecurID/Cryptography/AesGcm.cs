using System;
using System.Security.Cryptography;

namespace EVREREN.SecurID.Cryptography;

/// <summary>
/// An AES-GCM encryption class.
/// </summary>
internal class AesGcm
{
    private const int AuthenticationTagSizeBytes = 128 / 8;

    /// <summary>
    /// Aes-GCM encryption of specified data.
    /// </summary>
    /// 
    /// <param name="keyBytes">The key to use when encrypting the data.</param>
    /// <param name="data">Data to be encrypted.</param>
    /// <param name="nonce">Nonce for CTR encryption.</param>
    /// <returns>Encrypted data.</returns>
    public PinnedByteArray EncryptBlock(PinnedByteArray keyBytes, PinnedByteArray data, PinnedByteArray nonce)
    {
        if (keyBytes == null)
        {
            throw new ArgumentNullException(nameof(keyBytes));
        }
        if (data == null)
        {
            throw new ArgumentNullException(nameof(data));
        }

        using var aesGcm = new System.Security.Cryptography.AesGcm(keyBytes.Value);
        var tag = new byte[AuthenticationTagSizeBytes];
        var cipherBytes = new byte[data.Value.Length];

        // A null nonce throws a NullReferenceException here, because only the key and data are
        // checked for null.
        aesGcm.Encrypt(nonce.Value, data.Value, cipherBytes, tag);

        // Concat the cipherBytes and tag into the same array for transport (HSM behavior)
        var outputBytes = new byte[cipherBytes.Length + tag.Length];
        Array.Copy(cipherBytes, outputBytes, cipherBytes.Length);
        Array.Copy(tag, 0, outputBytes, cipherBytes.Length, tag.Length);

        return new PinnedByteArray(outputBytes);
    }

    /// <summary>
    /// Aes decryption of specified data.
    /// </summary>
    /// 
    /// <param name="keyBytes">The key to use when decrypting the data.</param>
    /// <param name="data">Data to be decrypted. This data must be greater than 16 bytes</param>
    /// <param name="nonce">Nonce for CTR encryption.</param>
    /// <returns>Decrypted data.</returns>
    public PinnedByteArray DecryptBlock(PinnedByteArray keyBytes, PinnedByteArray data, PinnedByteArray nonce)
    {
        if (keyBytes == null)
        {
            throw new ArgumentNullException(nameof(keyBytes));
        }
        if (data == null)
        {
            throw new ArgumentNullException(nameof(data));
        }
        // The input must hold at least one ciphertext byte plus the 16-byte tag. An input of
        // exactly 16 bytes is rejected.
        if (data.Value.Length <= AuthenticationTagSizeBytes)
        {
            throw new ArgumentException($"data value length must be greater than {AuthenticationTagSizeBytes}");
        }

        using var aesGcm = new System.Security.Cryptography.AesGcm(keyBytes.Value);
        var cipherBytes = new byte[data.Value.Length - AuthenticationTagSizeBytes];
        Array.Copy(data.Value, cipherBytes, cipherBytes.Length);

        var tag = new byte[AuthenticationTagSizeBytes];
        Array.Copy(data.Value, cipherBytes.Length, tag, 0, tag.Length);

        var outputBytes = new byte[cipherBytes.Length];

        // The framework throws if the tag does not verify, so unauthenticated plaintext is never
        // returned.
        aesGcm.Decrypt(nonce.Value, cipherBytes, tag, outputBytes);
        return new PinnedByteArray(outputBytes);
    }
}
