/*
 * Holds bindable state for three PIN dialogs (create, enter and change) and validates each value
 * the view assigns. Every SecureString setter raises its change event, then runs a watermark
 * reset, a per-keystroke validator and a submit-enable check, in that order, so the submit check
 * reads tooltip flags the validator has just written. Per-keystroke validators reject non-digits
 * and, for PIN pairs, mismatches; lost-focus commands run separate checks that add the
 * minimum-length error. With isPinRequired true the constructor reads the minimum length from the
 * last policy update, while the maximum stays 10. Several tooltip and watermark flags are shared
 * between dialogs.
 */
using MvvmCross.Commands;

using PrivoDor.Core.Lang;
using PrivoDor.Storage.DataAccess.DataServices;
using PrivoDor.Storage.DataAccess.Models;

using System;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Security;

namespace PrivoDor.Core.Models
{
    /// <summary>
    /// Every public property setter stores the value and raises PropertyChanged with its own name,
    /// with no equality check, so assigning the same value again still notifies bindings.
    /// </summary>
    public class PinManagementModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Tag, button-name and link-text fields start as empty strings so bound views see an empty
        /// value rather than null until the constructor fills them from Resources; with
        /// isPinRequired false they stay empty.
        /// </summary>
        private string _createNewPinTag = string.Empty;
        private string _enterNewPinTag = string.Empty;
        private string _createConfirmPinTag = string.Empty;

        private string _changeOldPinTag = string.Empty;
        private string _changeNewPinTag = string.Empty;

        private string _cancelButtonName = string.Empty;
        private string _submitButtonName = string.Empty;

        private string _forgotPinText = string.Empty;
        private string _changePinText = string.Empty;

        /// <summary>
        /// Neither ErrorMessage nor OldPinError is written by any member of this class after
        /// initialization; any other value must arrive through the public setters.
        /// </summary>
        private string _errorMessage = string.Empty;
        private string _oldPinError = string.Empty;

        /// <summary>
        /// Headings and instructions have no initializer and stay null unless the constructor sets
        /// them; CreatePinInstruction and ChangePinInstruction are not set there in either branch.
        /// </summary>
        private string _createPinHeading;
        private string _enterPinHeading;
        private string _changePinHeading;
        private string _createPinInstruction;
        private string _enterPinInstruction;
        private string _changePinInstruction;
        /// <summary>
        /// Visibility and watermark flags start true, so an untouched field shows its watermark
        /// before any setter runs.
        /// </summary>
        private bool _passwordBoxVisible = true;
        private bool _eyeIconVisible = true;
        private bool _showWaterMark = true;
        private bool _showConfirmPinWaterMark = true;
        private bool _showChangeConfirmPinWaterMark = true;
        private bool _showOldPinWaterMark = true;
        /// <summary>
        /// The six PIN fields stay null until the view first assigns them; every method that reads
        /// one checks for null and treats it as an empty string, so null and empty input take the
        /// same path.
        /// </summary>
        private System.Security.SecureString _newPin;
        private System.Security.SecureString _confirmPIN;
        private System.Security.SecureString _enterPIN;
        private System.Security.SecureString _changeConfirmPIN;
        private System.Security.SecureString _oldPin;
        private System.Security.SecureString _changeNewPIN;
        /// <summary>
        /// Dialog visibility flags default to false and are only written, as false, by the
        /// constructor here; showing a dialog depends on the public setters.
        /// </summary>
        private bool _isCreatePinDialogVisible;
        private bool _isEnterPinDialogVisible;
        private bool _isChangePinDialogVisible;
        /// <summary>
        /// The glyph is produced once at field initialization by HTML-decoding a character
        /// reference; EyeIcon exposes it and no member here changes it.
        /// </summary>
        private string _eyeIcon = WebUtility.HtmlDecode("&#xE890;");//visibile icon
        /// <summary>
        /// Submit-enable flags start false and are recomputed by IsCreatePinSubmitButtonEnabled,
        /// IsEnterSubmitBtnEnabled and IsChangePinSubmitButtonEnabled after each PIN change.
        /// </summary>
        private bool _isCreatePinSubmitButtonEnable;
        private bool _isEnterPINSubmitBtnEnabled;
        private bool _isChangePinSubmitButtonEnable;
        private IMvxCommand _createPinSubmitCommand;
        private IMvxCommand _enterSubmitButtonCommand;
        private IMvxCommand _submitChangePinButtonCommand;
        private string _errorToolTipText = string.Empty;
        private string _confirmPinErrorToolTipText = string.Empty;
        private string _newPinErrorToolTipText = string.Empty;
        private bool _isEnabled;
        private string _oldPinErrorToolTipText = string.Empty;
        private bool _isErrorOccured;
        private bool _showErrorMessage;
        private bool _isOldPinErrorOccured;
        private IMvxCommand _forgotPinButtonCommand;
        private IMvxCommand _changePinButtonCommand;
        private IMvxCommand _cancelButtonCommand;
        private IMvxCommand hidePasswordCommand;
        private IMvxCommand _enterPinLostFocusCommand;
        private IMvxCommand _newPinLostFocusCommand;
        private IMvxCommand _confirmPinLostFocusCommand;
        private IMvxCommand _changeNewPinLostFocusCommand;
        private IMvxCommand _changeConfirmPinLostFocusCommand;
        private IMvxCommand showPasswordCommand;
        private bool _passwordBoxTextBoxVisible;
        private bool _isErrorToolTipEnabled;
        private bool _isConfirmPinErrorToolTipEnabled;
        private bool _isNewPinErrorToolTipEnabled;
        private bool _isOldPinErrorToolTipEnabled;
        /// <summary>
        /// Minimum PIN length; 4 is only the starting value, replaced by the policy MinPinLength
        /// when the constructor runs with isPinRequired true.
        /// </summary>
        private int minPinLength = 4;
        /// <summary>
        /// Maximum PIN length; no member changes it, and only the submit-enable checks compare
        /// against it, so per-keystroke validators accept longer input but the submit button stays
        /// off.
        /// </summary>
        private int maxPinLength = 10;
        /// <summary>
        /// Holds the database object only during construction; it is disposed and set back to null
        /// before the constructor returns.
        /// </summary>
        private SecurIDAccessClientDb _ixbeTraClientID;
        /// <summary>
        /// Formatted once from Resources.PinLengthInvalid with the policy minimum; it stays empty
        /// when isPinRequired is false.
        /// </summary>
        private string _minPinlengthErrorMessage = string.Empty;
        /// <summary>
        /// Sticky flags set by the per-keystroke validators when they raise a non-digit or mismatch
        /// error; the matching out-of-focus validator will not clear the tooltip while its flag is
        /// true, so a long-enough PIN that still mismatches keeps its message after focus leaves.
        /// </summary>
        private bool _isErrorOccuredDuringConfirmPinEntry;
        private bool _isErrorOccuredDuringChangeConfirmPinEntry;
        private bool _isErrorOccuredDuringNewPinEntry;
        private bool _isErrorOccuredDuringChangeNewPinEntry;
        /// <summary>
        /// The Enter-key commands are never created here; they are only cleared by
        /// RemoveRefToAllCommands.
        /// </summary>
        private IMvxCommand _enterPressedByUserSetAuthPinCommand;
        private IMvxCommand _enterPressedByUserEnterPinCommand;
        private IMvxCommand _enterPressedByUserChangeAuthPinCommand;

        public string CreatePinHeading
        {
            get
            {
                return _createPinHeading;
            }

            set
            {
                _createPinHeading = value;
                OnPropertyChanged("CreatePinHeading");
            }
        }

        public string EnterPinHeading
        {
            get
            {
                return _enterPinHeading;
            }

            set
            {
                _enterPinHeading = value;
                OnPropertyChanged("EnterPinHeading");
            }
        }

        public string ChangePinHeading
        {
            get
            {
                return _changePinHeading;
            }

            set
            {
                _changePinHeading = value;
                OnPropertyChanged("ChangePinHeading");
            }
        }

