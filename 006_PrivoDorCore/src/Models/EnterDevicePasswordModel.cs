/*
 * Backs two password dialogs: a plain device-password prompt and a prompt shown while migrating a
 * software token. It exposes their text, visibility, watermark, error and submit-enabled flags as
 * bindable properties, and their buttons and Enter key as MvvmCross commands. Each change to
 * either SecureString property first recomputes that dialog's watermark and then its submit flag,
 * which is derived from the watermark. Submitting picks a password by DevicePasswordConfigState,
 * asks SoftwareTokenAuthenticator for a protection token, clears both passwords, and publishes a
 * message shaped by that state; an exception instead shows an error on the matching dialog.
 * Callers set the plain properties such as DevicePasswordConfigState before a submit runs.
 */
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using EVREREN.SecurID;
using PrivoDor.Core.Events;
using PrivoDor.Core.Lang;
using PrivoDor.Core.Singleton_Instances;
using PrivoDor.Core.Utilities;
using PrivoDor.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security;
using System.Threading.Tasks;

namespace PrivoDor.Core.Models
{
    public class EnterDevicePasswordModel : INotifyPropertyChanged
    {
        #region PrivateFields
        /// <summary>
        /// Resolved from the MvvmCross IoC container when the instance is created, so the container
        /// must be set up before this model is constructed; submit and cancel publish through it.
        /// </summary>
        private IMvxMessenger _messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
        private IPrivoDorLogger _logger = new PrivoDorLoggerFactory().GetLogger();
        private bool _isEnterDevicePasswordDialogVisible;
        private bool _isMigrationSecuridAuthPasswordDialogVisible;
        /// <summary>
        /// Both watermarks start true and both submit flags start false, which matches an empty
        /// password before anything is typed.
        /// </summary>
        private bool _enterDevicePasswordShowWaterMark = true;
        private bool _migrationSecuridAuthShowWaterMark = true;

        private string _enterDevicePasswordHeading;
        /// <summary>
        /// Set in the field initializer rather than in LoadAllStringsAtStart, so
        /// RemoveAllReferencesToStrings does not null it.
        /// </summary>
        private string _enterDevicePasswordInstruction = Resources.EnterDevicePasswordInstruction;
        private string _enterDevicePasswordTag;
        private string _cancelEnterDevicePwdBtnContent;
        private string _submitEnterDevicePwdBtnContent;

        private string _migrationSecuridAuthPasswordHeading;
        private string _migrationSecuridAuthInstruction;
        private string _migrationSecuridAuthFromLabel;
        private string _migrationSecuridAuthFromValue;
        private string _migrationSecuridAuthToLabel;
        private string _migrationSecuridAuthToValue;
        private string _migrationSecuridAuthPasswordLabel;
        private string _cancelButtonName;
        private string _submitPasswordButtonName;
        private string _migrationSecuridAuthPasswordTag;

        /// <summary>
        /// Null until first assigned; ClearPassword replaces both with empty SecureStrings after
        /// every submit or cancel.
        /// </summary>
        private SecureString _enterDevicePassword;
        private SecureString _securidAuthDevicePassword;

        private IMvxCommand _cancelEnterDevicePwdBtnCommand;
        private IMvxCommand _enterDevicePasswordSubmitButtonCommand;
        private IMvxCommand _enterDevicePasswordUserPressedEnter;

        private IMvxCommand _cancelMigrationSecuridAuthButtonCommand;
        private IMvxCommand _migrationSecuridAuthPasswordSubmitButtonCommand;
        private IMvxCommand _enterPressedDuringMigrationSecuridAuthSubmitCommand;

        /// <summary>
        /// Start as empty strings, not null, and are reset to string.Empty rather than null.
        /// </summary>
        private string _enterDevicePasswordErrorMessage = string.Empty;
        private string _migrationSecuridAuthPasswordErrorMessage = string.Empty;

        private bool _isEnterDevicePasswordErrorOccured;
        private bool _isMigrationSecuridAuthErrorToolTipEnabled;
        private bool _isEnterDevicePasswordSubmitBtnEnabled;
        private bool _isMigrationSecuridAuthPasswordSubmitBtnEnabled;

        /// <summary>
        /// Raised at the start of every submit, whichever dialog is open, and lowered again on a
        /// successful submit and on a failed migration submit.
        /// </summary>
        private bool _isMigrationSecuridAuthSpinnerVisible;
        #endregion


