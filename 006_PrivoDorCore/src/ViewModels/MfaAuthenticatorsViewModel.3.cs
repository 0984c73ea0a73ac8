/*
 * Keeps the view model's list of hardware authenticators in step with the devices the SDK reports
 * whenever a key is plugged in or pulled out. OnHwAuthenticatorChanged first refreshes the shared
 * hardware-access flags on a singleton and then takes one of two paths. While a DS100 firmware
 * upgrade is running, it follows that device through removal, reboot and reinsertion. Otherwise it
 * checks whether a listed key is mid-reset, and confirms that the user removed and reinserted
 * exactly that key. Key identity is tracked by comparing SDK unique IDs with the cached
 * _listOfHardwareKeys, and _uniqueIdOfKeyRemoved carries a removed ID from one device event to the
 * next. When no reset or upgrade flow claims the event, UpdateViewAfterHwChangeEvent either
 * reloads or diffs the list, and navigates home if no device is left.
 */
using GongSolutions.Wpf.DragDrop;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using PrivoDor.Core.Events;
using PrivoDor.Core.Models;
using PrivoDor.Core.Navigation_Parameters;
using PrivoDor.Core.Services;
using PrivoDor.Core.Singleton_Instances;
using PrivoDor.Core.Utilities;
using PrivoDor.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using EVREREN.SecurID;
using static PrivoDor.Core.Lang.Resources;
using MvvmCross.Plugin.Messenger;
using System.Windows;
using System.Threading;
using PrivoDor.Core.Lang;
using System.Diagnostics;