        public string CreatePinInstruction
        {
            get
            {
                return _createPinInstruction;
            }

            set
            {
                _createPinInstruction = value;
                OnPropertyChanged("CreatePinInstruction");
            }
        }

        public string EnterPinInstruction
        {
            get
            {
                return _enterPinInstruction;
            }

            set
            {
                _enterPinInstruction = value;
                OnPropertyChanged("EnterPinInstruction");
            }
        }

        public string ChangePinInstruction
        {
            get
            {
                return _changePinInstruction;
            }

            set
            {
                _changePinInstruction = value;
                OnPropertyChanged("ChangePinInstruction");
            }
        }

        public SecureString NewPIN
        {
            get
            {
                return _newPin;
            }

            // Setting NewPIN runs the create dialog's chain: watermark and tooltip reset, digit
            // and mismatch validation against ConfirmPIN, then the create submit check, which also
            // reads ConfirmPIN.
            set
            {
                _newPin = value;
                OnPropertyChanged("NewPIN");
                // Runs before validation because it clears IsErrorToolTipEnabled; validation then
                // sets it again if the input is still bad, so the tooltip reflects only the
                // current value.
                ShowOrHideSetNewPinWaterMark();
                ValidateUserEnteredInput();
                // Runs last so it reads the tooltip flags ValidateUserEnteredInput just wrote;
                // moved earlier, it would judge the previous keystroke's errors.
                IsCreatePinSubmitButtonEnabled();
            }
        }

        public SecureString ConfirmPIN
        {
            get
            {
                return _confirmPIN;
            }

            // Same chain for the create confirmation field; editing either create field re-runs
            // the shared submit check, so fixing one field can enable the button.
            set
            {
                _confirmPIN = value;
                OnPropertyChanged("ConfirmPIN");

                ShowOrHideValidateSetConfirmPinWaterMark();
                ValidateConfirmPin();
                IsCreatePinSubmitButtonEnabled();
            }
        }

        public SecureString EnterPIN
        {
            get
            {
                return _enterPIN;
            }

            // EnterPIN shares ShowWaterMark, IsErrorToolTipEnabled and ErrorToolTipText with
            // NewPIN, so whichever of the two was set last decides those flags.
            set
            {
                _enterPIN = value;
                OnPropertyChanged("EnterPIN");

                ShowOrHideValidateEnterPinWaterMark();
                ValidatePin();
                // Only the enter-dialog check runs here; it compares the length against both
                // minPinLength and maxPinLength.
                IsEnterSubmitBtnEnabled();
            }
        }

        public SecureString ChangeConfirmPIN
        {
            get
            {
                return _changeConfirmPIN;
            }

            // The change dialog's confirm field reuses IsConfirmPinErrorToolTipEnabled and
            // ConfirmPinErrorToolTipText from the create dialog's confirm field.
            set
            {
                _changeConfirmPIN = value;
                OnPropertyChanged("ChangeConfirmPIN");

                ShowOrHideChangeConfirmPinWaterMark();
                ValidateChangeConfirmPin();
                IsChangePinSubmitButtonEnabled();
            }
        }

        public SecureString OldPIN
        {
            get
            {
                return _oldPin;
            }

            set
            {
                // The change submit check also needs the new and confirm PINs, so an old PIN alone
                // never enables the button.
                _oldPin = value;
                OnPropertyChanged("OldPIN");
                // The old-PIN watermark step resets the old-PIN tooltip before validation and
                // the submit check run.
                ShowOrHideOldPinWaterMark();
                ValidateOldPin();
                IsChangePinSubmitButtonEnabled();
            }
        }

        public SecureString ChangeNewPIN
        {
            get
            {
                return _changeNewPIN;
            }

            // Changing the new PIN re-runs the change submit check, which compares it with
            // ChangeConfirmPIN; the per-keystroke validator reports a mismatch only when this
            // field is at least as long as the confirm field.
            set
            {
                _changeNewPIN = value;
                OnPropertyChanged("ChangeNewPIN");

                ShowOrHideChangeNewPinWaterMark();
                ValidateChangeNewPin();
                IsChangePinSubmitButtonEnabled();
            }
        }

        /// <summary>
        /// The constructor's else branch writes false to all three dialog flags, which matches
        /// their defaults but raises a change event for each.
        /// </summary>
        public bool IsCreatePinDialogVisible
        {
            get
            {
                return _isCreatePinDialogVisible;
            }

            set
            {
                _isCreatePinDialogVisible = value;
                OnPropertyChanged("IsCreatePinDialogVisible");
            }
        }

        public bool IsEnterPinDialogVisible
        {
            get
            {
                return _isEnterPinDialogVisible;
            }

            set
            {
                _isEnterPinDialogVisible = value;
                OnPropertyChanged("IsEnterPinDialogVisible");
            }
        }

        public bool IsChangePinDialogVisible
        {
            get
            {
                return _isChangePinDialogVisible;
            }

            set
            {
                _isChangePinDialogVisible = value;
                OnPropertyChanged("IsChangePinDialogVisible");
            }
        }

        public string CreateNewPinTag
        {
            get
            {
                return _createNewPinTag;
            }

            set
            {
                _createNewPinTag = value;
                OnPropertyChanged("CreateNewPinTag");
            }
        }

        public string EnterNewPinTag
        {
            get
            {
                return _enterNewPinTag;
            }

            set
            {
                _enterNewPinTag = value;
                OnPropertyChanged("EnterNewPinTag");
            }
        }

        public string CreateConfirmPinTag
        {
            get
            {
                return _createConfirmPinTag;
            }

            set
            {
                _createConfirmPinTag = value;
                OnPropertyChanged("CreateConfirmPinTag");
            }
        }

        public string ChangeOldPinTag
        {
            get
            {
                return _changeOldPinTag;
            }

            set
            {
                _changeOldPinTag = value;
                OnPropertyChanged("ChangeOldPinTag");
            }
        }

        public string ChangeNewPinTag
        {
            get
            {
                return _changeNewPinTag;
            }

            set
            {
                _changeNewPinTag = value;
                OnPropertyChanged("ChangeNewPinTag");
            }
        }

        public string CancelButtonName
        {
            get
            {
                return _cancelButtonName;
            }

            set
            {
                _cancelButtonName = value;
                OnPropertyChanged("CancelButtonName");
            }
        }

        /// <summary>
        /// Written by IsCreatePinSubmitButtonEnabled; because the setter is public, an outside
        /// assignment lasts until the next create-PIN edit recomputes it.
        /// </summary>
        public bool IsCreatePinSubmitButtonEnable
        {
            get
            {
                return _isCreatePinSubmitButtonEnable;
            }

            set
            {
                _isCreatePinSubmitButtonEnable = value;
                OnPropertyChanged("IsCreatePinSubmitButtonEnable");
            }
        }

        /// <summary>
        /// Written by IsEnterSubmitBtnEnabled, which leaves it unchanged when EnterPIN is empty.
        /// </summary>
        public bool IsEnterPINSubmitBtnEnabled
        {
            get
            {
                return _isEnterPINSubmitBtnEnabled;
            }

            set
            {
                _isEnterPINSubmitBtnEnabled = value;
                OnPropertyChanged("IsEnterPINSubmitBtnEnabled");
            }
        }

        /// <summary>
        /// Written by IsChangePinSubmitButtonEnabled after each edit of the old, new or confirm
        /// PIN.
        /// </summary>
        public bool IsChangePinSubmitButtonEnable
        {
            get
            {
                return _isChangePinSubmitButtonEnable;
            }

            set
            {
                _isChangePinSubmitButtonEnable = value;
                OnPropertyChanged("IsChangePinSubmitButtonEnable");
            }
        }

