using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using System.Windows.Threading;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using EVREREN.SecurID;
using EVREREN.SecurID.Hardware;
using PrivoDor.Core.Models;
using PrivoDor.Core.Navigation_Parameters;
using PrivoDor.Core.Services;
using PrivoDor.Logging;
using PrivoDor.Policies;

namespace PrivoDor.Core.ViewModels
{
    /// <summary>
    /// The state of the accounts page: the cards and the selected one, the dialogs and their
    /// texts, the sub-models of the PIN, password, elevation and FIDO dialogs, the timers, the
    /// message subscriptions and the flags of the import and notification flows that the other
    /// parts of this class share.
    /// </summary>
    public partial class MfaAuthenticatorsViewModel
    {
        #region Services

        private IMvxNavigationService mvxNavigationService;
        private INotificationService _notificationService;
        private IMfaSecurIDService _mfaSecurIdService;

        #endregion

        #region Cards

        private MfaAuthenticatorModel _selectedAuthenticator;
        /// <summary>
        /// The card the user has selected; null when none is.
        /// </summary>
        public MfaAuthenticatorModel SelectedAuthenticator
        {
            get
            {
                return _selectedAuthenticator;
            }
            set
            {
                _selectedAuthenticator = value;
                RaisePropertyChanged(() => SelectedAuthenticator);
            }
        }

        private MfaAuthenticatorModel _previousSelectedAuthenticator;

        private MvxObservableCollection<MfaAuthenticatorModel> _mfaAuthenticators;
        /// <summary>
        /// The cards shown on the page, in the stored tile order.
        /// </summary>
        public MvxObservableCollection<MfaAuthenticatorModel> MfaAuthenticators
        {
            get
            {
                return _mfaAuthenticators;
            }
            set
            {
                _mfaAuthenticators = value;
                RaisePropertyChanged(() => MfaAuthenticators);
            }
        }

        private MfaAuthenticatorModel _newCredentialAddedModel;
        /// <summary>
        /// The card of the credential added last, which the view scrolls to and highlights.
        /// </summary>
        public MfaAuthenticatorModel NewCredentialAddedModel
        {
            get
            {
                return _newCredentialAddedModel;
            }
            set
            {
                _newCredentialAddedModel = value;
                RaisePropertyChanged(() => NewCredentialAddedModel);
            }
        }

        private MfaAuthenticatorModel _authModelUnderDialogProcess;
        /// <summary>
        /// The card whose information, delete or expiry dialog is open.
        /// </summary>
        public MfaAuthenticatorModel AuthModelUnderDialogProcess
        {
            get
            {
                return _authModelUnderDialogProcess;
            }
            set
            {
                _authModelUnderDialogProcess = value;
                RaisePropertyChanged(() => AuthModelUnderDialogProcess);
            }
        }

        private MvxObservableCollection<SoftwareTokenCredData> _softwareTokenNames;
        /// <summary>
        /// The software credentials listed in the migration result dialog.
        /// </summary>
        public MvxObservableCollection<SoftwareTokenCredData> SoftwareTokenNames
        {
            get
            {
                return _softwareTokenNames;
            }
            set
            {
                _softwareTokenNames = value;
                RaisePropertyChanged(() => SoftwareTokenNames);
            }
        }

        /// <summary>
        /// The cards as last matched against the authenticators of the SDK by GetAuthenticators.
        /// </summary>
        private List<MfaAuthenticatorModel> MfaAuthenticatorModelsList = new List<MfaAuthenticatorModel>();

        private OtpAuthMethod firstVisibleOtpAuthMethod;
        private string _uniqueIdOfKeyRemoved = string.Empty;
        private HardwareAccessibility hardwareAccessibility;
        private int numberOfVisibleMfa;
        private int numberOfSoftTokens;
        private int countOfDevicesInReset;
        private int originalCountOfDevices;
        private bool isResetFailed;
        private bool _isAnyKeyRemoved;
        private bool _checkForNewCred;
        private bool _anotherCardSelectedBeforeInfoClick;
        private bool _IsSelectedBeforeInfoClick;

