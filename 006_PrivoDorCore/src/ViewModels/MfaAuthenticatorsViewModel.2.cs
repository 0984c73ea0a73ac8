/*
 * Backs the authenticator list screen with several flows. PIN handling reveals a token code,
 * checks whether the PIN is locked, counts bad PINs, and changes the PIN: it validates the
 * entries, re-protects the SDK with the new PIN, stores the new token in
 * SingletonMfaOtpAuthPinToken, and saves flags and the policy time through a short-lived database
 * client. OnViewLoaded and OnViewClosing subscribe and unsubscribe the hardware-change handler as
 * a pair. DS100 firmware upgrades are tracked through SingletonDs100FirmwareUpdateInfo, which
 * holds the device being upgraded, the baseline list of device IDs and the progress flags. Two
 * System.Timers timers drive the upgrade flow: a 60-second reboot timer can mark the upgrade as
 * failed, and a 10-second refresh timer reloads the list if the user never clicks Done.
 */
using GongSolutions.Wpf.DragDrop;
using MvvmCross.Commands;
using PrivoDor.BusinessLogic.PinMangement;
using PrivoDor.Core.Events;
using PrivoDor.Core.Lang;
using PrivoDor.Core.Models;
using PrivoDor.Core.Navigation_Parameters;
using PrivoDor.Core.Singleton_Instances;
using PrivoDor.Core.Utilities;
using PrivoDor.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using static PrivoDor.Core.Events.Ds100FirmwareUpgradeFailedMessage;
using static PrivoDor.Core.Events.Ds100FirmwareUpgradeInProcessMessage;
using static PrivoDor.Core.Events.RebootOfDs100StartedMessage;
using ModernWpf.Controls;

using System.Windows.Input;
using MvvmCross.ViewModels;
using PrivoDor.Core.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MvvmCross;
using EVREREN.SecurID;
using System.Security.Principal;
using System.Diagnostics;

#pragma warning disable 618

namespace PrivoDor.Core.ViewModels
{
    public partial class MfaAuthenticatorsViewModel :BaseViewModel<BaseMfaAuthViewModelParam>, IDropTarget,IDisposable
    {
        /// <summary>
        /// This method shows tokencode for the mfa authenticator
        /// </summary>
        private void ShowTokencodeForSingleMfa(MfaAuthenticatorModel mfaAuthenticatorModel)
        {
            // Swapping the lock and unlock visibility flags reveals the code on this card.
            // CheckAndGetNextTokencode then fetches the code, and the view refresh with
            // AmAndMfaOnlyTime updates the time shown.
            mfaAuthenticatorModel.IsTokencodeLockVisible = false;
            mfaAuthenticatorModel.IsTokencodeUnlockVisible = true;
            mfaAuthenticatorModel.CheckAndGetNextTokencode();
            this.UpdateViewWithLatestTimeAndToken(Utilities.UpdateTimerViewType.AmAndMfaOnlyTime);
        }
      
        /// <summary>
        /// This method will check if Pin is locked, it will display a message that pin is locked.
        /// </summary>
        /// <param name="pinSettings"></param>
        /// <param name="dbPinManagementModel"></param>
        /// <returns></returns>
        private bool CheckPinLocked(PinSettings pinSettings, Storage.DataAccess.Models.DbPinManagementModel dbPinManagementModel)
        {
            // Starts as false, and the catch block below is empty, so any exception raised while
            // checking or while building the dialog makes the method report an unlocked PIN.
            bool isPinLocked = false;
            using (new PrivoDorLogContext(_logger, this.GetType(), nameof(this.CheckPinLocked)))
            {
                try
                {

                    // PinSettings decides lockout from the stored bad PIN count alone. The count
                    // is raised separately by UpdatePinRetryCount, so callers should pass the
                    // model after that update.
                    if (pinSettings.IsPinLocked(dbPinManagementModel.BadPinCount))
                    {

                        // On a locked PIN the entry dialog is closed, the typed PINs are cleared
                        // and the main view is re-enabled before the titled lock dialog is shown.
                        // The true result tells the caller to stop processing the PIN.
                        PinManagementModel.IsEnterPinDialogVisible = false;
                        ClearPins();
                        IsMfaAuthenticatorViewEnabled = true;
                        var pinLocked = Resources.Pin_Delete_Error_Message;
                        DialogNavigateParameter dialogNavigateParameter = new DialogNavigateParameter() { Title = Resources.Pin_Is_Locked, Message = pinLocked, IsDialogVisible = true};
                        UpdateDialogText(dialogNavigateParameter);
                        isPinLocked = true;

                    }
                }
                catch (Exception) { }
            }
            return isPinLocked;
        }