        /// <summary>
        /// Commands are built before strings; each assignment goes through a setter that raises
        /// PropertyChanged, but nothing can be subscribed yet during construction.
        /// </summary>
        public EnterDevicePasswordModel()
        {
            LoadAllCommandsAtStart();
            LoadAllStringsAtStart();
        }

        /// <summary>
        /// The finalizer detaches the handlers, then sets every property to null through its
        /// setter, so no PropertyChanged is raised on the finalizer thread.
        /// </summary>
        ~EnterDevicePasswordModel()
        {
            PropertyChanged = null;
            RemoveAllReferencesToCommands();
            RemoveAllReferencesToStrings();
        }

        #region CommonMethods
        /// <summary>
        /// Labels gain a trailing " :" and the product version from SingletonAppLaunchInfo is
        /// placed into the migration "to" value, password label and password tag.
        /// </summary>
        private void LoadAllStringsAtStart()
        {
            EnterDevicePasswordHeading = Resources.EnterDevicePasswordHeading;
            EnterDevicePasswordTag = Resources.EnterDevicePasswordTag;
            CancelEnterDevicePwdBtnContent = Resources.Cancel_Btn_Text;
            SubmitEnterDevicePwdBtnContent = Resources.Add_Account_Submit_Btn_Content;

            MigrationSecuridAuthPasswordHeading = Resources.MigrationInProgressHeading;
            MigrationSecuridAuthInstruction = Resources.MigrationDevicePasswordDialogInst;
            // Uppercased with the current culture, so a resource value of "From" gives "FROM :".
            MigrationSecuridAuthFromLabel = Resources.FromMessageTag.ToUpper() + " :";
            MigrationSecuridAuthFromValue = "RSA SecurID Software Token 5.0";
            MigrationSecuridAuthToLabel = Resources.MigrationDevicePasswordToLabel + " :";
            MigrationSecuridAuthToValue = "RSA Authenticator " + SingletonAppLaunchInfo.Instance.VersionOfTheProduct;
            MigrationSecuridAuthPasswordLabel = string.Format(Resources.MigrationDevicePwdInst2, SingletonAppLaunchInfo.Instance.VersionOfTheProduct);
            CancelButtonName = Resources.Cancel_Btn_Text;
            SubmitPasswordButtonName = Resources.Add_Account_Submit_Btn_Content;
            var culture = System.Globalization.CultureInfo.CurrentCulture;

            // Contains is a substring test on the culture name, so only names including "es-ES"
            // take the single format-string branch; every other culture builds the tag from three
            // resource parts joined by spaces around the version.
            if (culture != null && culture.Name.Contains("es-ES"))
            {
                MigrationSecuridAuthPasswordTag = string.Format(Resources.EnterDevicePasswordSpecificString, SingletonAppLaunchInfo.Instance.VersionOfTheProduct);
            }
            else
            {
                MigrationSecuridAuthPasswordTag = Resources.EnterTagMessage + " " + SingletonAppLaunchInfo.Instance.VersionOfTheProduct + " " + Resources.DevicePasswordTagMessage;
            }
        }

        /// <summary>
        /// Both dialogs share one cancel handler and one submit handler; only the Enter-key
        /// handlers differ, each gated by its own dialog's submit flag.
        /// </summary>
        private void LoadAllCommandsAtStart()
        {
            CancelEnterDevicePwdBtnCommand = new MvxCommand(CloseEnterDevicePrompt);
            EnterDevicePasswordSubmitButtonCommand = new MvxCommand(EnterDevicePwdSubmit);
            EnterDevicePasswordUserPressedEnter = new MvxCommand(UserPressedEnterDuringSubmit);

            CancelMigrationSecuridAuthButtonCommand = new MvxCommand(CloseEnterDevicePrompt);
            MigrationSecuridAuthPasswordSubmitButtonCommand = new MvxCommand(EnterDevicePwdSubmit);
            EnterPressedDuringMigrationSecuridAuthSubmitCommand = new MvxCommand(UserPressedEnterDuringMigrationPwdSubmit);
        }