        #endregion

        #region Sub-models of the dialogs

        private PinManagementModel _pinManagementModel;
        /// <summary>
        /// The create, enter and change PIN dialogs.
        /// </summary>
        public PinManagementModel PinManagementModel
        {
            get
            {
                return _pinManagementModel;
            }
            set
            {
                _pinManagementModel = value;
                RaisePropertyChanged(() => PinManagementModel);
            }
        }

        private ElevatedPrevilegesModel _elevatedPrevilegesModel;
        /// <summary>
        /// The dialog that asks for the elevated helper to reach the hardware keys.
        /// </summary>
        public ElevatedPrevilegesModel ElevatedPrevilegesModel
        {
            get
            {
                return _elevatedPrevilegesModel;
            }
            set
            {
                _elevatedPrevilegesModel = value;
                RaisePropertyChanged(() => ElevatedPrevilegesModel);
            }
        }

        private PasswordManagementModel _passwordManagementModel;
        /// <summary>
        /// The file-password and desktop-token migration password dialogs.
        /// </summary>
        public PasswordManagementModel PasswordManagementModel
        {
            get
            {
                return _passwordManagementModel;
            }
            set
            {
                _passwordManagementModel = value;
                RaisePropertyChanged(() => PasswordManagementModel);
            }
        }

        private ErrorDuringFidoOrDs100ManagementModel _errorDuringFidoOrDs100ManagementModel;
        /// <summary>
        /// The dialog shown when a FIDO key or DS100 fails while it is managed.
        /// </summary>
        public ErrorDuringFidoOrDs100ManagementModel ErrorDuringFidoOrDs100ManagementModel
        {
            get
            {
                return _errorDuringFidoOrDs100ManagementModel;
            }
            set
            {
                _errorDuringFidoOrDs100ManagementModel = value;
                RaisePropertyChanged(() => ErrorDuringFidoOrDs100ManagementModel);
            }
        }

        private FidoResetManageModel _fidoResetManageModel = new FidoResetManageModel();
        /// <summary>
        /// The error dialog of the FIDO key reset; created with the page, because the commands are bound to it at start.
        /// </summary>
        public FidoResetManageModel FidoResetManageModel
        {
            get
            {
                return _fidoResetManageModel;
            }
            set
            {
                _fidoResetManageModel = value;
                RaisePropertyChanged(() => FidoResetManageModel);
            }
        }

        private EnterDevicePasswordModel _enterDevicePasswordModel;
        private RespondToAuthChallengeViewModelParameter _authChallangeParameter;
        /// <summary>
        /// The push challenge being answered.
        /// </summary>
        public RespondToAuthChallengeViewModelParameter AuthChallangeParameter
        {
            get { return _authChallangeParameter; }
            set { _authChallangeParameter = value; }
        }

        private ImportCredentialsOnLaunchConfigurationsModel importCredentialsOnLaunchConfigurationsModel;
        private SecureString _pin;
        private bool _isPinRequiredForMfaAuthenticator;
        private bool _policyChangeUpdatePending;
        private int _minimumPinLength;
        /// <summary>
        /// The minimum PIN length of the last stored policy update.
        /// </summary>
        public int MinimumPinLength
        {
            get
            {
                return _minimumPinLength;
            }
            set
            {
                _minimumPinLength = value;
                RaisePropertyChanged(() => MinimumPinLength);
            }
        }

        #endregion

        #region Dialogs

        private bool _isDialogWithNoActionVisible;
        /// <summary>
        /// Shows the dialog that has no action button (e.g. while Windows Hello is asked).
        /// </summary>
        public bool IsDialogWithNoActionVisible
        {
            get
            {
                return _isDialogWithNoActionVisible;
            }
            set
            {
                _isDialogWithNoActionVisible = value;
                RaisePropertyChanged(() => IsDialogWithNoActionVisible);
            }
        }

