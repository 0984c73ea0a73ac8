/*
 * Shows one panel at a time on the authenticator management page by setting many boolean flags on
 * FidoAuthenticatorModel and Ds100AuthenticatorModel, and runs the PIN set, PIN change and reset
 * operations through HwFidoKeyAuthMethod. Almost every navigation helper first sets
 * SingletonAppLaunchInfo's page context to Ds100Page, then hides the panels being left and shows
 * the one being entered. PIN state moves in one direction: UpdatePinRetries reads the retry count
 * from the key into PinRetries and IsKeyResetRequired, and CheckPinStatus calls it and turns those
 * values into status labels and button states. The OTP, FIDO info and firmware helpers also empty
 * the firmware file fields and reset the shared SingletonDs100FirmwareUpdateInfo, so upgrade
 * bookkeeping does not carry from one panel to the next.
 */
using MvvmCross.Plugin.Messenger;
using EVREREN.SecurID;
using EVREREN.SecurID.Hardware;
using PrivoDor.Core.Lang;
using PrivoDor.Core.Singleton_Instances;
using PrivoDor.Core.Utilities;
using PrivoDor.Logging;
using System;
using System.Windows.Controls;

namespace PrivoDor.Core.Models
{
    public partial class MfaAuthenticatorModel : System.ComponentModel.INotifyPropertyChanged, IDisposable
    {
        #region HelperMethods
        /// <summary>
        /// Opens the change-PIN editor and hides the info, PIN status and reset panels. It also
        /// clears IsChangeFidoPinSuccessful, which ChangeFidoPin may have left set from an earlier
        /// attempt.
        /// </summary>
        private void GotoEditChangeFidoPinPanel()
        {
            SingletonAppLaunchInfo.Instance.CurrentPageContext = CurrentPageContext.Ds100Page;
            FidoAuthenticatorModel.ChangeFidoPinManageVisible = true;
            FidoAuthenticatorModel.IsFidoInformationVisible = false;
            FidoAuthenticatorModel.IsChangeFidoPinSuccessful = false;
            FidoAuthenticatorModel.IsPinManagementVisible = false;
            FidoAuthenticatorModel.IsFidoPinNotSetVisible = false;
            FidoAuthenticatorModel.IsFidoPinSetVisible = false;
            FidoAuthenticatorModel.IsResetPanelVisibleForFido2 = false;
            FidoAuthenticatorModel.IsPinNotSupportedToken = false;
            // IsBackOrCloseBtnClickedForSetPin is raised by the two GoBack PIN helpers. Setting
            // focus to false first makes the later true a real change even when it was already
            // true, so a binding that reacts to changes fires again.
            if(IsBackOrCloseBtnClickedForSetPin){
                IsPwdFocused = false;
                IsPwdFocused = true;
            }
            // Only the watermarks are restored here. The PIN values themselves are emptied by
            // ClearFidoPinManagement on the back paths, not by this method.
            FidoAuthenticatorModel.ShowFidoCurrentPinWatermark = true;
            FidoAuthenticatorModel.ShowFidoNewPinWatermark = true;
            FidoAuthenticatorModel.ShowFidoConfirmNewPinWatermark = true;
        }

        /// <summary>
        /// Opens the reset editor with the cancel button enabled and the info, PIN and reset-entry
        /// panels hidden. The key reset itself is made in OnUserConfirmationForReset, not here.
        /// </summary>
        private void GotoEditResetKeyPanel()
        {
            SingletonAppLaunchInfo.Instance.CurrentPageContext = CurrentPageContext.Ds100Page;
            FidoAuthenticatorModel.ResetEditViewVisible = true;
            FidoAuthenticatorModel.IsCancelBtnEnabled = true;
            FidoAuthenticatorModel.IsFidoInformationVisible = false;
            FidoAuthenticatorModel.IsPinManagementVisible = false;
            FidoAuthenticatorModel.IsFidoPinNotSetVisible = false;
            FidoAuthenticatorModel.IsFidoPinSetVisible = false;
            FidoAuthenticatorModel.IsResetPanelVisibleForFido2 = false;
            FidoAuthenticatorModel.IsPinNotSupportedToken = false;
        }

