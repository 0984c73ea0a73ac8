/*
 * Backs three device-password dialogs (set, change and remove) as a bindable model that views
 * reach through localized strings, visibility and error flags, SecureString inputs and commands.
 * Each password setter runs the same chain in order: refresh the field's watermark, re-check that
 * the new and confirm entries match where that applies, then recompute the dialog's submit-enabled
 * flag. Submit commands call SoftwareTokenAuthenticator to add, update or remove OTP password
 * protection, store or clear the resulting token in SingletonAmOtpAuthPwdToken, and navigate to
 * SettingsViewModel with a DevicePasswordNavigateParameter holding the outcome. Cancel commands
 * empty the inputs, hide the panel and publish DevicePasswordConfigDoneMessage, while panel
 * visibility setters also switch the shared CurrentPageContext.
 */
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using EVREREN.SecurID;
using PrivoDor.Core.Events;
using PrivoDor.Core.Lang;
using PrivoDor.Core.Navigation_Parameters;
using PrivoDor.Core.Singleton_Instances;
using PrivoDor.Core.Utilities;
using PrivoDor.Core.ViewModels;
using PrivoDor.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Security;

namespace PrivoDor.Core.Models
{
    /// <summary>
    /// Implements INotifyPropertyChanged by hand: every setter raises PropertyChanged with a
    /// literal property name, so renaming a property also means renaming its string, or bound views
    /// stop updating without any error.
    /// </summary>
    public class DevicePasswordManagementModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Assigned from outside the class. The set and remove submit paths check it for null and
        /// skip navigation when it is missing, so the dialog result is then never shown on the
        /// settings page.
        /// </summary>
        public IMvxNavigationService NavigationService { get; set; }

        //logging
        private IPrivoDorLogger _logger = new PrivoDorLoggerFactory().GetLogger();

        //messaging
        private IMvxMessenger _messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();

        /// <summary>
        /// Shared by both set-dialog validators: true when the field just edited is at least as
        /// long as the other field. CheckIfSetPwdBtnEnabled requires it. Example: new "abcd",
        /// confirm typed up to "abc" gives 3 &lt; 4, so false and the button stays off; confirm
        /// "abcd" gives 4 &gt;= 4, so true.
        /// </summary>
        private bool _isSetDevicePwdsLengthEqualOrMore;
        /// <summary>
        /// Same rule as the set-dialog length flag, written by the two change-dialog validators and
        /// read only by CheckIfChangePwdBtnEnabled.
        /// </summary>
        private bool _isChangeDevicePwdsLengthEqualOrMore;

        //Strings
        private ObservableCollection<SoftwareTokenCredData> _softwareTokenCredDatas;

        /// <summary>
        /// The string fields and properties that follow carry the dialogs' label and button text.
        /// LoadAllStringsAtStart fills them once from Resources, and the finalizer sets them back
        /// to null through RemoveReferencesToStrings.
        /// </summary>
        private string _setDevicePwdDialogHeader;
        /// <summary>
        /// Rows for the credential list view. UpdateCredentialList clears and refills this same
        /// instance rather than replacing it, so bound views get collection-change notifications;
        /// assigning a new collection here raises PropertyChanged instead.
        /// </summary>
        public ObservableCollection<SoftwareTokenCredData> SoftwareTokenCredDatas
        {
            get
            {
                return _softwareTokenCredDatas;
            }
            set
            {
                _softwareTokenCredDatas = value;
                OnPropertyChanged("SoftwareTokenCredDatas");
            }
        }

        public string SetDevicePwdDialogHeader
        {
            get
            {
                return _setDevicePwdDialogHeader;
            }
            set
            {
                _setDevicePwdDialogHeader = value;
                OnPropertyChanged("SetDevicePwdDialogHeader");
            }
        }

        private string _setDevicePwdDialogContent;
        public string SetDevicePwdDialogContent
        {
            get
            {
                return _setDevicePwdDialogContent;
            }
            set
            {
                _setDevicePwdDialogContent = value;
                OnPropertyChanged("SetDevicePwdDialogContent");
            }
        }

        private string _credentialNameHeader;
        public string CredentialNameHeader
        {
            get
            {
                return _credentialNameHeader;
            }
            set
            {
                _credentialNameHeader = value;
                OnPropertyChanged("CredentialNameHeader");
            }
        }

        private string _credSerialNumberHeader;
        public string CredSerialNumberHeader
        {
            get
            {
                return _credSerialNumberHeader;
            }
            set
            {
                _credSerialNumberHeader = value;
                OnPropertyChanged("CredSerialNumberHeader");
            }
        }

        private string _cancelBtnContent;
        public string CancelBtnContent
        {
            get
            {
                return _cancelBtnContent;
            }
            set
            {
                _cancelBtnContent = value;
                OnPropertyChanged("CancelBtnContent");
            }
        }

        private string _setDevicePwdBtnSubmitContent;
        public string SetDevicePwdBtnSubmitContent
        {
            get
            {
                return _setDevicePwdBtnSubmitContent;
            }
            set
            {
                _setDevicePwdBtnSubmitContent = value;
                OnPropertyChanged("SetDevicePwdBtnSubmitContent");
            }
        }

        /// <summary>
        /// Remove-dialog header, body and button text; the button text comes from
        /// DevicePwdRemovePwdText.
        /// </summary>
        private string _removeDevicePwdDialogHeader;
        public string RemoveDevicePwdDialogHeader
        {
            get
            {
                return _removeDevicePwdDialogHeader;
            }
            set
            {
                _removeDevicePwdDialogHeader = value;
                OnPropertyChanged("RemoveDevicePwdDialogHeader");
            }
        }

        private string _removeDevicePwdDialogContent;
        public string RemoveDevicePwdDialogContent
        {
            get
            {
                return _removeDevicePwdDialogContent;
            }
            set
            {
                _removeDevicePwdDialogContent = value;
                OnPropertyChanged("RemoveDevicePwdDialogContent");
            }
        }

        private string _removeBtnContent;
        public string RemoveBtnContent
        {
            get
            {
                return _removeBtnContent;
            }
            set
            {
                _removeBtnContent = value;
                OnPropertyChanged("RemoveBtnContent");
            }
        }

        /// <summary>
        /// Change-dialog text. Its body reuses the set dialog's content resource, and its submit
        /// button reuses the change header resource, so editing either resource changes two places.
        /// </summary>
        private string _changeDevicePwdDialogHeader;
        public string ChangeDevicePwdDialogHeader
        {
            get
            {
                return _changeDevicePwdDialogHeader;
            }
            set
            {
                _changeDevicePwdDialogHeader = value;
                OnPropertyChanged("ChangeDevicePwdDialogHeader");
            }
        }

        private string _changeDevicePwdDialogContent;
        public string ChangeDevicePwdDialogContent
        {
            get
            {
                return _changeDevicePwdDialogContent;
            }
            set
            {
                _changeDevicePwdDialogContent = value;
                OnPropertyChanged("ChangeDevicePwdDialogContent");
            }
        }

        private string _changeCurrentDevicePasswordTag;
        public string ChangeCurrentDevicePasswordTag
        {
            get
            {
                return _changeCurrentDevicePasswordTag;
            }
            set
            {
                _changeCurrentDevicePasswordTag = value;
                OnPropertyChanged("ChangeCurrentDevicePasswordTag");
            }
        }

        private string _changeNewDevicePasswordTag;
        public string ChangeNewDevicePasswordTag
        {
            get
            {
                return _changeNewDevicePasswordTag;
            }
            set
            {
                _changeNewDevicePasswordTag = value;
                OnPropertyChanged("ChangeNewDevicePasswordTag");
            }
        }

        private string _changeConfirmDevicePasswordTag;
        public string ChangeConfirmDevicePasswordTag
        {
            get
            {
                return _changeConfirmDevicePasswordTag;
            }
            set
            {
                _changeConfirmDevicePasswordTag = value;
                OnPropertyChanged("ChangeConfirmDevicePasswordTag");
            }
        }

        private string _changeDevicePwdBtnSubmitContent;
        public string ChangeDevicePwdBtnSubmitContent
        {
            get
            {
                return _changeDevicePwdBtnSubmitContent;
            }
            set
            {
                _changeDevicePwdBtnSubmitContent = value;
                OnPropertyChanged("ChangeDevicePwdBtnSubmitContent");
            }
        }

        private string _credentialsNotPresentMessage;
        /// <summary>
        /// Text meant for an empty credential list; it is only loaded and cleared here and is not
        /// tied to the count in SoftwareTokenCredDatas.
        /// </summary>
        public string CredentialsNotPresentMessage
        {
            get
            {
                return _credentialsNotPresentMessage;
            }
            set
            {
                _credentialsNotPresentMessage = value;
                OnPropertyChanged("CredentialsNotPresentMessage");
            }
        }

        //Booleans
        private bool _isSetDevicePwdPanelVisible;
        /// <summary>
        /// Besides notifying, this setter writes the process-wide SingletonAppLaunchInfo page
        /// context: DevicePwdPage when shown, SettingsPage when hidden. The three panel setters
        /// share that one value, so whichever panel flag was written last decides it.
        /// </summary>
        public bool IsSetDevicePwdPanelVisible
        {
            get
            {
                return _isSetDevicePwdPanelVisible;
            }
            set
            {
                _isSetDevicePwdPanelVisible = value;
                OnPropertyChanged("IsSetDevicePwdPanelVisible");
                // Reads the property back after assignment, so the branch follows the value just
                // stored.
                if (IsSetDevicePwdPanelVisible)
                {
                    SingletonAppLaunchInfo.Instance.CurrentPageContext = CurrentPageContext.DevicePwdPage;
                }
                else
                {
                    SingletonAppLaunchInfo.Instance.CurrentPageContext = CurrentPageContext.SettingsPage;
                }
            }
        }