        private bool _isDialogWithNoHeaderVisible;
        /// <summary>
        /// Shows the dialog that has no header.
        /// </summary>
        public bool IsDialogWithNoHeaderVisible
        {
            get
            {
                return _isDialogWithNoHeaderVisible;
            }
            set
            {
                _isDialogWithNoHeaderVisible = value;
                RaisePropertyChanged(() => IsDialogWithNoHeaderVisible);
            }
        }

        private bool _isDialogServiceWithActionVisible;
        /// <summary>
        /// Shows the dialog that has an action button.
        /// </summary>
        public bool IsDialogServiceWithActionVisible
        {
            get
            {
                return _isDialogServiceWithActionVisible;
            }
            set
            {
                _isDialogServiceWithActionVisible = value;
                RaisePropertyChanged(() => IsDialogServiceWithActionVisible);
            }
        }

        private bool _isErrorDialogWithNoHeaderVisible;
        /// <summary>
        /// Shows the error dialog that has no header.
        /// </summary>
        public bool IsErrorDialogWithNoHeaderVisible
        {
            get
            {
                return _isErrorDialogWithNoHeaderVisible;
            }
            set
            {
                _isErrorDialogWithNoHeaderVisible = value;
                RaisePropertyChanged(() => IsErrorDialogWithNoHeaderVisible);
            }
        }

        private bool _isSuccessDialogVisible;
        /// <summary>
        /// Shows the success dialog.
        /// </summary>
        public bool IsSuccessDialogVisible
        {
            get
            {
                return _isSuccessDialogVisible;
            }
            set
            {
                _isSuccessDialogVisible = value;
                RaisePropertyChanged(() => IsSuccessDialogVisible);
            }
        }

        private bool _isSuccessDialogForStMigrationVisible;
        /// <summary>
        /// Shows the result of the desktop software token migration.
        /// </summary>
        public bool IsSuccessDialogForStMigrationVisible
        {
            get
            {
                return _isSuccessDialogForStMigrationVisible;
            }
            set
            {
                _isSuccessDialogForStMigrationVisible = value;
                RaisePropertyChanged(() => IsSuccessDialogForStMigrationVisible);
            }
        }

        private bool _isMaxSoftwareCredentialReachedDuringMigration;
        /// <summary>
        /// Shows that the migration stopped at the software credential limit.
        /// </summary>
        public bool IsMaxSoftwareCredentialReachedDuringMigration
        {
            get
            {
                return _isMaxSoftwareCredentialReachedDuringMigration;
            }
            set
            {
                _isMaxSoftwareCredentialReachedDuringMigration = value;
                RaisePropertyChanged(() => IsMaxSoftwareCredentialReachedDuringMigration);
            }
        }

        private bool _isNoCredentialsMigratedView;
        /// <summary>
        /// Shows the variant of the migration result in which nothing was migrated.
        /// </summary>
        public bool IsNoCredentialsMigratedView
        {
            get
            {
                return _isNoCredentialsMigratedView;
            }
            set
            {
                _isNoCredentialsMigratedView = value;
                RaisePropertyChanged(() => IsNoCredentialsMigratedView);
            }
        }

        private bool _isSetPinDialogVisible;
        /// <summary>
        /// Shows the set-PIN dialog.
        /// </summary>
        public bool IsSetPinDialogVisible
        {
            get
            {
                return _isSetPinDialogVisible;
            }
            set
            {
                _isSetPinDialogVisible = value;
                RaisePropertyChanged(() => IsSetPinDialogVisible);
            }
        }

        private bool _dialogOnFocus;
        /// <summary>
        /// Pulsed to move the focus into the plain dialog.
        /// </summary>
        public bool DialogOnFocus
        {
            get
            {
                return _dialogOnFocus;
            }
            set
            {
                _dialogOnFocus = value;
                RaisePropertyChanged(() => DialogOnFocus);
            }
        }