        /// <summary>
        /// This Method will increase the Bad Pin count
        /// </summary>
        /// <param name="dbPinManagementModel"></param>
        private void UpdatePinRetryCount(Storage.DataAccess.Models.DbPinManagementModel dbPinManagementModel)
        {
            try
            {
                // A fresh database client is opened for each update and always disposed and nulled
                // in finally, so _ixbeTraClientID never outlives this call.
                this._ixbeTraClientID = new Storage.DataAccess.DataServices.SecurIDAccessClientDb();
                this._ixbeTraClientID.Initialize();

                //PIN is incorrect
                dbPinManagementModel.BadPinCount++;
                // The increment is applied to the caller's model before the save, so the same
                // object passed on to CheckPinLocked already carries the new count. For example, 2
                // becomes 3 and is written back.
                this._ixbeTraClientID.SetDbPinManagementModel(dbPinManagementModel);
            }
            catch (Exception) { }
            finally
            {
                this._ixbeTraClientID?.Dispose();
                this._ixbeTraClientID = null;
            }
        }



        /// <summary>
        /// This method will return the OtpAuthPinProtectionToken for the given pin
        /// </summary>
        /// <param name="pin"></param>
        /// <returns></returns>
        private OtpAuthPinProtectionToken GetOtpAuthProtectionToken(SecureString pin)
        {
            // The SecureString is turned into a plain string only for the SDK call that derives
            // the protection token from it.
            if (pin == null)
            {
                throw new ArgumentNullException("pin");
            }

            return MfaAuthenticator.GetOtpAuthPinProtectionToken(StringUtils.SecureStringToString(pin));
        }
        /// <summary>
        /// Method invoked when Change Pin Button is Clicked
        /// </summary>
        private void OnChangePinButtonClick()
        {
            // The main view is disabled while the change dialog is open. The enter-PIN dialog is
            // hidden so only one PIN dialog shows, and the earlier error flags are reset so a
            // stale message does not appear on opening.
            IsMfaAuthenticatorViewEnabled = false;
            PinManagementModel.CreateConfirmPinTag =Resources.EnterConfirmNewPinPlaceholder;
            PinManagementModel.IsEnterPinDialogVisible = false;
            PinManagementModel.IsChangePinDialogVisible = true;
            PinManagementModel.IsErrorOccured = false;
            PinManagementModel.ShowErrorMessage = false;
        }

