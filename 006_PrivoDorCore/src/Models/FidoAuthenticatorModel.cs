/*
 * Holds the bindable state for a screen that shows a FIDO hardware key's details and lets the user
 * set, change or reset its PIN, and checks the typed PINs as the user goes. Every property stores
 * a value and raises PropertyChanged under its own name, so a bound view refreshes when code
 * writes to it. The SecureString PIN properties are the only ones whose setters do more: each
 * setter calls a field-specific "changed" method that resets that field's error tooltip and
 * watermark, then recomputes whether the submit button is enabled. Five lost-focus commands,
 * created in the constructor, run the stricter per-field checks for minimum length and for
 * matching. All validation works on plain strings taken from the SecureString fields, with 4 and
 * 63 as the length limits.
 */
using System;
using System.ComponentModel;
using System.Security;
using PrivoDor.Core.Lang;
using PrivoDor.Core.Utilities;
using MvvmCross.Commands;
using ModernWpf.Controls;
using PrivoDor.Logging;

namespace PrivoDor.Core.Models
{
    /// <summary>
    /// View-model for one FIDO authenticator. It implements INotifyPropertyChanged so bindings see
    /// property writes. Except for the five lost-focus commands, nothing in this class assigns a
    /// command. Only the tooltip, watermark and submit-enabled properties are written by its own
    /// methods. Every other property is plain storage that outside code fills in.
    /// </summary>
    public class FidoAuthenticatorModel : INotifyPropertyChanged, IDisposable
    {
        #region Private Variables

        /// <summary>
        /// Backing fields for the public properties below, in the same order. Each is read and
        /// written only through its property, except the SecureString PIN fields, which the
        /// validation methods read directly.
        /// </summary>
        private bool _isInitialViewOfFidoVisible;
        private string _hardwareKeyName;
        private bool _isFido2InfoVisible;
        private string _serialNumberLabel;
        private string _serialNumber;
        private string _serialNumberFullName;
        private bool _isSerialNumberToolTipVisible;
        private bool _isFidoU2fInfoVisible;
        private bool _isPinManagementVisible;
        private string _fidoPinStatusLabel;
        private string _fidoPinStatus;
        private bool _isBatteryAndOtpStatusVisible;
        private string _otpCredentialStatusLabel;
        private string _otpCredentialStatus;
        private string _firmwareVersionLabel;
        private string _firmwareVersion;
        private string _batteryStatusLabel;
        private string _batteryStatus;
        private string _fidoU2fManageText;
        private bool _isFidoU2fManageTextVisible;
        /// <summary>
        /// Starts as an empty string rather than null, so a binding reads "" before any value is
        /// assigned.
        /// </summary>
        private string _fidoU2fManageExtendedText=string.Empty;
        private string _manageAccountBtnContent;
        /// <summary>
        /// Like every IMvxCommand field except the five lost-focus ones, this stays null until
        /// outside code sets the matching property; LoadAllCommands does not touch it.
        /// </summary>
        private IMvxCommand _manageAccountCommand;
        private bool _isManageAuthenticatorEnabled;
        private bool _isManagePinVisible;
        private string _fidoAuthenticatorNameDuringEdit;
        /// <summary>
        /// Starts as an empty string, so the automation name is never null before it is first
        /// assigned.
        /// </summary>
        private string _fidoDS100ImageAutomationName = string.Empty;
        /// <summary>
        /// Starts true, and nothing in this class writes it again. A view bound to it sees "not in
        /// progress" until outside code changes it.
        /// </summary>
        private bool _isUpdateFirmwareNotInProgress = true;
        private string _closeButtonAutomationName;
        private IMvxCommand _cancelManageCommand;
        private string _ds100CancelManageBtn;
        private string _fidoImagePath;
        private bool _isNonDS100ButtonViewVisible;
        private string _fidoInformationBtnContent;
        private bool _isDS100ButtonViewVisible;
        private IMvxCommand _fidoInformationManageCommand;
        private bool _isFidoInfoVisible;
        private string _manageOtpBtnContent;
        private IMvxCommand _otpManageManagementCommand;
        private bool _isOtpManagementVisible;
        private string _manageFirmwareBtnContent;
        private IMvxCommand _manageFirmwareBtnCommand;
        private bool _isManageFirmwareVisible;
        private bool _isFidoInformationVisible;
        private bool _isFidoPinNotSetVisible;
        private string _fidoPinNotSetTextInManage;
        private string _fidoPinNotSetTextInManageValue;
        /// <summary>
        /// Starts true, as do _isFidoKeyNotBlockedStatusVisible, _isChangePinBtnEnabled,
        /// _isUpdateFirmwareNotInProgress and _isResetKeyEnabled. Every other bool field starts
        /// false, as C# defaults it.
        /// </summary>
        private bool _isPinNotBlocked = true;
        private string _setFidoPinBtnContent;
        private IMvxCommand _setFidoPinEditBtnCommand;
        private bool _isFidoKeyNotBlockedStatusVisible = true;
        private bool _isFidoPinSetVisible;
        private string _fidoPinSetTextInManage;
        private string _fidoPinSetTextInManageValue;
        private bool _isFidoKeyBlockedStatusVisible;
        private string _fidoPinBlockedStatus;
        private string _fidoPinBlockedStatusValue;
        private bool _isChangePinBtnEnabled = true;
        private string _changeFidoPinBtnContent;
        private IMvxCommand _changeFidoPinEditBtnCommand;
        private bool _isResetPanelVisibleForFido2;
        private string _fidoKeyResetTextInManage;
        private string _fidoResetTextInManageContent;
        private string _resetKeyBtnContent;
        private IMvxCommand _resetKeyGotoEditBtnCommand;

        /// <summary>
        /// Fields from here to _setFidoPinContent back the set-PIN flow: the success dialog, the
        /// two PIN entry boxes with their tooltips and watermarks, and the submit button state.
        /// </summary>
        private bool _isPinNotSupportedToken;
        private bool _isSetFidoPinSuccessful;
        private string _dialogTitleForSetPin;
        private string _dialogBtnTextForSetPin;
        private string _dialogContentForSetPin;
        private bool _isOkButtonFocus;
        private IMvxCommand _setFidoPinSuccessfulOkBtnCommand;
        private bool _isEditSetFidoPinPanelVisible;
        private string _setFidoPinHeaderText;
        private string _enterFidoSetPinTag;
        /// <summary>
        /// Backing field for EnterFidoSetPIN. ValidateEnterFidoPin, EnterFidoPinChanged,
        /// ConfirmFidoSetPINChanged, ValidateConfirmFidoPin and IsFidoSetPinButtonEnabled all read
        /// it directly and treat null as an empty PIN.
        /// </summary>
        private SecureString _enterFidoPin;
        /// <summary>
        /// Has no access modifier, so C# makes it private like its neighbours.
        /// </summary>
        IMvxCommand _fidoEnterPinLostFocusCommand;
        private IMvxCommand _enterPressedByUserFidoEnterPinCommand;
        private bool _showEnterFidoSetPinWaterMark;
        private string _fidoEnterPinErrorToolTipText;
        private bool _isFidoEnterPinErrorToolTipEnabled;
        private string _confirmFidoSetPinTag;
        /// <summary>
        /// Backing field for ConfirmFidoSetPIN. It is compared with _enterFidoPin as plain strings,
        /// both while typing and on lost focus.
        /// </summary>
        private SecureString _confirmFidoSetPIN;
        private IMvxCommand _confirmFidoPinLostFocusCommand;
        private IMvxCommand _enterPressedByUserConfirmFidoPinCommand;
        private string _fidoConfirmPinErrorToolTipText;
        private bool _isFidoConfirmPinErrorToolTipEnabled;
        private string _errorTextInSetPin;
        private bool _errorIsVisibleInSetPin;
        private string _backBtnContent;
        private IMvxCommand _setFidoPinBackBtnCommand;
        private string _setFidoPinSubmitBtnContent;
        private IMvxCommand _fidoSetPinBtnCommand;
        private bool _isFidoSetPinBtnEnabled;
        private bool _showConfirmFidoSetPinWaterMark;
        private string _setFidoPinContent;


        /// <summary>
        /// Fields from here to _isFidoChangePinBtnEnabled back the change-PIN flow: current, new
        /// and confirm-new entry boxes, the blocked-PIN dialog, and the submit button state.
        /// </summary>
        private bool _changeFidoPinManageVisible;
        private bool _isChangeFidoPinSuccessful;
        private string _dialogTitleForChangePin;
        private string _dialogBtnTextForChangePin;
        private string _dialogContentForChangePin;
        private IMvxCommand _changeFidoPinSuccessfulOkBtnCommand;
        private bool _isPinAuthOrKeyBlocked;
        private IMvxCommand _pinAuthBlockedOkBtnCommand;
        private string _changeFidoPinEditHeaderText;
        private string _changeFidoPinEditContent;
        private string _changeFidoCurrentPinTag;
        /// <summary>
        /// Backing field for ChangeFidoCurrentPin. Only its length is checked here. It is never
        /// compared with the new PIN.
        /// </summary>
        private SecureString _changeFidoCurrentPin;
        private IMvxCommand _fidoCurrentPinLostFocusCommand;
        private IMvxCommand _enterPressedByUserFidoChangeCurrentPinCommand;
        /// <summary>
        /// Starts as an empty string, unlike the other tooltip text fields, which start null until
        /// their first change or validation.
        /// </summary>
        private string _fidoCurrentPinErrorToolTipText = string.Empty;
        private bool _showFidoCurrentPinWatermark;
        private bool _isFidoCurrentPinErrorToolTipEnabled;
        private string _changeFidoNewPinTag;
        /// <summary>
        /// Backing field for ChangeFidoNewPin. The confirm-new checks and
        /// IsFidoChangePinButtonEnabled compare it with _changeFidoConfirmNewPin.
        /// </summary>
        private SecureString _changeFidoNewPin;
        private IMvxCommand _fidoNewPinLostFocusCommand;
        private IMvxCommand _enterPressedByUserFidoChangeNewPinCommand;
        private bool _showFidoNewPinWatermark;
        private string _fidoNewPinErrorToolTipText;
        private bool _isFidoNewPinErrorToolTipEnabled;
        private string _changeFidoConfirmNewPinTag;
        /// <summary>
        /// Backing field for ChangeFidoConfirmNewPin. It must equal _changeFidoNewPin exactly,
        /// character for character, for the change-PIN button to enable.
        /// </summary>
        private SecureString _changeFidoConfirmNewPin;
        private IMvxCommand _fidoConfirmNewPinLostFocusCommand;
        private IMvxCommand _enterPressedByUserFidoChangeConfirmNewPinCommand;
        private bool _showFidoConfirmNewPinWatermark;
        private string _fidoConfirmNewPinErrorToolTipText;
        private bool _isFidoConfirmNewPinErrorToolTipEnabled;
        private string _errorTextInChangePin;
        private bool _errorIsVisibleInChangePin;
        private IMvxCommand _changeFidoPinBackBtnCommand;
        private string _changeFidoPinSubmitBtnContent;
        private IMvxCommand _fidoChangePinSubmitBtnCommand;
        private bool _isFidoChangePinBtnEnabled;