        /// <summary>
        /// Switches to the OTP management panel. It disposes the current cancellation token,
        /// rebuilds the credential list from GetListOfHwOtpAuthMethods, shows the OTP panel on both
        /// models and hides the FIDO and firmware views. Any exception is logged with its stack
        /// trace and passed to UpdateUIWhenExceptionOccured.
        /// </summary>
        private void ChangeVisibilityOfManageOtp()
        {
            using (var loggingHelper = new PrivoDorLogContext(_logger, this.GetType(), "ChangeVisibilityOfManageOtp"))
            {
                try
                {
                    SingletonAppLaunchInfo.Instance.CurrentPageContext = CurrentPageContext.Ds100Page;
                    DisposeCancellationToken();
                    // The list is rebuilt on each entry rather than reused from an earlier visit.
                    UpdateDs100CredentialsList(GetListOfHwOtpAuthMethods());
                    // Both models keep their own copy of the panel flags. The chained assignment
                    // keeps the two copies in step.
                    Ds100AuthenticatorModel.IsOtpManagementVisible = FidoAuthenticatorModel.IsOtpManagementVisible = true;
                    Ds100AuthenticatorModel.IsDs100ListViewEnabled = true;
                    // No credential starts selected, and the change-PIN button starts disabled to
                    // match.
                    Ds100AuthenticatorModel.IsDs100CredentialSelected = false;
                    Ds100AuthenticatorModel.IsDs100ChangePinBtnEnabled = false;
                    Ds100AuthenticatorModel.IsManageFirmwareVisible = FidoAuthenticatorModel.IsManageFirmwareVisible = false;
                    FidoAuthenticatorModel.IsFidoInfoVisible = false;
                    FidoAuthenticatorModel.IsFidoInformationVisible = false;
                    FidoAuthenticatorModel.IsEditSetFidoPinPanelVisible = false;
                    FidoAuthenticatorModel.ChangeFidoPinManageVisible = false;
                    FidoAuthenticatorModel.ResetEditViewVisible = false;
                    FidoAuthenticatorModel.IsCancelBtnEnabled = false;
                    FidoAuthenticatorModel.IsFidoPinNotSetVisible = false;
                    FidoAuthenticatorModel.IsFidoPinSetVisible = false;
                    FidoAuthenticatorModel.IsResetPanelVisibleForFido2 = false;
                    FidoAuthenticatorModel.IsPinNotSupportedToken = false;
                    // The firmware file fields are emptied so a file picked on the firmware panel
                    // is gone when that panel is opened again.
                    Ds100AuthenticatorModel.Ds100UpdateFileDisplayName = string.Empty;
                    Ds100AuthenticatorModel.Ds100UpdateFilePathEnteredByUser = string.Empty;
                    Ds100AuthenticatorModel.IsUserAbleToEditDs100UpdateFilePath = true;
                    Ds100AuthenticatorModel.IsUserBrowsedDs100UpdateFile = false;
                    Ds100AuthenticatorModel.IsDs100UpdateFirmwareInitialViewVisible = false;
                    Ds100AuthenticatorModel.IsDs100UpdateInProgressViewVisible = false;
                    Ds100AuthenticatorModel.IsDs100UpdateProgressSuccess = false;
                    Ds100AuthenticatorModel.IsDs100UpdateNotSuccess = false;
                    Ds100AuthenticatorModel.IsDs100UpdateCancelled = false;
                    Ds100AuthenticatorModel.IsDs100RebootInProgressViewVisible = false;
                    // A new empty list replaces the stored device list and the in-progress flag is
                    // cleared, so leaving for this panel drops any upgrade state held in the
                    // shared singleton.
                    SingletonDs100FirmwareUpdateInfo.Instance.ListOfHwDevicesBeforeFirmwareUpgradeStart = new System.Collections.Generic.List<string>();
                    SingletonDs100FirmwareUpdateInfo.Instance.IsFirmwareUpgradeInProgress = false;
                }
                catch (Exception ex)
                {
                    // Only the stack trace is written to the log, not the exception message.
                    loggingHelper.LogError("Exception occured: " + ex.StackTrace);
                    UpdateUIWhenExceptionOccured();
                }
            }
        }

