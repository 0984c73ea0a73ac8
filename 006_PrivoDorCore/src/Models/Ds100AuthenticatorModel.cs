/*
 * Holds the bindable state for a DS100 authenticator screen: dialog visibility flags, localized
 * texts, commands, the OTP credential list and the firmware-update progress, each raising
 * PropertyChanged whenever its setter runs. The constructor creates three commands, fills the
 * texts from Resources, sets at most one of four locale flags from the current culture, and wraps
 * UpdateProgress in a Progress<int>. Outside callers drive the screen through the public setters
 * and through UpdateCredentialsList, which rebuilds the credential collection under a static lock
 * registered for cross-thread binding. Choosing a firmware file with the browse command sets the
 * path property, whose setter re-checks the file and turns the update button on or off. Several
 * selection setters also enable buttons and pulse focus flags from true to false.
 */
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using PrivoDor.Core.Lang;
using PrivoDor.Core.Singleton_Instances;
using PrivoDor.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows.Data;

namespace PrivoDor.Core.Models
{
    /// <summary>
    /// Class responsible for all operations related to DS100 Authenticator
    /// like Delete DS100 OTP Cred, Manage Firmware etc.
    /// This Class is the model class.
    /// </summary>

    public class Ds100AuthenticatorModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Starts true so the credential list accepts input until the delete warning opens. The
        /// public property over it is spelled IsDs100ListViewEnabled. OpenDeleteCredWarningPrompt
        /// and CloseDeleteCredentialWarningPrompt are the only methods here that change it.
        /// </summary>
        private bool _isDS100ListViewEnabled = true;
        /// <summary>
        /// Backs the locked-device state. The model never assigns these values itself except to
        /// clear the command in RemoveReferencesToCommands, so a caller must set the text, name,
        /// image and visibility.
        /// </summary>
        private IMvxCommand _dS100LockedCommand;
        private String _dS100DeviceLockedText;
        private String _dS100Name;
        private String _dS100ImagePath;
        private Boolean _isDS100DeviceLockVisible;
        /// <summary>
        /// State of the delete-credential confirmation. OpenDeleteCredWarningPrompt raises the
        /// visibility flag and CloseDeleteCredentialWarningPrompt lowers it. LoadAllStrings
        /// supplies the texts, and the confirm command is left for a caller to assign.
        /// </summary>
        private Boolean _isDeleteOtpCredWarningVisible;
        private String _deleteDs100WarningHeading;
        private String _deleteDs100WarningContent1;
        private String _deleteDs100WarningContent2;
        private String _deleteDs100DialogCancelBtnText;
        private String _deleteDs100DialogConfirmBtnText;
        private IMvxCommand _closeDeleteCredWarningPrompt;
        private IMvxCommand _deleteDs100CredConfirmCommand;
        /// <summary>
        /// Credential-management view. UpdateCredentialsList and UpdateNoCredView keep the
        /// no-credential flag and the list flag opposite to each other. The SelectedDs100Credential
        /// setter raises both selection-related flags.
        /// </summary>
        private String _ds100NoCredPresentHeading;
        private Boolean _isDs100NoCredViewVisible;
        private Boolean _isDs100ListViewVisible;
        private String _ds100ManageOtpHeading;
        private String _ds100ChangeOtpPinBtnText;
        private IMvxCommand _changeOtpPinBtnCommand;
        private Boolean _isDs100ChangePinBtnEnabled;
        private String _ds100CredDeleteBtnText;
        private Boolean _isDs100CredentialSelected;
        private IMvxCommand _deleteSelectedDs100Credential;
        private Boolean _isDeleteOtpConfirmBtnFocused;
        private String _ds100ManageOtpCredListCredIdHeading;
        private String _ds100ManageOtpCredListOrgIdHeading;
        private String _ds100ManageOtpCredListCredNameHeading;
        /// <summary>
        /// After the first refresh, UpdateCredentialsList fills this collection in place, so a
        /// bound view keeps the same instance across refreshes. Every Clear and Add on it is
        /// guarded by _syncLock.
        /// </summary>
        private ObservableCollection<Ds100CredentialData> _listOfDs100Credentials;
        private Ds100CredentialData _selectedDs100Credential;
        private Boolean _isOtpManagementVisible;
        private Boolean _isManageFirmwareVisible;
        /// <summary>
        /// These flags, together with _isPtBrLocale and _isSpanishLocale, are set in
        /// LoadAllStrings, where each branch leaves at most one of the four true.
        /// </summary>
        private Boolean _isZhCnLocale = false;
        private Boolean _isJaJpLocale = false;
        /// <summary>
        /// Each instance asks the factory for its own logger. Every log context opened in the
        /// methods below wraps this field.
        /// </summary>
        private IPrivoDorLogger _logger = new PrivoDorLoggerFactory().GetLogger();
        /// <summary>
        /// Firmware-update screen state. The model fills the labels in LoadAllStrings and handles
        /// file selection and button enabling. The stage flags (initial, in progress, reboot,
        /// success, failed, cancelled) and their done and cancel commands change only through the
        /// public setters.
        /// </summary>
        private Boolean _isDs100UpdateFirmwareInitialViewVisible;
        private String _ds100CurrentFirmwareVersionLabel;
        /// <summary>
        /// Version value shown beside the label texts. The model never assigns it, so it stays null
        /// until a caller sets it.
        /// </summary>
        private String _firmwareVersion;
        private String _updateFirmwareLabel;
        private String _ds100FirmwareUpdateTextBoxLabel;
        private String _ds100UpdateFileDisplayName;
        /// <summary>
        /// These defaults make the path box editable and keep the update button off until
        /// CheckAndEnableUpdateFirmwareBtn finds a usable file. A successful browse turns
        /// editability off and the browsed flag on.
        /// </summary>
        private Boolean _isUserBrowsedDs100UpdateFile = false;
        private String _ds100UpdateFilePathEnteredByUser;
        private Boolean _isUpdateFirmwareBtnEnabled = false;
        private Boolean _isUserAbleToEditDs100UpdateFilePath = true;
        private String _ds100FirmwareUpdateBrowseBtnText;
        private IMvxCommand _ds100UpdateFileBrowseBtnCommand;
        private String _ds100FirmwareUpdateBtnText;
        private IMvxCommand _updateFirmwareBtnCommand;
        private Boolean _isDs100UpdateInProgressViewVisible;
        private String _ds100CopyFirmwareHeading;
        /// <summary>
        /// Starts as an empty string with progress at 0. Each UpdateProgress assignment rewrites it
        /// to the decimal text of the number.
        /// </summary>
        private String _updateProgressIndicator = string.Empty;
        private int _updateProgress = 0;
        /// <summary>
        /// A public field assigned once in the constructor. A value reported through it reaches
        /// UpdateProgress on the synchronization context captured at construction.
        /// </summary>
        public IProgress<int> ProgressProvider;
        private String _ds100CancelUpdateBtnText;
        private IMvxCommand _cancelClickedDuringUpdateFirmware;
        private Boolean _isDs100RebootInProgressViewVisible;
        private String _ds100InstallFirmwareHeading;
        private String _ds100InstallFirmwareContent;
        private String _ds100InstallFirmwareContent2;
        private String _ds100InstallFirmwareContent3;
        private Boolean _isDs100UpdateProgressSuccess;
        private String _updateSuccessMessageImage;
        private String _ds100UpdateSuccessHeading;
        private String _ds100UpdateSuccessContent;
        private String _updateShowCurrentVersion;
        private String _updateSuccessMessageVersionInfo;
        private String _ds100UpdateDoneBtnText;
        private IMvxCommand _updateProgressCompleteDoneCommand;
        private Boolean _isDs100UpdateNotSuccess;
        private String _updateFailMessageImage;
        private String _ds100UpdateFailHeading;
        private String _ds100UpdateFailContent;
        private String _updateFailedMessageVersionInfo;
        private IMvxCommand _updateProgressFailedDoneCommand;
        private Boolean _isDs100UpdateCancelled;
        private String _ds100UpdateCancelledHeading;
        private IMvxCommand _updateProgressCancelledDoneCommand;
        /// <summary>
        /// Max-credentials dialog state. Selecting a credential through
        /// SelectedDs100CredentialInAddAccount enables the delete button, marks the selection and
        /// pulses the delete-button focus flag.
        /// </summary>
        private Boolean _isMaxDs100CredentialsViewEnabled;
        private String _maxDs100Heading;
        private String _maxDs100SubHeading;
        private String _maxDs100Content;
        private String _credentialIdHeading;
        private String _organizationIdHeading;
        private String _credentialNameHeading;
        private MvxObservableCollection<Ds100CredentialData> _listOfDs100CredentialsInAddAccount;
        private Ds100CredentialData _selectedDs100CredentialInAddAccount;
        private Boolean _isOtpCredentialSelected;
        private String _maxDs100WarningContent1;
        private String _maxDs100WarningContent2;
        private String _maxDs100DialogCancelBtnText;
        private IMvxCommand _closeMaxDs100DevicesPrompt;
        private String _maxDs100DialogDeleteBtnText;
        private IMvxCommand _continueAfterUserSelectsFromCredentialList;
        private Boolean _isDeleteDs100CredBtnEnabled;
        private Boolean _isMaxCredDeleteBtnFocused;
        private Boolean _isPtBrLocale;
        private Boolean _isSpanishLocale;
        /// <summary>
        /// Multiple-device dialog state. Selecting a device through SelectedDs100Device enables the
        /// continue button and pulses its focus flag. Callers set the headings, the list and the
        /// commands.
        /// </summary>
        private Boolean _isMultipleDs100ViewEnabled;
        private String _multipleDs100Heading;
        private String _multipleDs100SubHeading;
        private String _multipleDs100ListHeadingOne;
        private String _mulitpleDs100ListHeadingTwo;
        private MvxObservableCollection<Ds100AuthenticatorData> _listOfDs100Devices;
        private Ds100AuthenticatorData _selectedDs100Device;
        private String _multipleDs100DialogCancelBtnText;
        private IMvxCommand _closeMultipleDs100DevicesPrompt;
        private String _multipleDs100DialogContinueBtnText;
        private IMvxCommand _continueAfterUserSelectsFromDs100List;
        private Boolean _isContinueBtnEnabled;
        private Boolean _isContinueBtnFocused;
        /// <summary>
        /// Device-not-detected and network-unreachable dialogs. RemoveReferencesToStrings nulls the
        /// network dialog texts, although LoadAllStrings does not fill them.
        /// </summary>
        private Boolean _isUserInfoForDs100DialogVisible;
        private String _dialogTitleDs100NotDetect;
        private String _dialogContentDs100NotDetect;
        private String _dialogBtnTextDs100NotDetect;
        private Boolean _dialogOnFocusDs100NotDetect;
        private IMvxCommand _closeUserInfoDialogCommand;
        private Boolean _isNetworkUnreachableDs100DialogVisible;
        private String _dialogTitleNwNotReach;
        private String _dialogContentNwNotReach;
        private String _dialogContentNwNotReachExtended;
        private String _dialogCancelBtnTextNwNotReach;
        private String _dialogRetryBtnTextNwNotReach;
        private Boolean _bringRetryBtnToFocus;
        private IMvxCommand _closeNetworkUnreachableDialogCommand;
        private IMvxCommand _retryForNetNotReachableCommand;
        /// <summary>
        /// OTP-added success pane and the waiting pane with its spinner. The model only stores
        /// these values and raises notifications for them.
        /// </summary>
        private Boolean _isOtpAddedSuccess;
        private String _displayImagePath;
        private String _otpCreateSuccessHeading;
        private String _otpCreateSuccessContent;
        private String _otpCreateSuccessSubContentList1;
        private String _otpCreateSuccessBtnText;
        private Boolean _isOtpDoneBtnOnFocus;
        private Boolean _isAddWaitingPaneVisible;
        private String _addingOtpHeadingText;
        private String _addingOtpContentText;
        private Boolean _isDs100SpinnerVisible;
        private IMvxCommand _otpSuccessDoneBtnCommand;