        private bool _isRemovedDevicePwdPanelVisible;
        /// <summary>
        /// Same page-context switching as the set panel. The remove submit path clears this flag on
        /// every outcome except a wrong current password, which keeps the panel open for another
        /// try.
        /// </summary>
        public bool IsRemovedDevicePwdPanelVisible
        {
            get
            {
                return _isRemovedDevicePwdPanelVisible;
            }
            set
            {
                _isRemovedDevicePwdPanelVisible = value;
                OnPropertyChanged("IsRemovedDevicePwdPanelVisible");
                if (IsRemovedDevicePwdPanelVisible)
                {
                    SingletonAppLaunchInfo.Instance.CurrentPageContext = CurrentPageContext.DevicePwdPage;
                }
                else
                {
                    SingletonAppLaunchInfo.Instance.CurrentPageContext = CurrentPageContext.SettingsPage;
                }
            }
        }

        private bool _isChangeDevicePwdPanelVisible;
        /// <summary>
        /// Same page-context switching as the set panel; hidden by cancel and by every change
        /// outcome except a wrong current password.
        /// </summary>
        public bool IsChangeDevicePwdPanelVisible
        {
            get
            {
                return _isChangeDevicePwdPanelVisible;
            }
            set
            {
                _isChangeDevicePwdPanelVisible = value;
                OnPropertyChanged("IsChangeDevicePwdPanelVisible");
                if (IsChangeDevicePwdPanelVisible)
                {
                    SingletonAppLaunchInfo.Instance.CurrentPageContext = CurrentPageContext.DevicePwdPage;
                }
                else
                {
                    SingletonAppLaunchInfo.Instance.CurrentPageContext = CurrentPageContext.SettingsPage;
                }
            }
        }

        private bool _isCredentialViewForSetPwdVisible;
        /// <summary>
        /// Bound visibility flag; this class only stores it and raises PropertyChanged, and nothing
        /// here sets it.
        /// </summary>
        public bool IsCredentialViewForSetPwdVisible
        {
            get
            {
                return _isCredentialViewForSetPwdVisible;
            }
            set
            {
                _isCredentialViewForSetPwdVisible = value;
                OnPropertyChanged("IsCredentialViewForSetPwdVisible");
            }
        }

        private bool _isSpanishLocale;
        /// <summary>
        /// Set only by LoadAllStringsAtStart from the culture current at construction; a later
        /// culture change does not update it.
        /// </summary>
        public bool IsSpanishLocale
        {
            get
            {
                return _isSpanishLocale;
            }
            set
            {
                _isSpanishLocale = value;
                OnPropertyChanged("IsSpanishLocale");
            }
        }

        private bool _isCredentialsNotPresentForSetPwdView;
        /// <summary>
        /// Stored and notified only; no method here writes it.
        /// </summary>
        public bool IsCredentialsNotPresentForSetPwdView
        {
            get
            {
                return _isCredentialsNotPresentForSetPwdView;
            }
            set
            {
                _isCredentialsNotPresentForSetPwdView = value;
                OnPropertyChanged("IsCredentialsNotPresentForSetPwdView");
            }
        }

        private bool _isCredentialsNotPresentForChangePwdView;
        public bool IsCredentialsNotPresentForChangePwdView
        {
            get
            {
                return _isCredentialsNotPresentForChangePwdView;
            }
            set
            {
                _isCredentialsNotPresentForChangePwdView = value;
                OnPropertyChanged("IsCredentialsNotPresentForChangePwdView");
            }
        }

        private bool _isCredentialViewForChangePwdVisible;
        public bool IsCredentialViewForChangePwdVisible
        {
            get
            {
                return _isCredentialViewForChangePwdVisible;
            }
            set
            {
                _isCredentialViewForChangePwdVisible = value;
                OnPropertyChanged("IsCredentialViewForChangePwdVisible");
            }
        }

        private string _enterNewDevicePasswordTag;
        /// <summary>
        /// Watermark text for the set dialog's new-password box, assigned in the constructor rather
        /// than in LoadAllStringsAtStart, so RemoveReferencesToStrings leaves it in place.
        /// </summary>
        public string EnterNewDevicePasswordTag
        {
            get
            {
                return _enterNewDevicePasswordTag;
            }
            set
            {
                _enterNewDevicePasswordTag = value;
                OnPropertyChanged("EnterNewDevicePasswordTag");
            }
        }

        private bool _showEnterNewDevicePasswordWaterMark = true;
        /// <summary>
        /// The watermark flags start true, so before any input every box shows its placeholder and
        /// each CheckIf...BtnEnabled method finds an empty field and keeps its button off.
        /// </summary>
        public bool ShowEnterNewDevicePasswordWaterMark
        {
            get
            {
                return _showEnterNewDevicePasswordWaterMark;
            }
            set
            {
                _showEnterNewDevicePasswordWaterMark = value;
                OnPropertyChanged("ShowEnterNewDevicePasswordWaterMark");
            }
        }

        private string _confirmNewDevicePasswordTag;
        /// <summary>
        /// Confirm-box watermark text for the set dialog, also assigned in the constructor.
        /// </summary>
        public string ConfirmNewDevicePasswordTag
        {
            get
            {
                return _confirmNewDevicePasswordTag;
            }
            set
            {
                _confirmNewDevicePasswordTag = value;
                OnPropertyChanged("ConfirmNewDevicePasswordTag");
            }
        }

        private bool _showConfirmDevicePasswordWaterMark = true;
        public bool ShowConfirmDevicePasswordWaterMark
        {
            get
            {
                return _showConfirmDevicePasswordWaterMark;
            }
            set
            {
                _showConfirmDevicePasswordWaterMark = value;
                OnPropertyChanged("ShowConfirmDevicePasswordWaterMark");
            }
        }

        private string _removeDevicePasswordTag;
        /// <summary>
        /// Watermark text for the remove dialog's box, taken from the current-password resource
        /// because removal asks for the existing password.
        /// </summary>
        public string RemoveDevicePasswordTag
        {
            get
            {
                return _removeDevicePasswordTag;
            }
            set
            {
                _removeDevicePasswordTag = value;
                OnPropertyChanged("RemoveDevicePasswordTag");
            }
        }

        private bool _showRemoveDevicePasswordWaterMark = true;
        public bool ShowRemoveDevicePasswordWaterMark
        {
            get
            {
                return _showRemoveDevicePasswordWaterMark;
            }
            set
            {
                _showRemoveDevicePasswordWaterMark = value;
                OnPropertyChanged("ShowRemoveDevicePasswordWaterMark");
            }
        }

        private bool _showChangeCurrentDevicePasswordWaterMark = true;
        public bool ShowChangeCurrentDevicePasswordWaterMark
        {
            get
            {
                return _showChangeCurrentDevicePasswordWaterMark;
            }
            set
            {
                _showChangeCurrentDevicePasswordWaterMark = value;
                OnPropertyChanged("ShowChangeCurrentDevicePasswordWaterMark");
            }
        }

        private bool _showChangeNewDevicePasswordWaterMark = true;
        public bool ShowChangeNewDevicePasswordWaterMark
        {
            get
            {
                return _showChangeNewDevicePasswordWaterMark;
            }
            set
            {
                _showChangeNewDevicePasswordWaterMark = value;
                OnPropertyChanged("ShowChangeNewDevicePasswordWaterMark");
            }
        }

        private bool _showChangeConfirmDevicePasswordWaterMark = true;
        public bool ShowChangeConfirmDevicePasswordWaterMark
        {
            get
            {
                return _showChangeConfirmDevicePasswordWaterMark;
            }
            set
            {
                _showChangeConfirmDevicePasswordWaterMark = value;
                OnPropertyChanged("ShowChangeConfirmDevicePasswordWaterMark");
            }
        }







        private SecureString _newDevicePassword;
        /// <summary>
        /// Order matters in this setter: the watermark step updates the emptiness flag and the
        /// validator updates the mismatch and length flags, and CheckIfSetPwdBtnEnabled reads all
        /// of them last. Moving the check earlier would leave the button state one keystroke
        /// behind.
        /// </summary>
        public SecureString NewDevicePassword
        {
            get
            {
                return _newDevicePassword;
            }
            set
            {
                _newDevicePassword = value;
                OnPropertyChanged("NewDevicePassword");
                ShowOrHideNewDevicePasswordWaterMark();
                ValidateSetNewDevicePwd();
                CheckIfSetPwdBtnEnabled();
            }
        }

        private SecureString _confirmDevicePassword;
        /// <summary>
        /// Mirrors NewDevicePassword but validates with ValidateConfirmNewDevicePwd, which compares
        /// from the confirm side and puts any mismatch tooltip on the confirm box.
        /// </summary>
        public SecureString ConfirmDevicePassword
        {
            get
            {
                return _confirmDevicePassword;
            }
            set
            {
                _confirmDevicePassword = value;
                OnPropertyChanged("ConfirmDevicePassword");
                ShowOrHideConfirmDevicePasswordWaterMark();
                ValidateConfirmNewDevicePwd();
                CheckIfSetPwdBtnEnabled();
            }
        }

