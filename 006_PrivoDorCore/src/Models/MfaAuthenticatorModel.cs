/*
 * Holds the display and command state for one authenticator card in a WPF view, and exposes it to
 * bindings through INotifyPropertyChanged. The constructor creates three sub-models (elevated
 * privileges, Ds100 and FIDO), then wires commands and then fills labels, so that later steps can
 * write into the sub-models. LoadBindingsForCommands assigns MvvmCross commands both on this model
 * and on the FIDO and Ds100 sub-models, and most of them route a button press back to a method of
 * this class. RemoveReferenceToAllCommands later sets those command slots to null, and the
 * finalizer calls it together with RemoveReferencesToStrings.
 */
using ModernWpf.Controls;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using Newtonsoft.Json;
using EVREREN.SecurID;
using PrivoDor.Core.Lang;
using PrivoDor.Core.Singleton_Instances;
using PrivoDor.Logging;
using PrivoDor.Policies;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Security;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace PrivoDor.Core.Models
{
    public partial class MfaAuthenticatorModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body. The logger and messenger therefore
        /// exist before any sub-model or command is created, and the MvvmCross IoC container must
        /// already be set up and hold an IMvxMessenger when this object is constructed.
        /// </summary>
        private IPrivoDorLogger _logger = new PrivoDorLoggerFactory().GetLogger();
        private IMvxMessenger _messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
        private bool _isVisibleToUser = true;
        private string _friendlyName = string.Empty;
        /// <summary>
        /// Starts true, so the name field is read-only until something switches it.
        /// </summary>
        private bool _isReadyOnly = true;

        public MfaAuthenticatorModel()
        {
            // These three sub-models must be created before the two calls below, because
            // LoadBindingsForCommands and LoadBindingsForStrings write commands and labels into
            // FidoAuthenticatorModel and Ds100AuthenticatorModel.
            ElevatedPrevilegesModel = new ElevatedPrevilegesModel();
            Ds100AuthenticatorModel = new Ds100AuthenticatorModel();
            FidoAuthenticatorModel = new FidoAuthenticatorModel();
            LoadBindingsForCommands();
            LoadBindingsForStrings();
        }

        private bool _isMfaAuthenticatorVisible;
        private bool _isFidoAuthenticatorVisible;
        private bool _isSoftwareTokenVisible;

        private string _authenticatorAutomationName;
        private string _authenticatorCounter;
        private string _infoButtonAutomationName;
        private string _editNameButtonAutomationName;
        private string _doneEditNameButtonAutomationName;
        private string _deleteButtonAutomationName;
        private int _pinMinLength;
        private string _copiedToolTipText;
        private bool _isToolTipVisible;
        private bool _IsShowingNextTokenCode;

        private bool _friendlyNameButtonVisibility;

        /// <summary>
        /// The flags in this block that start true (info button, non-edit name view, next-code
        /// button) set the card's initial look, in which the read-only name and its buttons are
        /// shown before any edit begins.
        /// </summary>
        private bool _securIDAuthTokenInfoButtonVisibility = true;

        private IMvxCommand _editFriendlyNameBtnCommand;
        private IMvxCommand _doneButtonCommand;
        private IMvxCommand _cancelEditButtonCommand;

        private bool _doneFriendlyNameButtonVisibility;

        private bool _cancelFriendlyNameButtonVisibility;

        private bool _isNonEditViewForFriendlyNameVisible = true;

        private bool _isNextTokenCodeBtnEnabled = true;

        private int _otpRemainingTime;

        private string _tokencode;

        private bool _deleteVisibility;

        private bool isTokenCopyAnimation = false;
        private ICommand _tokencodeClickedForCopy;

        private bool _popUpVisible;

        /// <summary>
        /// Starts true while _isTokencodeLockVisible below starts false, so before any toggle the
        /// card shows the unlock state.
        /// </summary>
        private bool _isTokencodeUnlockVisible = true;

        private bool _isTokencodeLockVisible;

        private IMvxCommand _viewTokenCodeCommand;

        private string _viewTokencode;

        private bool _isOpen;

        private string _tokenSerialNumber;

        private string __tenantAlias;

        private string _tokenExpirationDate;
        private string _deviceName;

        private double _tokenInfoPopupHeight;

        private string _copyIcon;
        private string _editIcon;
        private string _doneIcon;
        private string _deleteIcon;
        private string _tokenInfoIcon;
        private string _NextTokenCodeBtnIcon;
        /// <summary>
        /// char.ConvertFromUtf32 turns the code point into a string; 60846 is below 65536, so the
        /// result is a single char rather than a surrogate pair.
        /// </summary>
        private string _closeIcon = char.ConvertFromUtf32(60846);

        private string _securIDPushNotificationText;

        private bool _securIDPushNotificationSignLabelVisibility;

        private string _securIDFedRampTextLabel;

        private bool _securIDFedRampTextLabelVisibility;

        private string _securIDFedRampCodeLabel;

        private bool _securIDFedRampCodeLabelVisibility;

        private ObservableCollection<PushNotificationSelectionData> _securIDFedRampConfirmCodesList;

        private bool _securIDFedRampConfirmCodesListVisibility;

        private PushNotificationSelectionData _securIDFedRampselectedConfirmCode;

        /// <summary>
        /// Until assigned, this holds the enum's zero value, not "no method".
        /// </summary>
        private AuthChallengeConfirmationMethod _securIDFedRampConfirmationMethod;

        private string _securIDFedRampInputCode;

        private bool _securIDFedRampInputCodeVisibility;

        private int _securIDFedRampInputCodeLength;

        private string _securIDPushNotificationDeviceLabel;

        private bool _securIDPushNotificationDeviceLabelVisibility;

        private string _securIDPushNotificationDateLabel;

        private string _securIDPushNotificationOrgIdLabel;

        private string _securIDPushNotificationEmailIdLabel;

        private string _securIDFedRampConfirmCodeLabel;

        private bool _securIDPushNotificationDateLabelVisibility;

        private bool _securIDPushNotificationDenyButtonVisibility;

        private bool _securIDPushNotificationUseBiometricButtonVisibility;

        private bool _securIDPushNotificationApproveButtonVisibility;

        private bool _securIDApproveButtonEnabled;

        private bool _IsEmailIDVisible;

        private IMvxCommand _pushNotificationDeny;
        private IMvxCommand _pushNotificationApprove;
        private IMvxCommand _pushNotificationUseBiometric;

        /// <summary>
        /// Stays null until a PIN is stored; code that reads it must allow for null.
        /// </summary>
        private SecureString _protectedPin = null;

        private bool _isEditViewForFriendlyNameVisible;

        private bool _isInfoPopUpVisible;

        private bool _bringInfoBtnToFocus;

        private IMvxCommand<object> _deleteButtonClicked;

        private bool _isReEnterPinVisible;

        private string _ReEnterPinBtnText;

        private string _nextTokenToolTip;

        private IMvxCommand _enterPressedByUserDuringMfaNameChangeCommand;

        private string _casCredentialCloudIcon;
        private string _casPushNotificationDeviceIcon;
        private string _casPushNotificationDateTimeIcon;
        private string _casPushNotificationOrgIdIcon;

        private string _casPushNotificationEmailIdIcon;
        private string _casPushNotificationDenyButtonText;
        private string _casPushNotificationApproveButtonText;
        private string _casPushNotificationBiometricsButtonText;

        private string _securIDFedRampInputLabel;

        private string _securIDFedRampInputCodeTag;

        private IMvxCommand<object> _loadTokenInformation;
        private IMvxCommand _onNextTokenCodeCommand;
        private IMvxCommand _onReEnterPinCommand;

        /// <summary>
        /// Because this and the other public fields here are plain fields, writing to them raises
        /// no PropertyChanged, so bound controls never see the change.
        /// </summary>
        public bool IsReEnterPinBtnClicked = false;
        private IMvxCommand _loadStInfoBtnCommand;

        private bool _isDialogOpened;
        private double _maxHeightOfIndividualScroll;

        private bool isEnterCodeTextBoxFocusable = false;
        private bool _isNewCredentialFocus = false;
        private IMvxCommand _tokenInformationClose;

        private bool _isTimerChanged = false;
        private int _remainingTimeOfOtp;

        public bool IsDs100WaitingForReboot = false;
        public bool IsUserCancelledUpgradeOperation = false;
        private EVREREN.SecurID.Hardware.HardwareAccessibility hardwareAccessibility;
        private ElevatedPrevilegesModel _elevatedPrevilegesModel;
        private Ds100AuthenticatorModel _ds100AuthenticatorModel;
        private FidoAuthenticatorModel _fidoAuthenticatorModel;

        private bool _isManagePinVisible;
        private bool _isFidoVisible;
        private bool _isResetDialogVisible;
        private bool _isError;
        private bool _isMultipleTokensDetected;

        private string _pinRetries = string.Empty;
        private string _fidopin = string.Empty;
        private string _fidooldPin = string.Empty;
        private string _fidonewPin = string.Empty;
        /// <summary>
        /// These are the starting bounds for the FIDO PIN length, 4 and 63 characters, held as
        /// fields rather than constants.
        /// </summary>
        private int minFidoPinLength = 4;
        private int maxFidoPinLength = 63;
        private string _minPinlengthErrorMessage = string.Empty;
        private string _result = string.Empty;
        private string _resetDialogText = string.Empty;
        private string _multipleKeysText = string.Empty;
        private string _dialogContent = string.Empty;
        private string _dialogBtnText = string.Empty;
        private bool _isDs100NotPerformingFirmwareUpgrade = true;

        private string _backBtnAutomationName;
        private bool _isKeyResetRequired;
        private bool _isPwdFocused;
        private bool _isOkButtonFocus;
        private bool _isDs100ManageFirmwareGridVisible;
        private IMvxCommand _fidoDs100UserHelpLoad;
        private CancellationTokenSource _cancelTokenForUpdateFirmware;

        private CancellationTokenSource cancellationTokenSource;
        public bool IsRemoveReinsertSuccess = false;
        private bool IsBackOrCloseBtnClickedForSetPin = false;

        /// <summary>
        /// Defaults to an empty string rather than null, so comparisons against it need no null
        /// check.
        /// </summary>
        public string UniqueIdOfSoftToken { get; set; } = string.Empty;

        private int _PendingSeconds;
        /// <summary>
        /// DispatcherTimer raises Tick on the dispatcher thread it was created on, so tick handlers
        /// can touch bound properties without marshalling.
        /// </summary>
        private DispatcherTimer resetKeyTimer;
        private DispatcherTimer _stTimer;
        private int _stTimerCount = 0;
        private IMvxCommand _stSubmitButtonCommand;
        private IMvxCommand _enterPressedByUserDuringSubmitStPinCommand;

        private string _stfriendlyName;
        private bool _isSTFriendlyNameEditVisible;
        private bool _isSTFriendlyNameNonEditVisible;
        private bool _stfriendlyNameButtonVisibility;
        private bool _stDoneEditButtonClickedVisibility;
        private IMvxCommand _steditFriendlyNameBtnCommand;
        private IMvxCommand _stdoneButtonCommand;
        private bool _isStFriendlyNameTextBoxInFocus;
        private IMvxCommand _enterPressedByUserDuringStNameChangeCommand;
        private bool _stDeleteButtonVisibility;
        private bool _isDialogServiceWithActionVisible;
        private string _dialogCancelBtnText;
        private string _dialogTitle;
        private IMvxCommand _sTDeleteButtonClicked;
        private bool _setThirtySecondTimer = false;
        private int _stRemainingOtpTime;

        private int _stTimerRemainingOtpTime;

        private bool _stIsTimerChanged = false;

        private TokenMetadata tokenMetadata;

        private string stReEnterPinBtnContent;

        private string _stTokencodeType;

        private bool _stIsTokencodeTypeVisible;

        private bool _isStPinErrorToolTipEnabled;

        private bool _isSTPinLock;

        private SecureString _stEnterPIN;
        private IMvxCommand _stEnterPinLostFocusCommand;

        private bool _isUserClickedSubmitBtn = false;
        private string _submitButtonName;
        private bool _isStPinUnlock;

        private bool isCopyAnimation = false;
        private IMvxCommand _stTokenCodeCopyCommand;

        private string _stTokencode;

        private string _stCopyDisplayText;

        private bool _isEnterDevicePasswordDialogVisible;

        private bool _isPwdProtectedViewForPinless;

        private IMvxCommand _viewStTokencodeCommand;
        private string _viewStTokencodeBtnContent;

        private string _warningMessageIcon;

        private bool _isTokenExpiryNotificationVisible;

        /// <summary>
        /// The resource string is read once, when the object is created, so the field keeps that
        /// text until something assigns it again, even if the UI culture changes later.
        /// </summary>
        private string _tokenExpiryMessageText = Resources.TokenExpiryMessageText;

        private bool _isTokenRenewalURLVisible;
        private string _tokenExpiredInfo;
        private IMvxCommand _renewalURLCommand;
        private string _tokenExpiredOrTag;
        private string _tokenExpirationInformation;
        private string _tokenExpirationDescription;
        private string _renewalURL;
        private bool _isExpiryViewDetailsDialogVisible;
        private string _tokenBeingExpiredNotifImage;

        private bool _tokenNotificationExpirationVisible;
        private string _tokenExpirationViewDetailsBtnContent;

        /// <summary>
        /// Thickness takes left, top, right and bottom, so the details dialog is pushed 30 units
        /// down with no other margin.
        /// </summary>
        Thickness _marginForExpiryViewDetailsDialog = new Thickness(0, 30, 0, 0);
        private IMvxCommand _tokenExpiryViewDetailsBtnCommand;

        #region Methods        
        /// <summary>
        /// Called from the constructor. Calling it again replaces every command here with a new
        /// instance, and after RemoveReferenceToAllCommands it is the way to wire the commands
        /// back. Several commands share one target: the change-PIN success OK, change-PIN back and
        /// PIN-blocked OK buttons all call GoBackToFidoChangePinPanel, and both set-PIN Enter
        /// commands call UserPressedEnterDuringSetFidoPin.
        /// </summary>
        public void LoadBindingsForCommands()
        {
            // Wrapping the method group in an Action<object> behaves the same as the lambdas used
            // on the other lines.
            DeleteButtonClicked = new MvxCommand<object>(new System.Action<object>(UpdateMfaDeleteDialog));
            // LoadTokenInformation and LoadStInfoBtnCommand both pass their parameter on to
            // LoadStTokenInfo, so either binding opens the same token information.
            LoadTokenInformation = new MvxCommand<object>(obj => LoadStTokenInfo(obj));
            // This line of code is used to implement the command for the next ST code button
            OnNextTokenCodeCommand = new MvxCommand(() => DisplayNextTokenCodeClicked());
            OnReEnterPinCommand = new MvxCommand(() => OnReEnterPinClicked());
            LoadStInfoBtnCommand = new MvxCommand<object>(obj => LoadStTokenInfo(obj));
            TokenInformationClose = new MvxCommand(() => TokenInformationCloseMethod());
            // From here on the commands live on the FIDO and Ds100 sub-models but run methods of
            // this class, so those sub-models hold delegates that reference this instance until
            // the slots are cleared.
            FidoAuthenticatorModel.ManageAccountCommand = new MvxCommand(() => ChangeVisibilityOfManageAccount());
            FidoAuthenticatorModel.SetFidoPinEditBtnCommand = new MvxCommand(() => GotoEditSetFidoPinPanel());
            FidoAuthenticatorModel.ChangeFidoPinEditBtnCommand = new MvxCommand(() => GotoEditChangeFidoPinPanel());
            FidoAuthenticatorModel.ChangeFidoPinSuccessfulOkBtnCommand = new MvxCommand(() => GoBackToFidoChangePinPanel());
            FidoAuthenticatorModel.SetFidoPinSuccessfulOkBtnCommand = new MvxCommand(() => GoBackToFidoPinPanel());
            FidoAuthenticatorModel.ResetKeyGotoEditBtnCommand = new MvxCommand(() => GotoEditResetKeyPanel());
            FidoAuthenticatorModel.ResetSuccessFullOkBtnCommand = new MvxCommand(() => FidoResetSuccessOrNot());
            FidoAuthenticatorModel.FidoSetPinBtnCommand = new MvxCommand(() => SetFidoPin());
            FidoAuthenticatorModel.FidoChangePinSubmitBtnCommand = new MvxCommand(() => ChangeFidoPin());
            FidoAuthenticatorModel.SetFidoPinBackBtnCommand = new MvxCommand(() => GoBackToFidoPinPanel());
            FidoAuthenticatorModel.ChangeFidoPinBackBtnCommand = new MvxCommand(() => GoBackToFidoChangePinPanel());
            FidoAuthenticatorModel.CancelManageCommand = new MvxCommand(() => GoBackToManageHomeView());
            FidoAuthenticatorModel.BackToFidoInfoFromResetCommand = new MvxCommand(() => GoBackToFidoFromReset());
            FidoAuthenticatorModel.FidoInformationManageCommand = new MvxCommand(() => ChangeVisibilityOfFidoInfo());
            FidoAuthenticatorModel.OtpManageManagementCommand = new MvxCommand(() => ChangeVisibilityOfManageOtp());
            FidoAuthenticatorModel.ResetBtnSubmitCommand = new MvxCommand(() => PollForReinsertOfKey());
            FidoAuthenticatorModel.PinAuthBlockedOkBtnCommand = new MvxCommand(() => GoBackToFidoChangePinPanel());
            FidoAuthenticatorModel.ManageFirmwareBtnCommand = new MvxCommand(() => ShowFirmwareManagementPanel());
            Ds100AuthenticatorModel.DeleteDs100CredConfirmCommand = new MvxCommand(() => DeleteDs100Credential());
            Ds100AuthenticatorModel.ChangeOtpPinBtnCommand = new MvxCommand(() => OpenRespectiveTenantMyPage());
            Ds100AuthenticatorModel.UpdateFirmwareBtnCommand = new MvxCommand(() => UpdateFirmwareVersion());
            Ds100AuthenticatorModel.CancelClickedDuringUpdateFirmware = new MvxCommand(() => CancelUpdatingOfFirmware());
            FidoDs100UserHelpLoad = new MvxCommand(() => LoadLocalUserHelpForFidoOrDs100());
            FidoAuthenticatorModel.EnterPressedByUserFidoEnterPinCommand = new MvxCommand(() => UserPressedEnterDuringSetFidoPin());
            FidoAuthenticatorModel.EnterPressedByUserConfirmFidoPinCommand = new MvxCommand(() => UserPressedEnterDuringSetFidoPin());
            FidoAuthenticatorModel.EnterPressedByUserFidoChangeCurrentPinCommand = new MvxCommand(() => UserPressedEnterDuringChangeFidoPin());
            FidoAuthenticatorModel.EnterPressedByUserFidoChangeNewPinCommand = new MvxCommand(() => UserPressedEnterDuringChangeFidoPin());
            FidoAuthenticatorModel.EnterPressedByUserFidoChangeConfirmNewPinCommand = new MvxCommand(() => UserPressedEnterDuringChangeFidoPin());
            // MvxCommand<IMvxCommand> casts the bound command parameter to IMvxCommand before it
            // calls the handler, so the view must pass an IMvxCommand or null.
            StSubmitButtonCommand = new MvxCommand<IMvxCommand>(OnSTSubmitButtonClick);
            // The Enter key runs the same handler as the submit button, so both take one path.
            EnterPressedByUserDuringSubmitStPinCommand = new MvxCommand<IMvxCommand>(OnSTSubmitButtonClick);
            // Enter in the cloud card's name editor runs whatever its Done button runs; that
            // command is assigned by the view model after this.
            EnterPressedByUserDuringMfaNameChangeCommand = new MvxCommand(() => DoneButtonCommand?.Execute(null));
            STDeleteButtonClicked = new MvxCommand<object>(obj => SoftTokenDeletePopupDisplay(obj));
            StEnterPinLostFocusCommand = new MvxCommand(() => ValidateStEnterFidoPin());
            ViewStTokencodeCommand = new MvxCommand(() => ShowDevicePwdPromptForPinless());
            // Like the soft token submit command, this one casts its parameter to IMvxCommand.
            RenewalURLCommand = new MvxCommand<IMvxCommand>(OnRenewalURLClick);
            TokenExpiryViewDetailsBtnCommand = new MvxCommand<object>(obj => ShowExpiryViewDetailsDialog(obj));
        }

        /// <summary>
        /// The automation names "Authenticator", "Info", "Edit Name" and "Back" are literal
        /// strings, so they stay the same in every language, while the others come from Resources
        /// and follow the resource culture at the time of this call.
        /// </summary>
        public void LoadBindingsForStrings()
        {
            AuthenticatorAutomationName = "Authenticator";
            InfoButtonAutomationName = "Info";
            FidoAuthenticatorModel.CloseButtonAutomationName = Resources.Close_Btn_Text;
            EditNameButtonAutomationName = "Edit Name";
            DoneEditNameButtonAutomationName = Resources.Ds100OtpSuccessBtnText;
            DeleteButtonAutomationName = Resources.Delete_Btn_Text;
            BackBtnAutomationName = "Back";
            FidoAuthenticatorModel.ManageFirmwareBtnContent = Resources.ManageFirmwareBtnContent;
            // The label gets " :" appended here, so the resource text itself holds no colon.
            FidoAuthenticatorModel.FidoPinBlockedStatus = Resources.OnyxFidoPinLabel + " :";
            FidoAuthenticatorModel.FidoPinBlockedStatusValue = Resources.FidoPinBlockedStatusDisplay;
            ViewStTokencodeBtnContent = Resources.ViewStTokencodeBtnContent;
            TokenExpiredOrTag = Resources.OrTagMessage;
            TokenExpirationViewDetailsBtnContent = Resources.AmOtpCredExpireNotifyViewDetailsBtnText;

            #region CloudAuthenticationMethod - 08/10/2022 

            // Each code point becomes a one-character string, which the bound icon controls
            // display.
            CasCredentialCloudIcon = char.ConvertFromUtf32(0xE753);
            CasPushNotificationDeviceIcon = char.ConvertFromUtf32(0xEDE3);
            CasPushNotificationDateTimeIcon = char.ConvertFromUtf32(0xEC92);
            CasPushNotificationOrgIdIcon = char.ConvertFromUtf32(0xE774);
            CasPushNotificationEmailIdIcon = char.ConvertFromUtf32(0xE77B);
            // Image paths are relative and use backslashes, so they are resolved against the
            // application's own location.
            WarningMessageIcon = @"\images\SoftToken-Expired-Warning.png";
            TokenBeingExpiredNotifImage = @"\images\SoftToken-Expired-Notify.png";
            StReEnterPinBtnContent = Resources.ReEnterPinBtnText;
            CasPushNotificationDenyButtonText = Resources.PushNotificationRejectBtnText;
            CasPushNotificationApproveButtonText = Resources.PushNotificationApproveBtnText;
            CasPushNotificationBiometricsButtonText = Resources.PushNotificationUseBioBtnText;
            SecurIDFedRampInputLabel = Resources.SecurIDFedRampInputText_Label;
            SecurIDFedRampInputCodeTag = Resources.PushNotificationEnterCodeLabelText;
            SecurIDFedRampConfirmCodeLabel = Resources.SecurIDFedRampChoiceText_Label;
            #endregion

            // The window height is copied once, when this method runs, and it is not updated if
            // the window is later resized unless something sets it again.
            MaxHeightOfIndividualScroll = SingletonAmOtpAuthPwdToken.Instance.CurrentWindowHeight;
        }

        /// <summary>
        /// This method is used to clear all the commands which are bind to properties in the MfaAuthenticatorModel.
        /// Note: Make sure that it will clear everything.
        /// </summary>
        public void RemoveReferenceToAllCommands()
        {
            DeleteButtonClicked = null;
            LoadTokenInformation = null;
            OnNextTokenCodeCommand = null;
            OnReEnterPinCommand = null;
            LoadStInfoBtnCommand = null;
            TokenInformationClose = null;
            FidoAuthenticatorModel.ManageAccountCommand = null;
            FidoAuthenticatorModel.SetFidoPinEditBtnCommand = null;
            FidoAuthenticatorModel.ChangeFidoPinEditBtnCommand = null;
            FidoAuthenticatorModel.ChangeFidoPinSuccessfulOkBtnCommand = null;
            FidoAuthenticatorModel.SetFidoPinSuccessfulOkBtnCommand = null;
            FidoAuthenticatorModel.ResetKeyGotoEditBtnCommand = null;
            FidoAuthenticatorModel.ResetSuccessFullOkBtnCommand = null;
            FidoAuthenticatorModel.FidoSetPinBtnCommand = null;
            FidoAuthenticatorModel.FidoChangePinSubmitBtnCommand = null;
            FidoAuthenticatorModel.SetFidoPinBackBtnCommand = null;
            FidoAuthenticatorModel.ChangeFidoPinBackBtnCommand = null;
            FidoAuthenticatorModel.CancelManageCommand = null;
            FidoAuthenticatorModel.FidoInformationManageCommand = null;
            FidoAuthenticatorModel.OtpManageManagementCommand = null;
            FidoAuthenticatorModel.ResetBtnSubmitCommand = null;
            FidoAuthenticatorModel.PinAuthBlockedOkBtnCommand = null;
            FidoAuthenticatorModel.ManageFirmwareBtnCommand = null;
            // CloseDeleteCredWarningPrompt and the Ds100 progress Done commands further down are
            // also cleared, although LoadBindingsForCommands does not assign them.
            Ds100AuthenticatorModel.CloseDeleteCredWarningPrompt = null;
            Ds100AuthenticatorModel.DeleteDs100CredConfirmCommand = null;
            Ds100AuthenticatorModel.ChangeOtpPinBtnCommand = null;
            Ds100AuthenticatorModel.UpdateFirmwareBtnCommand = null;
            Ds100AuthenticatorModel.CancelClickedDuringUpdateFirmware = null;
            FidoDs100UserHelpLoad = null;
            FidoAuthenticatorModel.EnterPressedByUserFidoEnterPinCommand = null;
            FidoAuthenticatorModel.EnterPressedByUserConfirmFidoPinCommand = null;
            FidoAuthenticatorModel.EnterPressedByUserFidoChangeCurrentPinCommand = null;
            FidoAuthenticatorModel.EnterPressedByUserFidoChangeNewPinCommand = null;
            FidoAuthenticatorModel.EnterPressedByUserFidoChangeConfirmNewPinCommand = null;
            StSubmitButtonCommand = null;
            EnterPressedByUserDuringSubmitStPinCommand = null;
            STDeleteButtonClicked = null;
            StEnterPinLostFocusCommand = null;
            ViewStTokencodeCommand = null;

            RenewalURLCommand = null;
            TokenExpiryViewDetailsBtnCommand= null;

            // The commands from here on (friendly-name editing, view code, push approve and deny,
            // soft token name and copy) are not assigned in LoadBindingsForCommands, yet they are
            // cleared here as well.
            EditFriendlyNameBtnCommand = null;
            DoneButtonCommand = null;
            CancelEditButtonCommand = null;
            ViewTokenCodeCommand = null;
            PushNotificationDeny = null;
            PushNotificationApprove = null;
            PushNotificationUseBiometric = null;
            // Once this is null, Enter in the name editor no longer reaches DoneButtonCommand,
            // even if DoneButtonCommand is set again later.
            EnterPressedByUserDuringMfaNameChangeCommand = null;
            Ds100AuthenticatorModel.UpdateProgressCompleteDoneCommand = null;
            Ds100AuthenticatorModel.UpdateProgressFailedDoneCommand = null;
            Ds100AuthenticatorModel.UpdateProgressCancelledDoneCommand = null;

            STEditFriendlyNameBtnCommand = null;
            STDoneButtonCommand = null;
            EnterPressedByUserDuringStNameChangeCommand = null;
            StTokenCodeCopyCommand = null;
            FidoAuthenticatorModel.BackToFidoInfoFromResetCommand = null;
        }
        #endregion

        /// <summary>
        /// These are public fields that start empty, so reads before any assignment get an empty
        /// string, not null.
        /// </summary>
        public string _existingFriendlyName = string.Empty;
        public string _oldSTFriendlyName = string.Empty;

        /// <summary>
        /// The soft token name field also starts read-only, and the submit button starts enabled.
        /// </summary>
        private bool _isSTReadOnly = true;
        /// <summary>
        /// Like _tokenExpiryMessageText, this heading is taken from Resources once, when the object
        /// is created.
        /// </summary>
        private string _stEnterNewPinTag = Resources.EnterPinHeading;
        private string _errorStPinToolTipText = string.Empty;
        private bool _stShowWaterMark = true;
        private bool _isSubmitButtonEnabled = true;

        /// <summary>
        /// The finalizer runs only when the garbage collector collects this object, on the
        /// finalizer thread rather than the WPF dispatcher thread. It reaches into the sub-models,
        /// so it depends on them still being assigned. This model's own handlers are detached
        /// first, so its setters notify none of them on that thread.
        /// </summary>
        ~MfaAuthenticatorModel()
        {
            PropertyChanged = null;
            // Any exception thrown here, for example by a sub-model that is null, goes unhandled
            // on the finalizer thread, and an unhandled exception there ends the process.
            RemoveReferenceToAllCommands();
            RemoveReferencesToStrings();
        }
    }
}