        /// <summary>
        /// Method invoked when user clicks change pin on change pin screen
        /// </summary>
        private void OnSubmitChangeButtonClick()
        {
            using (PrivoDorLogContext log = new PrivoDorLogContext(_logger, this.GetType(), nameof(this.OnSubmitChangeButtonClick)))
            {
                try
                {
                    // The progress indicator covers validation and, on a valid PIN, the whole SDK
                    // and database update, because UpdateOtpProtectionInSDK runs synchronously
                    // inside this switch.
                    this.ShowProgress = true;
                    PinValidation validatePIN = new PinValidation();
                    // The old, new and confirm PINs are converted from SecureString and checked
                    // against MinimumPinLength, and the returned status selects the message below.
                    var pinValidationResponse = validatePIN.ValidateChangePin(StringUtils.SecureStringToString(PinManagementModel.OldPIN), StringUtils.SecureStringToString(PinManagementModel.ChangeNewPIN), StringUtils.SecureStringToString(PinManagementModel.ChangeConfirmPIN), MinimumPinLength);
                    // Both error flags are raised before the switch. On the ValidPin path they are
                    // lowered again only when UpdateOtpProtectionInSDK succeeds.
                    PinManagementModel.IsErrorOccured = true;
                    PinManagementModel.ShowErrorMessage = true;

                    switch (pinValidationResponse)
                    {
                        case PinValidationStatus.PinNotNumeric:
                            PinManagementModel.ErrorMessage = Resources.PinAllowOnlyNumeric;
                            log.LogError("Authenticate Tokencode PIN contain numbers");
                            break;
                        case PinValidationStatus.PinsDontMatch:
                            PinManagementModel.ErrorMessage = Resources.PinsDoNotMatch;
                            log.LogError("Authenticate Tokencode PIN's are not matching");
                            break;
                        case PinValidationStatus.PinLengthInvalid:
                            // The resource text is a format string whose placeholder is filled
                            // with MinimumPinLength, so the message follows the current policy
                            // length.
                            PinManagementModel.ErrorMessage = String.Format(Resources.PinLengthInvalid,MinimumPinLength);
                            log.LogError("Authenticate Tokencode PIN is not valid");
                            break;
                        // The three pattern statuses fall through to one shared message and one
                        // log entry.
                        case PinValidationStatus.PinRepeating:
                        case PinValidationStatus.PinConsecutive:
                        case PinValidationStatus.PinReverseConsecutive:
                            PinManagementModel.ErrorMessage = Resources.PinDoNotRepeatOrConsecutiveOrReverseConsecutive;
                            log.LogError("Authenticate Tokencode PIN is repeated or it has consecutive PIN or reverse consecutive PIN");
                            break;
                        case PinValidationStatus.ValidPin:
                            // The view is re-enabled before the SDK update. If that update fails,
                            // its catch block disables the view again and the change dialog stays
                            // open.
                            IsMfaAuthenticatorViewEnabled = true;
                            UpdateOtpProtectionInSDK();
                            break;
                    }
                    this.ShowProgress = false;
                }
                catch (Exception ex)
                {
                    log.LogError($"Caught exception: {ex.StackTrace}");
                }
            }
        }
        /// <summary>
        /// UpdateCurrentPinWithNewPin
        /// </summary>
        private void UpdateOtpProtectionInSDK()
        {
            using (PrivoDorLogContext log = new PrivoDorLogContext(_logger, this.GetType(), nameof(this.UpdateOtpProtectionInSDK)))
            {
                try
                {
                    // The SDK re-protects with the new PIN only when the old PIN matches. A
                    // mismatch comes back as an exception, and the catch block identifies it by
                    // its message text.
                    MfaAuthenticator.UpdateOtpAuthPinProtectionPin(StringUtils.SecureStringToString(PinManagementModel.OldPIN), StringUtils.SecureStringToString(PinManagementModel.ChangeNewPIN));
                    // _pin is rebuilt as a new SecureString holding the new PIN. The token derived
                    // from it then replaces the one held in SingletonMfaOtpAuthPinToken.
                    _pin = StringUtils.StringToSecureString(StringUtils.SecureStringToString(PinManagementModel.ChangeNewPIN));
                    OtpAuthPinProtectionToken otpAuthPinProtectionToken = GetOtpAuthProtectionToken(this._pin);

                    //updating to Singleton
                    SingletonMfaOtpAuthPinToken.Instance.OtpAuthPinProtectionToken = otpAuthPinProtectionToken;
                    log.LogInfo("Authenticate Tokencode PIN has been updated");
                    PinManagementModel.IsErrorOccured = false;
                    PinManagementModel.ShowErrorMessage = false;

                    //updating the ChangePinRequired flag in database to false
                    this._ixbeTraClientID = new Storage.DataAccess.DataServices.SecurIDAccessClientDb();
                    this._ixbeTraClientID.Initialize();
                    var dbPinManagementModel = this._ixbeTraClientID.GetDbPinManagementModel();
                    dbPinManagementModel.ChangePinRequired = false;
                    this._ixbeTraClientID.SetDbPinManagementModel(dbPinManagementModel);

                    //updating last policy update time to database
                    var lastUpdate = _ixbeTraClientID.GetLastPolicyUpdate();
                   var lastPolicyUpdateDBModel = new Storage.DataAccess.Models.DbUpdatePolicyModel();
                   lastPolicyUpdateDBModel.LastPolicyUpdateTime= DateTime.Now;
                   lastPolicyUpdateDBModel.UniqueId= lastUpdate.UniqueId;
                   lastPolicyUpdateDBModel.MinPinLength =lastUpdate.MinPinLength;
                   this._ixbeTraClientID.SetLastPolicyUpdateTime(lastPolicyUpdateDBModel);


                    //start displaytokencode timer
                    StartTimerForShowTokencode();
                    
                    // MfaTimeAndTokenAmOnlyTime refreshes both the time and the token for MFA
                    // entries right away, rather than waiting for the next timer tick.
                    this.UpdateViewWithLatestTimeAndToken(Utilities.UpdateTimerViewType.MfaTimeAndTokenAmOnlyTime);

                    // On success the change dialog is closed, the three change fields are cleared,
                    // and a dialog without a header reports the change.
                    PinManagementModel.IsChangePinDialogVisible = false;
              
                    ClearChangePins();
                    var pinLocked = Resources.PinChangeSuccessfull;
                    DialogNavigateParameter dialogNavigateParameter = new DialogNavigateParameter() { Message = pinLocked, IsDialogWithNoHeaderVisible = true};
                    UpdateDialogText(dialogNavigateParameter);

                }
                catch (Exception ex)
                {
                    // The exact exception message separates a wrong old PIN from other failures. A
                    // wrong old PIN shows a field-level error on the old PIN box with the general
                    // error hidden. Any other failure shows the generic change-failure message.
                    // Both paths keep the main view disabled.
                    if (ex.Message.Equals("The OtpAuthPinProtectionPin is incorrect."))
                    {
                        this.IsMfaAuthenticatorViewEnabled = false;
                        PinManagementModel.IsErrorOccured = false;
                        PinManagementModel.ShowErrorMessage = false;
                        PinManagementModel.IsOldPinErrorOccured = true;
                        PinManagementModel.OldPinError = Resources.EnteCorrectOldPin;
                    }
                    else
                    {
                        this.IsMfaAuthenticatorViewEnabled = false;
                        PinManagementModel.IsErrorOccured = true;
                        PinManagementModel.IsOldPinErrorOccured = false;
                        PinManagementModel.ShowErrorMessage = true;
                        PinManagementModel.ErrorMessage = Resources.ChangeAuthPinGenericFailureMessage;
                    }
                    log.LogError($"Caught exceptions: {ex.StackTrace}");

                }
                finally
                {
                    // The null-conditional covers failures raised before the client was created,
                    // for example in the SDK call.
                    this._ixbeTraClientID?.Dispose();
                    this._ixbeTraClientID = null;
                }
            }

        }