        private SecureString _removeDevicePassword;
        /// <summary>
        /// No match validation here. The watermark step also clears the wrong-password error, so
        /// any edit after a failed removal clears the error and lets CheckIfRemovePwdBtnEnabled
        /// turn the button back on.
        /// </summary>
        public SecureString RemoveDevicePassword
        {
            get
            {
                return _removeDevicePassword;
            }
            set
            {
                _removeDevicePassword = value;
                OnPropertyChanged("RemoveDevicePassword");
                ShowOrHideRemoveDevicePasswordWaterMark();
                CheckIfRemovePwdBtnEnabled();
            }
        }

        private SecureString _changeCurrentDevicePassword;
        /// <summary>
        /// The current password is never compared with the others; its watermark step clears the
        /// wrong-current-password tooltip before the change button is re-checked.
        /// </summary>
        public SecureString ChangeCurrentDevicePassword
        {
            get
            {
                return _changeCurrentDevicePassword;
            }
            set
            {
                _changeCurrentDevicePassword = value;
                OnPropertyChanged("ChangeCurrentDevicePassword");
                ShowOrHideChangeCurrentDevicePasswordWaterMark();
                CheckIfChangePwdBtnEnabled();
            }
        }

        private SecureString _changeNewDevicePassword;
        /// <summary>
        /// Runs the change dialog's watermark, match and enable steps in the same order as the set
        /// dialog's new-password setter.
        /// </summary>
        public SecureString ChangeNewDevicePassword
        {
            get
            {
                return _changeNewDevicePassword;
            }
            set
            {
                _changeNewDevicePassword = value;
                OnPropertyChanged("ChangeNewDevicePassword");
                ShowOrHideChangeNewDevicePasswordWaterMark();
                ValidateChangeNewDevicePwd();
                CheckIfChangePwdBtnEnabled();
            }
        }

        private SecureString _changeConfirmDevicePassword;
        /// <summary>
        /// Confirm side of the change dialog; its validator compares from this field and puts the
        /// mismatch tooltip on the confirm box.
        /// </summary>
        public SecureString ChangeConfirmDevicePassword
        {
            get
            {
                return _changeConfirmDevicePassword;
            }
            set
            {
                _changeConfirmDevicePassword = value;
                OnPropertyChanged("ChangeConfirmDevicePassword");
                ShowOrHideChangeConfirmDevicePasswordWaterMark();
                ValidateChangeConfirmDevicePwd();
                CheckIfChangePwdBtnEnabled();
            }
        }

        //Booleans
        private bool _isSetDevicePwdBtnEnabled;
        /// <summary>
        /// Written only by CheckIfSetPwdBtnEnabled. Besides driving the bound button, it gates the
        /// Enter-key path in EnterPressedDuringSetDevicePwd.
        /// </summary>
        public bool IsSetDevicePwdBtnEnabled
        {
            get
            {
                return _isSetDevicePwdBtnEnabled;
            }
            set
            {
                _isSetDevicePwdBtnEnabled = value;
                OnPropertyChanged("IsSetDevicePwdBtnEnabled");
            }
        }

        private bool _isRemoveDevicePwdBtnEnabled;
        /// <summary>
        /// Written only by CheckIfRemovePwdBtnEnabled, and also checked by the Enter-key handler of
        /// the remove dialog.
        /// </summary>
        public bool IsRemoveDevicePwdBtnEnabled
        {
            get
            {
                return _isRemoveDevicePwdBtnEnabled;
            }
            set
            {
                _isRemoveDevicePwdBtnEnabled = value;
                OnPropertyChanged("IsRemoveDevicePwdBtnEnabled");
            }
        }

        private bool _isChangeDevicePwdBtnEnabled;
        /// <summary>
        /// Written only by CheckIfChangePwdBtnEnabled, and also checked by the Enter-key handler of
        /// the change dialog.
        /// </summary>
        public bool IsChangeDevicePwdBtnEnabled
        {
            get
            {
                return _isChangeDevicePwdBtnEnabled;
            }
            set
            {
                _isChangeDevicePwdBtnEnabled = value;
                OnPropertyChanged("IsChangeDevicePwdBtnEnabled");
            }
        }

        /// <summary>
        /// The command properties that follow are created in LoadAllCommandsAtStart and set to null
        /// by RemoveReferencesToCommands. Each setter notifies, so a view already bound picks up a
        /// replaced or cleared command.
        /// </summary>
        private IMvxCommand _cancelSetDevicePasswordPrompt;
        public IMvxCommand CancelSetDevicePasswordPrompt
        {
            get
            {
                return _cancelSetDevicePasswordPrompt;
            }
            set
            {
                _cancelSetDevicePasswordPrompt = value;
                OnPropertyChanged("CancelSetDevicePasswordPrompt");
            }
        }

        private IMvxCommand _submitSetDevicePassword;
        public IMvxCommand SubmitSetDevicePassword
        {
            get
            {
                return _submitSetDevicePassword;
            }
            set
            {
                _submitSetDevicePassword = value;
                OnPropertyChanged("SubmitSetDevicePassword");
            }
        }

        private IMvxCommand _cancelRemoveDevicePasswordPrompt;
        public IMvxCommand CancelRemoveDevicePasswordPrompt
        {
            get
            {
                return _cancelRemoveDevicePasswordPrompt;
            }
            set
            {
                _cancelRemoveDevicePasswordPrompt = value;
                OnPropertyChanged("CancelRemoveDevicePasswordPrompt");
            }
        }

        private IMvxCommand _submitRemoveDevicePassword;
        public IMvxCommand SubmitRemoveDevicePassword
        {
            get
            {
                return _submitRemoveDevicePassword;
            }
            set
            {
                _submitRemoveDevicePassword = value;
                OnPropertyChanged("SubmitRemoveDevicePassword");
            }
        }

        private IMvxCommand _enterPressedByUserSetPwdCommand;
        /// <summary>
        /// Bound to the Enter key in the set dialog. It routes through
        /// EnterPressedDuringSetDevicePwd, which submits only when the button is enabled, so Enter
        /// cannot bypass validation.
        /// </summary>
        public IMvxCommand EnterPressedByUserSetPwdCommand
        {
            get
            {
                return _enterPressedByUserSetPwdCommand;
            }
            set
            {
                _enterPressedByUserSetPwdCommand = value;
                OnPropertyChanged("EnterPressedByUserSetPwdCommand");
            }
        }

        private IMvxCommand _enterPressedByUserRemovePwdCommand;
        public IMvxCommand EnterPressedByUserRemovePwdCommand
        {
            get
            {
                return _enterPressedByUserRemovePwdCommand;
            }
            set
            {
                _enterPressedByUserRemovePwdCommand = value;
                OnPropertyChanged("EnterPressedByUserRemovePwdCommand");
            }
        }

        private IMvxCommand _cancelChangeDevicePasswordPrompt;
        public IMvxCommand CancelChangeDevicePasswordPrompt
        {
            get
            {
                return _cancelChangeDevicePasswordPrompt;
            }
            set
            {
                _cancelChangeDevicePasswordPrompt = value;
                OnPropertyChanged("CancelChangeDevicePasswordPrompt");
            }
        }

        private IMvxCommand _submitChangeDevicePassword;
        public IMvxCommand SubmitChangeDevicePassword
        {
            get
            {
                return _submitChangeDevicePassword;
            }
            set
            {
                _submitChangeDevicePassword = value;
                OnPropertyChanged("SubmitChangeDevicePassword");
            }
        }

        private IMvxCommand _enterPressedByUserChangePwdCommand;
        public IMvxCommand EnterPressedByUserChangePwdCommand
        {
            get
            {
                return _enterPressedByUserChangePwdCommand;
            }
            set
            {
                _enterPressedByUserChangePwdCommand = value;
                OnPropertyChanged("EnterPressedByUserChangePwdCommand");
            }
        }

        //Error Fields

        private string _newDevicePwdErrorToolTipText;
        /// <summary>
        /// Mismatch text for the set dialog's new box, assigned only when a mismatch is found; the
        /// text is not cleared when the tooltip is turned off, it just stops showing.
        /// </summary>
        public string NewDevicePwdErrorToolTipText
        {
            get
            {
                return _newDevicePwdErrorToolTipText;
            }
            set
            {
                _newDevicePwdErrorToolTipText = value;
                OnPropertyChanged("NewDevicePwdErrorToolTipText");
            }
        }

        private bool _isNewDevicePwdErrorToolTipEnabled;
        /// <summary>
        /// Reset to false at the start of both set-dialog validators and set true only on a
        /// mismatch; any true value blocks the set button.
        /// </summary>
        public bool IsNewDevicePwdErrorToolTipEnabled
        {
            get
            {
                return _isNewDevicePwdErrorToolTipEnabled;
            }
            set
            {
                _isNewDevicePwdErrorToolTipEnabled = value;
                OnPropertyChanged("IsNewDevicePwdErrorToolTipEnabled");
            }
        }