        /// <summary>
        /// Submit commands are not created in this class; they stay null until assigned from
        /// outside and are nulled again by RemoveRefToAllCommands.
        /// </summary>
        public IMvxCommand CreatePinSubmitCommand
        {
            get
            {
                return _createPinSubmitCommand;
            }
            set
            {
                _createPinSubmitCommand = value;
                OnPropertyChanged("CreatePinSubmitCommand");
            }
        }

        public IMvxCommand EnterSubmitButtonCommand
        {
            get
            {
                return _enterSubmitButtonCommand;
            }
            set
            {
                _enterSubmitButtonCommand = value;
                OnPropertyChanged("EnterSubmitButtonCommand");
            }
        }

        public IMvxCommand SubmitChangePinButtonCommand
        {
            get
            {
                return _submitChangePinButtonCommand;
            }
            set
            {
                _submitChangePinButtonCommand = value;
                OnPropertyChanged("SubmitChangePinButtonCommand");
            }
        }

        public string SubmitButtonName
        {
            get
            {
                return _submitButtonName;
            }

            set
            {
                _submitButtonName = value;
                OnPropertyChanged("SubmitButtonName");
            }
        }

        /// <summary>
        /// IsEnabled is not read or written by any other member here.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                _isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        public string ForgotPinText
        {
            get
            {
                return _forgotPinText;
            }

            set
            {
                _forgotPinText = value;
                OnPropertyChanged("ForgotPinText");
            }
        }

        public string ChangePinText
        {
            get
            {
                return _changePinText;
            }

            set
            {
                _changePinText = value;
                OnPropertyChanged("ChangePinText");
            }
        }

        /// <summary>
        /// Per-keystroke validators reset IsErrorOccured to false whenever their field has input,
        /// and ClearErrorUpdatesPerformedDuringUIValidation resets it when a field empties; no
        /// member here sets it true.
        /// </summary>
        public bool IsErrorOccured
        {
            get
            {
                return _isErrorOccured;
            }
            set
            {
                _isErrorOccured = value;
                OnPropertyChanged("IsErrorOccured");
            }
        }

