/*
 * Drives a DS100 firmware upgrade, handles FIDO PIN Enter-key shortcuts, and keeps the
 * software-token card's OTP state in step for data binding. UpdateFirmwareVersion and
 * CancelUpdatingOfFirmware share _cancelTokenForUpdateFirmware: the first creates it and awaits
 * the transfer with its token, the second cancels, disposes and clears it, and the awaited status
 * then picks the success, cancelled or failure branch. Upgrade state is also written to the
 * SingletonDs100FirmwareUpdateInfo and SingletonAppLaunchInfo singletons, and messenger messages
 * disable and later re-enable navigation. On the software-token side, OtpAuthMethod must be set
 * before the expiry, tokencode-view and timer methods run, since they read its TokenMetadata.
 * Those methods switch the card between the expired, locked and unlocked views and start the
 * countdown.
 */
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
using System.Linq;
using System.ComponentModel;
using System.Security;
using System.IO;
using System.Threading;

namespace PrivoDor.Core.Models
{
    public partial class MfaAuthenticatorModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Runs one whole upgrade of the DS100 bound to this model: it marks the upgrade as in
        /// progress, locks the UI, reads the firmware file and awaits the transfer, then sets the
        /// view for the returned MfaStatus. Any exception thrown before or during the await,
        /// including a missing or unreadable file, lands in the outer catch and shows the failure
        /// view.
        /// </summary>
        private async void UpdateFirmwareVersion()
        {

            using var log = new PrivoDorLogContext(_logger, GetType(), nameof(UpdateFirmwareVersion));
            // A fresh source is created for each upgrade, and CancelUpdatingOfFirmware cancels
            // this same field, so it must be assigned before the awaited call reads its Token.
            _cancelTokenForUpdateFirmware = new CancellationTokenSource();
            try
            {
                SingletonAppLaunchInfo.Instance.CurrentPageContext = CurrentPageContext.Ds100Page;
                // Records this model as the device being upgraded and raises the in-progress flag,
                // so code outside this class can see through the singleton that an upgrade is
                // running.
                SingletonDs100FirmwareUpdateInfo.Instance.Ds100DeviceUnderFirmwareUpgrade = this;
                SingletonDs100FirmwareUpdateInfo.Instance.IsFirmwareUpgradeInProgress = true;
                // The list is rebuilt for every upgrade, so it holds only the hardware
                // authenticators present when this upgrade started.
                SingletonDs100FirmwareUpdateInfo.Instance.ListOfHwDevicesBeforeFirmwareUpgradeStart = new List<string>();
                foreach (var hwAuth in MfaSecurID.GetInstance().GetAuthenticators<HwAuthenticator>())
                {
                    // Only DS100 and FIDO key authenticators are recorded. Any other
                    // HwAuthenticator type is skipped without logging.
                    if (hwAuth is DS100Authenticator)
                    {
                        string id = hwAuth.UniqueId;
                        log.LogInfo($"Adding the DS100 with UniqueID: {id} to the ListOfHwDevicesBeforeFirmwareUpgradeStart");
                        SingletonDs100FirmwareUpdateInfo.Instance.ListOfHwDevicesBeforeFirmwareUpgradeStart.Add(id);
                    }
                    else if (hwAuth is FidoKeyAuthenticator)
                    {
                        string id = hwAuth.UniqueId;
                        log.LogInfo($"Adding the Fido Key with UniqueID: {id} to the ListOfHwDevicesBeforeFirmwareUpgradeStart");
                        SingletonDs100FirmwareUpdateInfo.Instance.ListOfHwDevicesBeforeFirmwareUpgradeStart.Add(id);
                    }
                }

                // Passing false disables the menu items during the upgrade.
                // EnableNavigationUIAfterUpgrade publishes the same message with true to undo it.
                var controlMenuItemMessage = new ControlMenuItemMessage(this, false);
                _messenger.Publish(controlMenuItemMessage);

                var ds100FirmwareUpgradeInProcessMessage = new Ds100FirmwareUpgradeInProcessMessage(this);
                _messenger.Publish(ds100FirmwareUpgradeInProcessMessage);

                // Puts the card into its running state before the transfer starts: the FIDO
                // firmware action is blocked, progress restarts at 0, the reboot flag is cleared
                // from any earlier run, and the initial view is swapped for the in-progress view.
                FidoAuthenticatorModel.IsUpdateFirmwareNotInProgress = false;
                Ds100AuthenticatorModel.UpdateProgress = 0;
                SingletonDs100FirmwareUpdateInfo.Instance.IsFirmwareRebootInProgress = false;
                Ds100AuthenticatorModel.IsDs100UpdateFirmwareInitialViewVisible = false;
                Ds100AuthenticatorModel.IsDs100UpdateInProgressViewVisible = true;

                // The whole file named by Ds100UpdateFilePathEnteredByUser is read into memory at
                // once. An empty or invalid path throws here, before any transfer starts, and the
                // outer catch handles it.
                var updateReqeust = new UpdateFirmwareRequest(File.ReadAllBytes(Ds100AuthenticatorModel.Ds100UpdateFilePathEnteredByUser));
                // Progress is reported through the shared provider, and the token lets
                // CancelUpdatingOfFirmware stop the transfer. Cancellation is expected to come
                // back as OperationCanceled.
                MfaStatus updateStatus = await MfaSecurID.GetInstance().UpdateAuthenticator(DS100Authenticator, updateReqeust, Ds100AuthenticatorModel.ProgressProvider, _cancelTokenForUpdateFirmware.Token);

                // The reboot message is built for every status but is published only in the
                // Success branch.
                var rebootOfDs100StartedMessage = new RebootOfDs100StartedMessage(this, DS100Authenticator.UniqueId);
                switch (updateStatus)
                {
                    // On success the device goes into reboot. The progress view gives way to the
                    // reboot view, the singleton reboot flag is raised, and subscribers are told
                    // which UniqueId is rebooting.
                    case MfaStatus.Success:
                        log.LogInfo($"Upgrade of Firmware is Successful.");
                        Ds100AuthenticatorModel.IsDs100UpdateInProgressViewVisible = false;
                        Ds100AuthenticatorModel.Ds100InstallFirmwareHeading = Resources.Ds100RebootingFirmwareHeading;
                        Ds100AuthenticatorModel.IsDs100RebootInProgressViewVisible = true;
                        log.LogInfo($"Reboot of DS100 Device in progress");
                        SingletonDs100FirmwareUpdateInfo.Instance.IsFirmwareRebootInProgress = true;
                        _messenger.Publish(rebootOfDs100StartedMessage);
                        try
                        {
                            // The same firmware version string is written to both the FIDO and the
                            // DS100 models. If the device profile can't be read while the device
                            // reboots, the exception is swallowed and both keep their previous
                            // version.
                            FidoAuthenticatorModel.FirmwareVersion = Ds100AuthenticatorModel.FirmwareVersion = DS100Authenticator.GetDeviceProfile().FwVersion;
                        }
                        catch (Exception)
                        {
                        }

                        break;

                    // When CancelUpdatingOfFirmware produced this status, it has already
                    // cancelled, disposed and nulled the token source, so this branch only resets
                    // the flags, restores navigation and shows the cancelled state.
                    case MfaStatus.OperationCanceled:
                        log.LogError($"User Cancelled the Firwmare Update Operation.");
                        Ds100AuthenticatorModel.IsDs100UpdateInProgressViewVisible = false;
                        Ds100AuthenticatorModel.IsDs100RebootInProgressViewVisible = false;
                        SingletonDs100FirmwareUpdateInfo.Instance.IsFirmwareUpgradeInProgress = false;
                        SingletonDs100FirmwareUpdateInfo.Instance.IsFirmwareRebootInProgress = false;
                        EnableNavigationUIAfterUpgrade();

                        var done = new Ds100FirmwareUpgradeFailedMessage(this);
                        _messenger.Publish(done);

                        // The failure text shows the version still on the device, because a
                        // cancelled upgrade leaves FirmwareVersion unchanged.
                        Ds100AuthenticatorModel.UpdateFailedMessageVersionInfo = Ds100AuthenticatorModel.FirmwareVersion;
                        Ds100AuthenticatorModel.IsDs100UpdateCancelled = true;
                        break;
                    // Any status other than Success or OperationCanceled is a failure. It clears
                    // both singleton flags, restores navigation, publishes the same failed message
                    // as a cancel does, and sets IsDs100UpdateNotSuccess rather than
                    // IsDs100UpdateCancelled.
                    default:
                        log.LogError($"Firmware Update Failed. MfaStatus : {updateStatus}");
                        Ds100AuthenticatorModel.IsDs100UpdateInProgressViewVisible = false;
                        Ds100AuthenticatorModel.IsDs100RebootInProgressViewVisible = false;
                        SingletonDs100FirmwareUpdateInfo.Instance.IsFirmwareUpgradeInProgress = false;
                        SingletonDs100FirmwareUpdateInfo.Instance.IsFirmwareRebootInProgress = false;
                        Ds100AuthenticatorModel.IsDs100UpdateNotSuccess = true;
                        EnableNavigationUIAfterUpgrade();

                        Ds100FirmwareUpgradeFailedMessage msg = new Ds100FirmwareUpgradeFailedMessage(this);
                        _messenger.Publish(msg);

                        Ds100AuthenticatorModel.UpdateFailedMessageVersionInfo = Ds100AuthenticatorModel.FirmwareVersion;

                        // Cancel is called before Dispose, because cancelling an already disposed
                        // source throws ObjectDisposedException. Nulling the field afterwards
                        // makes a later CancelUpdatingOfFirmware do nothing.
                        if (_cancelTokenForUpdateFirmware != null)
                        {
                            _cancelTokenForUpdateFirmware.Cancel();
                        }
                        _cancelTokenForUpdateFirmware?.Dispose();
                        _cancelTokenForUpdateFirmware = null;
                        break;
                }
            }
            catch (Exception ex)
            {
                // The exception path hides the progress view, marks the failure with the unchanged
                // version, releases the token source in the same order as the failure branch, and
                // leaves the rest of the UI reset to UpdateUIWhenExceptionOccured.
                log.LogError($"Update Firmware Failed due to Exception: {ex.Message}");
                Ds100AuthenticatorModel.IsDs100UpdateInProgressViewVisible = false;
                Ds100AuthenticatorModel.IsDs100UpdateNotSuccess = true;

                Ds100AuthenticatorModel.UpdateFailedMessageVersionInfo = Ds100AuthenticatorModel.FirmwareVersion;

                if (_cancelTokenForUpdateFirmware != null)
                {
                    _cancelTokenForUpdateFirmware.Cancel();
                }
                _cancelTokenForUpdateFirmware?.Dispose();
                _cancelTokenForUpdateFirmware = null;

                UpdateUIWhenExceptionOccured();
            }
        }

