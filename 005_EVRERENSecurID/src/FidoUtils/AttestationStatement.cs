/*
 * Holds the algorithm, signature and certificate list of an attestation statement as read-only
 * values that Attestation reads and writes. It does no checking of its own beyond rejecting null
 * inputs.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace EVREREN.SecurID.FidoUtils
{
    /// <summary>
    ///   Provides a .NET implementation of a FIDO2 Attestation Statement. Does not do any
    ///   verification of attestation signatures.
    /// </summary>
    public class AttestationStatement
    {
        public CoseAlg Alg { get; }

        public IReadOnlyList<byte> Signature { get; }

        public IReadOnlyList<X509Certificate2> Certificates { get; }

        public AttestationStatement(CoseAlg alg, byte[] signature, IEnumerable<X509Certificate2> certificates)
        {
            if (signature == null)
            {
                throw new ArgumentNullException(nameof(signature));
            }

            if (certificates == null)
            {
                throw new ArgumentNullException(nameof(certificates));
            }

            Alg = alg;
            // Signature and certificates are copied into new lists, so later changes to the
            // caller's array or sequence do not reach this object.
            Signature = new List<byte>(signature);
            Certificates = new List<X509Certificate2>(certificates);
        }
    }
}