        /// <summary>
        /// Switches to the FIDO information panel. The PIN inputs are cleared before CheckPinStatus
        /// refreshes the retry count and status labels. The firmware state is reset as on the OTP
        /// path, and the reset panel or the not-supported notice is then chosen from
        /// FidoKeyInfo.SupportsPin.
        /// </summary>
        private void ChangeVisibilityOfFidoInfo()
        {
            SingletonAppLaunchInfo.Instance.CurrentPageContext = CurrentPageContext.Ds100Page;
            DisposeCancellationToken();
            ClearFidoPinManagement();
            FidoAuthenticatorModel.IsFidoInfoVisible = true;
            Ds100AuthenticatorModel.IsOtpManagementVisible = FidoAuthenticatorModel.IsOtpManagementVisible = false;
            FidoAuthenticatorModel.IsFidoInformationVisible = true;
            // CheckPinStatus runs before the branch below. The flags UpdatePinRetries writes
            // inside it are then overwritten by that branch.
            CheckPinStatus();
            FidoAuthenticatorModel.IsEditSetFidoPinPanelVisible = false;
            FidoAuthenticatorModel.ResetEditViewVisible = false;
            Ds100AuthenticatorModel.Ds100UpdateFileDisplayName = string.Empty;
            Ds100AuthenticatorModel.Ds100UpdateFilePathEnteredByUser = string.Empty;
            Ds100AuthenticatorModel.IsUserAbleToEditDs100UpdateFilePath = true;
            Ds100AuthenticatorModel.IsUserBrowsedDs100UpdateFile = false;
            Ds100AuthenticatorModel.IsManageFirmwareVisible = FidoAuthenticatorModel.IsManageFirmwareVisible = false;
            Ds100AuthenticatorModel.IsDs100UpdateFirmwareInitialViewVisible = false;
            Ds100AuthenticatorModel.IsDs100UpdateInProgressViewVisible = false;
            Ds100AuthenticatorModel.IsDs100UpdateProgressSuccess = false;
            Ds100AuthenticatorModel.IsDs100UpdateNotSuccess = false;
            Ds100AuthenticatorModel.IsDs100UpdateCancelled = false;
            Ds100AuthenticatorModel.IsDs100RebootInProgressViewVisible = false;
            SingletonDs100FirmwareUpdateInfo.Instance.ListOfHwDevicesBeforeFirmwareUpgradeStart = new System.Collections.Generic.List<string>();
            SingletonDs100FirmwareUpdateInfo.Instance.IsFirmwareUpgradeInProgress = false;
            // A null FidoKeyInfo falls to the else branch, so the token is shown as not supporting
            // a PIN and the reset panel stays hidden.
            if (FidoKeyInfo != null && FidoKeyInfo.SupportsPin)
            {
                FidoAuthenticatorModel.IsResetPanelVisibleForFido2 = true;
                FidoAuthenticatorModel.IsPinNotSupportedToken = false;
            }
            else
            {
                FidoAuthenticatorModel.IsResetPanelVisibleForFido2 = false;
                FidoAuthenticatorModel.IsPinNotSupportedToken = true;
            }
        }

        /// <summary>
        /// Returns from the set-PIN editor to the FIDO info panel. The PIN inputs are wiped, the
        /// set-PIN result flag is cleared and the status is re-read. It raises
        /// IsBackOrCloseBtnClickedForSetPin, so the next GotoEditChangeFidoPinPanel toggles
        /// password focus.
        /// </summary>
        private void GoBackToFidoPinPanel()
        {
            SingletonAppLaunchInfo.Instance.CurrentPageContext = CurrentPageContext.Ds100Page;
            ClearFidoPinManagement();
            FidoAuthenticatorModel.IsFidoInformationVisible = true;
            FidoAuthenticatorModel.IsEditSetFidoPinPanelVisible = false;
            FidoAuthenticatorModel.IsSetFidoPinSuccessful = false;
            CheckPinStatus();
            // Exactly one of the two button rows is shown, picked by IsDS100Token. The same choice
            // is repeated in the other two GoBack helpers.
            if (IsDS100Token)
            {
                FidoAuthenticatorModel.IsDS100ButtonViewVisible = true;
                FidoAuthenticatorModel.IsNonDS100ButtonViewVisible = false;
            }
            else
            {
                FidoAuthenticatorModel.IsDS100ButtonViewVisible = false;
                FidoAuthenticatorModel.IsNonDS100ButtonViewVisible = true;
            }
            FidoAuthenticatorModel.IsPinManagementVisible = false;
			IsBackOrCloseBtnClickedForSetPin = true;
        }

        /// <summary>
        /// Returns from the change-PIN editor. Unlike the set-PIN path, it also clears
        /// IsPinAuthOrKeyBlocked and the inline error that ChangeFidoPin's error handling sets, so
        /// the next visit starts without the blocked dialog or error area.
        /// </summary>
        private void GoBackToFidoChangePinPanel()
        {
            SingletonAppLaunchInfo.Instance.CurrentPageContext = CurrentPageContext.Ds100Page;
            FidoAuthenticatorModel.IsPinAuthOrKeyBlocked = false;
            FidoAuthenticatorModel.IsFidoInformationVisible = true;
            FidoAuthenticatorModel.ChangeFidoPinManageVisible = false;
            FidoAuthenticatorModel.IsChangeFidoPinSuccessful = false;
            // This is cleared before CheckPinStatus, so the refreshed status labels are shown
            // without the error area of the failed attempt.
            FidoAuthenticatorModel.ErrorIsVisibleInChangePin = false;
            ClearFidoPinManagement();
            CheckPinStatus();
            if (IsDS100Token)
            {
                FidoAuthenticatorModel.IsDS100ButtonViewVisible = true;
                FidoAuthenticatorModel.IsNonDS100ButtonViewVisible = false;
            }
            else
            {
                FidoAuthenticatorModel.IsDS100ButtonViewVisible = false;
                FidoAuthenticatorModel.IsNonDS100ButtonViewVisible = true;
            }
            FidoAuthenticatorModel.IsPinManagementVisible = false;
			IsBackOrCloseBtnClickedForSetPin = true;
        }