        /// <summary>
        /// Called while UpdateFirmwareVersion is awaiting. Cancelling the token makes the transfer
        /// end, and the awaited status then decides the view there; this method itself changes no
        /// visibility flags.
        /// </summary>
        public void CancelUpdatingOfFirmware()
        {
            using var log = new PrivoDorLogContext(_logger, GetType(), nameof(CancelUpdatingOfFirmware));
            try
            {
                SingletonAppLaunchInfo.Instance.CurrentPageContext = CurrentPageContext.Ds100Page;
                log.LogInfo($"User Clicked Cancel during Updating of Firmware");
                // The null check, Dispose and reset make repeated clicks harmless: after the first
                // click the field is null and nothing further happens.
                if (_cancelTokenForUpdateFirmware != null)
                {
                    _cancelTokenForUpdateFirmware.Cancel();
                }
                _cancelTokenForUpdateFirmware?.Dispose();
                _cancelTokenForUpdateFirmware = null;
            }
            catch (Exception ex)
            {
                // An exception here, for example from a callback registered on the token, is
                // logged with its stack trace and handed to the shared exception UI handler.
                log.LogError($"Exception Occured: {ex.StackTrace}");
                UpdateUIWhenExceptionOccured();
            }
        }

        /// <summary>
        /// Undoes the UI lock taken at the start of UpdateFirmwareVersion. Progress goes back to 0,
        /// the FIDO firmware action is allowed again, and a ControlMenuItemMessage with true
        /// re-enables the menu items.
        /// </summary>
        public void EnableNavigationUIAfterUpgrade()
        {
            using var log = new PrivoDorLogContext(_logger, GetType(), nameof(EnableNavigationUIAfterUpgrade));
            log.LogInfo($"Enabling the Navigation UI and other UI Items within DS100 Card.");
            Ds100AuthenticatorModel.UpdateProgress = 0;
            FidoAuthenticatorModel.IsUpdateFirmwareNotInProgress = true;
            var controlMenuItemMessage = new ControlMenuItemMessage(this, true);
            _messenger.Publish(controlMenuItemMessage);
        }