        /// <summary>
        /// Called only from the finalizer, after PropertyChanged is cleared.
        /// </summary>
        private void RemoveAllReferencesToStrings()
        {
            EnterDevicePasswordHeading = null;
            EnterDevicePasswordTag = null;
            CancelEnterDevicePwdBtnContent = null;
            SubmitEnterDevicePwdBtnContent = null;

            MigrationSecuridAuthPasswordHeading = null;
            MigrationSecuridAuthInstruction = null;
            MigrationSecuridAuthFromLabel = null;
            MigrationSecuridAuthFromValue = null;
            MigrationSecuridAuthToLabel = null;
            MigrationSecuridAuthToValue = null;
            MigrationSecuridAuthPasswordLabel = null;
            CancelButtonName = null;
            SubmitPasswordButtonName = null;
            MigrationSecuridAuthPasswordTag = null;
        }

        /// <summary>
        /// Called only from the finalizer; nulls all six command references through their setters.
        /// </summary>
        private void RemoveAllReferencesToCommands()
        {
            CancelEnterDevicePwdBtnCommand = null;
            EnterDevicePasswordSubmitButtonCommand = null;
            EnterDevicePasswordUserPressedEnter = null;

            CancelMigrationSecuridAuthButtonCommand = null;
            MigrationSecuridAuthPasswordSubmitButtonCommand = null;
            EnterPressedDuringMigrationSecuridAuthSubmitCommand = null;
        }

        /// <summary>
        /// Used only in the default branch of the submit switch, where it is converted to a
        /// SecureString and sent in the message.
        /// </summary>
        public string UniqueDeviceId { get; set; }

        /// <summary>
        /// Chooses which password field is checked on submit, which error fields are shown on
        /// failure, and which message is published on success.
        /// </summary>
        public DevicePasswordConfigState DevicePasswordConfigState { get; set; }

        /// <summary>
        /// Passed unchanged into every DevicePasswordTokenMessage; not used by the add-account
        /// message.
        /// </summary>
        public List<string> SdtidFileNames { get; set; }

        /// <summary>
        /// Sent only for the ImportSoftThroughCtkipCtf and ImportSoftThroughFile states, inside a
        /// DevicePasswordInAddAccountMessage.
        /// </summary>
        public string RegistrationCode { get; set; }

        /// <summary>
        /// Sent only for the ImportUserSIDBasedCTKIPCredential state.
        /// </summary>
        public string CtkipURL { get; set; }

        #endregion

        #region EnterDevicePasswordProperties
        /// <summary>
        /// Like every setter here, raises PropertyChanged on each assignment even when the value is
        /// unchanged.
        /// </summary>
        public bool IsEnterDevicePasswordDialogVisible
        {
            get
            {
                return _isEnterDevicePasswordDialogVisible;
            }
            set
            {
                _isEnterDevicePasswordDialogVisible = value;
                OnPropertyChanged(nameof(IsEnterDevicePasswordDialogVisible));
            }
        }

        public bool EnterDevicePasswordShowWaterMark
        {
            get
            {
                return _enterDevicePasswordShowWaterMark;
            }
            set
            {
                _enterDevicePasswordShowWaterMark = value;
                OnPropertyChanged(nameof(EnterDevicePasswordShowWaterMark));
            }
        }
        #endregion

        #region MigrationOfSdtidProperties
        public bool IsMigrationSecuridAuthPasswordDialogVisible
        {
            get
            {
                return _isMigrationSecuridAuthPasswordDialogVisible;
            }
            set
            {
                _isMigrationSecuridAuthPasswordDialogVisible = value;
                OnPropertyChanged(nameof(IsMigrationSecuridAuthPasswordDialogVisible));
            }
        }
        public bool MigrationSecuridAuthShowWaterMark
        {
            get
            {
                return _migrationSecuridAuthShowWaterMark;
            }
            set
            {
                _migrationSecuridAuthShowWaterMark = value;
                OnPropertyChanged(nameof(MigrationSecuridAuthShowWaterMark));
            }
        }
        #endregion

        #region EnterDevicePasswordLabels
        public string EnterDevicePasswordHeading
        {
            get
            {
                return _enterDevicePasswordHeading;
            }
            set
            {
                _enterDevicePasswordHeading = value;
                OnPropertyChanged(nameof(EnterDevicePasswordHeading));
            }
        }

        public string EnterDevicePasswordInstruction
        {
            get
            {
                return _enterDevicePasswordInstruction;
            }
            set
            {
                _enterDevicePasswordInstruction = value;
                OnPropertyChanged(nameof(EnterDevicePasswordInstruction));
            }
        }

        public string EnterDevicePasswordTag
        {
            get
            {
                return _enterDevicePasswordTag;
            }
            set
            {
                _enterDevicePasswordTag = value;
                OnPropertyChanged(nameof(EnterDevicePasswordTag));
            }
        }

