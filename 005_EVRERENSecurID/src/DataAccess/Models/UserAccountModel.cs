/*
 * Holds a user's email, UUID and tenant alias, linked by id and navigation to the MFA
 * authenticator whose UserAccount property points back here.
 */
namespace EVREREN.SecurID.DataAccess.Models
{
    class UserAccountModel
    {
        public int Id { get; set; }
        public string Email { get; set; }
        public string UserUuid { get; set; }
        public string TenantAlias { get; set; }
        public int MfaAuthenticatorModelId { get; set; }
        public MfaAuthenticatorModel MfaAuthenticatorModel { get; set; }
    }
}