        private void LoadLocalUserHelpForFidoOrDs100()
        {
        }

        /// <summary>
        /// The Enter key submits only when the Set PIN button is enabled, so the keyboard path goes
        /// through the same validation as the button.
        /// </summary>
        private void UserPressedEnterDuringSetFidoPin()
        {
            using var log = new PrivoDorLogContext(_logger, GetType(), nameof(UserPressedEnterDuringSetFidoPin));
            if (FidoAuthenticatorModel.IsFidoSetPinBtnEnabled)
            {
                log.LogInfo($"User Pressed ENTER button instead of Clicking Submit. But since Enabled for Submit, will proceed with Setting FIDO PIN");
                SetFidoPin();
            }
        }

        /// <summary>
        /// Same rule as the Set PIN path, checked against the Change PIN button's enabled state.
        /// </summary>
        private void UserPressedEnterDuringChangeFidoPin()
        {
            using var log = new PrivoDorLogContext(_logger, GetType(), nameof(UserPressedEnterDuringChangeFidoPin));
            if (FidoAuthenticatorModel.IsFidoChangePinBtnEnabled)
            {
                log.LogInfo($"User Pressed ENTER button instead of Clicking Submit. But since Enabled for Submit, will proceed with Changing FIDO PIN");
                ChangeFidoPin();
            }
        }

        public IMvxCommand StSubmitButtonCommand
        {
            get { return _stSubmitButtonCommand; }
            set { _stSubmitButtonCommand = value; OnPropertyChanged("StSubmitButtonCommand"); }
        }