        /// <summary>
        /// Leaves the reset editor. It closes the remove/reinsert and touch dialogs, stops the
        /// timer and re-enables the reset button, which undoes the state PollForReinsertOfKey set
        /// up.
        /// </summary>
        private void GoBackToFidoFromReset()
        {
            SingletonAppLaunchInfo.Instance.CurrentPageContext = CurrentPageContext.Ds100Page;
            FidoAuthenticatorModel.IsFidoInformationVisible = true;
            FidoAuthenticatorModel.IsResetSuccessful = false;
            FidoAuthenticatorModel.ResetEditViewVisible = false;
            FidoAuthenticatorModel.IsCancelBtnEnabled = false;
            FidoAuthenticatorModel.IsResetKeyEnabled = true;
            FidoAuthenticatorModel.IsRemoveReinsertDialogVisible = false;
            FidoAuthenticatorModel.IsTouchKeyDialogVisible = false;
            // Stops the timer that PollForReinsertOfKey started.
            StopResetTimer();
            CheckPinStatus();
            // This is set after CheckPinStatus, so it overrides the false that UpdatePinRetries
            // writes when FidoKeyInfo reports no PIN support.
            FidoAuthenticatorModel.IsResetPanelVisibleForFido2 = true;
            if (IsDS100Token)
            {
                FidoAuthenticatorModel.IsDS100ButtonViewVisible = true;
                FidoAuthenticatorModel.IsNonDS100ButtonViewVisible = false;
            }
            else
            {
                FidoAuthenticatorModel.IsDS100ButtonViewVisible = false;
                FidoAuthenticatorModel.IsNonDS100ButtonViewVisible = true;
            }
            FidoAuthenticatorModel.IsPinManagementVisible = false;
        }
        /// <summary>
        /// Shows the firmware panel at its initial view. The progress, success, failure, cancel and
        /// reboot views are turned off, and the OTP and FIDO views are hidden. The OTP list is
        /// disabled, and the file fields and shared upgrade state are reset so each visit starts
        /// with no file chosen.
        /// </summary>
        private void ShowFirmwareManagementPanel()
        {
            SingletonAppLaunchInfo.Instance.CurrentPageContext = CurrentPageContext.Ds100Page;
            Ds100AuthenticatorModel.IsManageFirmwareVisible = FidoAuthenticatorModel.IsManageFirmwareVisible = true;
            Ds100AuthenticatorModel.IsDs100UpdateFirmwareInitialViewVisible = true;
            Ds100AuthenticatorModel.IsDs100UpdateInProgressViewVisible = false;
            Ds100AuthenticatorModel.IsDs100UpdateProgressSuccess = false;
            Ds100AuthenticatorModel.IsDs100UpdateNotSuccess = false;
            Ds100AuthenticatorModel.IsDs100UpdateCancelled = false;
            Ds100AuthenticatorModel.IsDs100RebootInProgressViewVisible = false;
            FidoAuthenticatorModel.IsFidoInfoVisible = false;
            Ds100AuthenticatorModel.IsOtpManagementVisible = FidoAuthenticatorModel.IsOtpManagementVisible = false;
            Ds100AuthenticatorModel.IsDs100CredentialSelected = false;
            Ds100AuthenticatorModel.IsDs100ChangePinBtnEnabled = false;
            FidoAuthenticatorModel.IsFidoInfoVisible = false;
            FidoAuthenticatorModel.IsFidoInformationVisible = false;
            FidoAuthenticatorModel.IsEditSetFidoPinPanelVisible = false;
            FidoAuthenticatorModel.ChangeFidoPinManageVisible = false;
            FidoAuthenticatorModel.ResetEditViewVisible = false;
            FidoAuthenticatorModel.IsCancelBtnEnabled = false;
            FidoAuthenticatorModel.IsFidoPinNotSetVisible = false;
            FidoAuthenticatorModel.IsFidoPinSetVisible = false;
            FidoAuthenticatorModel.IsResetPanelVisibleForFido2 = false;
            FidoAuthenticatorModel.IsPinNotSupportedToken = false;
            Ds100AuthenticatorModel.IsDs100ListViewEnabled = false;
            Ds100AuthenticatorModel.Ds100UpdateFileDisplayName = string.Empty;
            Ds100AuthenticatorModel.Ds100UpdateFilePathEnteredByUser = string.Empty;
            Ds100AuthenticatorModel.IsUserAbleToEditDs100UpdateFilePath = true;
            Ds100AuthenticatorModel.IsUserBrowsedDs100UpdateFile = false;
            SingletonDs100FirmwareUpdateInfo.Instance.ListOfHwDevicesBeforeFirmwareUpgradeStart = new System.Collections.Generic.List<string>();
            SingletonDs100FirmwareUpdateInfo.Instance.IsFirmwareUpgradeInProgress = false;
        }