        /// <summary>
        /// Commands are created before the strings. While the constructor runs, no handler can be
        /// attached yet, so the notifications these setters raise reach no one.
        /// </summary>
        public Ds100AuthenticatorModel()
        {
            LoadAllCommands();
            LoadAllStrings();
            // Progress<int> captures the SynchronizationContext current at construction, and
            // reports from a worker thread are posted back to it. Constructing the model on the UI
            // thread therefore makes UpdateProgress run there. If the thread has no context, the
            // callbacks run on the thread pool.
            ProgressProvider = new Progress<int>(percent =>
            {
                // Example: a worker calls ProgressProvider.Report(42). The callback sets
                // UpdateProgress to 42, which sets UpdateProgressIndicator to "42" and raises both
                // notifications.
                UpdateProgress = percent;
            });
        }

        /// <summary>
        /// The finalizer runs only after no references to the model remain. It detaches the
        /// PropertyChanged handlers first, then clears the commands and the strings, so the setters
        /// notify no view from the finalizer thread.
        /// </summary>
        ~Ds100AuthenticatorModel()
        {
            PropertyChanged = null;
            RemoveReferencesToCommands();
            RemoveReferencesToStrings();
        }

        /// <summary>
        /// Raised from every setter with the literal property name, every time the setter runs,
        /// even when the new value equals the old one.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(String propertyName)
        {
            // The delegate is copied to a local first. If another thread removes a subscriber
            // between the null check and the call, the local copy still holds a delegate to
            // invoke, so the call never hits a null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Each property below follows one pattern: the setter writes the field, then raises
        /// PropertyChanged with a hand-written name string. That string must match the property
        /// name exactly as spelled, or bindings stop updating. No equality check is made before
        /// notifying.
        /// </summary>
        public IMvxCommand DS100LockedCommand
        {
            get { return _dS100LockedCommand; }
            set
            {
                _dS100LockedCommand = value;
                OnPropertyChanged("DS100LockedCommand");
            }
        }

        public String DS100DeviceLockedText
        {
            get { return _dS100DeviceLockedText; }
            set
            {
                _dS100DeviceLockedText = value;
                OnPropertyChanged("DS100DeviceLockedText");
            }
        }

        public String DS100Name
        {
            get { return _dS100Name; }
            set
            {
                _dS100Name = value;
                OnPropertyChanged("DS100Name");
            }
        }

        public String DS100ImagePath
        {
            get { return _dS100ImagePath; }
            set
            {
                _dS100ImagePath = value;
                OnPropertyChanged("DS100ImagePath");
            }
        }

        public Boolean IsDS100DeviceLockVisible
        {
            get { return _isDS100DeviceLockVisible; }
            set
            {
                _isDS100DeviceLockVisible = value;
                OnPropertyChanged("IsDS100DeviceLockVisible");
            }
        }

        public Boolean IsDeleteOtpCredWarningVisible
        {
            get { return _isDeleteOtpCredWarningVisible; }
            set
            {
                _isDeleteOtpCredWarningVisible = value;
                OnPropertyChanged("IsDeleteOtpCredWarningVisible");
            }
        }

        public String DeleteDs100WarningHeading
        {
            get { return _deleteDs100WarningHeading; }
            set
            {
                _deleteDs100WarningHeading = value;
                OnPropertyChanged("DeleteDs100WarningHeading");
            }
        }

        public String DeleteDs100WarningContent1
        {
            get { return _deleteDs100WarningContent1; }
            set
            {
                _deleteDs100WarningContent1 = value;
                OnPropertyChanged("DeleteDs100WarningContent1");
            }
        }

        public String DeleteDs100WarningContent2
        {
            get { return _deleteDs100WarningContent2; }
            set
            {
                _deleteDs100WarningContent2 = value;
                OnPropertyChanged("DeleteDs100WarningContent2");
            }
        }

        public String DeleteDs100DialogCancelBtnText
        {
            get { return _deleteDs100DialogCancelBtnText; }
            set
            {
                _deleteDs100DialogCancelBtnText = value;
                OnPropertyChanged("DeleteDs100DialogCancelBtnText");
            }
        }

        public String DeleteDs100DialogConfirmBtnText
        {
            get { return _deleteDs100DialogConfirmBtnText; }
            set
            {
                _deleteDs100DialogConfirmBtnText = value;
                OnPropertyChanged("DeleteDs100DialogConfirmBtnText");
            }
        }

        public IMvxCommand CloseDeleteCredWarningPrompt
        {
            get { return _closeDeleteCredWarningPrompt; }
            set
            {
                _closeDeleteCredWarningPrompt = value;
                OnPropertyChanged("CloseDeleteCredWarningPrompt");
            }
        }

        public IMvxCommand DeleteDs100CredConfirmCommand
        {
            get { return _deleteDs100CredConfirmCommand; }
            set
            {
                _deleteDs100CredConfirmCommand = value;
                OnPropertyChanged("DeleteDs100CredConfirmCommand");
            }
        }

        public String Ds100NoCredPresentHeading
        {
            get { return _ds100NoCredPresentHeading; }
            set
            {
                _ds100NoCredPresentHeading = value;
                OnPropertyChanged("Ds100NoCredPresentHeading");
            }
        }

        public Boolean IsDs100NoCredViewVisible
        {
            get { return _isDs100NoCredViewVisible; }
            set
            {
                _isDs100NoCredViewVisible = value;
                OnPropertyChanged("IsDs100NoCredViewVisible");
            }
        }

        /// <summary>
        /// Bound under this name but stored in _isDS100ListViewEnabled. Its initial true makes the
        /// list usable before any warning has opened.
        /// </summary>
        public Boolean IsDs100ListViewEnabled
        {
            get { return _isDS100ListViewEnabled; }
            set
            {
                _isDS100ListViewEnabled = value;
                OnPropertyChanged("IsDs100ListViewEnabled");
            }
        }

        public Boolean IsDs100ListViewVisible
        {
            get { return _isDs100ListViewVisible; }
            set
            {
                _isDs100ListViewVisible = value;
                OnPropertyChanged("IsDs100ListViewVisible");
            }
        }

        public String Ds100ManageOtpHeading
        {
            get { return _ds100ManageOtpHeading; }
            set
            {
                _ds100ManageOtpHeading = value;
                OnPropertyChanged("Ds100ManageOtpHeading");
            }
        }

        public String Ds100ChangeOtpPinBtnText
        {
            get { return _ds100ChangeOtpPinBtnText; }
            set
            {
                _ds100ChangeOtpPinBtnText = value;
                OnPropertyChanged("Ds100ChangeOtpPinBtnText");
            }
        }

        public IMvxCommand ChangeOtpPinBtnCommand
        {
            get { return _changeOtpPinBtnCommand; }
            set
            {
                _changeOtpPinBtnCommand = value;
                OnPropertyChanged("ChangeOtpPinBtnCommand");
            }
        }

        public Boolean IsDs100ChangePinBtnEnabled
        {
            get { return _isDs100ChangePinBtnEnabled; }
            set
            {
                _isDs100ChangePinBtnEnabled = value;
                OnPropertyChanged("IsDs100ChangePinBtnEnabled");
            }
        }

        public String Ds100CredDeleteBtnText
        {
            get { return _ds100CredDeleteBtnText; }
            set
            {
                _ds100CredDeleteBtnText = value;
                OnPropertyChanged("Ds100CredDeleteBtnText");
            }
        }

        public Boolean IsDs100CredentialSelected
        {
            get { return _isDs100CredentialSelected; }
            set
            {
                _isDs100CredentialSelected = value;
                OnPropertyChanged("IsDs100CredentialSelected");
            }
        }

        public IMvxCommand DeleteSelectedDs100Credential
        {
            get { return _deleteSelectedDs100Credential; }
            set
            {
                _deleteSelectedDs100Credential = value;
                OnPropertyChanged("DeleteSelectedDs100Credential");
            }
        }

        public Boolean IsDeleteOtpConfirmBtnFocused
        {
            get { return _isDeleteOtpConfirmBtnFocused; }
            set
            {
                _isDeleteOtpConfirmBtnFocused = value;
                OnPropertyChanged("IsDeleteOtpConfirmBtnFocused");
            }
        }

        public String Ds100ManageOtpCredListCredIdHeading
        {
            get { return _ds100ManageOtpCredListCredIdHeading; }
            set
            {
                _ds100ManageOtpCredListCredIdHeading = value;
                OnPropertyChanged("Ds100ManageOtpCredListCredIdHeading");
            }
        }

        public String Ds100ManageOtpCredListOrgIdHeading
        {
            get { return _ds100ManageOtpCredListOrgIdHeading; }
            set
            {
                _ds100ManageOtpCredListOrgIdHeading = value;
                OnPropertyChanged("Ds100ManageOtpCredListOrgIdHeading");
            }
        }

        public String Ds100ManageOtpCredListCredNameHeading
        {
            get { return _ds100ManageOtpCredListCredNameHeading; }
            set
            {
                _ds100ManageOtpCredListCredNameHeading = value;
                OnPropertyChanged("Ds100ManageOtpCredListCredNameHeading");
            }
        }

        public ObservableCollection<Ds100CredentialData> ListOfDs100Credentials
        {
            get { return _listOfDs100Credentials; }
            set
            {
                _listOfDs100Credentials = value;
                OnPropertyChanged("ListOfDs100Credentials");
            }
        }

        public Ds100CredentialData SelectedDs100Credential
        {
            get { return _selectedDs100Credential; }
            set
            {
                _selectedDs100Credential = value;
                // Every assignment sets both flags true, including null or a repeat of the same
                // item. Nothing in the model sets them back to false. Both flag notifications are
                // raised before the notification for the selection itself.
                IsDs100CredentialSelected = true;
                IsDs100ChangePinBtnEnabled = true;
                OnPropertyChanged("SelectedDs100Credential");
            }
        }

        public Boolean IsOtpManagementVisible
        {
            get { return _isOtpManagementVisible; }
            set
            {
                _isOtpManagementVisible = value;
                OnPropertyChanged("IsOtpManagementVisible");
            }
        }

        public Boolean IsManageFirmwareVisible
        {
            get { return _isManageFirmwareVisible; }
            set
            {
                _isManageFirmwareVisible = value;
                OnPropertyChanged("IsManageFirmwareVisible");
            }
        }

        public Boolean IsZhCnLocale
        {
            get { return _isZhCnLocale; }
            set
            {
                _isZhCnLocale = value;
                OnPropertyChanged("IsZhCnLocale");
            }
        }

        public Boolean IsJaJpLocale
        {
            get { return _isJaJpLocale; }
            set
            {
                _isJaJpLocale = value;
                OnPropertyChanged("IsJaJpLocale");
            }
        }

        public Boolean IsDs100UpdateFirmwareInitialViewVisible
        {
            get { return _isDs100UpdateFirmwareInitialViewVisible; }
            set
            {
                _isDs100UpdateFirmwareInitialViewVisible = value;
                OnPropertyChanged("IsDs100UpdateFirmwareInitialViewVisible");
            }
        }

        public String Ds100CurrentFirmwareVersionLabel
        {
            get { return _ds100CurrentFirmwareVersionLabel; }
            set
            {
                _ds100CurrentFirmwareVersionLabel = value;
                OnPropertyChanged("Ds100CurrentFirmwareVersionLabel");
            }
        }

        public String FirmwareVersion
        {
            get { return _firmwareVersion; }
            set
            {
                _firmwareVersion = value;
                OnPropertyChanged("FirmwareVersion");
            }
        }

        public String UpdateFirmwareLabel
        {
            get { return _updateFirmwareLabel; }
            set
            {
                _updateFirmwareLabel = value;
                OnPropertyChanged("UpdateFirmwareLabel");
            }
        }

        public String Ds100FirmwareUpdateTextBoxLabel
        {
            get { return _ds100FirmwareUpdateTextBoxLabel; }
            set
            {
                _ds100FirmwareUpdateTextBoxLabel = value;
                OnPropertyChanged("Ds100FirmwareUpdateTextBoxLabel");
            }
        }

        public String Ds100UpdateFileDisplayName
        {
            get { return _ds100UpdateFileDisplayName; }
            set
            {
                _ds100UpdateFileDisplayName = value;
                OnPropertyChanged("Ds100UpdateFileDisplayName");
            }
        }

        public Boolean IsUserBrowsedDs100UpdateFile
        {
            get { return _isUserBrowsedDs100UpdateFile; }
            set
            {
                _isUserBrowsedDs100UpdateFile = value;
                OnPropertyChanged("IsUserBrowsedDs100UpdateFile");
            }
        }

        public String Ds100UpdateFilePathEnteredByUser
        {
            get { return _ds100UpdateFilePathEnteredByUser; }
            set
            {
                _ds100UpdateFilePathEnteredByUser = value;
                // The field is written first so that CheckAndEnableUpdateFirmwareBtn reads the new
                // path. As a result, the IsUpdateFirmwareBtnEnabled notification comes before this
                // property's own. Typed paths and browsed paths both pass through here.
                CheckAndEnableUpdateFirmwareBtn();
                OnPropertyChanged("Ds100UpdateFilePathEnteredByUser");
            }
        }

        public Boolean IsUpdateFirmwareBtnEnabled
        {
            get { return _isUpdateFirmwareBtnEnabled; }
            set
            {
                _isUpdateFirmwareBtnEnabled = value;
                OnPropertyChanged("IsUpdateFirmwareBtnEnabled");
            }
        }

        public Boolean IsUserAbleToEditDs100UpdateFilePath
        {
            get { return _isUserAbleToEditDs100UpdateFilePath; }
            set
            {
                _isUserAbleToEditDs100UpdateFilePath = value;
                OnPropertyChanged("IsUserAbleToEditDs100UpdateFilePath");
            }
        }

        public String Ds100FirmwareUpdateBrowseBtnText
        {
            get { return _ds100FirmwareUpdateBrowseBtnText; }
            set
            {
                _ds100FirmwareUpdateBrowseBtnText = value;
                OnPropertyChanged("Ds100FirmwareUpdateBrowseBtnText");
            }
        }

        public IMvxCommand Ds100UpdateFileBrowseBtnCommand
        {
            get { return _ds100UpdateFileBrowseBtnCommand; }
            set
            {
                _ds100UpdateFileBrowseBtnCommand = value;
                OnPropertyChanged("Ds100UpdateFileBrowseBtnCommand");
            }
        }

        public String Ds100FirmwareUpdateBtnText
        {
            get { return _ds100FirmwareUpdateBtnText; }
            set
            {
                _ds100FirmwareUpdateBtnText = value;
                OnPropertyChanged("Ds100FirmwareUpdateBtnText");
            }
        }

        public IMvxCommand UpdateFirmwareBtnCommand
        {
            get { return _updateFirmwareBtnCommand; }
            set
            {
                _updateFirmwareBtnCommand = value;
                OnPropertyChanged("UpdateFirmwareBtnCommand");
            }
        }

        public Boolean IsDs100UpdateInProgressViewVisible
        {
            get { return _isDs100UpdateInProgressViewVisible; }
            set
            {
                _isDs100UpdateInProgressViewVisible = value;
                OnPropertyChanged("IsDs100UpdateInProgressViewVisible");
            }
        }

        public String Ds100CopyFirmwareHeading
        {
            get { return _ds100CopyFirmwareHeading; }
            set
            {
                _ds100CopyFirmwareHeading = value;
                OnPropertyChanged("Ds100CopyFirmwareHeading");
            }
        }

        public String UpdateProgressIndicator
        {
            get { return _updateProgressIndicator; }
            set
            {
                _updateProgressIndicator = value;
                OnPropertyChanged("UpdateProgressIndicator");
            }
        }

        public int UpdateProgress
        {
            get { return _updateProgress; }
            set
            {
                _updateProgress = value;
                // Keeps the text form in step with the number, so 100 becomes "100". The indicator
                // notification is raised before the one for UpdateProgress.
                UpdateProgressIndicator = _updateProgress.ToString();
                OnPropertyChanged("UpdateProgress");
            }
        }

        public String Ds100CancelUpdateBtnText
        {
            get { return _ds100CancelUpdateBtnText; }
            set
            {
                _ds100CancelUpdateBtnText = value;
                OnPropertyChanged("Ds100CancelUpdateBtnText");
            }
        }

        public IMvxCommand CancelClickedDuringUpdateFirmware
        {
            get { return _cancelClickedDuringUpdateFirmware; }
            set
            {
                _cancelClickedDuringUpdateFirmware = value;
                OnPropertyChanged("CancelClickedDuringUpdateFirmware");
            }
        }

        public Boolean IsDs100RebootInProgressViewVisible
        {
            get { return _isDs100RebootInProgressViewVisible; }
            set
            {
                _isDs100RebootInProgressViewVisible = value;
                OnPropertyChanged("IsDs100RebootInProgressViewVisible");
            }
        }

        public String Ds100InstallFirmwareHeading
        {
            get { return _ds100InstallFirmwareHeading; }
            set
            {
                _ds100InstallFirmwareHeading = value;
                OnPropertyChanged("Ds100InstallFirmwareHeading");
            }
        }

        public String Ds100InstallFirmwareContent
        {
            get { return _ds100InstallFirmwareContent; }
            set
            {
                _ds100InstallFirmwareContent = value;
                OnPropertyChanged("Ds100InstallFirmwareContent");
            }
        }

        public String Ds100InstallFirmwareContent2
        {
            get { return _ds100InstallFirmwareContent2; }
            set
            {
                _ds100InstallFirmwareContent2 = value;
                OnPropertyChanged("Ds100InstallFirmwareContent2");
            }
        }

        public String Ds100InstallFirmwareContent3
        {
            get { return _ds100InstallFirmwareContent3; }
            set
            {
                _ds100InstallFirmwareContent3 = value;
                OnPropertyChanged("Ds100InstallFirmwareContent3");
            }
        }

        public Boolean IsDs100UpdateProgressSuccess
        {
            get { return _isDs100UpdateProgressSuccess; }
            set
            {
                _isDs100UpdateProgressSuccess = value;
                OnPropertyChanged("IsDs100UpdateProgressSuccess");
            }
        }

        public String UpdateSuccessMessageImage
        {
            get { return _updateSuccessMessageImage; }
            set
            {
                _updateSuccessMessageImage = value;
                OnPropertyChanged("UpdateSuccessMessageImage");
            }
        }

        public String Ds100UpdateSuccessHeading
        {
            get { return _ds100UpdateSuccessHeading; }
            set
            {
                _ds100UpdateSuccessHeading = value;
                OnPropertyChanged("Ds100UpdateSuccessHeading");
            }
        }

        public String Ds100UpdateSuccessContent
        {
            get { return _ds100UpdateSuccessContent; }
            set
            {
                _ds100UpdateSuccessContent = value;
                OnPropertyChanged("Ds100UpdateSuccessContent");
            }
        }

        public String UpdateShowCurrentVersion
        {
            get { return _updateShowCurrentVersion; }
            set
            {
                _updateShowCurrentVersion = value;
                OnPropertyChanged("UpdateShowCurrentVersion");
            }
        }

        public String UpdateSuccessMessageVersionInfo
        {
            get { return _updateSuccessMessageVersionInfo; }
            set
            {
                _updateSuccessMessageVersionInfo = value;
                OnPropertyChanged("UpdateSuccessMessageVersionInfo");
            }
        }

        public String Ds100UpdateDoneBtnText
        {
            get { return _ds100UpdateDoneBtnText; }
            set
            {
                _ds100UpdateDoneBtnText = value;
                OnPropertyChanged("Ds100UpdateDoneBtnText");
            }
        }

        public IMvxCommand UpdateProgressCompleteDoneCommand
        {
            get { return _updateProgressCompleteDoneCommand; }
            set
            {
                _updateProgressCompleteDoneCommand = value;
                OnPropertyChanged("UpdateProgressCompleteDoneCommand");
            }
        }

        public Boolean IsDs100UpdateNotSuccess
        {
            get { return _isDs100UpdateNotSuccess; }
            set
            {
                _isDs100UpdateNotSuccess = value;
                OnPropertyChanged("IsDs100UpdateNotSuccess");
            }
        }

        public String UpdateFailMessageImage
        {
            get { return _updateFailMessageImage; }
            set
            {
                _updateFailMessageImage = value;
                OnPropertyChanged("UpdateFailMessageImage");
            }
        }

        public String Ds100UpdateFailHeading
        {
            get { return _ds100UpdateFailHeading; }
            set
            {
                _ds100UpdateFailHeading = value;
                OnPropertyChanged("Ds100UpdateFailHeading");
            }
        }

        public String Ds100UpdateFailContent
        {
            get { return _ds100UpdateFailContent; }
            set
            {
                _ds100UpdateFailContent = value;
                OnPropertyChanged("Ds100UpdateFailContent");
            }
        }

        public String UpdateFailedMessageVersionInfo
        {
            get { return _updateFailedMessageVersionInfo; }
            set
            {
                _updateFailedMessageVersionInfo = value;
                OnPropertyChanged("UpdateFailedMessageVersionInfo");
            }
        }

        public IMvxCommand UpdateProgressFailedDoneCommand
        {
            get { return _updateProgressFailedDoneCommand; }
            set
            {
                _updateProgressFailedDoneCommand = value;
                OnPropertyChanged("UpdateProgressFailedDoneCommand");
            }
        }

        public Boolean IsDs100UpdateCancelled
        {
            get { return _isDs100UpdateCancelled; }
            set
            {
                _isDs100UpdateCancelled = value;
                OnPropertyChanged("IsDs100UpdateCancelled");
            }
        }

        public String Ds100UpdateCancelledHeading
        {
            get { return _ds100UpdateCancelledHeading; }
            set
            {
                _ds100UpdateCancelledHeading = value;
                OnPropertyChanged("Ds100UpdateCancelledHeading");
            }
        }

        public IMvxCommand UpdateProgressCancelledDoneCommand
        {
            get { return _updateProgressCancelledDoneCommand; }
            set
            {
                _updateProgressCancelledDoneCommand = value;
                OnPropertyChanged("UpdateProgressCancelledDoneCommand");
            }
        }

        public Boolean IsMaxDs100CredentialsViewEnabled
        {
            get { return _isMaxDs100CredentialsViewEnabled; }
            set
            {
                _isMaxDs100CredentialsViewEnabled = value;
                OnPropertyChanged("IsMaxDs100CredentialsViewEnabled");
            }
        }

        public String MaxDs100Heading
        {
            get { return _maxDs100Heading; }
            set
            {
                _maxDs100Heading = value;
                OnPropertyChanged("MaxDs100Heading");
            }
        }

        public String MaxDs100SubHeading
        {
            get { return _maxDs100SubHeading; }
            set
            {
                _maxDs100SubHeading = value;
                OnPropertyChanged("MaxDs100SubHeading");
            }
        }

        public String MaxDs100Content
        {
            get { return _maxDs100Content; }
            set
            {
                _maxDs100Content = value;
                OnPropertyChanged("MaxDs100Content");
            }
        }

        public String CredentialIdHeading
        {
            get { return _credentialIdHeading; }
            set
            {
                _credentialIdHeading = value;
                OnPropertyChanged("CredentialIdHeading");
            }
        }

        public String OrganizationIdHeading
        {
            get { return _organizationIdHeading; }
            set
            {
                _organizationIdHeading = value;
                OnPropertyChanged("OrganizationIdHeading");
            }
        }

        public String CredentialNameHeading
        {
            get { return _credentialNameHeading; }
            set
            {
                _credentialNameHeading = value;
                OnPropertyChanged("CredentialNameHeading");
            }
        }

        public MvxObservableCollection<Ds100CredentialData> ListOfDs100CredentialsInAddAccount
        {
            get { return _listOfDs100CredentialsInAddAccount; }
            set
            {
                _listOfDs100CredentialsInAddAccount = value;
                OnPropertyChanged("ListOfDs100CredentialsInAddAccount");
            }
        }

        public Ds100CredentialData SelectedDs100CredentialInAddAccount
        {
            get { return _selectedDs100CredentialInAddAccount; }
            set
            {
                _selectedDs100CredentialInAddAccount = value;
                // Any assignment, including null, enables the delete button and marks a selection.
                // It then pulses the focus flag, and the selection notification is raised last.
                IsDeleteDs100CredBtnEnabled = true;
                IsOtpCredentialSelected = true;
                BringDeleteDs100CredBtnToFocus();
                OnPropertyChanged("SelectedDs100CredentialInAddAccount");
            }
        }

        public Boolean IsOtpCredentialSelected
        {
            get { return _isOtpCredentialSelected; }
            set
            {
                _isOtpCredentialSelected = value;
                OnPropertyChanged("IsOtpCredentialSelected");
            }
        }

        public String MaxDs100WarningContent1
        {
            get { return _maxDs100WarningContent1; }
            set
            {
                _maxDs100WarningContent1 = value;
                OnPropertyChanged("MaxDs100WarningContent1");
            }
        }

        public String MaxDs100WarningContent2
        {
            get { return _maxDs100WarningContent2; }
            set
            {
                _maxDs100WarningContent2 = value;
                OnPropertyChanged("MaxDs100WarningContent2");
            }
        }

        public String MaxDs100DialogCancelBtnText
        {
            get { return _maxDs100DialogCancelBtnText; }
            set
            {
                _maxDs100DialogCancelBtnText = value;
                OnPropertyChanged("MaxDs100DialogCancelBtnText");
            }
        }

        public IMvxCommand CloseMaxDs100DevicesPrompt
        {
            get { return _closeMaxDs100DevicesPrompt; }
            set
            {
                _closeMaxDs100DevicesPrompt = value;
                OnPropertyChanged("CloseMaxDs100DevicesPrompt");
            }
        }

        public String MaxDs100DialogDeleteBtnText
        {
            get { return _maxDs100DialogDeleteBtnText; }
            set
            {
                _maxDs100DialogDeleteBtnText = value;
                OnPropertyChanged("MaxDs100DialogDeleteBtnText");
            }
        }

        public IMvxCommand ContinueAfterUserSelectsFromCredentialList
        {
            get { return _continueAfterUserSelectsFromCredentialList; }
            set
            {
                _continueAfterUserSelectsFromCredentialList = value;
                OnPropertyChanged("ContinueAfterUserSelectsFromCredentialList");
            }
        }

        public Boolean IsDeleteDs100CredBtnEnabled
        {
            get { return _isDeleteDs100CredBtnEnabled; }
            set
            {
                _isDeleteDs100CredBtnEnabled = value;
                OnPropertyChanged("IsDeleteDs100CredBtnEnabled");
            }
        }

        public Boolean IsMaxCredDeleteBtnFocused
        {
            get { return _isMaxCredDeleteBtnFocused; }
            set
            {
                _isMaxCredDeleteBtnFocused = value;
                OnPropertyChanged("IsMaxCredDeleteBtnFocused");
            }
        }

        public Boolean IsPtBrLocale
        {
            get { return _isPtBrLocale; }
            set
            {
                _isPtBrLocale = value;
                OnPropertyChanged("IsPtBrLocale");
            }
        }

        public Boolean IsSpanishLocale
        {
            get { return _isSpanishLocale; }
            set
            {
                _isSpanishLocale = value;
                OnPropertyChanged("IsSpanishLocale");
            }
        }

        public Boolean IsMultipleDs100ViewEnabled
        {
            get { return _isMultipleDs100ViewEnabled; }
            set
            {
                _isMultipleDs100ViewEnabled = value;
                OnPropertyChanged("IsMultipleDs100ViewEnabled");
            }
        }

        public String MultipleDs100Heading
        {
            get { return _multipleDs100Heading; }
            set
            {
                _multipleDs100Heading = value;
                OnPropertyChanged("MultipleDs100Heading");
            }
        }

        public String MultipleDs100SubHeading
        {
            get { return _multipleDs100SubHeading; }
            set
            {
                _multipleDs100SubHeading = value;
                OnPropertyChanged("MultipleDs100SubHeading");
            }
        }

        public String MultipleDs100ListHeadingOne
        {
            get { return _multipleDs100ListHeadingOne; }
            set
            {
                _multipleDs100ListHeadingOne = value;
                OnPropertyChanged("MultipleDs100ListHeadingOne");
            }
        }

        /// <summary>
        /// The property name and its notification string share this spelling, so a binding must use
        /// it exactly as written.
        /// </summary>
        public String MulitpleDs100ListHeadingTwo
        {
            get { return _mulitpleDs100ListHeadingTwo; }
            set
            {
                _mulitpleDs100ListHeadingTwo = value;
                OnPropertyChanged("MulitpleDs100ListHeadingTwo");
            }
        }

        public MvxObservableCollection<Ds100AuthenticatorData> ListOfDs100Devices
        {
            get { return _listOfDs100Devices; }
            set
            {
                _listOfDs100Devices = value;
                OnPropertyChanged("ListOfDs100Devices");
            }
        }

        public Ds100AuthenticatorData SelectedDs100Device
        {
            get { return _selectedDs100Device; }
            set
            {
                _selectedDs100Device = value;
                // Every assignment, even a null selection, enables Continue and pulses its focus
                // flag before the selection notification is raised.
                IsContinueBtnEnabled = true;
                BringContinueBtnToFocus();
                OnPropertyChanged("SelectedDs100Device");
            }
        }

        public String MultipleDs100DialogCancelBtnText
        {
            get { return _multipleDs100DialogCancelBtnText; }
            set
            {
                _multipleDs100DialogCancelBtnText = value;
                OnPropertyChanged("MultipleDs100DialogCancelBtnText");
            }
        }

        public IMvxCommand CloseMultipleDs100DevicesPrompt
        {
            get { return _closeMultipleDs100DevicesPrompt; }
            set
            {
                _closeMultipleDs100DevicesPrompt = value;
                OnPropertyChanged("CloseMultipleDs100DevicesPrompt");
            }
        }

        public String MultipleDs100DialogContinueBtnText
        {
            get { return _multipleDs100DialogContinueBtnText; }
            set
            {
                _multipleDs100DialogContinueBtnText = value;
                OnPropertyChanged("MultipleDs100DialogContinueBtnText");
            }
        }

        public IMvxCommand ContinueAfterUserSelectsFromDs100List
        {
            get { return _continueAfterUserSelectsFromDs100List; }
            set
            {
                _continueAfterUserSelectsFromDs100List = value;
                OnPropertyChanged("ContinueAfterUserSelectsFromDs100List");
            }
        }

        public Boolean IsContinueBtnEnabled
        {
            get { return _isContinueBtnEnabled; }
            set
            {
                _isContinueBtnEnabled = value;
                OnPropertyChanged("IsContinueBtnEnabled");
            }
        }

        public Boolean IsContinueBtnFocused
        {
            get { return _isContinueBtnFocused; }
            set
            {
                _isContinueBtnFocused = value;
                OnPropertyChanged("IsContinueBtnFocused");
            }
        }

        public Boolean IsUserInfoForDs100DialogVisible
        {
            get { return _isUserInfoForDs100DialogVisible; }
            set
            {
                _isUserInfoForDs100DialogVisible = value;
                OnPropertyChanged("IsUserInfoForDs100DialogVisible");
            }
        }

        public String DialogTitleDs100NotDetect
        {
            get { return _dialogTitleDs100NotDetect; }
            set
            {
                _dialogTitleDs100NotDetect = value;
                OnPropertyChanged("DialogTitleDs100NotDetect");
            }
        }

        public String DialogContentDs100NotDetect
        {
            get { return _dialogContentDs100NotDetect; }
            set
            {
                _dialogContentDs100NotDetect = value;
                OnPropertyChanged("DialogContentDs100NotDetect");
            }
        }

        public String DialogBtnTextDs100NotDetect
        {
            get { return _dialogBtnTextDs100NotDetect; }
            set
            {
                _dialogBtnTextDs100NotDetect = value;
                OnPropertyChanged("DialogBtnTextDs100NotDetect");
            }
        }

        public Boolean DialogOnFocusDs100NotDetect
        {
            get { return _dialogOnFocusDs100NotDetect; }
            set
            {
                _dialogOnFocusDs100NotDetect = value;
                OnPropertyChanged("DialogOnFocusDs100NotDetect");
            }
        }

        public IMvxCommand CloseUserInfoDialogCommand
        {
            get { return _closeUserInfoDialogCommand; }
            set
            {
                _closeUserInfoDialogCommand = value;
                OnPropertyChanged("CloseUserInfoDialogCommand");
            }
        }

        public Boolean IsNetworkUnreachableDs100DialogVisible
        {
            get { return _isNetworkUnreachableDs100DialogVisible; }
            set
            {
                _isNetworkUnreachableDs100DialogVisible = value;
                OnPropertyChanged("IsNetworkUnreachableDs100DialogVisible");
            }
        }

        public String DialogTitleNwNotReach
        {
            get { return _dialogTitleNwNotReach; }
            set
            {
                _dialogTitleNwNotReach = value;
                OnPropertyChanged("DialogTitleNwNotReach");
            }
        }

        public String DialogContentNwNotReach
        {
            get { return _dialogContentNwNotReach; }
            set
            {
                _dialogContentNwNotReach = value;
                OnPropertyChanged("DialogContentNwNotReach");
            }
        }

        public String DialogContentNwNotReachExtended
        {
            get { return _dialogContentNwNotReachExtended; }
            set
            {
                _dialogContentNwNotReachExtended = value;
                OnPropertyChanged("DialogContentNwNotReachExtended");
            }
        }

        public String DialogCancelBtnTextNwNotReach
        {
            get { return _dialogCancelBtnTextNwNotReach; }
            set
            {
                _dialogCancelBtnTextNwNotReach = value;
                OnPropertyChanged("DialogCancelBtnTextNwNotReach");
            }
        }

        public String DialogRetryBtnTextNwNotReach
        {
            get { return _dialogRetryBtnTextNwNotReach; }
            set
            {
                _dialogRetryBtnTextNwNotReach = value;
                OnPropertyChanged("DialogRetryBtnTextNwNotReach");
            }
        }

        public Boolean BringRetryBtnToFocus
        {
            get { return _bringRetryBtnToFocus; }
            set
            {
                _bringRetryBtnToFocus = value;
                OnPropertyChanged("BringRetryBtnToFocus");
            }
        }

        public IMvxCommand CloseNetworkUnreachableDialogCommand
        {
            get { return _closeNetworkUnreachableDialogCommand; }
            set
            {
                _closeNetworkUnreachableDialogCommand = value;
                OnPropertyChanged("CloseNetworkUnreachableDialogCommand");
            }
        }

        public IMvxCommand RetryForNetNotReachableCommand
        {
            get { return _retryForNetNotReachableCommand; }
            set
            {
                _retryForNetNotReachableCommand = value;
                OnPropertyChanged("RetryForNetNotReachableCommand");
            }
        }

        public Boolean IsOtpAddedSuccess
        {
            get { return _isOtpAddedSuccess; }
            set
            {
                _isOtpAddedSuccess = value;
                OnPropertyChanged("IsOtpAddedSuccess");
            }
        }

        public String DisplayImagePath
        {
            get { return _displayImagePath; }
            set
            {
                _displayImagePath = value;
                OnPropertyChanged("DisplayImagePath");
            }
        }

        public String OtpCreateSuccessHeading
        {
            get { return _otpCreateSuccessHeading; }
            set
            {
                _otpCreateSuccessHeading = value;
                OnPropertyChanged("OtpCreateSuccessHeading");
            }
        }

        public String OtpCreateSuccessContent
        {
            get { return _otpCreateSuccessContent; }
            set
            {
                _otpCreateSuccessContent = value;
                OnPropertyChanged("OtpCreateSuccessContent");
            }
        }

        public String OtpCreateSuccessSubContentList1
        {
            get { return _otpCreateSuccessSubContentList1; }
            set
            {
                _otpCreateSuccessSubContentList1 = value;
                OnPropertyChanged("OtpCreateSuccessSubContentList1");
            }
        }

        public String OtpCreateSuccessBtnText
        {
            get { return _otpCreateSuccessBtnText; }
            set
            {
                _otpCreateSuccessBtnText = value;
                OnPropertyChanged("OtpCreateSuccessBtnText");
            }
        }

        public Boolean IsOtpDoneBtnOnFocus
        {
            get { return _isOtpDoneBtnOnFocus; }
            set
            {
                _isOtpDoneBtnOnFocus = value;
                OnPropertyChanged("IsOtpDoneBtnOnFocus");
            }
        }

        public Boolean IsAddWaitingPaneVisible
        {
            get { return _isAddWaitingPaneVisible; }
            set
            {
                _isAddWaitingPaneVisible = value;
                OnPropertyChanged("IsAddWaitingPaneVisible");
            }
        }

        public String AddingOtpHeadingText
        {
            get { return _addingOtpHeadingText; }
            set
            {
                _addingOtpHeadingText = value;
                OnPropertyChanged("AddingOtpHeadingText");
            }
        }

        public String AddingOtpContentText
        {
            get { return _addingOtpContentText; }
            set
            {
                _addingOtpContentText = value;
                OnPropertyChanged("AddingOtpContentText");
            }
        }

        public Boolean IsDs100SpinnerVisible
        {
            get { return _isDs100SpinnerVisible; }
            set
            {
                _isDs100SpinnerVisible = value;
                OnPropertyChanged("IsDs100SpinnerVisible");
            }
        }

        public IMvxCommand OtpSuccessDoneBtnCommand
        {
            get { return _otpSuccessDoneBtnCommand; }
            set
            {
                _otpSuccessDoneBtnCommand = value;
                OnPropertyChanged("OtpSuccessDoneBtnCommand");
            }
        }

        /// <summary>
        /// Reads the localized texts from Resources, then derives the locale flags. Only the
        /// delete, credential-list and firmware groups get texts here. Texts for the other dialogs
        /// are left for callers.
        /// </summary>
        private void LoadAllStrings()
        {
            DeleteDs100WarningHeading = Resources.DeleteOTPCredential;
            DeleteDs100WarningContent1 = Resources.DeleteDs100WarningContent1;
            DeleteDs100WarningContent2 = Resources.DeleteDs100WarningContent2;
            // The cancel and delete button texts reuse shared button resources, and the
            // update-progress cancel text below reuses the same cancel resource.
            DeleteDs100DialogCancelBtnText = Resources.Cancel_Btn_Text;
            DeleteDs100DialogConfirmBtnText = Resources.Delete_Btn_Text;
            Ds100NoCredPresentHeading = Resources.Ds100NoCredPresentHeading;
            Ds100ManageOtpHeading = Resources.OnyxOtpCredentialLabel;
            Ds100ChangeOtpPinBtnText = Resources.Ds100ChangeOtpPinBtnText;
            // Built from a single character code rather than from a resource, so this text does
            // not change with the culture.
            Ds100CredDeleteBtnText = (char)0xE74D + "";
            Ds100ManageOtpCredListCredIdHeading = Resources.Ds100ManageOtpCredListCredIdHeading;
            // The organization column heading reuses the account-name resource.
            Ds100ManageOtpCredListOrgIdHeading = Resources.Add_Account_Tag_AccountName;
            Ds100ManageOtpCredListCredNameHeading = Resources.CredentialNameHeader;
            // The two uses of this resource differ in suffix: this label ends with " : " and
            // UpdateShowCurrentVersion ends with " :". A version shown after each of them is
            // therefore spaced differently.
            Ds100CurrentFirmwareVersionLabel = Resources.Ds100CurrentFirmwareVersion + " : ";
            UpdateFirmwareLabel = Resources.UpdateFirmwareLabel;
            Ds100FirmwareUpdateTextBoxLabel = Resources.Ds100FirmwareUpdateFileBrowseText;
            Ds100FirmwareUpdateBrowseBtnText = Resources.StImportBrowseBtnText;
            Ds100FirmwareUpdateBtnText = Resources.UpdateBtnText;
            Ds100CopyFirmwareHeading = Resources.Ds100CopyFirmwareHeading;
            Ds100CancelUpdateBtnText = Resources.Cancel_Btn_Text;
            Ds100InstallFirmwareContent = Resources.Ds100InstallFirmwareContent;
            Ds100InstallFirmwareContent2 = Resources.Ds100InstallFirmwareContent2;
            Ds100InstallFirmwareContent3 = Resources.Ds100InstallFirmwareContent3;
            // The image paths are fixed relative strings that start with a backslash and are not
            // localized. RemoveReferencesToStrings nulls both of them.
            UpdateSuccessMessageImage = @"\images\SecurIdOtpSuccessImage.PNG";
            Ds100UpdateSuccessHeading = Resources.Ds100UpdateSuccessHeading;
            Ds100UpdateSuccessContent = Resources.Ds100UpdateSuccessContent;
            UpdateShowCurrentVersion = Resources.Ds100CurrentFirmwareVersion + " :";
            // The done button on the update-success pane reuses the OTP-success button resource.
            Ds100UpdateDoneBtnText = Resources.Ds100OtpSuccessBtnText;
            UpdateFailMessageImage = @"\images\UpdateFirmwareFailedError.png";
            Ds100UpdateFailHeading = Resources.Ds100UpdateFailHeading;
            Ds100UpdateFailContent = Resources.Ds100UpdateFailContent;
            Ds100UpdateCancelledHeading = Resources.FidoFirmwareUpgradeCancelledHeading;

            // Culture names are matched by substring in a fixed order, and the first match wins.
            // "pt-BR" sets only IsPtBrLocale. "es-MX" contains none of "pt-BR", "zh-CN", "es-ES"
            // or "ja", so it reaches the final branch. "ja-JP" matches only the last test.
            CultureInfo currentCulture = System.Globalization.CultureInfo.CurrentCulture;
            if (currentCulture != null && currentCulture.Name.Contains("pt-BR"))
            {
                IsPtBrLocale = true;
                IsZhCnLocale = false;
                IsSpanishLocale = false;
                IsJaJpLocale = false;
            }
            else if (currentCulture != null && currentCulture.Name.Contains("zh-CN"))
            {
                IsPtBrLocale = false;
                IsZhCnLocale = true;
                IsSpanishLocale = false;
                IsJaJpLocale = false;
            }
            else if (currentCulture != null && currentCulture.Name.Contains("es-ES"))
            {
                IsPtBrLocale = false;
                IsZhCnLocale = false;
                IsSpanishLocale = true;
                IsJaJpLocale = false;
            }
            else if (currentCulture != null && currentCulture.Name.Contains("ja"))
            {
                IsPtBrLocale = false;
                IsZhCnLocale = false;
                IsSpanishLocale = false;
                IsJaJpLocale = true;
            }
            else
            {
                // Any culture not matched above, for example en-US, leaves all four flags false.
                // Every branch assigns all four flags, so no earlier value survives.
                IsPtBrLocale = false;
                IsZhCnLocale = false;
                IsSpanishLocale = false;
                IsJaJpLocale = false;
            }
        }

        /// <summary>
        /// Creates the only three commands the model builds itself. The other command properties
        /// stay null until a caller assigns them.
        /// </summary>
        private void LoadAllCommands()
        {
            DeleteSelectedDs100Credential = new MvxCommand(OpenDeleteCredWarningPrompt);
            CloseDeleteCredWarningPrompt = new MvxCommand(CloseDeleteCredentialWarningPrompt);
            // The browse command sets the file path through its property, and that property's
            // setter is what enables the update button.
            Ds100UpdateFileBrowseBtnCommand = new MvxCommand(OpenFilePickerToBrowseFirmwareUpdateFile);
        }

        /// <summary>
        /// Clears every text property, including some that LoadAllStrings never fills, such as the
        /// network dialog texts, Ds100InstallFirmwareHeading and UpdateFailedMessageVersionInfo.
        /// </summary>
        private void RemoveReferencesToStrings()
        {
            DeleteDs100WarningHeading = null;
            DeleteDs100WarningContent1 = null;
            DeleteDs100WarningContent2 = null;
            DeleteDs100DialogCancelBtnText = null;
            DeleteDs100DialogConfirmBtnText = null;
            Ds100NoCredPresentHeading = null;
            Ds100ManageOtpHeading = null;
            Ds100ChangeOtpPinBtnText = null;
            Ds100CredDeleteBtnText = null;
            Ds100ManageOtpCredListCredIdHeading = null;
            Ds100ManageOtpCredListOrgIdHeading = null;
            Ds100ManageOtpCredListCredNameHeading = null;
            Ds100CurrentFirmwareVersionLabel = null;
            UpdateFirmwareLabel = null;
            Ds100FirmwareUpdateTextBoxLabel = null;
            Ds100FirmwareUpdateBrowseBtnText = null;
            Ds100FirmwareUpdateBtnText = null;
            Ds100CopyFirmwareHeading = null;
            Ds100CancelUpdateBtnText = null;
            Ds100InstallFirmwareHeading = null;
            Ds100InstallFirmwareContent = null;
            Ds100InstallFirmwareContent2 = null;
            Ds100InstallFirmwareContent3 = null;
            UpdateSuccessMessageImage = null;
            Ds100UpdateSuccessHeading = null;
            Ds100UpdateSuccessContent = null;
            UpdateShowCurrentVersion = null;
            Ds100UpdateDoneBtnText = null;
            UpdateFailMessageImage = null;
            Ds100UpdateFailHeading = null;
            Ds100UpdateFailContent = null;
            UpdateFailedMessageVersionInfo = null;
            Ds100UpdateCancelledHeading = null;
            DialogContentNwNotReachExtended = null;
            DialogTitleNwNotReach = null;
            DialogContentNwNotReach = null;
            DialogCancelBtnTextNwNotReach = null;
            DialogRetryBtnTextNwNotReach = null;
        }

        /// <summary>
        /// Clears the three commands built by LoadAllCommands plus DS100LockedCommand. Every other
        /// command property keeps whatever a caller set.
        /// </summary>
        private void RemoveReferencesToCommands()
        {
            DS100LockedCommand = null;
            DeleteSelectedDs100Credential = null;
            CloseDeleteCredWarningPrompt = null;
            Ds100UpdateFileBrowseBtnCommand = null;
        }

        private void OpenDeleteCredWarningPrompt()
        {
            // Shows the warning, pulses the confirm-button focus, and disables the credential
            // list. The list stays disabled until CloseDeleteCredentialWarningPrompt re-enables
            // it.
            IsDeleteOtpCredWarningVisible = true;
            // Setting the flag true and then false raises two notifications, so a view reacting to
            // the change to true can move focus. The flag ends false, so the next open changes it
            // to true again and raises that change once more.
            IsDeleteOtpConfirmBtnFocused = true;
            IsDeleteOtpConfirmBtnFocused = false;
            IsDs100ListViewEnabled = false;
        }

        private void CloseDeleteCredentialWarningPrompt()
        {
            // Reverses the visibility and list-enable changes made by OpenDeleteCredWarningPrompt.
            // The focus flag is already false from the pulse and is left alone.
            IsDeleteOtpCredWarningVisible = false;
            IsDs100ListViewEnabled = true;
        }

        private void BringDeleteDs100CredBtnToFocus()
        {
            // The same true-then-false pulse used for the delete prompt, here driven by the
            // SelectedDs100CredentialInAddAccount setter on every selection.
            IsMaxCredDeleteBtnFocused = true;
            IsMaxCredDeleteBtnFocused = false;
        }

        private void BringContinueBtnToFocus()
        {
            // A pulse for the continue button, called from the SelectedDs100Device setter on every
            // selection.
            IsContinueBtnFocused = true;
            IsContinueBtnFocused = false;
        }

        /// <summary>
        /// Method to open file picker to browse firmware update file for Ds100
        /// </summary>
        private void OpenFilePickerToBrowseFirmwareUpdateFile()
        {
            // The log context is disposed when the block ends, on both the success path and the
            // exception path.
            using (PrivoDorLogContext lc = new PrivoDorLogContext(this._logger, this.GetType(), "OpenFilePickerToBrowseFirmwareUpdateFile"))
            {
                try
                {
                    // The shared launch-info singleton records the DS100 page as current before
                    // the modal dialog opens, whatever the user then picks.
                    SingletonAppLaunchInfo.Instance.CurrentPageContext = CurrentPageContext.Ds100Page;

                    Microsoft.Win32.OpenFileDialog dialogBox = new Microsoft.Win32.OpenFileDialog();
                    // Only one file can be chosen, and the filter lists only the .cyacd2
                    // extension.
                    dialogBox.Multiselect = false;
                    dialogBox.Filter = "DS100 (*.cyacd2)|*.cyacd2";
                    // ShowDialog returns a nullable bool. Comparing it to true treats both false
                    // and null as a cancel, which leaves every property unchanged.
                    var dialogResult = dialogBox.ShowDialog();
                    if (dialogResult == true)
                    {
                        // Editing is locked and the browsed flag raised before the path is set. By
                        // the time the path setter runs the enable check, the view already shows a
                        // browsed, read-only path.
                        IsUserAbleToEditDs100UpdateFilePath = false;
                        IsUserBrowsedDs100UpdateFile = true;
                        // Example: picking D:\fw\dev.cyacd2 sets the path and runs the file check.
                        // The next line then sets the display name to "dev.cyacd2".
                        Ds100UpdateFilePathEnteredByUser = dialogBox.FileName;
                        Ds100UpdateFileDisplayName = System.IO.Path.GetFileName(Ds100UpdateFilePathEnteredByUser);
                        lc.LogInfo("User Selected the file for DS100 Firmware Upgrade: " + Ds100UpdateFileDisplayName);
                    }
                }
                catch (Exception e)
                {
                    // Only the stack trace is logged, and the exception goes no further.
                    // Properties set before the failure keep their new values.
                    lc.LogError("Exception Occured: " + e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Method to populate list of DS100 credentials in the UI after retrieving from the SDK.
        /// If no credentials are there, show no OTP credentials message in UI
        /// </summary>
        /// <param name="hwOtpAuthMethods"></param>
        public void UpdateCredentialsList(List<EVREREN.SecurID.HwOtpAuthMethod> hwOtpAuthMethods)
        {
            using (PrivoDorLogContext lc = new PrivoDorLogContext(this._logger, this.GetType(), "UpdateCredentialsList"))
            {
                // A null list is not checked, and reading Count on it throws. An empty list shows
                // the no-credential view but leaves any items from an earlier call in
                // ListOfDs100Credentials, only hidden.
                if (hwOtpAuthMethods.Count == 0)
                {
                    lc.LogInfo("There are No OTP credentials found.");
                    UpdateNoCredView();
                }
                else
                {
                    IsDs100NoCredViewVisible = false;
                    IsDs100ListViewVisible = true;
                    // The displayed index is 1-based and stored as text. Three methods give "1",
                    // "2" and "3", in the order of the input list.
                    int count = 0;
                    if (ListOfDs100Credentials == null)
                    {
                        // The collection is created once and registered with WPF so that bindings
                        // tolerate changes from other threads, provided each change holds
                        // _syncLock. Assigning through the property raises a notification, so the
                        // view picks up the new instance.
                        ListOfDs100Credentials = new ObservableCollection<Ds100CredentialData>();
                        BindingOperations.EnableCollectionSynchronization(ListOfDs100Credentials, _syncLock);
                    }
                    else
                    {
                        lock (_syncLock)
                        {
                            // Later refreshes clear the same instance under the lock rather than
                            // replacing it, so the existing registration and binding stay in
                            // force.
                            ListOfDs100Credentials.Clear();
                        }
                    }

                    foreach (var authMethod in hwOtpAuthMethods)
                    {
                        count++;
                        // Each entry keeps the source object and copies the credential id, name
                        // and tenant. The tenant becomes the organization id shown under the
                        // account-name heading.
                        Ds100CredentialData dsCred = new Ds100CredentialData()
                        {
                            Ds100CredentialIdCount = count.ToString(),
                            HwOtpAuthMethod = authMethod,
                            Ds100CredentialId = authMethod.CredentialId,
                            Ds100CredentialName = authMethod.CredentialName,
                            Ds100OrganizationId = authMethod.Tenant
                        };
                        // Each add takes the lock on its own, so a view reading between two adds
                        // can see a partly filled list.
                        lock (_syncLock)
                        {
                            ListOfDs100Credentials.Add(dsCred);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Method to show No Credentials in UI if there are no credentials registered in the DS100 device.
        /// </summary>
        private void UpdateNoCredView()
        {
            // These flags are set opposite to the ones UpdateCredentialsList sets when credentials
            // are present.
            IsDs100NoCredViewVisible = true;
            IsDs100ListViewVisible = false;
        }

        /// <summary>
        /// Method to check if firmware upgrade file is valid and accessible, so that we can enable update button
        /// </summary>
        private void CheckAndEnableUpdateFirmwareBtn()
        {
            using (PrivoDorLogContext lc = new PrivoDorLogContext(this._logger, this.GetType(), "CheckAndEnableUpdateFirmwareBtn"))
            {
                // Runs on every path assignment. A null or empty path disables the button without
                // touching the disk.
                if (string.IsNullOrEmpty(Ds100UpdateFilePathEnteredByUser))
                {
                    IsUpdateFirmwareBtnEnabled = false;
                }
                else
                {
                    // File.Exists returns false rather than throwing when a path is missing,
                    // malformed or unreadable. The && skips Path.GetExtension unless the file
                    // exists. Example: " " and a missing path both leave the button off, while an
                    // existing D:\fw\dev.cyacd2 turns it on.
                    IsUpdateFirmwareBtnEnabled = File.Exists(Ds100UpdateFilePathEnteredByUser) && Path.GetExtension(Ds100UpdateFilePathEnteredByUser).Contains(".cyacd2");
                    // Only the enabling outcome is logged; a disabled result writes nothing.
                    if (IsUpdateFirmwareBtnEnabled)
                    {
                        lc.LogInfo("Ds100 Update File Available. Hence Enabling Update Button.");
                    }
                }
            }
        }

        /// <summary>
        /// Being static, one lock object is shared by every model instance. It is the lock passed
        /// to EnableCollectionSynchronization and the one taken around each Clear and Add.
        /// </summary>
        private static object _syncLock = new Object ();
    }
}