        private string _confirmDevicePwdErrorToolTipText;
        public string ConfirmDevicePwdErrorToolTipText
        {
            get
            {
                return _confirmDevicePwdErrorToolTipText;
            }
            set
            {
                _confirmDevicePwdErrorToolTipText = value;
                OnPropertyChanged("ConfirmDevicePwdErrorToolTipText");
            }
        }

        private bool _isConfirmDevicePwdErrorToolTipEnabled;
        /// <summary>
        /// Confirm-side counterpart; set true only by ValidateConfirmNewDevicePwd, but both
        /// set-dialog validators reset it.
        /// </summary>
        public bool IsConfirmDevicePwdErrorToolTipEnabled
        {
            get
            {
                return _isConfirmDevicePwdErrorToolTipEnabled;
            }
            set
            {
                _isConfirmDevicePwdErrorToolTipEnabled = value;
                OnPropertyChanged("IsConfirmDevicePwdErrorToolTipEnabled");
            }
        }

        private bool _isRemoveDevicePwdErrorVisible;
        /// <summary>
        /// Stored and notified only; the remove dialog's error is signalled through
        /// IsRemoveDevicePwdErrorToolTipEnabled instead.
        /// </summary>
        public bool IsRemoveDevicePwdErrorVisible
        {
            get
            {
                return _isRemoveDevicePwdErrorVisible;
            }
            set
            {
                _isRemoveDevicePwdErrorVisible = value;
                OnPropertyChanged("IsRemoveDevicePwdErrorVisible");
            }
        }

        private string _removeDevicePasswordErrorMessage;
        /// <summary>
        /// Set to the wrong-password resource after a failed removal and emptied by
        /// ShowOrHideRemoveDevicePasswordWaterMark on the next edit.
        /// </summary>
        public string RemoveDevicePasswordErrorMessage
        {
            get
            {
                return _removeDevicePasswordErrorMessage;
            }
            set
            {
                _removeDevicePasswordErrorMessage = value;
                OnPropertyChanged("RemoveDevicePasswordErrorMessage");
            }
        }

        private bool _isRemoveDevicePwdErrorToolTipEnabled;
        /// <summary>
        /// True only after a removal rejected for a wrong password; while true the remove button
        /// stays disabled.
        /// </summary>
        public bool IsRemoveDevicePwdErrorToolTipEnabled
        {
            get
            {
                return _isRemoveDevicePwdErrorToolTipEnabled;
            }
            set
            {
                _isRemoveDevicePwdErrorToolTipEnabled = value;
                OnPropertyChanged("IsRemoveDevicePwdErrorToolTipEnabled");
            }
        }

        private string _changeCurrentDevicePwdErrorToolTipText;
        /// <summary>
        /// Filled only by ChangeDevicePasswordSubmit on a wrong current password, and emptied when
        /// the current-password box is edited.
        /// </summary>
        public string ChangeCurrentDevicePwdErrorToolTipText
        {
            get
            {
                return _changeCurrentDevicePwdErrorToolTipText;
            }
            set
            {
                _changeCurrentDevicePwdErrorToolTipText = value;
                OnPropertyChanged("ChangeCurrentDevicePwdErrorToolTipText");
            }
        }

        private bool _isChangeCurrentDevicePwdErrorToolTipEnabled;
        /// <summary>
        /// Blocks the change button while true and is cleared by editing the current-password box.
        /// </summary>
        public bool IsChangeCurrentDevicePwdErrorToolTipEnabled
        {
            get
            {
                return _isChangeCurrentDevicePwdErrorToolTipEnabled;
            }
            set
            {
                _isChangeCurrentDevicePwdErrorToolTipEnabled = value;
                OnPropertyChanged("IsChangeCurrentDevicePwdErrorToolTipEnabled");
            }
        }

        private string _changeNewDevicePwdErrorToolTipText;
        public string ChangeNewDevicePwdErrorToolTipText
        {
            get
            {
                return _changeNewDevicePwdErrorToolTipText;
            }
            set
            {
                _changeNewDevicePwdErrorToolTipText = value;
                OnPropertyChanged("ChangeNewDevicePwdErrorToolTipText");
            }
        }

        private bool _isChangeNewDevicePwdErrorToolTipEnabled;
        public bool IsChangeNewDevicePwdErrorToolTipEnabled
        {
            get
            {
                return _isChangeNewDevicePwdErrorToolTipEnabled;
            }
            set
            {
                _isChangeNewDevicePwdErrorToolTipEnabled = value;
                OnPropertyChanged("IsChangeNewDevicePwdErrorToolTipEnabled");
            }
        }

        private bool _changeNewDevicePasswordErrorBorder;
        /// <summary>
        /// The two border flags are set together on a mismatch so both change boxes are
        /// highlighted, while only the edited box gets the tooltip.
        /// </summary>
        public bool ChangeNewDevicePasswordErrorBorder
        {
            get
            {
                return _changeNewDevicePasswordErrorBorder;
            }
            set
            {
                _changeNewDevicePasswordErrorBorder = value;
                OnPropertyChanged("ChangeNewDevicePasswordErrorBorder");
            }
        }

        private string _changeConfirmDevicePwdErrorToolTipText;
        public string ChangeConfirmDevicePwdErrorToolTipText
        {
            get
            {
                return _changeConfirmDevicePwdErrorToolTipText;
            }
            set
            {
                _changeConfirmDevicePwdErrorToolTipText = value;
                OnPropertyChanged("ChangeConfirmDevicePwdErrorToolTipText");
            }
        }

        private bool _isChangeConfirmDevicePwdErrorToolTipEnabled;
        public bool IsChangeConfirmDevicePwdErrorToolTipEnabled
        {
            get
            {
                return _isChangeConfirmDevicePwdErrorToolTipEnabled;
            }
            set
            {
                _isChangeConfirmDevicePwdErrorToolTipEnabled = value;
                OnPropertyChanged("IsChangeConfirmDevicePwdErrorToolTipEnabled");
            }
        }

        private bool _changeConfirmDevicePasswordErrorBorder;
        public bool ChangeConfirmDevicePasswordErrorBorder
        {
            get
            {
                return _changeConfirmDevicePasswordErrorBorder;
            }
            set
            {
                _changeConfirmDevicePasswordErrorBorder = value;
                OnPropertyChanged("ChangeConfirmDevicePasswordErrorBorder");
            }
        }

        /// <summary>
        /// Field initializers run first, so the logger exists and the messenger has been resolved
        /// before commands and strings load. No handler is attached yet, so the notifications
        /// raised here reach no one.
        /// </summary>
        public DevicePasswordManagementModel()
        {
            SoftwareTokenCredDatas = new ObservableCollection<SoftwareTokenCredData>();

            LoadAllCommandsAtStart();
            LoadAllStringsAtStart();
            EnterNewDevicePasswordTag = Resources.EnterNewDevicePasswordTag;
            ConfirmNewDevicePasswordTag = Resources.ConfirmNewDevicePasswordTag;
            RemoveDevicePasswordTag = Resources.CurrentDevicePasswordTag;
        }

        /// <summary>
        /// The finalizer detaches the handlers, then sets the commands and strings to null, so no
        /// assignment raises PropertyChanged while the object is being finalized.
        /// </summary>
        ~DevicePasswordManagementModel()
        {
            PropertyChanged = null;
            RemoveReferencesToCommands();
            // Only commands and strings are cleared; the SecureString inputs, flags and credential
            // collection are left as they are.
            RemoveReferencesToStrings();
        }

        /// <summary>
        /// Public, so it can be called again to rebuild the commands. Each MvxCommand wraps a
        /// parameterless method with no CanExecute predicate, so the commands themselves never
        /// report disabled; enablement lives in the IsXxxBtnEnabled flags and the Enter handlers'
        /// checks.
        /// </summary>
        public void LoadAllCommandsAtStart()
        {
            CancelSetDevicePasswordPrompt = new MvxCommand(CloseSetDevicePwdPrompt);
            SubmitSetDevicePassword = new MvxCommand(SetDevicePassword);
            CancelRemoveDevicePasswordPrompt = new MvxCommand(CloseRemoveDevicePwdPrompt);
            SubmitRemoveDevicePassword = new MvxCommand(RemoveDevicePasswordSubmit);
            // The three Enter commands point at guard methods rather than straight at the submits,
            // so they share the button's enable rule.
            EnterPressedByUserSetPwdCommand = new MvxCommand(EnterPressedDuringSetDevicePwd);
            EnterPressedByUserRemovePwdCommand = new MvxCommand(EnterPressedDuringRemoveDevicePwd);
            CancelChangeDevicePasswordPrompt = new MvxCommand(CloseChangeDevicePwdPrompt);
            SubmitChangeDevicePassword = new MvxCommand(ChangeDevicePasswordSubmit);
            EnterPressedByUserChangePwdCommand = new MvxCommand(EnterPressedDuringChangeDevicePwd);
        }