        public string CancelEnterDevicePwdBtnContent
        {
            get
            {
                return _cancelEnterDevicePwdBtnContent;
            }
            set
            {
                _cancelEnterDevicePwdBtnContent = value;
                OnPropertyChanged(nameof(CancelEnterDevicePwdBtnContent));
            }
        }

        public string SubmitEnterDevicePwdBtnContent
        {
            get
            {
                return _submitEnterDevicePwdBtnContent;
            }
            set
            {
                _submitEnterDevicePwdBtnContent = value;
                OnPropertyChanged(nameof(SubmitEnterDevicePwdBtnContent));
            }
        }
        #endregion

        #region MigrationOfSdtidLabels
        public string MigrationSecuridAuthPasswordHeading
        {
            get
            {
                return _migrationSecuridAuthPasswordHeading;
            }
            set
            {
                _migrationSecuridAuthPasswordHeading = value;
                OnPropertyChanged(nameof(MigrationSecuridAuthPasswordHeading));
            }
        }

        public string MigrationSecuridAuthInstruction
        {
            get
            {
                return _migrationSecuridAuthInstruction;
            }
            set
            {
                _migrationSecuridAuthInstruction = value;
                OnPropertyChanged(nameof(MigrationSecuridAuthInstruction));
            }
        }

        public string MigrationSecuridAuthFromLabel
        {
            get
            {
                return _migrationSecuridAuthFromLabel;
            }
            set
            {
                _migrationSecuridAuthFromLabel = value;
                OnPropertyChanged(nameof(MigrationSecuridAuthFromLabel));
            }
        }

        public string MigrationSecuridAuthFromValue
        {
            get
            {
                return _migrationSecuridAuthFromValue;
            }
            set
            {
                _migrationSecuridAuthFromValue = value;
                OnPropertyChanged(nameof(MigrationSecuridAuthFromValue));
            }
        }

        public string MigrationSecuridAuthToLabel
        {
            get
            {
                return _migrationSecuridAuthToLabel;
            }
            set
            {
                _migrationSecuridAuthToLabel = value;
                OnPropertyChanged(nameof(MigrationSecuridAuthToLabel));
            }
        }

        public string MigrationSecuridAuthToValue
        {
            get
            {
                return _migrationSecuridAuthToValue;
            }
            set
            {
                _migrationSecuridAuthToValue = value;
                OnPropertyChanged(nameof(MigrationSecuridAuthToValue));
            }
        }

        public string MigrationSecuridAuthPasswordLabel
        {
            get
            {
                return _migrationSecuridAuthPasswordLabel;
            }
            set
            {
                _migrationSecuridAuthPasswordLabel = value;
                OnPropertyChanged(nameof(MigrationSecuridAuthPasswordLabel));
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
                OnPropertyChanged(nameof(CancelButtonName));
            }
        }

        public string SubmitPasswordButtonName
        {
            get
            {
                return _submitPasswordButtonName;
            }
            set
            {
                _submitPasswordButtonName = value;
                OnPropertyChanged(nameof(SubmitPasswordButtonName));
            }
        }

        public string MigrationSecuridAuthPasswordTag
        {
            get
            {
                return _migrationSecuridAuthPasswordTag;
            }
            set
            {
                _migrationSecuridAuthPasswordTag = value;
                OnPropertyChanged(nameof(MigrationSecuridAuthPasswordTag));
            }
        }
        #endregion

        #region PasswordFields
        /// <summary>
        /// The setter order matters: the watermark is recomputed before the submit flag because
        /// CheckIfSubmitBtnEnabled reads EnterDevicePasswordShowWaterMark.
        /// </summary>
        public SecureString EnterDevicePassword
        {
            get
            {
                return _enterDevicePassword;
            }
            set
            {
                _enterDevicePassword = value;
                OnPropertyChanged(nameof(EnterDevicePassword));
                UpdateShowWaterMark();
                CheckIfSubmitBtnEnabled();
            }
        }

        /// <summary>
        /// Same order as EnterDevicePassword: the migration watermark is updated first, then the
        /// migration submit flag is derived from it.
        /// </summary>
        public SecureString SecuridAuthDevicePassword
        {
            get
            {
                return _securidAuthDevicePassword;
            }
            set
            {
                _securidAuthDevicePassword = value;
                OnPropertyChanged(nameof(SecuridAuthDevicePassword));
                UpdateShowWaterMarkForMigrationPassword();
                CheckIfMigrationPasswordSubmitBtnEnabled();
            }
        }
        #endregion

