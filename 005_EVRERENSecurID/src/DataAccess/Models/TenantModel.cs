/*
 * Holds one tenant's server settings: company id, command server URL, server certificate and
 * public key, client certificate, protected private key and id, and a server time offset.
 */
using System;

namespace EVREREN.SecurID.DataAccess.Models
{
    class TenantModel
    {
        public int Id { get; set; }
        public string CompanyId { get; set; }
        public string CommandServerUrl { get; set; }
        public byte[] ServerCertificate { get; set; }
        public byte[] ServerPublicKey { get; set; }
        public byte[] MasClientCertificate { get; set; }
        public byte[] ProtectedMasClientPrivateKey { get; set; }
        public string MasClientId { get; set; }
        public TimeSpan ServerTimeOffset { get; set; }
        /// <summary>
        /// This key is paired with the MfaAuthenticatorModel navigation below, and
        /// MfaAuthenticatorModel.Tenant points back at this record.
        /// </summary>
        public int MfaAuthenticatorModelId { get; set; }
        public MfaAuthenticatorModel MfaAuthenticatorModel { get; set; }
    }
}
