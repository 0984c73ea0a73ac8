using System.Security.Cryptography;

namespace EVREREN.SecurID.Cryptography;

/// <summary>
/// Conversions between RSA keys and their PKCS #8 PrivateKeyInfo encoding.
/// </summary>
internal static class RSAKeyUtils
{
    /// <summary>
    /// Encodes an RSA private key (parameters including the private part) as PKCS #8 PrivateKeyInfo.
    /// </summary>
    public static byte[] PrivateKeyToPKCS8(this RSAParameters rsaParameters)
    {
        using (var rsa = System.Security.Cryptography.RSA.Create())
        {
            rsa.ImportParameters(rsaParameters);
            return rsa.ExportPkcs8PrivateKey();
        }
    }

    /// <summary>
    /// Decodes a PKCS #8 PrivateKeyInfo into an RSA key; the caller disposes it.
    /// </summary>
    public static System.Security.Cryptography.RSA DecodePrivateKeyInfo(this byte[] privateKeyInfo)
    {
        var rsa = System.Security.Cryptography.RSA.Create();
        rsa.ImportPkcs8PrivateKey(privateKeyInfo, out _);
        return rsa;
    }
}