        /// <summary>
        /// Called when the View is about being loaded.
        /// </summary>
        public async Task OnViewLoaded()
        {
            using (PrivoDorLogContext log = new PrivoDorLogContext(this._logger,this.GetType(), "OnViewLoaded"))
            {
                // OnViewClosing removes this same handler, so each call here should be paired with
                // a close of the view.
                MfaSecurIDService.HwAuthenticatorChanged += this.OnHwAuthenticatorChanged;
                log.LogInfo("Subscribed for HwAuthenticatorChanged event.");

                // Awaiting an already completed task does not yield, so the rest of the method
                // runs on the calling thread.
                await Task.FromResult(false);

                // Progress<int> captures the synchronization context that is current when it is
                // built. Reports raised from background work therefore set Progress on the thread
                // that loaded the view.
                ProgressProvider = new Progress<int>(percent =>
                {
                    Progress = percent;
                });
            }
        }

        /// <summary>
        /// Called when the view is about to closed.
        /// </summary>
        public void OnViewClosing()
        {
            using (PrivoDorLogContext log = new PrivoDorLogContext(this._logger, this.GetType(), nameof(this.OnViewClosing)))
            {
                MfaSecurIDService.HwAuthenticatorChanged -= this.OnHwAuthenticatorChanged;
                log.LogInfo("Unsubscribed from HwAuthenticatorChanged event.");
            }
        }


