namespace EVREREN.SecurID.DataAccess.Models
{
    // Class to store PIN policy associated with an MFA authenticator
    internal class AuthenticatorPinPolicyModel : AuthenticatorPolicyModel
    {
        /// <summary>
        /// Pin settings as stored. This model does not enforce them.
        /// </summary>
        public bool PinRequired { get; set; }
        public int PinMinLength { get; set; }
    }
}
