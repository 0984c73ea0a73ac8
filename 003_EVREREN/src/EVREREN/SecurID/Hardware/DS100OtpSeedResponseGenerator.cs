using System;
using System.Linq;
using System.Security.Cryptography;
using EVREREN.SecurID.FidoUtils;

namespace EVREREN.SecurID.Hardware
{
    /// <summary>
    /// Builds the encrypted seed response for a secure device from the seed request attestation it
    /// sent. Each call creates a fresh ephemeral key pair and nonce, so two responses for the same
    /// seed never share key material.
    /// </summary>
    internal class DS100OtpSeedResponseGenerator
    {
        /// <summary>
        /// Required seed length in bytes; the same value is also used as the GCM tag size.
        /// </summary>
        private const int SeedLength = 16;
        /// <summary>
        /// Smallest accepted OTP interval, in seconds.
        /// </summary>
        private const int MinOtpInterval = 30;

        public DS100OtpSeedRequest SeedRequest { get; }

        public DS100OtpSeedResponseGenerator(byte[] seedRequestAttestationBytes)
        {
            if (seedRequestAttestationBytes == null)
            {
                throw new ArgumentNullException(nameof(seedRequestAttestationBytes));
            }

            // Parsing the attestation up front means the device public key and credential id are
            // ready before any response is built.
            SeedRequest = new DS100OtpSeedRequest(seedRequestAttestationBytes);
        }

        public DS100OtpSeedResponse GenerateSeedResponse(string credentialName, string tenant, int otpInterval, byte[] seed)
        {
            if (credentialName == null)
            {
                throw new ArgumentNullException(nameof(credentialName));
            }

            if (tenant == null)
            {
                throw new ArgumentNullException(nameof(tenant));
            }

            // Values such as 0 or negative numbers are rejected here, before any work is done.
            if (otpInterval < MinOtpInterval)
            {
                throw new ArgumentException($"Value cannot be less than {MinOtpInterval}", nameof(otpInterval));
            }

            if (seed == null)
            {
                throw new ArgumentNullException(nameof(seed));
            }

            if (seed.Length != SeedLength)
            {
                throw new ArgumentException($"Length must be {SeedLength}", nameof(seed));
            }

            // Generate nonce
            //------------------------
            byte[] nonce = new byte[12];
            // A 12-byte nonce is the standard AES-GCM nonce size, and it is returned with the
            // response so the device can decrypt.
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(nonce);
            }

            // Create seed response object
            //------------------------
            long timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // The timestamp is in Unix seconds, taken when the response is built.
            var seedResponseObjectObj = new DS100OtpSeedObject(seed, timestamp, credentialName, SeedRequest.CredentialId, tenant, otpInterval);
            byte[] seedResponseObjectBytes = seedResponseObjectObj.ToCbor();

            // Create AES-GCM encryption key
            //------------------------
            var secureDeviceEcDhParameters = new ECParameters
            {
                Curve = ECCurve.NamedCurves.nistP256,
                Q = new ECPoint
                {
                    X = SeedRequest.PublicKey.X.ToArray(),
                    Y = SeedRequest.PublicKey.Y.ToArray()
                }
            };

            using ECDiffieHellman secureDeviceEcdh = ECDiffieHellman.Create(secureDeviceEcDhParameters);
            using ECDiffieHellman otpEcdh = ECDiffieHellman.Create(ECCurve.NamedCurves.nistP256);
            // The AES key is the SHA-256 hash of the ECDH shared secret, so it is 32 bytes and
            // selects AES-256-GCM.
            byte[] aesKey = otpEcdh.DeriveKeyFromHash(secureDeviceEcdh.PublicKey, HashAlgorithmName.SHA256);

            // Encrypt seed response object
            //------------------------
            byte[] encryptedSeedResponseObject = AesGcmEncrypt(aesKey, nonce, seedResponseObjectBytes);

            // Create public key
            //------------------------
            ECParameters otpEcdhParameters = otpEcdh.ExportParameters(false);

            // The ephemeral public key goes to the device so it can derive the same shared secret
            // from its own private key.
            var publicKey = new PublicKey(
                CoseKeyType.EC2, CoseAlg.ECDH_ES256, CoseCurve.P256,
                otpEcdhParameters.Q.X, otpEcdhParameters.Q.Y
                );

            // The response carries ciphertext with the tag appended, the nonce, and the ephemeral
            // public key. The device needs all three to decrypt.
            return new DS100OtpSeedResponse(encryptedSeedResponseObject, nonce, publicKey);
        }

        /// <summary>
        /// Returns the ciphertext with the tag appended. For a 50-byte message the output is 50 +
        /// 16 = 66 bytes.
        /// </summary>
        private static byte[] AesGcmEncrypt(byte[] key, byte[] nonce, byte[] message)
        {
            // A 16-byte tag is the full GCM tag length.
            byte tagSize = (byte)SeedLength;
            using var aes = new AesGcm(key);
            var cipherText = new byte[message.Length];
            var tag = new byte[tagSize];
            aes.Encrypt(nonce, message, cipherText, tag);
            return cipherText.Concat(tag).ToArray();
        }
    }
}