        /// <summary>
        /// Fields from here to _isResetKeyEnabled back the reset flow: its success dialog, the
        /// remove-reinsert and touch-key dialogs, and the reset edit panel.
        /// </summary>
        private bool _isResetSuccessful;
        private string _dialogTitleForReset;
        private string _dialogBtnTextForReset;
        /// <summary>
        /// Starts as an empty string, so the reset dialog content is never null before it is
        /// assigned.
        /// </summary>
        private string _dialogContentForReset=string.Empty;
        private IMvxCommand _resetSuccessFullOkBtnCommand;
        private string _resetKeyMessageContent;
        private bool _isRemoveReinsertDialogVisible;
        private bool _isTouchKeyDialogVisible;
        private bool _resetEditViewVisible;
        private string _resetEditPanelHeaderText;
        private string _resetKeyInfoSubHeadingText;
        private string _resetKeyInfoSecondaryText;
        private string _resetCancelBtnContent;
        private bool _isCancelBtnEnabled;
        private IMvxCommand _backToFidoInfoFromResetCommand;
        private string _resetSubmitBtnContent;
        private IMvxCommand _resetBtnSubmitCommand;
        /// <summary>
        /// Starts true, so reset is enabled until outside code clears it.
        /// </summary>
        private bool _isResetKeyEnabled = true;

        /// <summary>
        /// Each instance gets its own logger from a new factory when the object is constructed.
        /// </summary>
        private IPrivoDorLogger _logger = new PrivoDorLoggerFactory().GetLogger();
        /// <summary>
        /// Shortest PIN accepted. Both the lost-focus checks and the two button-enabled checks
        /// compare against it, and most messages format it into the min-length text.
        /// </summary>
        int minFidoPinLength = 4;
        /// <summary>
        /// Longest PIN accepted. Only IsFidoSetPinButtonEnabled and IsFidoChangePinButtonEnabled
        /// use it. A 64-character PIN gets no tooltip, but its submit button stays disabled.
        /// </summary>
        int maxFidoPinLength = 63;
        /// <summary>
        /// Scratch field shared by all validators. Each one reformats it just before use, so
        /// whatever value it held before never reaches the UI.
        /// </summary>
        private string _minPinlengthErrorMessage = string.Empty;
        #endregion
        #region Constructor
        /// <summary>
        /// Builds the lost-focus commands so they exist before any view binds to them. All PIN
        /// fields start null, which every validator treats as empty input.
        /// </summary>
        public FidoAuthenticatorModel()
        {
            LoadAllCommands();
            LoadAllStrings();
        }

        /// <summary>
        /// Finalizer. It drops all PropertyChanged subscribers and then calls the two
        /// reference-clearing helpers.
        /// </summary>
        ~FidoAuthenticatorModel()
        {
            // Setting the event to null lets any OnPropertyChanged call made after this point skip
            // raising the event.
            PropertyChanged = null;
            RemoveReferencesToCommands();
            RemoveReferencesToStrings();
        }

        #endregion

        #region public variables

        /// <summary>
        /// Each property in this region follows the same pattern. The getter returns the backing
        /// field. The setter stores the value and raises PropertyChanged even when the value is
        /// unchanged, so every write refreshes bindings.
        /// </summary>
        public bool IsInitialViewOfFidoVisible
        {
            get
            {
                return _isInitialViewOfFidoVisible;
            }
            set
            {
                _isInitialViewOfFidoVisible = value;
                // The name passed is a string literal. Renaming the property without updating this
                // literal stops bound views from seeing changes.
                OnPropertyChanged("IsInitialViewOfFidoVisible");
            }
        }

        /// <summary>
        /// Stored as given. No method in this class reads it, so it only reaches the UI through
        /// binding.
        /// </summary>
        public string HardwareKeyName
        {
            get
            {
                return _hardwareKeyName;
            }
            set
            {
                _hardwareKeyName = value;
                OnPropertyChanged("HardwareKeyName");
            }
        }
        /// <summary>
        /// A visibility flag that nothing in this class reads or writes after construction. Outside
        /// code decides when it shows.
        /// </summary>
        public bool IsFido2InfoVisible
        {
            get
            {
                return _isFido2InfoVisible;
            }
            set
            {
                _isFido2InfoVisible = value;
                OnPropertyChanged("IsFido2InfoVisible");
            }
        }
        /// <summary>
        /// Label and value pairs like this one and SerialNumber hold display text only. No
        /// formatting or checking happens here.
        /// </summary>
        public string SerialNumberLabel
        {
            get
            {
                return _serialNumberLabel;
            }
            set
            {

                _serialNumberLabel = value;
                OnPropertyChanged("SerialNumberLabel");
            }
        }
        public string SerialNumber
        {
            get
            {
                return _serialNumber;
            }
            set
            {

                _serialNumber = value;
                OnPropertyChanged("SerialNumber");
            }
        }
        /// <summary>
        /// Holds the serial number in full, separate from SerialNumber; this class never derives
        /// one from the other.
        /// </summary>
        public string SerialNumberFullName
        {
            get
            {
                return _serialNumberFullName;
            }
            set
            {

                _serialNumberFullName = value;
                OnPropertyChanged("SerialNumberFullName");
            }
        }
        /// <summary>
        /// Stored as given. Nothing here ties it to the length of SerialNumber or
        /// SerialNumberFullName.
        /// </summary>
        public bool IsSerialNumberToolTipVisible
        {
            get
            {
                return _isSerialNumberToolTipVisible;
            }
            set
            {
                _isSerialNumberToolTipVisible = value;
                OnPropertyChanged("IsSerialNumberToolTipVisible");
            }
        }
        public bool IsFidoU2fInfoVisible
        {
            get
            {
                return _isFidoU2fInfoVisible;
            }
            set
            {
                _isFidoU2fInfoVisible = value;
                OnPropertyChanged("IsFidoU2fInfoVisible");
            }
        }
        /// <summary>
        /// Like the other section-visibility flags, this is plain storage. Setting it does not
        /// change any PIN field or button state.
        /// </summary>
        public bool IsPinManagementVisible
        {
            get
            {
                return _isPinManagementVisible;
            }
            set
            {

                _isPinManagementVisible = value;
                OnPropertyChanged("IsPinManagementVisible");
            }
        }
        public string FidoPinStatusLabel
        {
            get
            {
                return _fidoPinStatusLabel;
            }
            set
            {

                _fidoPinStatusLabel = value;
                OnPropertyChanged("FidoPinStatusLabel");
            }
        }
        public string FidoPinStatus
        {
            get
            {
                return _fidoPinStatus;
            }
            set
            {

                _fidoPinStatus = value;
                OnPropertyChanged("FidoPinStatus");
            }
        }
        /// <summary>
        /// Controls one flag for both the battery and OTP rows; the two status strings below are
        /// stored separately.
        /// </summary>
        public bool IsBatteryAndOtpStatusVisible
        {
            get
            {
                return _isBatteryAndOtpStatusVisible;
            }
            set
            {

                _isBatteryAndOtpStatusVisible = value;
                OnPropertyChanged("IsBatteryAndOtpStatusVisible");
            }
        }
        public string OtpCredentialStatusLabel
        {
            get
            {
                return _otpCredentialStatusLabel;
            }
            set
            {

                _otpCredentialStatusLabel = value;
                OnPropertyChanged("OtpCredentialStatusLabel");
            }
        }
        public string OtpCredentialStatus
        {
            get
            {
                return _otpCredentialStatus;
            }
            set
            {

                _otpCredentialStatus = value;
                OnPropertyChanged("OtpCredentialStatus");
            }
        }
        public string FirmwareVersionLabel
        {
            get
            {
                return _firmwareVersionLabel;
            }
            set
            {

                _firmwareVersionLabel = value;
                OnPropertyChanged("FirmwareVersionLabel");
            }
        }
        public string FirmwareVersion
        {
            get
            {
                return _firmwareVersion;
            }
            set
            {

                _firmwareVersion = value;
                OnPropertyChanged("FirmwareVersion");
            }
        }
        public string BatteryStatusLabel
        {
            get
            {
                return _batteryStatusLabel;
            }
            set
            {

                _batteryStatusLabel = value;
                OnPropertyChanged("BatteryStatusLabel");
            }
        }
        public string BatteryStatus
        {
            get
            {
                return _batteryStatus;
            }
            set
            {

                _batteryStatus = value;
                OnPropertyChanged("BatteryStatus");
            }
        }
        /// <summary>
        /// The two FIDO U2F manage texts are independent strings. FidoU2fManageExtendedText reads
        /// "" before it is first set, while this one reads null.
        /// </summary>
        public string FidoU2fManageText
        {
            get
            {
                return _fidoU2fManageText;
            }
            set
            {

                _fidoU2fManageText = value;
                OnPropertyChanged("FidoU2fManageText");
            }
        }
        public bool IsFidoU2fManageTextVisible
        {
            get
            {
                return _isFidoU2fManageTextVisible;
            }
            set
            {

                _isFidoU2fManageTextVisible = value;
                OnPropertyChanged("IsFidoU2fManageTextVisible");
            }
        }
        public string FidoU2fManageExtendedText
        {
            get
            {
                return _fidoU2fManageExtendedText;
            }
            set
            {

                _fidoU2fManageExtendedText = value;
                OnPropertyChanged("FidoU2fManageExtendedText");
            }
        }