        private bool _dialogServiceWithActionOnFocus;
        /// <summary>
        /// Pulsed to move the focus into the dialog with an action.
        /// </summary>
        public bool DialogServiceWithActionOnFocus
        {
            get
            {
                return _dialogServiceWithActionOnFocus;
            }
            set
            {
                _dialogServiceWithActionOnFocus = value;
                RaisePropertyChanged(() => DialogServiceWithActionOnFocus);
            }
        }

        private bool _dialogServiceWithNoHeaderOnFocus;
        /// <summary>
        /// Pulsed to move the focus into the dialog without a header.
        /// </summary>
        public bool DialogServiceWithNoHeaderOnFocus
        {
            get
            {
                return _dialogServiceWithNoHeaderOnFocus;
            }
            set
            {
                _dialogServiceWithNoHeaderOnFocus = value;
                RaisePropertyChanged(() => DialogServiceWithNoHeaderOnFocus);
            }
        }

        /// <summary>
        /// Title of the dialog.
        /// </summary>
        public string DialogTitle
        {
            get
            {
                return _dialogTitle;
            }
            set
            {
                _dialogTitle = value;
                RaisePropertyChanged(() => DialogTitle);
            }
        }

        /// <summary>
        /// Text of the dialog.
        /// </summary>
        public string DialogContent
        {
            get
            {
                return _dialogContent;
            }
            set
            {
                _dialogContent = value;
                RaisePropertyChanged(() => DialogContent);
            }
        }

        /// <summary>
        /// Second line of the dialog text.
        /// </summary>
        public string DialogSecondaryContent
        {
            get
            {
                return _dialogSecondaryContent;
            }
            set
            {
                _dialogSecondaryContent = value;
                RaisePropertyChanged(() => DialogSecondaryContent);
            }
        }

        /// <summary>
        /// Text of the dialog's action button.
        /// </summary>
        public string DialogBtnText
        {
            get
            {
                return _dialogBtnText;
            }
            set
            {
                _dialogBtnText = value;
                RaisePropertyChanged(() => DialogBtnText);
            }
        }

        /// <summary>
        /// Text of the dialog's cancel button.
        /// </summary>
        public string DialogCancelBtnText
        {
            get
            {
                return _dialogCancelBtnText;
            }
            set
            {
                _dialogCancelBtnText = value;
                RaisePropertyChanged(() => DialogCancelBtnText);
            }
        }

        /// <summary>
        /// Heading of the migration result dialog.
        /// </summary>
        public string MaxSoftwareCredentialReachedHeading
        {
            get
            {
                return maxSoftwareCredentialReachedHeading;
            }
            set
            {
                maxSoftwareCredentialReachedHeading = value;
                RaisePropertyChanged(() => MaxSoftwareCredentialReachedHeading);
            }
        }

        /// <summary>
        /// Line shown when no credential was migrated.
        /// </summary>
        public string MaxSoftwareCredentialReachedNoCredMigrated
        {
            get
            {
                return maxSoftwareCredentialReachedNoCredMigrated;
            }
            set
            {
                maxSoftwareCredentialReachedNoCredMigrated = value;
                RaisePropertyChanged(() => MaxSoftwareCredentialReachedNoCredMigrated);
            }
        }

        /// <summary>
        /// First part of the migration limit explanation.
        /// </summary>
        public string MaxSoftwareCredentialReachedInforPartA
        {
            get
            {
                return maxSoftwareCredentialReachedInforPartA;
            }
            set
            {
                maxSoftwareCredentialReachedInforPartA = value;
                RaisePropertyChanged(() => MaxSoftwareCredentialReachedInforPartA);
            }
        }

        /// <summary>
        /// Column header of the credential serial numbers.
        /// </summary>
        public string SoftwareCredentialName
        {
            get
            {
                return softwareCredentialName;
            }
            set
            {
                softwareCredentialName = value;
                RaisePropertyChanged(() => SoftwareCredentialName);
            }
        }

        /// <summary>
        /// Column header of the credential names.
        /// </summary>
        public string CredentialNameHeader
        {
            get
            {
                return credentialNameHeader;
            }
            set
            {
                credentialNameHeader = value;
                RaisePropertyChanged(() => CredentialNameHeader);
            }
        }

