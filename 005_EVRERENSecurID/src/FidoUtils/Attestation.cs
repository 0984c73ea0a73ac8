/*
 * Turns a CBOR attestation object into its format name, AuthData and AttestationStatement, or
 * assembles one from those parts, and serializes it back to CBOR. The parsing constructor reads
 * the top-level map one entry at a time through ReadAttestationMapEntry. That method accepts text
 * keys or integer keys and hands the attStmt submap to ReadAttestationStatementMap and
 * ReadCertificates. GetBytes reverses this with integer keys and the two writer helpers. Both
 * verification methods treat the first certificate of the statement as the signer: VerifySignature
 * checks the signature bytes, VerifyAttestationCertificate checks that certificate's chain, and a
 * full check needs both.
 */
using System;
using System.Collections.Generic;
using System.Formats.Cbor;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace EVREREN.SecurID.FidoUtils
{
    /// <summary>
    /// Provides a .NET implementation of a browser-generated FIDO2 Attestation.
    /// </summary>
    public class Attestation
    {
        /// <summary>
        /// Each integer key and text key pair names the same entry. Parsed input may use either
        /// form, while GetBytes writes only the integer keys.
        /// </summary>
        private const int FormatKeyInt = 0x01;
        private const string FormatKeyString = "fmt";
        private const int AuthDataKeyInt = 0x02;
        private const string AuthDataKeyString = "authData";
        private const int AttestationStatementKeyInt = 0x03;
        private const string AttestationStatementKeyString = "attStmt";

        /// <summary>
        /// Gets the String of the Format
        /// </summary>
        public string Format { get; private set; }

        /// <summary>
        /// Gets the AttestationStatement
        /// </summary>
        public AttestationStatement AttestationStatement { get; private set; }

        /// <summary>
        /// Gets the AuthData
        /// </summary>
        public AuthData AuthData { get; private set; }

        /// <summary>
        /// Initialize the Attestation object from the given CBOR-encoded attestation returned from the
        /// browser
        /// </summary>
        /// <param name="attestationBytes">The Attestation byte array</param>
        public Attestation(byte[] attestationBytes)
        {
            if (attestationBytes == null)
            {
                throw new ArgumentNullException(nameof(attestationBytes));
            }

            // The reader works directly on the caller's bytes. The first CBOR item must be a map,
            // otherwise ReadStartMap throws.
            var cborReader = new CborReader(attestationBytes);

            // ReadStartMap gives null for an indefinite-length map, so entries are read until the
            // end marker. For a definite map, the count says exactly how many entries follow.
            var mapCount = cborReader.ReadStartMap();
            if (mapCount == null)
            {
                while (cborReader.PeekState() != CborReaderState.EndMap)
                {
                    ReadAttestationMapEntry(cborReader);
                }
            }
            else
            {
                for (var i = 0; i < mapCount; i++)
                {
                    ReadAttestationMapEntry(cborReader);
                }
            }

            // ReadEndMap throws if the reader is not at the end of the map. Properties whose keys
            // never appeared stay null.
            cborReader.ReadEndMap();
        }

        /// <summary>
        /// Initialize the Attestation object from the given AttestationStatement and AuthData
        /// property objects
        /// </summary>
        /// <param name="authData">Auth data</param>
        /// <param name="attestationStatement">Attestation statement</param>
        public Attestation(AuthData authData, AttestationStatement attestationStatement)
        {
            // The format is set to "packed" here, whatever kind of statement is passed in.
            Format = "packed";
            // AuthDataKeyString holds "authData", so the exception carries the same parameter name
            // that nameof would give.
            AuthData = authData ?? throw new ArgumentNullException(AuthDataKeyString);
            AttestationStatement = attestationStatement ?? throw new ArgumentNullException(nameof(attestationStatement));
        }

        /// <summary>
        /// Gets the attestation as bytes
        /// </summary>
        public byte[] GetBytes()
        {
            // Serialize this Attestation to CBOR
            var cborWriter = new CborWriter(CborConformanceMode.Strict);
            // Writes three entries in the order fmt (1), attStmt (3), authData (2). The fmt value
            // written is the literal "packed" rather than the Format property.
            cborWriter.WriteStartMap(3);
            cborWriter.WriteInt32(FormatKeyInt);
            cborWriter.WriteTextString("packed");
            cborWriter.WriteInt32(AttestationStatementKeyInt);
            WriteAttestationStatementMap(cborWriter);
            cborWriter.WriteInt32(AuthDataKeyInt);
            // authData is written as one byte string holding AuthData's own encoding, the same
            // form the parsing constructor reads back into a new AuthData.
            cborWriter.WriteByteString(AuthData.GetBytes());
            cborWriter.WriteEndMap();

            return cborWriter.Encode();
        }

        /// <summary>
        /// Verify the signature using the credential's public key
        /// </summary>
        /// <param name="clientDataHash">Client data hash</param>
        public bool VerifySignature(byte[] clientDataHash = null)
        {
            // Get the data used for signature verification
            var signedData = new List<byte>(AuthData.GetBytes());
            // The signed bytes are authData followed directly by the client data hash. When no
            // hash is given, only authData is checked.
            if (clientDataHash != null)
            {
                signedData.AddRange(clientDataHash);
            }

            // With no certificate there is no key to verify against, so the method reports failure
            // instead of throwing, unlike VerifyAttestationCertificate.
            if (AttestationStatement.Certificates.Count == 0)
            {
                return false; // No certificates to check for signature type
            }

            // The public key comes from the first certificate. GetECDsaPublicKey yields null for a
            // key that is not EC, and that case is turned into false.
            var key = AttestationStatement.Certificates[0].GetECDsaPublicKey();
            if (key == null)
            {
                return false; // Only support EC keys
            }

            // Verify the signature
            HashAlgorithmName? hashAlgorithmName = AttestationStatement.Alg switch

            {
                CoseAlg.RS256 => HashAlgorithmName.SHA256,
                CoseAlg.ES256 => HashAlgorithmName.SHA256,
                CoseAlg.ES384 => HashAlgorithmName.SHA384,
                CoseAlg.ES512 => HashAlgorithmName.SHA512,
                _ => null,
            };

            // COSE values outside the four listed map to null, including Unspecified when the
            // statement had no alg. For example, ES384 selects SHA-384 and ES512 selects SHA-512.
            if (hashAlgorithmName == null)
            {
                return false; // Invalid or unsupported COSE algorithm value
            }

            // The signature is expected as a DER-encoded sequence of r and s, not as the
            // fixed-width concatenation of the two values.
            return key.VerifyData(
                signedData.ToArray(),
                AttestationStatement.Signature.ToArray(),
                hashAlgorithmName.Value,
                DSASignatureFormat.Rfc3279DerSequence);
        }

        /// <summary>
        /// Checks that the attestation's signature chains to a given root CA certificate. This is
        /// necessary, but not sufficient, in verifying the attestation's signature. Use VerifySignature()
        /// to fully verify the signature itself.
        /// </summary>
        /// <param name="trustedRootCACertificate">Security certificate to use as the root of trust</param>
        /// <returns>True if the certificate is trusted. False otherwise</returns>
        public bool VerifyAttestationCertificate(X509Certificate2 trustedRootCACertificate)
        {
            if (trustedRootCACertificate == null)
            {
                throw new ArgumentNullException(nameof(trustedRootCACertificate));
            }

            // A missing certificate throws here, whereas VerifySignature returns false for the
            // same case.
            if (AttestationStatement.Certificates.Count == 0)
            {
                throw new System.Exception("The AttestationStatement does not contain a certificate.");
            }

            // Revocation is not consulted. CustomRootTrust makes the chain end only at
            // certificates in CustomTrustStore, so the machine's own root store plays no part.
            var chainPolicy = new X509ChainPolicy
            {
                RevocationMode = X509RevocationMode.NoCheck,
                TrustMode = X509ChainTrustMode.CustomRootTrust
            };

            // Index 0 is the certificate being validated. Every later certificate is offered only
            // as a possible intermediate, in any order.
            for (var i = 1; i < AttestationStatement.Certificates.Count; i++)
            {
                chainPolicy.ExtraStore.Add(AttestationStatement.Certificates[i]);
            }

            // The chain is disposed when the method returns. Build returns false, rather than
            // throwing, for a chain that does not reach the given root.
            using var chain = new X509Chain();
            chain.ChainPolicy = chainPolicy;
            chain.ChainPolicy.CustomTrustStore.Add(trustedRootCACertificate);
            return chain.Build(AttestationStatement.Certificates[0]);
        }


        /// <summary>
        /// Reads the attStmt submap, whose keys are text strings; a null mapCount means indefinite
        /// length, read up to the end marker. alg falls back to Unspecified when absent. A missing
        /// "sig" or "x5c" leaves a null, and the AttestationStatement constructor then throws
        /// ArgumentNullException.
        /// </summary>
        private AttestationStatement ReadAttestationStatementMap(CborReader cborReader, int? mapCount)
        {
            var alg = CoseAlg.Unspecified;
            byte[] signature = null;
            IEnumerable<X509Certificate2> certificates = null;

            if (mapCount == null)
            {
                while (cborReader.PeekState() != CborReaderState.EndMap)
                {
                    var attestationStatementKey = cborReader.ReadTextString();
                    switch (attestationStatementKey)
                    {
                        case "alg":
                            {
                                // The integer is cast to CoseAlg without a range check, so an
                                // unknown algorithm number is kept as is and later makes
                                // VerifySignature return false.
                                alg = (CoseAlg)cborReader.ReadInt32();
                                break;
                            }
                        case "sig":
                            {
                                signature = cborReader.ReadByteString();
                                break;
                            }

                        case "x5c":
                            {
                                var arrayCount = cborReader.ReadStartArray();
                                if (arrayCount != null)
                                {
                                    certificates = ReadCertificates(cborReader, (int)arrayCount);
                                    cborReader.ReadEndArray();
                                }

                                break;
                            }
                    }
                }
            }
            else
            {
                for (var i = 0; i < mapCount; i++)
                {
                    var attestationStatementKey = cborReader.ReadTextString();
                    switch (attestationStatementKey)
                    {
                        case "alg":
                            {
                                alg = (CoseAlg)cborReader.ReadInt32();
                                break;
                            }
                        case "sig":
                            {
                                signature = cborReader.ReadByteString();
                                break;
                            }

                        case "x5c":
                            {
                                var arrayCount = cborReader.ReadStartArray();
                                // ReadCertificates receives the count as given, whether definite
                                // or null.
                                certificates = ReadCertificates(cborReader, arrayCount);
                                cborReader.ReadEndArray();
                                break;
                            }
                    }
                }
            }

            return new AttestationStatement(alg, signature, certificates);
        }

        /// <summary>
        /// Writes the statement as a definite map of three text-keyed entries, unlike the
        /// integer-keyed outer map. alg is written as the enum's underlying number.
        /// </summary>
        private void WriteAttestationStatementMap(CborWriter cborWriter)
        {
            cborWriter.WriteStartMap(3);
            cborWriter.WriteTextString("alg");
            cborWriter.WriteInt32((int)AttestationStatement.Alg);
            cborWriter.WriteTextString("sig");
            // Signature is held as an IReadOnlyList, so it is copied into an array for the writer.
            var signature = AttestationStatement.Signature.ToArray();
            cborWriter.WriteByteString(signature);
            cborWriter.WriteTextString("x5c");
            WriteCertificatesArray(cborWriter);
            cborWriter.WriteEndMap();
        }

        /// <summary>
        /// Each array item must be a byte string holding one DER certificate. A null count reads
        /// items until the end marker; otherwise exactly that many items are read.
        /// </summary>
        private IEnumerable<X509Certificate2> ReadCertificates(CborReader cborReader, int? arrayCount)
        {
            var certificates = new List<X509Certificate2>();
            if (arrayCount == null)
            {
                while (cborReader.PeekState() != CborReaderState.EndArray)
                {
                    var certificateBytes = cborReader.ReadByteString();
                    certificates.Add(new X509Certificate2(certificateBytes));
                }
            }
            else
            {
                for (var i = 0; i < arrayCount; i++)
                {
                    var certificateBytes = cborReader.ReadByteString();
                    certificates.Add(new X509Certificate2(certificateBytes));
                }
            }

            return certificates;
        }

        /// <summary>
        /// Certificates keep their order, so the signer stays at index 0 after a round trip through
        /// GetBytes and the parsing constructor.
        /// </summary>
        private void WriteCertificatesArray(CborWriter cborWriter)
        {
            cborWriter.WriteStartArray(AttestationStatement.Certificates.Count);
            foreach (var certificate in AttestationStatement.Certificates)
            {
                cborWriter.WriteByteString(certificate.RawData);
            }
            cborWriter.WriteEndArray();
        }

        /// <summary>
        /// Reads one key and its value. A text key at the front selects the text-key switch, and
        /// anything else is read as an integer; browser-produced objects use text keys, while
        /// GetBytes output uses integers.
        /// </summary>
        private void ReadAttestationMapEntry(CborReader cborReader)
        {
            if (cborReader.PeekState() == CborReaderState.TextString)
            {
                string key;
                key = cborReader.ReadTextString();
                switch (key)
                {
                    case var k when k == FormatKeyString:
                        Format = cborReader.ReadTextString();
                        break;
                    case var k when k == AuthDataKeyString:
                        {
                            var authDataBytes = cborReader.ReadByteString();
                            AuthData = new AuthData(authDataBytes);
                            break;
                        }
                    case var k when k == AttestationStatementKeyString:
                        {
                            var mapCount = cborReader.ReadStartMap();
                            AttestationStatement = ReadAttestationStatementMap(cborReader, mapCount);
                            cborReader.ReadEndMap();
                            break;
                        }
                }

                // Returning here keeps the text-key path from falling into the integer read below.
                return;
            }

            // ReadInt32 throws when the key is neither text nor an integer.
            var key1 = cborReader.ReadInt32();
            switch (key1)
            {
                case FormatKeyInt:
                    Format = cborReader.ReadTextString();
                    break;
                case AuthDataKeyInt:
                    {
                        var authDataBytes = cborReader.ReadByteString();
                        AuthData = new AuthData(authDataBytes);
                        break;
                    }
                case AttestationStatementKeyInt:
                    {
                        var mapCount = cborReader.ReadStartMap();
                        AttestationStatement = ReadAttestationStatementMap(cborReader, mapCount);
                        cborReader.ReadEndMap();
                        break;
                    }
            }
        }
    }
}