        /// <summary>
        /// Button caption and command are stored apart. Binding the caption does not create or
        /// change the command.
        /// </summary>
        public string ManageAccountBtnContent
        {
            get
            {
                return _manageAccountBtnContent;
            }
            set
            {
                _manageAccountBtnContent = value;
                OnPropertyChanged("ManageAccountBtnContent");
            }
        }
        /// <summary>
        /// Never assigned by this class, so a button bound to it does nothing until outside code
        /// sets a command.
        /// </summary>
        public IMvxCommand ManageAccountCommand
        {
            get
            {
                return _manageAccountCommand;
            }
            set
            {
                _manageAccountCommand = value;
                OnPropertyChanged("ManageAccountCommand");
            }
        }
        /// <summary>
        /// Stored as given. No PIN check in this class reads or writes it.
        /// </summary>
        public bool IsManageAuthenticatorEnabled
        {
            get
            {
                return _isManageAuthenticatorEnabled;
            }
            set
            {
                _isManageAuthenticatorEnabled = value;
                OnPropertyChanged("IsManageAuthenticatorEnabled");
            }
        }
        public bool IsManagePinVisible
        {
            get
            {
                return _isManagePinVisible;
            }
            set
            {
                _isManagePinVisible = value;
                OnPropertyChanged("IsManagePinVisible");
            }
        }
        public string FidoDS100ImageAutomationName
        {
            get
            {
                return _fidoDS100ImageAutomationName;
            }
            set
            {

                _fidoDS100ImageAutomationName = value;
                OnPropertyChanged("FidoDS100ImageAutomationName");
            }
        }
        /// <summary>
        /// Holds the name typed during an edit, separate from HardwareKeyName. Nothing here copies
        /// one into the other.
        /// </summary>
        public string FidoAuthenticatorNameDuringEdit
        {
            get
            {
                return _fidoAuthenticatorNameDuringEdit;
            }
            set
            {
                _fidoAuthenticatorNameDuringEdit = value;
                OnPropertyChanged("FidoAuthenticatorNameDuringEdit");
            }
        }
        /// <summary>
        /// Starts true through its backing field. Any enabling or disabling of controls that
        /// depends on it happens in bindings, not here.
        /// </summary>
        public bool IsUpdateFirmwareNotInProgress
        {
            get
            {
                return _isUpdateFirmwareNotInProgress;
            }
            set
            {
                _isUpdateFirmwareNotInProgress = value;
                OnPropertyChanged("IsUpdateFirmwareNotInProgress");
            }
        }

        public string CloseButtonAutomationName
        {
            get
            {
                return _closeButtonAutomationName;
            }
            set
            {

                _closeButtonAutomationName = value;
                OnPropertyChanged("CloseButtonAutomationName");
            }
        }
        /// <summary>
        /// Like ManageAccountCommand, this is not created here and stays null until assigned.
        /// </summary>
        public IMvxCommand CancelManageCommand
        {
            get
            {
                return _cancelManageCommand;
            }
            set
            {
                _cancelManageCommand = value;
                OnPropertyChanged("CancelManageCommand");
            }
        }
        public string Ds100CancelManageBtn
        {
            get
            {
                return _ds100CancelManageBtn;
            }
            set
            {

                _ds100CancelManageBtn = value;
                OnPropertyChanged("Ds100CancelManageBtn");
            }
        }
        /// <summary>
        /// Stores the image path string as given. Nothing here checks that the path exists.
        /// </summary>
        public string FidoImagePath
        {
            get
            {
                return _fidoImagePath;
            }
            set
            {

                _fidoImagePath = value;
                OnPropertyChanged("FidoImagePath");
            }
        }
        /// <summary>
        /// This flag and IsDS100ButtonViewVisible are set independently. Nothing here keeps them
        /// mutually exclusive.
        /// </summary>
        public bool IsNonDS100ButtonViewVisible
        {
            get
            {
                return _isNonDS100ButtonViewVisible;
            }
            set
            {

                _isNonDS100ButtonViewVisible = value;
                OnPropertyChanged("IsNonDS100ButtonViewVisible");
            }
        }
        public string FidoInformationBtnContent
        {
            get
            {
                return _fidoInformationBtnContent;
            }
            set
            {

                _fidoInformationBtnContent = value;
                OnPropertyChanged("FidoInformationBtnContent");
            }
        }
        public bool IsDS100ButtonViewVisible
        {
            get
            {
                return _isDS100ButtonViewVisible;
            }
            set
            {

                _isDS100ButtonViewVisible = value;
                OnPropertyChanged("IsDS100ButtonViewVisible");
            }
        }
        /// <summary>
        /// Stays null unless outside code assigns it, like the OTP and firmware manage commands
        /// below.
        /// </summary>
        public IMvxCommand FidoInformationManageCommand
        {
            get
            {
                return _fidoInformationManageCommand;
            }
            set
            {
                _fidoInformationManageCommand = value;
                OnPropertyChanged("FidoInformationManageCommand");
            }
        }
        public bool IsFidoInfoVisible
        {
            get
            {
                return _isFidoInfoVisible;
            }
            set
            {
                _isFidoInfoVisible = value;
                OnPropertyChanged("IsFidoInfoVisible");
            }
        }
        public string ManageOtpBtnContent
        {
            get
            {
                return _manageOtpBtnContent;
            }
            set
            {

                _manageOtpBtnContent = value;
                OnPropertyChanged("ManageOtpBtnContent");
            }
        }
        public IMvxCommand OtpManageManagementCommand
        {
            get
            {
                return _otpManageManagementCommand;
            }
            set
            {
                _otpManageManagementCommand = value;
                OnPropertyChanged("OtpManageManagementCommand");
            }
        }
        public bool IsOtpManagementVisible
        {
            get
            {
                return _isOtpManagementVisible;
            }
            set
            {
                _isOtpManagementVisible = value;
                OnPropertyChanged("IsOtpManagementVisible");
            }
        }
        public string ManageFirmwareBtnContent
        {
            get
            {
                return _manageFirmwareBtnContent;
            }
            set
            {

                _manageFirmwareBtnContent = value;
                OnPropertyChanged("ManageFirmwareBtnContent");
            }
        }
        public IMvxCommand ManageFirmwareBtnCommand
        {
            get
            {
                return _manageFirmwareBtnCommand;
            }
            set
            {
                _manageFirmwareBtnCommand = value;
                OnPropertyChanged("ManageFirmwareBtnCommand");
            }
        }
        public bool IsManageFirmwareVisible
        {
            get
            {
                return _isManageFirmwareVisible;
            }
            set
            {
                _isManageFirmwareVisible = value;
                OnPropertyChanged("IsManageFirmwareVisible");
            }
        }

