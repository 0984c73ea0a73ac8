/*
 * Wraps the SDK singleton MfaSecurID for the app: the constructors set the SDK logger and then
 * take the instance, and most members forward to it. On top of that it lists software tokens,
 * gathers the inputs for a user SID activation check, validates a CTKIP URL, names tokens after
 * their serial number and drives desktop token migration. Token file import hashes seeds to catch
 * a file seen twice in one run, maps import results to display text and places imported tokens in
 * a tile order kept in the local database. The seed hash set is static, so all instances share it.
 */
using EVREREN.SecurID;
using MvvmCross;
using PrivoDor.Core.Models;
using PrivoDor.Core.Singleton_Instances;
using PrivoDor.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using EVREREN.SecurID.DataAccess.Legacy.DesktopToken;
using PrivoDor.Core.Lang;
using PrivoDor.Core.Utilities;
using PrivoDor.Storage.DataAccess.DataServices;

namespace PrivoDor.Core.Services
{
    public class MfaSecurIDService : IMfaSecurIDService
    {
        /// <summary>
        /// The SDK instance from MfaSecurID.GetInstance(); every forwarding member goes through it.
        /// </summary>
        private readonly MfaSecurID _mfaSecurID;

        /// <summary>
        /// Subscriptions go straight onto the SDK event, so handlers receive the SDK's own sender
        /// and arguments.
        /// </summary>
        public event EventHandler<EventArgs> HwAuthenticatorChanged
        {
            add => _mfaSecurID.HwAuthenticatorChanged += value;
            remove => _mfaSecurID.HwAuthenticatorChanged -= value;
        }

        /// <summary>
        /// Reads and writes the logger through static calls on MfaSecurID, not through _mfaSecurID.
        /// </summary>
        public ILogger Logger { get => MfaSecurID.GetLogger(); set => MfaSecurID.SetLogger(value); }
        public string DeviceClassGuid { get => OtpAuthMethod.DeviceClassGuid; }

        public string BindingId { get => OtpAuthMethod.BindingId; }

        private IPrivoDorLogger _logger = new PrivoDorLoggerFactory().GetLogger();

        public MfaSecurIDService(string loggerFilePath)
        {
            // The logger is set before the instance is fetched; it is set on the type, so a later
            // constructor or Logger set replaces it.
            MfaSecurID.SetLogger(new DefaultLogger(loggerFilePath));
            _mfaSecurID = MfaSecurID.GetInstance();
        }

        /// <summary>
        /// The SDK logs through the given logger from here on.
        /// </summary>
        public MfaSecurIDService(ILogger logger)
        {
            MfaSecurID.SetLogger(logger);
            _mfaSecurID = MfaSecurID.GetInstance();
        }

        public Task<MfaStatus> AddAuthenticator(AddAuthenticatorRequest request, IProgress<int> progress = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            return _mfaSecurID.AddAuthenticator(request, progress, cancellationToken);
        }

        public Task<MfaStatus> UpdateAuthenticator(Authenticator authenticator, UpdateAuthenticatorRequest request, CancellationToken cancellationToken = default(CancellationToken))
        {
            return _mfaSecurID.UpdateAuthenticator(authenticator, request, null, cancellationToken);
        }

        public Task<MfaStatus> DeleteAuthenticator(Authenticator authenticator, CancellationToken cancellation = default(CancellationToken))
        {
            return _mfaSecurID.DeleteAuthenticator(authenticator, cancellation);
        }

        public Authenticator[] GetAuthenticators()
        {
            return _mfaSecurID.GetAuthenticators();
        }

        public T[] GetAuthenticators<T>()
           where T : Authenticator
        {
            return _mfaSecurID.GetAuthenticators<T>();
        }

        public MfaAuthenticator GetAuthenticator(UserAccount userAccount)
        {
            return _mfaSecurID.GetAuthenticator(userAccount);
        }