        public IMvxCommand EnterPressedByUserDuringSubmitStPinCommand
        {
            get { return _enterPressedByUserDuringSubmitStPinCommand; }
            set { _enterPressedByUserDuringSubmitStPinCommand = value; OnPropertyChanged("EnterPressedByUserDuringSubmitStPinCommand"); }
        }

        /// <summary>
        /// Otp Auth Password protection Token
        /// </summary>
        public OtpAuthPasswordProtectionToken OtpAuthPasswordProtectionToken { get; set; }

        /// <summary>
        /// VerticalOffsetOfInfoDialogDisplay
        /// </summary>
        public double VerticalOffsetOfInfoDialogDisplay { get; set; }
        /// <summary>
        /// VerticalOffsetOfDeleteDialogDisplay
        /// </summary>
        public double VerticalOffsetOfDeleteDialogDisplay { get; set; }

        /// <summary>
        /// Software Token friendlyname
        /// </summary>
        public string STFriendlyName
        {
            get { return _stfriendlyName; }
            set { _stfriendlyName = value; OnPropertyChanged("STFriendlyName"); }
        }

        public bool IsSTFriendlyNameEditVisible
        {
            get { return _isSTFriendlyNameEditVisible; }
            set { _isSTFriendlyNameEditVisible = value; OnPropertyChanged("IsSTFriendlyNameEditVisible"); }
        }

        public bool IsSTFriendlyNameNonEditVisible
        {
            get { return _isSTFriendlyNameNonEditVisible; }
            set { _isSTFriendlyNameNonEditVisible = value; OnPropertyChanged("IsSTFriendlyNameNonEditVisible"); }
        }

        public bool IsSTReadOnly
        {
            get { return _isSTReadOnly; }
            set { _isSTReadOnly = value; OnPropertyChanged("IsSTReadOnly"); }
        }
        public bool STFriendlyNameButtonVisibility
        {
            get { return _stfriendlyNameButtonVisibility; }
            set { _stfriendlyNameButtonVisibility = value; OnPropertyChanged("STFriendlyNameButtonVisibility"); }
        }

        public bool STDoneEditButtonClickedVisibility
        {
            get { return _stDoneEditButtonClickedVisibility; }
            set { _stDoneEditButtonClickedVisibility = value; OnPropertyChanged("STDoneEditButtonClickedVisibility"); }
        }

        public IMvxCommand STEditFriendlyNameBtnCommand
        {
            get { return _steditFriendlyNameBtnCommand; }
            set { _steditFriendlyNameBtnCommand = value; OnPropertyChanged("STEditFriendlyNameBtnCommand"); }
        }

        public IMvxCommand STDoneButtonCommand
        {
            get { return _stdoneButtonCommand; }
            set { _stdoneButtonCommand = value; OnPropertyChanged("STDoneButtonCommand"); }
        }

        public bool IsStFriendlyNameTextBoxInFocus
        {
            get { return _isStFriendlyNameTextBoxInFocus; }
            set { _isStFriendlyNameTextBoxInFocus = value; OnPropertyChanged("IsStFriendlyNameTextBoxInFocus"); }
        }

        public IMvxCommand EnterPressedByUserDuringStNameChangeCommand
        {
            get { return _enterPressedByUserDuringStNameChangeCommand; }
            set { _enterPressedByUserDuringStNameChangeCommand = value; OnPropertyChanged("EnterPressedByUserDuringStNameChangeCommand"); }
        }

        public bool STDeleteButtonVisibility
        {
            get { return _stDeleteButtonVisibility; }
            set { _stDeleteButtonVisibility = value; OnPropertyChanged("STDeleteButtonVisibility"); }
        }

        public bool IsDialogServiceWithActionVisible
        {
            get { return _isDialogServiceWithActionVisible; }
            set { _isDialogServiceWithActionVisible = value; OnPropertyChanged("IsDialogServiceWithActionVisible"); }
        }

        public string DialogCancelBtnText
        {
            get { return _dialogCancelBtnText; }
            set { _dialogCancelBtnText = value; OnPropertyChanged(nameof(DialogCancelBtnText)); }
        }

        public string DialogTitle
        {
            get { return _dialogTitle; }
            set { _dialogTitle = value; OnPropertyChanged(nameof(DialogTitle)); }
        }
        public IMvxCommand STDeleteButtonClicked
        {
            get { return _sTDeleteButtonClicked; }
            set { _sTDeleteButtonClicked = value; OnPropertyChanged(nameof(STDeleteButtonClicked)); }
        }
        public bool SetThirtySecondTimer
        {
            get { return _setThirtySecondTimer; }
            set { _setThirtySecondTimer = value; OnPropertyChanged(nameof(SetThirtySecondTimer)); }
        }

        /// <summary>
        /// Every set raises a notification, including repeats of the same value. When the value
        /// reaches 0 and the token is unlocked, a new tokencode is fetched at once. While the token
        /// is locked, 0 only updates the display.
        /// </summary>
        public int StRemainingOtpTime
        {
            get { return _stRemainingOtpTime; }
            set
            {
                _stRemainingOtpTime = value;

                OnPropertyChanged("StRemainingOtpTime");

                if (StRemainingOtpTime == 0)
                {
                    if (IsStPinUnlock)
                    {
                        RefreshStTokencode();
                    }
                }
            }
        }

