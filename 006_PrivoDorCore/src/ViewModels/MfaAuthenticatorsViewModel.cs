/*
 * Drives the authenticator list page: the constructor wires commands and messenger subscriptions,
 * and the handlers react to device removal, policy, progress and window-closing messages by
 * updating the bound MfaAuthenticators collection and dialog state. PIN entry flows from the
 * CheckAndClick guards through PinValidation into AddOtpProtectionInSDK when a PIN is created or
 * ValidatePin when one is entered; both store a protection token in SingletonMfaOtpAuthPinToken
 * and reveal token codes. A four-minute timer then clears that token and _pin and reruns
 * PolicyUpdateChangeViewMfaAuths, which locks the PIN-protected entries again. Database work uses
 * the shared _ixbeTraClientID field, which each method creates, initializes, then disposes and
 * nulls in its finally block.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using GongSolutions.Wpf.DragDrop;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using EVREREN.SecurID;
using PrivoDor.Core.Models;
using PrivoDor.Logging;
using PrivoDor.Core.Events;
using System.Security.Cryptography.X509Certificates;
using PrivoDor.Core.Services;
using System.Threading;
using PrivoDor.Core.Singleton_Instances;
using PrivoDor.BusinessLogic.PinMangement;
using PrivoDor.Core.Navigation_Parameters;
using PrivoDor.Storage.DataAccess.Models;
using PrivoDor.Core.Lang;
using System.Security.Authentication;
using PrivoDor.Core.Utilities;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Timers;
using System.Runtime.CompilerServices;
using PrivoDor.Storage.DataAccess.DataServices;
using System.Security;
using PrivoDor.BusinessLogic;
namespace PrivoDor.Core.ViewModels
{
    public partial class MfaAuthenticatorsViewModel : BaseViewModel<BaseMfaAuthViewModelParam>, IDropTarget, IDisposable
    {
        #region Private declaration

        /// <summary>
        /// Initialized with the field rather than in the constructor, so the constructor's log
        /// context already has a logger when it opens.
        /// </summary>
        private IPrivoDorLogger _logger = new PrivoDorLoggerFactory().GetLogger();
        /// <summary>
        /// Resolved from the IoC container when the instance is created, then overwritten in the
        /// constructor by the injected messenger.
        /// </summary>
        private IMvxMessenger _messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();

        private string _filepath = string.Empty;

        private List<Authenticator> _listOfAuthenticators = new List<Authenticator>();
        private string _clickToRefreshIcon = string.Empty;
        private string _clickToRefresh = string.Empty;
        private bool _disableMFAAuthControls = true;

        private string _dialogTitle = string.Empty;
        private string _highlightedDialogContent = string.Empty;
        private string _dialogContent = string.Empty;
        private string _dialogSecondaryContent = string.Empty;
        private string _dialogBtnText = string.Empty;
        private string _dialogCancelBtnText = string.Empty;
        bool _isDs100NotPerformingFirmwareUpgrade = true;

        private string maxSoftwareCredentialReachedHeading = Lang.Resources.MigrationFailedHeading;
        private string maxSoftwareCredentialReachedNoCredMigrated = string.Empty;
        /// <summary>
        /// Formatted once when the instance is created, so a later change to VersionOfTheProduct or
        /// to the resource culture is not picked up by this text.
        /// </summary>
        private string maxSoftwareCredentialReachedInforPartA = string.Format(
            Lang.Resources.MigrationMaxCredReachedError, SingletonAppLaunchInfo.Instance.VersionOfTheProduct);
        private string maxSoftwareCredentialReachedInforPartB = Lang.Resources.MigrationTokensNotMigratedText;
        /// <summary>
        /// Built the same way as part A: formatted once, with the product version in place of the
        /// format item.
        /// </summary>
        private string maxSoftwareCredentialReachedInforPartC
            = string.Format(Lang.Resources.MigrationDeleteExistingCredText, SingletonAppLaunchInfo.Instance.VersionOfTheProduct);
        private string softwareCredentialName = Lang.Resources.CredSerialNumberHeader;
        private string credentialNameHeader = Lang.Resources.CredentialNameHeader;
        private object okayButtonName = Lang.Resources.OK_Btn_Text;

        private List<MfaAuthenticatorModel> listOfVisibleMfa =
            new List<MfaAuthenticatorModel>();

        string _idOfDs100UnderReboot = string.Empty;
        string _uniqueIdOfDs100UnderReboot = string.Empty;
        string _otpSeedValue = string.Empty;
        string _otpSeedSecret = string.Empty;
        string _serverHostName = string.Empty;

        List<string> _listOfUniqueIdsForKeys = new List<string>();
        //for all kind of hardware keys
        List<String> _listOfHardwareKeys = new List<string>();

        bool _isMfaAuthenticatorViewEnabled = true;

        Thickness _marginForInfoDialog = new Thickness(0, 0, 0, 0);
        Thickness _marginForDeleteDialog = new Thickness(0, 0, 0, 0);
        Thickness _marginForExpiryViewDetailsDialog = new Thickness(0, 0, 0, 0);
        #endregion

        #region Constructor
        /// <summary>
        /// Sets the page context first, copies the injected services into the base fields, then
        /// creates the collection, commands and subscriptions; all of this runs inside one log
        /// context. Handlers subscribed with SubscribeOnMainThread run on the UI thread. The PIN
        /// management and GPO handlers use Subscribe, so they run on whichever thread publishes the
        /// message.
        /// </summary>
        public MfaAuthenticatorsViewModel(IMvxNavigationService navigationService,
            IStorageService storageService, IMfaSecurIDService mfaSecurIDService,
            IMvxMessenger messenger, INotificationService notificationService,
            IPrivoDorLogger logger) : base(navigationService, mfaSecurIDService, storageService)
        {
            using (var logcontext = new PrivoDorLogContext(_logger,
                this.GetType(), ".ctor"))
            {
                //changing the page context to main page
                SingletonAppLaunchInfo.Instance.CurrentPageContext = CurrentPageContext.CredentialPage;

                logcontext.LogInfo("MfaAuthenticatorsViewModel Constructors");

                _notificationService = notificationService;
                mvxNavigationService = navigationService;
                _mfaSecurIdService = mfaSecurIDService;
                _storageService = storageService;
                _messenger = messenger;

                // The collection must exist before EnableCollectionSynchronization. WPF takes
                // _syncLock when it reads the collection, so code on other threads that changes it
                // needs to hold the same lock.
                MfaAuthenticators = new MvxObservableCollection<MfaAuthenticatorModel>();

                // Enable cross thread collection
                BindingOperations.EnableCollectionSynchronization(MfaAuthenticators, _syncLock);

                //initialize command
                SelectionChangedCommand = new MvxCommand(UpdateEditVisibility);
                UnselectedCommand = new MvxCommand<object>(RemoveEditables);
                CloseDialogCommand = new MvxCommand(CloseSuccessDialog);
                CancelButtonCommand = new MvxCommand(OnCancelButtonClick);
                SettingsDialogCommand = new MvxCommand(ActionDialog);
                GetNotificationfromserverCommand = new MvxCommand(CheckAndLoadNotificationsIfAny);
                MaxCredentialReachedOkayCommand = new MvxCommand(MaxCredentialReachedOkayButton);

                //start listening for messages
                _messangerToken = messenger.SubscribeOnMainThread<DeviceRemovedMessage>(OnDeviceRemovedMessage);

                #region (#PWDMANAGE) Device Password
                _pinManagementMessangerToken = messenger.Subscribe<PinManagementMessage>(OnPinManagementMessage);
                _gpoConfigurationChangedToken = messenger.Subscribe<GPOConfigurationChangedMessage>(OnGPOConfigurationChangedMessage);
                _windowClosingToken = messenger.SubscribeOnMainThread<CancelNotificationMessage>(OnWindowClosing);
                _showProgressBarToken = messenger.SubscribeOnMainThread<ShowProgressBarMessage>(OnShowProgressBar);

                #endregion

                _devicePwdPromptToken = messenger.SubscribeOnMainThread<DevicePasswordMessage>(ShowDevicePwdPrompt);
                _devicePwdSuccessToken = messenger.SubscribeOnMainThread<DevicePasswordTokenMessage>(CheckAndPerformDevicePwdConfig);
                _devicePwdCancelToken = messenger.SubscribeOnMainThread<CancelEnterDevicePasswordMessage>(EnableMfaAuthenticatorsView);
                _infoBtnClickedToken = messenger.SubscribeOnMainThread<AuthenticatorInfoMessage>(ShowPopUpDialog);
                _ds100UpgradeToken = messenger.SubscribeOnMainThread<Ds100FirmwareUpgradeInProcessMessage>(UpdateViewToDisableAllControlsExceptInProgress);
                _ds100UpgradeFailedToken = messenger.SubscribeOnMainThread<Ds100FirmwareUpgradeFailedMessage>(UpdateViewToEnableAllControls);
                _exceptionOccuredDuringFidoManagement = messenger.SubscribeOnMainThread<ExceptionOccuredDuringFidoAccessMessage>(UpdateViewOfAuthenticatorsAfterException);
                _exceptionOccuredKeyNotAccess = messenger.SubscribeOnMainThread<ExceptionOccuredAndHardwareNotAccessMessage>(LockAllTheViewOfHardwareKeys);
                _ds100RebootStartedToken = messenger.SubscribeOnMainThread<RebootOfDs100StartedMessage>(RebootOfDs100Started);
                _heightNeedsToBeAdjustedToken = messenger.SubscribeOnMainThread<HeightNeedsToBeAdjustedMessage>(UpdateMaxHeightOfAuthenticators);

                //for dragdrop operations
                EnableDragDrop = true;


                // Initialize the models
                PasswordManagementModel = new PasswordManagementModel();

                EnterDevicePasswordModel = new EnterDevicePasswordModel();

                ElevatedPrevilegesModel = new ElevatedPrevilegesModel();

                ErrorDuringFidoOrDs100ManagementModel = new ErrorDuringFidoOrDs100ManagementModel();

                FidoResetManageModel = new FidoResetManageModel();

                // Reads the password-protection state once at construction and caches it in the
                // singleton for other views.
                SingletonAmOtpAuthPwdToken.Instance.IsOtpAuthPwdProtected = SoftwareTokenAuthenticator.IsOtpAuthPasswordProtected();
            }
        }
        #endregion


        #region private methods
        /// <summary>
        /// Clears the flag that keeps the max-credential dialog open; nothing else is reset.
        /// </summary>
        private void MaxCredentialReachedOkayButton()
        {
            IsMaxSoftwareCredentialReachedDuringMigration = false;
        }

        /// <summary>
        /// Reloads the list only when no token import, migration password prompt, notification pass
        /// or SID-based import is running. Otherwise the message is dropped without a pending flag,
        /// unlike the PIN policy handler, so the change shows only at the next reload.
        /// </summary>
        private void OnGPOConfigurationChangedMessage(GPOConfigurationChangedMessage obj)
        {
            if (!_isTokenImportStillProcessing && !_isDSTMigrationRequirePassword && !_isNotificationStillProcessing && !_isUserSIDBasedImportIsInProgress)
            {
                // Completion is published right after the reload so listeners can update what
                // depends on the list.
                LoadAuthenticators(true, false);
                var sendMessage = new LoadingAuthCompletedMessage(this);
                _messenger.Publish(sendMessage);
            }
        }

        /// <summary>
        /// Mirrors the requested progress state from the message onto the bound ShowProgress
        /// property.
        /// </summary>
        private void OnShowProgressBar(ShowProgressBarMessage obj)
        {
            using (new PrivoDorLogContext(_logger,
               this.GetType(), "OnShowProgressBar"))
            {
                ShowProgress = obj.ShowProgressBar;
            }
        }


        /// <summary>
        /// The PIN-required flag and a fresh PinManagementModel are set before the firmware check,
        /// so they take effect even while an upgrade suppresses the view refresh.
        /// </summary>
        private void OnPinManagementMessage(PinManagementMessage pinManagementMessage)
        {
            _isPinRequiredForMfaAuthenticator = true;

            PinManagementModel = new PinManagementModel(false);

            if (SingletonDs100FirmwareUpdateInfo.Instance.IsFirmwareUpgradeInProgress)
            {
                return;
            }
            if (!_isNotificationStillProcessing)
            {

                PolicyUpdateChangeViewMfaAuths();
            }
            else
            {
                // A notification pass is still running, so the refresh is deferred by recording it
                // in _policyChangeUpdatePending.
                _policyChangeUpdatePending = true;
            }
        }

        /// <summary>
        /// Stops the auto-lock timer first, so an expiry cannot run this method a second time in
        /// parallel. For each visible authenticator, one with PIN protection is locked again and
        /// has its cached PIN policy pushed through ClientUserService, and one without PIN
        /// protection shows its token code. The counter tallies the PIN-protected ones. Example:
        /// three visible entries, one protected, give a count of 1, so the SDK protection is kept;
        /// with none protected the count stays 0 and the cleanup below runs.
        /// </summary>
        private void PolicyUpdateChangeViewMfaAuths()
        {
            try
            {
                StopTimerForShowTokencode();


                int minimumPinLengthPolicyNoPinAuth = 0;
                //for all authenticators in the MFA authenticators
                foreach (MfaAuthenticatorModel mfaAuthenticatorModel in
                    MfaAuthenticators)
                {
                    //And if is visible
                    if (mfaAuthenticatorModel.IsMfaAuthenticatorVisible)
                    {
                        //And the PIN protection is enabled.
                        if (mfaAuthenticatorModel.MfaAuthenticator.IsOtpAuthPinProtected())
                        {
                            //update its visibility of Unlock and Lock symbols
                            mfaAuthenticatorModel.IsTokencodeUnlockVisible = false;
                            // Shows the lock icon in place of the token code until a correct PIN
                            // is entered again.
                            mfaAuthenticatorModel.IsTokencodeLockVisible = true;

                            //get the policy
                            AuthenticatorPinPolicy authenticatorPinPolicy
                          = mfaAuthenticatorModel.MfaAuthenticator.GetCachedAuthenticatorPolicy<AuthenticatorPinPolicy>();
                            _ixbeTraClientID = new SecurIDAccessClientDb();
                            _ixbeTraClientID.Initialize();
                            // The last stored policy update is passed with the authenticator's
                            // cached policy, so UpdatePinPolicy can compare them before
                            // publishing.
                            DbUpdatePolicyModel dbUpdatePolicyModel = _ixbeTraClientID.GetLastPolicyUpdate();

                            ClientUserService _clientUserService = new ClientUserService();
                            // Publish the update PIN policy if possible
                            _clientUserService.UpdatePinPolicy(dbUpdatePolicyModel,
                                mfaAuthenticatorModel.MfaAuthenticator,
                                authenticatorPinPolicy);
                            // Counts PIN-protected visible authenticators; only the zero case is
                            // checked afterwards.
                            minimumPinLengthPolicyNoPinAuth++;
                        }
                        else
                        {
                            //if pin is not enabled then, show the token code
                            ShowTokencodeForSingleMfa(mfaAuthenticatorModel);
                        }
                    }
                }

                if (minimumPinLengthPolicyNoPinAuth == 0)
                {
                    //Remove OTP protection stored on SDK
                    Task.Run(async () =>
                    {
                        // Runs on a pool thread and is not awaited, so this method returns before
                        // the SDK protection and stored retries have been cleared.
                        RemoveOtpProtectionFromSDK();

                        //Clear pin retires if the stored bad pin retries >= 1
                        ClearPinRetriesInDb();
                    });
                }
            }
            catch (Exception ex)
            {

            }
            finally
            {
                // Nulled after disposal so the next method that needs the database creates its own
                // instance.
                _ixbeTraClientID?.Dispose();
                _ixbeTraClientID = null;
            }
        }

        /// <summary>
        /// Removes every visible entry whose UniqueId matches a deleted authenticator, then
        /// recomputes display affinity and the refresh link from what is left, shows a removal
        /// dialog and checks the PIN store. The flag set first marks that devices or usernames were
        /// removed.
        /// </summary>
        private void OnDeviceRemovedMessage(DeviceRemovedMessage deviceRemovedMessage)
        {
            try
            {
                _isDevicesOrUsernameRemoved = true;
                List<MfaAuthenticatorModel> toDelete =
                    new List<MfaAuthenticatorModel>();
                int visibilityCount = 0;
                bool isDisplayEnabled = false;

                foreach (MfaAuthenticator mfaAuthenticator in deviceRemovedMessage.ListOfMfaAuthsDeleted)
                {
                    //Check if it is in the ViewModel
                    foreach (MfaAuthenticatorModel mfaAuthenticatorModel in
                MfaAuthenticators)
                    {
                        if (mfaAuthenticatorModel.IsMfaAuthenticatorVisible
                            && mfaAuthenticatorModel.MfaAuthenticator.UniqueId.Equals(
                                mfaAuthenticator.UniqueId))
                        {
                            // Matches are collected first and removed afterwards, because removing
                            // from MfaAuthenticators while enumerating it would throw
                            // InvalidOperationException.
                            toDelete.Add(mfaAuthenticatorModel);
                        }
                    }
                }
                foreach (MfaAuthenticatorModel mfaAuthenticatorModel in
                       toDelete)
                {
                    MfaAuthenticators.Remove(mfaAuthenticatorModel);
                }
                var sendMessage = new LoadingAuthCompletedMessage(this);
                _messenger.Publish(sendMessage);

                //now check the display affinity on the list of MfaToken currently visible in the Card
                foreach (MfaAuthenticatorModel mfaAuthenticatorModel in
                MfaAuthenticators)
                {
                    if (mfaAuthenticatorModel.IsMfaAuthenticatorVisible)
                    {
                        visibilityCount++;
                        // Affinity stays enabled if any remaining visible entry's tenant needs it;
                        // once one is found, later tenants are not queried.
                        if (!isDisplayEnabled)
                        {
                            if (IsDisplayAffinityNeedsToBeEnabled(mfaAuthenticatorModel.TenantAlias))
                            {
                                isDisplayEnabled = true;
                            }
                        }
                    }
                }

                if (!isDisplayEnabled)
                {
                    // The singleton is only switched off here; the message below carries the
                    // result either way.
                    SingletonEnableOrDisableWindowDisplayAffinity.Instance.IsDisplayAffinityNeedsToBeEnabled = false;
                }

                SendMessageToEnableOrDisableDisplayAffinity(isDisplayEnabled);

                // With no visible entries left, the click-to-refresh link is hidden.
                if (visibilityCount == 0)
                {
                    ClickToRefreshVisibile = false;
                }

                //show the message in dialog
                if (deviceRemovedMessage.Username.Count == 1)
                {
                    DialogNavigateParameter dialogNavigateParameter =
                        new DialogNavigateParameter
                        {
                            Message = string.Format(Core.Lang.Resources.
                                                       MfaTokenRemovedInCasMessage,
                                                       deviceRemovedMessage.Username[0]),
                            IsDialogWithNoHeaderVisible = true
                        };
                    UpdateDialogText(dialogNavigateParameter);

                }
                else
                {
                    DialogNavigateParameter dialogNavigateParameter =
                        new DialogNavigateParameter
                        {
                            Message = Core.Lang.Resources.MultipleMfaTokensRemovedInCasMessage,
                            IsDialogWithNoHeaderVisible = true
                        };
                    UpdateDialogText(dialogNavigateParameter);
                }

                // Runs after the list has been pruned, so the PIN store check sees only the
                // authenticators that remain.
                CheckAndClearPinDb();
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// If the challenge countdown still has seconds left when the window closes, the pending
        /// authentication challenge is answered with Deny. Reading Result blocks the calling UI
        /// thread until the response call completes. Any exception, including a faulted task, is
        /// swallowed.
        /// </summary>
        private void OnWindowClosing(CancelNotificationMessage obj)
        {
            try
            {
                if (_PendingSeconds > 0)
                {
                    if (AuthChallangeParameter != null)
                    {
                        _ = AuthChallangeParameter.ChallengeAuthMethod.
                        RespondToAuthChallenge(AuthChallangeParameter.AuthChallenge,
                        AuthChallengeResponse.Deny).Result;
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Runs synchronously on the caller's thread. Checks the new and confirm PINs against
        /// MinimumPinLength; the error flags are set before the switch, so every failing case shows
        /// its message, and only the ValidPin branch leads to AddOtpProtectionInSDK, which clears
        /// them.
        /// </summary>
        private void OnSetSubmitButtonAsync()
        {
            using (var logcontext = new PrivoDorLogContext(_logger,
                 this.GetType(), "OnSetSubmitButtonAsync"))
            {
                try
                {
                    ShowProgress = true;

                    PinValidation pinValidation = new PinValidation();
                    // SecureString contents are turned into plain strings here for the validator.
                    PinValidationStatus pinValidationStatus = pinValidation.ValidatePins(PrivoDor.Core.Utilities.StringUtils.SecureStringToString(PinManagementModel.NewPIN),
                        PrivoDor.Core.Utilities.StringUtils.SecureStringToString(PinManagementModel.ConfirmPIN), MinimumPinLength);
                    PinManagementModel.IsErrorOccured = true;
                    PinManagementModel.ShowErrorMessage = true;
                    switch (pinValidationStatus)
                    {
                        case PinValidationStatus.PinNotNumeric:
                            PinManagementModel.ErrorMessage = Core.Lang.Resources.PinAllowOnlyNumeric;
                            logcontext.LogError("Entered PIN contains numbers");
                            break;
                        case PinValidationStatus.PinsDontMatch:
                            PinManagementModel.ErrorMessage = Core.Lang.Resources.PinsDoNotMatch;
                            logcontext.LogError("New PIN and Confirm PIN are not matching");
                            break;
                        case PinValidationStatus.PinLengthInvalid:
                            PinManagementModel.ErrorMessage = string.Format(Core.Lang.Resources.PinLengthInvalid, MinimumPinLength);
                            logcontext.LogError("Entered PIN length is invalid");
                            break;
                        // Repeating, consecutive and reverse-consecutive PINs share one message,
                        // e.g. 1111, 1234 and 4321 with a minimum length of 4 all show the same
                        // text.
                        case PinValidationStatus.PinRepeating:
                        case PinValidationStatus.PinConsecutive:
                        case PinValidationStatus.PinReverseConsecutive:
                            PinManagementModel.ErrorMessage = Core.Lang.Resources.PinDoNotRepeatOrConsecutiveOrReverseConsecutive;
                            logcontext.LogError("Entered PIN is repeated or it has consecutive PIN or reverse consecutive PIN");
                            break;
                        case PinValidationStatus.ValidPin:
                            IsMfaAuthenticatorViewEnabled = true;
                            AddOtpProtectionInSDK();
                            break;
                    };
                    ShowProgress = false;
                }
                catch (Exception ex)
                {
                    logcontext.LogError("Caught Exception: " + ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Runs the create-PIN submit only when the model exists and its submit button is enabled,
        /// so this path follows the same enablement rules as the button.
        /// </summary>
        private void CheckAndClickOnSetSubmit()
        {
            if (PinManagementModel != null && PinManagementModel.IsCreatePinSubmitButtonEnable)
            {
                OnSetSubmitButtonAsync();
            }
        }

        /// <summary>
        /// Same guard for the enter-PIN dialog, keyed on its own submit flag.
        /// </summary>
        private void CheckAndClickOnEnterPinSubmit()
        {
            if (PinManagementModel != null && PinManagementModel.IsEnterPINSubmitBtnEnabled)
            {
                OnEnterPinSubmitClick();
            }
        }

        /// <summary>
        /// Same guard for the change-PIN dialog.
        /// </summary>
        private void CheckAndClickOnChangePinSubmit()
        {
            if (PinManagementModel != null && PinManagementModel.IsChangePinSubmitButtonEnable)
            {
                OnSubmitChangeButtonClick();
            }
        }

        /// <summary>
        /// Creates the first PIN: the validated PIN is registered with the SDK, the matching
        /// protection token is stored in the singleton so token codes can be read, the stored
        /// ChangePinRequired flag is cleared, and the view shows token times. The dialog is then
        /// closed, the PIN fields are cleared and a success message is shown. On an exception only
        /// the stack trace is logged and the dialog stays as it was.
        /// </summary>
        private void AddOtpProtectionInSDK()
        {
            using (var logcontext = new PrivoDorLogContext(_logger,
                this.GetType(), "AddOtpProtectionInSDK"))
            {
                try
                {
                    PinManagementModel.IsErrorOccured = false;

                    // Private variable _pin is set to new PIN, if the Enter PIN dialog is used to add a PIN policy
                    _pin = PinManagementModel.ConfirmPIN;
                    // ConfirmPIN is used because ValidatePins has already confirmed it equals
                    // NewPIN.
                    MfaAuthenticator.AddOtpAuthPinProtection(PrivoDor.Core.Utilities.StringUtils.SecureStringToString(_pin));

                    OtpAuthPinProtectionToken otpAuthProtectionToken = GetOtpAuthProtectionToken(_pin);
                    SingletonMfaOtpAuthPinToken.Instance.OtpAuthPinProtectionToken = otpAuthProtectionToken;

                    //Set IsChangePinRequired to false, if this is the first pin, being created
                    _ixbeTraClientID = new SecurIDAccessClientDb();
                    _ixbeTraClientID.Initialize();
                    // Read, modify, write: only ChangePinRequired is changed and the rest of the
                    // stored record is kept.
                    var pinManagementModel = _ixbeTraClientID.GetDbPinManagementModel();
                    pinManagementModel.ChangePinRequired = false;
                    _ixbeTraClientID.SetDbPinManagementModel(pinManagementModel);

                    UpdateViewWithLatestTimeAndToken(UpdateTimerViewType.MfaTimeAndTokenAmOnlyTime);

                    PinManagementModel.IsCreatePinDialogVisible = false;
                    PinManagementModel.ShowErrorMessage = false;
                    ClearPins();
                    logcontext.LogInfo("PIN created successfully");

                    var message = Core.Lang.Resources.PinCreationSuccessfull;
                    DialogNavigateParameter dialogNavigateParameter =
                        new DialogNavigateParameter
                        {
                            Message = message,
                            IsDialogWithNoHeaderVisible = true

                        };
                    UpdateDialogText(dialogNavigateParameter);
                }
                catch (Exception ex)
                {
                    logcontext.LogError("Caught Exception: " + ex.StackTrace);
                }
                finally
                {
                    _ixbeTraClientID?.Dispose();
                    _ixbeTraClientID = null;
                }
            }
        }

        /// <summary>
        /// Unlocks token codes with an existing PIN. The stored PIN record is loaded first, so a
        /// locked PIN stops here before any check. The checks here cover format only; a non-numeric
        /// or too-short entry still counts as a bad retry, and a well-formed entry is checked
        /// against the SDK in ValidatePin.
        /// </summary>
        private void OnEnterPinSubmitClick()
        {
            using (var logcontext = new PrivoDorLogContext(_logger,
                this.GetType(), "OnEnterPinSubmitClick"))
            {
                ShowProgress = true;
                try
                {
                    _pin = PinManagementModel.EnterPIN;

                    PinSettings pinSettings = new PinSettings();
                    _ixbeTraClientID = new SecurIDAccessClientDb();
                    _ixbeTraClientID.Initialize();
                    var pinManagementModel = _ixbeTraClientID.GetDbPinManagementModel();
                    // Progress is turned off here and again in finally; the early return still
                    // runs finally, so the client is disposed.
                    if (CheckPinLocked(pinSettings, pinManagementModel))
                    {
                        ShowProgress = false;
                        logcontext.LogError("Authenticate Tokencode PIN is locked");
                        return;
                    }
                    // Error state is preset and cleared again by ValidatePin on success, so a
                    // failing format check needs only to set the message.
                    PinManagementModel.IsErrorOccured = true;
                    PinManagementModel.ShowErrorMessage = true;
                    PinValidation pinValidation = new PinValidation();
                    PinValidationStatus pinValidationStatus = pinValidation.ValidatePin(PrivoDor.Core.Utilities.StringUtils.SecureStringToString(_pin), MinimumPinLength);

                    switch (pinValidationStatus)
                    {
                        case PinValidationStatus.PinNotNumeric:
                            logcontext.LogError("Authenticate Tokencode PIN contain numbers");
                            PinManagementModel.ErrorMessage = Core.Lang.Resources.PinAllowOnlyNumeric;
                            UpdatePinRetryCount(pinManagementModel);
                            break;
                        case PinValidationStatus.PinLengthInvalid:
                            logcontext.LogError("Authenticate Tokencode PIN length is invalid");
                            PinManagementModel.ErrorMessage = string.Format(Core.Lang.Resources.PinLengthInvalid, MinimumPinLength);
                            UpdatePinRetryCount(pinManagementModel);
                            break;
                        case PinValidationStatus.ValidPin:
                            logcontext.LogInfo("Authenticate Tokencode PIN length is Valid");
                            IsMfaAuthenticatorViewEnabled = true;
                            ValidatePin(pinManagementModel);
                            break;
                    };
                }

                catch (Exception ex)
                {
                    logcontext.LogError("Caught Exception: " + ex.StackTrace);
                }
                finally
                {
                    ShowProgress = false;
                    // ValidatePin replaces and nulls this same field, so the null-conditional
                    // covers both the case where it ran and the case where it did not.
                    _ixbeTraClientID?.Dispose();
                    _ixbeTraClientID = null;
                }
            }
        }

        /// <summary>
        /// Closes the enter-PIN dialog, re-enables the list and clears the typed PIN, then opens
        /// the titled dialog variant instead of the headerless one used for the success messages.
        /// </summary>
        private void OnForgotPinButtonClick()
        {
            try
            {
                IsMfaAuthenticatorViewEnabled = true;
                PinManagementModel.IsEnterPinDialogVisible = false;
                string title = Lang.Resources.ForgotPin;
                var message = Lang.Resources.Pin_Delete_Error_Message;
                ClearPin();
                DialogNavigateParameter dialogNavigateParameter =
                        new DialogNavigateParameter
                        {
                            Title = title,
                            Message = message,
                            IsDialogVisible = true
                        };
                UpdateDialogText(dialogNavigateParameter);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A non-null token from GetOtpAuthProtectionToken means the PIN was accepted; the
        /// singleton is assigned before the check, so a failed attempt also clears any earlier
        /// token. On success the stored bad-PIN count is reset to 0, the dialog closes, the
        /// auto-lock timer starts and token codes are shown. A null token or the SDK's
        /// incorrect-PIN exception counts a retry.
        /// </summary>
        private void ValidatePin(DbPinManagementModel dbPinManagementModel)
        {
            using (var logcontext = new PrivoDorLogContext(_logger,
                this.GetType(), "ValidatePin"))
            {
                try
                {
                    OtpAuthPinProtectionToken otpAuthPinProtectionToken = GetOtpAuthProtectionToken(_pin);
                    SingletonMfaOtpAuthPinToken.Instance.OtpAuthPinProtectionToken = otpAuthPinProtectionToken;

                    if (otpAuthPinProtectionToken != null)
                    {
                        // Resetting the view
                        PinManagementModel.IsErrorOccured = false;
                        PinManagementModel.ShowErrorMessage = false;
                        dbPinManagementModel.BadPinCount = 0;
                        _ixbeTraClientID = new SecurIDAccessClientDb();
                        _ixbeTraClientID.Initialize();
                        _ixbeTraClientID.SetDbPinManagementModel(dbPinManagementModel);
                        PinManagementModel.IsEnterPinDialogVisible = false;
                        ClearPin();
                        //Start the timer to auto-lock pin after a certain period
                        //No need to check for Pin validity, as it is already checked at Start and Expiry of every token.
                        StartTimerForShowTokencode();
                        // When the pin becomes valid, show tokencode
                        UpdateViewWithLatestTimeAndToken(UpdateTimerViewType.MfaTimeAndTokenAmOnlyTime);
                    }
                    else
                    {
                        PinManagementModel.ErrorMessage = Core.Lang.Resources.PinIsIncorrect;
                        UpdatePinRetryCount(dbPinManagementModel);
                    }
                }
                catch (Exception ex)
                {
                    // Only an exception with exactly this message is handled as a wrong PIN, and
                    // that path also disables the list view; any other exception leaves the view
                    // unchanged and is not logged.
                    if (ex.Message.Equals("The OtpAuthPinProtectionPin is incorrect."))
                    {
                        IsMfaAuthenticatorViewEnabled = false;
                        logcontext.LogError("Caught Exception: " + ex.StackTrace);
                        PinManagementModel.ErrorMessage = Core.Lang.Resources.PinIsIncorrect;
                        UpdatePinRetryCount(dbPinManagementModel);
                    }
                }
                finally
                {
                    _ixbeTraClientID?.Dispose();
                    _ixbeTraClientID = null;
                }
            }
        }

        /// <summary>
        /// Calls Stop first, which detaches the handler, so the Elapsed handler is attached only
        /// once however often the timer is restarted.
        /// </summary>
        private void StartTimerForShowTokencode()
        {
            try
            {
                StopTimerForShowTokencode();

                // 4 * 60 * 1000 = 240000 ms, so the unlocked token codes stay visible for four
                // minutes.
                _showTokencodeTimer.Interval = 4 * 60 * 1000;
                _showTokencodeTimer.Elapsed +=
                    _showTokencodeTimer_Elapsed;
                _showTokencodeTimer.Enabled = true;
                _showTokencodeTimer.Start();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// On expiry the timer is stopped, the cached protection token and _pin are dropped, and
        /// the list is redrawn; that redraw detaches this handler again through
        /// StopTimerForShowTokencode, so the next unlock attaches it afresh.
        /// </summary>
        private void _showTokencodeTimer_Elapsed(object sender,
           System.Timers.ElapsedEventArgs e)
        {
            try
            {
                _showTokencodeTimer.Enabled = false;
                _showTokencodeTimer.Stop();
                SingletonMfaOtpAuthPinToken.Instance.OtpAuthPinProtectionToken = null;
                _pin = null;
                PolicyUpdateChangeViewMfaAuths();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Removing a handler that is not attached does nothing, so this can run before any start
        /// and more than once.
        /// </summary>
        private void StopTimerForShowTokencode()
        {
            try
            {
                _showTokencodeTimer.Elapsed -= _showTokencodeTimer_Elapsed;
                _showTokencodeTimer.Enabled = false;
                _showTokencodeTimer.Stop();
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}
