using System;
using System.Threading;
using System.Threading.Tasks;
using EVREREN.SecurID.CloudServices.Models;
using EVREREN.SecurID.DataAccess.Models;

namespace EVREREN.SecurID.CloudServices.Interfaces;

/// <summary>
/// Server operations for enrolled authenticators, implemented by UserService.
/// </summary>
internal interface IUserService
{
    Task<MfaAuthenticatorModel> EnrollUserAsync(AddMfaAuthenticatorRequest request, IProgress<int> progress, CancellationToken cancellationToken);

    Task UpdateClientInfoSettingsIfChangedAsync();

    Task<UpdateDeviceOperationStatus> SendDeviceInfoUpdatesToServerAsync(MfaAuthenticatorModel mfaAuthenticatorModel, CancellationToken cancellationToken = default);

    Task<UpdateDeviceOperationStatus> SendFactorUpdatesToServerAsync(MfaAuthenticatorModel mfaAuthenticatorModel, CancellationToken cancellationToken);

    Task<UpdateDeviceOperationStatus> UnenrollDeviceAsync(MfaAuthenticatorModel mfaAuthenticatorModel, CancellationToken cancellationToken);

    Task<UpdateFactorPolicyOperationStatus> UpdateFactorPolicyAsync(MfaAuthenticatorModel mfaAuthenticatorModel, CancellationToken cancellationToken);

    Task<RetrieveNotificationsOperationResult> RetrieveStoredNotificationsFromServerAsync(MfaAuthenticatorModel mfaAuthenticatorModel, CancellationToken cancellationToken, string refId = null);

    Task<VerificationOperationStatus> VerifyApproveAsync(MfaAuthenticatorModel mfaAuthenticatorModel, StoredNotification storedNotification, VerificationStatus verificationStatus, CancellationToken cancellationToken);

    Task<VerificationOperationStatus> VerifyBiometricAsync(MfaAuthenticatorModel mfaAuthenticatorModel, StoredNotification storedNotification, VerificationStatus verificationStatus, CancellationToken cancellationToken);

    Task<string> EnrollDS100OtpAsync(HwOtpAuthMethodSpecification hwOtpAuthMethodSpecification, CancellationToken cancellationToken);

    Task<string> GetTenantUrl(string tenantName, CancellationToken cancellationToken);

    Task<UpdateDS100DeviceProfileOperationStatus> UpdateDS100ProfileAsync(string tenantName, string deviceProfile, CancellationToken cancellationToken = default);
}
