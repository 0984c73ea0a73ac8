/*
 * Wraps content for the MAS service in two layers and unwraps replies in the reverse order. The
 * first layer is a JWS signed with the client's RSA private key; the second is a JWE encrypted to
 * the server's RSA public key. The client key is stored DPAPI-protected in MasClientInfo and is
 * unprotected and imported into a new RSACng on each use, while the server key is imported from
 * its raw public key bytes. Both envelope methods rely on the two-argument constructor, since the
 * parameterless one leaves both properties null.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

using Jose;

namespace EVREREN.SecurID.Cryptography;

internal class MasContext
{
    private static readonly DateTime DateTimeEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    public byte[] MasServerPublicKey { get; }
    public MasClientInfo MasClientInfo { get; }

    public MasContext()
    {
    }

    public MasContext(byte[] masServerPublicKey, MasClientInfo masClientCertificateAndPrivateKey)
    {
        MasServerPublicKey = masServerPublicKey ?? throw new ArgumentNullException(nameof(masServerPublicKey));
        MasClientInfo = masClientCertificateAndPrivateKey ?? throw new ArgumentNullException(nameof(masClientCertificateAndPrivateKey));
    }

    /// <summary>
    /// Whole seconds since the Unix epoch in UTC; the cast to int drops the fraction, so a time
    /// 90.7 seconds after the epoch gives 90.
    /// </summary>
    private int GetSecondsSinceEpoch(DateTime dateTime)
    {
        return (int)(dateTime - DateTimeEpoch).TotalSeconds;
    }

    /// <summary>
    /// Generates JWE containing a signed JWT encrypted with the MAS service's RSA public key.
    /// </summary>
    public string CreateEnvelope(string content, bool includeSigner)
    {
        // Adding ServerTimeOffset makes the ts header follow server time rather than the desktop
        // clock.
        var clientTime = DateTime.UtcNow + MasClientInfo.ServerTimeOffset;
        // jwt timestamp is in seconds, but DateTime.Tostring("O") produces string with billionths of a second precision
        var tsInSecondsSinceEpoch = GetSecondsSinceEpoch(clientTime);

        // kid carries the client identifier and ts the shifted signing time in epoch seconds.
        var jwsExtraHeaders = new Dictionary<string, object>
        {
            {"kid", MasClientInfo.ClientId},
            {"ts", tsInSecondsSinceEpoch}
        };

        var clientRsaCryptoService = GetClientPrivateKey();

        // When requested, the client's public exponent and modulus are embedded, base64 encoded,
        // as a JWK header beside the signature.
        if (includeSigner)
        {
            var publicKeyParams = clientRsaCryptoService.ExportParameters(false);
            // "RSA" will be removed by the SDK when serializing using a .NET key.
            var jwk = new Dictionary<string, object>
            {
                { "kty", "RSA" },
                { "kid", MasClientInfo.ClientId },
                { "e", Convert.ToBase64String(publicKeyParams.Exponent) },
                { "n", Convert.ToBase64String(publicKeyParams.Modulus) }
            };
            jwsExtraHeaders.Add("jwk", jwk);
        }

        // The signed JWS string becomes the JWE payload and cty JWT marks that nesting; the
        // content key is wrapped with RSA-OAEP-256 and the payload encrypted with AES-256-GCM.
        var envelope = JWT.Encode(content, clientRsaCryptoService, JwsAlgorithm.RS256, jwsExtraHeaders);
        var jweExtraHeaders = new Dictionary<string, object>
        {
            { "cty", "JWT" }
        };
        var serverRsaPublicKey = GetServerPublicKey();
        return JWT.Encode(envelope, serverRsaPublicKey, JweAlgorithm.RSA_OAEP_256, JweEncryption.A256GCM, extraHeaders: jweExtraHeaders);
    }

    /// <summary>
    /// Verify an openSignup envelope
    /// </summary>
    /// <returns>Content of the envelope</returns>
    public string OpenEnvelope(string envelope)
    {
        var clientRsaCryptoService = GetClientPrivateKey();
        // The inner decode decrypts the JWE with the client private key; the outer decode verifies
        // the resulting JWS with the server public key and returns its payload.
        return JWT.Decode(JWT.Decode(envelope, clientRsaCryptoService), GetServerPublicKey());
    }

    private RSACng GetClientPrivateKey()
    {
        // The stored bytes are a DPAPI CurrentUser blob of a PKCS#8 private key, so only the same
        // user account can unprotect them.
        var rsaParams = DataProtector.UnprotectData(MasClientInfo.ProtectedPrivateKey).DecodePrivateKeyInfo().ExportParameters(true);
        var rsaCryptoService = new RSACng();
        rsaCryptoService.ImportParameters(rsaParams);
        return rsaCryptoService;
    }

    private RSACng GetServerPublicKey()
    {
        var rsaCryptoService = new RSACng();
        // MasServerPublicKey must hold a PKCS#1 RSAPublicKey encoding, and other content makes the
        // import throw.
        rsaCryptoService.ImportRSAPublicKey(MasServerPublicKey.AsSpan(), out _);
        return rsaCryptoService;
    }
}