        /// <summary>
        /// Reads Resources once in the culture current at construction. The set header and set
        /// button share DevicePwdSetPwdText, so changing that resource changes both.
        /// </summary>
        private void LoadAllStringsAtStart()
        {
            SetDevicePwdDialogHeader = Resources.DevicePwdSetPwdText;
            SetDevicePwdDialogContent = Resources.SetDevicePwdDialogContent;
            CredentialNameHeader = Resources.CredentialNameHeader;
            CredSerialNumberHeader = Resources.CredSerialNumberHeader;
            CancelBtnContent = Resources.Cancel_Btn_Text;
            SetDevicePwdBtnSubmitContent = Resources.DevicePwdSetPwdText;
            RemoveDevicePwdDialogHeader = Resources.RemoveDevicePwdDialogHeader;
            RemoveDevicePwdDialogContent = Resources.RemoveDevicePwdDialogContent;
            RemoveBtnContent = Resources.DevicePwdRemovePwdText;
            ChangeDevicePwdDialogHeader = Resources.ChangeDevicePwdDialogHeader;
            ChangeDevicePwdDialogContent = Resources.SetDevicePwdDialogContent;
            ChangeCurrentDevicePasswordTag = Resources.CurrentDevicePasswordTag;
            ChangeNewDevicePasswordTag = Resources.EnterNewDevicePasswordTag;
            ChangeConfirmDevicePasswordTag = Resources.ConfirmNewDevicePasswordTag;
            ChangeDevicePwdBtnSubmitContent = Resources.ChangeDevicePwdDialogHeader;
            CredentialsNotPresentMessage = Resources.DevicePwdCredListNotPresentMessage;
            CultureInfo culture = CultureInfo.CurrentCulture;
            // Substring test on the culture name: "es-ES" and names containing it match, while
            // "es-MX" or neutral "es" set IsSpanishLocale to false.
            if (culture != null && culture.Name.Contains("es-ES"))
            {
                IsSpanishLocale = true;
            }
            else
            {
                IsSpanishLocale = false;
            }
        }

        /// <summary>
        /// After this the command properties are null, so a view still bound has nothing to execute
        /// until LoadAllCommandsAtStart runs again.
        /// </summary>
        public void RemoveReferencesToCommands()
        {
            CancelSetDevicePasswordPrompt = null;
            SubmitSetDevicePassword = null;
            CancelRemoveDevicePasswordPrompt = null;
            SubmitRemoveDevicePassword = null;
            EnterPressedByUserSetPwdCommand = null;
            EnterPressedByUserRemovePwdCommand = null;
            CancelChangeDevicePasswordPrompt = null;
            SubmitChangeDevicePassword = null;
            EnterPressedByUserChangePwdCommand = null;
        }

        private void RemoveReferencesToStrings()
        {
            SetDevicePwdDialogHeader = null;
            SetDevicePwdDialogContent = null;
            CredentialNameHeader = null;
            CredSerialNumberHeader = null;
            CancelBtnContent = null;
            SetDevicePwdBtnSubmitContent = null;
            RemoveDevicePwdDialogHeader = null;
            RemoveDevicePwdDialogContent = null;
            RemoveBtnContent = null;
            ChangeDevicePwdDialogHeader = null;
            ChangeDevicePwdDialogContent = null;
            ChangeCurrentDevicePasswordTag = null;
            ChangeNewDevicePasswordTag = null;
            ChangeConfirmDevicePasswordTag = null;
            ChangeDevicePwdBtnSubmitContent = null;
            CredentialsNotPresentMessage = null;
        }

        /// <summary>
        /// Emptying the two fields through their setters reruns the whole chain: watermarks turn
        /// on, the validators leave early on empty input, and CheckIfSetPwdBtnEnabled turns the
        /// button off. The dialog therefore reopens clean. Hiding the panel then resets the page
        /// context before the done message goes out.
        /// </summary>
        private void CloseSetDevicePwdPrompt()
        {
            using (PrivoDorLogContext logcontext = new PrivoDorLogContext(_logger, this.GetType(), "CloseSetDevicePwdPrompt"))
            {
                logcontext.LogInfo("User clicked Cancel on Set Device Password Prompt.");
                // New is emptied before confirm. If confirm still held "abc", the new-side
                // validator sees 0 < 3, sets the length flag false and shows no error; the
                // confirm-side validator then returns early because new is empty.
                NewDevicePassword = StringUtils.StringToSecureString(string.Empty);
                ConfirmDevicePassword = StringUtils.StringToSecureString(string.Empty);
                IsSetDevicePwdPanelVisible = false;
                // Every cancel path publishes this message with true as its second argument, after
                // the panel is hidden.
                DevicePasswordConfigDoneMessage devicePasswordConfigDoneMessage = new DevicePasswordConfigDoneMessage(this, true);
                _messenger.Publish(devicePasswordConfigDoneMessage);
            }
        }

        /// <summary>
        /// Empties all three change fields through their setters so watermarks, borders, tooltips
        /// and the button state reset before the panel hides and the done message is published.
        /// </summary>
        private void CloseChangeDevicePwdPrompt()
        {
            using (PrivoDorLogContext logcontext = new PrivoDorLogContext(_logger, this.GetType(), "CloseChangeDevicePwdPrompt"))
            {
                logcontext.LogInfo("User clicked Cancel on Change Device Password Prompt.");
                ChangeCurrentDevicePassword = StringUtils.StringToSecureString(string.Empty);
                ChangeNewDevicePassword = StringUtils.StringToSecureString(string.Empty);
                ChangeConfirmDevicePassword = StringUtils.StringToSecureString(string.Empty);
                IsChangeDevicePwdPanelVisible = false;
                DevicePasswordConfigDoneMessage devicePasswordConfigDoneMessage = new DevicePasswordConfigDoneMessage(this, true);
                _messenger.Publish(devicePasswordConfigDoneMessage);
            }
        }

        /// <summary>
        /// Emptying the field also clears any wrong-password error, because the watermark step
        /// resets it, before the panel hides.
        /// </summary>
        private void CloseRemoveDevicePwdPrompt()
        {
            using (PrivoDorLogContext logcontext = new PrivoDorLogContext(_logger, this.GetType(), "CloseRemoveDevicePwdPrompt"))
            {
                logcontext.LogInfo("User clicked Cancel on Remove Device Password Prompt.");
                RemoveDevicePassword = StringUtils.StringToSecureString(string.Empty);
                IsRemovedDevicePwdPanelVisible = false;
                DevicePasswordConfigDoneMessage devicePasswordConfigDoneMessage = new DevicePasswordConfigDoneMessage(this, true);
                _messenger.Publish(devicePasswordConfigDoneMessage);
            }
        }

        /// <summary>
        /// Runs when the new password changes. It clears both mismatch tooltips, reads both
        /// SecureStrings as plain text with null taken as empty, and compares only once the new
        /// entry is at least as long as the confirm entry, so a partly typed value shows no error.
        /// Example: confirm "secret", new "sec" gives 3 &lt; 6, flag false, no error; "secreT"
        /// gives flag true and a mismatch tooltip on the new box; "secret" gives flag true and no
        /// tooltip.
        /// </summary>
        private void ValidateSetNewDevicePwd()
        {
            using (PrivoDorLogContext logcontext = new PrivoDorLogContext(_logger, this.GetType(), "ValidateSetNewDevicePwd"))
            {
                IsNewDevicePwdErrorToolTipEnabled = false;
                IsConfirmDevicePwdErrorToolTipEnabled = false;

                string strNewDevPwd = string.Empty;

                if (NewDevicePassword != null)
                {
                    strNewDevPwd = StringUtils.SecureStringToString(NewDevicePassword);
                }
                string strConfDevPwd = string.Empty;

                if (ConfirmDevicePassword != null)
                {
                    strConfDevPwd = StringUtils.SecureStringToString(ConfirmDevicePassword);
                }

                // With confirm empty there is nothing to compare, so the method returns with the
                // length flag unchanged. The set button stays off anyway because the confirm
                // watermark is showing.
                if (string.IsNullOrEmpty(strConfDevPwd))
                {
                    return;
                }
                else
                {
                    if (strNewDevPwd.Length >= strConfDevPwd.Length)
                    {
                        _isSetDevicePwdsLengthEqualOrMore = true;

                        // Equals here is the ordinal, case-sensitive string comparison, so
                        // "Secret" and "secret" count as a mismatch.
                        if (!strNewDevPwd.Equals(strConfDevPwd))
                        {
                            logcontext.LogError("New and Confirm Device Passwords do not match in Set Device Password Prompt.");
                            IsNewDevicePwdErrorToolTipEnabled = true;
                            NewDevicePwdErrorToolTipText = Resources.DevicePwdDonotMatchErrorText;
                        }
                    }
                    else
                    {
                        _isSetDevicePwdsLengthEqualOrMore = false;
                    }

                    // Drops the method's references to the plain-text copies before leaving the
                    // block.
                    strNewDevPwd = string.Empty;
                    strConfDevPwd = string.Empty;
                }
            }
        }

