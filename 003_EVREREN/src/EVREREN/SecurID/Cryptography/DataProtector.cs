using System;
using System.Security.Cryptography;

namespace EVREREN.SecurID.Cryptography;

/// <summary>
/// Provides methods encrypting and decrypting data.
/// </summary>
internal static class DataProtector
{
    /// <summary>
    /// Encrypts data.
    /// </summary>
    /// <param name="data">data to be encrypted</param>
    /// <returns>encrypted data</returns>
    public static byte[] ProtectData(byte[] data)
    {
        if (data == null)
        {
            throw new ArgumentNullException(nameof(data));
        }

        if (data.Length == 0)
        {
            throw new ArgumentException("Length cannot be zero", nameof(data));
        }

        // The data is bound to the current Windows user, so another account cannot unprotect it.
        // No extra entropy is used.
        return ProtectedData.Protect(data, null, DataProtectionScope.CurrentUser);
    }

    /// <summary>
    /// Decrypts data.
    /// </summary>
    /// <param name="protectedData">data to be decrypted</param>
    /// <returns>decrypted data</returns>
    public static byte[] UnprotectData(byte[] protectedData)
    {
        if (protectedData == null)
        {
            throw new ArgumentNullException(nameof(protectedData));
        }

        if (protectedData.Length == 0)
        {
            throw new ArgumentException("Length cannot be zero", nameof(protectedData));
        }

        return ProtectedData.Unprotect(protectedData, null, DataProtectionScope.CurrentUser);
    }
}