        #region EnterDevicePasswordMethods
        /// <summary>
        /// The submit flag is just the negated watermark, so it is only correct after
        /// UpdateShowWaterMarkForMigrationPassword has run.
        /// </summary>
        private void CheckIfMigrationPasswordSubmitBtnEnabled()
        {
            IsMigrationSecuridAuthPasswordSubmitBtnEnabled = MigrationSecuridAuthShowWaterMark == false;
        }

        /// <summary>
        /// A non-empty password hides the watermark and clears the error tooltip; an empty one
        /// shows the watermark but leaves the tooltip alone, so the error set after ClearPassword
        /// in a failed submit stays visible.
        /// </summary>
        private void UpdateShowWaterMarkForMigrationPassword()
        {
            if (!string.IsNullOrEmpty(StringUtils.SecureStringToString(SecuridAuthDevicePassword)))
            {
                MigrationSecuridAuthShowWaterMark = false;
                IsMigrationSecuridAuthErrorToolTipEnabled = false;
            }
            else
            {
                MigrationSecuridAuthShowWaterMark = true;
            }
        }
        #endregion

        #region Commands
        public IMvxCommand CancelEnterDevicePwdBtnCommand
        {
            get
            {
                return _cancelEnterDevicePwdBtnCommand;
            }
            set
            {
                _cancelEnterDevicePwdBtnCommand = value;
                OnPropertyChanged(nameof(CancelEnterDevicePwdBtnCommand));
            }
        }

        public IMvxCommand EnterDevicePasswordSubmitButtonCommand
        {
            get
            {
                return _enterDevicePasswordSubmitButtonCommand;
            }
            set
            {
                _enterDevicePasswordSubmitButtonCommand = value;
                OnPropertyChanged(nameof(EnterDevicePasswordSubmitButtonCommand));
            }
        }

        public IMvxCommand EnterDevicePasswordUserPressedEnter
        {
            get
            {
                return _enterDevicePasswordUserPressedEnter;
            }
            set
            {
                _enterDevicePasswordUserPressedEnter = value;
                OnPropertyChanged(nameof(EnterDevicePasswordUserPressedEnter));
            }
        }

        public IMvxCommand CancelMigrationSecuridAuthButtonCommand
        {
            get
            {
                return _cancelMigrationSecuridAuthButtonCommand;
            }
            set
            {
                _cancelMigrationSecuridAuthButtonCommand = value;
                OnPropertyChanged(nameof(CancelMigrationSecuridAuthButtonCommand));
            }
        }

        public IMvxCommand MigrationSecuridAuthPasswordSubmitButtonCommand
        {
            get
            {
                return _migrationSecuridAuthPasswordSubmitButtonCommand;
            }
            set
            {
                _migrationSecuridAuthPasswordSubmitButtonCommand = value;
                OnPropertyChanged(nameof(MigrationSecuridAuthPasswordSubmitButtonCommand));
            }
        }
        public IMvxCommand EnterPressedDuringMigrationSecuridAuthSubmitCommand
        {
            get
            {
                return _enterPressedDuringMigrationSecuridAuthSubmitCommand;
            }
            set
            {
                _enterPressedDuringMigrationSecuridAuthSubmitCommand = value;
                OnPropertyChanged(nameof(EnterPressedDuringMigrationSecuridAuthSubmitCommand));
            }
        }
        #endregion

        #region ErrorProperties
        public string EnterDevicePasswordErrorMessage
        {
            get
            {
                return _enterDevicePasswordErrorMessage;
            }
            set
            {
                _enterDevicePasswordErrorMessage = value;
                OnPropertyChanged(nameof(EnterDevicePasswordErrorMessage));
            }
        }

        public bool IsEnterDevicePasswordErrorOccured
        {
            get
            {
                return _isEnterDevicePasswordErrorOccured;
            }
            set
            {
                _isEnterDevicePasswordErrorOccured = value;
                OnPropertyChanged(nameof(IsEnterDevicePasswordErrorOccured));
            }
        }
        public bool IsMigrationSecuridAuthErrorToolTipEnabled
        {
            get
            {
                return _isMigrationSecuridAuthErrorToolTipEnabled;
            }
            set
            {
                _isMigrationSecuridAuthErrorToolTipEnabled = value;
                OnPropertyChanged(nameof(IsMigrationSecuridAuthErrorToolTipEnabled));
            }
        }
        public string MigrationSecuridAuthPasswordErrorMessage
        {
            get
            {
                return _migrationSecuridAuthPasswordErrorMessage;
            }
            set
            {
                _migrationSecuridAuthPasswordErrorMessage = value;
                OnPropertyChanged(nameof(MigrationSecuridAuthPasswordErrorMessage));
            }
        }
        #endregion