        /// <summary>
        /// Mirror of ValidateSetNewDevicePwd for edits to the confirm box: it gives up while new is
        /// empty, compares only once confirm is at least as long as new, and flags the confirm box.
        /// Both validators write the same length flag, so the field edited last decides it.
        /// </summary>
        private void ValidateConfirmNewDevicePwd()
        {
            using (PrivoDorLogContext logcontext = new PrivoDorLogContext(_logger, this.GetType(), "ValidateConfirmNewDevicePwd"))
            {
                IsNewDevicePwdErrorToolTipEnabled = false;
                IsConfirmDevicePwdErrorToolTipEnabled = false;
                string strNewDevPwd = string.Empty;

                if (NewDevicePassword != null)
                {
                    strNewDevPwd = StringUtils.SecureStringToString(NewDevicePassword);
                }
                string strConfDevPwd = string.Empty;

                if (ConfirmDevicePassword != null)
                {
                    strConfDevPwd = StringUtils.SecureStringToString(ConfirmDevicePassword);
                }

                if (string.IsNullOrEmpty(strNewDevPwd))
                {
                    return;
                }
                else
                {
                    if (strConfDevPwd.Length >= strNewDevPwd.Length)
                    {
                        _isSetDevicePwdsLengthEqualOrMore = true;

                        if (!strNewDevPwd.Equals(strConfDevPwd))
                        {
                            logcontext.LogError("New and Confirm Device Passwords do not match in Set Device Password Prompt.");
                            IsConfirmDevicePwdErrorToolTipEnabled = true;
                            ConfirmDevicePwdErrorToolTipText = Resources.DevicePwdDonotMatchErrorText;
                        }
                    }
                    else
                    {
                        _isSetDevicePwdsLengthEqualOrMore = false;
                    }

                    strNewDevPwd = string.Empty;
                    strConfDevPwd = string.Empty;
                }
            }
        }

        /// <summary>
        /// Change-dialog version of the new-side check. It also resets both error borders and both
        /// tooltips first, so fixing either box clears the highlight on both.
        /// </summary>
        private void ValidateChangeNewDevicePwd()
        {
            using (PrivoDorLogContext logcontext = new PrivoDorLogContext(_logger, this.GetType(), "ValidateChangeNewDevicePwd"))
            {
                ChangeNewDevicePasswordErrorBorder = false;
                IsChangeNewDevicePwdErrorToolTipEnabled = false;
                ChangeConfirmDevicePasswordErrorBorder = false;
                IsChangeConfirmDevicePwdErrorToolTipEnabled = false;
                string strNewDevPwd = string.Empty;

                if (ChangeNewDevicePassword != null)
                {
                    strNewDevPwd = StringUtils.SecureStringToString(ChangeNewDevicePassword);
                }

                string strConfDevPwd = string.Empty;

                if (ChangeConfirmDevicePassword != null)
                {
                    strConfDevPwd = StringUtils.SecureStringToString(ChangeConfirmDevicePassword);
                }

                // An empty confirm entry leaves the borders off and the length flag as it was; the
                // change button stays off because the confirm watermark is visible.
                if (string.IsNullOrEmpty(strConfDevPwd))
                {
                    return;
                }
                else
                {
                    if (strNewDevPwd.Length >= strConfDevPwd.Length)
                    {
                        _isChangeDevicePwdsLengthEqualOrMore = true;
                        if (!strNewDevPwd.Equals(strConfDevPwd))
                        {
                            logcontext.LogInfo("New and Confirm Device Passwords do not match in Change Device Password Prompt.");
                            ChangeConfirmDevicePasswordErrorBorder = true;
                            ChangeNewDevicePasswordErrorBorder = true;
                            IsChangeNewDevicePwdErrorToolTipEnabled = true;
                            ChangeNewDevicePwdErrorToolTipText = Resources.DevicePwdDonotMatchErrorText; ;
                        }
                    }
                    else
                    {
                        _isChangeDevicePwdsLengthEqualOrMore = false;
                    }

                    strNewDevPwd = string.Empty;
                    strConfDevPwd = string.Empty;
                }
            }
        }

        /// <summary>
        /// Confirm-side check for the change dialog: it waits for a non-empty new entry, compares
        /// once confirm is at least as long, highlights both boxes, and puts the tooltip on the
        /// confirm box.
        /// </summary>
        private void ValidateChangeConfirmDevicePwd()
        {
            using (PrivoDorLogContext logcontext = new PrivoDorLogContext(_logger, this.GetType(), "ValidateChangeConfirmDevicePwd"))
            {
                ChangeNewDevicePasswordErrorBorder = false;
                IsChangeNewDevicePwdErrorToolTipEnabled = false;
                ChangeConfirmDevicePasswordErrorBorder = false;
                IsChangeConfirmDevicePwdErrorToolTipEnabled = false;
                string strNewDevPwd = string.Empty;

                if (ChangeNewDevicePassword != null)
                {
                    strNewDevPwd = StringUtils.SecureStringToString(ChangeNewDevicePassword);
                }

                string strConfDevPwd = string.Empty;

                if (ChangeConfirmDevicePassword != null)
                {
                    strConfDevPwd = StringUtils.SecureStringToString(ChangeConfirmDevicePassword);
                }

                if (string.IsNullOrEmpty(strNewDevPwd))
                {
                    return;
                }
                else
                {
                    if (strConfDevPwd.Length >= strNewDevPwd.Length)
                    {
                        _isChangeDevicePwdsLengthEqualOrMore = true;
                        if (!strNewDevPwd.Equals(strConfDevPwd))
                        {
                            logcontext.LogInfo("New and Confirm Device Passwords do not match in Change Device Password Prompt.");
                            ChangeNewDevicePasswordErrorBorder = true;
                            ChangeConfirmDevicePasswordErrorBorder = true;
                            IsChangeConfirmDevicePwdErrorToolTipEnabled = true;
                            ChangeConfirmDevicePwdErrorToolTipText = Resources.DevicePwdDonotMatchErrorText; ;
                        }
                    }
                    else
                    {
                        _isChangeDevicePwdsLengthEqualOrMore = false;
                    }

                    strNewDevPwd = string.Empty;
                    strConfDevPwd = string.Empty;
                }
            }
        }

        /// <summary>
        /// Enabled only when both boxes are non-empty, neither mismatch tooltip is on, and the last
        /// validator found the edited field at least as long as the other. Example: new "abc",
        /// confirm "abc" gives watermarks off, no tooltips and a true flag, so the button is
        /// enabled.
        /// </summary>
        private void CheckIfSetPwdBtnEnabled()
        {
            using (PrivoDorLogContext logcontext = new PrivoDorLogContext(_logger, this.GetType(), "CheckIfSetPwdBtnEnabled"))
            {
                IsSetDevicePwdBtnEnabled = !ShowEnterNewDevicePasswordWaterMark && !ShowConfirmDevicePasswordWaterMark && !IsNewDevicePwdErrorToolTipEnabled && !IsConfirmDevicePwdErrorToolTipEnabled && _isSetDevicePwdsLengthEqualOrMore;

                // Logs only transitions into the enabled state; disabled results leave no log
                // line.
                if (IsSetDevicePwdBtnEnabled)
                {
                    logcontext.LogInfo($"Set Device Password Btn Enabled: {IsSetDevicePwdBtnEnabled}");
                }
            }
        }

        /// <summary>
        /// Requires all three change boxes to be non-empty, none of the current, new or confirm
        /// tooltips on, and the change length flag true. A wrong-current-password tooltip from a
        /// failed submit keeps the button off until the current box is edited.
        /// </summary>
        private void CheckIfChangePwdBtnEnabled()
        {
            using (PrivoDorLogContext logcontext = new PrivoDorLogContext(_logger, this.GetType(), "CheckIfChangePwdBtnEnabled"))
            {
                IsChangeDevicePwdBtnEnabled = !ShowChangeCurrentDevicePasswordWaterMark && !ShowChangeNewDevicePasswordWaterMark && !ShowChangeConfirmDevicePasswordWaterMark && !IsChangeCurrentDevicePwdErrorToolTipEnabled && !IsChangeNewDevicePwdErrorToolTipEnabled && !IsChangeConfirmDevicePwdErrorToolTipEnabled && !IsChangeCurrentDevicePwdErrorToolTipEnabled && _isChangeDevicePwdsLengthEqualOrMore;

                if (IsChangeDevicePwdBtnEnabled)
                {
                    logcontext.LogInfo($"Change Device Password Btn Enabled: {IsChangeDevicePwdBtnEnabled}");
                }
            }
        }

        /// <summary>
        /// Needs only a non-empty entry and no wrong-password tooltip; the remove dialog does no
        /// match or length check.
        /// </summary>
        private void CheckIfRemovePwdBtnEnabled()
        {
            using (PrivoDorLogContext logcontext = new PrivoDorLogContext(_logger, this.GetType(), "CheckIfRemovePwdBtnEnabled"))
            {
                IsRemoveDevicePwdBtnEnabled = !ShowRemoveDevicePasswordWaterMark && !IsRemoveDevicePwdErrorToolTipEnabled;

                if (IsRemoveDevicePwdBtnEnabled)
                {
                    logcontext.LogInfo($"Remove Device Password Btn Enabled: {IsRemoveDevicePwdBtnEnabled}");
                }
            }
        }