namespace PrivoDor.Core.ViewModels
{
    public partial class MfaAuthenticatorsViewModel : BaseViewModel<BaseMfaAuthViewModelParam>, IDropTarget, IDisposable
    {
        #region Helper Methods
        /// <summary>
        /// Runs on every plug or unplug event. The order matters: the access flags are updated
        /// first because UpdateViewAfterHwChangeEvent later reads
        /// IsUnsupportedFidoServiceVersionDetected and IsAtleastOnceDeviceIsMasked to choose
        /// between a full reload and a diff. Any exception is caught at the bottom, so a failed
        /// event leaves the view as it was until the next event.
        /// </summary>
        private void OnHwAuthenticatorChanged(object sender, EventArgs e)
        {
            using var _ = new PrivoDorLogContext(_logger, GetType());
            try
            {
                _.LogInfo("Hardware device either removed or plugged in.");
                // Get the current list of connected hardware authenticators
                HwAuthenticator[] hardwareAuthenticators = MfaSecurIDService.GetAuthenticators<HwAuthenticator>();
                // The service check runs only when at least one hardware device is connected. With
                // no devices, the singleton's service and version flags keep the values from the
                // previous event.
                if (hardwareAuthenticators != null && hardwareAuthenticators.Count() > 0)
                {
                    var fidoVersion = string.Empty;
                    // fidoVersion starts empty and is filled through the out parameter. If the
                    // service reports no version, the unsupported test on the next line cannot
                    // become true.
                    SingletonIsHardwareAccessable.Instance.IsFidoManagementServiceInstalled = MfaSecurIDService.CheckIfFidoServiceInstalled(out fidoVersion);
                    SingletonIsHardwareAccessable.Instance.IsUnsupportedFidoServiceVersionDetected = SingletonIsHardwareAccessable.Instance.IsFidoManagementServiceInstalled && !string.IsNullOrEmpty(fidoVersion) && fidoVersion == "1.0.0.173";
                    if (SingletonIsHardwareAccessable.Instance.IsFidoManagementServiceInstalled)
                    {
                        if (SingletonIsHardwareAccessable.Instance.IsUnsupportedFidoServiceVersionDetected)
                        {
                            _.LogError("Unsupported EVREREN FIDO Management Service Version Detected: v" + fidoVersion);
                            // Forcing IsHardwareAccessable to false here makes the block below
                            // run. Because IsUnsupportedFidoServiceVersionDetected is now true,
                            // that block takes its else branch and also marks the device as
                            // masked.
                            SingletonIsHardwareAccessable.Instance.IsHardwareAccessable = false;
                        }
                        else
                        {
                            _.LogInfo("Supported EVREREN FIDO Management Service Version Detected: v" + fidoVersion);
                        }
                    }
                    else
                    {
                        _.LogInfo("EVREREN FIDO Management Service is NOT detected.");
                    }
                }

                // Access is re-evaluated only while it is currently off. It turns back on only if
                // a device is present, the first reported device has CanAccessHardware set, and
                // the service version is not the unsupported one. Otherwise it stays off and
                // IsAtleastOnceDeviceIsMasked is set, which later forces a full reload of the
                // list.
                if (!SingletonIsHardwareAccessable.Instance.IsHardwareAccessable)
                {
                    if (hardwareAuthenticators.Count() > 0 && hardwareAuthenticators[0].CanAccessHardware && !SingletonIsHardwareAccessable.Instance.IsUnsupportedFidoServiceVersionDetected)
                        SingletonIsHardwareAccessable.Instance.IsHardwareAccessable = true;
                    else
                    {
                        SingletonIsHardwareAccessable.Instance.IsHardwareAccessable = false;
                        SingletonIsHardwareAccessable.Instance.IsAtleastOnceDeviceIsMasked = true;
                    }
                }


                // The device count is used only for this log line. The reset checks below count
                // the array again.
                var countOfCurrentDevices = hardwareAuthenticators.Length;

                _.LogInfo($"Current Number of Devices connected: {countOfCurrentDevices}");


                // While a DS100 upgrade is in progress, every event is read as part of that
                // upgrade. The normal reset handling and view refresh are skipped entirely.
                if (SingletonDs100FirmwareUpdateInfo.Instance.IsFirmwareUpgradeInProgress)
                {
                    // The returned ID is compared with the unique ID of the device under upgrade.
                    // _isAnyKeyRemoved, read next, decides whether this event is handled as a
                    // removal or an insertion.
                    var uniqueIdOfKeyRemoveOrInserted = GetUniqueIdOfRemovedOrInsertedKey(hardwareAuthenticators);
                    _.LogInfo("Unique ID of Key Removed or Inserted during Firmware Upgrade in progress: " + uniqueIdOfKeyRemoveOrInserted);
                    //Either Upgrade is done or Upgrade has failed.
                    if (_isAnyKeyRemoved)
                    {
                        // This is a removal before the reboot phase. If the removed ID is unknown
                        // (empty) or is the upgraded device itself, the upgrade is treated as
                        // interrupted and its state is torn down. Any other key leaving only
                        // defers the main-page refresh.
                        if (!SingletonDs100FirmwareUpdateInfo.Instance.IsFirmwareRebootInProgress)
                        {
                            if (string.IsNullOrEmpty(uniqueIdOfKeyRemoveOrInserted) ||
                                uniqueIdOfKeyRemoveOrInserted.Equals(SingletonDs100FirmwareUpdateInfo.Instance.Ds100DeviceUnderFirmwareUpgrade.DS100Authenticator.UniqueId))
                            {
                                // The upgrade state is torn down in order: navigation is
                                // re-enabled, upgrade references are dropped, the in-progress flag
                                // is cleared, and the list is rebuilt.
                                _.LogError("Ds100 Device, Serial Number: " + uniqueIdOfKeyRemoveOrInserted + " is removed during Firmware Upgrade. Device may be drastically affected.");
                                //DS100 Removed. Navigation UI to be enabled.
                                SingletonDs100FirmwareUpdateInfo.Instance.Ds100DeviceUnderFirmwareUpgrade.EnableNavigationUIAfterUpgrade();
                                // Clearing IsFirmwareUpgradeInProgress after dropping the
                                // references sends later events down the normal reset/refresh
                                // path. UpdateViewAfterHwChangeEvent is called without an
                                // argument, so its default of true forces a full reload.
                                RemoveReferencesForFirmwareUpgrade();
                                SingletonDs100FirmwareUpdateInfo.Instance.IsFirmwareUpgradeInProgress = false;
                                UpdateViewAfterHwChangeEvent();
                                // The view was just rebuilt here, so no deferred main-page refresh
                                // is left pending.
                                SingletonDs100FirmwareUpdateInfo.Instance.IsRefreshOfMainPageToHappen = false;
                            }
                            else
                            {
                                // A different key was removed mid-upgrade. Only the
                                // deferred-refresh flag is set, so the upgrade screens stay as
                                // they are.
                                SingletonDs100FirmwareUpdateInfo.Instance.IsRefreshOfMainPageToHappen = true;
                            }
                        }
                        else
                        {
                            //Ds100 device was removed after firmware update was done and IDs and contents are going to get cleared.
                            if (!string.IsNullOrEmpty(uniqueIdOfKeyRemoveOrInserted) &&
                                uniqueIdOfKeyRemoveOrInserted.Equals(SingletonDs100FirmwareUpdateInfo.Instance.Ds100DeviceUnderFirmwareUpgrade.DS100Authenticator.UniqueId))
                            {
                                //DS100 Key Removed & Re-Inserted during Reboot.
                                //Device will be auto detected during Reboot, hence, nothing to do here.
                                _.LogInfo("Waiting for Reboot of DS100 to happen.");
                                // The upgraded device left during its reboot phase. The model
                                // switches to the reboot-in-progress view, and its ID is kept in
                                // _idOfDs100UnderReboot until the device returns.
                                SingletonDs100FirmwareUpdateInfo.Instance.Ds100DeviceUnderFirmwareUpgrade.IsDs100WaitingForReboot = true;
                                SingletonDs100FirmwareUpdateInfo.Instance.Ds100DeviceUnderFirmwareUpgrade.Ds100AuthenticatorModel.IsDs100RebootInProgressViewVisible = true;
                                _idOfDs100UnderReboot = uniqueIdOfKeyRemoveOrInserted;
                            }
                            else
                            {
                                // During the reboot phase, a removal of some other key only defers
                                // the main-page refresh.
                                SingletonDs100FirmwareUpdateInfo.Instance.IsRefreshOfMainPageToHappen = true;
                            }
                        }
                    }
                    else
                    {
                        //Key inserted.
                        if (uniqueIdOfKeyRemoveOrInserted.Equals(SingletonDs100FirmwareUpdateInfo.Instance.Ds100DeviceUnderFirmwareUpgrade.DS100Authenticator.UniqueId))
                        {
                            // The device under upgrade has come back, so the upgrade is complete.
                            // The progress and initial views are hidden first. Fresh SDK data is
                            // then read for the new firmware version, and only after that is
                            // success shown and the in-progress flag cleared.
                            SingletonDs100FirmwareUpdateInfo.Instance.Ds100DeviceUnderFirmwareUpgrade.Ds100AuthenticatorModel.IsDs100UpdateInProgressViewVisible = false;
                            SingletonDs100FirmwareUpdateInfo.Instance.Ds100DeviceUnderFirmwareUpgrade.Ds100AuthenticatorModel.IsDs100UpdateFirmwareInitialViewVisible = false;
                            _.LogInfo("Reboot is completed, Firmware Upgrade is completed");
                            // The device re-enumerates after a reboot, so the model's
                            // authenticator is replaced with the fresh SDK object. The new
                            // FwVersion is read from that object.
                            UpdateFirmwareVersionofDs100Model(SingletonDs100FirmwareUpdateInfo.Instance.Ds100DeviceUnderFirmwareUpgrade,
                                SingletonDs100FirmwareUpdateInfo.Instance.Ds100DeviceUnderFirmwareUpgrade.DS100Authenticator.UniqueId);
                            SingletonDs100FirmwareUpdateInfo.Instance.Ds100DeviceUnderFirmwareUpgrade.Ds100AuthenticatorModel.IsDs100RebootInProgressViewVisible = false;
                            SingletonDs100FirmwareUpdateInfo.Instance.Ds100DeviceUnderFirmwareUpgrade.Ds100AuthenticatorModel.IsDs100UpdateProgressSuccess = true;
                            // Once this flag is cleared, later events go through the reset and
                            // refresh path instead of the upgrade path.
                            SingletonDs100FirmwareUpdateInfo.Instance.IsFirmwareUpgradeInProgress = false;
                            EnableAllUIControls();
                            SingletonDs100FirmwareUpdateInfo.Instance.Ds100DeviceUnderFirmwareUpgrade.EnableNavigationUIAfterUpgrade();
                            // The reboot wait timer is stopped before the refresh timer starts, so
                            // the two never run together for this device.
                            StopTimerForRebootOfDs100();
                            StartTimerForRefreshOfDs100();
                            // The cancel and reboot-wait flags are reset so the same model can
                            // start a later upgrade from a clean state.
                            SingletonDs100FirmwareUpdateInfo.Instance.Ds100DeviceUnderFirmwareUpgrade.IsUserCancelledUpgradeOperation = false;
                            SingletonDs100FirmwareUpdateInfo.Instance.Ds100DeviceUnderFirmwareUpgrade.IsDs100WaitingForReboot = false;
                            if (SingletonDs100FirmwareUpdateInfo.Instance.IsUserClosedAppDuringUpgrade)
                            {
                                //App was closed by the user during upgrade, so close it now that reboot is done.
                                _.LogInfo("Since user closed App during Upgrade, will wait for 2 seconds and close app after Reboot.");
                                // The process sleeps for 2000 ms and then ends with exit code 0.
                                // Nothing after Environment.Exit runs, including the remaining UI
                                // updates for this event.
                                Thread.Sleep(2000);
                                Environment.Exit(0);
                            }
                        }
                        else
                        {
                            // A different key was inserted during the upgrade. Only the
                            // deferred-refresh flag is set.
                            SingletonDs100FirmwareUpdateInfo.Instance.IsRefreshOfMainPageToHappen = true;
                        }
                    }
                }
                else
                {
                    // This flag becomes true only while a valid reset removal or reinsertion is
                    // under way. In that case the method returns before refreshing the view, so
                    // the reset dialogs are not disturbed.
                    bool isAnyDeviceRemovedAfterTakingUpAReset = false;

                    // Every branch inside the loop ends in break or return, so at most one item
                    // that is both FIDO-visible and performing a reset is handled per event.
                    if (MfaAuthenticators != null)
                    {
                        foreach (var item in MfaAuthenticators)
                        {
                            //Check if any Reset is happening.
                            if (item.IsFidoAuthenticatorVisible && item.PerformingReset)
                            {
                                // The current count is compared with the stored
                                // originalCountOfDevices. With an original of 3 devices: 4 means
                                // an extra key was inserted (cancel), 1 means more than one key
                                // was pulled (below 3 - 1 = 2, cancel), 2 means the expected
                                // single removal, and 3 means the key is back.
                                var countOfDevicesAfterDs100UpdateCheckupdate = hardwareAuthenticators.Count();
                                if (countOfDevicesAfterDs100UpdateCheckupdate > originalCountOfDevices)
                                {
                                    //During Reset an extra device is added, this is a problem so cancelling current Reset.
                                    countOfDevicesInReset = 0;
                                    // Every cancellation follows the same pattern. It zeroes
                                    // countOfDevicesInReset, clears PerformingReset, stops the
                                    // reset timer, sets isResetFailed and shows the error dialog.
                                    // After the break, isResetFailed = true reaches
                                    // UpdateViewAfterHwChangeEvent, which forces a full reload.
                                    isAnyDeviceRemovedAfterTakingUpAReset = false;
                                    item.PerformingReset = false;
                                    item.StopResetTimer();
                                    _.LogError($"During Reset of {item.FidoAuthenticatorModel.HardwareKeyName} a new Fido/Onyx Key is inserted. Hence cancelling Reset Operation.");
                                    isResetFailed = true;
                                    DisplayResetErrorDialog();
                                    break;
                                }
                                else if (countOfDevicesAfterDs100UpdateCheckupdate < (originalCountOfDevices - 1))
                                {
                                    //During Reset apart from current Fido key some other Fido Key is also taken out.
                                    countOfDevicesInReset = 0;
                                    // The count dropped by two or more, so a second key was also
                                    // removed. The reset is cancelled with the same steps as an
                                    // insertion.
                                    isAnyDeviceRemovedAfterTakingUpAReset = false;
                                    item.PerformingReset = false;
                                    item.StopResetTimer();
                                    _.LogError($"During Reset of {item.FidoAuthenticatorModel.HardwareKeyName} an extra Fido/Onyx is removed. Hence cancelling Reset Operation.");
                                    isResetFailed = true;
                                    DisplayResetErrorDialog();
                                    break;
                                }
                                else
                                {
                                    // From here on the count matches either the original or the
                                    // original minus one. The flag is set early so that every
                                    // success branch below skips the final view refresh.
                                    _.LogInfo("Performing reset on " + item.FidoAuthenticatorModel.HardwareKeyName);
                                    isAnyDeviceRemovedAfterTakingUpAReset = true;
                                    // Without a readable unique ID, the removal cannot be matched
                                    // to this key. The remove/reinsert step is therefore counted
                                    // as done and the user goes straight to the touch prompt.
                                    if (!item.IsDS100Token &&
                                        string.IsNullOrEmpty(item.FidoKeyAuthenticator.UniqueId))
                                    {
                                        //If not able to find out UniqueId so directly going ahead with Reset.
                                        _.LogError("Not able to find out UniqueId so directly going ahead with Reset.");
                                        countOfDevicesInReset = 0;
                                        item.IsRemoveReinsertSuccess = true;
                                        item.FidoAuthenticatorModel.IsRemoveReinsertDialogVisible = false;
                                        item.PerformingReset = false;
                                        item.FidoAuthenticatorModel.IsTouchKeyDialogVisible = true;
                                        // FIDO keys get the touch instruction, while DS100 tokens
                                        // in the next branch get the press-button text. Both are
                                        // formatted with the key's display name.
                                        item.FidoAuthenticatorModel.ResetKeyMessageContent = string.Format(Resources.FidoResetInstructionForTouch, item.FidoAuthenticatorModel.HardwareKeyName);
                                        // OnUserConfirmationForReset moves the reset to its next
                                        // stage. isAnyDeviceRemovedAfterTakingUpAReset is still
                                        // true after the break, so the method returns without
                                        // rebuilding the list.
                                        item.OnUserConfirmationForReset();
                                        isResetFailed = false;
                                        break;
                                    }
                                    else if (item.IsDS100Token && string.IsNullOrEmpty(item.DS100Authenticator.UniqueId))
                                    {
                                        //If not able to find out UniqueId so directly going ahead with Reset.
                                        _.LogError("Not able to find out UniqueId so directly going ahead with Reset.");
                                        countOfDevicesInReset = 0;
                                        item.IsRemoveReinsertSuccess = true;
                                        item.FidoAuthenticatorModel.IsRemoveReinsertDialogVisible = false;
                                        item.PerformingReset = false;
                                        item.FidoAuthenticatorModel.IsTouchKeyDialogVisible = true;
                                        item.FidoAuthenticatorModel.ResetKeyMessageContent = string.Format(Resources.OnyxPressButtonText, item.FidoAuthenticatorModel.HardwareKeyName);
                                        item.OnUserConfirmationForReset();
                                        isResetFailed = false;
                                        break;
                                    }
                                    else if (originalCountOfDevices == countOfDevicesAfterDs100UpdateCheckupdate)
                                    {
                                        //User has inserted back same device.
                                        //Need to check if key inserted back after Reset is same as the one removed.
                                        if (!CheckIfInsertedKeyIsSameAsOneRemoved(_uniqueIdOfKeyRemoved))
                                        {
                                            //User removed some other device and inserted the current one
                                            //So cancelling the operation
                                            countOfDevicesInReset = 0;
                                            _.LogError("During Reset of " + item.FidoAuthenticatorModel.HardwareKeyName + ", user reinserted some other Fido Key instead of the one in Reset Process. Hence cancelling Reset Operation.");
                                            isAnyDeviceRemovedAfterTakingUpAReset = false;
                                            item.PerformingReset = false;
                                            item.StopResetTimer();
                                            isResetFailed = true;
                                            DisplayResetErrorDialog();
                                            break;
                                        }
                                        // The same key is back. The remove/reinsert dialog is
                                        // replaced with the touch or press prompt that matches the
                                        // key type, and the reset continues.
                                        countOfDevicesInReset = 0;
                                        item.IsRemoveReinsertSuccess = true;
                                        item.FidoAuthenticatorModel.IsRemoveReinsertDialogVisible = false;
                                        item.PerformingReset = false;
                                        item.FidoAuthenticatorModel.IsTouchKeyDialogVisible = true;
                                        if (item.IsDS100Token)
                                        {
                                            item.FidoAuthenticatorModel.ResetKeyMessageContent = string.Format(Resources.OnyxPressButtonText, item.FidoAuthenticatorModel.HardwareKeyName);
                                        }
                                        else
                                        {
                                            item.FidoAuthenticatorModel.ResetKeyMessageContent = string.Format(Resources.FidoResetInstructionForTouch, item.FidoAuthenticatorModel.HardwareKeyName);
                                        }
                                        item.OnUserConfirmationForReset();
                                        isResetFailed = false;
                                    }
                                    else
                                    {
                                        //The other scenario, is when the device is removed, and we need to find unique id
                                        //and which device is removed.
                                        _.LogInfo("Checking of Unique Key Removed.");
                                        // The count is the original minus one, so exactly one key
                                        // should be gone. DetermineRemovedKeyInfo works out which
                                        // ID disappeared and stores it in _uniqueIdOfKeyRemoved
                                        // for the reinsertion check on a later event.
                                        var retStatus = DetermineRemovedKeyInfo();
                                        if (!retStatus)
                                        {
                                            countOfDevicesInReset = 0;
                                            isAnyDeviceRemovedAfterTakingUpAReset = false;
                                            item.PerformingReset = false;
                                            item.StopResetTimer();
                                            isResetFailed = true;
                                            DisplayResetErrorDialog();
                                            break;
                                        }
                                        // The removed ID must be this item's own ID, whether it is
                                        // a FIDO key or a DS100 token. If it matches, the method
                                        // returns immediately and leaves the view untouched until
                                        // the key is inserted back.
                                        if (!item.IsDS100Token)
                                        {
                                            if (item.FidoKeyAuthenticator.UniqueId != _uniqueIdOfKeyRemoved)
                                            {
                                                countOfDevicesInReset = 0;
                                                _.LogError("During Reset of " + item.FidoAuthenticatorModel.HardwareKeyName + ", user removed some other Fido Key instead of the one in Reset Process. Hence cancelling Reset Operation.");
                                                isAnyDeviceRemovedAfterTakingUpAReset = false;
                                                item.PerformingReset = false;
                                                item.StopResetTimer();
                                                isResetFailed = true;
                                                DisplayResetErrorDialog();
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            if (item.DS100Authenticator.UniqueId != _uniqueIdOfKeyRemoved)
                                            {
                                                countOfDevicesInReset = 0;
                                                _.LogError("During Reset of " + item.FidoAuthenticatorModel.HardwareKeyName + ", user removed some other Fido Key instead of the one in Reset Process. Hence cancelling Reset Operation.");
                                                isAnyDeviceRemovedAfterTakingUpAReset = false;
                                                item.PerformingReset = false;
                                                item.StopResetTimer();
                                                isResetFailed = true;
                                                DisplayResetErrorDialog();
                                                break;
                                            }
                                        }

                                        //At this point the device removed is same as the one in reset,
                                        //so wait for it to be inserted back.
                                        return;
                                    }
                                }
                            }
                        }
                    }

                    // The reset flow owns this event, so the list is not reloaded while the user
                    // is in the middle of removing or reinserting the key.
                    if (isAnyDeviceRemovedAfterTakingUpAReset == true)
                    {
                        return;
                    }

                    // After a cancelled reset, isResetFailed is true and the list is reloaded in
                    // full. Otherwise only the inserted and removed keys are applied as a diff.
                    UpdateViewAfterHwChangeEvent(isResetFailed);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Builds the unique IDs of the DS100 and FIDO devices that are present now and subtracts
        /// them from the cached _listOfHardwareKeys. It succeeds only when exactly one ID is
        /// missing. For example, cached {A,B,C} against present {A,C} leaves {B}. B is then stored
        /// in _uniqueIdOfKeyRemoved and its storage entry is deleted. If no ID or two or more IDs
        /// are missing, the method returns false and the caller cancels the reset. Any exception
        /// also returns false.
        /// </summary>
        private bool DetermineRemovedKeyInfo()
        {
            using var _ = new PrivoDorLogContext(_logger, GetType());
            try
            {
                List<string> listOfDevicesPresent = new List<string>();
                var authenticators = MfaSecurIDService.GetAuthenticators();
                try
                {
                    foreach (var authenticator in authenticators)
                    {
                        if (authenticator is DS100Authenticator ds100)
                        {
                            listOfDevicesPresent.Add((ds100).UniqueId);
                        }
                        if (authenticator is FidoKeyAuthenticator fidoKeyAuthenticator)
                        {
                            listOfDevicesPresent.Add((fidoKeyAuthenticator).UniqueId);
                        }
                    }

                    // Except works as a set difference, so a repeated ID in either list counts
                    // only once.
                    var removedKey = _listOfHardwareKeys.Except(listOfDevicesPresent).ToList();
                    if (removedKey.Count != 1)
                    {
                        _.LogError("More than one Key is removed. Hence cancelling Reset Operation.");
                        return false;
                    }
                    else
                    {
                        _uniqueIdOfKeyRemoved = removedKey[0];
                        _.LogInfo("Key Removed with Unique ID: " + _uniqueIdOfKeyRemoved);
                        // The storage entry of the removed key is deleted as soon as the removal
                        // is confirmed, before the key is reinserted.
                        DeleteEntryFromTheStorage(_uniqueIdOfKeyRemoved);
                    }

                }
                catch (Exception ex)
                {
                    return false;
                }
                finally
                {
                    // Both collections are passed to DisposeIfDisposable in the finally block, so
                    // this runs on success, on a failed count and on an exception.
                    listOfDevicesPresent.DisposeIfDisposable();
                    authenticators.DisposeIfDisposable();
                }
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Applies a two-way diff between the cached IDs and the IDs present now. For example,
        /// cached {A,B} against present {B,C} loads C into the view and removes A's model and
        /// storage entry. When several keys changed, only the first inserted ID and the first
        /// removed ID are handled here. A LoadingAuthCompletedMessage is published only when a key
        /// was removed.
        /// </summary>
        private void DetermineIfKeyIsInsertedOrRemovedAndUpdateView()
        {
            using var _ = new PrivoDorLogContext(_logger, GetType());
            try
            {
                List<string> listOfDevicesPresent = new List<string>();
                var authenticators = MfaSecurIDService.GetAuthenticators();
                try
                {
                    foreach (var authenticator in authenticators)
                    {
                        if (authenticator is DS100Authenticator ds100)
                        {
                            listOfDevicesPresent.Add((ds100).UniqueId);

                        }
                        if (authenticator is FidoKeyAuthenticator fidoKeyAuthenticator)
                        {
                            listOfDevicesPresent.Add((fidoKeyAuthenticator).UniqueId);
                        }
                    }

                    var insertedKey = new List<string>();
                    // Present minus cached gives the keys that are new since the cache was last
                    // taken.
                    insertedKey = listOfDevicesPresent.Except(_listOfHardwareKeys).ToList();
                    if (insertedKey != null && insertedKey.Count > 0)
                    {
                        _.LogInfo("A new Hardware device is inserted, hence adding it to view.");
                        DS100Authenticator ds100DeviceUnderUpgrade = null;
                        FidoKeyAuthenticator fidoKeyAuthenticator = null;
                        var ds100Update = false;
                        var fidoUpdate = false;

                        // This second pass finds the authenticator object behind insertedKey[0].
                        // Its type decides which loader runs, and the two flags keep the branches
                        // exclusive.
                        foreach (var authenticator in authenticators)
                        {
                            if (authenticator is DS100Authenticator ds100)
                            {
                                if (insertedKey[0].Equals(ds100.UniqueId))
                                {
                                    ds100DeviceUnderUpgrade = ds100;
                                    ds100Update = true;
                                    fidoUpdate = false;
                                    break;
                                }
                            }
                            if (authenticator is FidoKeyAuthenticator fido)
                            {
                                if (insertedKey[0].Equals(fido.UniqueId))
                                {
                                    fidoKeyAuthenticator = fido;
                                    ds100Update = false;
                                    fidoUpdate = true;
                                    break;
                                }
                            }
                        }
                        if (ds100Update)
                        {
                            // The true argument is passed to both loaders for a single inserted
                            // device, in contrast to the full reload in
                            // UpdateViewAfterHwChangeEvent, which passes false.
                            LoadDS100Authenticator(ds100DeviceUnderUpgrade, true);
                        }
                        if (fidoUpdate)
                        {
                            LoadFidoAuthenticator(fidoKeyAuthenticator, true);
                        }
                    }

                    var removedKey = new List<string>();
                    // Cached minus present gives the keys that have left since the cache was last
                    // taken.
                    removedKey = _listOfHardwareKeys.Except(listOfDevicesPresent).ToList();
                    if (removedKey != null && removedKey.Count > 0)
                    {
                        _.LogInfo("Hardware key with UniqueID " + removedKey[0] + " is removed, hence Removing it from the view.");

                        foreach (var modelItem in MfaAuthenticators)
                        {
                            // The null checks are needed because a model carries either a
                            // DS100Authenticator or a FidoKeyAuthenticator.
                            if ((modelItem.DS100Authenticator != null) && modelItem.DS100Authenticator.UniqueId.Equals(removedKey[0]))
                            {
                                _.LogInfo("Found the Model matching Removed Key, hence removing it.");
                                // The loop breaks right after Remove, so MfaAuthenticators is
                                // never enumerated again after being changed. Only one model is
                                // removed per event.
                                MfaAuthenticators.Remove(modelItem);
                                DeleteEntryFromTheStorage(removedKey[0]);
                                break;
                            }
                            else if ((modelItem.FidoKeyAuthenticator != null) && modelItem.FidoKeyAuthenticator.UniqueId.Equals(removedKey[0]))
                            {
                                _.LogInfo("Found the Model matching Removed Key, hence removing it.");
                                MfaAuthenticators.Remove(modelItem);
                                DeleteEntryFromTheStorage(removedKey[0]);
                                break;
                            }
                        }
                        // Subscribers are told that loading is done once the removed model is
                        // gone.
                        var message = new LoadingAuthCompletedMessage(this);
                        _messenger.Publish(message);
                    }

                    // Update the authenticators in our local list as well
                    GetListOfAuthenticatorsFromSDK();
                }
                catch (Exception ex)
                {
                }
                finally
                {
                    listOfDevicesPresent.DisposeIfDisposable();
                    authenticators.DisposeIfDisposable();
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Searches a fresh list of DS100 devices for the given unique ID. The first match replaces
        /// the model's authenticator and is read for FwVersion, which is written to both the
        /// success-message field and the displayed firmware version. If no device matches, or
        /// reading the profile throws, the model keeps its old values.
        /// </summary>
        private void UpdateFirmwareVersionofDs100Model(MfaAuthenticatorModel ds100DeviceUnderFirmwareUpgrade, string uniqueId)
        {
            using var _ = new PrivoDorLogContext(_logger, GetType());
            try
            {
                var authenticators = MfaSecurIDService.GetAuthenticators<DS100Authenticator>();
                foreach (var authenticator in authenticators)
                {
                    if (authenticator.UniqueId.Equals(uniqueId))
                    {
                        ds100DeviceUnderFirmwareUpgrade.DS100Authenticator = authenticator;
                        ds100DeviceUnderFirmwareUpgrade.Ds100AuthenticatorModel.UpdateSuccessMessageVersionInfo = authenticator.GetDeviceProfile().FwVersion;
                        ds100DeviceUnderFirmwareUpgrade.Ds100AuthenticatorModel.FirmwareVersion = ds100DeviceUnderFirmwareUpgrade.Ds100AuthenticatorModel.UpdateSuccessMessageVersionInfo;
                        _.LogInfo("Firmware version after upgrade " + ds100DeviceUnderFirmwareUpgrade.Ds100AuthenticatorModel.UpdateSuccessMessageVersionInfo);
                        break;
                    }
                }

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Shows the reset failure dialog. Setting the OK-focus flag to true and straight back to
        /// false leaves it false between calls, so the next failure again changes it from false to
        /// true.
        /// </summary>
        private void DisplayResetErrorDialog()
        {
            FidoResetManageModel.IsResetFidoError = true;
            FidoResetManageModel.IsOkButtonFocusResetFailed = true;
            FidoResetManageModel.IsOkButtonFocusResetFailed = false;
        }

        /// <summary>
        /// Clears isResetFailed first, so a cancelled reset forces only one full reload. When
        /// devices exist, the whole list is reloaded if a reset failed, the service version is
        /// unsupported or a device was masked; otherwise only the inserted and removed keys are
        /// applied. The default of true means callers that pass no argument always get a full
        /// reload.
        /// </summary>
        private void UpdateViewAfterHwChangeEvent(bool IsResetErrorOccured = true)
        {
            using var _ = new PrivoDorLogContext(_logger, GetType());
            isResetFailed = false;
            if (CheckIfAuthenticatorAvailable())
            {
                _.LogInfo("Authenticators are found so re-load them.");
                IsGeneratedAfterHwChangeEvent = true;
                if (IsResetErrorOccured || SingletonIsHardwareAccessable.Instance.IsUnsupportedFidoServiceVersionDetected || SingletonIsHardwareAccessable.Instance.IsAtleastOnceDeviceIsMasked)
                {
                    LoadAuthenticators(false);
                    // The masked flag is consumed by this reload. Later events fall back to the
                    // cheaper diff unless the flag is set again.
                    SingletonIsHardwareAccessable.Instance.IsAtleastOnceDeviceIsMasked = false;
                    var message = new LoadingAuthCompletedMessage(this);
                    _messenger.Publish(message);
                }
                else
                {
                    DetermineIfKeyIsInsertedOrRemovedAndUpdateView();
                }
            }
            else
            {
                _.LogInfo("No Devices are found so clear the view.");
                // With no devices reported, every model is dropped from the list.
                MfaAuthenticators.Clear();
            }

            // Check one more time before redirecting that the number of
            // devices is truly 0
            if (MfaSecurIDService.GetAuthenticators().Length == 0 && !_isTokenImportStillProcessing)
            {
                _.LogInfo("There is not a single authenticator available to display so navigationg to HomeView");
                NavigationService.Navigate<HomeViewModel>();
            }
        }
        /// <summary>
        /// Reports whether the SDK currently lists at least one authenticator of any type.
        /// </summary>
        private bool CheckIfAuthenticatorAvailable()
        {
            return MfaSecurIDService.GetAuthenticators().Length != 0 ? true : false;
        }

        /// <summary>
        /// Scans the authenticators present now for a DS100 or FIDO key whose unique ID equals the
        /// given one. It returns true on the first match. It returns false if nothing matches or if
        /// reading or comparing an ID throws. For example, if B was removed and then put back, an
        /// ID of B is found and the result is true.
        /// </summary>
        private bool CheckIfInsertedKeyIsSameAsOneRemoved(string uniqueIdOfRemovedKey)
        {
            var authenticators = MfaSecurIDService.GetAuthenticators();
            foreach (var authenticator in authenticators)
            {
                string uniqueId = string.Empty;
                try
                {
                    if (authenticator is DS100Authenticator ds100)
                    {
                        // Other authenticator types skip both branches and are never matched,
                        // since uniqueId is not set for them.
                        uniqueId = ((DS100Authenticator)authenticator).UniqueId;
                    }
                    else if (authenticator is FidoKeyAuthenticator fidoKeyAuthenticator)
                    {
                        uniqueId = ((FidoKeyAuthenticator)authenticator).UniqueId;
                    }

                    if (uniqueId.Equals(uniqueIdOfRemovedKey))
                    {
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    return false;
                }
            }
            return false;
        }
        #endregion
    }
}
