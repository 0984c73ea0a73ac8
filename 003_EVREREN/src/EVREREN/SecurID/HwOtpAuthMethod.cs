using System.Threading;
using System.Threading.Tasks;
using EVREREN.SecurID.CloudServices.Interfaces;

namespace EVREREN.SecurID
{
    /// <summary>
    /// Represents a DS100 OTP authentication method.
    /// </summary>
    public class HwOtpAuthMethod : HwAuthMethod
    {
        private readonly IUserService _userService;
        private string _tenantUrl;

        private Hardware.IDS100AuthDevice DS100AuthDevice => (Hardware.IDS100AuthDevice)AuthDevice;

        /// <summary>
        /// Gets the service credential name.
        /// </summary>
        public string CredentialName { get; }

        /// <summary>
        /// Gets the service credential identifier.
        /// </summary>
        public string CredentialId { get; }

        /// <summary>
        /// Gets the tenant record identifier.
        /// </summary>
        public string Tenant { get; }

        internal HwOtpAuthMethod(ILoggerFactory loggerFactory, IUserService userService, Hardware.IDS100AuthDevice ds100AuthDevice, string credentialName, string credentialId, string tenant)
            : base(loggerFactory, ds100AuthDevice)
        {
            _userService = userService ?? throw new System.ArgumentNullException(nameof(userService));

            // The strings are stored unvalidated, as read from the device list. CredentialId is
            // the key that GetOtp and deletion use.
            CredentialName = credentialName;
            CredentialId = credentialId;
            Tenant = tenant;
        }

        /// <summary>
        /// Gets an OTP from the DS100 authentication method.
        /// </summary>
        /// <returns>Returns an OTP.</returns>
        public string GetOtp()
        {
            return DS100AuthDevice.GetOtp(CredentialId);
        }

        /// <summary>
        /// Gets the tenant URL.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token to cancel operation.</param>
        /// <returns>Returns the tenant's URL.</returns>
        public async Task<string> GetTenantUrl(CancellationToken cancellationToken = default)
        {
            // Only a non-null URL is cached. Concurrent first calls may each query the user
            // service.
            if (_tenantUrl == null)
            {
                _tenantUrl = await _userService.GetTenantUrl(Tenant, cancellationToken);
            }
            return _tenantUrl;
        }
    }
}