        #region OtherProperties
        public bool IsEnterDevicePasswordSubmitBtnEnabled
        {
            get
            {
                return _isEnterDevicePasswordSubmitBtnEnabled;
            }
            set
            {
                _isEnterDevicePasswordSubmitBtnEnabled = value;
                OnPropertyChanged(nameof(IsEnterDevicePasswordSubmitBtnEnabled));
            }
        }

        public bool IsMigrationSecuridAuthPasswordSubmitBtnEnabled
        {
            get
            {
                return _isMigrationSecuridAuthPasswordSubmitBtnEnabled;
            }
            set
            {
                _isMigrationSecuridAuthPasswordSubmitBtnEnabled = value;
                OnPropertyChanged(nameof(IsMigrationSecuridAuthPasswordSubmitBtnEnabled));
            }
        }

        public bool IsMigrationSecuridAuthSpinnerVisible
        {
            get
            {
                return _isMigrationSecuridAuthSpinnerVisible;
            }
            set
            {
                _isMigrationSecuridAuthSpinnerVisible = value;
                OnPropertyChanged(nameof(IsMigrationSecuridAuthSpinnerVisible));
            }
        }
        #endregion

        #region INotifyProperty
        /// <summary>
        /// Null while no view is bound and set to null by the finalizer; OnPropertyChanged checks
        /// for null, so setters do nothing visible in those cases.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Invokes handlers synchronously on the thread that ran the setter, including the thread
        /// that resumes after the await in EnterDevicePwdSubmit.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region EnterDevicePasswordMethods
        /// <summary>
        /// Every change to EnterDevicePassword also clears the device-password error, so typing
        /// after a failed attempt removes the error message.
        /// </summary>
        private void UpdateShowWaterMark()
        {
            IsEnterDevicePasswordErrorOccured = false;
            EnterDevicePasswordErrorMessage = string.Empty;
            string stringEnterDevicePassword = string.Empty;

            // Null-checked so the first clear or a null assignment yields an empty string and
            // shows the watermark.
            if (EnterDevicePassword != null)
            {
                stringEnterDevicePassword = StringUtils.SecureStringToString(EnterDevicePassword);
            }

            if (!string.IsNullOrEmpty(stringEnterDevicePassword))
            {
                EnterDevicePasswordShowWaterMark = false;
            }
            else
            {
                EnterDevicePasswordShowWaterMark = true;
            }
            // Only drops the local reference; the plaintext string copy is immutable and stays in
            // memory until collected.
            stringEnterDevicePassword = string.Empty;
        }

        /// <summary>
        /// Resets both dialogs whichever one is open, so the same command works for both cancel
        /// buttons.
        /// </summary>
        private void CloseEnterDevicePrompt()
        {
            using (var log = new PrivoDorLogContext(_logger, GetType()))
            {
                log.LogInfo("Closing Enter Device Prompt.");

                // Assigning empty SecureStrings runs both setters, which show the watermarks and
                // disable both submit buttons.
                ClearPassword();

                MigrationSecuridAuthPasswordErrorMessage = string.Empty;
                EnterDevicePasswordErrorMessage = string.Empty;
                IsEnterDevicePasswordDialogVisible = false;
                IsMigrationSecuridAuthPasswordDialogVisible = false;
                // Pairs with the true set on a successful submit; cancelling ends the
                // configuration flagged on the shared singleton.
                SingletonAmOtpAuthPwdToken.Instance.IsConfigInProgress = false;

                // The model itself is sent as the sender, so subscribers can tell which instance
                // was cancelled.
                CancelEnterDevicePasswordMessage cancelEnterDevicePasswordMessage = new CancelEnterDevicePasswordMessage(this);
                _messenger.Publish(cancelEnterDevicePasswordMessage);
            }
        }