        /// <summary>
        /// Closes the reset result and returns to the FIDO info panel, taking the same steps
        /// whether the reset succeeded or failed. It stops the timer, re-enables the reset button
        /// and re-reads the PIN status, because the retry count and the set or not-set state must
        /// be read again after a reset attempt.
        /// </summary>
        private void FidoResetSuccessOrNot()
        {
            StopResetTimer();
            FidoAuthenticatorModel.IsResetKeyEnabled = true;
            FidoAuthenticatorModel.IsFidoInformationVisible = true;
            FidoAuthenticatorModel.IsResetSuccessful = false;
            FidoAuthenticatorModel.ResetEditViewVisible = false;
            FidoAuthenticatorModel.IsCancelBtnEnabled = false;
            CheckPinStatus();
            FidoAuthenticatorModel.IsPinManagementVisible = false;
        }

        /// <summary>
        /// Begins the reset flow. The reset button is disabled and PerformingReset is raised before
        /// the remove-and-reinsert prompt appears, with the key name filled into the message.
        /// OnUserConfirmationForReset lowers PerformingReset in its finally block. The button is
        /// re-enabled by that method's FidoException path, by FidoResetSuccessOrNot or by
        /// GoBackToFidoFromReset.
        /// </summary>
        private void PollForReinsertOfKey()
        {
            FidoAuthenticatorModel.IsResetKeyEnabled = false;
            StartTimerForReset();
            PerformingReset = true;
            FidoAuthenticatorModel.IsRemoveReinsertDialogVisible = true;
            FidoAuthenticatorModel.ResetKeyMessageContent = string.Format(Resources.FidoRemoveReinsert, FidoAuthenticatorModel.HardwareKeyName);
        }

        /// <summary>
        /// Replaces all five PIN inputs, for both the set and change editors, with new
        /// SecureStrings built from an empty string, so no PIN typed earlier carries into the next
        /// panel.
        /// </summary>
        private void ClearFidoPinManagement()
        {
            FidoAuthenticatorModel.EnterFidoSetPIN = StringUtils.StringToSecureString(string.Empty);
            FidoAuthenticatorModel.ConfirmFidoSetPIN = StringUtils.StringToSecureString(string.Empty);
            FidoAuthenticatorModel.ChangeFidoCurrentPin = StringUtils.StringToSecureString(string.Empty);
            FidoAuthenticatorModel.ChangeFidoNewPin = StringUtils.StringToSecureString(string.Empty);
            FidoAuthenticatorModel.ChangeFidoConfirmNewPin = StringUtils.StringToSecureString(string.Empty);
        }

        /// <summary>
        /// Writes a new PIN to the key from EnterFidoSetPIN. Both success and FidoException raise
        /// IsSetFidoPinSuccessful and fill the dialog title, button and content; only the text
        /// differs between them. Any other exception is logged and passed to
        /// UpdateUIWhenExceptionOccured.
        /// </summary>
        private void SetFidoPin()
        {
            using (var loggingHelper = new PrivoDorLogContext(_logger, this.GetType(), "SetFidoPin"))
            {
                SingletonAppLaunchInfo.Instance.CurrentPageContext = CurrentPageContext.Ds100Page;
                FidoAuthenticatorModel.ErrorIsVisibleInSetPin = false;
                // The retry count is refreshed before the key call so the PIN-support flags match
                // the key in the slot.
                UpdatePinRetries();
                // Result and IsError are cleared before the key call, so a message from an earlier
                // operation is not left showing.
                Result = string.Empty;
                IsError = false;
                try
                {
                    // ConfirmFidoSetPIN is not read in this method. Any check that the two entries
                    // match has to happen before SetFidoPin is called.
                    HwFidoKeyAuthMethod.SetPin(StringUtils.SecureStringToString(FidoAuthenticatorModel.EnterFidoSetPIN));
                    // CheckPinStatus re-reads the key, so the status moves from the not-set row to
                    // the set row with its retry count.
                    CheckPinStatus();
                    FidoAuthenticatorModel.IsSetFidoPinSuccessful = true;
                    FidoAuthenticatorModel.DialogTitleForSetPin = Resources.Success_Dialog_Header;
                    FidoAuthenticatorModel.DialogBtnTextForSetPin = Resources.OK_Btn_Text;
                    FidoAuthenticatorModel.DialogContentForSetPin = Resources.FidoPinCreateSuccessDialogText;
                    // Setting the flag to false first makes the true a real change, so the OK
                    // button can take focus again even if the flag was already true.
                    FidoAuthenticatorModel.IsOkButtonFocus = false;
                    FidoAuthenticatorModel.IsOkButtonFocus = true;
                    UpdatePinRetries();
                }
                catch (FidoException fe)
                {
                    loggingHelper.LogError( "Exception Occured: " +fe.StackTrace);
                    FidoAuthenticatorModel.IsSetFidoPinSuccessful = true;
                    FidoAuthenticatorModel.DialogTitleForSetPin = Resources.FidoSetPinErrorDialogHeader;
                    FidoAuthenticatorModel.DialogBtnTextForSetPin = Resources.OK_Btn_Text;
                    FidoAuthenticatorModel.DialogContentForSetPin = Resources.FidoSetPinErrorDialogContent;
                    FidoAuthenticatorModel.IsOkButtonFocus = false;
                    FidoAuthenticatorModel.IsOkButtonFocus = true;
                    UpdatePinRetries();
                }
                catch (Exception e)
                {
                    loggingHelper.LogError( "Exception Occured: " + e.StackTrace);
                    UpdateUIWhenExceptionOccured();
                }
            }
        }
			