        /// <summary>
        /// Content of the OK button of the migration result dialog.
        /// </summary>
        public object OkayButtonName
        {
            get
            {
                return okayButtonName;
            }
            set
            {
                okayButtonName = value;
                RaisePropertyChanged(() => OkayButtonName);
            }
        }

        private string _mfaDeletedInCasInfoDialogBtnText;
        /// <summary>
        /// Button text of the dialog telling that credentials were removed on the server.
        /// </summary>
        public string MfaDeletedInCasInfoDialogBtnText
        {
            get
            {
                return _mfaDeletedInCasInfoDialogBtnText;
            }
            set
            {
                _mfaDeletedInCasInfoDialogBtnText = value;
                RaisePropertyChanged(() => MfaDeletedInCasInfoDialogBtnText);
            }
        }

        #endregion

        #region Page state

        /// <summary>
        /// Glyph of the refresh link for push notifications.
        /// </summary>
        public string ClickToRefreshIcon
        {
            get
            {
                return _clickToRefreshIcon;
            }
            set
            {
                _clickToRefreshIcon = value;
                RaisePropertyChanged(() => ClickToRefreshIcon);
            }
        }

        /// <summary>
        /// Text of the refresh link for push notifications.
        /// </summary>
        public string ClickToRefresh
        {
            get
            {
                return _clickToRefresh;
            }
            set
            {
                _clickToRefresh = value;
                RaisePropertyChanged(() => ClickToRefresh);
            }
        }

        private bool _clickToRefreshVisibile;
        /// <summary>
        /// Shows the refresh link for push notifications.
        /// </summary>
        public bool ClickToRefreshVisibile
        {
            get
            {
                return _clickToRefreshVisibile;
            }
            set
            {
                _clickToRefreshVisibile = value;
                RaisePropertyChanged(() => ClickToRefreshVisibile);
            }
        }

        /// <summary>
        /// False while the card controls must not be used.
        /// </summary>
        public bool DisableMFAAuthControls
        {
            get
            {
                return _disableMFAAuthControls;
            }
            set
            {
                _disableMFAAuthControls = value;
                RaisePropertyChanged(() => DisableMFAAuthControls);
            }
        }

        /// <summary>
        /// False while a DS100 firmware upgrade runs.
        /// </summary>
        public bool IsDs100NotPerformingFirmwareUpgrade
        {
            get
            {
                return _isDs100NotPerformingFirmwareUpgrade;
            }
            set
            {
                _isDs100NotPerformingFirmwareUpgrade = value;
                RaisePropertyChanged(() => IsDs100NotPerformingFirmwareUpgrade);
            }
        }

        private bool _showProgress;
        /// <summary>
        /// Shows the progress bar of an import or a reload.
        /// </summary>
        public bool ShowProgress
        {
            get
            {
                return _showProgress;
            }
            set
            {
                _showProgress = value;
                RaisePropertyChanged(() => ShowProgress);
            }
        }

        private int _progress;
        /// <summary>
        /// Percentage shown by the progress bar.
        /// </summary>
        public int Progress
        {
            get
            {
                return _progress;
            }
            set
            {
                _progress = value;
                RaisePropertyChanged(() => Progress);
            }
        }

        /// <summary>
        /// Reports import progress into Progress.
        /// </summary>
        public Progress<int> ProgressProvider { get; set; }

        private bool _isPushNotificationProgress;
        /// <summary>
        /// Shows that a push notification is being fetched or answered.
        /// </summary>
        public bool IsPushNotificationProgress
        {
            get
            {
                return _isPushNotificationProgress;
            }
            set
            {
                _isPushNotificationProgress = value;
                RaisePropertyChanged(() => IsPushNotificationProgress);
            }
        }

        private bool _enableDragDrop = true;
        /// <summary>
        /// Lets the cards be reordered and token files be dropped.
        /// </summary>
        public bool EnableDragDrop
        {
            get
            {
                return _enableDragDrop;
            }
            set
            {
                _enableDragDrop = value;
                RaisePropertyChanged(() => EnableDragDrop);
            }
        }