        /// <summary>
        /// UpdateRemainingOtpTime writes this together with StRemainingOtpTime. This copy only
        /// raises a notification and has no refresh side effect.
        /// </summary>
        public int StTimerRemainingOtpTime
        {
            get { return _stTimerRemainingOtpTime; }
            set { _stTimerRemainingOtpTime = value; OnPropertyChanged(nameof(StTimerRemainingOtpTime)); }
        }

        /// <summary>
        /// UpdateRemainingOtpTime sets this to false and then to true, so each update produces a
        /// false-to-true change for anything bound to it.
        /// </summary>
        public bool StIsTimerChanged
        {
            get { return _stIsTimerChanged; }
            set { _stIsTimerChanged = value; OnPropertyChanged(nameof(StIsTimerChanged)); }
        }

        public OtpAuthMethod OtpAuthMethod { get; set; }

        public Otp Otp { get; set; }

        // RE-Enter PIN Button Name
        public string StReEnterPinBtnContent
        {
            get { return stReEnterPinBtnContent; }
            set { stReEnterPinBtnContent = value; OnPropertyChanged(nameof(StReEnterPinBtnContent)); }
        }

        // Passcode and Tokencode to be displayed Accordingly
        public string StTokencodeType
        {
            get { return _stTokencodeType; }
            set { _stTokencodeType = value; OnPropertyChanged(nameof(StTokencodeType)); }
        }

        public bool StIsTokencodeTypeVisible
        {
            get { return _stIsTokencodeTypeVisible; }
            set { _stIsTokencodeTypeVisible = value; OnPropertyChanged(nameof(StIsTokencodeTypeVisible)); }
        }

        //IfDs100-16 : Enter New Pin Hint will be used if we are Changing Pin for P+0 Device
        public string StEnterNewPinTag
        {
            get { return _stEnterNewPinTag; }
            set { _stEnterNewPinTag = value; OnPropertyChanged(nameof(StEnterNewPinTag)); }
        }

        public bool IsStPinErrorToolTipEnabled
        {
            get => _isStPinErrorToolTipEnabled;
            set
            {
                _isStPinErrorToolTipEnabled = value;
                OnPropertyChanged("IsStPinErrorToolTipEnabled");
            }
        }

        public string ErrorStPinToolTipText
        {
            get => _errorStPinToolTipText;
            set
            {
                _errorStPinToolTipText = value;
                OnPropertyChanged("ErrorStPinToolTipText");
            }
        }

        public bool IsSTPinLock
        {
            get { return _isSTPinLock; }
            set { _isSTPinLock = value; OnPropertyChanged(nameof(IsSTPinLock)); }
        }

        public bool StShowWaterMark
        {
            get { return _stShowWaterMark; }
            set { _stShowWaterMark = value; OnPropertyChanged(nameof(StShowWaterMark)); }
        }

        public bool IsSubmitButtonEnabled
        {
            get { return _isSubmitButtonEnabled; }
            set { _isSubmitButtonEnabled = value; OnPropertyChanged(nameof(IsSubmitButtonEnabled)); }
        }

        /// <summary>
        /// Assigning a new PIN re-runs the watermark and submit-button check, so the submit state
        /// always reflects the latest SecureString.
        /// </summary>
        public SecureString StEnterPIN
        {
            get { return _stEnterPIN; }
            set
            {
                _stEnterPIN = value;
                OnPropertyChanged(nameof(StEnterPIN));
                ShowOrHideValidateEnterPinWaterMark();
            }
        }

        /// <summary>
        /// Converts the SecureString to a plain string to decide two things. The watermark shows
        /// only when the PIN is empty. Submit is enabled for an empty PIN or for one that is all
        /// digits and at least 4 long. For example "12" and "12a4" disable it, while "1234" and ""
        /// enable it, because All returns true on an empty string.
        /// </summary>
        private void ShowOrHideValidateEnterPinWaterMark()
        {
            string pinValue = string.Empty;
            if (_stEnterPIN != null)
            {
                pinValue = StringUtils.SecureStringToString(_stEnterPIN);
            }

            if (!string.IsNullOrEmpty(pinValue))
            {
                StShowWaterMark = false;
            }
            else
            {
                StShowWaterMark = true;
                // An empty PIN also resets the hint to the plain Enter PIN heading, replacing any
                // new-PIN hint set in another flow.
                StEnterNewPinTag = Resources.EnterPinHeading;
            }

            if ((pinValue.Length > 0 && pinValue.Length < 4) || !pinValue.All(char.IsDigit))
            {
                IsSubmitButtonEnabled = false;
                return;
            }
            IsSubmitButtonEnabled = true;
        }