        /// <summary>
        /// Changes the PIN from ChangeFidoCurrentPin to ChangeFidoNewPin; ChangeFidoConfirmNewPin
        /// is not read here. On success it refreshes the status and fills the success dialog. On a
        /// FidoException it keeps the change-PIN editor open with the error area on and chooses its
        /// reaction by error code.
        /// </summary>
        private void ChangeFidoPin()
        {
            using (var loggingHelper = new PrivoDorLogContext(_logger, this.GetType(), "ChangeFidoPin"))
            {
                SingletonAppLaunchInfo.Instance.CurrentPageContext = CurrentPageContext.Ds100Page;
                FidoAuthenticatorModel.ErrorIsVisibleInChangePin = false;
                Result = string.Empty;
                IsError = false;
                try
                {
                    HwFidoKeyAuthMethod.ChangePin(StringUtils.SecureStringToString(FidoAuthenticatorModel.ChangeFidoCurrentPin), StringUtils.SecureStringToString(FidoAuthenticatorModel.ChangeFidoNewPin));
                    CheckPinStatus();
                    FidoAuthenticatorModel.IsChangeFidoPinSuccessful = true;
                    FidoAuthenticatorModel.DialogTitleForChangePin = Resources.Success_Dialog_Header;
                    FidoAuthenticatorModel.DialogBtnTextForChangePin = Resources.OK_Btn_Text;
                    FidoAuthenticatorModel.DialogContentForChangePin = Resources.FidoPinChangeSuccessDialogText;
                    FidoAuthenticatorModel.IsOkButtonFocus = false;
                    FidoAuthenticatorModel.IsOkButtonFocus = true;
                }
                catch (FidoException fe)
                {
                    FidoAuthenticatorModel.IsFidoInformationVisible = false;
                    FidoAuthenticatorModel.ChangeFidoPinManageVisible = true;
                    FidoAuthenticatorModel.ErrorIsVisibleInChangePin = true;
                    // PinRetries is refreshed before the switch, so case 49 formats the count the
                    // key reports after this failed attempt.
                    UpdatePinRetries();
                    switch (fe.ErrorCode)
                    {
                        // Codes 50 and 52 both raise IsPinAuthOrKeyBlocked and empty the inline
                        // error text. They differ only in which key-named message fills the
                        // dialog. GoBackToFidoChangePinPanel clears the flag again.
                        case 50:
                            FidoAuthenticatorModel.ErrorTextInChangePin = "";
                            FidoAuthenticatorModel.IsPinAuthOrKeyBlocked = true;
                            FidoAuthenticatorModel.DialogTitleForChangePin = Resources.ChangeFidoPinErrorHeading;
                            FidoAuthenticatorModel.DialogBtnTextForChangePin = Resources.OK_Btn_Text;
                            FidoAuthenticatorModel.DialogContentForChangePin = string.Format(Resources.FidoPinBlockedResetMessage, FidoAuthenticatorModel.HardwareKeyName);
                            FidoAuthenticatorModel.IsOkButtonFocus = false;
                            FidoAuthenticatorModel.IsOkButtonFocus = true;
                            break;
                        case 52:
                            FidoAuthenticatorModel.ErrorTextInChangePin = "";
                            FidoAuthenticatorModel.IsPinAuthOrKeyBlocked = true;
                            FidoAuthenticatorModel.DialogTitleForChangePin = Resources.ChangeFidoPinErrorHeading;
                            FidoAuthenticatorModel.DialogBtnTextForChangePin = Resources.OK_Btn_Text;
                            FidoAuthenticatorModel.DialogContentForChangePin = string.Format(Resources.FidoPinAuthLockedMessage, FidoAuthenticatorModel.HardwareKeyName);
                            FidoAuthenticatorModel.IsOkButtonFocus = false;
                            FidoAuthenticatorModel.IsOkButtonFocus = true;
                            break;
                        // Code 49 opens no dialog. It enables the tooltip on the current-PIN box,
                        // so a PinRetries value of "5" gives the incorrect-PIN text with 5
                        // formatted into it.
                        case 49:
                            FidoAuthenticatorModel.IsFidoCurrentPinErrorToolTipEnabled = true;
                            FidoAuthenticatorModel.FidoCurrentPinErrorToolTipText = string.Format(Resources.FidoIncorrectCurrentPinErrorText, PinRetries);
                            break;
                        // Any other code reuses IsChangeFidoPinSuccessful, the same flag the
                        // success path sets, to show a generic error dialog.
                        default:
                            FidoAuthenticatorModel.IsChangeFidoPinSuccessful = true;
                            FidoAuthenticatorModel.DialogTitleForChangePin = Resources.ChangeFidoPinErrorHeading;
                            FidoAuthenticatorModel.DialogBtnTextForChangePin = Resources.OK_Btn_Text;
                            FidoAuthenticatorModel.DialogContentForChangePin = Resources.ChangeFIdoPinErrorContent;
                            FidoAuthenticatorModel.IsOkButtonFocus = false;
                            FidoAuthenticatorModel.IsOkButtonFocus = true;
                            break;
                    }
                }
                catch (Exception e)
                {
                    loggingHelper.LogError("Exception Occured: " + e.StackTrace);
                    UpdateUIWhenExceptionOccured();
                }
            }
        }

