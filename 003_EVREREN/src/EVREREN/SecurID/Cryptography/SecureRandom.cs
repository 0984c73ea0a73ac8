using System.Security.Cryptography;

namespace EVREREN.SecurID.Cryptography;

/// <summary>
/// Source of cryptographically secure random bytes.
/// </summary>
internal static class SecureRandom
{
    /// <summary>
    /// Returns <paramref name="count"/> random bytes from the system's cryptographic generator, pinned;
    /// the caller disposes them.
    /// </summary>
    public static PinnedByteArray GetSecureRandomBytes(int count)
    {
        var bytes = new PinnedByteArray(new byte[count]);
        RandomNumberGenerator.Fill(bytes.Value);
        return bytes;
    }
}
