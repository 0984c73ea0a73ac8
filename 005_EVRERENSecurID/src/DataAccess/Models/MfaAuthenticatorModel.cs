/*
 * Extends the authenticator record with its policies, its linked user account and tenant, a push
 * token, and a flag marking a pending device update.
 */
using System.Collections.Generic;

namespace EVREREN.SecurID.DataAccess.Models
{
    class MfaAuthenticatorModel : AuthenticatorModel
    {
        /// <summary>
        /// The list is get-only and initialized here, so it is never null, and callers add to it
        /// rather than replace it.
        /// </summary>
        public List<AuthenticatorPolicyModel> AuthenticatorPolicies { get; } = new List<AuthenticatorPolicyModel>();
        public UserAccountModel UserAccount { get; set; }
        public TenantModel Tenant { get; set; }
        public string PushToken { get; set; }
        public bool DeviceUpdatePending { get; set; }
    }
}