        public IMvxCommand StEnterPinLostFocusCommand
        {
            get { return _stEnterPinLostFocusCommand; }
            set { _stEnterPinLostFocusCommand = value; OnPropertyChanged(nameof(StEnterPinLostFocusCommand)); }
        }

        private void ValidateStEnterFidoPin()
        {
        }

        /// <summary>
        /// The IsSubmitButtonEnabled guard repeats the check from
        /// ShowOrHideValidateEnterPinWaterMark, so a command fired another way can't submit a PIN
        /// that failed validation.
        /// </summary>
        private void OnSTSubmitButtonClick(IMvxCommand obj)
        {
            using var log = new PrivoDorLogContext(_logger, GetType(), nameof(OnSTSubmitButtonClick));
            if (IsSubmitButtonEnabled)
            {
                _isUserClickedSubmitBtn = true;
                // When the OTP is password protected, the token already held in
                // SingletonAmOtpAuthPwdToken is copied onto this model before the tokencode
                // settings are refreshed.
                if (CheckIfPasswordProtected())
                {
                    log.LogInfo($"OTP is password protected but, Device Password is already entered in the current session by user.");
                    OtpAuthPasswordProtectionToken = SingletonAmOtpAuthPwdToken.Instance.OtpAuthPwdToken;
                }
                // Without a software token authenticator the expiry and view update is skipped,
                // but the next-tokencode button is still enabled.
                if (SoftwareTokenAuthenticator != null)
                    UpdateSoftwareTokencodeBasedSettings();

                IsNextTokenCodeBtnEnabled = true;
            }
        }

        /// <summary>
        /// Updates the Software Token card information based on the state of the
        /// token. State can be as follows:
        /// a. Pinless., b. Pin received and issued a passcode, c. Pin password protected and passcode issued
        /// </summary>
        public void UpdateSoftwareTokencodeBasedSettings()
        {
            using var log = new PrivoDorLogContext(_logger, GetType(), nameof(UpdateSoftwareTokencodeBasedSettings));
            // Check Tokencode Expiry 
            TokenMetadata tokenMetadata = OtpAuthMethod.TokenMetadata;
            // TokenExpirationDate counts milliseconds from the Unix epoch, so any expiration
            // instant earlier than the current UTC time switches the card to its expired view.
            var dtDateTime = DateTime.UnixEpoch;

            if (dtDateTime.AddMilliseconds(tokenMetadata.TokenExpirationDate).ToUniversalTime() < DateTime.UtcNow)
            {
                // An expired token hides the PIN lock, unlocked and re-enter views and the
                // days-left warning, and shows only the expiry notification.
                IsStPinUnlock = false;
                IsSTPinLock = false;
                IsReEnterPinVisible = false;
                IsTokenExpiryNotificationVisible = true;
                TokenNotificationExpirationVisible = false;

                // For Expired Tokens
                TokenExpiredInfo = Resources.AmOtpCredAlreadyExpiredDescription;

                string renewalExpiryLink = string.Empty;
                renewalExpiryLink = SingletonGPOSettingData.Instance.RenewalURL;
                // The renewal setting is used only when it parses as an absolute http or https
                // URI. A relative path or any other scheme keeps the generic expired text.
                // RenewalURL gets a resource message, not the setting's value.
                if (!string.IsNullOrEmpty(renewalExpiryLink) && Uri.TryCreate(renewalExpiryLink, UriKind.Absolute, out Uri s) && (s.Scheme == Uri.UriSchemeHttp || s.Scheme == Uri.UriSchemeHttps))
                {
                    TokenExpiredInfo = Resources.TokenExpiredInfoMessage;
                    IsTokenRenewalURLVisible = true;
                    RenewalURL = Resources.TokenRenewalInfoMessage;
                }
            }
            else
            {
                // A token that has not expired goes on to the tokencode view, with donotGetOtp
                // left false so a fresh OTP is fetched.
                UpdateSoftwareTokenView();
            }
        }

