using EVREREN.SecurID;
using PrivoDor.Storage.DataAccess.Models;
using System.Threading.Tasks;

namespace PrivoDor.Core.Services
{
    /// <summary>
    /// Refreshes the accounts' factor and PIN policies from the cloud (ClientUserService).
    /// </summary>
    public interface IClientUserService
    {
        Task UpdateFactorPoliciesAsync(bool forceUpdatePolicy);
        void UpdatePinPolicy(DbUpdatePolicyModel policyUpdate, MfaAuthenticator mfaAuthenticator, AuthenticatorPinPolicy authenticatorPinPolicy);
    }
}