        /// <summary>
        /// Only ClearErrorUpdatesPerformedDuringUIValidation writes this inside the class, and only
        /// to false.
        /// </summary>
        public bool ShowErrorMessage
        {
            get
            {
                return _showErrorMessage;
            }
            set
            {
                _showErrorMessage = value;
                OnPropertyChanged("ShowErrorMessage");
            }
        }

        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }

            set
            {
                _errorMessage = value;
                OnPropertyChanged("ErrorMessage");
            }
        }

        /// <summary>
        /// ValidateOldPin resets this to false on any non-empty old PIN; no member here sets it
        /// true.
        /// </summary>
        public bool IsOldPinErrorOccured
        {
            get
            {
                return _isOldPinErrorOccured;
            }
            set
            {
                _isOldPinErrorOccured = value;
                OnPropertyChanged("IsOldPinErrorOccured");
            }
        }

        public string OldPinError
        {
            get
            {
                return _oldPinError;
            }

            set
            {
                _oldPinError = value;
                OnPropertyChanged("OldPinError");
            }
        }

        /// <summary>
        /// ForgotPin, ChangePin, Cancel and the show and hide password commands are not created
        /// here; they are only assigned from outside or cleared.
        /// </summary>
        public IMvxCommand ForgotPinButtonCommand
        {
            get
            {
                return _forgotPinButtonCommand;
            }
            set
            {
                _forgotPinButtonCommand = value;
                OnPropertyChanged("ForgotPinButtonCommand");
            }
        }

        public IMvxCommand ChangePinButtonCommand
        {
            get
            {
                return _changePinButtonCommand;
            }
            set
            {
                _changePinButtonCommand = value;
                OnPropertyChanged("ChangePinButtonCommand");
            }
        }

        public IMvxCommand CancelButtonCommand
        {
            get
            {
                return _cancelButtonCommand;
            }
            set
            {
                _cancelButtonCommand = value;
                OnPropertyChanged("CancelButtonCommand");
            }
        }

        public IMvxCommand HidePasswordCommand
        {
            get
            {
                return hidePasswordCommand;
            }
            set
            {
                hidePasswordCommand = value;
                OnPropertyChanged("HidePasswordCommand");
            }
        }

        /// <summary>
        /// Created in LoadAllCommandsAtStart to run ValidatePinOutOfFocus; it stays null when the
        /// model was built with isPinRequired false, unless LoadAllCommandsAtStart is called.
        /// </summary>
        public IMvxCommand EnterPinLostFocusCommand
        {
            get
            {
                return _enterPinLostFocusCommand;
            }
            set
            {
                _enterPinLostFocusCommand = value;
                OnPropertyChanged("EnterPinLostFocusCommand");
            }
        }
        /// <summary>
        /// Runs ValidateUserEnteredInputOutOfFocus, which adds the minimum-length tooltip to the
        /// create dialog's new-PIN field.
        /// </summary>
        public IMvxCommand NewPinLostFocusCommand
        {
            get
            {
                return _newPinLostFocusCommand;
            }
            set
            {
                _newPinLostFocusCommand = value;
                OnPropertyChanged("NewPinLostFocusCommand");
            }
        }

        /// <summary>
        /// Runs ValidateConfirmPinOutOfFocus for the create dialog's confirm field.
        /// </summary>
        public IMvxCommand ConfirmPinLostFocusCommand
        {
            get
            {
                return _confirmPinLostFocusCommand;
            }
            set
            {
                _confirmPinLostFocusCommand = value;
                OnPropertyChanged("ConfirmPinLostFocusCommand");
            }
        }

        /// <summary>
        /// Runs ValidateChangeNewPinOutOfFocus for the change dialog's new-PIN field.
        /// </summary>
        public IMvxCommand ChangeNewPinLostFocusCommand
        {
            get
            {
                return _changeNewPinLostFocusCommand;
            }
            set
            {
                _changeNewPinLostFocusCommand = value;
                OnPropertyChanged("ChangeNewPinLostFocusCommand");
            }
        }
        /// <summary>
        /// Runs ValidateChangeConfirmPinOutOfFocus for the change dialog's confirm field.
        /// </summary>
        public IMvxCommand ChangeConfirmPinLostFocusCommand
        {
            get
            {
                return _changeConfirmPinLostFocusCommand;
            }
            set
            {
                _changeConfirmPinLostFocusCommand = value;
                OnPropertyChanged("ChangeConfirmPinLostFocusCommand");
            }
        }

        public IMvxCommand ShowPasswordCommand
        {
            get
            {
                return showPasswordCommand;
            }
            set
            {
                showPasswordCommand = value;
                OnPropertyChanged("ShowPasswordCommand");
            }
        }

        /// <summary>
        /// The password-box and eye-icon visibility flags are not read by any validation here; they
        /// only carry state for bindings.
        /// </summary>
        public bool PasswordBoxTextBoxVisible
        {
            get
            {
                return _passwordBoxTextBoxVisible;
            }

            set
            {
                _passwordBoxTextBoxVisible = value;
                OnPropertyChanged("PasswordBoxTextBoxVisible");
            }
        }
        public bool PasswordBoxVisible
        {
            get
            {
                return _passwordBoxVisible;
            }

            set
            {
                _passwordBoxVisible = value;
                OnPropertyChanged("PasswordBoxVisible");
            }
        }

        public bool EyeIconVisible
        {
            get
            {
                return _eyeIconVisible;
            }

            set
            {
                _eyeIconVisible = value;
                OnPropertyChanged("EyeIconVisible");
            }
        }

        /// <summary>
        /// Shared by the create dialog's new-PIN field and the enter dialog's PIN field; the
        /// watermark steps and validators set it true exactly when the field is empty.
        /// </summary>
        public bool ShowWaterMark
        {
            get
            {
                return _showWaterMark;
            }

            set
            {
                _showWaterMark = value;
                OnPropertyChanged("ShowWaterMark");
            }
        }
        /// <summary>
        /// Written by the create confirm path and also by ShowOrHideChangeNewPinWaterMark and
        /// ValidateChangeNewPin for the change dialog's new-PIN field.
        /// </summary>
        public bool ShowConfirmPinWaterMark
        {
            get
            {
                return _showConfirmPinWaterMark;
            }

            set
            {
                _showConfirmPinWaterMark = value;
                OnPropertyChanged("ShowConfirmPinWaterMark");
            }
        }

        /// <summary>
        /// Only the change dialog's confirm field writes this watermark flag.
        /// </summary>
        public bool ShowChangeConfirmPinWaterMark
        {
            get
            {
                return _showChangeConfirmPinWaterMark;
            }

            set
            {
                _showChangeConfirmPinWaterMark = value;
                OnPropertyChanged("ShowChangeConfirmPinWaterMark");
            }
        }

        public bool ShowOldPinWaterMark
        {
            get
            {
                return _showOldPinWaterMark;
            }

            set
            {
                _showOldPinWaterMark = value;
                OnPropertyChanged("ShowOldPinWaterMark");
            }
        }

        /// <summary>
        /// Shared error flag for the new-PIN and enter-PIN fields; the create and enter submit
        /// checks both refuse to enable while it is true.
        /// </summary>
        public bool IsErrorToolTipEnabled
        {
            get
            {
                return _isErrorToolTipEnabled;
            }

            set
            {
                _isErrorToolTipEnabled = value;
                OnPropertyChanged("IsErrorToolTipEnabled");
            }
        }

        /// <summary>
        /// Shared by both confirm fields; the create and change submit checks both refuse to enable
        /// while it is true.
        /// </summary>
        public bool IsConfirmPinErrorToolTipEnabled
        {
            get
            {
                return _isConfirmPinErrorToolTipEnabled;
            }

            set
            {
                _isConfirmPinErrorToolTipEnabled = value;
                OnPropertyChanged("IsConfirmPinErrorToolTipEnabled");
            }
        }


        /// <summary>
        /// Tooltip flag for the change dialog's new-PIN field; IsChangePinSubmitButtonEnabled reads
        /// it.
        /// </summary>
        public bool IsNewPinErrorToolTipEnabled
        {
            get
            {
                return _isNewPinErrorToolTipEnabled;
            }

            set
            {
                _isNewPinErrorToolTipEnabled = value;
                OnPropertyChanged("IsNewPinErrorToolTipEnabled");
            }
        }

        /// <summary>
        /// Tooltip flag for the old PIN; it is set only for non-digit input, because no member here
        /// checks the old PIN's length.
        /// </summary>
        public bool IsOldPinErrorToolTipEnabled
        {
            get
            {
                return _isOldPinErrorToolTipEnabled;
            }

            set
            {
                _isOldPinErrorToolTipEnabled = value;
                OnPropertyChanged("IsOldPinErrorToolTipEnabled");
            }
        }



        public string EyeIcon
        {
            get
            {
                return _eyeIcon;
            }
            set
            {
                _eyeIcon = value;
                OnPropertyChanged("EyeIcon");
            }
        }

        /// <summary>
        /// Members that write this also write IsErrorToolTipEnabled in the same step, pairing empty
        /// text with false.
        /// </summary>
        public string ErrorToolTipText
        {
            get
            {
                return _errorToolTipText;
            }

            set
            {
                _errorToolTipText = value;
                OnPropertyChanged("ErrorToolTipText");
            }
        }

        public string ConfirmPinErrorToolTipText
        {
            get
            {
                return _confirmPinErrorToolTipText;
            }

            set
            {
                _confirmPinErrorToolTipText = value;
                OnPropertyChanged("ConfirmPinErrorToolTipText");
            }
        }

        public string NewPinErrorToolTipText
        {
            get
            {
                return _newPinErrorToolTipText;
            }

            set
            {
                _newPinErrorToolTipText = value;
                OnPropertyChanged("NewPinErrorToolTipText");
            }
        }

        public string OldPinErrorToolTipText
        {
            get
            {
                return _oldPinErrorToolTipText;
            }

            set
            {
                _oldPinErrorToolTipText = value;
                OnPropertyChanged("OldPinErrorToolTipText");
            }
        }

        public IMvxCommand EnterPressedByUserSetAuthPinCommand
        {
            get
            {
                return _enterPressedByUserSetAuthPinCommand;
            }
            set
            {
                _enterPressedByUserSetAuthPinCommand = value;
                OnPropertyChanged("EnterPressedByUserSetAuthPinCommand");
            }
        }


        public IMvxCommand EnterPressedByUserEnterPinCommand
        {
            get
            {
                return _enterPressedByUserEnterPinCommand;
            }
            set
            {
                _enterPressedByUserEnterPinCommand = value;
                OnPropertyChanged("EnterPressedByUserEnterPinCommand");
            }
        }


        public IMvxCommand EnterPressedByUserChangeAuthPinCommand
        {
            get
            {
                return _enterPressedByUserChangeAuthPinCommand;
            }
            set
            {
                _enterPressedByUserChangeAuthPinCommand = value;
                OnPropertyChanged("EnterPressedByUserChangeAuthPinCommand");
            }
        }

        /// <summary>
        /// With isPinRequired true, loads localized labels, reads the policy minimum length and
        /// creates the lost-focus commands. With false, it only raises change events for the three
        /// dialog flags, leaving labels empty, commands null and the minimum at 4.
        /// </summary>
        public PinManagementModel(bool isPinRequired = false)
        {
            if (isPinRequired)
            {
                CreateNewPinTag = Resources.EnterPinPlaceholder;
                ChangeNewPinTag = Resources.EnterNewPinPlaceholder;
                ChangeOldPinTag = Resources.EnterOldPinPlaceholder;
                EnterNewPinTag = Resources.EnterPinPlaceholder;
                SubmitButtonName = Resources.Add_Account_Submit_Btn_Content;
                CreatePinHeading = Resources.CreateAuthPinHeading;
                EnterPinHeading = Resources.EnterPinPlaceholder;
                ChangePinHeading = Resources.ChangePin;
                ForgotPinText = Resources.ForgotPin;
                ChangePinText = Resources.ChangePin;
                CancelButtonName = Resources.Cancel_Btn_Text;
                EnterPinInstruction = Resources.EnterPinInstruction;

                // Initialize runs before GetLastPolicyUpdate, and the object is used for that
                // single read only.
                _ixbeTraClientID = new SecurIDAccessClientDb();
                _ixbeTraClientID.Initialize();
                DbUpdatePolicyModel _lastPolicyUpdate = _ixbeTraClientID.GetLastPolicyUpdate();
                // Disposed right after the read and the field cleared, so the object is not kept
                // after construction.
                _ixbeTraClientID?.Dispose();
                _ixbeTraClientID = null;
                // Only MinPinLength is taken from the policy; maxPinLength keeps its value of 10.
                minPinLength = _lastPolicyUpdate.MinPinLength;
                // Formatted after minPinLength is replaced, so the message carries the policy
                // value; for example, a policy minimum of 6 passes 6 as the format argument of
                // PinLengthInvalid.
                _minPinlengthErrorMessage = string.Format(Resources.PinLengthInvalid, minPinLength);
                // Commands are created last, once minPinLength and the length message that the
                // lost-focus validators use are in place.
                LoadAllCommandsAtStart();
            }
            else
            {
                // These assignments match the default false values but raise PropertyChanged for
                // each flag.
                IsCreatePinDialogVisible = false;
                IsChangePinDialogVisible = false;
                IsEnterPinDialogVisible = false;
            }
        }

        /// <summary>
        /// Runs on the finalizer thread when the model is collected.
        /// </summary>
        ~PinManagementModel()
        {
            // PropertyChanged is cleared first so the null assignments in RemoveRefToAllCommands
            // raise no events to subscribers.
            PropertyChanged = null;
            RemoveRefToAllCommands();
        }

        private void ShowOrHideValidateSetConfirmPinWaterMark()
        {
            // Reads the confirm PIN, clears the confirm tooltip, then shows the watermark only
            // when the field is empty; ValidateConfirmPin runs next and may restore the tooltip.
            string _confirmPin = string.Empty;
            if (_confirmPIN != null)
            {
                _confirmPin = Utilities.StringUtils.SecureStringToString(_confirmPIN);
            }

            IsConfirmPinErrorToolTipEnabled = false;
            ConfirmPinErrorToolTipText = string.Empty;

            if (!string.IsNullOrEmpty(_confirmPin))
            {
                ShowConfirmPinWaterMark = false;
            }
            else
            {
                ShowConfirmPinWaterMark = true;
            }
            _confirmPin = string.Empty;
        }

        private void ShowOrHideValidateEnterPinWaterMark()
        {
            // Clears the shared new/enter tooltip on every EnterPIN change; ValidatePin then
            // decides whether it comes back.
            string enterPin = string.Empty;
            if (_enterPIN != null)
            {
                enterPin = Utilities.StringUtils.SecureStringToString(_enterPIN);
            }

            IsErrorToolTipEnabled = false;
            ErrorToolTipText = string.Empty;

            if (!string.IsNullOrEmpty(enterPin))
            {
                ShowWaterMark = false;
            }
            else
            {
                ShowWaterMark = true;
            }
        }

        private void ShowOrHideSetNewPinWaterMark()
        {
            // Same reset as for the enter field, on the same shared flags, for the create dialog's
            // new PIN.
            string userEnteredInput = string.Empty;
            if (_newPin != null)
            {
                userEnteredInput = Utilities.StringUtils.SecureStringToString(_newPin);
            }

            IsErrorToolTipEnabled = false;
            ErrorToolTipText = string.Empty;

            if (!string.IsNullOrEmpty(userEnteredInput))
            {
                ShowWaterMark = false;
            }
            else
            {
                ShowWaterMark = true;
            }
        }

        private void ShowOrHideChangeNewPinWaterMark()
        {
            // Clears the change dialog's new-PIN tooltip; the watermark flag written here is
            // ShowConfirmPinWaterMark, the same flag ValidateChangeNewPin writes next.
            string userEnteredInput = string.Empty;
            if (_changeNewPIN != null)
            {
                userEnteredInput = Utilities.StringUtils.SecureStringToString(_changeNewPIN);
            }

            IsNewPinErrorToolTipEnabled = false;
            NewPinErrorToolTipText = string.Empty;

            if (!string.IsNullOrEmpty(userEnteredInput))
            {
                ShowConfirmPinWaterMark = false;
            }
            else
            {
                ShowConfirmPinWaterMark = true;
            }
        }

        private void ShowOrHideChangeConfirmPinWaterMark()
        {
            // Clears the shared confirm tooltip and toggles the change dialog's own confirm
            // watermark.
            string confirmPin = string.Empty;
            if (_changeConfirmPIN != null)
            {
                confirmPin = Utilities.StringUtils.SecureStringToString(_changeConfirmPIN);
            }

            IsConfirmPinErrorToolTipEnabled = false;
            ConfirmPinErrorToolTipText = string.Empty;

            if (!string.IsNullOrEmpty(confirmPin))
            {
                ShowChangeConfirmPinWaterMark = false;
            }
            else
            {
                ShowChangeConfirmPinWaterMark = true;
            }
            confirmPin = string.Empty;
        }

        private void ShowOrHideOldPinWaterMark()
        {
            // An empty or null old PIN shows ShowOldPinWaterMark, and any input hides it.
            string oldPin = string.Empty;
            if (_oldPin != null)
            {
                oldPin = Utilities.StringUtils.SecureStringToString(_oldPin);
            }

            // The old-PIN field resets its own tooltip.
            // ValidateOldPin sets the old-PIN tooltip next.
            IsOldPinErrorToolTipEnabled = false;
            OldPinErrorToolTipText = string.Empty;

            if (!string.IsNullOrEmpty(oldPin))
            {
                ShowOldPinWaterMark = false;
            }
            else
            {
                ShowOldPinWaterMark = true;
            }
        }

        /// <summary>
        /// Funtion to check minPinLength for ConfirmPin on Out of focus event.
        /// </summary>
        private void ValidateConfirmPinOutOfFocus()
        {
            // Out-of-focus checks handle only length, since digits and mismatch are checked on
            // each keystroke; an empty field leaves every flag as it is.
            string confirmPin = string.Empty;
            if (_confirmPIN != null)
            {
                confirmPin = Utilities.StringUtils.SecureStringToString(_confirmPIN);
            }

            if (!string.IsNullOrEmpty(confirmPin))
            {
                // For example, with a minimum of 6, leaving the field at "1234" shows
                // _minPinlengthErrorMessage; at "123456" the tooltip is cleared unless a keystroke
                // error is still recorded.
                if (confirmPin.Length < minPinLength)
                {
                    IsConfirmPinErrorToolTipEnabled = true;
                    ConfirmPinErrorToolTipText = _minPinlengthErrorMessage;
                }
                else
                {

                    // The sticky flag keeps a non-digit or mismatch message from being erased just
                    // because the length is now enough.
                    if (!_isErrorOccuredDuringConfirmPinEntry)
                    {
                        IsConfirmPinErrorToolTipEnabled = false;
                        ConfirmPinErrorToolTipText = string.Empty;
                    }
                }
            }
        }

        private void ValidateConfirmPin()
        {
            // Validates the create confirm field against NewPIN on each change, setting
            // _isErrorOccuredDuringConfirmPinEntry so the out-of-focus check knows whether the
            // tooltip holds a keystroke error.
            string confirmPin = string.Empty;
            if (_confirmPIN != null)
            {
                confirmPin = Utilities.StringUtils.SecureStringToString(_confirmPIN);
            }

            string enteredPin = string.Empty;
            if (_newPin != null)
            {
                enteredPin = Utilities.StringUtils.SecureStringToString(_newPin);
            }
            if (!string.IsNullOrEmpty(confirmPin))
            {
                // Any input in the field resets the general error state before the checks below.
                IsErrorOccured = false;
                ShowConfirmPinWaterMark = false;

                // char.IsDigit accepts any Unicode decimal digit, not only ASCII 0-9; a non-digit
                // error takes precedence over the mismatch check.
                if (!confirmPin.All(c => char.IsDigit(c)))
                {
                    _isErrorOccuredDuringConfirmPinEntry = true;
                    IsConfirmPinErrorToolTipEnabled = true;
                    ConfirmPinErrorToolTipText = Resources.PinAllowOnlyNumeric;
                }
                else if (!string.IsNullOrEmpty(enteredPin) && confirmPin.Length >= enteredPin.Length && confirmPin.Length >= minPinLength && enteredPin.Length >= minPinLength)
                {
                    // Reached only when NewPIN is non-empty, the confirm PIN is at least as long
                    // as it, and both reach minPinLength, so partial typing is not reported. With
                    // a minimum of 4 and NewPIN "1234", confirm "12" skips this check and "1235"
                    // reports PinsDoNotMatch.
                    if (!confirmPin.Equals(enteredPin))
                    {
                        _isErrorOccuredDuringConfirmPinEntry = true;
                        IsConfirmPinErrorToolTipEnabled = true;
                        ConfirmPinErrorToolTipText = Resources.PinsDoNotMatch;
                    }
                    else
                    {
                        _isErrorOccuredDuringConfirmPinEntry = false;
                        IsConfirmPinErrorToolTipEnabled = false;
                        ConfirmPinErrorToolTipText = string.Empty;

                        // A match also clears the new-PIN tooltip, since equality with an
                        // all-digit confirm PIN means the new PIN has no digit error either.
                        IsErrorToolTipEnabled = false;
                        ErrorToolTipText = string.Empty;
                    }
                }
                else
                {
                    // Too short, or NewPIN empty or longer: any earlier keystroke error is dropped
                    // and the tooltip cleared until the lengths allow a comparison.
                    _isErrorOccuredDuringConfirmPinEntry = false;
                    IsConfirmPinErrorToolTipEnabled = false;
                    ConfirmPinErrorToolTipText = string.Empty;
                }
            }
            else
            {
                // An emptied confirm field shows its watermark, clears its tooltip and resets the
                // general error state, but leaves _isErrorOccuredDuringConfirmPinEntry unchanged.
                ShowConfirmPinWaterMark = true;
                ConfirmPinErrorToolTipText = string.Empty;
                IsConfirmPinErrorToolTipEnabled = false;
                ClearErrorUpdatesPerformedDuringUIValidation();
            }
        }

        /// <summary>
        /// Funtion to check minPinLength for NewPin on Out of focus event.
        /// </summary>
        private void ValidateUserEnteredInputOutOfFocus()
        {
            // Length-only check for the create dialog's new PIN, writing the shared
            // IsErrorToolTipEnabled and ErrorToolTipText.
            string newPin = string.Empty;
            if (_newPin != null)
            {
                newPin = Utilities.StringUtils.SecureStringToString(_newPin);
            }
            if (!string.IsNullOrEmpty(newPin))
            {
                // For example, with a minimum of 4, "123" shows the length message, while "1234"
                // clears the tooltip only if _isErrorOccuredDuringNewPinEntry is false.
                if (newPin.Length < minPinLength)
                {
                    IsErrorToolTipEnabled = true;
                    ErrorToolTipText = _minPinlengthErrorMessage;
                }
                else
                {
                    if (!_isErrorOccuredDuringNewPinEntry)
                    {
                        IsErrorToolTipEnabled = false;
                        ErrorToolTipText = string.Empty;
                    }
                }
            }
        }
        private void ValidateUserEnteredInput()
        {
            // Mirrors ValidateConfirmPin from the new-PIN side: the same checks, but writing the
            // shared new/enter tooltip and _isErrorOccuredDuringNewPinEntry.
            string enteredPin = string.Empty;
            if (_newPin != null)
            {
                enteredPin = Utilities.StringUtils.SecureStringToString(_newPin);
            }

            string confirmPin = string.Empty;
            if (_confirmPIN != null)
            {
                confirmPin = Utilities.StringUtils.SecureStringToString(_confirmPIN);
            }

            if (!string.IsNullOrEmpty(enteredPin))
            {
                IsErrorOccured = false;
                ShowWaterMark = false;

                // A non-digit character reports PinAllowOnlyNumeric and marks the sticky flag
                // before any comparison with the confirm PIN.
                if (!enteredPin.All(c => char.IsDigit(c)))
                {
                    _isErrorOccuredDuringNewPinEntry = true;
                    IsErrorToolTipEnabled = true;
                    ErrorToolTipText = Resources.PinAllowOnlyNumeric;
                }
                else if (!string.IsNullOrEmpty(confirmPin) && enteredPin.Length >= confirmPin.Length && enteredPin.Length >= minPinLength && confirmPin.Length >= minPinLength)
                {
                    // Compared only once the new PIN is at least as long as a non-empty confirm
                    // PIN and both reach the minimum; with confirm "5678" and a minimum of 4,
                    // typing "56" clears the tooltip and "5679" reports a mismatch.
                    if (!enteredPin.Equals(confirmPin))
                    {
                        _isErrorOccuredDuringNewPinEntry = true;
                        IsErrorToolTipEnabled = true;
                        ErrorToolTipText = Resources.PinsDoNotMatch;
                    }
                    else
                    {
                        _isErrorOccuredDuringNewPinEntry = false;
                        IsErrorToolTipEnabled = false;
                        ErrorToolTipText = string.Empty;

                        // A match clears the confirm tooltip too, undoing a mismatch raised while
                        // the confirm field was being edited.
                        IsConfirmPinErrorToolTipEnabled = false;
                        ConfirmPinErrorToolTipText = string.Empty;
                    }
                }
                else
                {
                    _isErrorOccuredDuringNewPinEntry = false;
                    IsErrorToolTipEnabled = false;
                    ErrorToolTipText = string.Empty;
                }
            }
            else
            {
                // Emptying the new PIN also resets the general error state through
                // ClearErrorUpdatesPerformedDuringUIValidation.
                ShowWaterMark = true;
                IsErrorToolTipEnabled = false;
                ErrorToolTipText = string.Empty;
                ClearErrorUpdatesPerformedDuringUIValidation();
            }
        }


        /// <summary>
        /// Funtion to check minPinLength for usernewpin on Out of focus event.
        /// </summary>
        private void ValidateChangeNewPinOutOfFocus()
        {
            // Length-only check for the change dialog's new PIN; the local named confirmPin holds
            // _changeNewPIN.
            string confirmPin = string.Empty;
            if (_changeNewPIN != null)
            {
                confirmPin = Utilities.StringUtils.SecureStringToString(_changeNewPIN);
            }
            if (!string.IsNullOrEmpty(confirmPin))
            {
                // With a minimum of 4, "12" shows the length message; "1234" clears the tooltip
                // only if _isErrorOccuredDuringChangeNewPinEntry is false.
                if (confirmPin.Length < minPinLength)
                {
                    IsNewPinErrorToolTipEnabled = true;
                    NewPinErrorToolTipText = _minPinlengthErrorMessage;
                }
                else
                {
                    if (!_isErrorOccuredDuringChangeNewPinEntry)
                    {
                        IsNewPinErrorToolTipEnabled = false;
                        NewPinErrorToolTipText = string.Empty;
                    }
                }
            }
        }

        private void ValidateChangeNewPin()
        {
            // Per-keystroke validation of the change dialog's new PIN against ChangeConfirmPIN, in
            // the same order as the create dialog: digits first, then comparison once both lengths
            // allow it.
            string changeNewPin = string.Empty;
            if (_changeNewPIN != null)
            {
                changeNewPin = Utilities.StringUtils.SecureStringToString(_changeNewPIN);
            }

            string changeConfirmPin = string.Empty;
            if (_changeConfirmPIN != null)
            {
                changeConfirmPin = Utilities.StringUtils.SecureStringToString(_changeConfirmPIN);
            }

            if (!string.IsNullOrEmpty(changeNewPin))
            {
                IsErrorOccured = false;
                // Writes ShowConfirmPinWaterMark, the flag also used by the create dialog's
                // confirm field.
                ShowConfirmPinWaterMark = false;

                if (!changeNewPin.All(c => char.IsDigit(c)))
                {
                    _isErrorOccuredDuringChangeNewPinEntry = true;
                    IsNewPinErrorToolTipEnabled = true;
                    NewPinErrorToolTipText = Resources.PinAllowOnlyNumeric;
                }
                else if (!string.IsNullOrEmpty(changeConfirmPin) && changeNewPin.Length >= changeConfirmPin.Length && changeNewPin.Length >= minPinLength && changeConfirmPin.Length >= minPinLength)
                {
                    // With a minimum of 4 and confirm "9876", a new PIN of "9875" reports
                    // PinsDoNotMatch and "9876" clears both change tooltips.
                    if (!changeNewPin.Equals(changeConfirmPin))
                    {
                        _isErrorOccuredDuringChangeNewPinEntry = true;
                        IsNewPinErrorToolTipEnabled = true;
                        NewPinErrorToolTipText = Resources.PinsDoNotMatch;
                    }
                    else
                    {
                        _isErrorOccuredDuringChangeNewPinEntry = false;
                        IsNewPinErrorToolTipEnabled = false;
                        NewPinErrorToolTipText = string.Empty;

                        // A match clears the confirm tooltip shared with the create dialog.
                        IsConfirmPinErrorToolTipEnabled = false;
                        ConfirmPinErrorToolTipText = string.Empty;
                    }
                }
                else
                {
                    _isErrorOccuredDuringChangeNewPinEntry = false;
                    IsNewPinErrorToolTipEnabled = false;
                    NewPinErrorToolTipText = string.Empty;
                }
            }
            else
            {
                // An emptied new PIN restores the watermark, drops its tooltip and resets the
                // general error state; the sticky flag keeps its value.
                ShowConfirmPinWaterMark = true;
                IsNewPinErrorToolTipEnabled = false;
                NewPinErrorToolTipText = string.Empty;
                ClearErrorUpdatesPerformedDuringUIValidation();
            }
        }

        /// <summary>
        /// Funtion to check minPinLength for userConfirmpin on Out of focus event.
        /// </summary>
        private void ValidateChangeConfirmPinOutOfFocus()
        {
            // Length-only check for the change confirm field, writing the confirm tooltip shared
            // with the create dialog.
            string confirmPin = string.Empty;
            if (_changeConfirmPIN != null)
            {
                confirmPin = Utilities.StringUtils.SecureStringToString(_changeConfirmPIN);
            }
            if (!string.IsNullOrEmpty(confirmPin))
            {
                if (confirmPin.Length < minPinLength)
                {
                    IsConfirmPinErrorToolTipEnabled = true;
                    ConfirmPinErrorToolTipText = _minPinlengthErrorMessage;
                }
                else
                {
                    // The sticky flag for this field keeps a mismatch or non-digit message in
                    // place once the length is sufficient.
                    if (!_isErrorOccuredDuringChangeConfirmPinEntry)
                    {
                        IsConfirmPinErrorToolTipEnabled = false;
                        ConfirmPinErrorToolTipText = string.Empty;
                    }
                }
            }
        }

        private void ValidateChangeConfirmPin()
        {
            // Validates ChangeConfirmPIN against ChangeNewPIN, comparing only once the confirm PIN
            // is at least as long as the new PIN and both reach the minimum.
            string changeConfirmPin = string.Empty;
            if (_changeConfirmPIN != null)
            {
                changeConfirmPin = Utilities.StringUtils.SecureStringToString(_changeConfirmPIN);
            }

            string changeNewPin = string.Empty;
            if (_changeNewPIN != null)
            {
                changeNewPin = Utilities.StringUtils.SecureStringToString(_changeNewPIN);
            }

            if (!string.IsNullOrEmpty(changeConfirmPin))
            {
                IsErrorOccured = false;
                ShowChangeConfirmPinWaterMark = false;

                // A non-digit error is reported first and marks
                // _isErrorOccuredDuringChangeConfirmPinEntry.
                if (!changeConfirmPin.All(c => char.IsDigit(c)))
                {
                    _isErrorOccuredDuringChangeConfirmPinEntry = true;
                    IsConfirmPinErrorToolTipEnabled = true;
                    ConfirmPinErrorToolTipText = Resources.PinAllowOnlyNumeric;
                }
                else if (!string.IsNullOrEmpty(changeNewPin) && changeConfirmPin.Length >= changeNewPin.Length && changeConfirmPin.Length >= minPinLength && changeNewPin.Length >= minPinLength)
                {
                    // With a minimum of 4 and new PIN "2468", confirm "246" is skipped, "2469"
                    // gives PinsDoNotMatch, and "2468" clears both change tooltips.
                    if (!changeConfirmPin.Equals(changeNewPin))
                    {
                        _isErrorOccuredDuringChangeConfirmPinEntry = true;
                        IsConfirmPinErrorToolTipEnabled = true;
                        ConfirmPinErrorToolTipText = Resources.PinsDoNotMatch;
                    }
                    else
                    {
                        _isErrorOccuredDuringChangeConfirmPinEntry = false;
                        IsConfirmPinErrorToolTipEnabled = false;
                        ConfirmPinErrorToolTipText = string.Empty;

                        // A match clears the new-PIN tooltip, since equality with an all-digit
                        // confirm PIN means the new PIN has no digit error either.
                        IsNewPinErrorToolTipEnabled = false;
                        NewPinErrorToolTipText = string.Empty;
                    }
                }
                else
                {
                    _isErrorOccuredDuringChangeConfirmPinEntry = false;
                    IsConfirmPinErrorToolTipEnabled = false;
                    ConfirmPinErrorToolTipText = string.Empty;
                }
            }
            else
            {
                // An emptied confirm field restores its watermark, clears the shared confirm
                // tooltip and resets the general error state.
                ShowChangeConfirmPinWaterMark = true;
                ConfirmPinErrorToolTipText = string.Empty;
                IsConfirmPinErrorToolTipEnabled = false;
                ClearErrorUpdatesPerformedDuringUIValidation();
            }
        }

        private void ValidateOldPin()
        {
            // The old PIN is checked for digits only; it has no length rule, no sticky flag and no
            // lost-focus command.
            string oldPin = string.Empty;
            if (_oldPin != null)
            {
                oldPin = Utilities.StringUtils.SecureStringToString(_oldPin);
            }
            if (!string.IsNullOrEmpty(oldPin))
            {
                // Any input resets the old-PIN error state and hides its watermark before the
                // digit check.
                IsOldPinErrorOccured = false;
                ShowOldPinWaterMark = false;

                if (!oldPin.All(c => char.IsDigit(c)))
                {
                    IsOldPinErrorToolTipEnabled = true;
                    OldPinErrorToolTipText = Resources.PinAllowOnlyNumeric;
                }
                else
                {
                    IsOldPinErrorToolTipEnabled = false;
                    OldPinErrorToolTipText = string.Empty;
                }
            }
            else
            {
                // An empty old PIN also resets the general error state through
                // ClearErrorUpdatesPerformedDuringUIValidation.
                ShowOldPinWaterMark = true;
                IsOldPinErrorToolTipEnabled = false;
                OldPinErrorToolTipText = string.Empty;
                ClearErrorUpdatesPerformedDuringUIValidation();
            }
        }

        /// <summary>
        /// Funtion to check minPinLength for pin on Out of focus event.
        /// </summary>
        private void ValidatePinOutOfFocus()
        {
            // Length-only check for the enter dialog; unlike the other out-of-focus checks, it
            // also handles the empty case by restoring the watermark and clearing errors.
            string enterPin = string.Empty;
            if (_enterPIN != null)
            {
                enterPin = Utilities.StringUtils.SecureStringToString(_enterPIN);
            }

            if (!string.IsNullOrEmpty(enterPin))
            {
                ShowWaterMark = false;

                // With a minimum of 4, leaving "123" shows the length message and "1234" clears
                // the tooltip.
                if (enterPin.Length < minPinLength)
                {
                    IsErrorToolTipEnabled = true;
                    ErrorToolTipText = _minPinlengthErrorMessage;
                }
                else
                {
                    IsErrorToolTipEnabled = false;
                    ErrorToolTipText = string.Empty;
                }
            }
            else
            {
                ShowWaterMark = true;
                IsErrorToolTipEnabled = false;
                ErrorToolTipText = string.Empty;
                ClearErrorUpdatesPerformedDuringUIValidation();
            }
        }

        private void ValidatePin()
        {
            // Digit-only check run on each EnterPIN change; length is left to
            // ValidatePinOutOfFocus and IsEnterSubmitBtnEnabled.
            string enterPin = string.Empty;
            if (_enterPIN != null)
            {
                enterPin = Utilities.StringUtils.SecureStringToString(_enterPIN);
            }

            if (!string.IsNullOrEmpty(enterPin))
            {
                IsErrorOccured = false;
                ShowWaterMark = false;

                // Writes the tooltip shared with the create dialog's new-PIN field, which
                // IsEnterSubmitBtnEnabled reads next.
                if (!enterPin.All(c => char.IsDigit(c)))
                {
                    IsErrorToolTipEnabled = true;
                    ErrorToolTipText = Resources.PinAllowOnlyNumeric;
                }
                else
                {
                    IsErrorToolTipEnabled = false;
                    ErrorToolTipText = string.Empty;
                }
            }
            else
            {
                ShowWaterMark = true;
                IsErrorToolTipEnabled = false;
                ErrorToolTipText = string.Empty;
                ClearErrorUpdatesPerformedDuringUIValidation();
            }
        }

        private void IsEnterSubmitBtnEnabled()
        {
            // Enables submit only for a non-empty PIN within minPinLength..maxPinLength with no
            // shared tooltip error.
            string enterPin = string.Empty;
            if (_enterPIN != null)
            {
                enterPin = Utilities.StringUtils.SecureStringToString(_enterPIN);
            }

            // An empty or null PIN leaves IsEnterPINSubmitBtnEnabled as it was.
            if (!string.IsNullOrEmpty(enterPin))
            {
                // With a minimum of 4 and a maximum of 10, "123" and an 11-digit PIN disable the
                // button, "1234" enables it, and "12a4" disables it through the tooltip
                // ValidatePin has just set.
                if (enterPin.Length < minPinLength || IsErrorToolTipEnabled || enterPin.Length > maxPinLength)
                {
                    IsEnterPINSubmitBtnEnabled = false;
                }
                else
                {
                    IsEnterPINSubmitBtnEnabled = true;
                }
            }
            enterPin = string.Empty;
        }

        private void IsCreatePinSubmitButtonEnabled()
        {
            // Reads both create PINs, treating a null SecureString as empty.
            string confirmPin = string.Empty;
            string newPin = string.Empty;
            if (_confirmPIN != null)
            {
                confirmPin = Utilities.StringUtils.SecureStringToString(_confirmPIN);
            }
            if (_newPin != null)
            {
                newPin = Utilities.StringUtils.SecureStringToString(_newPin);
            }

            // Entered when either field has text; the check below then fails if the other field is
            // still empty, since its length of 0 is below the minimum.
            if (!string.IsNullOrEmpty(confirmPin) || !string.IsNullOrEmpty(newPin))
            {
                // Submit needs both PINs all digits and within minPinLength..maxPinLength, with no
                // live tooltip on either field, and the two PINs must be equal. For example,
                // with a policy minimum of 6, "12345" and "123456" keep
                // the button off, while "123456" twice turns it on.
                if (confirmPin.Length >= minPinLength && confirmPin.All(c => char.IsDigit(c))
                    && confirmPin.Length <= maxPinLength && newPin.Length >= minPinLength && newPin.Length <= maxPinLength && newPin.All(c => char.IsDigit(c))
                    && !IsErrorToolTipEnabled
                    && !IsConfirmPinErrorToolTipEnabled
                    && confirmPin.Equals(newPin))
                {
                    IsCreatePinSubmitButtonEnable = true;
                }
                else
                {
                    IsCreatePinSubmitButtonEnable = false;
                }
            }
            else
            {
                // Both fields empty: the button is turned off and the general error state reset.
                IsCreatePinSubmitButtonEnable = false;
                ClearErrorUpdatesPerformedDuringUIValidation();
            }
            confirmPin = string.Empty;
        }

        private void IsChangePinSubmitButtonEnabled()
        {
            // Gets plain copies of all three change PINs through
            // CheckNullOnChangePinSecureStrings, then requires all three to be non-empty before
            // applying the rules below.
            string oldPin = string.Empty;
            string changeNewPin = string.Empty;
            string changeConfirmPin = string.Empty;
            CheckNullOnChangePinSecureStrings(ref oldPin, ref changeNewPin, ref changeConfirmPin);
            if (!string.IsNullOrEmpty(oldPin) && !string.IsNullOrEmpty(changeNewPin) && !string.IsNullOrEmpty(changeConfirmPin))
            {
                // The old PIN only needs to be non-empty and numeric; its length is not checked.
                // The new and confirm PINs must be numeric and within minPinLength..maxPinLength.
                // All three tooltips must be off, and the new and confirm PINs must be equal.
                if (oldPin.All(c => char.IsDigit(c)) && changeNewPin.Length >= minPinLength && changeNewPin.All(c => char.IsDigit(c))
                    && changeNewPin.Length <= maxPinLength && changeConfirmPin.Length >= minPinLength && changeConfirmPin.Length <= maxPinLength && changeConfirmPin.All(c => char.IsDigit(c))
                    && !IsOldPinErrorToolTipEnabled
                    && !IsNewPinErrorToolTipEnabled
                    && !IsConfirmPinErrorToolTipEnabled
                    && changeNewPin.Equals(changeConfirmPin))
                {
                    IsChangePinSubmitButtonEnable = true;
                }
                else
                {
                    IsChangePinSubmitButtonEnable = false;
                }
            }
            else
            {
                // Any empty field turns the button off and resets the general error state.
                IsChangePinSubmitButtonEnable = false;
                ClearErrorUpdatesPerformedDuringUIValidation();
            }
            oldPin = string.Empty;
            changeNewPin = string.Empty;
            changeConfirmPin = string.Empty;
        }

        /// <summary>
        /// Fills each ref argument only when its SecureString is non-null; otherwise the caller's
        /// empty-string initial value stays.
        /// </summary>
        private void CheckNullOnChangePinSecureStrings(ref string oldPin, ref string changeNewPin, ref string changeConfirmPin)
        {
            if (_oldPin != null)
            {
                oldPin = Utilities.StringUtils.SecureStringToString(_oldPin);
            }

            if (_changeNewPIN != null)
            {
                changeNewPin = Utilities.StringUtils.SecureStringToString(_changeNewPIN);
            }

            if (_changeConfirmPIN != null)
            {
                changeConfirmPin = Utilities.StringUtils.SecureStringToString(_changeConfirmPIN);
            }
        }

        /// <summary>
        /// Called by validators and submit checks whenever a field is emptied, so clearing an input
        /// also clears IsErrorOccured and ShowErrorMessage.
        /// </summary>
        private void ClearErrorUpdatesPerformedDuringUIValidation()
        {
            IsErrorOccured = false;
            ShowErrorMessage = false;
        }
        #region propertychanged

        /// <summary>
        /// Raised from every public setter; the finalizer sets it to null.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Does nothing when there are no subscribers; the event arguments carry the literal
        /// property name the setter passes.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion propertychanged

        /// <summary>
        /// Public, so a model built with isPinRequired false can still get lost-focus commands;
        /// each call replaces the five commands with new instances and raises PropertyChanged for
        /// each.
        /// </summary>
        public void LoadAllCommandsAtStart()
        {
            EnterPinLostFocusCommand = new MvvmCross.Commands.MvxCommand(() => ValidatePinOutOfFocus());
            NewPinLostFocusCommand = new MvvmCross.Commands.MvxCommand(() => ValidateUserEnteredInputOutOfFocus());
            ConfirmPinLostFocusCommand = new MvvmCross.Commands.MvxCommand(() => ValidateConfirmPinOutOfFocus());
            ChangeNewPinLostFocusCommand = new MvvmCross.Commands.MvxCommand(() => ValidateChangeNewPinOutOfFocus());
            ChangeConfirmPinLostFocusCommand = new MvvmCross.Commands.MvxCommand(() => ValidateChangeConfirmPinOutOfFocus());
        }

        /// <summary>
        /// Nulls all sixteen command properties through their setters; each raises PropertyChanged
        /// unless the event has already been cleared, as the finalizer does before calling this.
        /// </summary>
        public void RemoveRefToAllCommands()
        {
            EnterPinLostFocusCommand = null;
            NewPinLostFocusCommand = null;
            ConfirmPinLostFocusCommand = null;
            ChangeNewPinLostFocusCommand = null;
            ChangeConfirmPinLostFocusCommand = null;
            CreatePinSubmitCommand = null;
            EnterSubmitButtonCommand = null;
            SubmitChangePinButtonCommand = null;
            ForgotPinButtonCommand = null;
            ChangePinButtonCommand = null;
            CancelButtonCommand = null;
            HidePasswordCommand = null;
            ShowPasswordCommand = null;
            EnterPressedByUserSetAuthPinCommand = null;
            EnterPressedByUserEnterPinCommand = null;
            EnterPressedByUserChangeAuthPinCommand = null;
        }
    }
}
