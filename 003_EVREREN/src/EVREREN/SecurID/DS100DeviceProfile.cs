using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using EVREREN.SecurID.FidoUtils;

namespace EVREREN.SecurID
{
    /// <summary>
    /// Represents the device profile of a DS100.
    /// </summary>
    public class DS100DeviceProfile
    {
        /// <summary>
        /// Gets the attestation.
        /// </summary>
        public Attestation Attestation { get; }

        /// <summary>
        /// Gets device profile signature.
        /// </summary>
        public IReadOnlyList<byte> Signature => Attestation.AttestationStatement.Signature;

        /// <summary>
        /// Gets the certificates.
        /// </summary>
        public IReadOnlyList<X509Certificate2> Certificates => Attestation.AttestationStatement.Certificates;

        /// <summary>
        /// Gets device's battery state.
        /// </summary>
        public DS100BatteryStatus BatteryStatus => (DS100BatteryStatus)(int)Attestation.AuthData.Extensions["batteryStatus"].Value;

        /// <summary>
        /// Gets device model.
        /// </summary>
        public string DeviceModel => (string)Attestation.AuthData.Extensions["deviceModel"].Value;

        /// <summary>
        /// Gets device serial number.
        /// </summary>
        public string DeviceSerialNumber => (string)Attestation.AuthData.Extensions["deviceSN"].Value;

        /// <summary>
        /// Gets device firmware version.
        /// </summary>
        public string FwVersion => (string)Attestation.AuthData.Extensions["fwVersion"].Value;

        /// <summary>
        /// Gets device hardware version.
        /// </summary>
        public string HwVersion => (string)Attestation.AuthData.Extensions["hwVersion"].Value;

        /// <summary>
        /// Initializes a new instance of the <see cref="DS100DeviceProfile"/> class.
        /// </summary>
        /// <param name="attestationBytes">The attestation bytes.</param>
        public DS100DeviceProfile(byte[] attestationBytes)
        {
            // Parse errors in the attestation bytes propagate from this constructor.
            Attestation = new Attestation(attestationBytes);
        }

        /// <summary>
        /// Verifies the attestation signature.
        /// </summary>
        /// <returns>Result of signature verification.</returns>
        public bool VerifySignature()
        {
            // The extension-backed properties above are re-read from Attestation on every access
            // and are not cached. The batteryStatus value must be a boxed int, because the double
            // cast unboxes it before converting to the enum.
            return Attestation.VerifySignature(null);
        }

        /// <summary>
        /// Verifies the device's registration attestation certificate.
        /// </summary>
        /// <param name="rootCACertificate">The root CA certificate.</param>
        /// <returns>Returns the result of certificate verification.</returns>
        public bool VerifyAttestationCertificate(X509Certificate2 rootCACertificate)
        {
            return Attestation.VerifyAttestationCertificate(rootCACertificate);
        }
    }
}