        /// <summary>
        /// UpdateViewToDisableAllControlsExceptInProgress
        /// </summary>
        /// <param name="obj"></param>
        private void UpdateViewToDisableAllControlsExceptInProgress(Ds100FirmwareUpgradeInProcessMessage obj)
        {
            // Handles the in-process upgrade message by switching every card except the one being
            // upgraded into the disabled state.
            this.DisableUIControlsForAllExceptInProcess();
        }

        /// <summary>
        /// UpdateViewToEnableAllControls
        /// </summary>
        /// <param name="obj"></param>
        private void UpdateViewToEnableAllControls(Ds100FirmwareUpgradeFailedMessage obj)
        {
            // Both DS100 timers are stopped before the controls are re-enabled, so a pending
            // reboot or refresh countdown cannot change the view after the failure.
            this.StopTimerForRebootOfDs100();
            this.StopTimerForRefreshOfDs100();
            this.EnableAllUIControls();
        }

        #region UI Updation Events

        /// <summary>
        /// DisableUIControlsForAllExceptInProcess
        /// </summary>
        private void DisableUIControlsForAllExceptInProcess()
        {
            using (PrivoDorLogContext log = new PrivoDorLogContext(_logger, this.GetType(), nameof(DisableUIControlsForAllExceptInProcess)))
            {
                try
                {
                    log.LogInfo("Disabling all the Authenticators except for the DS100 Authenticator under firmware upgrade.");
                    // The view-level flag goes false first. Then each card is compared by Equals
                    // with the device being upgraded: the matching card keeps its flag true and
                    // every other card gets false. With no device recorded, only the view-level
                    // flag changes.
                    IsDs100NotPerformingFirmwareUpgrade = false;
                    MfaAuthenticatorModel mfaAuthenticatorModel = SingletonDs100FirmwareUpdateInfo.Instance.Ds100DeviceUnderFirmwareUpgrade;
                    if (mfaAuthenticatorModel != null)
                    {
                        foreach (var mfa in this.MfaAuthenticators)
                        {
                            if (!mfaAuthenticatorModel.Equals(mfa))
                                mfa.IsDs100NotPerformingFirmwareUpgrade = false;
                            else
                                mfa.IsDs100NotPerformingFirmwareUpgrade = true;
                        }
                    }
                }
                catch (Exception)
                { }
            }
        }

        /// <summary>
        /// EnableAllUIControls
        /// </summary>
        private void EnableAllUIControls()
        {
            using (PrivoDorLogContext log = new PrivoDorLogContext(_logger, this.GetType(), nameof(EnableAllUIControls)))
            {
                log.LogInfo("Enabling All Authenticators Cards after Success/Failed DS100 Firmware Upgrade.");
                // This reverses DisableUIControlsForAllExceptInProcess, setting the view-level
                // flag and every card's flag back to true.
                this.IsDs100NotPerformingFirmwareUpgrade = true;
                foreach (var mfa in this.MfaAuthenticators)
                {
                    mfa.IsDs100NotPerformingFirmwareUpgrade = true;
                }
            }
        }

