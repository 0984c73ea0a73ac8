/*
 * Talks to a tenant's command server for this device: resolves a tenant alias, enrolls users and
 * DS100 OTP credentials, pushes device and factor updates, unenrolls, reads factor policy and
 * stored notifications, and posts approve and biometric answers. Every call that takes a
 * MasContext gets it from CreateMasContext, so the TenantModel must already hold the server public
 * key, client certificate, client id, protected private key and clock offset. The setup methods
 * fill these in order: alias lookup, server time, public key, then new or reused client info. The
 * update, unenroll, policy and notification calls refresh the offset through UpdateServerTimeAsync
 * on InvalidSigningTime and retry once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using EVREREN.SecurID.Cryptography;
using EVREREN.SecurID.DataAccess;
using EVREREN.SecurID.Logging;
using EVREREN.SecurID.CloudServices.Exceptions;
using EVREREN.SecurID.CloudServices.Interfaces;
using EVREREN.SecurID.CloudServices.Models;
using EVREREN.SecurID.CloudServices.Requests;
using EVREREN.SecurID.CloudServices.Responses;
using EVREREN.SecurID.DataAccess.Models;
using EVREREN.SecurID.IxbeTra;
using Windows.ApplicationModel;
using Newtonsoft.Json;

namespace EVREREN.SecurID.CloudServices
{
    /// <summary>
    /// Logger comes from the LoggableObject base and is shared by LogContext and both DebugLog
    /// helpers. The service keeps no per-user state: each user's data arrives as an
    /// MfaAuthenticatorModel or is read from SecurIDDb.
    /// </summary>
    internal class UserService : LoggableObject, IUserService
    {
        /// <summary>
        /// Carries every server request. The constructor rejects null, so later methods call it
        /// without checking.
        /// </summary>
        private readonly INetworkClient _networkClient;
        /// <summary>
        /// Makes a fresh client certificate, client id and protected private key. Enrollment uses
        /// it only when no other user of the same company is on the device, while both DS100
        /// methods use it on every call.
        /// </summary>
        private readonly MasClientInfoGenerator _masClientInfoGenerator;
        private readonly ISecurIDDbFactory _securIDDbFactory;
        /// <summary>
        /// Expression-bodied, so each access goes back to the factory. A method that touches the
        /// database several times asks the factory each time instead of keeping one instance.
        /// </summary>
        private ISecurIDDb SecurIDDb => _securIDDbFactory.GetSecurIDDbInstance();

        /// <summary>
        /// Supplies DeviceId, which most requests send as SdkId. It also supplies the device name
        /// and OS type that UpdateClientInfoSettingsIfChangedAsync compares with the stored values.
        /// It is built once per service.
        /// </summary>
        public ISystemInfo SystemInfo { get; }

        public UserService(INetworkClient networkClient, ILoggerFactory loggerFactory, ISecurIDDbFactory securIDDbFactory)
            : base(loggerFactory)
        {
            // Only the network client is checked here, so a null one fails at construction rather
            // than on the first request.
            _networkClient = networkClient ?? throw new ArgumentNullException(nameof(networkClient));
            _masClientInfoGenerator = new MasClientInfoGenerator();
            _securIDDbFactory = securIDDbFactory;
            SystemInfo = new SystemInfo();
            Logger.LogVerbose("SdkId = " + SystemInfo.DeviceId);
        }

        /// <summary>
        /// Registers a user of a tenant on this device and returns a new MfaAuthenticatorModel;
        /// this method does not write it to SecurIDDb. Progress runs 30, 40, 50, 70, 80, with a
        /// cancellation check after each of the first four reports. Failures come back as
        /// EnrollDeviceOperationException carrying a status, except cancellation, which leaves as
        /// OperationCanceledException.
        /// </summary>
        public async Task<MfaAuthenticatorModel> EnrollUserAsync(AddMfaAuthenticatorRequest request,
            IProgress<int> progress, CancellationToken cancellationToken)
        {
            using var logContext = new LogContext(Logger, typeof(UserService), nameof(EnrollUserAsync));

            // This check and the ones down to the lowercasing run before the try block. Their
            // exceptions therefore reach the caller as plain argument errors and are not turned
            // into an enrollment status.
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            string userName = request.UserAccount.Email;
            string aliasName = request.UserAccount.TenantAlias;
            // The registration code is sent as the request's Code and plays the part of the
            // password.
            string password = request.RegistrationCode;

            if (password == null)
            {
                throw new ArgumentNullException(nameof(password));
            }

            // A present but empty code is reported as UnsuccessfulAuth. That is the same status
            // the server's InvalidRequestResource error maps to below, so the caller sees both as
            // a failed sign-in.
            if (password.Length == 0)
            {
                throw new EnrollDeviceOperationException(EnrollDeviceOperationStatus.UnsuccessfulAuth);
            }

            // Both values are lowercased before any lookup or request, for example "User1" becomes
            // "user1". The stored-account checks can then compare emails with plain ==.
            userName = userName?.ToLower() ?? throw new ArgumentNullException(nameof(userName));
            aliasName = aliasName?.ToLower() ?? throw new ArgumentNullException(nameof(aliasName));

            try
            {
                // Check tenant info
                var tenant = await GetCompanyTenantAsync(aliasName, cancellationToken);
                progress?.Report(30);
                // Each cancellation check sits after a progress report. A cancel that arrives
                // during a request stops the flow before the next request starts.
                cancellationToken.ThrowIfCancellationRequested();

                // GetCompanyTenantAsync returns null when the server gives no response for the
                // alias.
                if (tenant == null)
                {
                    throw new EnrollDeviceOperationException(EnrollDeviceOperationStatus.CompanyNotFound);
                }

                // A null or malformed CommandServerUrl throws here. The general catch then reports
                // it as InternalError.
                var commandServerUri = new Uri(tenant.CommandServerUrl);

                // Check if the user and company is already exist, then fail with correct message.
                if (UserAccountExists(tenant, userName))
                {
                    // Enrollment is blocked only by an exact match of company id and lowercased
                    // email. The same email under a different company is still allowed.
                    throw new EnrollDeviceOperationException(EnrollDeviceOperationStatus.DeviceAlreadyEnrolledToCompanyAndUser);
                }

                // Get server time and calculate diff
                logContext.LogInfo(IxbeTraLogMessages.GetServerTimeRequest, aliasName);
                var serverTime = await _networkClient.GetServerTimeAsync(commandServerUri, cancellationToken);

                progress?.Report(40);
                cancellationToken.ThrowIfCancellationRequested();

                if (serverTime == null)
                {
                    logContext.LogError(IxbeTraLogMessages.GetServerTimeResponseFailure, aliasName);
                    throw new EnrollDeviceOperationException(EnrollDeviceOperationStatus.InternalError);
                }

                logContext.LogInfo(IxbeTraLogMessages.GetServerTimeResponseSuccess, aliasName);

                // The offset is server time minus device UTC time. For example, server 10:00:30
                // and device 10:00:00 give +30 seconds. CreateMasContext later passes this offset
                // on, so signed requests use the server's clock.
                tenant.ServerTimeOffset = serverTime.ServerDateTime - DateTime.UtcNow;

                // Check if the user and company already exist but with Different User.
                // If so, then reuse the clientCert and clientId for the new user.. 
                // Else, generate the clientCert and ClientId, from the SDK.
                // For the new user to the same company.
                if (UserCompanyWithDifferentUserExists(tenant.CompanyId, userName, out TenantModel tenantObject))
                {
                    tenant.MasClientCertificate = tenantObject.MasClientCertificate;
                    tenant.MasClientId = tenantObject.MasClientId;
                    tenant.ServerPublicKey = tenantObject.ServerPublicKey;
                    tenant.CommandServerUrl = tenantObject.CommandServerUrl;
                    tenant.ProtectedMasClientPrivateKey = tenantObject.ProtectedMasClientPrivateKey;
                }
                else
                {
                    // Get server public key
                    logContext.LogInfo(IxbeTraLogMessages.GetServerPublicKeyRequest, aliasName);
                    var serverPublicKeyResponse = await _networkClient.GetServerPublicKeyAsync(commandServerUri, cancellationToken);

                    if (serverPublicKeyResponse == null)
                    {
                        logContext.LogError(IxbeTraLogMessages.GetServerPublicKeyResponseFailure, aliasName);
                        throw new EnrollDeviceOperationException(EnrollDeviceOperationStatus.InternalError);
                    }

                    logContext.LogInfo(IxbeTraLogMessages.GetServerPublicKeyResponseSuccess, aliasName);
                    // The key object from the response is stored as exported RSA public-key bytes.
                    // CreateMasContext later hands these bytes to MasContext.
                    tenant.ServerPublicKey = serverPublicKeyResponse.ServerPublicKey.ExportRSAPublicKey();

                    // Get new mas client info
                    var masClientInfo = _masClientInfoGenerator.GetNewMasClientInfo();
                    // All three client values come from one generator call, so certificate,
                    // private key and id belong together. They must be set before CreateMasContext
                    // is called.
                    tenant.MasClientCertificate = masClientInfo.Certificate;
                    tenant.ProtectedMasClientPrivateKey = masClientInfo.ProtectedPrivateKey;
                    tenant.MasClientId = masClientInfo.ClientId;
                }


                progress?.Report(50);
                cancellationToken.ThrowIfCancellationRequested();

                logContext.LogDebug("MasClientId: {0}", tenant.MasClientId);

                // Prepare request
                logContext.LogInfo(IxbeTraLogMessages.RegisterDeviceRequest, aliasName);
                // Device fields come from the stored client info, not from SystemInfo, so they
                // match the last values saved by UpdateClientInfoSettingsIfChangedAsync. The
                // versions are stored as JSON-serialized System.Version and sent as strings such
                // as "4.2.1".
                var clientInfo = SecurIDDb.GetClientInfo();

                var registerDeviceRequest = new EnrollDeviceRequest
                {
                    User = userName,
                    SdkId = SystemInfo.DeviceId,
                    Code = password,
                    Device = new DeviceInfo
                    {
                        Name = clientInfo.DeviceName,
                        OsType = clientInfo.DeviceOsType,
                        Locale = clientInfo.DeviceLocale,
                        PushNotificationChannelUri = request.PushToken,
                        AppVersion = JsonConvert.DeserializeObject<Version>(clientInfo.SerializedAppVersion).ToString(),
                        SdkVersion = JsonConvert.DeserializeObject<Version>(clientInfo.SerializedSdkVersion).ToString()
                    },
                    Factors = new FactorsInfo()
                };

                // AppId is sent only when it is non-empty. Otherwise the device info goes without
                // it.
                if (request.AppId.Length > 0)
                {
                    registerDeviceRequest.Device.AppId = request.AppId;
                }

                // Tells the server which factors to provision, with each FactorsInfo member set to
                // an empty object rather than data. A challenge specification turns on both
                // Biometric and Approve, and a repeated specification just sets the same member
                // again. Types are compared exactly, so a subclass of these specification types
                // adds no factor.
                foreach (AuthMethodSpecification methodSpecification in request.Specifications)
                {
                    Type type = methodSpecification.GetType();

                    if (type == typeof(ChallengeAuthMethodSpecification))
                    {
                        registerDeviceRequest.Factors.Biometric = new object();
                        registerDeviceRequest.Factors.Approve = new object();
                    }
                    else if (type == typeof(QRCodeAuthMethodSpecification))
                    {
                        registerDeviceRequest.Factors.QrCode = new object();
                    }
                    else if (type == typeof(OtpAuthMethodSpecification))
                    {
                        // OTP is requested only when the seed source is Cas. If the server still
                        // returns an Otp factor for a skipped specification, the local loop below
                        // creates an OTP method from it anyway.
                        if (((OtpAuthMethodSpecification)methodSpecification).SeedSource != OtpSeedSource.Cas)
                        {
                            continue;
                        }

                        registerDeviceRequest.Factors.Otp = new object();
                    }
                }



                progress?.Report(70);
                cancellationToken.ThrowIfCancellationRequested();

                // The context is built only now, after the server key, client identity and offset
                // are all on the tenant.
                MasContext context = CreateMasContext(tenant);
                var registerDeviceResponse = await _networkClient.EnrollDeviceAsync(commandServerUri, registerDeviceRequest, context, cancellationToken);

                // A response that comes back without an exception but with a non-success code is
                // treated as InternalError. Only thrown ErrorResponseException codes get the finer
                // statuses below.
                if (registerDeviceResponse.ErrorCode != (int)ServerErrorResponseCode.Success)
                {
                    logContext.LogError(string.Format(IxbeTraLogMessages.RegisterDeviceResponseFailure, registerDeviceResponse.ErrorCode), aliasName);
                    throw new EnrollDeviceOperationException(EnrollDeviceOperationStatus.InternalError);
                }

                logContext.LogInfo(IxbeTraLogMessages.RegisterDeviceResponseSuccess, aliasName);

                progress?.Report(80);

                // Create the local account
                var authMethods = new System.Collections.Generic.List<AuthMethodModel>();
                foreach (AuthMethodSpecification methodSpecification in request.Specifications)
                {
                    Type type = methodSpecification.GetType();

                    if (type == typeof(ChallengeAuthMethodSpecification))
                    {
                        authMethods.Add(new ChallengeAuthMethodModel());
                    }
                    else if (type == typeof(QRCodeAuthMethodSpecification))
                    {
                        authMethods.Add(new QRCodeAuthMethodModel());
                    }
                    else if (type == typeof(OtpAuthMethodSpecification))
                    {
                        // If the response has no Otp data, OTP is left out of the account and
                        // enrollment still succeeds. Otherwise the data is turned back into JSON
                        // text and deserialized into SidTokenInfo. SecurIDLib.ImportTokenFromNGX
                        // then builds the method from its serial, seed, length and interval.
                        if(registerDeviceResponse.Factors.Otp == null)
                        {
                            continue;
                        }
                        var sidTokenInfo = JsonConvert.DeserializeObject<SidTokenInfo>(registerDeviceResponse.Factors.Otp.ToString());
                        OtpAuthMethodModel otpAuthMethodModel = SecurIDLib.ImportTokenFromNGX(sidTokenInfo.Sn, sidTokenInfo.Seed, sidTokenInfo.Length, sidTokenInfo.Interval, true);
                        authMethods.Add(otpAuthMethodModel);
                    }
                }

                var userAccount = new UserAccountModel
                {
                    Email = userName,
                    UserUuid = registerDeviceResponse.UserInfo.UserUuid,
                    TenantAlias = aliasName,
                };

                // Minimum length counts only when a PIN is required. For example, PinRequired
                // false with PinMinimumLength 6 stores 0. UpdateFactorPolicyAsync keeps the same
                // rule later.
                var pinPolicy = new AuthenticatorPinPolicyModel
                {
                    PinRequired = registerDeviceResponse.PinPolicy.PinRequired,
                    PinMinLength = registerDeviceResponse.PinPolicy.PinRequired ? registerDeviceResponse.PinPolicy.PinMinimumLength : 0
                };

                var authPolicies = new System.Collections.Generic.List<AuthenticatorPolicyModel>
                {
                    pinPolicy
                };

                // Each enrollment gets a new GUID as UniqueId. The tenant object carries the keys
                // and offset that later calls on this authenticator sign with.
                MfaAuthenticatorModel mfaAuthenticatorModel = new MfaAuthenticatorModel
                {
                    UniqueId = Guid.NewGuid().ToString(),
                    FriendlyName = request.FriendlyName,
                    UserAccount = userAccount,
                    Tenant = tenant,
                    PushToken = request.PushToken
                };
                mfaAuthenticatorModel.AuthMethods.AddRange(authMethods);
                mfaAuthenticatorModel.AuthenticatorPolicies.AddRange(authPolicies);

                return mfaAuthenticatorModel;
            }
            catch (HttpRequestException ex)
            {
                logContext.LogError(string.Format(IxbeTraLogMessages.ApplicationCaughtException, ex.Message), aliasName);
                DebugLogException(ex);

                throw new EnrollDeviceOperationException(EnrollDeviceOperationStatus.DeviceOffline);
            }
            catch (ErrorResponseException ex)
            {
                logContext.LogDebug("Invalid response.");
                logContext.LogDebug("ErorCode: {0}", ex.ErrorCode);
                logContext.LogDebug("ErrorMessage: {0}", ex.ErrorMessage);
                logContext.LogDebug("Endpoint: {0}", ex.Endpoint);
                EnrollDeviceOperationStatus enrollDeviceOperationStatus;
                switch (ex.ErrorCode)
                {
                    case (int)ServerErrorResponseCode.DeviceLimitReached:
                        logContext.LogError(IxbeTraLogMessages.MaxDevicesEnrolledResponse, aliasName);
                        enrollDeviceOperationStatus = EnrollDeviceOperationStatus.MaximumNumberOfDevicesEnrolled;
                        break;
                    case (int)ServerErrorResponseCode.UserNotFound:
                    case (int)ServerErrorResponseCode.UserPasswordNotSet:
                    case (int)ServerErrorResponseCode.RecordNotFound:
                        logContext.LogError(IxbeTraLogMessages.UserNotFoundResponse, aliasName);
                        enrollDeviceOperationStatus = EnrollDeviceOperationStatus.UserNotFound;
                        break;
                    case (int)ServerErrorResponseCode.DeviceInvalidState:
                    case (int)ServerErrorResponseCode.NotAuthorized:
                    case (int)ServerErrorResponseCode.SettingNotAllowed:
                        logContext.LogError(IxbeTraLogMessages.RegisterDeviceDeniedResponse, aliasName);
                        enrollDeviceOperationStatus = EnrollDeviceOperationStatus.EnrollmentDeniedByPolicy;
                        break;
                    case (int)ServerErrorResponseCode.InvalidRequestResource:
                        logContext.LogError(string.Format(IxbeTraLogMessages.RegisterDeviceResponseFailure, ex.ErrorCode), aliasName);
                        enrollDeviceOperationStatus = EnrollDeviceOperationStatus.UnsuccessfulAuth;
                        break;
                    default:
                        logContext.LogError(string.Format(IxbeTraLogMessages.RegisterDeviceResponseFailure, ex.ErrorCode), aliasName);
                        enrollDeviceOperationStatus = EnrollDeviceOperationStatus.InternalError;
                        break;
                }

                throw new EnrollDeviceOperationException(enrollDeviceOperationStatus);
            }
            catch (EnrollDeviceOperationException)
            {
                throw;
            }
            catch (Exception ex)
            {
                logContext.LogError(string.Format(IxbeTraLogMessages.ApplicationCaughtException, ex.Message), aliasName);
                DebugLogException(ex);
                if (ex is OperationCanceledException)
                {
                    throw;
                }

                throw new EnrollDeviceOperationException(EnrollDeviceOperationStatus.InternalError);
            }
        }

        /// <summary>
        /// Scans every stored authenticator for the tenant's company id together with the exact,
        /// case-sensitive email. Count() walks all matches even though only whether there is at
        /// least one matters.
        /// </summary>
        private bool UserAccountExists(TenantModel tenant, string userName)
        {
            // create predicate to find companies with the same tenant
            var companyWithPredicate = SecurIDDb.GetMfaAuthenticators()
                .Where(x => x.Tenant.CompanyId == tenant.CompanyId);

            // if there is a company already, check if the username exists
            if (companyWithPredicate != null)
            {
                var userWithPredicate = companyWithPredicate
                    .Where(x => x.UserAccount.Email == userName);

                if (userWithPredicate != null && userWithPredicate.Count() > 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the tenant of the first stored authenticator in that company whose email differs
        /// from userName. With several candidates, database order decides. When none exists, tenant
        /// is null and the result is false.
        /// </summary>
        private bool UserCompanyWithDifferentUserExists(string companyId, string userName, out TenantModel tenant)
        {
            MfaAuthenticatorModel? mfaAuthenticatorModel = SecurIDDb.GetMfaAuthenticators().FirstOrDefault(x=>x.Tenant.CompanyId == companyId && x.UserAccount.Email != userName);
            tenant = mfaAuthenticatorModel?.Tenant;
            return tenant != null;
        }

        /// <summary>
        /// Compares the current device name, OS type, locale, app version and SDK version with the
        /// stored client info, then saves the current values. If any of them changed, every stored
        /// authenticator resends its device info. If none changed, only authenticators still marked
        /// DeviceUpdatePending are sent.
        /// </summary>
        public async Task UpdateClientInfoSettingsIfChangedAsync()
        {
            using var logContext = new LogContext(Logger, typeof(UserService), nameof(UpdateClientInfoSettingsIfChangedAsync));
            string deviceName = SystemInfo.DeviceName;
            string osType = SystemInfo.OperatingSystemType;
            // The locale is the current culture's name, for example "en-US".
            string deviceLocale = CultureInfo.CurrentCulture.Name;

            // If reading the package version throws, the error is logged and the version stays
            // 0.0.0.0. The stored app version then compares as changed whenever it was a real
            // version before.
            PackageVersion version = new PackageVersion(0, 0, 0, 0);
            try
            {
                version = Windows.ApplicationModel.Package.Current.Id.Version;
            }
            catch (Exception ex)
            {
                logContext.LogError($"Exception caught: {ex.ToString()}");
            }
            Version nowAppVersion = new Version(version.Major, version.Minor, version.Build);
            Version nowSdkVersion = MfaSecurID.Version;

            var clientInfo = SecurIDDb.GetClientInfo();

            var bUpdateDevice = false;
            var oldDeviceName = clientInfo.DeviceName;
            var oldOsType = clientInfo.DeviceOsType;
            var oldDeviceLocale = clientInfo.DeviceLocale;
            // The previous versions are read back from their JSON form for comparison.
            Version oldAppVersion = JsonConvert.DeserializeObject<Version>(clientInfo.SerializedAppVersion);
            Version oldSdkVersion = JsonConvert.DeserializeObject<Version>(clientInfo.SerializedSdkVersion);

            // Each changed field sets bUpdateDevice and overwrites the stored value. Several
            // changes therefore still lead to one save and one round of sends.
            if (!oldAppVersion.Equals(nowAppVersion))
            {
                bUpdateDevice = true;
                logContext.LogDebug("App version changed, device update is required");
                logContext.LogInfo($"The app was upgraded from version {oldAppVersion} to version {nowAppVersion}.");
                clientInfo.SerializedAppVersion = JsonConvert.SerializeObject(nowAppVersion);
            }

            if (!oldSdkVersion.Equals(nowSdkVersion))
            {
                bUpdateDevice = true;
                logContext.LogDebug("Sdk version changed, device update is required");
                logContext.LogInfo($"The sdk was upgraded from version {oldSdkVersion} to version {nowSdkVersion}.");
                clientInfo.SerializedSdkVersion = JsonConvert.SerializeObject(nowSdkVersion);
            }

            if (deviceName != oldDeviceName)
            {
                bUpdateDevice = true;
                logContext.LogDebug("Device name changed, device update is required");
                clientInfo.DeviceName = deviceName;
            }

            if (osType != oldOsType)
            {
                bUpdateDevice = true;
                logContext.LogDebug("Device Os type changed, device update is required");
                clientInfo.DeviceOsType = osType;
            }

            if (deviceLocale != oldDeviceLocale)
            {
                bUpdateDevice = true;
                logContext.LogDebug("Device locale changed, device update is required");
                clientInfo.DeviceLocale = deviceLocale;
            }

            // The client info is saved whether or not anything changed.
            SecurIDDb.SetClientInfo(clientInfo);

            // The filter is evaluated lazily in the foreach below. It captures bUpdateDevice: when
            // true it passes every authenticator, and when false only those left pending by an
            // earlier failed send.
            IEnumerable<MfaAuthenticatorModel> pendingMfaAuthenticators =
                SecurIDDb.GetMfaAuthenticators().Where(ma => bUpdateDevice || ma.DeviceUpdatePending);

            // Send only the updates to all server.
            foreach (MfaAuthenticatorModel mfaAuthenticator in pendingMfaAuthenticators)
            {
                // Sends run one after another with no cancellation, and their statuses are
                // ignored. An authenticator whose send fails keeps DeviceUpdatePending set by
                // SendDeviceInfoUpdatesToServerAsync and is picked up again on the next run.
                await SendDeviceInfoUpdatesToServerAsync(mfaAuthenticator, default);
            }
        }

        /// <summary>
        /// Sends updates to the server only when it has a new value. Does not include the factor
        /// information.
        /// </summary>
        public async Task<UpdateDeviceOperationStatus> SendDeviceInfoUpdatesToServerAsync(MfaAuthenticatorModel mfaAuthenticatorModel, CancellationToken cancellationToken = default)
        {
            using var logContext = new LogContext(Logger, typeof(UserService), nameof(SendDeviceInfoUpdatesToServerAsync));

            if (mfaAuthenticatorModel == null)
            {
                throw new ArgumentNullException(nameof(mfaAuthenticatorModel));
            }

            // Stays true unless the server confirms success. The finally block compares it with
            // the model to decide whether to write again.
            bool deviceUpdatePending = true;

            try
            {
                // Set a flag to true so that it would sync later
                mfaAuthenticatorModel.DeviceUpdatePending = deviceUpdatePending;
                SecurIDDb.UpdateAuthenticator(mfaAuthenticatorModel);

                // Prepare request
                var clientInfo = SecurIDDb.GetClientInfo();

                // Sends device data only, with no Factors, and identifies the user by the stored
                // UserUuid and the device by SystemInfo.DeviceId.
                var updateDeviceRequest = new UpdateDeviceRequest
                {
                    UserUuid = mfaAuthenticatorModel.UserAccount.UserUuid,
                    SdkId = SystemInfo.DeviceId,
                    Device = new DeviceInfo
                    {
                        Name = clientInfo.DeviceName,
                        OsType = clientInfo.DeviceOsType,
                        Locale = clientInfo.DeviceLocale,
                        PushNotificationChannelUri = mfaAuthenticatorModel.PushToken,
                        AppVersion = JsonConvert.DeserializeObject<Version>(clientInfo.SerializedAppVersion).ToString(),
                        SdkVersion = JsonConvert.DeserializeObject<Version>(clientInfo.SerializedSdkVersion).ToString()
                    },
                };

                var tenant = mfaAuthenticatorModel.Tenant;
                var commandServerUri = new Uri(tenant.CommandServerUrl);
                MasContext context = CreateMasContext(tenant);

                // The -1 code stands for no answer. If the first call throws a bad request that is
                // not retried, this value survives and the method returns Fail.
                var response = new UpdateDeviceResponse() { ErrorCode = -1 };

                try
                {
                    logContext.LogInfo(IxbeTraLogMessages.UpdateDeviceRequest, mfaAuthenticatorModel.UserAccount.TenantAlias);
                    response = await _networkClient.UpdateDeviceAsync(commandServerUri, updateDeviceRequest, context, cancellationToken);
                }
                catch (BadRequestException ex)
                {
                    logContext.LogError(string.Format(IxbeTraLogMessages.UpdateDeviceResponseFailure, ex.Code), mfaAuthenticatorModel.UserAccount.TenantAlias);
                    if (ex.Code == ServerErrorResponseCode.InvalidSigningTime)
                    {
                        await UpdateServerTimeAsync(mfaAuthenticatorModel, cancellationToken);
                        // The context holds the offset it was created with, so it has to be
                        // rebuilt after UpdateServerTimeAsync or the retry would sign with the old
                        // clock.
                        context = CreateMasContext(tenant);
                        logContext.LogInfo(IxbeTraLogMessages.UpdateDeviceRequest, mfaAuthenticatorModel.UserAccount.TenantAlias);
                        response = await _networkClient.UpdateDeviceAsync(commandServerUri, updateDeviceRequest, context, cancellationToken);
                    }
                }

                if (response.ErrorCode != (int)ServerErrorResponseCode.Success)
                {
                    logContext.LogError(string.Format(IxbeTraLogMessages.UpdateDeviceResponseFailure, response.ErrorCode), mfaAuthenticatorModel.UserAccount.TenantAlias);
                }
                else
                {
                    logContext.LogInfo(IxbeTraLogMessages.UpdateDeviceResponseSuccess, mfaAuthenticatorModel.UserAccount.TenantAlias);
                    // Only a confirmed success clears the pending flag.
                    deviceUpdatePending = false;
                }

                return response.ErrorCode == (int)ServerErrorResponseCode.Success ? UpdateDeviceOperationStatus.Success : UpdateDeviceOperationStatus.Fail;
            }
            catch (ErrorResponseException ex)
            {
                DebugLogErrorResponseException(ex);
                if (ex.ErrorCode == (int)ServerErrorResponseCode.UserNotFound
                    || ex.ErrorCode == (int)ServerErrorResponseCode.RecordNotFound
                    || ex.ErrorCode == (int)ServerErrorResponseCode.DeviceNotPaired
                    || ex.ErrorCode == (int)ServerErrorResponseCode.DeviceLimitReached)
                {
                    return UpdateDeviceOperationStatus.UserOrDeviceRemoved;
                }

                return UpdateDeviceOperationStatus.Fail;
            }
            catch (Exception ex)
            {
                logContext.LogError(string.Format(IxbeTraLogMessages.ApplicationCaughtException, ex.Message), mfaAuthenticatorModel.UserAccount.TenantAlias);
                DebugLogException(ex);
                return UpdateDeviceOperationStatus.DeviceOffline;
            }
            finally
            {
                // Set DeviceUpdatePending as false, only if the update to the server was successful
                if (mfaAuthenticatorModel.DeviceUpdatePending != deviceUpdatePending)
                {
                    mfaAuthenticatorModel.DeviceUpdatePending = deviceUpdatePending;
                    SecurIDDb.UpdateAuthenticator(mfaAuthenticatorModel);
                }
            }
        }

        /// <summary>
        /// Sends updates to the server. Does not include the device information but only the authentication method information.
        /// </summary>
        public async Task<UpdateDeviceOperationStatus> SendFactorUpdatesToServerAsync(MfaAuthenticatorModel mfaAuthenticatorModel, CancellationToken cancellationToken)
        {
            using var logContext = new LogContext(Logger, typeof(UserService), nameof(SendFactorUpdatesToServerAsync));

            if (mfaAuthenticatorModel == null)
            {
                throw new ArgumentNullException(nameof(mfaAuthenticatorModel));
            }

            try
            {
                var clientInfo = SecurIDDb.GetClientInfo();

                var updateDeviceRequest = new UpdateDeviceRequest
                {
                    UserUuid = mfaAuthenticatorModel.UserAccount.UserUuid,
                    SdkId = SystemInfo.DeviceId,
                    Factors = new FactorsInfo(),
                };

                // Types are matched exactly. For example, challenge plus OTP methods produce
                // Biometric, Approve and Otp.
                foreach (AuthMethodModel authenticationMethod in mfaAuthenticatorModel.AuthMethods)
                {
                    Type type = authenticationMethod.GetType();

                    if (type == typeof(ChallengeAuthMethodModel))
                    {
                        updateDeviceRequest.Factors.Biometric = new object();
                        updateDeviceRequest.Factors.Approve = new object();
                    }
                    else if (type == typeof(QRCodeAuthMethodModel))
                    {
                        updateDeviceRequest.Factors.QrCode = new object();
                    }
                    else if (type == typeof(OtpAuthMethodModel))
                    {
                        updateDeviceRequest.Factors.Otp = new object();
                    }
                }

                var tenant = mfaAuthenticatorModel.Tenant;
                var commandServerUri = new Uri(tenant.CommandServerUrl);
                MasContext context = CreateMasContext(tenant);

                // As in the device-info path, -1 stays in place and yields Fail when a bad request
                // is swallowed.
                var response = new UpdateDeviceResponse() { ErrorCode = -1 };

                try
                {
                    logContext.LogInfo(IxbeTraLogMessages.UpdateDeviceRequest, mfaAuthenticatorModel.UserAccount.TenantAlias);
                    response = await _networkClient.UpdateDeviceAsync(commandServerUri, updateDeviceRequest, context, cancellationToken);
                }
                catch (BadRequestException ex)
                {
                    logContext.LogError(string.Format(IxbeTraLogMessages.UpdateDeviceResponseFailure, ex.Code), mfaAuthenticatorModel.UserAccount.TenantAlias);

                    // Same single retry after refreshing the offset and rebuilding the context.
                    // Other bad-request codes fall through to Fail.
                    if (ex.Code == ServerErrorResponseCode.InvalidSigningTime)
                    {
                        await UpdateServerTimeAsync(mfaAuthenticatorModel, cancellationToken);
                        context = CreateMasContext(tenant);
                        logContext.LogInfo(IxbeTraLogMessages.UpdateDeviceRequest, mfaAuthenticatorModel.UserAccount.TenantAlias);
                        response = await _networkClient.UpdateDeviceAsync(commandServerUri, updateDeviceRequest, context, cancellationToken);
                    }
                }

                if (response.ErrorCode != (int)ServerErrorResponseCode.Success)
                {
                    logContext.LogError(string.Format(IxbeTraLogMessages.UpdateDeviceResponseFailure, response.ErrorCode), mfaAuthenticatorModel.UserAccount.TenantAlias);
                }
                else
                {
                    foreach (AuthMethodModel authenticationMethod in mfaAuthenticatorModel.AuthMethods)
                    {
                        // This test uses is, so subclasses of OtpAuthMethodModel are refreshed
                        // too, while the request loop above matched the exact type only.
                        if (authenticationMethod is OtpAuthMethodModel otpAuthMethod)
                        {
                            var sidTokenInfo = JsonConvert.DeserializeObject<SidTokenInfo>(response.Factors.Otp.ToString());
                            // Only a response that carries a seed changes anything. Metadata and
                            // Seed are copied from a freshly imported token into the existing
                            // model, which keeps its other fields and identity.
                            if (sidTokenInfo != null && sidTokenInfo.Seed != null)
                            {
                                OtpAuthMethodModel otpAuthMethod2 = SecurIDLib.ImportTokenFromNGX(sidTokenInfo.Sn, sidTokenInfo.Seed, sidTokenInfo.Length, sidTokenInfo.Interval, true);

                                otpAuthMethod.Metadata = otpAuthMethod2.Metadata;
                                otpAuthMethod.Seed = otpAuthMethod2.Seed;
                            }
                        }
                    }

                    logContext.LogInfo(IxbeTraLogMessages.UpdateDeviceResponseSuccess, mfaAuthenticatorModel.UserAccount.TenantAlias);

                    // The authenticator is saved once, after all OTP methods are updated.
                    SecurIDDb.UpdateAuthenticator(mfaAuthenticatorModel);
                }
                return response.ErrorCode == (int)ServerErrorResponseCode.Success ? UpdateDeviceOperationStatus.Success : UpdateDeviceOperationStatus.Fail;
            }
            catch (ErrorResponseException ex)
            {
                DebugLogErrorResponseException(ex);
                if (ex.ErrorCode == (int)ServerErrorResponseCode.UserNotFound
                    || ex.ErrorCode == (int)ServerErrorResponseCode.RecordNotFound
                    || ex.ErrorCode == (int)ServerErrorResponseCode.DeviceNotPaired
                    || ex.ErrorCode == (int)ServerErrorResponseCode.DeviceLimitReached)
                {
                    return UpdateDeviceOperationStatus.UserOrDeviceRemoved;
                }

                return UpdateDeviceOperationStatus.Fail;
            }
            catch (Exception ex)
            {
                logContext.LogError(string.Format(IxbeTraLogMessages.ApplicationCaughtException, ex.Message), mfaAuthenticatorModel.UserAccount.TenantAlias);
                DebugLogException(ex);
                return UpdateDeviceOperationStatus.DeviceOffline;
            }
        }

        /// <summary>
        /// Removes this device's registration for the user on the server and, in most outcomes,
        /// deletes the local authenticator. Local data is kept only when the call fails with a
        /// non-success code, a bad request that is neither retried nor listed, an unlisted server
        /// error, or another exception.
        /// </summary>
        public async Task<UpdateDeviceOperationStatus> UnenrollDeviceAsync(MfaAuthenticatorModel mfaAuthenticatorModel, CancellationToken cancellationToken)
        {
            using var logContext = new LogContext(Logger, typeof(UserService), nameof(UnenrollDeviceAsync));

            if (mfaAuthenticatorModel == null)
            {
                throw new ArgumentNullException(nameof(mfaAuthenticatorModel));
            }

            try
            {
                // Prepare request
                var unenrollDeviceRequest = new UserIdRequest
                {
                    UserUuid = mfaAuthenticatorModel.UserAccount.UserUuid,
                    SdkId = SystemInfo.DeviceId
                };

                var tenant = mfaAuthenticatorModel.Tenant;
                var commandServerUri = new Uri(tenant.CommandServerUrl);
                MasContext context = CreateMasContext(tenant);

                // The -1 code again stands for no answer from the server.
                var response = new Response() { ErrorCode = -1 };

                try
                {
                    logContext.LogInfo(IxbeTraLogMessages.UnregisterDeviceRequest, mfaAuthenticatorModel.UserAccount.TenantAlias);
                    response = await _networkClient.UnenrollDeviceAsync(commandServerUri, unenrollDeviceRequest, context, cancellationToken);
                }
                catch (BadRequestException ex)
                {
                    logContext.LogError(string.Format(IxbeTraLogMessages.UnregisterDeviceResponseFailure, ex.Code), mfaAuthenticatorModel.UserAccount.TenantAlias);
                    // An InvalidSigningTime bad request is retried once with a refreshed offset.
                    if (ex.Code == ServerErrorResponseCode.InvalidSigningTime)
                    {
                        await UpdateServerTimeAsync(mfaAuthenticatorModel, cancellationToken);
                        context = CreateMasContext(tenant);
                        logContext.LogInfo(IxbeTraLogMessages.UnregisterDeviceRequest, mfaAuthenticatorModel.UserAccount.TenantAlias);
                        response = await _networkClient.UnenrollDeviceAsync(commandServerUri, unenrollDeviceRequest, context, cancellationToken);
                    }
                    else if (ex.Code == ServerErrorResponseCode.UnknownRecipient || ex.Code == ServerErrorResponseCode.NoClientKeyOrCertificateEnclosed || ex.Code== ServerErrorResponseCode.InvalidEnvelope)
                    {
                        RemoveCompanyData(mfaAuthenticatorModel);
                        return UpdateDeviceOperationStatus.Success;
                    }
                }

                // A non-success code keeps the local data and returns Fail. Only a confirmed
                // success removes it.
                if (response.ErrorCode != (int)ServerErrorResponseCode.Success)
                {
                    logContext.LogError(string.Format(IxbeTraLogMessages.UnregisterDeviceResponseFailure, response.ErrorCode), mfaAuthenticatorModel.UserAccount.TenantAlias);
                }
                else
                {
                    logContext.LogInfo(IxbeTraLogMessages.UnregisterDeviceResponseSuccess, mfaAuthenticatorModel.UserAccount.TenantAlias);
                    RemoveCompanyData(mfaAuthenticatorModel);
                }

                return response.ErrorCode == (int)ServerErrorResponseCode.Success ? UpdateDeviceOperationStatus.Success : UpdateDeviceOperationStatus.Fail;
            }
            catch (ErrorResponseException ex)
            {
                DebugLogErrorResponseException(ex);
                if (ex.ErrorCode == (int)ServerErrorResponseCode.UserNotFound
                    || ex.ErrorCode == (int)ServerErrorResponseCode.RecordNotFound
                    || ex.ErrorCode == (int)ServerErrorResponseCode.DeviceInvalidState
                    || ex.ErrorCode == (int)ServerErrorResponseCode.DeviceNotPaired
                    || ex.ErrorCode == (int)ServerErrorResponseCode.DeviceLimitReached)
                {
                    RemoveCompanyData(mfaAuthenticatorModel);
                    return UpdateDeviceOperationStatus.Success;
                }

                return UpdateDeviceOperationStatus.Fail;
            }
            catch (InternalServerErrorException ex)
            {
                logContext.LogError(string.Format(IxbeTraLogMessages.ApplicationCaughtException, ex.Message), mfaAuthenticatorModel.UserAccount.TenantAlias);
                DebugLogException(ex);
                RemoveCompanyData(mfaAuthenticatorModel);
                return UpdateDeviceOperationStatus.Success;
            }
            catch (BadRequestException ex)
            {
                logContext.LogError(string.Format(IxbeTraLogMessages.ApplicationCaughtException, ex.Message), mfaAuthenticatorModel.UserAccount.TenantAlias);
                DebugLogException(ex);
                RemoveCompanyData(mfaAuthenticatorModel);
                return UpdateDeviceOperationStatus.Success;
            }
            catch (Exception ex)
            {
                logContext.LogError(string.Format(IxbeTraLogMessages.ApplicationCaughtException, ex.Message), mfaAuthenticatorModel.UserAccount.TenantAlias);
                DebugLogException(ex);
                return UpdateDeviceOperationStatus.DeviceOffline;
            }
        }

        /// <summary>
        /// Deletes just the given authenticator record. Other authenticators of the same company,
        /// which may share its client identity after enrollment reuse, stay in the database.
        /// </summary>
        private void RemoveCompanyData(MfaAuthenticatorModel mfaAuthenticatorModel)
        {
            using var logContext = new LogContext(Logger, typeof(UserService), nameof(RemoveCompanyData));

            if (mfaAuthenticatorModel == null)
            {
                throw new ArgumentNullException(nameof(mfaAuthenticatorModel));
            }

            // Remove
            var userName = mfaAuthenticatorModel.UserAccount.Email;
            var tenantAlias = mfaAuthenticatorModel.UserAccount.TenantAlias;
            SecurIDDb.DeleteAuthenticator(mfaAuthenticatorModel);
            logContext.LogInfo(string.Format(IxbeTraLogMessages.CompanyDataRemoved, tenantAlias), userName);

        }

        /// <summary>
        /// Refreshes the tenant's clock offset from the server and saves the authenticator. Every
        /// exception is logged and swallowed, including cancellation, so the caller goes ahead with
        /// its retry using whatever offset the tenant now holds.
        /// </summary>
        private async Task UpdateServerTimeAsync(MfaAuthenticatorModel mfaAuthenticatorModel, CancellationToken cancellationToken)
        {
            using var logContext = new LogContext(Logger, typeof(UserService), nameof(UpdateServerTimeAsync));
            var tenant = mfaAuthenticatorModel.Tenant;
            try
            {
                logContext.LogInfo(IxbeTraLogMessages.GetServerTimeRequest, tenant.CompanyId);
                var commandServerUri = new Uri(tenant.CommandServerUrl);
                var serverTime = await _networkClient.GetServerTimeAsync(commandServerUri, cancellationToken);
                // A null time response leaves the old offset and skips the save.
                if (serverTime == null)
                {
                    logContext.LogError(IxbeTraLogMessages.GetServerTimeResponseFailure, tenant.CompanyId);
                    return;
                }

                logContext.LogInfo(IxbeTraLogMessages.GetServerTimeResponseSuccess, tenant.CompanyId);

                // Modify server time
                tenant.ServerTimeOffset = serverTime.ServerDateTime - DateTime.UtcNow;
                SecurIDDb.UpdateAuthenticator(mfaAuthenticatorModel);
            }
            catch (ErrorResponseException ex)
            {
                DebugLogErrorResponseException(ex);
            }
            catch (Exception ex)
            {
                logContext.LogError(string.Format(IxbeTraLogMessages.ApplicationCaughtException, ex.Message), tenant.CompanyId);
                DebugLogException(ex);
            }
        }

        /// <summary>
        /// Fetches the factor policy for this user and brings the stored user UUID, email and PIN
        /// policy in line with it. Returns PolicyUpdated only when PinRequired or the minimum
        /// length changed, UserOrDeviceRemoved for four server errors, and PolicyNotUpdated
        /// otherwise, including after any other failure.
        /// </summary>
        public async Task<UpdateFactorPolicyOperationStatus> UpdateFactorPolicyAsync(MfaAuthenticatorModel mfaAuthenticatorModel, CancellationToken cancellationToken)
        {
            using var logContext = new LogContext(Logger, typeof(UserService), nameof(UpdateFactorPolicyAsync));

            if (mfaAuthenticatorModel == null)
            {
                throw new ArgumentNullException(nameof(mfaAuthenticatorModel));
            }

            // Stays PolicyNotUpdated unless a PIN change or a removal code sets it.
            UpdateFactorPolicyOperationStatus updateFactorPolicyOperationStatus = UpdateFactorPolicyOperationStatus.PolicyNotUpdated;

            try
            {
                // Prepare request
                var getFactorPolicyRequest = new UserIdRequest
                {
                    UserUuid = mfaAuthenticatorModel.UserAccount.UserUuid,
                    SdkId = SystemInfo.DeviceId
                };

                var tenant = mfaAuthenticatorModel.Tenant;
                var commandServerUri = new Uri(tenant.CommandServerUrl);
                MasContext context = CreateMasContext(tenant);

                var response = new GetFactorPolicyResponse();

                try
                {
                    logContext.LogInfo(IxbeTraLogMessages.GetFactorPoliciesRequest, tenant.CompanyId);
                    response = await _networkClient.GetFactorPolicyAsync(commandServerUri, getFactorPolicyRequest, context, cancellationToken);
                    logContext.LogInfo(IxbeTraLogMessages.GetFactorPoliciesResponseSuccess, tenant.CompanyId);
                }
                catch (BadRequestException ex)
                {
                    logContext.LogError(IxbeTraLogMessages.GetFactorPoliciesResponseFailure, tenant.CompanyId);
                    if (ex.Code == ServerErrorResponseCode.InvalidSigningTime)
                    {
                        await UpdateServerTimeAsync(mfaAuthenticatorModel, cancellationToken);
                        context = CreateMasContext(tenant);
                        logContext.LogInfo(IxbeTraLogMessages.GetFactorPoliciesRequest, tenant.CompanyId);
                        response = await _networkClient.GetFactorPolicyAsync(commandServerUri, getFactorPolicyRequest, context, cancellationToken);
                        logContext.LogInfo(IxbeTraLogMessages.GetFactorPoliciesResponseSuccess, tenant.CompanyId);
                    }
                    else
                    {
                        throw;
                    }
                }

                // store user uuid if there is no user uuid (might be because existing data from an older version)
                if (mfaAuthenticatorModel.UserAccount.UserUuid == null
                    && response.User != null
                    && response.User.UserUuid != null
                    && !response.User.UserUuid.Equals(string.Empty))
                {
                    mfaAuthenticatorModel.UserAccount.UserUuid = response.User.UserUuid;
                    SecurIDDb.UpdateAuthenticator(mfaAuthenticatorModel);
                }

                // store email address into lowercase in case it was stored differently from upn from registration
                if (response.User != null && mfaAuthenticatorModel.UserAccount.Email != response.User.Email.ToLower())
                {
                    mfaAuthenticatorModel.UserAccount.Email = response.User.Email.ToLower();
                    SecurIDDb.UpdateAuthenticator(mfaAuthenticatorModel);
                }

                // No PIN policy in the response leaves the stored policies as they are.
                if (response.PinPolicy != null)
                {
                    var pinRequired = response.PinPolicy.PinRequired;
                    var minimumRequiredPinLength = response.PinPolicy.PinMinimumLength;

                    // Only policies of exactly AuthenticatorPinPolicyModel type are updated, and
                    // every such policy is saved even when nothing changed.
                    foreach (AuthenticatorPolicyModel authenticatorPolicyModel in mfaAuthenticatorModel.AuthenticatorPolicies)
                    {
                        if (authenticatorPolicyModel.GetType() == typeof(AuthenticatorPinPolicyModel))
                        {
                            var authenticatorPinPolicyModel = (AuthenticatorPinPolicyModel)authenticatorPolicyModel;

                            //check for PIN policy change
                            if (authenticatorPinPolicyModel.PinRequired != pinRequired)
                            {
                                updateFactorPolicyOperationStatus = UpdateFactorPolicyOperationStatus.PolicyUpdated;
                                authenticatorPinPolicyModel.PinRequired = pinRequired;

                                if (pinRequired)
                                {
                                    logContext.LogInfo(IxbeTraLogMessages.TokencodePinPolicyEnabled, mfaAuthenticatorModel.UserAccount.TenantAlias);
                                }
                                else
                                {
                                    logContext.LogInfo(IxbeTraLogMessages.TokencodePinPolicyDisabled, mfaAuthenticatorModel.UserAccount.TenantAlias);
                                }
                            }

                            // For example, stored required with length 4 and server required with
                            // length 6 gives PolicyUpdated and length 6. When the server does not
                            // require a PIN, the length is forced to 0 without counting that as an
                            // update.
                            if (pinRequired)
                            {
                                //check for minimum length change.
                                if (authenticatorPinPolicyModel.PinMinLength != minimumRequiredPinLength)
                                {
                                    updateFactorPolicyOperationStatus = UpdateFactorPolicyOperationStatus.PolicyUpdated;
                                    authenticatorPinPolicyModel.PinMinLength = minimumRequiredPinLength;
                                    logContext.LogInfo(string.Format(IxbeTraLogMessages.TokencodePinLengthPolicyChanged, minimumRequiredPinLength), mfaAuthenticatorModel.UserAccount.TenantAlias);
                                }
                            }
                            else
                            {
                                authenticatorPinPolicyModel.PinMinLength = 0;
                            }

                            SecurIDDb.UpdateAuthenticator(mfaAuthenticatorModel);
                        }
                    }

                }

            }
            catch (ErrorResponseException ex)
            {
                DebugLogErrorResponseException(ex);
                if (ex.ErrorCode == (int)ServerErrorResponseCode.UserNotFound
                    || ex.ErrorCode == (int)ServerErrorResponseCode.RecordNotFound
                    || ex.ErrorCode == (int)ServerErrorResponseCode.DeviceNotPaired
                    || ex.ErrorCode == (int)ServerErrorResponseCode.DeviceLimitReached)
                {
                    updateFactorPolicyOperationStatus = UpdateFactorPolicyOperationStatus.UserOrDeviceRemoved;
                }
            }
            catch (Exception ex)
            {
                logContext.LogError(string.Format(IxbeTraLogMessages.ApplicationCaughtException, ex.Message), mfaAuthenticatorModel.UserAccount.TenantAlias);
                DebugLogException(ex);
            }

            return updateFactorPolicyOperationStatus;
        }

        /// <summary>
        /// Retrieves company tenant info and tenant id info associated with the specified alias name from the server.
        /// </summary>
        /// <param name="aliasName">The alias name that identifies the company.</param>
        /// <param name="cancellationToken">The token to cancel operation.</param>
        private async Task<TenantModel> GetCompanyTenantAsync(string aliasName, CancellationToken cancellationToken)
        {
            // Does not catch: exceptions go to the calling method, which maps them to its own
            // status.
            GetCompanyTenantResponse response = await _networkClient.GetCompanyTenantAsync(aliasName, cancellationToken);

            if (response == null)
            {
                return null;
            }

            // Only CompanyId and CommandServerUrl are filled. Keys, client identity and offset are
            // left for the caller to add before a MasContext can be built.
            return new TenantModel
            {
                CompanyId = response.CompanyId,
                CommandServerUrl = response.Url
            };
        }

        /// <summary>
        /// Asks the server for notifications stored for this user, optionally narrowed to one
        /// refId. Only ErrorResponseException is caught here; network errors and cancellation reach
        /// the caller.
        /// </summary>
        public async Task<RetrieveNotificationsOperationResult> RetrieveStoredNotificationsFromServerAsync(MfaAuthenticatorModel mfaAuthenticatorModel, CancellationToken cancellationToken, string? refId = null)
        {
            using var logContext = new LogContext(Logger, typeof(UserService), nameof(RetrieveStoredNotificationsFromServerAsync));

            if (mfaAuthenticatorModel == null)
            {
                throw new ArgumentNullException(nameof(mfaAuthenticatorModel));
            }

            // default result
            RetrieveNotificationsOperationResult result = new RetrieveNotificationsOperationResult { Status = RetrieveNotificationsOperationStatus.NotificationsNotReceived };

            try
            {
                // Prepare request
                var retrieveStoredNotificationsRequest = new RetrieveNotificationsRequest
                {
                    SdkId = SystemInfo.DeviceId,
                    UserUuid = mfaAuthenticatorModel.UserAccount.UserUuid,
                };

                // The refId is sent only when non-empty; null or "" asks without it.
                if (!string.IsNullOrEmpty(refId))
                {
                    retrieveStoredNotificationsRequest.RefId = refId;
                }

                var tenant = mfaAuthenticatorModel.Tenant;
                var commandServerUri = new Uri(tenant.CommandServerUrl);
                MasContext context = CreateMasContext(tenant);

                var response = new RetrieveStoredNotificationsResponse();

                try
                {
                    logContext.LogInfo(IxbeTraLogMessages.RetrieveStoredNotificationsRequest, mfaAuthenticatorModel.UserAccount.TenantAlias);
                    response = await _networkClient.RetrieveStoredNotificationsAsync(commandServerUri, retrieveStoredNotificationsRequest, context, cancellationToken);
                    logContext.LogInfo(IxbeTraLogMessages.RetrieveStoredNotificationsResponseSuccess, mfaAuthenticatorModel.UserAccount.TenantAlias);
                }
                catch (BadRequestException ex)
                {
                    logContext.LogError(IxbeTraLogMessages.RetrieveStoredNotificationsResponseFailure, mfaAuthenticatorModel.UserAccount.TenantAlias);
                    // InvalidSigningTime is retried once with a refreshed offset.
                    if (ex.Code == ServerErrorResponseCode.InvalidSigningTime)
                    {
                        await UpdateServerTimeAsync(mfaAuthenticatorModel, cancellationToken);
                        context = CreateMasContext(tenant);
                        logContext.LogInfo(IxbeTraLogMessages.RetrieveStoredNotificationsRequest, mfaAuthenticatorModel.UserAccount.TenantAlias);
                        response = await _networkClient.RetrieveStoredNotificationsAsync(commandServerUri, retrieveStoredNotificationsRequest, context, cancellationToken);
                        logContext.LogInfo(IxbeTraLogMessages.RetrieveStoredNotificationsResponseSuccess, mfaAuthenticatorModel.UserAccount.TenantAlias);
                    }
                    else if (ex.Code == ServerErrorResponseCode.NoClientKeyOrCertificateEnclosed)
                    {
                        if (await UpdateFactorPolicyAsync(mfaAuthenticatorModel, cancellationToken) == UpdateFactorPolicyOperationStatus.UserOrDeviceRemoved)
                        {
                            result.Status = RetrieveNotificationsOperationStatus.UserOrDeviceRemoved;
                        }
                    }
                }

                // With no notifications in the response, the current result is returned, which may
                // be UserOrDeviceRemoved from the check above.
                if (response.StoredNotifications == null)
                {
                    return result;
                }

                result.Status = RetrieveNotificationsOperationStatus.NotificationsReceived;
                result.StoredNotifications = response.StoredNotifications;

            }
            catch (ErrorResponseException ex)
            {
                // Only DeviceNotPaired is turned into UserOrDeviceRemoved. Other server errors
                // keep NotificationsNotReceived.
                if (ex.ErrorCode == (int)ServerErrorResponseCode.DeviceNotPaired)
                {
                    result.Status = RetrieveNotificationsOperationStatus.UserOrDeviceRemoved;
                }
                logContext.LogError(IxbeTraLogMessages.RetrieveStoredNotificationsResponseFailure, mfaAuthenticatorModel.UserAccount.TenantAlias);
                DebugLogErrorResponseException(ex);
            }

            return result;
        }

        /// <summary>
        /// Posts the user's answer to an approve notification. Returns Success when the call
        /// completes or the server reports NonceTimeout, DeviceOffline for transport errors, and
        /// Fail otherwise. There is no signing-time retry.
        /// </summary>
        public async Task<VerificationOperationStatus> VerifyApproveAsync(MfaAuthenticatorModel mfaAuthenticatorModel, StoredNotification storedNotification, VerificationStatus verificationStatus, CancellationToken cancellationToken)
        {
            using var logContext = new LogContext(Logger, typeof(UserService), nameof(VerifyApproveAsync));

            if (mfaAuthenticatorModel == null)
            {
                throw new ArgumentNullException(nameof(mfaAuthenticatorModel));
            }

            if (storedNotification == null)
            {
                throw new ArgumentNullException(nameof(storedNotification));
            }

            try
            {
                // The switch only picks the log message. Any value other than Success or Fail is
                // logged as a cancel.
                switch (verificationStatus)
                {
                    case VerificationStatus.Success:
                        logContext.LogInfo(IxbeTraLogMessages.VerifyApproveRequestApprove, mfaAuthenticatorModel.UserAccount.TenantAlias);
                        break;
                    case VerificationStatus.Fail:
                        logContext.LogInfo(IxbeTraLogMessages.VerifyApproveRequestDeny, mfaAuthenticatorModel.UserAccount.TenantAlias);
                        break;
                    case VerificationStatus.Cancel:
                    default:
                        logContext.LogInfo(IxbeTraLogMessages.VerifyApproveRequestCancel, mfaAuthenticatorModel.UserAccount.TenantAlias);
                        break;
                }

                // Prepare request
                var verifyApproveRequest = new VerifyRequest
                {
                    SdkId = storedNotification.SdkId,
                    UserUuid = storedNotification.UserId,
                    RefId = storedNotification.RefId,
                    Token = storedNotification.Token,
                    Status = verificationStatus.ToString().ToUpperInvariant()
                };

                var tenant = mfaAuthenticatorModel.Tenant;
                var commandServerUri = new Uri(tenant.CommandServerUrl);
                MasContext context = CreateMasContext(tenant);

                // Intentionally disregard the result for now
                await _networkClient.VerifyApproveAsync(commandServerUri, verifyApproveRequest, context, cancellationToken);

                logContext.LogInfo(IxbeTraLogMessages.VerifyApproveResponseSuccess, mfaAuthenticatorModel.UserAccount.TenantAlias);

                return VerificationOperationStatus.Success;
            }
            catch (ErrorResponseException ex)
            {
                DebugLogErrorResponseException(ex);
                // NonceTimeout is reported as Success and logged as such.
                if (ex.ErrorCode == (int)ServerErrorResponseCode.NonceTimeout)
                {
                    logContext.LogInfo(IxbeTraLogMessages.VerifyApproveResponseSuccess, mfaAuthenticatorModel.UserAccount.TenantAlias);
                    return VerificationOperationStatus.Success;
                }
                else
                {
                    logContext.LogError(IxbeTraLogMessages.VerifyApproveResponseFailure, mfaAuthenticatorModel.UserAccount.TenantAlias);
                    return VerificationOperationStatus.Fail;
                }
            }
            catch (HttpRequestException ex)
            {
                logContext.LogError(string.Format(IxbeTraLogMessages.ApplicationCaughtException, ex.Message), mfaAuthenticatorModel.UserAccount.TenantAlias);
                return VerificationOperationStatus.DeviceOffline;
            }
            catch (Exception ex)
            {
                logContext.LogError(string.Format(IxbeTraLogMessages.ApplicationCaughtException, ex.Message), mfaAuthenticatorModel.UserAccount.TenantAlias);
                return VerificationOperationStatus.Fail;
            }
        }

        /// <summary>
        /// Works like VerifyApproveAsync but posts to the biometric endpoint. It uses the same
        /// request shape, NonceTimeout handling and status mapping, with no signing-time retry.
        /// </summary>
        public async Task<VerificationOperationStatus> VerifyBiometricAsync(MfaAuthenticatorModel mfaAuthenticatorModel, StoredNotification storedNotification, VerificationStatus verificationStatus, CancellationToken cancellationToken)
        {
            using var logContext = new LogContext(Logger, typeof(UserService), nameof(VerifyBiometricAsync));

            if (mfaAuthenticatorModel == null)
            {
                throw new ArgumentNullException(nameof(mfaAuthenticatorModel));
            }

            if (storedNotification == null)
            {
                throw new ArgumentNullException(nameof(storedNotification));
            }

            try
            {
                // The switch only picks the log message, and unknown values are logged as a
                // cancel.
                switch (verificationStatus)
                {
                    case VerificationStatus.Success:
                        logContext.LogInfo(IxbeTraLogMessages.VerifyBiometricRequestVerified, mfaAuthenticatorModel.UserAccount.TenantAlias);
                        break;
                    case VerificationStatus.Fail:
                        logContext.LogInfo(IxbeTraLogMessages.VerifyBiometricRequestNotVerified, mfaAuthenticatorModel.UserAccount.TenantAlias);
                        break;
                    case VerificationStatus.Cancel:
                    default:
                        logContext.LogInfo(IxbeTraLogMessages.VerifyBiometricRequestCanceled, mfaAuthenticatorModel.UserAccount.TenantAlias);
                        break;
                }

                // Prepare request
                var verifyBiometricRequest = new VerifyRequest
                {
                    SdkId = storedNotification.SdkId,
                    UserUuid = storedNotification.UserId,
                    RefId = storedNotification.RefId,
                    Token = storedNotification.Token,
                    Status = verificationStatus.ToString().ToUpperInvariant()
                };

                var tenant = mfaAuthenticatorModel.Tenant;
                var commandServerUri = new Uri(tenant.CommandServerUrl);
                MasContext context = CreateMasContext(tenant);

                // Intentionally disregard result for now
                await _networkClient.VerifyBiometricAsync(commandServerUri, verifyBiometricRequest, context, cancellationToken);

                logContext.LogInfo(IxbeTraLogMessages.VerifyBiometricResponseSuccess, mfaAuthenticatorModel.UserAccount.TenantAlias);

                return VerificationOperationStatus.Success;
            }
            catch (ErrorResponseException ex)
            {
                DebugLogErrorResponseException(ex);
                // As with approve, NonceTimeout counts as Success.
                if (ex.ErrorCode == (int)ServerErrorResponseCode.NonceTimeout)
                {
                    logContext.LogInfo(IxbeTraLogMessages.VerifyBiometricResponseSuccess, mfaAuthenticatorModel.UserAccount.TenantAlias);
                    return VerificationOperationStatus.Success;
                }
                else
                {
                    logContext.LogError(IxbeTraLogMessages.VerifyBiometricResponseFailure, mfaAuthenticatorModel.UserAccount.TenantAlias);
                    return VerificationOperationStatus.Fail;
                }
            }
            catch (HttpRequestException ex)
            {
                logContext.LogError(string.Format(IxbeTraLogMessages.ApplicationCaughtException, ex.Message), mfaAuthenticatorModel.UserAccount.TenantAlias);
                return VerificationOperationStatus.DeviceOffline;
            }
            catch (Exception ex)
            {
                logContext.LogError(string.Format(IxbeTraLogMessages.ApplicationCaughtException, ex.Message), mfaAuthenticatorModel.UserAccount.TenantAlias);
                return VerificationOperationStatus.Fail;
            }
        }

        /// <summary>
        /// Registers a DS100 hardware OTP credential with the tenant and returns the server's
        /// SeedResponse string as received. It resolves the alias, reads server time and public
        /// key, and generates new client info for every call. The temporary tenant is discarded
        /// afterwards and nothing is stored.
        /// </summary>
        public async Task<string> EnrollDS100OtpAsync(HwOtpAuthMethodSpecification hwOtpAuthMethodSpecification, CancellationToken cancellationToken)
        {
            using var logContext = new LogContext(Logger, typeof(UserService), nameof(EnrollDS100OtpAsync));

            // A null or empty tenant name throws ArgumentException before the try, so it is not
            // turned into a status.
            if (string.IsNullOrEmpty(hwOtpAuthMethodSpecification.TenantName))
            {
                throw new ArgumentException("Argument cannot be null or empty", nameof(hwOtpAuthMethodSpecification.TenantName));
            }

            string aliasName = hwOtpAuthMethodSpecification.TenantName;

            aliasName = aliasName?.ToLower() ?? throw new ArgumentNullException(nameof(aliasName));

            try
            {
                // Check tenant info
                var tenant = await GetCompanyTenantAsync(aliasName, cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();

                if (tenant == null)
                {
                    throw new EnrollDS100OtpException(EnrollDS100OtpOperationStatus.CompanyNotFound);
                }

                var commandServerUri = new Uri(tenant.CommandServerUrl);

                // Get server time and calculate diff
                logContext.LogInfo(IxbeTraLogMessages.GetServerTimeRequest, aliasName);
                var serverTime = await _networkClient.GetServerTimeAsync(commandServerUri, cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();

                if (serverTime == null)
                {
                    logContext.LogError(IxbeTraLogMessages.GetServerTimeResponseFailure, aliasName);
                    throw new EnrollDS100OtpException(EnrollDS100OtpOperationStatus.InternalError);
                }

                logContext.LogInfo(IxbeTraLogMessages.GetServerTimeResponseSuccess, aliasName);

                // Same offset rule as enrollment: server minus device UTC time.
                tenant.ServerTimeOffset = serverTime.ServerDateTime - DateTime.UtcNow;

                // Get server public key
                logContext.LogInfo(IxbeTraLogMessages.GetServerPublicKeyRequest, aliasName);
                var serverPublicKeyResponse = await _networkClient.GetServerPublicKeyAsync(commandServerUri, cancellationToken);

                if (serverPublicKeyResponse == null)
                {
                    logContext.LogError(IxbeTraLogMessages.GetServerPublicKeyResponseFailure, aliasName);
                    throw new EnrollDS100OtpException(EnrollDS100OtpOperationStatus.InternalError);
                }

                logContext.LogInfo(IxbeTraLogMessages.GetServerPublicKeyResponseSuccess, aliasName);
                tenant.ServerPublicKey = serverPublicKeyResponse.ServerPublicKey.ExportRSAPublicKey();

                // Get new mas client info
                var masClientInfo = _masClientInfoGenerator.GetNewMasClientInfo();
                tenant.MasClientCertificate = masClientInfo.Certificate;
                tenant.ProtectedMasClientPrivateKey = masClientInfo.ProtectedPrivateKey;
                tenant.MasClientId = masClientInfo.ClientId;

                cancellationToken.ThrowIfCancellationRequested();

                logContext.LogDebug("MasClientId: {0}", tenant.MasClientId);

                // Prepare request
                logContext.LogInfo(IxbeTraLogMessages.EnrollDS100OtpRequest, aliasName);

                // User, code, credential name and PIN come straight from the specification. The
                // locale is the current thread culture's name.
                var enrollDS100OtpRequest = new EnrollDS100OtpRequest
                {
                    User = hwOtpAuthMethodSpecification.EmailAddress,
                    Code = hwOtpAuthMethodSpecification.RegistrationCode,
                    Name = hwOtpAuthMethodSpecification.CredentialName,
                    Locale = Thread.CurrentThread.CurrentCulture.Name,
                    SeedRequest = Convert.ToBase64String(hwOtpAuthMethodSpecification.SeedRequestAttestation),
                    Pin = hwOtpAuthMethodSpecification.Pin
                };

                MasContext context = CreateMasContext(tenant);
                var enrollDS100OtpResponse = await _networkClient.EnrollDS100OtpAsync(commandServerUri, enrollDS100OtpRequest, context, cancellationToken);

                // A non-success code without an exception is thrown as InternalError.
                if (enrollDS100OtpResponse.ErrorCode != (int)ServerErrorResponseCode.Success)
                {
                    logContext.LogError(string.Format(IxbeTraLogMessages.EnrollDS100OtpResponseFailure, enrollDS100OtpResponse.ErrorCode), aliasName);
                    throw new EnrollDS100OtpException(EnrollDS100OtpOperationStatus.InternalError);
                }

                logContext.LogInfo(IxbeTraLogMessages.EnrollDS100OtpResponseSuccess, aliasName);
                return enrollDS100OtpResponse.SeedResponse;
            }
            catch (HttpRequestException ex)
            {
                logContext.LogError(string.Format(IxbeTraLogMessages.ApplicationCaughtException, ex.Message), aliasName);
                DebugLogException(ex);

                throw new EnrollDS100OtpException(EnrollDS100OtpOperationStatus.DeviceOffline);
            }
            catch (ErrorResponseException ex)
            {
                logContext.LogDebug("Invalid response.");
                logContext.LogDebug("ErorCode: {0}", ex.ErrorCode);
                logContext.LogDebug("ErrorMessage: {0}", ex.ErrorMessage);
                logContext.LogDebug("Endpoint: {0}", ex.Endpoint);
                EnrollDS100OtpOperationStatus enrollDS100OtpOperationStatus;
                // Uses the same code-to-status table as user enrollment, expressed with
                // EnrollDS100OtpOperationStatus values.
                switch (ex.ErrorCode)
                {
                    case (int)ServerErrorResponseCode.DeviceLimitReached:
                        logContext.LogError(IxbeTraLogMessages.MaxDevicesEnrolledResponse, aliasName);
                        enrollDS100OtpOperationStatus = EnrollDS100OtpOperationStatus.MaximumNumberOfDevicesEnrolled;
                        break;
                    case (int)ServerErrorResponseCode.UserNotFound:
                    case (int)ServerErrorResponseCode.UserPasswordNotSet:
                    case (int)ServerErrorResponseCode.RecordNotFound:
                        logContext.LogError(IxbeTraLogMessages.UserNotFoundResponse, aliasName);
                        enrollDS100OtpOperationStatus = EnrollDS100OtpOperationStatus.UserNotFound;
                        break;
                    case (int)ServerErrorResponseCode.DeviceInvalidState:
                    case (int)ServerErrorResponseCode.NotAuthorized:
                    case (int)ServerErrorResponseCode.SettingNotAllowed:
                        logContext.LogError(IxbeTraLogMessages.EnrollDS100OtpResponseFailure, aliasName);
                        enrollDS100OtpOperationStatus = EnrollDS100OtpOperationStatus.EnrollmentDeniedByPolicy;
                        break;
                    case (int)ServerErrorResponseCode.InvalidRequestResource:
                        logContext.LogError(string.Format(IxbeTraLogMessages.EnrollDS100OtpResponseFailure, ex.ErrorCode), aliasName);
                        enrollDS100OtpOperationStatus = EnrollDS100OtpOperationStatus.UnsuccessfulAuth;
                        break;
                    default:
                        logContext.LogError(string.Format(IxbeTraLogMessages.EnrollDS100OtpResponseFailure, ex.ErrorCode), aliasName);
                        enrollDS100OtpOperationStatus = EnrollDS100OtpOperationStatus.InternalError;
                        break;
                }

                throw new EnrollDS100OtpException(enrollDS100OtpOperationStatus);
            }
            catch (Exception ex)
            {
                logContext.LogError(string.Format(IxbeTraLogMessages.ApplicationCaughtException, ex.Message), aliasName);
                DebugLogException(ex);
                if (ex is OperationCanceledException)
                {
                    throw;
                }

                throw new EnrollDS100OtpException(EnrollDS100OtpOperationStatus.InternalError);
            }
        }

        /// <summary>
        /// Resolves a tenant name to its command server URL. It returns null when the server has no
        /// such tenant and also when any exception occurs, cancellation included, so callers cannot
        /// tell the two apart.
        /// </summary>
        public async Task<string> GetTenantUrl(string tenantName, CancellationToken cancellationToken)
        {
            using var logContext = new LogContext(Logger, typeof(UserService), nameof(GetTenantUrl));

            if (tenantName == null)
            {
                throw new ArgumentNullException(nameof(tenantName));
            }

            // The lowercased name is used for the lookup, while the log calls below use the name
            // as given.
            string aliasName = tenantName.ToLower();

            try
            {
                var tenant = await GetCompanyTenantAsync(aliasName, cancellationToken);

                if (tenant == null)
                {
                    return null;
                }

                return tenant.CommandServerUrl;
            }
            catch (HttpRequestException ex)
            {
                logContext.LogError(string.Format(IxbeTraLogMessages.ApplicationCaughtException, ex.Message), tenantName);
                DebugLogException(ex);
                return null;
            }
            catch (ErrorResponseException ex)
            {
                logContext.LogDebug("Invalid response.");
                logContext.LogDebug("ErorCode: {0}", ex.ErrorCode);
                logContext.LogDebug("ErrorMessage: {0}", ex.ErrorMessage);
                logContext.LogDebug("Endpoint: {0}", ex.Endpoint);
                return null;
            }
            catch (Exception ex)
            {
                logContext.LogError(string.Format(IxbeTraLogMessages.ApplicationCaughtException, ex.Message), tenantName);
                DebugLogException(ex);
                return null;
            }
        }

        /// <summary>
        /// Sends a DS100 device profile to the tenant. Like EnrollDS100OtpAsync, it resolves the
        /// alias, reads server time and public key, and generates new client info each call,
        /// storing none of it. A non-success code is returned as Fail, while server errors and
        /// other exceptions are thrown as UpdateDS100DeviceProfileException.
        /// </summary>
        public async Task<UpdateDS100DeviceProfileOperationStatus> UpdateDS100ProfileAsync(string tenantName, string deviceProfile, CancellationToken cancellationToken = default)
        {
            using var logContext = new LogContext(Logger, typeof(UserService), nameof(UpdateDS100ProfileAsync));

            // Both arguments must be non-empty, and they are checked before the try.
            if (string.IsNullOrEmpty(tenantName))
            {
                throw new ArgumentException("Argument cannot be null or empty", nameof(tenantName));
            }

            if (string.IsNullOrEmpty(deviceProfile))
            {
                throw new ArgumentException("Argument cannot be null or empty", nameof(deviceProfile));
            }

            string aliasName = tenantName.ToLower();

            try
            {
                // Check tenant info
                var tenant = await GetCompanyTenantAsync(aliasName, cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();

                if (tenant == null)
                {
                    throw new UpdateDS100DeviceProfileException(UpdateDS100DeviceProfileOperationStatus.CompanyNotFound);
                }

                var commandServerUri = new Uri(tenant.CommandServerUrl);

                // Get server time and calculate diff
                logContext.LogInfo(IxbeTraLogMessages.GetServerTimeRequest, aliasName);
                var serverTime = await _networkClient.GetServerTimeAsync(commandServerUri, cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();

                if (serverTime == null)
                {
                    logContext.LogError(IxbeTraLogMessages.GetServerTimeResponseFailure, aliasName);
                    throw new UpdateDS100DeviceProfileException(UpdateDS100DeviceProfileOperationStatus.InternalError);
                }

                logContext.LogInfo(IxbeTraLogMessages.GetServerTimeResponseSuccess, aliasName);

                tenant.ServerTimeOffset = serverTime.ServerDateTime - DateTime.UtcNow;

                // Get server public key
                logContext.LogInfo(IxbeTraLogMessages.GetServerPublicKeyRequest, aliasName);
                var serverPublicKeyResponse = await _networkClient.GetServerPublicKeyAsync(commandServerUri, cancellationToken);

                if (serverPublicKeyResponse == null)
                {
                    logContext.LogError(IxbeTraLogMessages.GetServerPublicKeyResponseFailure, aliasName);
                    throw new UpdateDS100DeviceProfileException(UpdateDS100DeviceProfileOperationStatus.InternalError);
                }

                logContext.LogInfo(IxbeTraLogMessages.GetServerPublicKeyResponseSuccess, aliasName);
                tenant.ServerPublicKey = serverPublicKeyResponse.ServerPublicKey.ExportRSAPublicKey();

                // Get new mas client info
                var masClientInfo = _masClientInfoGenerator.GetNewMasClientInfo();
                tenant.MasClientCertificate = masClientInfo.Certificate;
                tenant.ProtectedMasClientPrivateKey = masClientInfo.ProtectedPrivateKey;
                tenant.MasClientId = masClientInfo.ClientId;

                cancellationToken.ThrowIfCancellationRequested();

                logContext.LogDebug("MasClientId: {0}", tenant.MasClientId);

                // Prepare request
                logContext.LogInfo(IxbeTraLogMessages.UpdateDS100DeviceProfileRequest, aliasName);

                var updateDS100DeviceProfileRequest = new UpdateDS100DeviceProfileRequest
                {
                    DeviceProfile = deviceProfile
                };

                MasContext context = CreateMasContext(tenant);
                var updateDS100DeviceProfileResponse = await _networkClient.UpdateDS100DeviceProfileAsync(commandServerUri, updateDS100DeviceProfileRequest, context, cancellationToken);
                // A non-success code is returned as Fail rather than thrown, unlike
                // EnrollDS100OtpAsync.
                if (updateDS100DeviceProfileResponse.ErrorCode != (int)ServerErrorResponseCode.Success)
                {
                    logContext.LogError(string.Format(IxbeTraLogMessages.UpdateDS100DeviceProfileResponseFailure, updateDS100DeviceProfileResponse.ErrorCode), aliasName);
                }
                else
                {
                    logContext.LogInfo(IxbeTraLogMessages.UpdateDS100DeviceProfileResponseSuccess, aliasName);
                }

                return updateDS100DeviceProfileResponse.ErrorCode == (int)ServerErrorResponseCode.Success ? UpdateDS100DeviceProfileOperationStatus.Success : UpdateDS100DeviceProfileOperationStatus.Fail;
            }
            catch (HttpRequestException ex)
            {
                logContext.LogError(string.Format(IxbeTraLogMessages.ApplicationCaughtException, ex.Message), aliasName);
                DebugLogException(ex);

                throw new UpdateDS100DeviceProfileException(UpdateDS100DeviceProfileOperationStatus.DeviceOffline);
            }
            catch (ErrorResponseException ex)
            {
                logContext.LogDebug("Invalid response.");
                logContext.LogDebug("ErorCode: {0}", ex.ErrorCode);
                logContext.LogDebug("ErrorMessage: {0}", ex.ErrorMessage);
                logContext.LogDebug("Endpoint: {0}", ex.Endpoint);
                logContext.LogError(string.Format(IxbeTraLogMessages.UpdateDS100DeviceProfileResponseFailure, ex.ErrorCode), aliasName);
                throw new UpdateDS100DeviceProfileException(UpdateDS100DeviceProfileOperationStatus.InternalError);
            }
            catch (Exception ex)
            {
                logContext.LogError(string.Format(IxbeTraLogMessages.ApplicationCaughtException, ex.Message), aliasName);
                DebugLogException(ex);
                if (ex is OperationCanceledException)
                {
                    throw;
                }

                throw new UpdateDS100DeviceProfileException(UpdateDS100DeviceProfileOperationStatus.InternalError);
            }
        }

        /// <summary>
        /// Packs the tenant's client identity and offset into a MasContext together with the server
        /// public key. The offset is a TimeSpan and so is copied by value: a context made before
        /// UpdateServerTimeAsync keeps the old offset, which is why every retry builds a new one.
        /// </summary>
        private MasContext CreateMasContext(TenantModel tenant)
        {
            var masClientInfo = new MasClientInfo
            {
                Certificate = tenant.MasClientCertificate,
                ClientId = tenant.MasClientId,
                ProtectedPrivateKey = tenant.ProtectedMasClientPrivateKey,
                ServerTimeOffset = tenant.ServerTimeOffset
            };

            return new MasContext(tenant.ServerPublicKey, masClientInfo);
        }

        /// <summary>
        /// Logs the whole exception, including its stack trace, at error level despite the name.
        /// </summary>
        protected void DebugLogException(Exception ex)
        {
            Logger.LogError($"Exception occurred: {ex}");
        }

        /// <summary>
        /// Logs the server's message, code and endpoint at error level for a failed request.
        /// </summary>
        protected void DebugLogErrorResponseException(ErrorResponseException ex)
        {
            Logger.LogError($"ErrorResponseException occurred: Message:{ex.ErrorMessage} Code:{ex.ErrorCode} Endpoint:{ex.Endpoint}");
        }
    }
}