        /// <summary>
        /// This and the other FIDO information visibility flags are pure storage; the validators
        /// never consult them.
        /// </summary>
        public bool IsFidoInformationVisible
        {
            get
            {
                return _isFidoInformationVisible;
            }
            set
            {

                _isFidoInformationVisible = value;
                OnPropertyChanged("IsFidoInformationVisible");
            }
        }
        /// <summary>
        /// The PIN-not-set and PIN-set flags are independent booleans. Outside code has to keep
        /// them consistent.
        /// </summary>
        public bool IsFidoPinNotSetVisible
        {
            get
            {
                return _isFidoPinNotSetVisible;
            }
            set
            {

                _isFidoPinNotSetVisible = value;
                OnPropertyChanged("IsFidoPinNotSetVisible");
            }
        }
        public string FidoPinNotSetTextInManage
        {
            get
            {
                return _fidoPinNotSetTextInManage;
            }
            set
            {

                _fidoPinNotSetTextInManage = value;
                OnPropertyChanged("FidoPinNotSetTextInManage");
            }
        }
        public string FidoPinNotSetTextInManageValue
        {
            get
            {
                return _fidoPinNotSetTextInManageValue;
            }
            set
            {

                _fidoPinNotSetTextInManageValue = value;
                OnPropertyChanged("FidoPinNotSetTextInManageValue");
            }
        }
        /// <summary>
        /// Starts true. No method here sets it to false, even when a PIN-blocked dialog flag is
        /// raised.
        /// </summary>
        public bool IsPinNotBlocked
        {
            get
            {
                return _isPinNotBlocked;
            }
            set
            {

                _isPinNotBlocked = value;
                OnPropertyChanged("IsPinNotBlocked");
            }
        }
        public string SetFidoPinBtnContent
        {
            get
            {
                return _setFidoPinBtnContent;
            }
            set
            {

                _setFidoPinBtnContent = value;
                OnPropertyChanged("SetFidoPinBtnContent");
            }
        }
        /// <summary>
        /// Not created by LoadAllCommands. It stays null until outside code supplies it.
        /// </summary>
        public IMvxCommand SetFidoPinEditBtnCommand
        {
            get
            {
                return _setFidoPinEditBtnCommand;
            }
            set
            {
                _setFidoPinEditBtnCommand = value;
                OnPropertyChanged("SetFidoPinEditBtnCommand");
            }
        }
        /// <summary>
        /// Starts true while its blocked counterpart starts false. They are separate fields, so
        /// both could be true at once if outside code sets them that way.
        /// </summary>
        public bool IsFidoKeyNotBlockedStatusVisible
        {
            get
            {
                return _isFidoKeyNotBlockedStatusVisible;
            }
            set
            {

                _isFidoKeyNotBlockedStatusVisible = value;
                OnPropertyChanged("IsFidoKeyNotBlockedStatusVisible");
            }
        }
        public bool IsFidoPinSetVisible
        {
            get
            {
                return _isFidoPinSetVisible;
            }
            set
            {

                _isFidoPinSetVisible = value;
                OnPropertyChanged("IsFidoPinSetVisible");
            }
        }
        public string FidoPinSetTextInManage
        {
            get
            {
                return _fidoPinSetTextInManage;
            }
            set
            {

                _fidoPinSetTextInManage = value;
                OnPropertyChanged("FidoPinSetTextInManage");
            }
        }
        public string FidoPinSetTextInManageValue
        {
            get
            {
                return _fidoPinSetTextInManageValue;
            }
            set
            {

                _fidoPinSetTextInManageValue = value;
                OnPropertyChanged("FidoPinSetTextInManageValue");
            }
        }
        public bool IsFidoKeyBlockedStatusVisible
        {
            get
            {
                return _isFidoKeyBlockedStatusVisible;
            }
            set
            {

                _isFidoKeyBlockedStatusVisible = value;
                OnPropertyChanged("IsFidoKeyBlockedStatusVisible");
            }
        }
        public string FidoPinBlockedStatus
        {
            get
            {
                return _fidoPinBlockedStatus;
            }
            set
            {
                _fidoPinBlockedStatus = value;
                OnPropertyChanged("FidoPinBlockedStatus");
            }
        }
        public string FidoPinBlockedStatusValue
        {
            get
            {
                return _fidoPinBlockedStatusValue;
            }
            set
            {
                _fidoPinBlockedStatusValue = value;
                OnPropertyChanged("FidoPinBlockedStatusValue");
            }
        }
        /// <summary>
        /// Starts true and is not recomputed by the change-PIN validators. Those write
        /// IsFidoChangePinBtnEnabled instead.
        /// </summary>
        public bool IsChangePinBtnEnabled
        {
            get
            {
                return _isChangePinBtnEnabled;
            }
            set
            {
                _isChangePinBtnEnabled = value;
                OnPropertyChanged("IsChangePinBtnEnabled");
            }
        }
        public string ChangeFidoPinBtnContent
        {
            get
            {
                return _changeFidoPinBtnContent;
            }
            set
            {

                _changeFidoPinBtnContent = value;
                OnPropertyChanged("ChangeFidoPinBtnContent");
            }
        }
        public IMvxCommand ChangeFidoPinEditBtnCommand
        {
            get
            {
                return _changeFidoPinEditBtnCommand;
            }
            set
            {
                _changeFidoPinEditBtnCommand = value;
                OnPropertyChanged("ChangeFidoPinEditBtnCommand");
            }
        }
        /// <summary>
        /// Stored as given. The reset flow's other flags do not depend on it here.
        /// </summary>
        public bool IsResetPanelVisibleForFido2
        {
            get
            {
                return _isResetPanelVisibleForFido2;
            }
            set
            {
                _isResetPanelVisibleForFido2 = value;
                OnPropertyChanged("IsResetPanelVisibleForFido2");
            }
        }
        public string FidoKeyResetTextInManage
        {
            get
            {
                return _fidoKeyResetTextInManage;
            }
            set
            {

                _fidoKeyResetTextInManage = value;
                OnPropertyChanged("FidoKeyResetTextInManage");
            }
        }
        public string FidoResetTextInManageContent
        {
            get
            {
                return _fidoResetTextInManageContent;
            }
            set
            {

                _fidoResetTextInManageContent = value;
                OnPropertyChanged("FidoResetTextInManageContent");
            }
        }
        public string ResetKeyBtnContent
        {
            get
            {
                return _resetKeyBtnContent;
            }
            set
            {

                _resetKeyBtnContent = value;
                OnPropertyChanged("ResetKeyBtnContent");
            }
        }
        public IMvxCommand ResetKeyGotoEditBtnCommand
        {
            get
            {
                return _resetKeyGotoEditBtnCommand;
            }
            set
            {
                _resetKeyGotoEditBtnCommand = value;
                OnPropertyChanged("ResetKeyGotoEditBtnCommand");
            }
        }
        /// <summary>
        /// Stored as given. The PIN validators run whether it is true or false.
        /// </summary>
        public bool IsPinNotSupportedToken
        {
            get
            {
                return _isPinNotSupportedToken;
            }
            set
            {
                _isPinNotSupportedToken = value;
                OnPropertyChanged("IsPinNotSupportedToken");
            }
        }
        /// <summary>
        /// Success dialog state for set-PIN. Nothing here sets it, so outside code drives the
        /// dialog after a submit.
        /// </summary>
        public bool IsSetFidoPinSuccessful
        {
            get
            {
                return _isSetFidoPinSuccessful;
            }
            set
            {

                _isSetFidoPinSuccessful = value;
                OnPropertyChanged("IsSetFidoPinSuccessful");
            }
        }
        public string DialogTitleForSetPin
        {
            get
            {
                return _dialogTitleForSetPin;
            }
            set
            {

                _dialogTitleForSetPin = value;
                OnPropertyChanged("DialogTitleForSetPin");
            }
        }
        public string DialogBtnTextForSetPin
        {
            get
            {
                return _dialogBtnTextForSetPin;
            }
            set
            {

                _dialogBtnTextForSetPin = value;
                OnPropertyChanged("DialogBtnTextForSetPin");
            }
        }
        public string DialogContentForSetPin
        {
            get
            {
                return _dialogContentForSetPin;
            }
            set
            {
                _dialogContentForSetPin = value;
                OnPropertyChanged("DialogContentForSetPin");
            }
        }
        /// <summary>
        /// Stored as given. Outside code is expected to set it when a dialog opens.
        /// </summary>
        public bool IsOkButtonFocus
        {
            get
            {
                return _isOkButtonFocus;
            }
            set
            {
                _isOkButtonFocus = value;
                OnPropertyChanged("IsOkButtonFocus");
            }
        }
        public IMvxCommand SetFidoPinSuccessfulOkBtnCommand
        {
            get
            {
                return _setFidoPinSuccessfulOkBtnCommand;
            }
            set
            {
                _setFidoPinSuccessfulOkBtnCommand = value;
                OnPropertyChanged("SetFidoPinSuccessfulOkBtnCommand");
            }
        }
        /// <summary>
        /// Panel visibility for set-PIN. Hiding it does not clear the entered PINs or their
        /// tooltips.
        /// </summary>
        public bool IsEditSetFidoPinPanelVisible
        {
            get
            {
                return _isEditSetFidoPinPanelVisible;
            }
            set
            {

                _isEditSetFidoPinPanelVisible = value;
                OnPropertyChanged("IsEditSetFidoPinPanelVisible");
            }
        }
        public string SetFidoPinHeaderText
        {
            get
            {
                return _setFidoPinHeaderText;
            }
            set
            {

                _setFidoPinHeaderText = value;
                OnPropertyChanged("SetFidoPinHeaderText");
            }
        }
        public string EnterFidoSetPinTag
        {
            get
            {
                return _enterFidoSetPinTag;
            }
            set
            {

                _enterFidoSetPinTag = value;
                OnPropertyChanged("EnterFidoSetPinTag");
            }
        }

        /// <summary>
        /// Entry box for the new PIN in the set-PIN flow. Writing it runs the "changed" logic for
        /// this field and then re-evaluates the submit button.
        /// </summary>
        public SecureString EnterFidoSetPIN
        {
            get
            {
                return _enterFidoPin;
            }
            set
            {
                // Stores the reference as given; null is allowed and is treated as an empty PIN by
                // every reader.
                _enterFidoPin = value;
                OnPropertyChanged("EnterFidoSetPIN");
                // Runs before the button check so the tooltip and watermark are updated first. It
                // also re-validates the confirm box against the new entry.
                EnterFidoPinChanged();
                IsFidoSetPinButtonEnabled();
            }
        }


        /// <summary>
        /// Created in LoadAllCommands to run ValidateEnterFidoPin, the stricter min-length check
        /// that does not run while the user types.
        /// </summary>
        public IMvxCommand FidoEnterPinLostFocusCommand
        {
            get { return _fidoEnterPinLostFocusCommand; }
            set { _fidoEnterPinLostFocusCommand = value;
                OnPropertyChanged("FidoEnterPinLostFocusCommand");
            }
        }
        /// <summary>
        /// Not created here. It stays null unless outside code assigns it.
        /// </summary>
        public IMvxCommand EnterPressedByUserFidoEnterPinCommand
        {
            get
            {
                return _enterPressedByUserFidoEnterPinCommand;
            }
            set
            {

                _enterPressedByUserFidoEnterPinCommand = value;
                OnPropertyChanged("EnterPressedByUserFidoEnterPinCommand");
            }
        }
        /// <summary>
        /// Written by EnterFidoPinChanged: true when the entry is null or empty, false otherwise.
        /// </summary>
        public bool ShowEnterFidoSetPinWaterMark
        {
            get
            {
                return _showEnterFidoSetPinWaterMark;
            }
            set
            {
                _showEnterFidoSetPinWaterMark = value;
                OnPropertyChanged("ShowEnterFidoSetPinWaterMark");
            }
        }
        /// <summary>
        /// Written as empty on every keystroke by EnterFidoPinChanged, and set to the min-length
        /// message only by ValidateEnterFidoPin.
        /// </summary>
        public string FidoEnterPinErrorToolTipText
        {
            get
            {
                return _fidoEnterPinErrorToolTipText;
            }
            set
            {
                _fidoEnterPinErrorToolTipText = value;
                OnPropertyChanged("FidoEnterPinErrorToolTipText");
            }
        }
        public bool IsFidoEnterPinErrorToolTipEnabled
        {
            get
            {
                return _isFidoEnterPinErrorToolTipEnabled;
            }
            set
            {
                _isFidoEnterPinErrorToolTipEnabled = value;
                OnPropertyChanged("IsFidoEnterPinErrorToolTipEnabled");
            }
        }
        public string ConfirmFidoSetPinTag
        {
            get
            {
                return _confirmFidoSetPinTag;
            }
            set
            {

                _confirmFidoSetPinTag = value;
                OnPropertyChanged("ConfirmFidoSetPinTag");
            }
        }
        /// <summary>
        /// Confirm box for the set-PIN flow. Writing it runs the live mismatch check, then the
        /// submit-button check.
        /// </summary>
        public SecureString ConfirmFidoSetPIN
        {
            get
            {
                return _confirmFidoSetPIN;
            }
            set
            {

                _confirmFidoSetPIN = value;
                OnPropertyChanged("ConfirmFidoSetPIN");
                // Runs before IsFidoSetPinButtonEnabled, like the entry box setter, so tooltip
                // state settles before the enabled flag is raised.
                ConfirmFidoSetPINChanged();
                IsFidoSetPinButtonEnabled();
            }
        }

        /// <summary>
        /// Created in LoadAllCommands to run ValidateConfirmFidoPin when the confirm box loses
        /// focus.
        /// </summary>
        public IMvxCommand ConfirmFidoPinLostFocusCommand
        {
            get { return _confirmFidoPinLostFocusCommand; }
            set { _confirmFidoPinLostFocusCommand = value;
                OnPropertyChanged("ConfirmFidoPinLostFocusCommand");
            }
        }
        public IMvxCommand EnterPressedByUserConfirmFidoPinCommand
        {
            get
            {
                return _enterPressedByUserConfirmFidoPinCommand;
            }
            set
            {
                _enterPressedByUserConfirmFidoPinCommand = value;
                OnPropertyChanged("EnterPressedByUserConfirmFidoPinCommand");
            }
        }
        /// <summary>
        /// Set by ConfirmFidoSetPINChanged and by ValidateConfirmFidoPin. It holds either the
        /// mismatch text, the min-length text, or "".
        /// </summary>
        public string FidoConfirmPinErrorToolTipText
        {
            get
            {
                return _fidoConfirmPinErrorToolTipText;
            }
            set
            {
                _fidoConfirmPinErrorToolTipText = value;
                OnPropertyChanged("FidoConfirmPinErrorToolTipText");
            }
        }
        public bool IsFidoConfirmPinErrorToolTipEnabled
        {
            get
            {
                return _isFidoConfirmPinErrorToolTipEnabled;
            }
            set
            {
                _isFidoConfirmPinErrorToolTipEnabled = value;
                OnPropertyChanged("IsFidoConfirmPinErrorToolTipEnabled");
            }
        }