        /// <summary>
        /// UpdateViewAfterDoneButtonClickedForDs100
        /// </summary>
        private void UpdateViewAfterDoneButtonClickedForDs100()
        {
            using (PrivoDorLogContext log = new PrivoDorLogContext(_logger, this.GetType(), nameof(UpdateViewAfterDoneButtonClickedForDs100)))
            {
                log.LogInfo("User has clicked Done Button after Success/Failed attempt of DS100 Firmware upgrade.");
                // The refresh timer is stopped first so its 10-second automatic reload does not
                // repeat the work the Done click does here.
                this.StopTimerForRefreshOfDs100();
                // When a device change occurred during the upgrade, the whole list is reloaded.
                // Otherwise only the upgraded card refreshes through SetProperties, and that path
                // dereferences Ds100DeviceUnderFirmwareUpgrade without a check, so it must be set.
                if (SingletonDs100FirmwareUpdateInfo.Instance.IsRefreshOfMainPageToHappen)
                {
                    log.LogInfo("Need to reload whole Authenicators List due to some event happened during DS100 Firmware Upgrade.");
                    SingletonDs100FirmwareUpdateInfo.Instance.IsRefreshOfMainPageToHappen = false;
                    this.UpdateViewAfterHwChangeEvent(true);
                }
                else
                {
                    SingletonDs100FirmwareUpdateInfo.Instance.Ds100DeviceUnderFirmwareUpgrade.SetProperties();
                }
                // The flag is cleared and the upgrade references are dropped on both paths, so the
                // next upgrade starts from a fresh baseline.
                SingletonDs100FirmwareUpdateInfo.Instance.IsRefreshOfMainPageToHappen = false;
                this.RemoveReferencesForFirmwareUpgrade();
            }
        }

