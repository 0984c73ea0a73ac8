namespace EVREREN.SecurID.DataAccess.Models
{
    // Base class for policies associated with an MFA authenticator
    internal abstract class AuthenticatorPolicyModel
    {
        public int Id { get; set; }
        /// <summary>
        /// Foreign key to the owning MFA authenticator. Policies are replaced as a set in
        /// UpdateAuthenticator.
        /// </summary>
        public int MfaAuthenticatorModelId { get; set; }
        public MfaAuthenticatorModel MfaAuthenticatorModel { get; set; }
    }
}