        /// <summary>
        /// Error text for the whole set-PIN panel. Nothing in this class writes it, so it is
        /// separate from the per-field tooltips.
        /// </summary>
        public string ErrorTextInSetPin
        {
            get
            {
                return _errorTextInSetPin;
            }
            set
            {

                _errorTextInSetPin = value;
                OnPropertyChanged("ErrorTextInSetPin");
            }
        }

        public bool ErrorIsVisibleInSetPin
        {
            get
            {
                return _errorIsVisibleInSetPin;
            }
            set
            {

                _errorIsVisibleInSetPin = value;
                OnPropertyChanged("ErrorIsVisibleInSetPin");
            }
        }
        public string BackBtnContent
        {
            get
            {
                return _backBtnContent;
            }
            set
            {

                _backBtnContent = value;
                OnPropertyChanged("BackBtnContent");
            }
        }
        public IMvxCommand SetFidoPinBackBtnCommand
        {
            get
            {
                return _setFidoPinBackBtnCommand;
            }
            set
            {
                _setFidoPinBackBtnCommand = value;
                OnPropertyChanged("SetFidoPinBackBtnCommand");
            }
        }
        public string SetFidoPinSubmitBtnContent
        {
            get
            {
                return _setFidoPinSubmitBtnContent;
            }
            set
            {

                _setFidoPinSubmitBtnContent = value;
                OnPropertyChanged("SetFidoPinSubmitBtnContent");
            }
        }
        public IMvxCommand FidoSetPinBtnCommand
        {
            get
            {
                return _fidoSetPinBtnCommand;
            }
            set
            {
                _fidoSetPinBtnCommand = value;
                OnPropertyChanged("FidoSetPinBtnCommand");
            }
        }
        /// <summary>
        /// Written only by IsFidoSetPinButtonEnabled, which runs after each write to either set-PIN
        /// box.
        /// </summary>
        public bool IsFidoSetPinBtnEnabled
        {
            get
            {
                return _isFidoSetPinBtnEnabled;
            }
            set
            {

                _isFidoSetPinBtnEnabled = value;
                OnPropertyChanged("IsFidoSetPinBtnEnabled");
            }
        }
        /// <summary>
        /// Written by ConfirmFidoSetPINChanged and ValidateConfirmFidoPin. Only the first of these
        /// sets it back to true when the box is emptied.
        /// </summary>
        public bool ShowConfirmFidoSetPinWaterMark
        {
            get
            {
                return _showConfirmFidoSetPinWaterMark;
            }
            set
            {

                _showConfirmFidoSetPinWaterMark = value;
                OnPropertyChanged("ShowConfirmFidoSetPinWaterMark");
            }
        }
        public string SetFidoPinContent
        {
            get
            {
                return _setFidoPinContent;
            }
            set
            {
                _setFidoPinContent = value;
                OnPropertyChanged("SetFidoPinContent");
            }
        }

        /// <summary>
        /// Fields from here on belong to the change-PIN flow. Its three SecureString boxes work
        /// like the set-PIN pair, with an added current-PIN box.
        /// </summary>
        public bool ChangeFidoPinManageVisible
        {
            get
            {
                return _changeFidoPinManageVisible;
            }
            set
            {
                _changeFidoPinManageVisible = value;
                OnPropertyChanged("ChangeFidoPinManageVisible");
            }
        }
        public bool IsChangeFidoPinSuccessful
        {
            get
            {
                return _isChangeFidoPinSuccessful;
            }
            set
            {

                _isChangeFidoPinSuccessful = value;
                OnPropertyChanged("IsChangeFidoPinSuccessful");
            }
        }
        public string DialogTitleForChangePin
        {
            get
            {
                return _dialogTitleForChangePin;
            }
            set
            {

                _dialogTitleForChangePin = value;
                OnPropertyChanged("DialogTitleForChangePin");
            }
        }
        public string DialogBtnTextForChangePin
        {
            get
            {
                return _dialogBtnTextForChangePin;
            }
            set
            {

                _dialogBtnTextForChangePin = value;
                OnPropertyChanged("DialogBtnTextForChangePin");
            }
        }
        public string DialogContentForChangePin
        {
            get
            {
                return _dialogContentForChangePin;
            }
            set
            {

                _dialogContentForChangePin = value;
                OnPropertyChanged("DialogContentForChangePin");
            }
        }
        public IMvxCommand ChangeFidoPinSuccessfulOkBtnCommand
        {
            get
            {
                return _changeFidoPinSuccessfulOkBtnCommand;
            }
            set
            {
                _changeFidoPinSuccessfulOkBtnCommand = value;
                OnPropertyChanged("ChangeFidoPinSuccessfulOkBtnCommand");
            }
        }
        /// <summary>
        /// Stored as given. Nothing here sets it or clears the PIN boxes when it changes.
        /// </summary>
        public bool IsPinAuthOrKeyBlocked
        {
            get
            {
                return _isPinAuthOrKeyBlocked;
            }
            set
            {

                _isPinAuthOrKeyBlocked = value;
                OnPropertyChanged("IsPinAuthOrKeyBlocked");
            }
        }
        public IMvxCommand PinAuthBlockedOkBtnCommand
        {
            get
            {
                return _pinAuthBlockedOkBtnCommand;
            }
            set
            {
                _pinAuthBlockedOkBtnCommand = value;
                OnPropertyChanged("PinAuthBlockedOkBtnCommand");
            }
        }
        public string ChangeFidoPinEditHeaderText
        {
            get
            {
                return _changeFidoPinEditHeaderText;
            }
            set
            {

                _changeFidoPinEditHeaderText = value;
                OnPropertyChanged("ChangeFidoPinEditHeaderText");
            }
        }
        public string ChangeFidoPinEditContent
        {
            get
            {
                return _changeFidoPinEditContent;
            }
            set
            {

                _changeFidoPinEditContent = value;
                OnPropertyChanged("ChangeFidoPinEditContent");
            }
        }
        public string ChangeFidoCurrentPinTag
        {
            get
            {
                return _changeFidoCurrentPinTag;
            }
            set
            {

                _changeFidoCurrentPinTag = value;
                OnPropertyChanged("ChangeFidoCurrentPinTag");
            }
        }
        /// <summary>
        /// Current PIN box for change-PIN. Writing it clears its tooltip and updates its watermark,
        /// then re-evaluates the change-PIN button.
        /// </summary>
        public SecureString ChangeFidoCurrentPin
        {
            get
            {
                return _changeFidoCurrentPin;
            }
            set
            {

                _changeFidoCurrentPin = value;
                OnPropertyChanged("ChangeFidoCurrentPin");
                // Runs before the button check. It does not touch the new or confirm boxes.
                ChangeFidoCurrentPinChanged();
                IsFidoChangePinButtonEnabled();
            }
        }

        /// <summary>
        /// Created in LoadAllCommands to run ValidateChangeFidoCurrentPin, which only checks
        /// minimum length.
        /// </summary>
        public IMvxCommand FidoCurrentPinLostFocusCommand
        {
            get { return _fidoCurrentPinLostFocusCommand; }
            set { _fidoCurrentPinLostFocusCommand = value;
                OnPropertyChanged("FidoCurrentPinLostFocusCommand");
            }
        }

        /// <summary>
        /// Not created here. It stays null until outside code assigns it.
        /// </summary>
        public IMvxCommand EnterPressedByUserFidoChangeCurrentPinCommand
        {
            get
            {
                return _enterPressedByUserFidoChangeCurrentPinCommand;
            }
            set
            {
                _enterPressedByUserFidoChangeCurrentPinCommand = value;
                OnPropertyChanged("EnterPressedByUserFidoChangeCurrentPinCommand");
            }
        }
        public bool ShowFidoCurrentPinWatermark
        {
            get
            {
                return _showFidoCurrentPinWatermark;
            }
            set
            {

                _showFidoCurrentPinWatermark = value;
                OnPropertyChanged("ShowFidoCurrentPinWatermark");
            }
        }
        /// <summary>
        /// Starts as "" through its backing field. It is set to the min-length text only on lost
        /// focus.
        /// </summary>
        public string FidoCurrentPinErrorToolTipText
        {
            get
            {
                return _fidoCurrentPinErrorToolTipText;
            }
            set
            {
                _fidoCurrentPinErrorToolTipText = value;
                OnPropertyChanged("FidoCurrentPinErrorToolTipText");
            }
        }
        public bool IsFidoCurrentPinErrorToolTipEnabled
        {
            get
            {
                return _isFidoCurrentPinErrorToolTipEnabled;
            }
            set
            {

                _isFidoCurrentPinErrorToolTipEnabled = value;
                OnPropertyChanged("IsFidoCurrentPinErrorToolTipEnabled");
            }
        }
        public string ChangeFidoNewPinTag
        {
            get
            {
                return _changeFidoNewPinTag;
            }
            set
            {

                _changeFidoNewPinTag = value;
                OnPropertyChanged("ChangeFidoNewPinTag");
            }
        }
        /// <summary>
        /// New PIN box for change-PIN. The "changed" step also re-validates the confirm-new box, so
        /// an existing confirm entry is re-checked against the new value.
        /// </summary>
        public SecureString ChangeFidoNewPin
        {
            get
            {
                return _changeFidoNewPin;
            }
            set
            {

                _changeFidoNewPin = value;
                OnPropertyChanged("ChangeFidoNewPin");
                // Clears the new-PIN tooltip before the button check, which may enable or disable
                // submit based on all three boxes.
                ChangeFidoNewPinChanged();
                IsFidoChangePinButtonEnabled();
            }
        }

