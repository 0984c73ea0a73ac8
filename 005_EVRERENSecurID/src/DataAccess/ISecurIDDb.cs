/*
 * Declares the storage operations the data layer offers. It pairs gets and sets for the
 * database-security, OTP-security and client-info records, and adds listing, adding, updating and
 * deleting of authenticators.
 */
using EVREREN.SecurID.DataAccess.Models;
using System.Collections.Generic;

namespace EVREREN.SecurID.DataAccess
{
    internal interface ISecurIDDb
    {
        public DbSecurityModel GetDbSecurity();
        public void SetDbSecurity(DbSecurityModel dbSecurityModel);
        public OtpSecurityModel GetOtpSecurity();
        public void SetOtpSecurity(OtpSecurityModel otpSecurityModel);
        public ClientInfoModel GetClientInfo();
        public void SetClientInfo(ClientInfoModel clientInfoModel);
        public List<AuthenticatorModel> GetAuthenticators();
        /// <summary>
        /// Narrower than GetAuthenticators and returns only the MFA subtype.
        /// </summary>
        public List<MfaAuthenticatorModel> GetMfaAuthenticators();
        public void AddAuthenticator(AuthenticatorModel authenticatorModel);
        public void UpdateAuthenticator(AuthenticatorModel authenticatorModel);
        public void DeleteAuthenticator(AuthenticatorModel authenticatorModel);
    }
}
