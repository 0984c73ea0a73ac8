using System;

namespace EVREREN.SecurID.Cryptography;

/// <summary>
/// A set of client authentication credentials and client identifier used in MAS communication.
/// </summary>
internal class MasClientInfo
{
    /// <summary>
    /// Self-signed certificate contain a RSA public key with private key certificate.
    /// </summary>
    public byte[] Certificate { get; set; }

    /// <summary>
    /// Private key of the RSA private public key pair associated with the certificate,
    /// encrypted with Aes GCM.
    /// </summary>
    public byte[] ProtectedPrivateKey { get; set; }

    /// <summary>
    /// String version of the client certificate subject's Common Name and the Authenticator MAS Rest Service client identifier.
    /// Recommended value is a lowercase GUID without dashes.
    /// </summary>
    public string ClientId { get; set; }

    /// <summary>
    /// Duration between the clients (desktop) time and the server (mas) time
    /// </summary>
    public TimeSpan ServerTimeOffset { get; set; }
}