        /// <summary>
        /// Created in LoadAllCommands to run ValidateChangeFidoNewPin.
        /// </summary>
        public IMvxCommand FidoNewPinLostFocusCommand
        {
            get { return _fidoNewPinLostFocusCommand; }
            set { _fidoNewPinLostFocusCommand = value;
                OnPropertyChanged("FidoNewPinLostFocusCommand");
            }
        }
        public IMvxCommand EnterPressedByUserFidoChangeNewPinCommand
        {
            get
            {
                return _enterPressedByUserFidoChangeNewPinCommand;
            }
            set
            {
                _enterPressedByUserFidoChangeNewPinCommand = value;
                OnPropertyChanged("EnterPressedByUserFidoChangeNewPinCommand");
            }
        }
        public bool ShowFidoNewPinWatermark
        {
            get
            {
                return _showFidoNewPinWatermark;
            }
            set
            {

                _showFidoNewPinWatermark = value;
                OnPropertyChanged("ShowFidoNewPinWatermark");
            }
        }
        /// <summary>
        /// Holds the min-length text after lost focus, or "" after any change to the new PIN.
        /// </summary>
        public string FidoNewPinErrorToolTipText
        {
            get
            {
                return _fidoNewPinErrorToolTipText;
            }
            set
            {
                _fidoNewPinErrorToolTipText = value;
                OnPropertyChanged("FidoNewPinErrorToolTipText");
            }
        }
        public bool IsFidoNewPinErrorToolTipEnabled
        {
            get
            {
                return _isFidoNewPinErrorToolTipEnabled;
            }
            set
            {

                _isFidoNewPinErrorToolTipEnabled = value;
                OnPropertyChanged("IsFidoNewPinErrorToolTipEnabled");
            }
        }
        public string ChangeFidoConfirmNewPinTag
        {
            get
            {
                return _changeFidoConfirmNewPinTag;
            }
            set
            {

                _changeFidoConfirmNewPinTag = value;
                OnPropertyChanged("ChangeFidoConfirmNewPinTag");
            }
        }
        /// <summary>
        /// Confirm box for the new PIN. It gets the same live mismatch check as the set-PIN confirm
        /// box, using the NewPinConfirmPinDontMatch text.
        /// </summary>
        public SecureString ChangeFidoConfirmNewPin
        {
            get
            {
                return _changeFidoConfirmNewPin;
            }
            set
            {

                _changeFidoConfirmNewPin = value;
                OnPropertyChanged("ChangeFidoConfirmNewPin");
                // The button check runs last, so it sees the value just stored in
                // _changeFidoConfirmNewPin.
                ChangeFidoConfirmNewPinChanged();
                IsFidoChangePinButtonEnabled();
            }
        }

        /// <summary>
        /// Created in LoadAllCommands to run ValidateChangeFidoConfirmNewPin.
        /// </summary>
        public IMvxCommand FidoConfirmNewPinLostFocusCommand
        {
            get { return _fidoConfirmNewPinLostFocusCommand; }
            set
            {
                _fidoConfirmNewPinLostFocusCommand = value;
                OnPropertyChanged("FidoConfirmNewPinLostFocusCommand");
            }
        }
        public IMvxCommand EnterPressedByUserFidoChangeConfirmNewPinCommand
        {
            get
            {
                return _enterPressedByUserFidoChangeConfirmNewPinCommand;
            }
            set
            {
                _enterPressedByUserFidoChangeConfirmNewPinCommand = value;
                OnPropertyChanged("EnterPressedByUserFidoChangeConfirmNewPinCommand");
            }
        }
        /// <summary>
        /// Written by both confirm-new validators. Both set it to true when the box is empty.
        /// </summary>
        public bool ShowFidoConfirmNewPinWatermark
        {
            get
            {
                return _showFidoConfirmNewPinWatermark;
            }
            set
            {
                _showFidoConfirmNewPinWatermark = value;
                OnPropertyChanged("ShowFidoConfirmNewPinWatermark");
            }
        }
        public string FidoConfirmNewPinErrorToolTipText
        {
            get
            {
                return _fidoConfirmNewPinErrorToolTipText;
            }
            set
            {
                _fidoConfirmNewPinErrorToolTipText = value;
                OnPropertyChanged("FidoConfirmNewPinErrorToolTipText");
            }
        }
        public bool IsFidoConfirmNewPinErrorToolTipEnabled
        {
            get
            {
                return _isFidoConfirmNewPinErrorToolTipEnabled;
            }
            set
            {
                _isFidoConfirmNewPinErrorToolTipEnabled = value;
                OnPropertyChanged("IsFidoConfirmNewPinErrorToolTipEnabled");
            }
        }

        /// <summary>
        /// Panel-level error text for change-PIN. No method in this class writes it.
        /// </summary>
        public string ErrorTextInChangePin
        {
            get
            {
                return _errorTextInChangePin;
            }
            set
            {

                _errorTextInChangePin = value;
                OnPropertyChanged("ErrorTextInChangePin");
            }
        }

        public bool ErrorIsVisibleInChangePin
        {
            get
            {
                return _errorIsVisibleInChangePin;
            }
            set
            {

                _errorIsVisibleInChangePin = value;
                OnPropertyChanged("ErrorIsVisibleInChangePin");
            }
        }
        public IMvxCommand ChangeFidoPinBackBtnCommand
        {
            get
            {
                return _changeFidoPinBackBtnCommand;
            }
            set
            {
                _changeFidoPinBackBtnCommand = value;
                OnPropertyChanged("ChangeFidoPinBackBtnCommand");
            }
        }
        public string ChangeFidoPinSubmitBtnContent
        {
            get
            {
                return _changeFidoPinSubmitBtnContent;
            }
            set
            {

                _changeFidoPinSubmitBtnContent = value;
                OnPropertyChanged("ChangeFidoPinSubmitBtnContent");
            }
        }
        public IMvxCommand FidoChangePinSubmitBtnCommand
        {
            get
            {
                return _fidoChangePinSubmitBtnCommand;
            }
            set
            {
                _fidoChangePinSubmitBtnCommand = value;
                OnPropertyChanged("FidoChangePinSubmitBtnCommand");
            }
        }
        /// <summary>
        /// Written only by IsFidoChangePinButtonEnabled, after each write to any of the three
        /// change-PIN boxes.
        /// </summary>
        public bool IsFidoChangePinBtnEnabled
        {
            get
            {
                return _isFidoChangePinBtnEnabled;
            }
            set
            {
                _isFidoChangePinBtnEnabled = value;
                OnPropertyChanged("IsFidoChangePinBtnEnabled");
            }
        }

        /// <summary>
        /// Reset flow state. None of these properties is written by this class, so outside code
        /// drives the whole reset sequence through them.
        /// </summary>
        public bool IsResetSuccessful
        {
            get
            {
                return _isResetSuccessful;
            }
            set
            {

                _isResetSuccessful = value;
                OnPropertyChanged("IsResetSuccessful");
            }
        }
        public string DialogTitleForReset
        {
            get
            {
                return _dialogTitleForReset;
            }
            set
            {

                _dialogTitleForReset = value;
                OnPropertyChanged("DialogTitleForReset");
            }
        }
        public string DialogBtnTextForReset
        {
            get
            {
                return _dialogBtnTextForReset;
            }
            set
            {

                _dialogBtnTextForReset = value;
                OnPropertyChanged("DialogBtnTextForReset");
            }
        }
        public string DialogContentForReset
        {
            get
            {
                return _dialogContentForReset;
            }
            set
            {

                _dialogContentForReset = value;
                OnPropertyChanged("DialogContentForReset");
            }
        }
        public IMvxCommand ResetSuccessFullOkBtnCommand
        {
            get
            {
                return _resetSuccessFullOkBtnCommand;
            }
            set
            {
                _resetSuccessFullOkBtnCommand = value;
                OnPropertyChanged("ResetSuccessFullOkBtnCommand");
            }
        }
        public string ResetKeyMessageContent
        {
            get
            {
                return _resetKeyMessageContent;
            }
            set
            {

                _resetKeyMessageContent = value;
                OnPropertyChanged("ResetKeyMessageContent");
            }
        }
        /// <summary>
        /// The remove-reinsert and touch-key flags are separate. Nothing here keeps only one of
        /// them true at a time.
        /// </summary>
        public bool IsRemoveReinsertDialogVisible
        {
            get
            {
                return _isRemoveReinsertDialogVisible;
            }
            set
            {

                _isRemoveReinsertDialogVisible = value;
                OnPropertyChanged("IsRemoveReinsertDialogVisible");
            }
        }
        public bool IsTouchKeyDialogVisible
        {
            get
            {
                return _isTouchKeyDialogVisible;
            }
            set
            {

                _isTouchKeyDialogVisible = value;
                OnPropertyChanged("IsTouchKeyDialogVisible");
            }
        }
        public bool ResetEditViewVisible
        {
            get
            {
                return _resetEditViewVisible;
            }
            set
            {

                _resetEditViewVisible = value;
                OnPropertyChanged("ResetEditViewVisible");
            }
        }
        public string ResetEditPanelHeaderText
        {
            get
            {
                return _resetEditPanelHeaderText;
            }
            set
            {

                _resetEditPanelHeaderText = value;
                OnPropertyChanged("ResetEditPanelHeaderText");
            }
        }
        public string ResetKeyInfoSubHeadingText
        {
            get
            {
                return _resetKeyInfoSubHeadingText;
            }
            set
            {

                _resetKeyInfoSubHeadingText = value;
                OnPropertyChanged("ResetKeyInfoSubHeadingText");
            }
        }
        public string ResetKeyInfoSecondaryText
        {
            get
            {
                return _resetKeyInfoSecondaryText;
            }
            set
            {

                _resetKeyInfoSecondaryText = value;
                OnPropertyChanged("ResetKeyInfoSecondaryText");
            }
        }
        public string ResetCancelBtnContent
        {
            get
            {
                return _resetCancelBtnContent;
            }
            set
            {

                _resetCancelBtnContent = value;
                OnPropertyChanged("ResetCancelBtnContent");
            }
        }
        /// <summary>
        /// Starts false by default. Unlike IsResetKeyEnabled, it is not initialised to true.
        /// </summary>
        public bool IsCancelBtnEnabled
        {
            get
            {
                return _isCancelBtnEnabled;
            }
            set
            {

                _isCancelBtnEnabled = value;
                OnPropertyChanged("IsCancelBtnEnabled");
            }
        }
        public IMvxCommand BackToFidoInfoFromResetCommand
        {
            get
            {
                return _backToFidoInfoFromResetCommand;
            }
            set
            {
                _backToFidoInfoFromResetCommand = value;
                OnPropertyChanged("BackToFidoInfoFromResetCommand");
            }
        }
        public string ResetSubmitBtnContent
        {
            get
            {
                return _resetSubmitBtnContent;
            }
            set
            {

                _resetSubmitBtnContent = value;
                OnPropertyChanged("ResetSubmitBtnContent");
            }
        }
        public IMvxCommand ResetBtnSubmitCommand
        {
            get
            {
                return _resetBtnSubmitCommand;
            }
            set
            {
                _resetBtnSubmitCommand = value;
                OnPropertyChanged("ResetBtnSubmitCommand");
            }
        }
        /// <summary>
        /// Starts true through its backing field and is never recomputed here.
        /// </summary>
        public bool IsResetKeyEnabled
        {
            get
            {
                return _isResetKeyEnabled;
            }
            set
            {
                _isResetKeyEnabled = value;
                OnPropertyChanged("IsResetKeyEnabled");
            }
        }