        /// <summary>
        /// Public entry that resets the key after the user confirms. It hides the confirm dialog,
        /// calls Reset and re-reads PinRetries, then fills a success or error dialog. The
        /// FidoException path also stops the timer and re-enables the reset button. Any other
        /// exception is passed to UpdateUIWhenExceptionOccured.
        /// </summary>
        public void OnUserConfirmationForReset()
        {
            using (var loggingHelper = new PrivoDorLogContext(_logger, this.GetType(), "OnUserConfirmationForReset"))
            {
                SingletonAppLaunchInfo.Instance.CurrentPageContext = CurrentPageContext.Ds100Page;
                IsResetDialogVisible = false;
                IsError = false;
                try
                {
                    HwFidoKeyAuthMethod.Reset();
                    // The success path leaves the timer running. FidoResetSuccessOrNot and
                    // GoBackToFidoFromReset both stop it.
                    UpdatePinRetries();
                    FidoAuthenticatorModel.IsResetSuccessful = true;
                    FidoAuthenticatorModel.IsTouchKeyDialogVisible = false;
                    FidoAuthenticatorModel.DialogTitleForReset = Resources.Success_Dialog_Header;
                    FidoAuthenticatorModel.DialogBtnTextForReset = Resources.OK_Btn_Text;
                    FidoAuthenticatorModel.DialogContentForReset = Resources.FidoResetSuccessDialogText;
                }
                catch (FidoException fe)
                {
                    loggingHelper.LogError("FIDO Exception Occured: " + fe.StackTrace);
                    UpdatePinRetries();
                    StopResetTimer();
                    FidoAuthenticatorModel.IsResetKeyEnabled = true;
                    FidoAuthenticatorModel.IsTouchKeyDialogVisible = false;
                    FidoAuthenticatorModel.IsResetSuccessful = true;
                    FidoAuthenticatorModel.DialogTitleForReset = Resources.ErrorDialogHeader;
                    FidoAuthenticatorModel.DialogBtnTextForReset = Resources.OK_Btn_Text;
                    FidoAuthenticatorModel.DialogContentForReset = Resources.FidoResetUnsuccessDialogText;
                }
                catch (Exception e)
                {
                    loggingHelper.LogError("FIDO Exception Occured: " + e.StackTrace);
                    UpdateUIWhenExceptionOccured();
                }
                finally
                {
                    // Runs on every outcome, so PerformingReset never stays raised after this
                    // method returns or throws.
                    PerformingReset = false;
                }
            }
        }