        /// <summary>
        /// Enter submits only when the submit button would be enabled, so an empty password is
        /// never sent by pressing Enter.
        /// </summary>
        private void UserPressedEnterDuringSubmit()
        {
            using (var log = new PrivoDorLogContext(_logger, GetType()))
            {
                if (IsEnterDevicePasswordSubmitBtnEnabled)
                {
                    log.LogInfo("User Pressed Enter Key. Since Enter Device Password is Enabled. Trying to Decrypt using device password");
                    EnterDevicePwdSubmit();

                }
            }
        }

        /// <summary>
        /// Gated by the migration dialog's own submit flag, then runs the same shared submit
        /// routine as the plain dialog.
        /// </summary>
        private void UserPressedEnterDuringMigrationPwdSubmit()
        {
            using (var log = new PrivoDorLogContext(_logger, GetType()))
            {
                if (IsMigrationSecuridAuthPasswordSubmitBtnEnabled)
                {
                    log.LogInfo("User Pressed Enter Key. Since Enter Device Password is Enabled. Trying to Decrypt using device password");
                    EnterDevicePwdSubmit();
                }
            }
        }

        /// <summary>
        /// async void because it runs from an MvxCommand that does not await it; it shows the
        /// spinner, waits 500 ms, then checks the password.
        /// </summary>
        private async void EnterDevicePwdSubmit()
        {
            using (var log = new PrivoDorLogContext(_logger, GetType()))
            {
                IsMigrationSecuridAuthSpinnerVisible = true;
                await Task.Delay(500);
                log.LogInfo("Checking if Device Password is correct.");

                // Errors on both dialogs are cleared before each attempt, so only the current
                // attempt's result is shown.
                IsMigrationSecuridAuthErrorToolTipEnabled = false;
                IsEnterDevicePasswordErrorOccured = false;
                EnterDevicePasswordErrorMessage = string.Empty;
                MigrationSecuridAuthPasswordErrorMessage = string.Empty;

                OtpAuthPasswordProtectionToken otpAuthPasswordProtectionToken = null;
                try
                {
                    // Only the migration state reads SecuridAuthDevicePassword; every other state,
                    // including the default, reads EnterDevicePassword.
                    if (DevicePasswordConfigState == DevicePasswordConfigState.DSTMigrationInProgress)
                    {
                        otpAuthPasswordProtectionToken = SoftwareTokenAuthenticator.GetOtpAuthPasswordProtectionToken(SecuridAuthDevicePassword.SecureStringToString());
                    }
                    else
                    {
                        otpAuthPasswordProtectionToken = SoftwareTokenAuthenticator.GetOtpAuthPasswordProtectionToken(EnterDevicePassword.SecureStringToString());
                    }

                    // Both password fields are emptied after the token call, so neither dialog
                    // keeps the typed password whether or not a token is returned.
                    ClearPassword();
                }
                catch (Exception ex)
                {
                    // Any exception from the token call is treated as a wrong password; only its
                    // message text is logged.
                    log.LogError("Exception Occured: " + ex.Message + ". Hence, displaying Device Password is Incorrect.");

                    // ClearPassword must run before the error flags are set: its setters run
                    // UpdateShowWaterMark, which resets IsEnterDevicePasswordErrorOccured and
                    // EnterDevicePasswordErrorMessage, so the reverse order would blank the error
                    // at once.
                    ClearPassword();
                    // The failure is shown on the dialog that matches the state: a tooltip and
                    // message for migration, an error flag and message otherwise.
                    if (DevicePasswordConfigState == DevicePasswordConfigState.DSTMigrationInProgress)
                    {
                        IsMigrationSecuridAuthSpinnerVisible = false;
                        IsMigrationSecuridAuthErrorToolTipEnabled = true;
                        MigrationSecuridAuthPasswordErrorMessage = Resources.EnterDevicePasswordErrorMessage;
                    }
                    else
                    {
                        IsEnterDevicePasswordErrorOccured = true;
                        EnterDevicePasswordErrorMessage = Resources.EnterDevicePasswordErrorMessage;
                    }


                    // Returning here skips publishing, so subscribers receive nothing on a wrong
                    // password.
                    return;
                }

                if (otpAuthPasswordProtectionToken != null)
                {
                    log.LogInfo("Entered Device Password is Valid.");

                    // The shared singleton keeps the first token it receives; a later valid submit
                    // does not replace it, though its own token still goes into the published
                    // message.
                    if (SingletonAmOtpAuthPwdToken.Instance.OtpAuthPwdToken == null)
                    {
                        SingletonAmOtpAuthPwdToken.Instance.OtpAuthPwdToken = otpAuthPasswordProtectionToken;
                    }

                    IsEnterDevicePasswordDialogVisible = false;
                    IsMigrationSecuridAuthSpinnerVisible = false;
                    IsMigrationSecuridAuthPasswordDialogVisible = false;
                    // Marks a configuration as running on the shared singleton;
                    // CloseEnterDevicePrompt sets it back to false.
                    SingletonAmOtpAuthPwdToken.Instance.IsConfigInProgress = true;

                    // Each state maps to one message: migration adds the flag true, CTKIP
                    // credential import adds false, true and CtkipURL, file and CTKIP/CTF imports
                    // send RegistrationCode without the token, and unlisted states send
                    // UniqueDeviceId.
                    switch (DevicePasswordConfigState)
                    {
                        case DevicePasswordConfigState.DSTMigrationInProgress:
                            // The device-id slot receives an empty SecureString here and in the
                            // next three cases; only the default branch sends a real id.
                            DevicePasswordTokenMessage devicePasswordTokenMessageForMigration = new DevicePasswordTokenMessage(this, otpAuthPasswordProtectionToken, string.Empty.StringToSecureString(), DevicePasswordConfigState, SdtidFileNames, true);
                            _messenger.Publish(devicePasswordTokenMessageForMigration);
                            break;
                        case DevicePasswordConfigState.ImportUserSIDBasedCTKIPCredential:
                            DevicePasswordTokenMessage devicePasswordTokenMessageForCtkip = new DevicePasswordTokenMessage(this, otpAuthPasswordProtectionToken, string.Empty.StringToSecureString(), DevicePasswordConfigState, SdtidFileNames, false, true, CtkipURL);
                            _messenger.Publish(devicePasswordTokenMessageForCtkip);
                            break;
                        case DevicePasswordConfigState.ImportSoftTokenThroughMainView:
                            DevicePasswordTokenMessage devicePasswordTokenMessageForDragAndDrop = new DevicePasswordTokenMessage(this, otpAuthPasswordProtectionToken, string.Empty.StringToSecureString(), DevicePasswordConfigState, SdtidFileNames);
                            _messenger.Publish(devicePasswordTokenMessageForDragAndDrop);
                            break;
                        case DevicePasswordConfigState.ViewOtpForPinless:
                            DevicePasswordTokenMessage devicePasswordTokenMessageForViewOtp = new DevicePasswordTokenMessage(this, otpAuthPasswordProtectionToken, string.Empty.StringToSecureString(), DevicePasswordConfigState, SdtidFileNames);
                            _messenger.Publish(devicePasswordTokenMessageForViewOtp);
                            break;
                        case DevicePasswordConfigState.ImportSoftThroughCtkipCtf:
                        case DevicePasswordConfigState.ImportSoftThroughFile:
                            // This message carries no token; its subscribers receive the
                            // registration code and state only.
                            DevicePasswordInAddAccountMessage devicePasswordInAddAccountMessage = new DevicePasswordInAddAccountMessage(this, RegistrationCode, DevicePasswordConfigState);
                            _messenger.Publish(devicePasswordInAddAccountMessage);
                            break;
                        default:
                            // For any state not listed above, UniqueDeviceId is sent as the secure
                            // device id, so it should be set before submitting in those states.
                            DevicePasswordTokenMessage devicePasswordTokenMessage = new DevicePasswordTokenMessage(this, otpAuthPasswordProtectionToken, UniqueDeviceId.StringToSecureString(), DevicePasswordConfigState, SdtidFileNames);
                            _messenger.Publish(devicePasswordTokenMessage);
                            break;
                    }
                }
            }
        }
        #endregion

        #region PrivateMethods
        /// <summary>
        /// Opens a log context without writing to it; the result depends only on the current
        /// watermark value.
        /// </summary>
        private void CheckIfSubmitBtnEnabled()
        {
            using (var log = new PrivoDorLogContext(_logger, GetType()))
            {
                IsEnterDevicePasswordSubmitBtnEnabled = EnterDevicePasswordShowWaterMark == false;
            }
        }

        /// <summary>
        /// Replaces both fields with new empty SecureStrings through their setters, which refreshes
        /// both watermarks and both submit flags.
        /// </summary>
        private void ClearPassword()
        {
            EnterDevicePassword = string.Empty.StringToSecureString();
            SecuridAuthDevicePassword = string.Empty.StringToSecureString();
        }
        #endregion
    }
}