        #endregion

        #region Event Handler
        /// <summary>
        /// Raised by every property setter through OnPropertyChanged. The finalizer clears it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #region Private Methods

        /// <summary>
        /// Central raise helper used by every setter. The sender is this instance, and the argument
        /// carries the literal property name.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null, so this check skips the call instead of
            // failing. It reads the field twice, so the event is not copied to a local first.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
        #endregion

        private void LoadAllStrings()
        {
        }

        /// <summary>
        /// Wires the five lost-focus commands to their validators. Those validators are the only
        /// ones that show the min-length tooltip; typing alone never shows it.
        /// </summary>
        private void LoadAllCommands()
        {
            // Entry box of the set-PIN flow: lost focus shows a min-length error when the PIN is
            // under 4 characters.
            FidoEnterPinLostFocusCommand = new MvxCommand(ValidateEnterFidoPin);
            // Confirm box of the set-PIN flow: lost focus checks min length, then equality with
            // the entry box.
            ConfirmFidoPinLostFocusCommand = new MvxCommand(ValidateConfirmFidoPin);
            // Current-PIN box of the change-PIN flow: lost focus checks min length only.
            FidoCurrentPinLostFocusCommand = new MvxCommand(ValidateChangeFidoCurrentPin);
            // New-PIN box of the change-PIN flow: lost focus checks min length only.
            FidoNewPinLostFocusCommand = new MvxCommand(ValidateChangeFidoNewPin);
            // Confirm-new box of the change-PIN flow: lost focus checks min length, then equality
            // with the new PIN, and resets state when empty.
            FidoConfirmNewPinLostFocusCommand = new MvxCommand(ValidateChangeFidoConfirmNewPin);
        }
        private void RemoveReferencesToStrings()
        {

        }
        private void RemoveReferencesToCommands()
        {
        }

        #region <<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<   FIDO   >>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>

        /// <summary>
        /// Lost-focus check for the set-PIN entry box. It checks minimum length only. It does not
        /// check the 63-character limit or compare with the confirm box.
        /// </summary>
        private void ValidateEnterFidoPin()
        {
            string fidoEnterPIn = string.Empty;

            // A null SecureString stays as the empty string, so the check below skips it.
            if (_enterFidoPin != null)
            {
                fidoEnterPIn = _enterFidoPin.SecureStringToString();

            }
            // Empty input leaves the tooltip and its text as they were. EnterFidoPinChanged has
            // already cleared them on the last edit.
            if (!string.IsNullOrEmpty(fidoEnterPIn))
            {
                // The message is rebuilt with minFidoPinLength each time, so changing that field
                // changes the text shown.
                _minPinlengthErrorMessage = string.Format(Resources.PinContainNumOfChar, minFidoPinLength);
                // Example: "123" has length 3, which is less than 4, so the tooltip is shown.
                // "1234" has length 4, so the tooltip is cleared.
                if (fidoEnterPIn.Length < minFidoPinLength)
                {
                    IsFidoEnterPinErrorToolTipEnabled = true;
                    FidoEnterPinErrorToolTipText = _minPinlengthErrorMessage;
                }
                else
                {
                    IsFidoEnterPinErrorToolTipEnabled = false;
                    FidoEnterPinErrorToolTipText = string.Empty;
                }

            }

        }

