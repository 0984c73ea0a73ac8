/*
 * Holds the one process-wide SDK object that keeps two in-memory lists: software authenticators
 * loaded from the database, and hardware authenticators built from the devices the hardware
 * service reports. It routes add, update and delete requests to the authenticator factory, the
 * user service or the authenticator itself. GetInstance builds the object once under a static
 * lock, and the constructor wires the logger, database, HTTP and user-service factories, loads
 * both lists and subscribes to device changes. Static settings such as DisableHardwareService are
 * read only during construction, so they must be set before the first GetInstance call or after
 * RemoveInstance. Both lists share _lockObj, and the add, update and delete methods turn
 * exceptions into MfaStatus values instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Cache;
using System.Runtime;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using EVREREN.SecurID;
using EVREREN.SecurID.CloudServices;
using EVREREN.SecurID.CloudServices.Exceptions;
using EVREREN.SecurID.CloudServices.Interfaces;
using EVREREN.SecurID.DataAccess.Legacy.DesktopToken;
using EVREREN.SecurID.DataAccess;
using EVREREN.SecurID.DataAccess.Models;
using EVREREN.SecurID.Exceptions;
using EVREREN.SecurID.Hardware.DS100;
using EVREREN.SecurID.Hardware;
using EVREREN.SecurID.Logging;
using EVREREN.SecurID.IxbeTra.exception;
using EVREREN.SecurID.Utils;

namespace EVREREN.SecurID
{
    public class MfaSecurID
    {
        #region Public Member Variables
        /// <summary>
        /// Raised with EventArgs.Empty only after the hardware list has been rebuilt for a device
        /// change, so handlers can call GetAuthenticators to see the current devices.
        /// </summary>
        public event EventHandler<EventArgs> HwAuthenticatorChanged;
        #endregion

        #region Public Static Properties
        /// <summary>
        /// SDK version that can be stored or displayed in the UI
        /// </summary>
        public static Version Version
        {
            get
            {
                return _version;
            }
        }
        #endregion

        #region Internal Properties
        /// <summary>
        /// Calls the factory on every access rather than caching, so each use gets whatever
        /// GetSecurIDDbInstance returns at that moment; RefreshAuthenticators reads it once per
        /// authenticator it builds.
        /// </summary>
        internal ISecurIDDb SecurIDDb
        {
            get
            {
                return _securIDDbFactory.GetSecurIDDbInstance();
            }
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Exposes the static migrator that the constructor obtains; because the field is static,
        /// constructing a new instance after RemoveInstance replaces it for old and new instances
        /// alike.
        /// </summary>
        public DesktopTokenDataMigrator DesktopTokenDataMigrator
        {
            get
            {
                return _desktopTokenDataMigrator;
            }
        }
        #endregion

        #region Private/Internal Member Variables

        /// <summary>
        /// Guards both authenticator lists during rebuilds, additions, removals, existence checks
        /// and snapshots.
        /// </summary>
        private readonly object _lockObj = new object();

        /// <summary>
        /// Serialises access to the singleton field and the static logger across threads.
        /// </summary>
        private static readonly object _staticLockObj = new object();

        #endregion

        #region Private/Internal Static Member Variables
        /// <summary>
        /// Reported through the public Version property; the parts follow the major, minor, patch
        /// order noted here.
        /// </summary>
        private static readonly Version _version = new Version(3, 3, 0); //<major>.<minor>.<patch>
        private static MfaSecurID _mfaSecurID;
        /// <summary>
        /// Read only when the constructor runs, so changing it has no effect on an instance that
        /// already exists.
        /// </summary>
        private static bool _hardwareServiceDisabled;
        /// <summary>
        /// Shared by every instance and may be null, which is why direct log calls below use ?.
        /// </summary>
        private static ILogger _logger;

        private readonly ILoggerFactory _loggerFactory;
        private readonly ISecurIDDbFactory _securIDDbFactory;
        private readonly IHttpClientFactory _httpClientFactory;

        private readonly IUserService _userService;

        /// <summary>
        /// Software authenticators, rebuilt from the database by RefreshAuthenticators and changed
        /// in place by AddAuthenticator and DeleteAuthenticator.
        /// </summary>
        private readonly List<Authenticator> _authenticators = new List<Authenticator>();
        /// <summary>
        /// One hardware authenticator per device the hardware service reported at the last refresh;
        /// only RefreshHwAuthenticators changes it.
        /// </summary>
        private readonly List<HwAuthenticator> _hwAuthenticators = new List<HwAuthenticator>();

        /// <summary>
        /// Null when the hardware service was disabled at construction or after RemoveInstance;
        /// each public hardware method checks this first.
        /// </summary>
        private HardwareService _hardwareService;

        internal static int FriendlyNameMaxLength = 256;

        private readonly IAuthenticatorFactory _authenticatorFactory;
        private static DesktopTokenDataMigrator _desktopTokenDataMigrator;

        #endregion

        #region Private Constructors (Singleton Pattern)

        /// <summary>
        /// Private Constructor (Singleton Pattern)
        /// </summary>
        private MfaSecurID()
        {
            using (_ = new LogContext(_logger, typeof(MfaSecurID), ".ctor"))
            {
                // The lambda reads the static _logger each time it is invoked instead of capturing
                // its current value, so a logger set later through SetLogger is what the delegate
                // returns from then on.
                _loggerFactory = new LoggerFactory(() => _logger);

                _securIDDbFactory = new SecurIDDbFactory(_loggerFactory);

                _httpClientFactory = new HttpClientFactory(_loggerFactory);

                var networkClient = new NetworkClient(_loggerFactory, _httpClientFactory);
                _userService = new UserService(networkClient, _loggerFactory, _securIDDbFactory);

                // When the service is disabled it stays null, and the hardware refresh and event
                // subscription at the end of the constructor are skipped.
                _hardwareService = _hardwareServiceDisabled ? null : new HardwareService(_loggerFactory, true);

                _authenticatorFactory = new AuthenticatorFactory(_loggerFactory, _securIDDbFactory, _httpClientFactory, _userService);
                _desktopTokenDataMigrator = DesktopTokenDataMigrator.GetInstance(_loggerFactory);
                // This runs before RefreshAuthenticators reads the database, so any records the
                // migration writes there are included in the first load.
                if (DesktopBridgeHelper.IsRunningAsStoreApp())
                {
                    var thorMigrator = new ThorDataMigrator(_loggerFactory);
                    thorMigrator.MigrateAuthenticateAppData();
                }

                RefreshAuthenticators();

                // Blocks the constructor, and so the GetInstance caller that holds the static
                // lock, until the update finishes; an exception from it reaches that caller
                // wrapped in an AggregateException, and no instance is stored.
                Task.Run(async () =>
                {
                    await _userService.UpdateClientInfoSettingsIfChangedAsync();
                }).Wait();

                if (_hardwareService != null)
                {
                    RefreshHwAuthenticators();
                    // RemoveInstance detaches this same handler before disposing the service.
                    _hardwareService.AuthDeviceChanged += OnAuthDeviceChanged;
                }
            }
        }
        #endregion

        #region Public Static Functions (Singleton Pattern)

        /// <summary>
        /// Public Static Function that allows SDK user to get a single instance of MfaSecurID (Singleton Pattern)
        /// If the instance is called via multiple threads simultaneously then only ONE instance will have 
        /// been created.
        /// </summary>
        /// <returns>Returns a single instance of MfaSecurID (Singleton Pattern)</returns>
        public static MfaSecurID GetInstance()
        {
            // The null check and the construction both run under the static lock, so concurrent
            // first callers wait and then all receive the same instance.
            lock (_staticLockObj)
            {
                if (_mfaSecurID == null)
                {
                    _mfaSecurID = new MfaSecurID();
                }
            }

            return _mfaSecurID;
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// Tears down the singleton so the next GetInstance builds a fresh one that rereads static
        /// settings. The handler is detached before the service is disposed and the field is
        /// nulled, so a caller still holding the old instance sees its hardware methods behave as
        /// disabled.
        /// </summary>
        internal static void RemoveInstance()
        {
            lock (_staticLockObj)
            {
                if (_mfaSecurID != null)
                {
                    if (_mfaSecurID._hardwareService != null)
                    {
                        _mfaSecurID._hardwareService.AuthDeviceChanged -= _mfaSecurID.OnAuthDeviceChanged;
                        _mfaSecurID._hardwareService.Dispose();
                        _mfaSecurID._hardwareService = null;
                    }
                    
                    _mfaSecurID = null;
                }
            }
        }

        /// <summary>
        /// Replaces the software list with one authenticator per stored model. The database is read
        /// outside the lock, and only the clear-and-rebuild is locked, so a locked reader never
        /// sees a half-built list. Types are matched exactly with GetType(), so a model of any
        /// other type, even a subclass of the two handled ones, is skipped without error.
        /// </summary>
        internal void RefreshAuthenticators()
        {
            var authenticatorModels = SecurIDDb.GetAuthenticators();

            lock (_lockObj)
            {
                _authenticators.Clear();

                foreach (var authenticatorModel in authenticatorModels)
                {
                    if (authenticatorModel.GetType() == typeof(MfaAuthenticatorModel))
                    {
                        _authenticators.Add(new MfaAuthenticator((MfaAuthenticatorModel)authenticatorModel, _loggerFactory, SecurIDDb, _userService, _authenticatorFactory));
                    }
                    else if (authenticatorModel.GetType() == typeof(SoftwareTokenAuthenticatorModel))
                    {
                        _authenticators.Add(new SoftwareTokenAuthenticator(authenticatorModel, _loggerFactory, SecurIDDb, _userService, _authenticatorFactory));
                    }
                }
            }
        }

        /// <summary>
        /// Callers must ensure _hardwareService is not null. A device that implements
        /// IDS100AuthDevice becomes a DS100Authenticator; any other device is cast to
        /// IFidoKeyAuthDevice, which throws InvalidCastException for a device that is neither.
        /// </summary>
        private void RefreshHwAuthenticators()
        {
            var authDevices = _hardwareService.GetAuthDevices();

            lock (_lockObj)
            {
                _hwAuthenticators.Clear();

                foreach (var authDevice in authDevices)
                {
                    HwAuthenticator hwAuthenticator = authDevice is IDS100AuthDevice ?
                        (HwAuthenticator)new DS100Authenticator(_loggerFactory, _userService, (IDS100AuthDevice)authDevice)
                        : new FidoKeyAuthenticator(_loggerFactory, (IFidoKeyAuthDevice)authDevice);
                    _hwAuthenticators.Add(hwAuthenticator);
                }
            }
        }
        #endregion

        #region Public Static Methods
        /// <summary>
        /// Nothing in this class sets the flag back to false, and it affects only an instance
        /// constructed after this call.
        /// </summary>
        public static void DisableHardwareService()
        {
            _hardwareServiceDisabled = true;
        }

        /// <summary>
        /// Calling this before GetInstance lets the constructor's own log context use the logger; a
        /// null logger is allowed.
        /// </summary>
        public static void SetLogger(ILogger logger)
        {
            lock (_staticLockObj)
            {
                _logger = logger;
            }
        }

        public static ILogger GetLogger()
        {
            lock (_staticLockObj)
            {
                return _logger;
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// This is the method to add any new Authenticator to the SDK object.
        /// </summary>
        /// <param name="request">This is a common object and contains all the required information to add any Authenticator.</param>
        /// <returns>This method returns an enum which is of type MfaStatus which signifies the addition of the user successfully or an error.</returns>
        public async Task<MfaStatus> AddAuthenticator(AddAuthenticatorRequest request, IProgress<int> progress = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            using (var logContext = new LogContext(_logger, typeof(MfaSecurID), nameof(AddAuthenticator)))
            {
                try
                {
                    // ArgumentNullException derives from ArgumentException, so the catch below
                    // turns a null request into MfaStatus.InvalidParameter.
                    if (request == null)
                    {
                        throw new ArgumentNullException(nameof(request));
                    }

                    // The factory creates and stores the authenticator outside the lock; only the
                    // append to the in-memory list is locked.
                    var authenticator = await _authenticatorFactory.CreateAuthenticator(request, progress, cancellationToken);
                    lock (_lockObj)
                    {
                        _authenticators.Add(authenticator);
                    }

                    // Reports 100 only after the new authenticator is in the list, whatever values
                    // the factory reported through the same progress object.
                    progress?.Report(100);

                    logContext.LogVerbose("Returning Success");
                    return MfaStatus.Success;
                }
                catch (Exception ex)
                {
                    // For a duplicate or replaced token, the list is reloaded from the database
                    // before the matching status is returned, so GetAuthenticators reflects what
                    // is stored even though nothing was appended here.
                    if (ex is DuplicateTokenException)
                    {
                        _logger?.LogInfo($"AddAuthenticator failed, token with serial number {((DuplicateTokenException)ex).TokenSerial} already exists.");
                        RefreshAuthenticators();
                    }
                    else if (ex is ReplacedTokenException)
                    {
                        _logger?.LogInfo($"Token with serial number {((ReplacedTokenException)ex).TokenSerial} was replaced.");
                        RefreshAuthenticators();
                    }
                    else
                    {
                        _logger?.LogError($"Exception occurred: {ex}");
                    }

                    return ExceptionToMfaStatus(ex);
                }
            }
        }

        public async Task<MfaStatus> UpdateAuthenticator(Authenticator authenticator, UpdateAuthenticatorRequest request, IProgress<int> progress = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            using (var logContext = new LogContext(_logger, typeof(MfaSecurID), nameof(UpdateAuthenticator)))
            {
                try
                {
                    if (authenticator == null)
                    {
                        throw new ArgumentNullException(nameof(authenticator));
                    }

                    if (request == null)
                    {
                        throw new ArgumentNullException(nameof(request));
                    }

                    // The authenticator must still be known to this instance. A DS100Authenticator
                    // is matched by device path in the hardware list, and any other authenticator
                    // by Id in the software list. Unknown ones return AuthenticatorNotFound
                    // without calling the update.
                    lock (_lockObj)
                    {
                        if (authenticator is DS100Authenticator)
                        {
                            if (!(_hwAuthenticators.Any(x =>
                                x.AuthDevice.AuthDeviceInfo.DevicePath ==
                                ((DS100Authenticator)authenticator).AuthDevice.AuthDeviceInfo.DevicePath)))
                            {
                                return MfaStatus.AuthenticatorNotFound;
                            }
                        }
                        else if (!(_authenticators.Any(x => x.Id == authenticator.Id)))
                        {
                            return MfaStatus.AuthenticatorNotFound;
                        }
                    }

                    // This runs outside the lock, so the lists can change between the check above
                    // and this call.
                    await authenticator.UpdateAuthenticator(request, progress, cancellationToken);

                    logContext.LogVerbose("Returning Success");
                    return MfaStatus.Success;
                }
                catch (Exception ex)
                {
                    _logger?.LogError($"Exception occurred: {ex}");
                    return ExceptionToMfaStatus(ex);
                }
            }
        }

        public async Task<MfaStatus> DeleteAuthenticator(Authenticator authenticator, CancellationToken cancellationToken = default(CancellationToken))
        {

            using (var logContext = new LogContext(_logger, typeof(MfaSecurID), nameof(DeleteAuthenticator)))
            {
                try
                {
                    if (authenticator == null)
                    {
                        throw new ArgumentNullException(nameof(authenticator));
                    }

                    // Hardware authenticators are refused before any lookup, so a DS100 or FIDO
                    // key authenticator always yields NotPermitted.
                    if (authenticator is HwAuthenticator)
                    {
                        return MfaStatus.NotPermitted;
                    }

                    lock (_lockObj)
                    {
                        if (!(_authenticators.Any(x => x.Id == authenticator.Id)))
                        {
                            return MfaStatus.AuthenticatorNotFound;
                        }
                    }

                    var mfaStatus = MfaStatus.Fail;

                    // An MFA authenticator is unenrolled through the user service and the result
                    // is mapped, so an offline device gives DeviceOffline. Any other software
                    // authenticator is removed from the database directly and reports Success.
                    if (authenticator is MfaAuthenticator)
                    {
                        var mfaAuthenticator = (MfaAuthenticator)authenticator;

                        mfaStatus = UpdateDeviceOperationStatusToMfaStatus(await _userService.UnenrollDeviceAsync((MfaAuthenticatorModel)mfaAuthenticator.AuthenticatorModel, cancellationToken));
                    }
                    else
                    {
                        authenticator.DeleteAuthenticatorFromDb();
                        mfaStatus = MfaStatus.Success;
                    }
                    // The in-memory entry is removed only on Success, so after an offline or
                    // failed unenroll the authenticator stays listed.
                    if (mfaStatus == MfaStatus.Success)
                    {
                        lock (_lockObj)
                        {
                            _authenticators.RemoveAll(x => x.Id == authenticator.Id);
                        }
                    }

                    logContext.LogVerbose($"Returning MfaStatus: {mfaStatus}");
                    return mfaStatus;
                }
                catch (Exception ex)
                {
                    _logger?.LogError($"Exception occurred: {ex}");
                    return ExceptionToMfaStatus(ex);
                }
            }
        }

        /// <summary>
        /// Returns a new array with software entries first and hardware entries after, so callers
        /// can keep or iterate it without the lock and without touching the internal lists.
        /// </summary>
        public Authenticator[] GetAuthenticators()
        {
            using (_ = new LogContext(_logger, typeof(MfaSecurID), nameof(GetAuthenticators)))
            {
                lock (_lockObj)
                {
                    var authenticators = new List<Authenticator>();
                    _authenticators.ForEach(x => authenticators.Add(x));
                    _hwAuthenticators.ForEach(x => authenticators.Add(x));
                    return authenticators.ToArray();
                }
            }
        }

        public T[] GetAuthenticators<T>() where T : Authenticator
        {
            using (_ = new LogContext(_logger, typeof(MfaSecurID), nameof(GetAuthenticators)))
            {
                // The nested GetAuthenticators call takes _lockObj again on the same thread, which
                // a C# lock allows. Filtering with is T keeps subclasses, so asking for
                // HwAuthenticator returns both DS100 and FIDO key entries.
                lock (_lockObj)
                {
                    return GetAuthenticators()
                        .Where(x => x is T)
                        .Cast<T>()
                        .ToArray();
                }
            }
        }

        /// <summary>
        /// Searches only the software list for an MfaAuthenticator whose UserAccount equals the
        /// argument under ==, which is reference equality unless UserAccount overloads it. It
        /// returns null when nothing matches and throws, rather than returning a status, for a null
        /// argument.
        /// </summary>
        public MfaAuthenticator GetAuthenticator(UserAccount userAccount)
        {
            using (_ = new LogContext(_logger, typeof(MfaSecurID), nameof(GetAuthenticator)))
            {

                if (userAccount == null)
                {
                    throw new ArgumentNullException(nameof(userAccount));
                }

                return _authenticators.FirstOrDefault(x => x is MfaAuthenticator && ((MfaAuthenticator)x).UserAccount == userAccount) as MfaAuthenticator;
            }
        }

        public bool TryGetFidoManagementServiceVersion(out string version)
        {
            using (_ = new LogContext(_logger, typeof(MfaSecurID), nameof(TryGetFidoManagementServiceVersion)))
            {

                // With the hardware service disabled or removed, this reports false with a null
                // version instead of throwing.
                if (_hardwareService == null)
                {
                    version = null;
                    return false;
                }

                return _hardwareService.TryGetFidoManagementServiceVersion(out version);
            }
        }

        public HardwareAccessibility GetHardwareAccessibility()
        {
            using (_ = new LogContext(_logger, typeof(MfaSecurID), nameof(GetHardwareAccessibility)))
            {

                // A disabled or removed hardware service reports AccessDisabled rather than
                // querying anything.
                if (_hardwareService == null)
                {
                    return HardwareAccessibility.AccessDisabled;
                }
                return _hardwareService.GetHardwareAccessibility();
            }
        }

        /// <summary>
        /// Unlike the other hardware methods, this throws when the service is disabled. When access
        /// is granted the hardware list is rebuilt, but HwAuthenticatorChanged is not raised, so
        /// callers should read GetAuthenticators themselves.
        /// </summary>
        public bool ObtainHardwareAccess()
        {
            if (_hardwareService == null)
            {
                throw new Exception("HardwareService is disabled");
            }

            var result = _hardwareService.ObtainHardwareAccess();

            if (result)
            {
                RefreshHwAuthenticators();
            }

            return result;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Tests exception types in order and returns the first match, so order matters wherever
        /// one type derives from another. For example, ArgumentNullException reaches the
        /// ArgumentException branch and gives InvalidParameter, and TaskCanceledException gives
        /// OperationCanceled. Any exception that matches no branch becomes Fail.
        /// </summary>
        private MfaStatus ExceptionToMfaStatus(Exception ex)
        {
            if (ex is OperationCanceledException)
            {
                return MfaStatus.OperationCanceled;
            }
            else if (ex is NotSupportedException)
            {
                return MfaStatus.NotSupported;
            }
            else if (ex is ArgumentException)
            {
                return MfaStatus.InvalidParameter;
            }
            else if (ex is InvalidParameterException)
            {
                return MfaStatus.InvalidParameter;
            }
            else if (ex is ExpiredTokenException)
            {
                return MfaStatus.ExpiredToken;
            }
            else if (ex is TokenImportFailureException)
            {
                return MfaStatus.TokenImportFailure;
            }
            else if (ex is DuplicateTokenException)
            {
                return MfaStatus.DuplicateToken;
            }
            else if (ex is ReplacedTokenException)
            {
                return MfaStatus.ReplacedToken;
            }
            else if (ex is MaxAuthenticatorsException)
            {
                return MfaStatus.MaxAuthenicatorsLimitReached;
            }
            else if (ex is CtkipInvalidActivationCodeLengthException)
            {
                return MfaStatus.CtkipInvalidActivationCodeLength;
            }
            else if (ex is CtkipInvalidUrlLengthException)
            {
                return MfaStatus.CtkipInvalidUrlLength;
            }
            else if (ex is CtkipCommunicationException)
            {
                return MfaStatus.CtkipCommunicationError;
            }
            else if (ex is CtkipUntrustedCertException)
            {
                return MfaStatus.CtkipUntrustedCertError;
            }
            else if (ex is CtkipInvalidUrlException)
            {
                return MfaStatus.CtkipInvalidUrl;
            }
            else if (ex is CtfTypoChecksumException)
            {
                return MfaStatus.CtfTypoChecksumError;
            }
            else if (ex is CtfPasswordIncorrectException)
            {
                return MfaStatus.CtfPasswordIncorrect;
            }
            else if (ex is InvalidCtfFormatException)
            {
                return MfaStatus.InvalidCtfFormat;
            }
            else if (ex is SdtidFileParseException)
            {
                return MfaStatus.InvalidFileFormat;
            }
            else if (ex is SdtidPasswordIncorrectException)
            {
                return MfaStatus.SdtidPasswordIncorrect;
            }
            else if (ex is InvalidDeviceBindingException)
            {
                return MfaStatus.InvalidDeviceBindingError;
            }
            else if (ex is AddMfaAuthenticatorInvalidAuthMethodException)
            {
                return MfaStatus.AddMfaAuthenticatorInvalidAuthMethod;
            }
            else if (ex is UpdateAuthenticatorInvalidAuthMethodException)
            {
                return MfaStatus.UpdateAuthenticatorInvalidAuthMethod;
            }
            else if (ex is AuthMethodSubtypeAlreadyExistsException)
            {
                return MfaStatus.UpdateAuthenticatorAuthMethodAlreadyExists;
            }
            else if (ex is UpdateAuthenticatorAuthMethodNotFoundException)
            {
                return MfaStatus.UpdateAuthenticatorAuthMethodNotFound;
            }
            else if (ex is UpdateAuthenticatorInvalidUpdateRequestException)
            {
                return MfaStatus.UpdateAuthenticatorInvalidUpdateRequest;
            }
            else if (ex is UpdateDeviceOperationException updateDeviceOperationException)
            {
                return UpdateDeviceOperationStatusToMfaStatus(updateDeviceOperationException.Status);
            }
            else if (ex is EnrollDeviceOperationException enrollDeviceOperationException)
            {
                return EnrollDeviceOperationExceptionToMfaStatus(enrollDeviceOperationException);
            }
            else if (ex is DS100OtpCredentialMaxLimitException)
            {
                return MfaStatus.DS100OtpCredentialMaxLimit;
            }
            else if (ex is StatusException)
            {
                return MfaStatus.DS100Error;
            }

            return MfaStatus.Fail;
        }

        /// <summary>
        /// Unlisted values fall back to Fail, so the caller cannot tell them apart from an explicit
        /// failure.
        /// </summary>
        private MfaStatus UpdateDeviceOperationStatusToMfaStatus(UpdateDeviceOperationStatus deviceOperationStatus)
        {
            switch (deviceOperationStatus)
            {
                case UpdateDeviceOperationStatus.Success:
                    return MfaStatus.Success;
                case UpdateDeviceOperationStatus.Fail:
                    return MfaStatus.Fail;
                case UpdateDeviceOperationStatus.DeviceOffline:
                    return MfaStatus.DeviceOffline;
                default:
                    return MfaStatus.Fail;
            }
        }
        /// <summary>
        /// InternalError and any value not listed both map to MfaStatus.InternalError.
        /// </summary>
        private MfaStatus EnrollDeviceOperationExceptionToMfaStatus(EnrollDeviceOperationException enrollDeviceOperationException)
        {
            switch (enrollDeviceOperationException.Status)
            {
                case EnrollDeviceOperationStatus.CompanyNotFound:
                    return MfaStatus.CompanyNotFound;
                case EnrollDeviceOperationStatus.UserNotFound:
                    return MfaStatus.UserNotFound;
                case EnrollDeviceOperationStatus.DeviceAlreadyEnrolledToCompanyAndUser:
                    return MfaStatus.DeviceAlreadyEnrolledToCompanyAndUser;
                case EnrollDeviceOperationStatus.MaximumNumberOfDevicesEnrolled:
                    return MfaStatus.MaximumNumberOfDevicesEnrolled;
                case EnrollDeviceOperationStatus.UnsuccessfulAuth:
                    return MfaStatus.UnsuccessfulAuth;
                case EnrollDeviceOperationStatus.DeviceOffline:
                    return MfaStatus.DeviceOffline;
                case EnrollDeviceOperationStatus.EnrollmentDeniedByPolicy:
                    return MfaStatus.EnrollmentDeniedByPolicy;
                case EnrollDeviceOperationStatus.InternalError:
                default:
                    return MfaStatus.InternalError;
            }
        }

        /// <summary>
        /// Static, so it can be called without an instance; PolicyNotUpdated and any unlisted value
        /// both give Fail.
        /// </summary>
        internal static MfaStatus UpdateFactorPolicyOperationStatusToMfaStatus(UpdateFactorPolicyOperationStatus updateFactorPolicyOperationStatus)
        {
            switch (updateFactorPolicyOperationStatus)
            {
                case UpdateFactorPolicyOperationStatus.PolicyUpdated:
                    return MfaStatus.Success;
                case UpdateFactorPolicyOperationStatus.PolicyNotUpdated:
                    return MfaStatus.Fail;
                case UpdateFactorPolicyOperationStatus.UserOrDeviceRemoved:
                    return MfaStatus.UserOrDeviceRemoved;
                default:
                    return MfaStatus.Fail;
            }
        }

        /// <summary>
        /// Static like the policy mapping; Fail and any unlisted value both give MfaStatus.Fail.
        /// </summary>
        internal static MfaStatus VerificationOperationStatusToMfaStatus(VerificationOperationStatus verificationOperationStatus)
        {
            switch (verificationOperationStatus)
            {
                case VerificationOperationStatus.Success:
                    return MfaStatus.Success;
                case VerificationOperationStatus.Fail:
                    return MfaStatus.Fail;
                case VerificationOperationStatus.DeviceOffline:
                    return MfaStatus.DeviceOffline;
                default:
                    return MfaStatus.Fail;
            }
        }

        /// <summary>
        /// The null check covers an event arriving after RemoveInstance has nulled the service. The
        /// list is rebuilt before HwAuthenticatorChanged fires, so subscribers reading
        /// GetAuthenticators see the new devices.
        /// </summary>
        private void OnAuthDeviceChanged(object sender, EventArgs e)
        {
            if (_hardwareService == null)
            {
                return;
            }

            RefreshHwAuthenticators();
            HwAuthenticatorChanged?.Invoke(this, EventArgs.Empty);
        }
        #endregion
    }
}