        /// <summary>
        /// Linear scan returning the first authenticator whose UserUuid equals userId; null when
        /// none matches or when listing throws.
        /// </summary>
        public MfaAuthenticator GetAuthenticatorByUserId(string userId)
        {
            MfaAuthenticator mfaAuthenticatorSelected = null;
            try
            {
                MfaAuthenticator[] mfaAuthenticators = GetAuthenticators<MfaAuthenticator>();
                foreach (MfaAuthenticator mfaAuthenticator in mfaAuthenticators)
                {
                    if (mfaAuthenticator.UserAccount.UserUuid == userId)
                    {
                        mfaAuthenticatorSelected = mfaAuthenticator;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Do Nothing
            }
            return mfaAuthenticatorSelected;
        }

        /// <summary>
        /// Software tokens are every authenticator that is neither MFA nor FIDO key, in SDK order.
        /// With the flag set the last one is dropped, e.g. [A, B, C] gives [A, B]; an empty list
        /// stays empty because removing null finds nothing. An exception is logged and the tokens
        /// gathered so far are returned.
        /// </summary>
        public List<Authenticator> GetListOfSoftwareTokensFromSDK(bool tokencodelistExceptRecentlyAddedToken = false)
        {
            using (var log = new PrivoDorLogContext(_logger, GetType(), "GetListOfSoftwareTokensFromSDK"))
            {
                List<Authenticator> listOfSoftwareTokens = new List<Authenticator>();
                try
                {
                    Authenticator[] authenticators = GetAuthenticators<Authenticator>();
                    foreach (var authenticator in authenticators)
                    {
                        if (!(authenticator is MfaAuthenticator) && !(authenticator is FidoKeyAuthenticator))
                        {
                            listOfSoftwareTokens.Add(authenticator);
                        }
                    }
                    if (tokencodelistExceptRecentlyAddedToken)
                    {
                        Authenticator authentoken = null;
                        if (listOfSoftwareTokens.Count > 0)
                        {
                            authentoken = listOfSoftwareTokens[listOfSoftwareTokens.Count - 1];
                            log.LogInfo(" Software Tokenode removed from the list " + authentoken.FriendlyName);
                        }
                        listOfSoftwareTokens.Remove(authentoken);
                    }
                }
                catch (Exception ex)
                {
                    log.LogError("Caught exception " + ex.StackTrace);
                }
                return listOfSoftwareTokens;
            }
        }


        /// <summary>
        /// Keeps only SoftwareTokenAuthenticator instances and skips null entries. The SDK listing
        /// sits outside the try, so a failure there reaches the caller, while a failure in the loop
        /// returns the partial list.
        /// </summary>
        public List<SoftwareTokenAuthenticator> GetListOfRegisteredSoftwareCredentials()
        {
            Authenticator[] authenticators = GetAuthenticators<Authenticator>();
            List<SoftwareTokenAuthenticator> listOfSoftwareTokens = new List<SoftwareTokenAuthenticator>();
            try
            {
                foreach (var authenticator in authenticators)
                {
                    if (authenticator != null && (authenticator is SoftwareTokenAuthenticator))
                    {
                        listOfSoftwareTokens.Add((SoftwareTokenAuthenticator)authenticator);
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return listOfSoftwareTokens;
        }


        /// <summary>
        /// Collects what a caller needs to decide on a user SID import: the token list, the CTKIP
        /// URL and enable flag from the group policy singleton, whether that URL passes
        /// ValidateCtkipURL and whether any token is still valid. It decides nothing itself.
        /// </summary>
        public UserSIDForActivationCodeModel CheckUserSIDImportNeedsToBePerformed()
        {
            using (var log = new PrivoDorLogContext(_logger, GetType(), "CheckUserSIDImportNeedsToBePerformed"))
            {
                List<SoftwareTokenAuthenticator> listOfSoftwareTokens = GetListOfRegisteredSoftwareCredentials();
                UserSIDForActivationCodeModel userSIDForActivationCodeModel = new UserSIDForActivationCodeModel();
                string ckipURl = SingletonGPOSettingData.Instance.CtKipURL;
                userSIDForActivationCodeModel.ListOfSoftwareTokens = listOfSoftwareTokens;
                userSIDForActivationCodeModel.CtkipUrl = ckipURl;
                userSIDForActivationCodeModel.IsUserSIDAsActivationCodeEnabled = SingletonGPOSettingData.Instance.IsUserSIDAsActivationCodeEnabled;
                userSIDForActivationCodeModel.IsCtkipUrlIsValid =ValidateCtkipURL(ckipURl);
                userSIDForActivationCodeModel.IsSoftwareCredentialsAreNotExpired =CheckIsAnySoftwareCredentialsAreNotExpired(listOfSoftwareTokens);
               
                return userSIDForActivationCodeModel;
            }
        }

        /// <summary>
        /// Token expiry is read as milliseconds since the Unix epoch, so 0 gives the epoch itself,
        /// which is past. Tokens without an OTP auth method are skipped, the scan does not stop at
        /// the first hit, and an exception ends it with what was found so far.
        /// </summary>
        private bool CheckIsAnySoftwareCredentialsAreNotExpired(List<SoftwareTokenAuthenticator> softwareTokenAuthenticators)
        {
            bool isAnySoftwareCredentialsAreNotExpired = false;
            try
            {
                foreach (SoftwareTokenAuthenticator softwareTokenAuthenticator in softwareTokenAuthenticators)
                {
                    OtpAuthMethod otpAuthMethod = softwareTokenAuthenticator.GetAuthMethod<OtpAuthMethod>();
                    if (otpAuthMethod != null)
                    {
                        TokenMetadata tokenMetadata = otpAuthMethod.TokenMetadata;
                        DateTime epochDateTime = DateTime.UnixEpoch;
                        if (epochDateTime.AddMilliseconds(tokenMetadata.TokenExpirationDate).ToUniversalTime() >= DateTime.UtcNow)
                        {
                            isAnySoftwareCredentialsAreNotExpired = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return isAnySoftwareCredentialsAreNotExpired;
        }

        /// <summary>
        /// Accepts only a URL that starts with "securidauthenticator" or "rsaauthenticator",
        /// contains "://ctkip" and does not contain "activationCode"; the tests are case-sensitive,
        /// and null or empty returns false.
        /// </summary>
        public bool ValidateCtkipURL(string ctkipUrl)
        {
            bool isCtkipURLValid = false;
            if (!string.IsNullOrEmpty(ctkipUrl))
            {
                if (ctkipUrl.StartsWith("securidauthenticator") || ctkipUrl.StartsWith("rsaauthenticator"))
                {
                    if (ctkipUrl.Contains("://ctkip") && !ctkipUrl.Contains("activationCode"))
                    {
                        return true;
                    }
                }
            }
            return isCtkipURLValid;
        }


        /// <summary>
        /// Names the last token of the list after its serial number, or "Serial Number" when it has
        /// none, and returns that token whether the update worked or not. An empty list throws
        /// before the try; an exception inside it is swallowed.
        /// </summary>
        public async Task<Authenticator> UpdateFriendlyName(List<Authenticator> listOfSoftwareTokens)
        {
            Authenticator softToken = listOfSoftwareTokens[listOfSoftwareTokens.Count - 1];
            try
            {
                string serialNumber = softToken.GetAuthMethod<OtpAuthMethod>().TokenMetadata.TokenSerialNumber;
                if (string.IsNullOrEmpty(serialNumber))
                {
                    serialNumber = "Serial Number";
                }
                UpdateFriendlyNameRequest request = new UpdateFriendlyNameRequest(serialNumber);
                await UpdateAuthenticator(softToken, request, CancellationToken.None);
            }
            catch (Exception ex)
            {

            }
            return softToken;
        }

        public bool IsDesktopSoftwareTokenMigrationAvailableAndNeeded()
        {
            // Migration counts as needed only when the SDK both detects a supported desktop token
            // version and reports migration as needed.
            return _mfaSecurID.DesktopTokenDataMigrator.SupportedVersionDetected && _mfaSecurID.DesktopTokenDataMigrator.MigrationNeeded;
        }

        public bool IsDesktopSoftwareTokenDevicePasswordRequired()
        {
            return _mfaSecurID.DesktopTokenDataMigrator.DevicePasswordRequired;
        }

        public DesktopSoftwareTokenMigrationResult MigrateDesktopSoftwareTokens(string password = null)
        {
           return _mfaSecurID.DesktopTokenDataMigrator.MigrateDesktopSoftwareTokens(password);
        }

        public EVREREN.SecurID.Hardware.HardwareAccessibility GetHardwareAccessibility()
        {
            return _mfaSecurID.GetHardwareAccessibility();
        }

        public bool ObtainHardwareAccess()
        {
            return _mfaSecurID.ObtainHardwareAccess();
        }

        /// <summary>
        /// The version comes back through the out parameter; the result tells whether the service
        /// was found.
        /// </summary>
        public bool CheckIfFidoServiceInstalled(out string version)
        {
            return _mfaSecurID.TryGetFidoManagementServiceVersion(out version);
        }

        #region Token files

        /// <summary>
        /// SHA-256 of the seed files checked for import in this run of the app. A file already
        /// seen is a duplicate; a token imported in an earlier run is caught by the SDK, which
        /// refuses a second token of the same serial number (DuplicateToken).
        /// </summary>
        private static readonly HashSet<string> _importedSeedHashes = new HashSet<string>();

        /// <summary>
        /// True when the same seed file was already checked for import; the seed is recorded
        /// otherwise, so the next check of the same seed finds it.
        /// </summary>
        public bool DoesDuplicateSoftwareCredentialExists(byte[] seedBytes)
        {
            // Null or empty seeds are never recorded and never count as duplicates.
            if (seedBytes == null || seedBytes.Length == 0)
            {
                return false;
            }
            // The hex string of the SHA-256 digest is the key, so two files with identical seed
            // bytes match whatever their paths.
            string seedHash = Convert.ToHexString(SHA256.HashData(seedBytes));
            // The set is static and HashSet is not thread-safe, so every access takes this lock;
            // Add returning false means the hash was already there.
            lock (_importedSeedHashes)
            {
                return !_importedSeedHashes.Add(seedHash);
            }
        }

        /// <summary>
        /// Imports the token of a password-protected .sdtid file into the SDK.
        /// </summary>
        public Task<MfaStatus> AddFileProtectedAuthenticator(string filePath, SecureString password, IProgress<int> progress)
        {
            // A null password reaches the SDK as an empty string.
            string filePassword = password == null ? string.Empty : password.SecureStringToString();
            // The request holds a single auth method specification, built from the file path and
            // password.
            var request = new AddAuthenticatorRequest(new AuthMethodSpecification[] { OtpAuthMethodSpecification.CreateFromFile(filePath, filePassword) });
            return AddAuthenticator(request, progress);
        }

        /// <summary>
        /// The text shown for the outcome of a token file import: Resources.Success on success,
        /// otherwise the reason, in the words the file import of the add-credential page uses.
        /// </summary>
        public string GetMfaStatus(MfaStatus mfaStatus, ActivateOptions activateOptions)
        {
            switch (mfaStatus)
            {
                case MfaStatus.Success:
                    return Resources.Success;
                case MfaStatus.DeviceOffline:
                    return Resources.Internet_Conn_Not_Found;
                case MfaStatus.DuplicateToken:
                    return Resources.SoftTokenImportFailedDuplicateToken;
                case MfaStatus.ExpiredToken:
                    return Resources.SoftTokenImportFailedExpiredToken;
                // These five statuses share the generic registration failure text; statuses not
                // listed fall through to the unknown-reason text.
                case MfaStatus.Fail:
                case MfaStatus.Undefined:
                case MfaStatus.InternalError:
                case MfaStatus.OperationCanceled:
                case MfaStatus.TokenImportFailure:
                    return Resources.Add_Account_Reg_Failed;
                case MfaStatus.InvalidFileFormat:
                    return Resources.SoftTokenImportFailedInvalidFileFormat;
                case MfaStatus.InvalidParameter:
                    return Resources.SoftTokenImportFailedInvalidParameter;
                case MfaStatus.MaxAuthenicatorsLimitReached:
                    return Resources.Add_Account_MaxDevicesEnrolled;
                case MfaStatus.ReplacedToken:
                    return Resources.SoftTokenImportFailedReplaceToken;
                case MfaStatus.InvalidDeviceBindingError:
                    return Resources.SoftTokenImportFailedInvalidDeviceBinding;
                case MfaStatus.SdtidPasswordIncorrect:
                    return Resources.FileProtectedPasswordWrongMessage;
                default:
                    return Resources.SoftTokenImportFailedUnknownReason;
            }
        }

        #endregion

        #region Storage location of the imported tokens

        /// <summary>
        /// Drops from the stored tile order the authenticators the SDK no longer holds, so a token
        /// imported next is not placed after stale entries.
        /// </summary>
        public void DeleteSettingInformationFromStorageLocation()
        {
            // Resolves the storage service from the IoC container on each call and passes the ids
            // of every authenticator the SDK currently holds, of any kind.
            Mvx.IoCProvider.Resolve<IStorageService>().CheckAndRemoveNonExistingKeys(GetAuthenticators().Select(a => a.UniqueId).ToList());
        }

        /// <summary>
        /// Places an imported hardware token in the stored tile order.
        /// </summary>
        public void AddHwAuthenticator(Authenticator authenticator, bool addOnTop, CStorageLocationInfo storageLocationInfo)
        {
            StoreInTileOrder(authenticator, addOnTop, storageLocationInfo);
        }

        /// <summary>
        /// Places an imported password-protected (CTF) software token in the stored tile order and
        /// names it after its serial number when it has no name. The file password was used by the
        /// import itself and is not kept.
        /// </summary>
        public void AddCTFAuthenticator(Authenticator authenticator, bool addOnTop, CStorageLocationInfo storageLocationInfo, SecureString password)
        {
            AddAuthenticator(authenticator, addOnTop, false, storageLocationInfo);
        }

        /// <summary>
        /// Places an imported software token in the stored tile order and names it after its
        /// serial number when it has no name.
        /// </summary>
        public void AddAuthenticator(Authenticator authenticator, bool addOnTop, bool replaceExisting, CStorageLocationInfo storageLocationInfo)
        {
            if (string.IsNullOrEmpty(authenticator.FriendlyName))
            {
                // Waits synchronously for the naming; UpdateFriendlyName swallows its own errors,
                // so a failed rename does not stop the placement below.
                UpdateFriendlyName(new List<Authenticator> { authenticator }).GetAwaiter().GetResult();
            }
            StoreInTileOrder(authenticator, addOnTop, storageLocationInfo);
        }

        /// <summary>
        /// Adds the authenticator to the stored tile order, on top or at the bottom, unless the
        /// storage location already lists it.
        /// </summary>
        private void StoreInTileOrder(Authenticator authenticator, bool addOnTop, CStorageLocationInfo storageLocationInfo)
        {
            // When the storage location already lists the id nothing is written; with no storage
            // location the database is always updated.
            if (storageLocationInfo != null && storageLocationInfo.TileOrder.Contains(authenticator.UniqueId))
            {
                return;
            }
            // A new database connection per call, initialized here and disposed in finally even
            // when the update throws.
            SecurIDAccessClientDb db = new SecurIDAccessClientDb();
            try
            {
                db.Initialize();
                if (addOnTop)
                {
                    db.UpdateStorageToAddOnTop(authenticator.UniqueId);
                }
                else
                {
                    db.UpdateStorageToAddOnBottom(authenticator.UniqueId);
                }
            }
            finally
            {
                db.Dispose();
            }
            // Recording the id in the in-memory tile order makes a second call with the same
            // storage location skip the write.
            storageLocationInfo?.TileOrder.Add(authenticator.UniqueId);
        }

        #endregion
    }
}
