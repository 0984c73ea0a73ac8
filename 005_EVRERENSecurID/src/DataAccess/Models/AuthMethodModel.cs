namespace EVREREN.SecurID.DataAccess.Models
{
    // Base class for supported authentication method (e.g. current OTP and PIN)
    internal abstract class AuthMethodModel
    {
        // Auto generated ID when saving to DB.
        public int Id { get; set; }

        /// <summary>
        /// Foreign key to the owning authenticator. Methods are replaced as a set in
        /// UpdateAuthenticator.
        /// </summary>
        public int AuthenticatorModelId { get; set; }
        public AuthenticatorModel AuthenticatorModel { get; set; }
    }
}