        private bool _isYubiKey;
        /// <summary>
        /// True when the key under management is a YubiKey.
        /// </summary>
        public bool IsYubiKey
        {
            get
            {
                return _isYubiKey;
            }
            set
            {
                _isYubiKey = value;
                RaisePropertyChanged(() => IsYubiKey);
            }
        }

        private bool _isDs100Launch;
        /// <summary>
        /// True when the page was opened for a DS100.
        /// </summary>
        public bool IsDs100Launch
        {
            get
            {
                return _isDs100Launch;
            }
            set
            {
                _isDs100Launch = value;
                RaisePropertyChanged(() => IsDs100Launch);
            }
        }

        private bool _isNewCredAdded;
        /// <summary>
        /// True while the credential added last is highlighted.
        /// </summary>
        public bool IsNewCredAdded
        {
            get
            {
                return _isNewCredAdded;
            }
            set
            {
                _isNewCredAdded = value;
                RaisePropertyChanged(() => IsNewCredAdded);
            }
        }

        private bool _reset;
        /// <summary>
        /// Pulsed to scroll the card list back to the top.
        /// </summary>
        public bool Reset
        {
            get
            {
                return _reset;
            }
            set
            {
                _reset = value;
                RaisePropertyChanged(() => Reset);
            }
        }

        private bool _isGeneratedAfterHwChangeEvent;
        /// <summary>
        /// True when the cards are rebuilt after a hardware key was inserted or removed.
        /// </summary>
        public bool IsGeneratedAfterHwChangeEvent
        {
            get
            {
                return _isGeneratedAfterHwChangeEvent;
            }
            set
            {
                _isGeneratedAfterHwChangeEvent = value;
                RaisePropertyChanged(() => IsGeneratedAfterHwChangeEvent);
            }
        }

        #endregion

        #region Timers

        private System.Timers.Timer notificationTimer;
        private System.Timers.Timer UniversalTimer;
        private System.Timers.Timer scrollTimer;
        private DispatcherTimer resetTimer;
        private int counter;
        private int _PendingSeconds;
        private int timeRemainingForReset;
        private int isNewCredAddedScrollTime;

        #endregion

        #region Message subscriptions

        private MvxSubscriptionToken _messangerToken;
        private MvxSubscriptionToken _pinManagementMessangerToken;
        private MvxSubscriptionToken _gpoConfigurationChangedToken;
        private MvxSubscriptionToken _windowClosingToken;
        private MvxSubscriptionToken _showProgressBarToken;
        private MvxSubscriptionToken _devicePwdPromptToken;
        private MvxSubscriptionToken _devicePwdSuccessToken;
        private MvxSubscriptionToken _devicePwdCancelToken;
        private MvxSubscriptionToken _infoBtnClickedToken;
        private MvxSubscriptionToken _ds100UpgradeToken;
        private MvxSubscriptionToken _ds100UpgradeFailedToken;
        private MvxSubscriptionToken _exceptionOccuredDuringFidoManagement;
        private MvxSubscriptionToken _exceptionOccuredKeyNotAccess;
        private MvxSubscriptionToken _ds100RebootStartedToken;
        private MvxSubscriptionToken _heightNeedsToBeAdjustedToken;

        #endregion

        #region Commands

        public IMvxCommand SelectionChangedCommand { get; set; }
        public IMvxCommand UnselectedCommand { get; set; }
        public IMvxCommand CloseDialogCommand { get; set; }
        public IMvxCommand CancelButtonCommand { get; set; }
        public IMvxCommand SettingsDialogCommand { get; set; }
        public IMvxCommand GetNotificationfromserverCommand { get; set; }

        private IMvxCommand _closeErrorDialogCommand;
        public IMvxCommand CloseErrorDialogCommand
        {
            get
            {
                return _closeErrorDialogCommand;
            }
            set
            {
                _closeErrorDialogCommand = value;
                RaisePropertyChanged(() => CloseErrorDialogCommand);
            }
        }