        /// <summary>
        /// Hides the panel before calling the library, so it closes whatever the outcome. Success
        /// is judged by querying IsOtpAuthPasswordProtectionConfigured after the add call rather
        /// than by any return value. The outcome, success, failure or exception, is packed into the
        /// navigation parameter for SettingsViewModel.
        /// </summary>
        private void SetDevicePassword()
        {
            using (PrivoDorLogContext logcontext = new PrivoDorLogContext(_logger, this.GetType(), "SetDevicePassword"))
            {
                logcontext.LogInfo("Setting Device Password.");
                IsSetDevicePwdPanelVisible = false;
                DevicePasswordNavigateParameter navigateParameter = new DevicePasswordNavigateParameter();

                try
                {
                    // The password leaves its SecureString here as a plain string handed to the
                    // library.
                    SoftwareTokenAuthenticator.AddOtpAuthPasswordProtection(StringUtils.SecureStringToString(NewDevicePassword));
                    if (SoftwareTokenAuthenticator.IsOtpAuthPasswordProtectionConfigured())
                    {
                        logcontext.LogInfo("Device Password Set Successfully.");
                        // On success the token is derived again from the same new password and
                        // stored in the shared singleton.
                        SingletonAmOtpAuthPwdToken.Instance.OtpAuthPwdToken = SoftwareTokenAuthenticator.GetOtpAuthPasswordProtectionToken(StringUtils.SecureStringToString(NewDevicePassword));

                        navigateParameter.DevicePasswordSettingsStatus = DevicePasswordSettingsStatus.AddDevicePwdSuccess;
                        navigateParameter.MessageToBeDisplayed = Resources.DevicePwdSetSuccessMessage;
                    }
                    else
                    {
                        // The value in this log line comes from a fresh query, not from the result
                        // of the check above.
                        logcontext.LogError($"Device Password is NOT set Successfully. SoftwareTokenAuthenticator.IsOtpAuthPasswordProtectionConfigured(): {SoftwareTokenAuthenticator.IsOtpAuthPasswordProtectionConfigured()}");

                        navigateParameter.DevicePasswordSettingsStatus = DevicePasswordSettingsStatus.AddDevicePwdFail;
                        navigateParameter.MessageToBeDisplayed = Resources.DevicePwdSetFailureMessage;
                    }
                }
                catch (Exception ex)
                {
                    // The exception is logged and swallowed, and the failure is reported through
                    // the navigation parameter like a configured-check failure.
                    logcontext.LogError("Device Password is NOT set. Exception Occured: " + ex.Message);
                    navigateParameter.DevicePasswordSettingsStatus = DevicePasswordSettingsStatus.AddDevicePwdFail;
                    navigateParameter.MessageToBeDisplayed = Resources.DevicePwdSetFailureMessage;
                }

                if(NavigationService != null)
                {
                    NavigationService.Navigate<SettingsViewModel, DevicePasswordNavigateParameter>(navigateParameter);
                }
            }
        }

        /// <summary>
        /// On success the protection must no longer be configured, and the stored token is cleared
        /// to null. A wrong current password keeps the panel open, shows the error and returns
        /// without navigating. Any other exception hides the panel and navigates with the failure
        /// status.
        /// </summary>
        private void RemoveDevicePasswordSubmit()
        {
            using (PrivoDorLogContext logcontext = new PrivoDorLogContext(_logger, this.GetType(), "RemoveDevicePasswordSubmit"))
            {
                logcontext.LogInfo("Removing Device Password.");
                DevicePasswordNavigateParameter navigateParameter = new DevicePasswordNavigateParameter();

                try
                {
                    SoftwareTokenAuthenticator.RemoveOtpAuthPasswordProtection(StringUtils.SecureStringToString(RemoveDevicePassword));
                    if (!SoftwareTokenAuthenticator.IsOtpAuthPasswordProtectionConfigured())
                    {
                        IsRemovedDevicePwdPanelVisible = false;
                        logcontext.LogInfo("Device Password Removed Successfully.");
                        SingletonAmOtpAuthPwdToken.Instance.OtpAuthPwdToken = null;

                        navigateParameter.DevicePasswordSettingsStatus = DevicePasswordSettingsStatus.RemoveDevicePwdSuccess;
                        navigateParameter.MessageToBeDisplayed = Resources.DevicePwdRemoveSuccessMessage;
                    }
                    else
                    {
                        IsRemovedDevicePwdPanelVisible = false;
                        logcontext.LogError($"Device Password is NOT removed Successfully. SoftwareTokenAuthenticator.IsOtpAuthPasswordProtectionConfigured(): {SoftwareTokenAuthenticator.IsOtpAuthPasswordProtectionConfigured()}");

                        navigateParameter.DevicePasswordSettingsStatus = DevicePasswordSettingsStatus.RemoveDevicePwdFail;
                        navigateParameter.MessageToBeDisplayed = Resources.DevicePwdRemoveFailureMessage;
                    }
                }
                catch (Exception ex)
                {
                    navigateParameter.DevicePasswordSettingsStatus = DevicePasswordSettingsStatus.RemoveDevicePwdFail;
                    navigateParameter.MessageToBeDisplayed = Resources.DevicePwdRemoveFailureMessage;
                    // Recognises a wrong password only by an exact match of the exception message
                    // text; any other message takes the generic failure path.
                    if (ex.Message.Equals("The OtpAuthPasswordProtectionPassword is incorrect."))
                    {
                        logcontext.LogError("Entered Current Password is Incorrect. Hence Device password is NOT removed. Exception occured: " + ex.Message);
                        RemoveDevicePasswordErrorMessage = Resources.DevicePwdWrongCurrentPwdMessage;
                        IsRemoveDevicePwdErrorToolTipEnabled = true;
                        // Rechecking after the tooltip is on disables the remove button until the
                        // user edits the field, which clears the error.
                        CheckIfRemovePwdBtnEnabled();
                        return;
                    }
                    else
                    {
                        IsRemovedDevicePwdPanelVisible = false;
                        if(NavigationService != null)
                        {
                            NavigationService.Navigate<SettingsViewModel, DevicePasswordNavigateParameter>(navigateParameter);
                        }
                        return;
                    }
                }

                // Reached only when the library call did not throw; both the success and the
                // not-removed outcomes navigate from here.
                if(NavigationService != null)
                {
                    NavigationService.Navigate<SettingsViewModel, DevicePasswordNavigateParameter>(navigateParameter);
                }            
            }
        }

        /// <summary>
        /// Updates protection from the current password to the new one. Success means protection is
        /// still configured afterwards, and the stored token is then derived from the new password.
        /// A wrong current password marks the current box and keeps the panel open; other
        /// exceptions hide the panel and navigate with the failure status.
        /// </summary>
        private void ChangeDevicePasswordSubmit()
        {
            using (PrivoDorLogContext logcontext = new PrivoDorLogContext(_logger, this.GetType(), "ChangeDevicePasswordSubmit"))
            {
                logcontext.LogInfo("Changing Device Password.");
                DevicePasswordNavigateParameter navigateParameter = new DevicePasswordNavigateParameter();

                try
                {
                    SoftwareTokenAuthenticator.UpdateOtpAuthPasswordProtectionPassword(StringUtils.SecureStringToString(ChangeCurrentDevicePassword), StringUtils.SecureStringToString(ChangeNewDevicePassword));
                    if (SoftwareTokenAuthenticator.IsOtpAuthPasswordProtectionConfigured())
                    {
                        IsChangeDevicePwdPanelVisible = false;
                        logcontext.LogInfo("Device Password Changed Successfully.");
                        SingletonAmOtpAuthPwdToken.Instance.OtpAuthPwdToken = SoftwareTokenAuthenticator.GetOtpAuthPasswordProtectionToken(StringUtils.SecureStringToString(ChangeNewDevicePassword));

                        navigateParameter.DevicePasswordSettingsStatus = DevicePasswordSettingsStatus.ChangeDevicePwdSuccess;
                        navigateParameter.MessageToBeDisplayed = Resources.DevicePwdChangeSuccessMessage;
                    }
                    else
                    {
                        IsChangeDevicePwdPanelVisible = false;
                        logcontext.LogError($"Device Password is NOT changed Successfully. SoftwareTokenAuthenticator.IsOtpAuthPasswordProtectionConfigured(): {SoftwareTokenAuthenticator.IsOtpAuthPasswordProtectionConfigured()}");

                        navigateParameter.DevicePasswordSettingsStatus = DevicePasswordSettingsStatus.ChangeDevicePwdFail;
                        navigateParameter.MessageToBeDisplayed = Resources.DevicePwdChangeFailureMessage;
                    }
                }
                catch (Exception ex)
                {
                    navigateParameter.DevicePasswordSettingsStatus = DevicePasswordSettingsStatus.ChangeDevicePwdFail;
                    navigateParameter.MessageToBeDisplayed = Resources.DevicePwdChangeFailureMessage;
                    // Same exact message-text test as the remove path, used to tell a wrong
                    // current password from other failures.
                    if (ex.Message.Equals("The OtpAuthPasswordProtectionPassword is incorrect."))
                    {
                        logcontext.LogError("Entered Current Password is Incorrect. Hence Device password is NOT changed. Exception occured: " + ex.Message);
                        IsChangeCurrentDevicePwdErrorToolTipEnabled = true;
                        ChangeCurrentDevicePwdErrorToolTipText = Resources.DevicePwdWrongCurrentPwdMessage;
                        // The tooltip set just before makes this check disable the change button
                        // until the current box is edited.
                        CheckIfChangePwdBtnEnabled();
                        return;
                    }
                    else
                    {
                        IsChangeDevicePwdPanelVisible = false;

                        NavigationService.Navigate<SettingsViewModel, DevicePasswordNavigateParameter>(navigateParameter);
                        return;
                    }
                }
                if(NavigationService != null)
                {
                    NavigationService.Navigate<SettingsViewModel, DevicePasswordNavigateParameter>(navigateParameter);
                }              
            }
        }