        /// <summary>
        /// Runs on every write to EnterFidoSetPIN. It clears the entry box's error, sets the
        /// watermark, and re-checks the confirm box against the new entry.
        /// </summary>
        private void EnterFidoPinChanged()
        {
            // Any exception here, including one thrown from a validator or a PropertyChanged
            // handler, is caught and discarded, so the setter always goes on to the button check.
            try
            {
                string fidoEnterPIn = string.Empty;

                if (_enterFidoPin != null)
                {
                    fidoEnterPIn = _enterFidoPin.SecureStringToString();

                }

                // Cleared on every keystroke, so a min-length error only appears again when the
                // box next loses focus.
                IsFidoEnterPinErrorToolTipEnabled = false;
                FidoEnterPinErrorToolTipText = string.Empty;

                // The watermark shows only when the box is null or empty.
                if (string.IsNullOrEmpty(fidoEnterPIn))
                {
                    ShowEnterFidoSetPinWaterMark = true;
                }
                else
                {
                    ShowEnterFidoSetPinWaterMark = false;
                    // Re-checks the confirm box because its match state depends on this entry. For
                    // example, entry "1234" and confirm "1234" clears the mismatch, while changing
                    // the entry to "1235" shows it.
                    ValidateConfirmFidoPin();
                }

            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Live check as the user types in the confirm box. It reports a mismatch early without
        /// flagging a confirm entry that is still shorter than the PIN.
        /// </summary>
        private void ConfirmFidoSetPINChanged()
        {
            string fidoSetPIn = string.Empty;
            string confirmFidoSetPIN = string.Empty;
            if (_confirmFidoSetPIN != null)
            {
                confirmFidoSetPIN = _confirmFidoSetPIN.SecureStringToString();
            }
            if (_enterFidoPin != null)
            {
                fidoSetPIn = _enterFidoPin.SecureStringToString();

            }

            // Clears the error first so each keystroke starts clean. The two branches below set it
            // again only for a definite mismatch.
            IsFidoConfirmPinErrorToolTipEnabled = false;
            FidoConfirmPinErrorToolTipText = string.Empty;

            // Empty confirm shows the watermark and leaves the error cleared.
            if (string.IsNullOrEmpty(confirmFidoSetPIN))
            {
                ShowConfirmFidoSetPinWaterMark = true;
            }
            else
            {
                ShowConfirmFidoSetPinWaterMark = false;

                // A confirm longer than the entry can never match. Example: entry "1234", confirm
                // "12345" has 5 > 4, so the mismatch shows at once.
                if (confirmFidoSetPIN.Length > fidoSetPIn.Length)
                {
                    IsFidoConfirmPinErrorToolTipEnabled = true;
                    FidoConfirmPinErrorToolTipText = Resources.PinsDoNotMatch;
                }
                else if (confirmFidoSetPIN.Length == fidoSetPIn.Length && fidoSetPIn.Length >= minFidoPinLength && !confirmFidoSetPIN.Equals(fidoSetPIn))
                {
                    // Equal length of at least 4 but different text is a definite mismatch.
                    // Example: "1234" and "1243". A shorter confirm such as "12" shows no error
                    // while the user is still typing.
                    IsFidoConfirmPinErrorToolTipEnabled = true;
                    FidoConfirmPinErrorToolTipText = Resources.PinsDoNotMatch;
                }
            }
        }
        /// <summary>
        /// Stricter confirm-box check, run on lost focus and after each entry box change. Minimum
        /// length is checked first, then equality.
        /// </summary>
        private void ValidateConfirmFidoPin()
        {
            string confirmFidoSetPIN = string.Empty;
            string fidoSetPIn = string.Empty;

            if (_enterFidoPin != null)
            {
                fidoSetPIn = _enterFidoPin.SecureStringToString();
            }
            if (_confirmFidoSetPIN != null)
            {
                confirmFidoSetPIN = _confirmFidoSetPIN.SecureStringToString();

            }
            // Empty confirm leaves the watermark and tooltip unchanged here. Only
            // ConfirmFidoSetPINChanged turns the watermark back on.
            if (!string.IsNullOrEmpty(confirmFidoSetPIN))
            {
                ShowConfirmFidoSetPinWaterMark = false;
                _minPinlengthErrorMessage = string.Format(Resources.PinContainNumOfChar, minFidoPinLength);
                // Length is tested before matching, so "12" against "12" shows the min-length
                // message, not a match.
                if (confirmFidoSetPIN.Length < minFidoPinLength)
                {
                    IsFidoConfirmPinErrorToolTipEnabled = true;
                    FidoConfirmPinErrorToolTipText = _minPinlengthErrorMessage;
                }
                else if (!confirmFidoSetPIN.Equals(fidoSetPIn))
                {
                    IsFidoConfirmPinErrorToolTipEnabled = true;
                    FidoConfirmPinErrorToolTipText = Resources.PinsDoNotMatch;
                }
                else
                {
                    IsFidoConfirmPinErrorToolTipEnabled = false;
                    FidoConfirmPinErrorToolTipText = string.Empty;
                }
            }
        }
        /// <summary>
        /// Enables submit only when both boxes hold 4 to 63 characters and match exactly. It runs
        /// after every write to either set-PIN box.
        /// </summary>
        private void IsFidoSetPinButtonEnabled()
        {
            string confirmFidoSetPIN = string.Empty;
            string fidoSetPIn = string.Empty;

            if (_confirmFidoSetPIN != null)
            {
                confirmFidoSetPIN = _confirmFidoSetPIN.SecureStringToString();

            }
            if (_enterFidoPin != null)
            {
                fidoSetPIn = _enterFidoPin.SecureStringToString();
            }
            // When both boxes are empty, the else branch disables the button. Otherwise the full
            // test below decides.
            if ((!string.IsNullOrEmpty(confirmFidoSetPIN)) || (!string.IsNullOrEmpty(fidoSetPIn)))
            {
                // Example: "1234" and "1234" enables submit. "1234" and "12345" fails on equality.
                // A 64-character PIN typed twice fails on the 63 limit.
                if (confirmFidoSetPIN.Length >= minFidoPinLength && confirmFidoSetPIN.Length <= maxFidoPinLength && fidoSetPIn.Length >= minFidoPinLength && fidoSetPIn.Length <= maxFidoPinLength && confirmFidoSetPIN.Equals(fidoSetPIn))
                {
                    IsFidoSetPinBtnEnabled = true;
                }
                else
                {
                    IsFidoSetPinBtnEnabled = false;
                }
            }
            else
            {
                // Covers both boxes being null or empty.
                IsFidoSetPinBtnEnabled = false;
            }
        }

        /// <summary>
        /// Runs on every write to the current-PIN box. It only clears the error and sets the
        /// watermark; nothing is validated here.
        /// </summary>
        private void ChangeFidoCurrentPinChanged()
        {
            string fidoCurrentPin = string.Empty;

            if (_changeFidoCurrentPin != null)
            {
                fidoCurrentPin = _changeFidoCurrentPin.SecureStringToString();

            }
            // Cleared on every keystroke. ValidateChangeFidoCurrentPin shows the min-length error
            // again on lost focus.
            IsFidoCurrentPinErrorToolTipEnabled = false;
            FidoCurrentPinErrorToolTipText = string.Empty;

            if (string.IsNullOrEmpty(fidoCurrentPin))
            {
                ShowFidoCurrentPinWatermark = true;
            }
            else
            {
                ShowFidoCurrentPinWatermark = false;
            }
        }
        /// <summary>
        /// Lost-focus check for the current PIN. Only the minimum length is tested; this class has
        /// no way to know the PIN stored on the key.
        /// </summary>
        private void ValidateChangeFidoCurrentPin()
        {
            string fidoCurrentPin = string.Empty;

            if (_changeFidoCurrentPin != null)
            {
                fidoCurrentPin = _changeFidoCurrentPin.SecureStringToString();

            }
            // Empty input leaves the watermark and tooltip as the last change set them.
            if (!string.IsNullOrEmpty(fidoCurrentPin))
            {
                ShowFidoCurrentPinWatermark = false;
                _minPinlengthErrorMessage = string.Format(Resources.PinContainNumOfChar, minFidoPinLength);
                // Example: "abc" has length 3, which is less than 4, so the tooltip shows; "abcd"
                // clears it.
                if (fidoCurrentPin.Length < minFidoPinLength)
                {
                    IsFidoCurrentPinErrorToolTipEnabled = true;
                    FidoCurrentPinErrorToolTipText = _minPinlengthErrorMessage;
                }
                else
                {
                    IsFidoCurrentPinErrorToolTipEnabled = false;
                    FidoCurrentPinErrorToolTipText = string.Empty;
                }
            }
        }
        /// <summary>
        /// Runs on every write to the new-PIN box. It clears that box's error, updates the
        /// watermark, and re-checks the confirm-new box.
        /// </summary>
        private void ChangeFidoNewPinChanged()
        {
            string fidoCurrentPin = string.Empty;

            if (_changeFidoNewPin != null)
            {
                fidoCurrentPin = _changeFidoNewPin.SecureStringToString();

            }
            // Cleared on every keystroke, so the min-length error returns only on lost focus.
            IsFidoNewPinErrorToolTipEnabled = false;
            FidoNewPinErrorToolTipText = string.Empty;

            if (string.IsNullOrEmpty(fidoCurrentPin))
            {
                ShowFidoNewPinWatermark = true;
            }
            else
            {
                ShowFidoNewPinWatermark = false;
                // Re-validates confirm-new because its match depends on the new PIN. When
                // confirm-new is empty, this call also turns its watermark back on.
                ValidateChangeFidoConfirmNewPin();
            }
        }
        /// <summary>
        /// Lost-focus check for the new PIN: minimum length only. Matching is left to the
        /// confirm-new checks.
        /// </summary>
        private void ValidateChangeFidoNewPin()
        {
            string fidoCurrentPin = string.Empty;

            if (_changeFidoNewPin != null)
            {
                fidoCurrentPin = _changeFidoNewPin.SecureStringToString();

            }

            if (!string.IsNullOrEmpty(fidoCurrentPin))
            {
                ShowFidoNewPinWatermark = false;
                // The message is formatted with the literal text "4", while the comparison below
                // uses minFidoPinLength.
                _minPinlengthErrorMessage = string.Format(Resources.PinContainNumOfChar, "4");
                // Example: a new PIN "987" (length 3) shows the tooltip; "9876" clears it.
                if (fidoCurrentPin.Length < minFidoPinLength)
                {
                    IsFidoNewPinErrorToolTipEnabled = true;
                    FidoNewPinErrorToolTipText = _minPinlengthErrorMessage;
                }
                else
                {
                    IsFidoNewPinErrorToolTipEnabled = false;
                    FidoNewPinErrorToolTipText = string.Empty;
                }
            }

        }
        /// <summary>
        /// Live typing check for confirm-new, with the same rules as ConfirmFidoSetPINChanged but
        /// with the NewPinConfirmPinDontMatch text.
        /// </summary>
        private void ChangeFidoConfirmNewPinChanged()
        {
            string confirmFidoCurrentPin = string.Empty;

            string fidoCurrentPin = string.Empty;
            if (_changeFidoNewPin != null)
            {
                fidoCurrentPin = _changeFidoNewPin.SecureStringToString();
            }
            if (_changeFidoConfirmNewPin != null)
            {
                confirmFidoCurrentPin = _changeFidoConfirmNewPin.SecureStringToString();

            }
            // Starts each keystroke with the error cleared. Only a definite mismatch below sets it
            // again.
            IsFidoConfirmNewPinErrorToolTipEnabled = false;
            FidoConfirmNewPinErrorToolTipText = string.Empty;

            // Empty confirm-new shows the watermark, and no error is reported.
            if (string.IsNullOrEmpty(confirmFidoCurrentPin))
            {
                ShowFidoConfirmNewPinWatermark = true;
            }
            else
            {
                ShowFidoConfirmNewPinWatermark = false;

                // Longer than the new PIN means it can never match. Example: new "5678", confirm
                // "56789" shows the mismatch immediately.
                if (confirmFidoCurrentPin.Length > fidoCurrentPin.Length)
                {
                    IsFidoConfirmNewPinErrorToolTipEnabled = true;
                    FidoConfirmNewPinErrorToolTipText = Resources.NewPinConfirmPinDontMatch;
                }
                else if (confirmFidoCurrentPin.Length == fidoCurrentPin.Length && fidoCurrentPin.Length >= minFidoPinLength && !confirmFidoCurrentPin.Equals(fidoCurrentPin))
                {
                    // Same length of at least 4 but different text, for example "5678" against
                    // "5687", is a definite mismatch. A shorter partial entry shows nothing yet.
                    IsFidoConfirmNewPinErrorToolTipEnabled = true;
                    FidoConfirmNewPinErrorToolTipText = Resources.NewPinConfirmPinDontMatch;
                }
            }
        }
        /// <summary>
        /// Lost-focus check for confirm-new, also run whenever the new PIN changes. Unlike the
        /// set-PIN version, it fully resets the box state when the box is empty.
        /// </summary>
        private void ValidateChangeFidoConfirmNewPin()
        {
            string confirmFidoCurrentPin = string.Empty;
            string fidoCurrentPin = string.Empty;

            if (_changeFidoNewPin != null)
            {
                fidoCurrentPin = _changeFidoNewPin.SecureStringToString();

            }
            if (_changeFidoConfirmNewPin != null)
            {
                confirmFidoCurrentPin = _changeFidoConfirmNewPin.SecureStringToString();

            }

            // Checks minimum length first, then exact equality with the new PIN, then clears the
            // error.
            if (!string.IsNullOrEmpty(confirmFidoCurrentPin))
            {
                ShowFidoConfirmNewPinWatermark = false;
                _minPinlengthErrorMessage = string.Format(Resources.PinContainNumOfChar, minFidoPinLength);
                // Example: confirm "12" against new "12" still shows the min-length message,
                // because length is tested before matching.
                if (confirmFidoCurrentPin.Length < minFidoPinLength)
                {
                    IsFidoConfirmNewPinErrorToolTipEnabled = true;
                    FidoConfirmNewPinErrorToolTipText = _minPinlengthErrorMessage;
                }
                else if (!confirmFidoCurrentPin.Equals(fidoCurrentPin))
                {
                    IsFidoConfirmNewPinErrorToolTipEnabled = true;
                    FidoConfirmNewPinErrorToolTipText = Resources.NewPinConfirmPinDontMatch;
                }
                else
                {
                    IsFidoConfirmNewPinErrorToolTipEnabled = false;
                    FidoConfirmNewPinErrorToolTipText = string.Empty;
                }
            }
            else
            {
                // Empty confirm-new restores the watermark and clears any error, so emptying the
                // box after a mismatch removes the stale tooltip.
                ShowFidoConfirmNewPinWatermark = true;
                IsFidoConfirmNewPinErrorToolTipEnabled = false;
                FidoConfirmNewPinErrorToolTipText = string.Empty;
            }

        }
        /// <summary>
        /// Enables change-PIN submit only when all three boxes hold 4 to 63 characters and the new
        /// PIN equals its confirmation. The current PIN is never compared with the new one.
        /// </summary>
        private void IsFidoChangePinButtonEnabled()
        {
            string confirmFidoCurrentPin = string.Empty;
            string fidoCurrentPin = string.Empty;
            string newFidoCurrentPin = string.Empty;

            if (_changeFidoCurrentPin != null)
            {
                fidoCurrentPin = _changeFidoCurrentPin.SecureStringToString();

            }
            if (_changeFidoNewPin != null)
            {
                newFidoCurrentPin = _changeFidoNewPin.SecureStringToString();
            }
            if (_changeFidoConfirmNewPin != null)
            {
                confirmFidoCurrentPin = _changeFidoConfirmNewPin.SecureStringToString();

            }
            // When current and new are both empty, the button is disabled whatever the confirm box
            // holds. Otherwise the full test below decides.
            if ((!string.IsNullOrEmpty(fidoCurrentPin)) || (!string.IsNullOrEmpty(newFidoCurrentPin)))
            {
                // Example: current "1111", new "2222", confirm "2222" enables submit. Current
                // "111" fails on length. New "2222" with confirm "2223" fails on equality.
                if (fidoCurrentPin.Length >= minFidoPinLength && fidoCurrentPin.Length <= maxFidoPinLength &&
                     newFidoCurrentPin.Length >= minFidoPinLength && newFidoCurrentPin.Length <= maxFidoPinLength && confirmFidoCurrentPin.Length >= minFidoPinLength && confirmFidoCurrentPin.Length <= maxFidoPinLength && newFidoCurrentPin.Equals(confirmFidoCurrentPin))
                {
                    IsFidoChangePinBtnEnabled = true;
                }
                else
                {
                    IsFidoChangePinBtnEnabled = false;
                }
            }
            else
            {
                // Covers both the current and new boxes being null or empty.
                IsFidoChangePinBtnEnabled = false;
            }

        }
        public void Dispose()
        {

        }
        #endregion
    }
}