        private IMvxCommand _closeStMigrationSuccessDialogCommand;
        public IMvxCommand CloseStMigrationSuccessDialogCommand
        {
            get
            {
                return _closeStMigrationSuccessDialogCommand;
            }
            set
            {
                _closeStMigrationSuccessDialogCommand = value;
                RaisePropertyChanged(() => CloseStMigrationSuccessDialogCommand);
            }
        }

        public IMvxCommand MaxCredentialReachedOkayCommand { get; set; }

        #endregion

        #region Import and notification flags

        private List<string> SDTIDFiles = new List<string>();
        private int _sdtidFileCount;
        private int _tokensImportProcessedCount;
        private bool _isTokenImportStillProcessing;
        private bool _isUserAcceptforOverwriteSoftwareToken;
        private bool _isSoftwareTokenImportIsFromFile;
        private bool _isSoftwareTokenImportIsFromLinkOrMyPage;
        private bool _isSoftwareTokenFileBasedImport;
        private bool _isSoftwareCredentialImportStartedAfterNotification;
        private bool _isUserSIDBasedImportIsInProgress;
        private bool _isDSTMigrationCompleted;
        private bool _isDSTMigrationRequirePassword;
        private bool _isDevicesOrUsernameRemoved;
        private bool _isNotificationStillProcessing;
        private bool _isPushnotificationTimeout;
        private bool _isWindowsHelloNotSet;
        private bool pushNotificationTokenCodeState;

        #endregion

        #region File-based import

        /// <summary>
        /// Bound to the reset-error dialog's OK button; clearing the flag hides that dialog.
        /// </summary>
        private void CloseResetErrorDialog()
        {
            FidoResetManageModel.IsResetFidoError = false;
        }

        /// <summary>
        /// Matches the cards against the authenticators the SDK holds now, into
        /// MfaAuthenticatorModelsList; cards of authenticators the SDK no longer has are left out.
        /// </summary>
        private void GetAuthenticators()
        {
            var uniqueIds = new HashSet<string>(MfaSecurIDService.GetAuthenticators().Select(a => a.UniqueId));
            MfaAuthenticatorModelsList = MfaAuthenticators
                .Where(o => (o.MfaAuthenticator != null && uniqueIds.Contains(o.MfaAuthenticator.UniqueId))
                    || (o.SoftwareTokenAuthenticator != null && uniqueIds.Contains(o.SoftwareTokenAuthenticator.UniqueId)))
                .ToList();
        }

        /// <summary>
        /// Applies the software-token policy to a credential that was on the device before a token
        /// file was imported. Under the one-software-credential policy, once the user agreed to
        /// replace the existing credential, the old one is deleted together with its card and its
        /// place in the stored tile order; otherwise it stays.
        /// </summary>
        private async Task ProcessFileBased(SoftwareTokenSettings policies, Authenticator authenticator, PrivoDorLogContext log)
        {
            if (!policies.IsAllowOnlyOneSoftwareCredentialGPOEnabled() || !_isUserAcceptforOverwriteSoftwareToken)
            {
                log.LogInfo("Existing software token kept after the file import: " + authenticator.UniqueId);
                return;
            }

            MfaStatus deleteStatus = await MfaSecurIDService.DeleteAuthenticator(authenticator);
            if (deleteStatus != MfaStatus.Success)
            {
                log.LogError("Replaced software token could not be deleted: " + deleteStatus);
                return;
            }

            log.LogInfo("Deleted the software token replaced by the file import: " + authenticator.UniqueId);
            MfaAuthenticatorModel replacedCard = MfaAuthenticators.FirstOrDefault(o => o.SoftwareTokenAuthenticator != null && o.SoftwareTokenAuthenticator.UniqueId == authenticator.UniqueId);
            if (replacedCard != null)
            {
                MfaAuthenticators.Remove(replacedCard);
            }
            DeleteEntryFromTheStorage(authenticator.UniqueId);
        }

        #endregion
    }
}
