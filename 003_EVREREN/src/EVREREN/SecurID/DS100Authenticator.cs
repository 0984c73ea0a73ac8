/*
 * Wraps a DS100 device for the authenticator layer. It keeps the inherited HwAuthMethods list in
 * step with the OTP credentials stored on the device, and it enrolls new OTP credentials by
 * sending a seed request attestation to the user service and writing the returned seed to the
 * device. It also deletes credentials, exposes the device profile and status, and drives a
 * firmware update by polling. During construction the list is refreshed, and when the device holds
 * any credential a freshly read profile attestation is pushed to each of its tenants in the
 * background. The attestation bytes are cached in one field, which GetDeviceProfile and
 * GetBase64DeviceProfileAttestation share under a single lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EVREREN.SecurID.CloudServices;
using EVREREN.SecurID.CloudServices.Interfaces;
using EVREREN.SecurID.Exceptions;
using EVREREN.SecurID.Hardware;
using EVREREN.SecurID.Logging;

namespace EVREREN.SecurID
{
    public class DS100Authenticator : FidoKeyAuthenticator
    {
        /// <summary>
        /// Used for enrollment and profile updates, and handed to every HwOtpAuthMethod built from
        /// the device's credentials.
        /// </summary>
        private readonly IUserService _userService;

        private readonly object _deviceProfileAttestationBytesLock = new object();

        /// <summary>
        /// Cached profile attestation; null until first read, and only touched while holding
        /// _deviceProfileAttestationBytesLock.
        /// </summary>
        private byte[] _deviceProfileAttestationBytes;

        /// <summary>
        /// The cast holds because the constructor only accepts an IDS100AuthDevice for the base
        /// AuthDevice.
        /// </summary>
        private IDS100AuthDevice DS100AuthDevice => (IDS100AuthDevice)AuthDevice;

        /// <summary>
        /// Gets the maximum number of OTP credentials that can exist on DS100.
        /// </summary>
        public int MaxOtpCredentialCount { get; private set; }

        /// <summary>
        /// The base constructor has already run, adding the FIDO key method when hardware is
        /// accessible, before any line here executes.
        /// </summary>
        internal DS100Authenticator(ILoggerFactory loggerFactory, IUserService userService, IDS100AuthDevice ds100AuthDevice)
            : base(loggerFactory, ds100AuthDevice)
        {
            using var logContext = new LogContext(Logger, GetType());

            _userService = userService ?? throw new ArgumentNullException(nameof(userService));

            if (!CanAccessHardware)
            {
                logContext.LogWarn("Hardware cannot be accessed.");
                // Returning here leaves no OTP entries in HwAuthMethods and MaxOtpCredentialCount
                // at 0.
                return;
            }

            UpdateHwAuthMethods();

            // This call is outside any try, so a failure in GetOtpCredentialsInfo propagates out
            // of the constructor.
            var tenantsToSendProfileUpdate = GetTenantsToSendProfileUpdate();
            if (tenantsToSendProfileUpdate.Count > 0)
            {
                // The attestation is read on the constructing thread before Task.Run, which also
                // refreshes the cached bytes.
                var base64DeviceProfileAttestation = GetBase64DeviceProfileAttestation();
                // The task is not awaited; construction returns at once, and any failure during
                // sending is logged inside SendProfileUpdatesToServer.
                Task.Run(async () => await SendProfileUpdatesToServer(tenantsToSendProfileUpdate, base64DeviceProfileAttestation));
            }
        }

        internal override async Task AddAuthMethodsAsync(AddAuthMethodsRequest request, IProgress<int> progress, CancellationToken cancellationToken)
        {
            using var logContext = new LogContext(Logger, GetType());

            if (!CanAccessHardware)
            {
                logContext.LogWarn("Hardware cannot be accessed.");
                return;
            }

            // Exact type comparison, so a subclass of HwOtpAuthMethodSpecification is rejected as
            // well, as is any request with zero or several specifications.
            if (request.Specifications.Length != 1 || request.Specifications[0].GetType() != typeof(HwOtpAuthMethodSpecification))
            {
                throw new UpdateAuthenticatorInvalidAuthMethodException();
            }

            var specification = (HwOtpAuthMethodSpecification)request.Specifications[0];
            // Counts only OTP entries in the cached list, not the FIDO method; with a maximum of 5
            // and 5 OTP entries present, this throws.
            if (HwAuthMethods.Where(x => x is HwOtpAuthMethod).Count() >= MaxOtpCredentialCount)
            {
                throw new Hardware.DS100OtpCredentialMaxLimitException();
            }

            byte[] seedRequestAttestation = DS100AuthDevice.GetSeedRequestAttestationBytes();
            // The attestation is stored on the caller's specification object itself, so the
            // service receives it as part of the specification.
            specification.SeedRequestAttestation = seedRequestAttestation;

            string credentialName = !string.IsNullOrEmpty(specification.CredentialName) ? specification.CredentialName : specification.TenantName;
            string base64OtpSeedResponse = await _userService.EnrollDS100OtpAsync(specification, cancellationToken);
            // A response that is not valid base64 makes Convert.FromBase64String throw before
            // anything is written to the device.
            var otpSeedResponse = new DS100OtpSeedResponse(Convert.FromBase64String(base64OtpSeedResponse));
            byte[] cbor = otpSeedResponse.ToCbor();
            DS100AuthDevice.AddOtpCredential(cbor);

            // Progress is reported once, at 100, only after the credential is written to the
            // device.
            progress?.Report(100);

            // Refreshing rebuilds the OTP entries from the device, so the new credential appears
            // and the maximum count is re-read.
            UpdateHwAuthMethods();
        }

        /// <summary>
        /// Runs synchronously on the caller's thread and hands back an already completed task.
        /// </summary>
        internal override Task RemoveAuthMethodsAsync(RemoveAuthMethodsRequest request, IProgress<int> progress, CancellationToken cancellationToken)
        {
            using (var logContext = new LogContext(Logger, GetType()))
            {
                if (!CanAccessHardware)
                {
                    logContext.LogWarn("Hardware cannot be accessed.");
                    return Task.CompletedTask;
                }

                if (request.AuthMethods.Length != 1 || request.AuthMethods[0].GetType() != typeof(HwOtpAuthMethod))
                {
                    throw new UpdateAuthenticatorInvalidAuthMethodException();
                }

                var authMethods = GetAuthMethods();
                // Passes when any HwOtpAuthMethod is present; the requested CredentialId is then
                // given directly to the device.
                if (!authMethods.Any(x => x.GetType() == typeof(HwOtpAuthMethod)))
                {
                    throw new UpdateAuthenticatorAuthMethodNotFoundException();
                }

                DS100AuthDevice.DeleteOtpCredential(((HwOtpAuthMethod)request.AuthMethods[0]).CredentialId);
                progress?.Report(100);

                UpdateHwAuthMethods();
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Gets the device profile.
        /// </summary>
        /// <returns>The device profile.</returns>
        public DS100DeviceProfile GetDeviceProfile()
        {
            using var logContext = new LogContext(Logger, GetType());

            if (!CanAccessHardware)
            {
                logContext.LogWarn("Hardware cannot be accessed.");
                // Callers get null rather than an exception when the device cannot be reached.
                return null;
            }

            byte[] deviceProfileAttestationBytes;
            lock (_deviceProfileAttestationBytesLock)
            {
                // Lazily read; the constructor's call to GetBase64DeviceProfileAttestation
                // normally fills the cache first.
                if (_deviceProfileAttestationBytes == null)
                {
                    _deviceProfileAttestationBytes = DS100AuthDevice.GetDeviceProfileAttestationBytes();
                }
                // Each profile gets its own copy, so nothing a caller does to the profile's bytes
                // reaches the shared cache.
                deviceProfileAttestationBytes = new byte[_deviceProfileAttestationBytes.Length];
                Array.Copy(_deviceProfileAttestationBytes, deviceProfileAttestationBytes, _deviceProfileAttestationBytes.Length);
            }

            return new DS100DeviceProfile(deviceProfileAttestationBytes);
        }

        /// <summary>
        /// Gets the device status.
        /// </summary>
        /// <returns>The device status.</returns>
        public DS100DeviceStatus GetDeviceStatus()
        {
            using var logContext = new LogContext(Logger, GetType());

            if (!CanAccessHardware)
            {
                logContext.LogWarn("Hardware cannot be accessed.");
                return null;
            }

            return DS100AuthDevice.GetDeviceStatus();
        }

        internal async Task<UpdateDeviceOperationStatus> UpdateFirmwareAsync(byte[] firmwareImageBytes, IProgress<int> progress, CancellationToken cancellationToken)
        {
            using var logContext = new LogContext(Logger, GetType());

            if (firmwareImageBytes == null)
            {
                throw new ArgumentNullException(nameof(firmwareImageBytes));
            }

            // Unlike the other operations, which return quietly, a firmware update without
            // hardware access throws.
            if (!CanAccessHardware)
            {
                throw new Hardware.HardwareAccessException();
            }

            UpdateDeviceOperationStatus updateOperationStatus = UpdateDeviceOperationStatus.Fail;
            // Passing CancellationToken.None ensures the work always starts, so the finally block
            // always runs; cancellation is instead handled by asking the device to cancel.
            await Task.Run(() =>
            {
                try
                {
                    DS100AuthDevice.StartFirmwareUpdate(firmwareImageBytes);
                    bool firmwareUpdateComplete = false;
                    bool firmwareUpdateCanceled = false;

                    while (!firmwareUpdateComplete)
                    {
                        // The cancel request is sent at most once, and polling continues until the
                        // device reports a final state.
                        if (!firmwareUpdateCanceled && cancellationToken.IsCancellationRequested)
                        {
                            DS100AuthDevice.CancelFirmwareUpdate();
                            firmwareUpdateCanceled = true;
                        }

                        Hardware.DS100FirmwareUpdateStatus firmwareUpdateStatus = DS100AuthDevice.GetFirmwareUpdateStatus();
                        switch (firmwareUpdateStatus.State)
                        {
                            case Hardware.DS100FirmwareUpdateState.InProgress:
                                progress?.Report(firmwareUpdateStatus.Progress);
                                break;

                            case Hardware.DS100FirmwareUpdateState.Succeeded:
                                progress?.Report(firmwareUpdateStatus.Progress);
                                updateOperationStatus = UpdateDeviceOperationStatus.Success;
                                firmwareUpdateComplete = true;
                                break;

                            case Hardware.DS100FirmwareUpdateState.Canceled:
                                // The exception leaves the task and is rethrown at the await,
                                // after the finally block closes the update.
                                throw new OperationCanceledException();

                            case Hardware.DS100FirmwareUpdateState.UserOrDeviceRemoved:
                                updateOperationStatus = UpdateDeviceOperationStatus.UserOrDeviceRemoved;
                                firmwareUpdateComplete = true;
                                break;

                            // Any state not matched above ends the loop with Fail.
                            default:
                                updateOperationStatus = UpdateDeviceOperationStatus.Fail;
                                firmwareUpdateComplete = true;
                                break;
                        }

                        // Polls every 200 ms; the sleep also runs once after a final state, before
                        // the loop exits.
                        System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(200));
                    }
                }
                finally
                {
                    // Runs on every exit, including when StartFirmwareUpdate or a status read
                    // throws.
                    DS100AuthDevice.CloseFirmwareUpdate();
                }
            }, CancellationToken.None);

            return updateOperationStatus;
        }

        /// <summary>
        /// Rebuilds only the OTP entries; the FIDO key method added by the base class stays in the
        /// list.
        /// </summary>
        private void UpdateHwAuthMethods()
        {
            using var logContext = new LogContext(Logger, GetType());

            if (!CanAccessHardware)
            {
                logContext.LogWarn("Hardware is not accessible.");
                return;
            }

            // Remove OTP credentials
            foreach (var hwAuthMethod in HwAuthMethods.FindAll(x => x is HwOtpAuthMethod))
            {
                // FindAll returns a separate list, so removing from HwAuthMethods inside this loop
                // does not disturb the iteration.
                HwAuthMethods.Remove(hwAuthMethod);
            }

            try
            {
                // If this read fails, the OTP entries stay removed and MaxOtpCredentialCount keeps
                // its previous value.
                DS100OtpCredentialsInfo ds100OtpCredentialsInfo = DS100AuthDevice.GetOtpCredentialsInfo();
                MaxOtpCredentialCount = ds100OtpCredentialsInfo.MaxOtpCredentialCount;

                foreach (DS100OtpCredentialInfo credentialInfo in ds100OtpCredentialsInfo.OtpCredentials)
                {
                    HwAuthMethods.Add(new HwOtpAuthMethod(LoggerFactory, _userService, DS100AuthDevice,
                        credentialInfo.CredentialName, credentialInfo.CredentialId, credentialInfo.Tenant));
                }
            }
            catch (Exception ex)
            {
                // The error is logged, not rethrown, so callers see an authenticator with no OTP
                // methods.
                logContext.LogError($"Error occurred while trying get OTP credentials from DS100. Exception: {ex}");
            }
        }


        /// <summary>
        /// Always reads from the device and overwrites the cache, unlike GetDeviceProfile, which
        /// reuses it.
        /// </summary>
        private string GetBase64DeviceProfileAttestation()
        {
            using var logContext = new LogContext(Logger, GetType());

            lock (_deviceProfileAttestationBytesLock)
            {
                _deviceProfileAttestationBytes = DS100AuthDevice.GetDeviceProfileAttestationBytes();
                return Convert.ToBase64String(_deviceProfileAttestationBytes);
            }
        }

        /// <summary>
        /// This method is used to determine any tenant profiles that should receive an update with the device profile attestation.
        /// </summary>
        private List<string> GetTenantsToSendProfileUpdate()
        {
            using var logContext = new LogContext(Logger, GetType());

            var tenants = new List<string>();
            DS100OtpCredentialsInfo ds100OtpCredentialsInfo = DS100AuthDevice.GetOtpCredentialsInfo();
            foreach (DS100OtpCredentialInfo credentialInfo in ds100OtpCredentialsInfo.OtpCredentials)
            {
                // Keeps distinct tenants in first-seen order, so credentials with tenants A, B, A
                // yield [A, B].
                if (!tenants.Contains(credentialInfo.Tenant))
                {
                    tenants.Add(credentialInfo.Tenant);
                }
            }

            return tenants;
        }

        private async Task SendProfileUpdatesToServer(List<string> tenantsToUpdate, string base64DeviceProfileAttestation)
        {
            using var logContext = new LogContext(Logger, GetType());

            try
            {
                // Updates go out one tenant at a time; because the catch wraps the whole loop, the
                // first failure skips the remaining tenants.
                foreach (string tenant in tenantsToUpdate)
                {
                    await _userService.UpdateDS100ProfileAsync(tenant, base64DeviceProfileAttestation, default(CancellationToken));
                }
            }
            catch (Exception ex)
            {
                logContext.LogError($"Error occurred while sending DS100 profile update to server. Exception: {ex}");
            }
        }
    }
}