        /// <summary>
        /// Shows the placeholder when the field is null or empty and hides it otherwise; the
        /// resulting flag is one of the set button's conditions.
        /// </summary>
        private void ShowOrHideNewDevicePasswordWaterMark()
        {
            string strNewDevPwd = string.Empty;

            if (NewDevicePassword != null)
            {
                strNewDevPwd = StringUtils.SecureStringToString(NewDevicePassword);
            }

            if (!string.IsNullOrEmpty(strNewDevPwd))
            {
                ShowEnterNewDevicePasswordWaterMark = false;
            }
            else
            {
                ShowEnterNewDevicePasswordWaterMark = true;
            }

            strNewDevPwd = string.Empty;
        }

        /// <summary>
        /// Same null-or-empty rule for the confirm box; a visible confirm watermark alone keeps the
        /// set button off.
        /// </summary>
        private void ShowOrHideConfirmDevicePasswordWaterMark()
        {
            string strConfirmDevPwd = string.Empty;

            if (ConfirmDevicePassword != null)
            {
                strConfirmDevPwd = StringUtils.SecureStringToString(ConfirmDevicePassword);
            }

            if (!string.IsNullOrEmpty(strConfirmDevPwd))
            {
                ShowConfirmDevicePasswordWaterMark = false;
            }
            else
            {
                ShowConfirmDevicePasswordWaterMark = true;
            }

            strConfirmDevPwd = string.Empty;
        }

        /// <summary>
        /// Runs first in the remove setter, so clearing the error message and tooltip here happens
        /// before CheckIfRemovePwdBtnEnabled reads them.
        /// </summary>
        private void ShowOrHideRemoveDevicePasswordWaterMark()
        {
            RemoveDevicePasswordErrorMessage = string.Empty;
            IsRemoveDevicePwdErrorToolTipEnabled = false;
            string strRemoveDevPwd = string.Empty;

            if (RemoveDevicePassword != null)
            {
                strRemoveDevPwd = StringUtils.SecureStringToString(RemoveDevicePassword);
            }

            if (!string.IsNullOrEmpty(strRemoveDevPwd))
            {
                ShowRemoveDevicePasswordWaterMark = false;
            }
            else
            {
                ShowRemoveDevicePasswordWaterMark = true;
            }

            strRemoveDevPwd = string.Empty;
        }

        /// <summary>
        /// Clears the wrong-current-password tooltip and text on every edit, then applies the
        /// null-or-empty watermark rule.
        /// </summary>
        private void ShowOrHideChangeCurrentDevicePasswordWaterMark()
        {
            ChangeCurrentDevicePwdErrorToolTipText = string.Empty;
            IsChangeCurrentDevicePwdErrorToolTipEnabled = false;
            string strChangeCurrentDevPwd = string.Empty;

            if (ChangeCurrentDevicePassword != null)
            {
                strChangeCurrentDevPwd = StringUtils.SecureStringToString(ChangeCurrentDevicePassword);
            }

            if (!string.IsNullOrEmpty(strChangeCurrentDevPwd))
            {
                ShowChangeCurrentDevicePasswordWaterMark = false;
            }
            else
            {
                ShowChangeCurrentDevicePasswordWaterMark = true;
            }

            strChangeCurrentDevPwd = string.Empty;
        }

        /// <summary>
        /// Null-or-empty watermark rule for the change dialog's new box; unlike the current box it
        /// clears no error state.
        /// </summary>
        private void ShowOrHideChangeNewDevicePasswordWaterMark()
        {
            string strChangeNewDevPwd = string.Empty;

            if (ChangeNewDevicePassword != null)
            {
                strChangeNewDevPwd = StringUtils.SecureStringToString(ChangeNewDevicePassword);
            }

            if (!string.IsNullOrEmpty(strChangeNewDevPwd))
            {
                ShowChangeNewDevicePasswordWaterMark = false;
            }
            else
            {
                ShowChangeNewDevicePasswordWaterMark = true;
            }

            strChangeNewDevPwd = string.Empty;
        }

        /// <summary>
        /// Null-or-empty watermark rule for the change dialog's confirm box.
        /// </summary>
        private void ShowOrHideChangeConfirmDevicePasswordWaterMark()
        {
            string strChangeConfirmDevPwd = string.Empty;

            if (ChangeConfirmDevicePassword != null)
            {
                strChangeConfirmDevPwd = StringUtils.SecureStringToString(ChangeConfirmDevicePassword);
            }

            if (!string.IsNullOrEmpty(strChangeConfirmDevPwd))
            {
                ShowChangeConfirmDevicePasswordWaterMark = false;
            }
            else
            {
                ShowChangeConfirmDevicePasswordWaterMark = true;
            }

            strChangeConfirmDevPwd = string.Empty;
        }

        /// <summary>
        /// Submits only when the bound button would allow it; when the button is disabled, Enter
        /// does nothing and nothing is logged.
        /// </summary>
        private void EnterPressedDuringSetDevicePwd()
        {
            using (PrivoDorLogContext logcontext = new PrivoDorLogContext(_logger, this.GetType(), "EnterPressedDuringSetDevicePwd"))
            {
                if (IsSetDevicePwdBtnEnabled)
                {
                    logcontext.LogInfo("User Pressed Enter Key. Since Set Device Password is Enabled. Trying to set the device password");
                    SetDevicePassword();
                }
            }
        }

        /// <summary>
        /// Uses the same enable flag as the remove button, so Enter is ignored while the field is
        /// empty or a wrong-password error is showing.
        /// </summary>
        private void EnterPressedDuringRemoveDevicePwd()
        {
            using (PrivoDorLogContext logcontext = new PrivoDorLogContext(_logger, this.GetType(), "EnterPressedDuringRemoveDevicePwd"))
            { 
            	if (IsRemoveDevicePwdBtnEnabled)
                {
                    logcontext.LogInfo("User Pressed Enter Key. Since Remove Device Password is Enabled. Trying to remove the device password");
                    RemoveDevicePasswordSubmit();
                }
            }
        }

        /// <summary>
        /// Uses the same enable flag as the change button before calling
        /// ChangeDevicePasswordSubmit.
        /// </summary>
        private void EnterPressedDuringChangeDevicePwd()
        {
            using (PrivoDorLogContext logcontext = new PrivoDorLogContext(_logger, this.GetType(), "EnterPressedDuringChangeDevicePwd"))
            {
                if (IsChangeDevicePwdBtnEnabled)
                {
                    logcontext.LogInfo("User Pressed Enter Key. Since Change Device Password is Enabled. Trying to change the device password");
                    ChangeDevicePasswordSubmit();
                }
            }
        }

        /// <summary>
        /// Replaces the list rows with one row for each SoftwareTokenAuthenticator in the input,
        /// skipping other Authenticator types. Example: [software A, other, software B] gives rows
        /// "1" for A and "2" for B. A null list makes the foreach throw after Clear, which the
        /// outer catch logs and leaves the collection empty; an exception partway through leaves
        /// the rows added so far.
        /// </summary>
        public void UpdateCredentialList(List<Authenticator> listOfSoftwareTokens)
        {
            using (PrivoDorLogContext logcontext = new PrivoDorLogContext(_logger, this.GetType(), "UpdateCredentialList"))
            {
                logcontext.LogInfo("Updating AM OTP Credentials List");
                int count = 0;
                try
                {
                    // Cleared first so repeated calls do not pile up duplicate rows.
                    SoftwareTokenCredDatas.Clear();
                    foreach (Authenticator authenticator in listOfSoftwareTokens)
                    {
                        // The pattern match both filters the type and gives the typed variable
                        // used below.
                        if (authenticator is SoftwareTokenAuthenticator oTPTokenInfo)
                        {
                            string strCredentialName = string.Empty;
                            string strCredentialSerialNo = string.Empty;

                            // Any failure reading one token, including a null auth method making
                            // TokenMetadata throw, turns both fields of that row into "N/A" but
                            // still adds the row.
                            try
                            {
                                strCredentialName = oTPTokenInfo.FriendlyName;

                                // An empty name is shown as "N/A"; the serial number gets the same
                                // treatment on its own.
                                if (string.IsNullOrEmpty(strCredentialName))
                                {
                                    strCredentialName = "N/A";
                                }

                                strCredentialSerialNo = oTPTokenInfo.GetAuthMethod<OtpAuthMethod>().TokenMetadata.TokenSerialNumber;

                                if (string.IsNullOrEmpty(strCredentialSerialNo))
                                {
                                    strCredentialSerialNo = "N/A";
                                }
                            }
                            catch (Exception)
                            {
                                strCredentialName = "N/A";
                                strCredentialSerialNo = "N/A";
                            }

                            // Counts only the rows actually added, starting at 1, and is stored as
                            // text in CredentialAutomationCounter.
                            count++;
                            SoftwareTokenCredData softwareTokenCredData = new SoftwareTokenCredData
                            {
                                CredentialAutomationCounter = count.ToString(),
                                CredentialName = strCredentialName,
                                CredentialSerialNumber = strCredentialSerialNo
                            };
                            logcontext.LogInfo($"Adding Credential Name: {strCredentialName} and Credential Serial Number: {strCredentialSerialNo} to the list");
                            SoftwareTokenCredDatas.Add(softwareTokenCredData);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Only the stack trace is logged, not the message.
                    logcontext.LogError("Caught Exception: " + ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Cleared by the finalizer before it nulls the commands and strings.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The null-conditional invoke makes notifications do nothing when no one is subscribed.
        /// Handlers run synchronously on the caller's thread before the setter continues with its
        /// own follow-up steps.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