        /// <summary>
        /// GetUniqueIdOfRemovedOrInsertedKey
        /// </summary>
        /// <param name="listOfCurrentKeys"></param>
        /// <returns></returns>
        private string GetUniqueIdOfRemovedOrInsertedKey(HwAuthenticator[] listOfCurrentKeys)
        {
            using (PrivoDorLogContext log = new PrivoDorLogContext(_logger, this.GetType(), nameof(this.GetUniqueIdOfRemovedOrInsertedKey)))
            {
                log.LogInfo("Checking the Unique ID of FIDO/DS100 Device which is removed or inserted during DS100 Firmware Upgrade.");
                // The baseline count is the snapshot of device IDs taken when the upgrade began,
                // or as replaced by an earlier call to this method.
                int listOfHwDevicesBeforeFirmwareUpgradeStart = SingletonDs100FirmwareUpdateInfo.Instance.ListOfHwDevicesBeforeFirmwareUpgradeStart.Count;
                log.LogInfo($"Number of Hardware devices inserted in the machine when Firmware Upgrade started: {listOfHwDevicesBeforeFirmwareUpgradeStart}");
                var UniqueEntitiesOfCurrentDevices = new List<string>();
                // Only DS100 and FIDO key authenticators add IDs. Any other hardware type in the
                // array is ignored in the comparison.
                foreach (var hwAuthenticator in listOfCurrentKeys)
                {
                    if (hwAuthenticator is DS100Authenticator)
                    {
                        var ds100Authenticator = (DS100Authenticator)hwAuthenticator;
                        UniqueEntitiesOfCurrentDevices.Add(ds100Authenticator.UniqueId);
                    }
                    else if (hwAuthenticator is FidoKeyAuthenticator)
                    {
                        var fidoAuthenticator = (FidoKeyAuthenticator)hwAuthenticator;
                        UniqueEntitiesOfCurrentDevices.Add(fidoAuthenticator.UniqueId);
                    }
                }

                List<string> hwDevicesKeysDifference;
                // The direction is chosen by count. For example, with a baseline {A,B} and a
                // current list {A,B,C}, 2 < 3 gives an insertion with difference [C] and
                // _isAnyKeyRemoved false. With a current list {A}, the baseline minus the current
                // list gives [B] and _isAnyKeyRemoved true. Equal counts take the removal branch.
                if (listOfHwDevicesBeforeFirmwareUpgradeStart < UniqueEntitiesOfCurrentDevices.Count)
                {
                    log.LogInfo("A different Key is inserted during Firmware Upgrade in progress.");
                    hwDevicesKeysDifference = UniqueEntitiesOfCurrentDevices.Except(SingletonDs100FirmwareUpdateInfo.Instance.ListOfHwDevicesBeforeFirmwareUpgradeStart).ToList();
                    _isAnyKeyRemoved = false;
                }
                else
                {
                    log.LogInfo("A different Key is Removed during Firmware Upgrade in progress.");
                    hwDevicesKeysDifference = SingletonDs100FirmwareUpdateInfo.Instance.ListOfHwDevicesBeforeFirmwareUpgradeStart.Except(UniqueEntitiesOfCurrentDevices).ToList();
                    _isAnyKeyRemoved = true;
                }
                // The baseline is replaced by the current IDs, so the next call compares against
                // this state rather than the original snapshot.
                SingletonDs100FirmwareUpdateInfo.Instance.ListOfHwDevicesBeforeFirmwareUpgradeStart = UniqueEntitiesOfCurrentDevices.ToList();
                // Only the first differing ID is returned. An empty string means no ID differed.
                if (hwDevicesKeysDifference.Count > 0)
                    return hwDevicesKeysDifference[0];
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// RebootOfDs100Started
        /// </summary>
        /// <param name="obj"></param>
        private void RebootOfDs100Started(RebootOfDs100StartedMessage obj)
        {
            // Starts the 60-second countdown and records which DS100 is rebooting. _timer_Elapsed
            // compares this ID with the device under upgrade.
            this.StartTimerForRebootOfDs100();
            this._uniqueIdOfDs100UnderReboot = obj.UniqueIdOfDs100UnderReboot;
        }

        /// <summary>
        /// StartTimerForRebootOfDs100
        /// </summary>
        private void StartTimerForRebootOfDs100()
        {
            // The interval is in milliseconds, so 60000 is 60 seconds. The handler attached here
            // detaches itself when it fires.
            _ds100RebootTimer.Interval = 60000;
            _ds100RebootTimer.Elapsed += this._timer_Elapsed;
            _ds100RebootTimer.Enabled = true;
            _ds100RebootTimer.Start();
        }

        /// <summary>
        /// TimerElapsed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // The timer is disabled and its handler detached before any work, so one start yields
            // at most one run of this logic.
            _ds100RebootTimer.Enabled = false;
            _ds100RebootTimer.Elapsed -= this._timer_Elapsed;
            _ds100RebootTimer.Stop();
            // The rest runs only if the singleton still reports a reboot in progress after 60
            // seconds. In that case every card is re-enabled whatever the device IDs are.
            if (SingletonDs100FirmwareUpdateInfo.Instance.IsFirmwareRebootInProgress)
            {
                this.EnableAllUIControls();

                // The null and empty checks come before the dereference. Only when the rebooting
                // DS100 matches the device under upgrade is its card switched to the failure
                // state, showing its current FirmwareVersion. The progress views are hidden,
                // navigation is enabled, and a list reload is scheduled through the 10-second
                // refresh timer.
                if (SingletonDs100FirmwareUpdateInfo.Instance.Ds100DeviceUnderFirmwareUpgrade != null && !string.IsNullOrEmpty(this._uniqueIdOfDs100UnderReboot) && SingletonDs100FirmwareUpdateInfo.Instance.Ds100DeviceUnderFirmwareUpgrade.DS100Authenticator.UniqueId.Equals(_uniqueIdOfDs100UnderReboot))
                {
                    SingletonDs100FirmwareUpdateInfo.Instance.IsRefreshOfMainPageToHappen = true;
                    this.StartTimerForRefreshOfDs100();
                    SingletonDs100FirmwareUpdateInfo.Instance.Ds100DeviceUnderFirmwareUpgrade.Ds100AuthenticatorModel.IsDs100UpdateNotSuccess = true;
                    SingletonDs100FirmwareUpdateInfo.Instance.Ds100DeviceUnderFirmwareUpgrade.Ds100AuthenticatorModel.UpdateFailedMessageVersionInfo = SingletonDs100FirmwareUpdateInfo.Instance.Ds100DeviceUnderFirmwareUpgrade.Ds100AuthenticatorModel.FirmwareVersion;
                    SingletonDs100FirmwareUpdateInfo.Instance.Ds100DeviceUnderFirmwareUpgrade.IsUserCancelledUpgradeOperation = false;
                    SingletonDs100FirmwareUpdateInfo.Instance.Ds100DeviceUnderFirmwareUpgrade.IsDs100WaitingForReboot = false;
                    SingletonDs100FirmwareUpdateInfo.Instance.Ds100DeviceUnderFirmwareUpgrade.Ds100AuthenticatorModel.IsDs100RebootInProgressViewVisible = false;
                    SingletonDs100FirmwareUpdateInfo.Instance.Ds100DeviceUnderFirmwareUpgrade.Ds100AuthenticatorModel.IsDs100UpdateInProgressViewVisible = false;
                    SingletonDs100FirmwareUpdateInfo.Instance.Ds100DeviceUnderFirmwareUpgrade.Ds100AuthenticatorModel.IsDs100UpdateFirmwareInitialViewVisible = false;
                    SingletonDs100FirmwareUpdateInfo.Instance.Ds100DeviceUnderFirmwareUpgrade.EnableNavigationUIAfterUpgrade();
                }
                // Both upgrade flags are cleared whether or not the IDs matched, which ends the
                // upgrade state in the singleton.
                SingletonDs100FirmwareUpdateInfo.Instance.IsFirmwareUpgradeInProgress = false;
                SingletonDs100FirmwareUpdateInfo.Instance.IsFirmwareRebootInProgress = false;
            }
        }

        /// <summary>
        /// StopTimerForRebootOfDs100
        /// </summary>
        private void StopTimerForRebootOfDs100()
        {
            // Stops the current reboot countdown so _timer_Elapsed does not run for it.
            _ds100RebootTimer.Enabled = false;
            _ds100RebootTimer.Stop();
        }
        /// <summary>
        /// StartTimerForRefreshOfDs100
        /// </summary>
        private void StartTimerForRefreshOfDs100()
        {
            // 10000 milliseconds is 10 seconds. The refresh timer reloads the list automatically
            // if the user has not clicked Done by then.
            _ds100RefreshTimer.Interval = 10000;
            _ds100RefreshTimer.Elapsed += this.ds100RefreshTimer_Elapsed;
            _ds100RefreshTimer.Enabled = true;
            _ds100RefreshTimer.Start();
        }

        /// <summary>
        /// ds100RefreshTimer_Elapsed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ds100RefreshTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            using (PrivoDorLogContext log = new PrivoDorLogContext(_logger, this.GetType(), nameof(ds100RefreshTimer_Elapsed)))
            {
                try
                {
                    // The timer is stopped first so the reload runs once. The flag check means
                    // that whichever comes first, this timer or the Done click, performs the
                    // reload, because both clear the flag.
                    _ds100RefreshTimer.Enabled = false;
                    _ds100RefreshTimer.Stop();
                    if (SingletonDs100FirmwareUpdateInfo.Instance.IsRefreshOfMainPageToHappen)
                    {
                        log.LogInfo("10 seconds timer elapsed. User not clicked Done, since it requires to updated View reloading authenticators.");
                        this.UpdateViewAfterHwChangeEvent(true);
                        SingletonDs100FirmwareUpdateInfo.Instance.IsRefreshOfMainPageToHappen = false;
                        this.RemoveReferencesForFirmwareUpgrade();
                    }
                }
                catch (Exception)
                { }
            }
        }

        /// <summary>
        /// StopTimerForRefreshOfDs100
        /// </summary>
        private void StopTimerForRefreshOfDs100()
        {
            // Detaches the handler added by StartTimerForRefreshOfDs100 as well as stopping the
            // timer. The refresh handler does not detach itself.
            _ds100RefreshTimer.Elapsed -= this.ds100RefreshTimer_Elapsed;
            _ds100RefreshTimer.Enabled = false;
            _ds100RefreshTimer.Stop();
        }

        /// <summary>
        /// RemoveReferencesForFirmwareUpgrade
        /// </summary>
        private void RemoveReferencesForFirmwareUpgrade()
        {
            // Drops the device reference, resets the baseline to an empty list, and empties
            // _idOfDs100UnderReboot. After this, the next upgrade's snapshot and comparisons start
            // fresh.
            SingletonDs100FirmwareUpdateInfo.Instance.Ds100DeviceUnderFirmwareUpgrade = null;
            SingletonDs100FirmwareUpdateInfo.Instance.ListOfHwDevicesBeforeFirmwareUpgradeStart = new List<string>();
            _idOfDs100UnderReboot = string.Empty;
        }
        #endregion
    }
}