        /// <summary>
        /// Pops up a dialog window to accept user password.
        /// Once received posts the message to OTPAuthenticatorModel
        /// </summary>
        public void PromptAndRecievePwdFromUser(DevicePasswordConfigState devicePasswordConfigState = DevicePasswordConfigState.None)
        {
            // Publishes the soft token's unique id, converted to a SecureString, with the
            // requested config state. If building or publishing the message throws, the exception
            // is swallowed and nothing is shown.
            try
            {
                var passwordMessage = new DevicePasswordMessage(this, StringUtils.StringToSecureString(UniqueIdOfSoftToken), devicePasswordConfigState);
                _messenger.Publish(passwordMessage);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Picks the next-tokencode button's tooltip and glyph. While the next tokencode is being
        /// shown, the tooltip depends on whether a PIN was entered, but every token that is neither
        /// pinless nor fob style then gets the re-enter PIN text, because that assignment runs
        /// last. Otherwise the button offers the next tokencode with the other glyph.
        /// </summary>
        private void SetNextTokenCodeBtnToolTip()
        {
            // Special handling of btn when is showing tokencode
            if (_IsShowingNextTokenCode)
            {
                if (StEnterPIN == null || StEnterPIN.Length == 0)
                {
                    NextTokenCodeBtnToolTip = Resources.ShowTokencodeToolTipMessage;
                }
                else
                {
                    NextTokenCodeBtnToolTip = string.Empty;
                }

                NextTokenCodeBtnIcon = char.ConvertFromUtf32(0xE777);
                if (!(IsPinlessType || IsFobStyleType))
                {
                    NextTokenCodeBtnToolTip = Resources.ReEnterPinBtnText;
                }
            }
            else
            {
                NextTokenCodeBtnToolTip = Resources.NextTokencodeToolTipMessage;
                NextTokenCodeBtnIcon = char.ConvertFromUtf32(0xE893);
            }
        }
        
        /// <summary>
        /// Updates the Tokencode view once the password protected OTP creation is successfuly 
        /// or after initial pinless OTP creation
        /// </summary>
        public void UpdateSoftwareTokenView(bool donotGetOtp = false)
        {
            // With donotGetOtp false the OTP is fetched through UpdateStTokencode. With true
            // nothing is fetched, and the card is only set to unlocked with a label that depends
            // on fob style.
            Otp retrieveOtp = null;

            if (!donotGetOtp)
            {
                // Need to get passcode when user requests token on pin and password protections
                retrieveOtp = UpdateStTokencode();
            }
            else
            {
                IsPwdProtectedViewForPinless = false;
                IsSTPinLock = false;
                IsStPinUnlock = true;
                if (IsFobStyleType)
                {
                    StIsTokencodeTypeVisible = true;
                    StTokencodeType = Resources.St_Passcode_Text;
                }
                else
                {
                    StIsTokencodeTypeVisible = false;
                }
            }

            // The tokencode display is updated only when StTokencode holds text. With an empty
            // tokencode, every flag below keeps its previous value.
            if (!string.IsNullOrWhiteSpace(StTokencode))
            {
                IsPwdProtectedViewForPinless = false;
                IsSTPinLock = false;
                IsStPinUnlock = true;
                // While the next tokencode is being shown the label is left alone. Otherwise an
                // empty PIN clears it and an entered PIN labels the code as a passcode.
                if (!_IsShowingNextTokenCode)
                {
                    if (StEnterPIN == null || StEnterPIN.Length == 0)
                    {
                        StTokencodeType = string.Empty;
                    }
                    else
                    {
                        StTokencodeType = Resources.St_Passcode_Text;
                    }
                }

                SetNextTokenCodeBtnToolTip();

                // Decide Is Re-Enter Pin Visible Or Not.
                if (OtpAuthMethod.TokenMetadata.TokenPinType == 33 && !IsSTPinLock && IsStPinUnlock)
                {
                    IsReEnterPinVisible = true;
                }

                // For fob-style tokens this overrides the label chosen above, so they always show
                // the passcode label.
                if (IsFobStyleType)
                {
                    StIsTokencodeTypeVisible = true;
                    StTokencodeType = Resources.St_Passcode_Text;
                }
                else
                {
                    StIsTokencodeTypeVisible = false;
                }

                Otp = retrieveOtp;

                // Passcode Countdown Timer
                if (OtpAuthMethod?.TokenMetadata.TokenPinType == 33)
                {
                    StartStTimerForPinPad();
                }
            }
        }

        /// <summary>
        /// Updates the Credential Expiry information for soft tokens
        /// </summary>
        /// <param name="tokenMetadata"></param>
        /// <param name="friendlyName"></param>
        public bool UpdateSoftwareTokenExpiryWarning(TokenMetadata tokenMetadata, string friendlyName, bool isTokenExpiryNotifiationGPOEnabled, int tokenExpiringWarningdays, string renewalExpiryLink)
        {
            // Returns true only when the expiration instant is already past. Any exception,
            // including one from the helper or from reading the metadata, is swallowed, and the
            // method returns whatever had been set by then.
            var isExpired = false;
            try
            {
                // The helper can only ever set the flag to true, and it does so whenever daysLeft
                // is within the warning window, so a positive daysLeft always comes back with the
                // flag true. DaysLeftForExpiration can be 0, or negative for a token that has
                // already expired.
                var daysLeft = DaysLefttoShowExpiryDays(ref isTokenExpiryNotifiationGPOEnabled, tokenExpiringWarningdays, tokenMetadata.TokenExpirationDate);
                DaysLeftForExpiration = daysLeft;
                if (daysLeft > 0)
                {
                    TokenNotificationExpirationVisible = isTokenExpiryNotifiationGPOEnabled;

                    TokenExpirationInformation = string.Format(Resources.AmOtpCredExpireNotifyMessage, daysLeft);
                    TokenExpirationDescription = string.Format(Resources.AmOtpCredExpireNotifyWithoutRenewalUrl, STFriendlyName, daysLeft);

                    if (isTokenExpiryNotifiationGPOEnabled)
                    {
                        // Within the warning window, a valid http or https renewal link switches
                        // the description to the variant that has a renewal URL and shows the
                        // renewal message.
                        if (!string.IsNullOrEmpty(renewalExpiryLink) && Uri.TryCreate(renewalExpiryLink, UriKind.Absolute, out Uri s) && (s.Scheme == Uri.UriSchemeHttp || s.Scheme == Uri.UriSchemeHttps))
                        {
                            IsTokenRenewalURLVisible = true;
                            RenewalURL = Resources.TokenRenewalInfoMessage;
                            TokenExpirationDescription = string.Format(Resources.AmOtpCredExpireNotifyWithRenewalUrl, STFriendlyName, daysLeft);
                        }
                    }
                }

                // Check Tokencode Expiry 
                var dtDateTime = DateTime.UnixEpoch;

                // This repeats the expiry check from UpdateSoftwareTokencodeBasedSettings. It runs
                // after the warning block, so an expired token ends with the warning hidden and
                // the expired notice shown.
                if (dtDateTime.AddMilliseconds(tokenMetadata.TokenExpirationDate).ToUniversalTime() < DateTime.UtcNow)
                {
                    IsSTPinLock = false;
                    IsStPinUnlock = false;
                    IsReEnterPinVisible = false;
                    IsTokenExpiryNotificationVisible = true;
                    TokenNotificationExpirationVisible = false;
                    isExpired = true;

                    // For Expired Tokens
                    TokenExpiredInfo = Resources.AmOtpCredAlreadyExpiredDescription;
                    if (!string.IsNullOrEmpty(renewalExpiryLink) && Uri.TryCreate(renewalExpiryLink, UriKind.Absolute, out Uri s) && (s.Scheme == Uri.UriSchemeHttp || s.Scheme == Uri.UriSchemeHttps))
                    {
                        TokenExpiredInfo = Resources.TokenExpiredInfoMessage;
                        IsTokenRenewalURLVisible = true;
                        RenewalURL = Resources.TokenRenewalInfoMessage;
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }
            return isExpired;
        }

        /// <summary>
        /// check if we should display days left for software token expiry.
        /// </summary>
        private static int DaysLefttoShowExpiryDays(ref bool isTokenExpiryNotifiationGPOEnabled, int tokenExpiringWarningdays, ulong expirationDate)
        {
            var daysLeft = 0;
            try
            {
                var Date = DateTime.UnixEpoch;
                DateTime expirationDateTime = Date.AddMilliseconds(expirationDate).ToUniversalTime();
                var expDays = (expirationDateTime.Subtract(DateTime.UtcNow).Days + 1);
                if (expDays <= tokenExpiringWarningdays)
                {
                    daysLeft = expDays;
                    isTokenExpiryNotifiationGPOEnabled = true;
                }
                return daysLeft;
            }
            catch (Exception)
            {
                return daysLeft;
            }
        }

        /// <summary>
        /// With an explicit updateTime, that value drives both countdown properties. With the
        /// default of -1, a new OTP is fetched and its TimeRemaining is used instead. Any exception
        /// leaves both properties as they were.
        /// </summary>
        public void UpdateRemainingOtpTime(int updateTime = -1)
        {
            try
            {
                // UpdateIntervalForTimer is called first, before any countdown property is
                // written, on both the explicit and the -1 path.
                UpdateIntervalForTimer();

                if (updateTime != -1)
                {
                    // In thirty-second mode, values above 30 are reduced by 30. For example 55
                    // becomes 25, while 30 and below are kept as they are.
                    if (SetThirtySecondTimer)
                    {
                        if(updateTime > 30)
                            updateTime = updateTime - 30;
                    }

                    // StTimerRemainingOtpTime is written before StRemainingOtpTime, because a 0 in
                    // the second one can at once trigger RefreshStTokencode.
                    StTimerRemainingOtpTime = updateTime;
                    StRemainingOtpTime = updateTime;
                    StIsTimerChanged = false;
                    StIsTimerChanged = true;
                }
                else //we need only updated time left
                {
                    // The OTP returned by UpdateStTokencode supplies the remaining seconds, so the
                    // countdown restarts from the token's own time left.
                    Otp retrieveOtp = UpdateStTokencode();
                    StTimerRemainingOtpTime = retrieveOtp.TimeRemaining;
                    StRemainingOtpTime = retrieveOtp.TimeRemaining;
                    StIsTimerChanged = false;
                    StIsTimerChanged = true;
                }
            }
            catch (Exception)
            {
            }
        }


        public string SubmitButtonName
        {
            get { return _submitButtonName; }
            set { _submitButtonName = value; OnPropertyChanged(nameof(SubmitButtonName)); }
        }
    }
}
