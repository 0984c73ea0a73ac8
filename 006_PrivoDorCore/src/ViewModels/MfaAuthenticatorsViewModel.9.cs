/*
 * Drives software-token imports and the dialogs around them for the authenticator view model.
 * Tokens come either from a CTKIP-style URL or from files in SDTIDFiles. A URL is parsed into the
 * shared fields _otpSeedValue, _otpSeedSecret and _serverHostName before an add request goes to
 * the MFA service. Files are each imported on their own background task. Both import paths first
 * stop and show the device password dialog when soft tokens are password protected and no password
 * token is held. UpdateDialogText sets up dialog state and the close and cancel handlers tear it
 * down; once every file is counted as processed, those handlers go on to a user-SID based CTKIP
 * import or to PerformDSTMigration.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;
using GongSolutions.Wpf.DragDrop;
using Microsoft.Win32;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using EVREREN.SecurID;
using PrivoDor.Core.Events;
using static PrivoDor.Core.Events.StepUpEvent;
using PrivoDor.Core.Helpers;
using PrivoDor.Core.Lang;
using PrivoDor.Core.Models;
using PrivoDor.Core.Navigation_Parameters;
using PrivoDor.Core.Services;
using PrivoDor.Core.Singleton_Instances;
using PrivoDor.Core.Spec_Helpers;
using PrivoDor.Core.Utilities;
using PrivoDor.Logging;

namespace PrivoDor.Core.ViewModels
{
    public partial class MfaAuthenticatorsViewModel : BaseViewModel<BaseMfaAuthViewModelParam>, IDropTarget, IDisposable
    {
        #region Common Method to call Pin and Password au Submit
        /// <summary>
        /// Submits the device password only when a password model exists and its submit button is
        /// enabled, so calling it in any other state does nothing.
        /// </summary>
        private void CheckAndCallPasswordSubmit()
        {
            if (PasswordManagementModel != null && PasswordManagementModel.IsMigrationDesktopTokenPasswordSubmitBtnEnabled)
            {
                OnDSTDevicePasswordSubmitted();
            }
        }
        #endregion

        #region CTKIP-URL
        /// <summary>
        /// Imports a software token from a CTKIP URL. The local and singleton import flags are
        /// raised first, so the rest of the view treats an import as running even when the method
        /// then stops at the password prompt. In that case the URL and the
        /// ImportUserSIDBasedCTKIPCredential state are stored on EnterDevicePasswordModel, so the
        /// password dialog holds what this import needs.
        /// </summary>
        private async Task AddCTKIPBasedCredentialOnLaunch(string ctkipurl)
        {
            using (var log = new PrivoDorLogContext(_logger, GetType(), nameof(AddCTKIPBasedCredentialOnLaunch)))
            {
                _isUserSIDBasedImportIsInProgress = true;

                SingletonSoftwareCredentialsImportIsInProgress.Instance.IsSingletonSoftwareCredentialsImportIsInProgress = true;

                // Protected tokens need OtpAuthPwdToken; without it the import cannot go on, so
                // the view is disabled and the password dialog is shown instead.
                if (SingletonAmOtpAuthPwdToken.Instance.IsOtpAuthPwdProtected && SingletonAmOtpAuthPwdToken.Instance.OtpAuthPwdToken == null)
                {
                    log.LogInfo("Soft Tokens are OTP Auth Password Protected and Device Password Context NOT found. Hence, prompting for it.");

                    if (EnterDevicePasswordModel == null)
                    {
                        EnterDevicePasswordModel = new EnterDevicePasswordModel();
                    }

                    IsMfaAuthenticatorViewEnabled = false;

                    EnterDevicePasswordModel.IsEnterDevicePasswordDialogVisible = true;

                    EnterDevicePasswordModel.EnterDevicePasswordInstruction = Resources.EnterDevicePwdToProceedImport;

                    EnterDevicePasswordModel.CtkipURL = ctkipurl;

                    EnterDevicePasswordModel.DevicePasswordConfigState = DevicePasswordConfigState.ImportUserSIDBasedCTKIPCredential;

                    return;
                }

                try
                {
                    // The cached list is cleared and then replaced with the SDK's current software
                    // tokens before the new one is added.
                    _listOfAuthenticators.Clear();

                    _listOfAuthenticators = MfaSecurIDService.GetListOfSoftwareTokensFromSDK();

                    ShowProgress = true;

                    log.LogInfo("CTKIP-URL detected, hence going ahead with Token Import using CTKIP-URL");

                    // Menu items are disabled (sendEnableCall false) while the import runs; they
                    // are re-enabled below only when no authenticator is left to show.
                    ControlMenuItemMessage message = new ControlMenuItemMessage(this, sendEnableCall: false);

                    _messenger.Publish(message);

                    // The current Windows user's SID is passed as the third argument of the CTKIP
                    // spec, beside the seed value derived from the URL.
                    string userSID = WindowsIdentity.GetCurrent().User.ToString();

                    MfaStatus mfaStatus = MfaStatus.Fail;

                    /* Extract Data From CTKIP-URL*/
                    CheckAndExtractCtkipUrlData(ctkipurl);

                    // _otpSeedValue holds whatever CheckAndExtractCtkipUrlData left there; if
                    // parsing returned early, it still holds its earlier value.
                    OtpAuthMethodSpecification spec = OtpMethodSpecificationHelper.CreateOtpMethodSpecification(OtpSeedSource.Ctkip, _otpSeedValue, userSID, true).OtpAuthMethodSpecification;

                    mfaStatus = await AddAuthenticator(spec);

                    // Only the singleton flag is lowered here; _isUserSIDBasedImportIsInProgress,
                    // raised at the start, is not changed in this method.
                    SingletonSoftwareCredentialsImportIsInProgress.Instance.IsSingletonSoftwareCredentialsImportIsInProgress = false;

                    // The CTKIP result goes through the same status handler as the file-based
                    // imports.
                    ProcessFileBasedImportMfaStatus(log, mfaStatus);

                    // Navigates home only when the service reports no authenticators, no token
                    // import or password-gated migration is pending, migration is marked complete
                    // and no user-SID import is marked running.
                    if (MfaSecurIDService.GetAuthenticators().Length == 0 && !_isTokenImportStillProcessing && !_isDSTMigrationRequirePassword && _isDSTMigrationCompleted && !_isUserSIDBasedImportIsInProgress)
                    {
                        ControlMenuItemMessage sentMessage = new ControlMenuItemMessage(this, sendEnableCall: true);

                        _messenger.Publish(sentMessage);

                        log.LogInfo("There is not a single authenticator available to display so navigationg to HomeView");

                        NavigationService.Navigate<HomeViewModel>();
                    }
                }
                catch (Exception)
                {
                    // On any failure the main window is re-enabled through the messenger; the
                    // import flags raised above stay as they are.
                    ControlMainWindowMessage controlMainWindowMessage = new ControlMainWindowMessage(this, sendEnableCall: true);

                    _messenger.Publish(controlMainWindowMessage);
                }
            }
        }

        /// <summary>
        /// This method is used to extract CTKIP-URL parameters from the entered string and display error message if the entered string is not a CTKIP-URL
        /// </summary>
        private void CheckAndExtractCtkipUrlData(string ctkipUrl)
        {
            using (var log = new PrivoDorLogContext(_logger, GetType(), nameof(CheckAndExtractCtkipUrlData)))
            {
                // Only the part before the first '?' is logged, so query values such as the
                // activation code stay out of the log; the ?. operator keeps a null URL from
                // throwing here.
                log.LogInfo($"URL in CTKTIP Extraction: {ctkipUrl?.Split('?')[0]}");

                Dictionary<string, string> keyValuePairs = new Dictionary<string, string>();

                // The 20-element array is replaced by the split result below, so its size has no
                // effect.
                string[] urlSplittedData = new string[20];

                string protocol = string.Empty;
                string hostName = string.Empty;

                /* Trying Spliting ,assuming it will be a CTKIP-URL. If not then return.*/
                try
                {
                    // Takes the text after the first '?' and splits it on '&'. A null URL, or one
                    // with no '?', throws here (there is no index 1) and is treated as not a CTKIP
                    // URL. Any text after a second '?' is dropped.
                    urlSplittedData = ctkipUrl.Split('?')[1].Split('&');
                }
                catch (Exception ex)
                {
                    log.LogError($"Entered URL is not a CTKIP-URL, so returning: Exception: {ex.Message}");
                    return;
                }

                try
                {
                    /* Three Required CTKIP-URL parameters */
                    foreach (string param in urlSplittedData)
                    {
                        // An empty parameter, as produced by "a=b&&c=d" or by a trailing '&',
                        // rejects the whole URL.
                        if (string.IsNullOrEmpty(param))
                        {
                            log.LogError($"Entered URL is not a CTKIP-URL, so returning.");

                            return;
                        }

                        // A parameter with no '=' throws on data[1], and a repeated key throws in
                        // Dictionary.Add; both land in the catch below. For "a=b=c" only "b" is
                        // kept as the value.
                        string[] data = param.Split('=');

                        keyValuePairs.Add(data[0], data[1]);
                    }

                    /* Check if the kvps has valid CTKIP-URL keys*/

                    string[] array1 = new string[] { "scheme", "url", "activationCode" };
                    // Sorting both key sets makes the check independent of parameter order. The
                    // keys must be exactly scheme, url and activationCode, or exactly scheme and
                    // url. Any extra or missing key, or different casing, fails. Example:
                    // "?url=H&scheme=P" sorts to [scheme, url] and matches array2.
                    array1 = array1.OrderBy(x => x).ToArray();

                    string[] array2 = new string[] { "scheme", "url" };
                    array2 = array2.OrderBy(x => x).ToArray();

                    string[] array3 = keyValuePairs.Keys.ToArray();
                    array3 = array3.OrderBy(x => x).ToArray();

                    bool isArray1 = array1.SequenceEqual(array3);
                    bool isArray2 = array2.SequenceEqual(array3);

                    if (!isArray1 && !isArray2)
                    {
                        log.LogError($"Entered URL is not containing required Values like \"scheme\" or \"url\" or \"activationCode\".");
                        return;
                    }

                    /* Process the variables to be used for AddAuthn request to form for the CTKIP soft token */
                    foreach (KeyValuePair<string, string> kvp in keyValuePairs)
                    {
                        // Values are taken as given and only the activation code is trimmed. When
                        // only scheme and url are present, _otpSeedSecret keeps its earlier value.
                        switch (kvp.Key)
                        {
                            case "scheme":
                                protocol = kvp.Value;
                                break;

                            case "url":
                                hostName = kvp.Value;
                                break;

                            case "activationCode":
                                _otpSeedSecret = kvp.Value.Trim();
                                break;
                        }
                    }

                    if (!string.IsNullOrEmpty(hostName))
                    {
                        // Any port is dropped for _serverHostName: a url value of "H:8443" gives
                        // "H".
                        _serverHostName = hostName.Split(':')[0];
                    }
                }
                catch (Exception ex)
                {
                    log.LogError($"Entered URL is not a CTKIP-URL, so returning: Exception: {ex.Message}");
                    return;
                }

                _otpSeedValue = string.Concat(protocol, "://", hostName);
                log.LogInfo($"URL At the End of  CTKTIP Extraction: {ctkipUrl?.Split('?')[0]}");
            }
        }

        /// <summary>
        /// This method is used to import New Token for the CTKIP-URL
        /// </summary>
        public async Task<MfaStatus> AddAuthenticator(OtpAuthMethodSpecification specification)
        {
            using (var log = new PrivoDorLogContext(_logger, GetType(), nameof(AddAuthenticator)))
            {
                try
                {
                    // The service takes an array of specifications, so the single spec is wrapped
                    // in a one-element array.
                    AddAuthenticatorRequest request = new AddAuthenticatorRequest(new List<AuthMethodSpecification> { specification }.ToArray());

                    return await _mfaSecurIdService.AddAuthenticator(request);
                }
                catch (Exception ex)
                {
                    log.LogError($"Caught Exception : {ex.Message}");

                    // Any exception from the service is reported as Fail rather than
                    // thrown, so callers always receive a status.
                    return MfaStatus.Fail;
                }
            }
        }
        #endregion

        #region SDTID Import

        /// <summary>
        /// This method imports the file based soft tokens found on the launch of the application.
        /// If the soft tokens are protected by a device password that is not yet known, the user is prompted for it first.
        /// </summary>
        private async Task AddFileBasedSoftwareTokenOnTheLaunchOfApplication()
        {
            using (var log = new PrivoDorLogContext(_logger, GetType(), nameof(AddFileBasedSoftwareTokenOnTheLaunchOfApplication)))
            {
                try
                {
                    // Raised before the password check, so the flag is already set if the method
                    // stops to show the prompt.
                    SingletonSoftwareCredentialsImportIsInProgress.Instance.IsSingletonSoftwareCredentialsImportIsInProgress = true;

                    // Same gate as the CTKIP import. Here the file list is handed to the password
                    // model with the ImportSoftTokenThroughMainView state.
                    if (SingletonAmOtpAuthPwdToken.Instance.IsOtpAuthPwdProtected && SingletonAmOtpAuthPwdToken.Instance.OtpAuthPwdToken == null)
                    {
                        log.LogInfo("Soft Tokens are OTP Auth Password Protected and Device Password Context NOT found. Hence, prompting for it.");

                        if (EnterDevicePasswordModel == null)
                        {
                            EnterDevicePasswordModel = new EnterDevicePasswordModel();
                        }

                        IsMfaAuthenticatorViewEnabled = false;

                        EnterDevicePasswordModel.SdtidFileNames = SDTIDFiles;

                        EnterDevicePasswordModel.IsEnterDevicePasswordDialogVisible = true;

                        EnterDevicePasswordModel.EnterDevicePasswordInstruction = Resources.EnterDevicePwdToProceedImport;

                        EnterDevicePasswordModel.DevicePasswordConfigState = DevicePasswordConfigState.ImportSoftTokenThroughMainView;

                        return;
                    }

                    foreach (string filepath in SDTIDFiles)
                    {
                        // Each file gets its own task that is not awaited, so files are processed
                        // concurrently and the method returns once they are queued. Exceptions
                        // thrown inside a task, including the FormatException below, do not reach
                        // this method's catch.
                        _ = Task.Run(async () =>
                        {
                            MfaStatus mfaStatus = MfaStatus.Fail;

                            string fileName = Path.GetFileNameWithoutExtension(filepath);

                            // Only names of exactly 32 characters, extension excluded, are
                            // handled; a name of any other length throws.
                            if (fileName.Length == 32)
                            {
                                string hexadecimalGuidPattern = StepUpHelper.GenerateGuidPatternForHexFormat();

                                // Names that match the hexadecimal GUID pattern go to the SDK as a
                                // file import. The SDK-convention name is used only in the log
                                // line; the spec still takes the original path.
                                if (HexTypeImportFileBasedSoftwareTokenHelper.IsFileNameMatchHexadecimalGUIDPattern(fileName, hexadecimalGuidPattern))
                                {
                                    /*Logic to parse hex guid file as per SDK convention*/
                                    string importFormattedGuid = HexTypeImportFileBasedSoftwareTokenHelper.FormFilenameInSDKConvention(filepath);

                                    log.LogInfo($"Hex based file name is processed. Actual File Name: {fileName}, Formatted File Name: {importFormattedGuid}");

                                    // Hex-named files are imported without the duplicate seed
                                    // check used in the other branch.
                                    OtpAuthMethodSpecification importSdtidFromLocalStore = OtpMethodSpecificationHelper.CreateOtpMethodSpecification(OtpSeedSource.File, filepath, string.Empty).OtpAuthMethodSpecification;

                                    SingletonSoftwareCredentialsImportIsInProgress.Instance.IsSingletonSoftwareCredentialsImportIsInProgress = true;

                                    mfaStatus = await AddAuthenticator(importSdtidFromLocalStore);

                                    ProcessFileBasedImportMfaStatus(log, mfaStatus);
                                }
                                else
                                {
                                    // Other 32-character names are read for seed bytes, which are
                                    // used only for the duplicate check; the spec itself still
                                    // points at the file path.
                                    byte[] seedBytes = null;

                                    // Names that match the Base64Url pattern are decoded and
                                    // passed through AppSid_ByteFilePhraseProact. Otherwise the
                                    // file content is read as standard Base64 text, and
                                    // Convert.FromBase64String throws FormatException if that text
                                    // is not valid Base64.
                                    if (HexTypeImportFileBasedSoftwareTokenHelper.IsFileNameMatchBase64UrlPattern(filepath))
                                    {

                                        byte[] base64UrlDecodedFileBytes = HexTypeImportFileBasedSoftwareTokenHelper.GetBase64UrlDecodedFileBytes(filepath);

                                        seedBytes = AppSid.AppSid_ByteFilePhraseProact(base64UrlDecodedFileBytes, byte.Parse("1"), 1);
                                    }
                                    else
                                    {
                                        seedBytes = Convert.FromBase64String(PersistedDataHelper.FileStore.ReadFileData(filepath));
                                    }

                                    // The host name comes from the file path and is stored in the
                                    // shared _otpSeedValue field, which each concurrent task
                                    // writes.
                                    string serverHostName = StepUpHelper.ExtractHostNameFromGuidFilePath(filepath);

                                    _otpSeedValue = StepUpHelper.ConstructHostName(serverHostName);

                                    OtpAuthMethodSpecification spec = OtpMethodSpecificationHelper.CreateOtpMethodSpecification(OtpSeedSource.File, seedSourceValue: filepath, seedSourceSecretValue: string.Empty).OtpAuthMethodSpecification;

                                    // A seed already present is reported as DuplicateToken
                                    // without calling the SDK.
                                    if (MfaSecurIDService.DoesDuplicateSoftwareCredentialExists(seedBytes))
                                    {
                                        SingletonSoftwareCredentialsImportIsInProgress.Instance.IsSingletonSoftwareCredentialsImportIsInProgress = false;

                                        ProcessFileBasedImportMfaStatus(log, MfaStatus.DuplicateToken);
                                    }
                                    else
                                    {
                                        mfaStatus = await AddAuthenticator(spec);

                                        SingletonSoftwareCredentialsImportIsInProgress.Instance.IsSingletonSoftwareCredentialsImportIsInProgress = false;

                                        ProcessFileBasedImportMfaStatus(log, mfaStatus);
                                    }
                                }
                            }
                            else
                            {
                                throw new FormatException("Invalid Filename");
                            }
                        });
                    }
                }
                catch (Exception ex)
                {
                    // Only failures that happen before the tasks are queued are logged here, for
                    // example a null SDTIDFiles list in the foreach.
                    log.LogError($"Exception caught: {ex.StackTrace}");
                }
            }
        }

        /// <summary>
        /// This method is used to delete the file from the system surrogate location after file based import.
        /// </summary>
        private void DeleteSDTIDFile(string filepath)
        {
            using (var log = new PrivoDorLogContext(_logger, GetType(), nameof(DeleteSDTIDFile)))
            {
                try
                {
                    // A failed delete is logged and not rethrown, so the caller carries on whether
                    // or not the file was removed.
                    File.Delete(filepath);
                }
                catch (Exception ex)
                {
                    log.LogError($"Failed to delete {filepath} file");
                }
            }
        }
        #endregion

        #region UpdateDialogText method displays all the dialog

        /// <summary>
        /// Shows the dialogs that the parameter asks for. The three checks are independent, so one
        /// parameter can open more than one dialog. A later branch overwrites DialogTitle,
        /// DialogContent and DialogBtnText set by an earlier one.
        /// </summary>
        private void UpdateDialogText(DialogNavigateParameter parameter)
        {
            using (var log = new PrivoDorLogContext(_logger, GetType(), nameof(UpdateDialogText)))
            {
                try
                {
                    if (parameter.IsDialogServiceWithActionVisible)
                    {
                        IsDialogServiceWithActionVisible = parameter.IsDialogServiceWithActionVisible;

                        DialogTitle = parameter.Title;

                        DialogContent = parameter.Message;

                        DialogBtnText = parameter.ActionButtonText;

                        DialogCancelBtnText = Resources.Cancel_Btn_Text;

                        // Records whether this action dialog belongs to a file-based import;
                        // OnCancelButtonClick reads it to count a cancelled file as processed.
                        _isSoftwareTokenFileBasedImport = parameter.isSoftwareTokenFileBasedImport;

                        BringDialogServiceWithActionToFocus();

                        IsMfaAuthenticatorViewEnabled = false;
                    }

                    if (parameter.IsDialogVisible)
                    {
                        DialogTitle = parameter.Title;

                        DialogContent = parameter.Message;

                        DialogBtnText = Resources.OK_Btn_Text;

                        // A completed migration shows the ST-migration success dialog instead of
                        // the generic success dialog.
                        _isDSTMigrationCompleted = parameter.IsDSTMigrationCompleted;

                        if (!_isDSTMigrationCompleted)
                        {
                            IsSuccessDialogVisible = parameter.IsDialogVisible;
                        }
                        else
                        {
                            IsSuccessDialogForStMigrationVisible = true;
                        }

                        BringDialogToFocus();

                        // True only when the title equals Success_Dialog_Header exactly. A null
                        // Title throws, and the catch below logs it.
                        _checkForNewCred = parameter.Title.Equals(Resources.Success_Dialog_Header) ? true : false;
                    }

                    if (parameter.IsDialogWithNoHeaderVisible)
                    {
                        // When devices or the user name were removed, the message goes to the
                        // deleted-in-CAS info dialog with the view disabled, instead of to the
                        // plain no-header dialog.
                        if (_isDevicesOrUsernameRemoved)
                        {
                            IsMfaDeletedInCasInfoDialogVisible = true;

                            MfaDeletedInCasInfoDialogText = parameter.Message;

                            IsMfaAuthenticatorViewEnabled = false;
                        }
                        else
                        {
                            IsDialogWithNoHeaderVisible = parameter.IsDialogWithNoHeaderVisible;

                            DialogContent = parameter.Message;

                            DialogBtnText = Resources.OK_Btn_Text;
                        }

                        BringDialogWithNoHeaderToFocus();
                    }
                }
                catch (Exception ex)
                {
                    log.LogError($"Caught Exception {ex.StackTrace}");
                }
            }
        }

        /// <summary>
        /// Closes dialogs and decides what runs next. The main branch runs only when the generic
        /// success dialog was open. It releases StepUpCompletedEventForDialog and then, on a fresh
        /// launch, waits until every SDTID file is counted before starting either a user-SID CTKIP
        /// import or PerformDSTMigration.
        /// </summary>
        private void CloseSuccessDialog()
        {
            using (var log = new PrivoDorLogContext(_logger, GetType(), nameof(CloseSuccessDialog)))
            {
                try
                {
                    DialogTitle = string.Empty;

                    DialogContent = string.Empty;

                    IsDialogWithNoHeaderVisible = false;

                    if (IsSuccessDialogVisible)
                    {
                        IsSuccessDialogVisible = false;

                        var isSoftwareTokenImportIsFromRegistration = false;

                        // Releases code waiting on StepUpCompletedEventForDialog; it is set again
                        // below when migration has completed.
                        StepUpCompletedEventForDialog.Set();

                        if (_isPushnotificationTimeout)
                        {
                            _isPushnotificationTimeout = false;

                            PerforDSTMigrationForAppLaunchFromToastNotification();
                        }

                        // A soft-token import from a custom protocol counts as a registration
                        // import for the user-SID check below.
                        if (importCredentialsOnLaunchConfigurationsModel != null)
                        {
                            if (importCredentialsOnLaunchConfigurationsModel.IsSoftTokenImportFromCustomProtocol)
                            {
                                isSoftwareTokenImportIsFromRegistration = true;
                            }
                        }

                        // A link or MyPage import on a fresh launch hands off to
                        // CheckIsImportFromDefaultOrGpoOrMigrationNeeded instead of the file-count
                        // logic.
                        if (_isSoftwareTokenImportIsFromLinkOrMyPage && !SingletonAppLaunchInfo.Instance.IsAppAlreadyRunning)
                        {
                            _isSoftwareTokenImportIsFromLinkOrMyPage = false;

                            CheckIsImportFromDefaultOrGpoOrMigrationNeeded();
                        }
                        else if (!SingletonAppLaunchInfo.Instance.IsAppAlreadyRunning)
                        {
                            /* All the file based imports are over */
                            if (_tokensImportProcessedCount == _sdtidFileCount || _sdtidFileCount == 0)
                            {
                                // This block runs only when every file is counted, for example 3
                                // processed of 3, or when no files were found; with 2 of 3,
                                // nothing starts yet.
                                bool isUserSIDBasedImportStarted = false;

                                if (_isSoftwareTokenImportIsFromFile || _isSoftwareCredentialImportStartedAfterNotification || isSoftwareTokenImportIsFromRegistration || SingletonAppLaunchInfo.Instance.IsAppOpenedFromMyPage)
                                {
                                    _isSoftwareTokenImportIsFromFile = false;

                                    _isSoftwareCredentialImportStartedAfterNotification = false;

                                    SingletonAppLaunchInfo.Instance.IsAppOpenedFromMyPage = false;

                                    // A user-SID import starts only when the token list is known
                                    // and is empty or holds expired credentials, the CTKIP URL is
                                    // valid, the feature is enabled, and no such import is already
                                    // running.
                                    UserSIDForActivationCodeModel userSIDForActivationCodeModel = MfaSecurIDService.CheckUserSIDImportNeedsToBePerformed();

                                    if (userSIDForActivationCodeModel.ListOfSoftwareTokens != null)
                                    {
                                        if (userSIDForActivationCodeModel.ListOfSoftwareTokens.Count <= 0 || !userSIDForActivationCodeModel.IsSoftwareCredentialsAreNotExpired)
                                        {
                                            if (userSIDForActivationCodeModel.IsCtkipUrlIsValid && userSIDForActivationCodeModel.IsUserSIDAsActivationCodeEnabled && !_isUserSIDBasedImportIsInProgress)
                                            {
                                                // Set before queuing, so a repeated close fails the
                                                // in-progress check above;
                                                // AddCTKIPBasedCredentialOnLaunch sets it again
                                                // itself.
                                                _isUserSIDBasedImportIsInProgress = true;

                                                ShowProgress = true;

                                                // Queued on the dispatcher and then moved to a
                                                // thread-pool task, so closing the dialog does not
                                                // wait for the import.
                                                Application.Current.Dispatcher.InvokeAsync(() =>
                                                {
                                                    _ = Task.Run(async () =>
                                                    {
                                                        await AddCTKIPBasedCredentialOnLaunch(userSIDForActivationCodeModel.CtkipUrl);
                                                    });
                                                });

                                                isUserSIDBasedImportStarted = true;
                                            }
                                        }
                                    }
                                }

                                // When no user-SID import was started, migration runs. It is
                                // called directly when the service has no authenticators;
                                // otherwise it is queued through the dispatcher onto a background
                                // task.
                                if (!isUserSIDBasedImportStarted)
                                {
                                    ShowProgress = true;

                                    _isUserSIDBasedImportIsInProgress = false;

                                    SingletonAppLaunchInfo.Instance.IsNotAppLaunchedFromStartMenu = false;

                                    if (MfaSecurIDService.GetAuthenticators().Length == 0)
                                    {
                                        PerformDSTMigration();
                                    }
                                    else
                                    {
                                        Application.Current.Dispatcher.InvokeAsync(() =>
                                        {
                                            _ = Task.Run(async () =>
                                            {
                                                await PerformDSTMigration();
                                            });
                                        });
                                    }
                                }
                            }
                        }

                        // After a completed migration, the progress and import flags are cleared,
                        // waiters are released, menu items are re-enabled and pending
                        // notifications are loaded.
                        if (_isDSTMigrationCompleted)
                        {
                            ShowProgress = false;

                            _isDSTMigrationCompleted = false;

                            SingletonAppLaunchInfo.Instance.IsNotAppLaunchedFromStartMenu = false;

                            SingletonSoftwareCredentialsImportIsInProgress.Instance.IsSingletonSoftwareCredentialsImportIsInProgress = false;

                            StepUpCompletedEventForDialog.Set();

                            ControlMenuItemMessage message = new ControlMenuItemMessage(this, sendEnableCall: true);

                            _messenger.Publish(message);

                            CheckAndLoadNotificationsIfAny();
                        }

                        _isSoftwareTokenFileBasedImport = false;

                        if (MfaSecurIDService.GetAuthenticators().Length == 0 && !_isTokenImportStillProcessing && !_isDSTMigrationRequirePassword && _isDSTMigrationCompleted && !_isUserSIDBasedImportIsInProgress)
                        {
                            log.LogInfo("There is not a single authenticator available to display so navigationg to HomeView");

                            NavigationService.Navigate<HomeViewModel>();
                        }

                        _isSoftwareTokenFileBasedImport = false;

                        // Progress is hidden at the end of this branch, including after an import
                        // or migration was queued above.
                        ShowProgress = false;
                    }

                    // A notification left pending by the dialog is finished here: the no-action
                    // dialog is hidden and StepUpCompletedEvent is released.
                    if (_isNotificationStillProcessing)
                    {
                        _isNotificationStillProcessing = false;

                        IsDialogWithNoActionVisible = false;

                        StepUpCompletedEvent.Set();
                    }

                    // After devices or the user name were removed, authenticators and PIN
                    // management are reloaded and a loading-completed message is published; the
                    // flag is cleared last.
                    if (_isDevicesOrUsernameRemoved)
                    {
                        LoadAuthenticators();

                        LoadingAuthCompletedMessage loadingAuthCompletedMessage = new LoadingAuthCompletedMessage(this);

                        _messenger.Publish(loadingAuthCompletedMessage);

                        LoadPinManagement();

                        _isDevicesOrUsernameRemoved = false;
                    }


                    // Runs after every branch above that completes, and refreshes the view with
                    // the AmAndMfaOnlyTime update type.
                    UpdateViewWithLatestTimeAndToken(UpdateTimerViewType.AmAndMfaOnlyTime);
                }
                catch(Exception ex)
                {
                    // Any exception ends the method without logging, and the steps after the
                    // failing one are not run.
                    return;
                }
            }
        }

        /// <summary>
        /// Closing the error dialog always re-enables the authenticator view.
        /// </summary>
        private void CloseErrorDialog()
        {
            IsErrorDialogWithNoHeaderVisible = false;

            IsMfaAuthenticatorViewEnabled = true;
        }

        /// <summary>
        /// Unlike CloseErrorDialog, re-enabling here depends on _isDevicesOrUsernameRemoved, the
        /// same flag UpdateDialogText uses to keep the view disabled for the deleted-in-CAS dialog.
        /// </summary>
        private void CloseStSuccessDialog()
        {
            IsSuccessDialogForStMigrationVisible = false;

            if (_isDevicesOrUsernameRemoved)
            {
                IsMfaAuthenticatorViewEnabled = false;
            }
            else
            {
                IsMfaAuthenticatorViewEnabled = true;
            }
        }

        /// <summary>
        /// Resets all the objects in the MFA Authenticator Page to the state it was before the parameterised dialog is opened
        /// This is a generic method, which can be leveraged from any of the other buttons as well
        /// </summary>
        private void OnCancelButtonClick()
        {
            using (var log = new PrivoDorLogContext(_logger, GetType(), nameof(OnCancelButtonClick)))
            {
                try
                {
                    // The view is re-enabled first, whichever dialog is being cancelled.
                    IsMfaAuthenticatorViewEnabled = true;

                    if (IsDialogServiceWithActionVisible)
                    {
                        IsDialogServiceWithActionVisible = false;

                        // Cancelling the overwrite of a file import still counts that file as
                        // processed, so the all-files check below can complete: with 3 files and 2
                        // already counted, this cancel makes 3 and the follow-up runs.
                        if (_isSoftwareTokenFileBasedImport)
                        {
                            _isSoftwareTokenFileBasedImport = false;

                            ++_tokensImportProcessedCount;

                            log.LogInfo("Import is unsuccessful since user cancel the overwrite operation");

                            StepUpCompletedEventForDialog.Set();

                            ReleaseMenuViewControls();

                            /* All the file based imports are over and no file has been imported */
                            if (_tokensImportProcessedCount == _sdtidFileCount || _sdtidFileCount == 0)
                            {
                                // The follow-up runs only for imports started from a file, a link
                                // or MyPage, or a MyPage launch; each source flag is cleared so
                                // the follow-up does not repeat.
                                if (_isSoftwareTokenImportIsFromFile || _isSoftwareTokenImportIsFromLinkOrMyPage || SingletonAppLaunchInfo.Instance.IsAppOpenedFromMyPage)
                                {
                                    if (_isSoftwareTokenImportIsFromFile)
                                    {
                                        _isSoftwareTokenImportIsFromFile = false;
                                    }

                                    if (_isSoftwareTokenImportIsFromLinkOrMyPage)
                                    {
                                        _isSoftwareTokenImportIsFromLinkOrMyPage = false;
                                    }

                                    if (SingletonAppLaunchInfo.Instance.IsAppOpenedFromMyPage)
                                    {
                                        SingletonAppLaunchInfo.Instance.IsAppOpenedFromMyPage = false;
                                    }

                                    SingletonAppLaunchInfo.Instance.IsNotAppLaunchedFromStartMenu = false;

                                    /* 
                                     * 
                                     * This method will check for user sid based import . 
                                     * If there are any existing soft tokens or Import is not needed then customers will simply get DST Migration POP-UPs
                                     * 
                                     */
                                    UserSIDForActivationCodeModel userSIDForActivationCodeModel = MfaSecurIDService.CheckUserSIDImportNeedsToBePerformed();

                                    bool isUserSIDBasedImportStarted = false;

                                    if (userSIDForActivationCodeModel.ListOfSoftwareTokens != null)
                                    {
                                        if (userSIDForActivationCodeModel.ListOfSoftwareTokens.Count <= 0 || !userSIDForActivationCodeModel.IsSoftwareCredentialsAreNotExpired)
                                        {
                                            // Same user-SID conditions as in CloseSuccessDialog,
                                            // but _isUserSIDBasedImportIsInProgress is not set
                                            // here; AddCTKIPBasedCredentialOnLaunch sets it when
                                            // it runs.
                                            if (userSIDForActivationCodeModel.IsCtkipUrlIsValid && userSIDForActivationCodeModel.IsUserSIDAsActivationCodeEnabled && !_isUserSIDBasedImportIsInProgress)
                                            {
                                                ShowProgress = true;

                                                Application.Current.Dispatcher.InvokeAsync(() =>
                                                {
                                                    _ = Task.Run(async () =>
                                                    {
                                                        await AddCTKIPBasedCredentialOnLaunch(userSIDForActivationCodeModel.CtkipUrl);
                                                    });
                                                });

                                                isUserSIDBasedImportStarted = true;
                                            }
                                        }
                                    }

                                    if (!isUserSIDBasedImportStarted)
                                    {
                                        Application.Current.Dispatcher.InvokeAsync(() =>
                                        {
                                            _ = Task.Run(async () =>
                                            {
                                                await PerformDSTMigration();
                                            });
                                        });
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Cancelling an action dialog that was not a file import goes to the
                            // toast-notification migration path.
                            PerforDSTMigrationForAppLaunchFromToastNotification();
                        }
                    }

                    if (IsSetPinDialogVisible)
                    {
                        IsSetPinDialogVisible = false;
                    }

                    // Each open PIN dialog is hidden and its matching clear helper called;
                    // cancelling a change-PIN dialog calls both ClearChangePins and ClearPin.
                    if (PinManagementModel.IsCreatePinDialogVisible)
                    {
                        PinManagementModel.IsCreatePinDialogVisible = false;

                        ClearPins();
                    }

                    if (PinManagementModel.IsChangePinDialogVisible)
                    {
                        PinManagementModel.IsChangePinDialogVisible = false;

                        ClearChangePins();

                        ClearPin();
                    }

                    if (PinManagementModel.IsEnterPinDialogVisible)
                    {
                        PinManagementModel.IsEnterPinDialogVisible = false;

                        ClearPin();
                    }

                    // On cancel, a pending notification also shows the click-to-refresh control
                    // before StepUpCompletedEvent is released.
                    if (_isNotificationStillProcessing)
                    {
                        _isNotificationStillProcessing = false;

                        ClickToRefreshVisibile = true;

                        StepUpCompletedEvent.Set();
                    }
                }
                catch(Exception ex)
                {
                    // Exceptions end the method without logging, so the later dialog resets are
                    // skipped.
                    return;
                }
            }
        }

        #endregion
    }
}