        /// <summary>
        /// Refreshes PinRetries and turns it into the PIN status labels and button states. Tokens
        /// marked as not supporting a PIN return right after the refresh and leave every label
        /// unchanged. A failure inside the try leaves the flags already written in place.
        /// </summary>
        private void CheckPinStatus()
        {
            try
            {
                UpdatePinRetries();
                if (FidoAuthenticatorModel.IsPinNotSupportedToken)
                {
                    return;
                }
                // A value of null or "PIN not set" selects the not-set row. For example, "8" takes
                // the else branch and shows the set row with 8 formatted into its message.
                if (PinRetries == null || PinRetries.Equals("PIN not set"))
                {
                    FidoAuthenticatorModel.IsFidoPinNotSetVisible = true;
                    FidoAuthenticatorModel.IsFidoPinSetVisible = false;
                    FidoAuthenticatorModel.FidoPinNotSetTextInManage = Resources.OnyxFidoPinLabel + " :";
                    FidoAuthenticatorModel.FidoPinNotSetTextInManageValue = Resources.FidoPinStatusNotSet;
                }
                else
                {
                    FidoAuthenticatorModel.IsFidoPinSetVisible = true;
                    FidoAuthenticatorModel.IsFidoPinNotSetVisible = false;
                    FidoAuthenticatorModel.FidoPinSetTextInManage = Resources.OnyxFidoPinLabel + " :";
                    FidoAuthenticatorModel.FidoPinSetTextInManageValue = string.Format(Resources.FidoPinStatusSetDetailedMessage, PinRetries);
                }
                // This is checked after the set or not-set choice. A count of 0 becomes "0", which
                // picks the set row above; this block then rewrites its label to end in Blocked,
                // empties both value labels and disables change-PIN.
                if (IsKeyResetRequired)
                {
                    FidoAuthenticatorModel.FidoPinSetTextInManage = Resources.OnyxFidoPinLabel + " :" + "Blocked";
                    FidoAuthenticatorModel.FidoPinNotSetTextInManage = Resources.OnyxFidoPinLabel + " :";
                    FidoAuthenticatorModel.FidoPinNotSetTextInManageValue = "";
                    FidoAuthenticatorModel.FidoPinSetTextInManageValue = "";
                    FidoAuthenticatorModel.IsChangePinBtnEnabled = false;
                    FidoAuthenticatorModel.IsFidoKeyBlockedStatusVisible = true;
                    FidoAuthenticatorModel.IsFidoKeyNotBlockedStatusVisible = false;
                }
                else
                {
                    FidoAuthenticatorModel.IsChangePinBtnEnabled = true;
                    FidoAuthenticatorModel.IsFidoKeyBlockedStatusVisible = false;
                    FidoAuthenticatorModel.IsFidoKeyNotBlockedStatusVisible = true;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads the retry count from the key into PinRetries and sets IsKeyResetRequired when the
        /// count is 0. When FidoKeyInfo reports no PIN support, it skips the key query, hides the
        /// PIN and reset panels and returns early. That early return leaves PinRetries and
        /// IsKeyResetRequired unchanged and skips UpdatePinStatusInView.
        /// </summary>
        private void UpdatePinRetries()
        {
            try
            {
                if (FidoKeyInfo != null && FidoKeyInfo.SupportsPin == false)
                {
                    FidoAuthenticatorModel.IsPinNotSupportedToken = true;
                    FidoAuthenticatorModel.IsPinManagementVisible = false;
                    FidoAuthenticatorModel.IsResetPanelVisibleForFido2 = false;
                    FidoAuthenticatorModel.IsFidoPinSetVisible = false;
                    FidoAuthenticatorModel.IsFidoPinNotSetVisible = false;
                    return;
                }
                // This is cleared before the query, so if GetPinRetries throws it stays false
                // instead of keeping an earlier true.
                IsKeyResetRequired = false;
                var pinRetries = HwFidoKeyAuthMethod.GetPinRetries();
                if (pinRetries == 0)
                {
                    IsKeyResetRequired = true;
                }
                FidoAuthenticatorModel.IsPinNotSupportedToken = false;
                FidoAuthenticatorModel.IsResetPanelVisibleForFido2 = true;
                // For example, a count of 3 is stored as "3", which CheckPinStatus formats into
                // the set-row message.
                PinRetries = pinRetries.ToString();
            }
            catch (FidoException fe)
            {
                // Error code 53 stores the text "PIN not set", which CheckPinStatus compares
                // against, and keeps the reset panel available. Any other failure leaves
                // PinRetries null, which CheckPinStatus also shows as not set.
                if (fe.ErrorCode == 53)
                {
                    PinRetries = "PIN not set";
                    FidoAuthenticatorModel.IsPinNotSupportedToken = false;
                    FidoAuthenticatorModel.IsResetPanelVisibleForFido2 = true;

                }
                else
                {
                    PinRetries = null;
                }
            }
            catch (Exception)
            {
                PinRetries = null;
            }
			// Reached after a successful read and after either caught failure, with PinRetries
			// holding the count, "PIN not set" or null. Only the no-PIN-support return skips it.
			UpdatePinStatusInView();
        }
        #endregion
    }
}
