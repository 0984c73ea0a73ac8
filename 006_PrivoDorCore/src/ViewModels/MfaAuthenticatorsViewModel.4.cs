/*
 * Handles hardware-key error messages and push-notification challenges for the authenticator list
 * view model. A hardware error either removes the affected card and its storage entry, or switches
 * every key card to its info view. CheckAndLoadNotificationsIfAny takes one pending notification
 * per call. It either loads it through LoadPushNotification, which selects its card, starts a
 * one-second timer and stores the challenge parameter in SingletonToastNotificationManageInfo, or
 * cancels it once its time is used up. The Approve, Deny and Biometric commands read that stored
 * parameter and answer through RespondToAuthChallange. Approve and Deny then reset the shared
 * flags, look for the next notification and publish LoadingAuthCompletedMessage.
 */
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using EVREREN.SecurID;
using PrivoDor.Core.Events;
using static PrivoDor.Core.Events.StepUpEvent;
using PrivoDor.Core.Lang;
using PrivoDor.Core.Models;
using PrivoDor.Core.Navigation_Parameters;
using PrivoDor.Core.Services;
using PrivoDor.Core.Singleton_Instances;
using PrivoDor.Core.Utilities;
using PrivoDor.Logging;
using PrivoDor.Storage.DataAccess;
using PrivoDor.Storage.DataAccess.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using Timer = System.Timers.Timer;

namespace PrivoDor.Core.ViewModels
{
    public partial class MfaAuthenticatorsViewModel : BaseViewModel<BaseMfaAuthViewModelParam>, GongSolutions.Wpf.DragDrop.IDropTarget, IDisposable
    {
        #region MFA Authenticator Events

        /// <summary>
        /// Handles a failure reported for one hardware key. It finds the card whose DS100 or
        /// non-DS100 authenticator has the message's unique id, shows the error dialog with a
        /// device label, deletes the stored entry and removes the card. When no card matches,
        /// nothing changes.
        /// </summary>
        private void UpdateViewOfAuthenticatorsAfterException(ExceptionOccuredDuringFidoAccessMessage obj)
        {
            using (PrivoDorLogContext logger = new PrivoDorLogContext(_logger, this.GetType(), nameof(UpdateViewOfAuthenticatorsAfterException)))
            {
                // At most one card is handled, because each matching branch returns right after
                // removing the card.
                foreach (var vMfaAuthenticator in MfaAuthenticators)
                {
                    // DS100 cards compare against DS100Authenticator and other hardware cards
                    // against FidoKeyAuthenticator, so the same id is checked against whichever
                    // object that card type carries.
                    if (vMfaAuthenticator.IsDS100Token && vMfaAuthenticator.DS100Authenticator.UniqueId.Equals(obj.UniqueIdOfFidoDevice))
                    {

                        // The dialog model is created on first use and reused afterwards, so a
                        // later error overwrites the text and command of an earlier one.
                        if (ErrorDuringFidoOrDs100ManagementModel == null)
                        {
                            ErrorDuringFidoOrDs100ManagementModel = new ErrorDuringFidoOrDs100ManagementModel();
                        }
                        ErrorDuringFidoOrDs100ManagementModel.ErrorDuringFidoOrDs100ManageDialogVisible = true;
                        ErrorDuringFidoOrDs100ManagementModel.ErrorDuringFidoOrDs100ManageDialogTextPartA = string.Format(Resources.ErrorDuringFidoManageText, "DS100");
                        ErrorDuringFidoOrDs100ManagementModel.ErrorDuringFidoOrDs100ManageDialogOkayBtnCommand = new MvxCommand(CloseFidoManageErrorDialog);
                        logger.LogError("Removing the Authenticator with Unique ID :" + obj.UniqueIdOfFidoDevice + " from the View, due to an Exception during FIDO/DS100 Management.");
                        // The stored entry is deleted before the card leaves the list, so the
                        // removed key does not come back when the list is rebuilt from storage.
                        DeleteEntryFromTheStorage(obj.UniqueIdOfFidoDevice);
                        MfaAuthenticators.Remove(vMfaAuthenticator);
                        logger.LogError("Removed the DS100 with UniqueID: " + obj.UniqueIdOfFidoDevice + " from the list view.");
                        // Returning here is required: removing from MfaAuthenticators inside the
                        // foreach would make the next iteration throw, because the collection
                        // changed during enumeration.
                        return;
                    }
                    else if (vMfaAuthenticator.IsNonDS100Token && vMfaAuthenticator.FidoKeyAuthenticator.UniqueId.Equals(obj.UniqueIdOfFidoDevice))
                    {
                        if (ErrorDuringFidoOrDs100ManagementModel == null)
                        {
                            ErrorDuringFidoOrDs100ManagementModel = new ErrorDuringFidoOrDs100ManagementModel();
                        }
                        ErrorDuringFidoOrDs100ManagementModel.ErrorDuringFidoOrDs100ManageDialogVisible = true;
                        // The label placed in the message depends on IsYubicoDevice; every other
                        // non-DS100 key gets the generic security-key label.
                        if (vMfaAuthenticator.FidoKeyAuthenticator.IsYubicoDevice)
                        {
                            ErrorDuringFidoOrDs100ManagementModel.ErrorDuringFidoOrDs100ManageDialogTextPartA = string.Format(Resources.ErrorDuringFidoManageText, "YubiKey");
                        }
                        else
                        {
                            ErrorDuringFidoOrDs100ManagementModel.ErrorDuringFidoOrDs100ManageDialogTextPartA = string.Format(Resources.ErrorDuringFidoManageText, "FIDO Security Key");
                        }

                        ErrorDuringFidoOrDs100ManagementModel.ErrorDuringFidoOrDs100ManageDialogOkayBtnCommand = new MvxCommand(CloseFidoManageErrorDialog);
                        logger.LogError("Removing the Authenticator with Unique ID :" + obj.UniqueIdOfFidoDevice + " from the View, due to an Exception during FIDO/DS100 Management.");
                        // The same order as the DS100 branch: the storage entry goes first, then
                        // the card is removed, then the method returns to leave the loop.
                        DeleteEntryFromTheStorage(obj.UniqueIdOfFidoDevice);
                        MfaAuthenticators.Remove(vMfaAuthenticator);
                        logger.LogError("Removed the FIDO device with UniqueID: " + obj.UniqueIdOfFidoDevice + " from the list view.");
                        return;
                    }
                }

            }
        }

        /// <summary>
        /// Okay-button command of the hardware error dialog. It hides the dialog and leaves the
        /// view when the error path has removed the last card.
        /// </summary>
        private void CloseFidoManageErrorDialog()
        {
            using (PrivoDorLogContext logger = new PrivoDorLogContext(_logger, this.GetType(), nameof(CloseFidoManageErrorDialog)))
            {

                if (ErrorDuringFidoOrDs100ManagementModel != null)
                {
                    ErrorDuringFidoOrDs100ManagementModel.ErrorDuringFidoOrDs100ManageDialogVisible = false;
                }

                // Example: if the only card was removed by
                // UpdateViewOfAuthenticatorsAfterException, Count is 0 here and the user goes to
                // HomeViewModel instead of an empty list.
                if (MfaAuthenticators.Count == 0)
                {
                    logger.LogInfo("There are NO authenticators to show, hence going to Home View Model.");
                    // The navigation task is discarded, so this command returns before the
                    // navigation finishes.
                    _ = NavigationService.Navigate<HomeViewModel>();
                }
            }
        }

        /// <summary>
        /// Runs when hardware keys cannot be reached at all. It switches every hardware card to its
        /// info view, and cards that are neither DS100 nor non-DS100 tokens are left as they are.
        /// </summary>
        private void LockAllTheViewOfHardwareKeys(ExceptionOccuredAndHardwareNotAccessMessage obj)
        {

            using (PrivoDorLogContext logger = new PrivoDorLogContext(_logger, this.GetType(), nameof(LockAllTheViewOfHardwareKeys)))
            {

                logger.LogError("Since Hardware Keys are NOT accesible, Showing Get Info View for all Keys.");
                foreach (var vMfaAuthenticator in MfaAuthenticators)
                {
                    if (vMfaAuthenticator.IsDS100Token)
                    {
                        vMfaAuthenticator.UpdateHardwareGetInfoView(HardwareTypes.DS100);

                    }
                    // This check is a separate if, not an else, so it is evaluated for every card,
                    // including DS100 ones.
                    if (vMfaAuthenticator.IsNonDS100Token)
                    {
                        // The null check lets a non-DS100 card without a FidoKeyAuthenticator fall
                        // through to the generic FIDO view instead of throwing.
                        if (vMfaAuthenticator.FidoKeyAuthenticator != null && vMfaAuthenticator.FidoKeyAuthenticator.IsYubicoDevice)
                        {
                            vMfaAuthenticator.UpdateHardwareGetInfoView(HardwareTypes.YubiKey);
                        }
                        else
                        {
                            vMfaAuthenticator.UpdateHardwareGetInfoView(HardwareTypes.FIDO);
                        }

                    }
                }

            }

        }

        //This function is Approve button Command for only Push notification 
        private async void PushNotificationApprove()
        {
            using (PrivoDorLogContext log = new PrivoDorLogContext(_logger, this.GetType(), nameof(PushNotificationApprove)))
            {
                // Declared outside the try so the finally block can restore this card's tokencode
                // view, and left null when the lookup fails.
                MfaAuthenticatorModel authenticator = null;
                try
                {
                    // The countdown timer is stopped and disposed first, so no further Elapsed
                    // ticks arrive while the response is being sent.
                    if (notificationTimer != null)
                    {
                        notificationTimer.Stop();
                        notificationTimer.Close();
                        notificationTimer = null;
                    }

                    // This is the parameter LoadPushNotification stored when the notification was
                    // shown; if it is null, the lookup below throws and only the catch and finally
                    // run.
                    RespondToAuthChallengeViewModelParameter param = SingletonToastNotificationManageInfo.Instance.RespondToAuthChallengeViewModelParameter;

                    // First throws when no card has the challenge's authenticator id; the
                    // exception is logged below and the finally block still resets the
                    // notification state.
                    authenticator = MfaAuthenticators.First(o => o.MfaAuthenticator != null
                                           && !string.IsNullOrEmpty(o.MfaAuthenticator.UniqueId)
                                           && o.MfaAuthenticator.UniqueId.Equals(param.AuthenticatorUniqueId));

                    // Called with false and empty values to take the notification panel off this
                    // card before the answer is sent.
                    PushNotificationState(false, authenticator, null, null, 0);

                    // The notification is removed from the service before answering, so the reload
                    // in the finally block does not pick the same challenge again.
                    _notificationService.RemoveNotification(param.AuthChallenge.RefId);

                    // The confirmation method decides whether Approve is sent as is or first
                    // checked against the expected code.
                    switch (authenticator.SecurIDFedRampConfirmationMethod)
                    {
                        case AuthChallengeConfirmationMethod.None:
                            await RespondToAuthChallange(param, AuthChallengeResponse.Approve);
                            break;
                        // A visual challenge only shows the code, which the user has compared
                        // before pressing Approve, so it approves directly in the same way as None.
                        case AuthChallengeConfirmationMethod.Visual:
                            await RespondToAuthChallange(param, AuthChallengeResponse.Approve);
                            break;
                        case AuthChallengeConfirmationMethod.Input:
                            // Example: if the expected code is "47" and the user typed "47",
                            // Approve is sent; if the user typed "74", Deny is sent even though
                            // Approve was pressed.
                            if (authenticator.SecurIDFedRampInputCode == authenticator.ConfirmationCodeToBeChecked)
                                await RespondToAuthChallange(param, AuthChallengeResponse.Approve);
                            else
                                await RespondToAuthChallange(param, AuthChallengeResponse.Deny);
                            // The typed code is cleared in both outcomes, so it is not carried
                            // over to the next challenge on this card.
                            authenticator.SecurIDFedRampInputCode = string.Empty;
                            break;
                        case AuthChallengeConfirmationMethod.Choice:
                            // Choice compares the PushNotificationData of the option the user
                            // picked with the expected code; a wrong pick sends Deny.
                            if (authenticator.SecurIDFedRampSelectedConfirmCode.PushNotificationData == authenticator.ConfirmationCodeToBeChecked)
                                await RespondToAuthChallange(param, AuthChallengeResponse.Approve);
                            else
                                await RespondToAuthChallange(param, AuthChallengeResponse.Deny);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    log.LogError("Caught exception in PushNotificationApprove : " + ex.Message);
                }
                finally
                {
                    // Clearing the stored parameter and AuthChallangeParameter ends this
                    // challenge, so a second Approve or Deny click cannot answer it again.
                    SingletonToastNotificationManageInfo.Instance.RespondToAuthChallengeViewModelParameter = null;
                    AuthChallangeParameter = null;
                    _isNotificationStillProcessing = false;
                    ClickToRefreshVisibile = true;
                    StepUpCompletedEvent.Set(); //Send signal to ixbetra, that this push notification is handled
                    EnableDragDrop = true;
                    IsPushNotificationProgress = false;
                    if (authenticator != null)
                    {
                        // The tokencode view is restored only for a card that is currently shown;
                        // PIN-protected cards go back to their locked state instead of showing a
                        // code.
                        if (authenticator.IsMfaAuthenticatorVisible)
                        {
                            if (authenticator.MfaAuthenticator.IsOtpAuthPinProtected())
                            {
                                log.LogInfo("Authenticator is PIN protected, hence closing the View of tokencode.");
                                authenticator.IsTokencodeUnlockVisible = false;
                                authenticator.IsTokencodeLockVisible = true;

                            }
                            else
                            {
                                log.LogInfo("Authenticator is NOT PIN protected, hence Showing tokencode.");
                                ShowTokencodeForSingleMfa(authenticator);
                            }
                        }
                    }
                    // Clearing the selection releases the card that LoadPushNotification selected
                    // for this challenge.
                    SelectedAuthenticator = null;
                    //Show notification if any available after the BIO Auth
                    if (SingletonToastNotificationManageInfo.Instance.IsToastApproveOrBioActionClicked)
                    {
                        SingletonToastNotificationManageInfo.Instance.IsToastApproveOrBioActionClicked = false;
                        SingletonToastNotificationManageInfo.Instance.NotificationModelClicked = null;
                    }
                    // This loads the next pending notification, if one exists, into the panel that
                    // was just cleared.
                    CheckAndLoadNotificationsIfAny();
                    List<Notification> pendindNotifications = _notificationService.GetPendingNotifications(true);
                    // The deferred policy view update and the migration run only once no
                    // notification is waiting, so they do not change the list while another
                    // challenge is on screen.
                    if (pendindNotifications == null || pendindNotifications.Count == 0)
                    {
                        if (_policyChangeUpdatePending)
                        {
                            _policyChangeUpdatePending = false;
                            PolicyUpdateChangeViewMfaAuths();
                        }
                        PerforDSTMigrationForAppLaunchFromToastNotification();
                    }
                    LoadingAuthCompletedMessage loadingAuthcnt = new LoadingAuthCompletedMessage(this);
                    // Published on every outcome, including a failed lookup, so listeners learn
                    // that loading of authenticators has finished.
                    _messenger.Publish(loadingAuthcnt);
                }

            }
        }

        //This function is Deny button Command for only Push notification 
        private async void PushNotificationDeny()
        {
            // Deny command for the push panel. It follows the same steps as
            // PushNotificationApprove, but always sends Deny without checking any confirmation
            // code.
            using (PrivoDorLogContext log = new PrivoDorLogContext(_logger, this.GetType(), nameof(PushNotificationDeny)))
            {
                MfaAuthenticatorModel authenticator = null;
                try
                {
                    // The countdown stops before anything else, so it cannot tick while the Deny
                    // is being sent.
                    if (notificationTimer != null)
                    {
                        notificationTimer.Stop();
                        notificationTimer.Close();
                        notificationTimer = null;
                        log.LogInfo("Timer stopped");
                    }

                    RespondToAuthChallengeViewModelParameter param = SingletonToastNotificationManageInfo.Instance.RespondToAuthChallengeViewModelParameter;
                    // As in Approve, First throws when no card matches, and the finally block
                    // below still resets the shared state.
                    authenticator = MfaAuthenticators.First(o => o.MfaAuthenticator != null
                                           && !string.IsNullOrEmpty(o.MfaAuthenticator.UniqueId)
                                           && o.MfaAuthenticator.UniqueId.Equals(param.AuthenticatorUniqueId));

                    PushNotificationState(false, authenticator, null, null, 0);

                    // The typed code is cleared here because Deny never compares it, so a
                    // half-typed code would otherwise stay on the card.
                    authenticator.SecurIDFedRampInputCode = string.Empty;
                    // The notification is removed before the answer is sent, so the reload in the
                    // finally block moves on to the next pending one.
                    _notificationService.RemoveNotification(param.AuthChallenge.RefId);

                    await RespondToAuthChallange(param, AuthChallengeResponse.Deny);
                }
                catch (Exception ex)
                {
                    _logger.LogError("Caught exception in PushNotificationDeny : " + ex.Message);
                }
                finally
                {
                    // The same reset as in Approve: it ends the challenge, re-enables refresh and
                    // drag-drop, and hides the progress state.
                    SingletonToastNotificationManageInfo.Instance.RespondToAuthChallengeViewModelParameter = null;
                    AuthChallangeParameter = null;
                    _isNotificationStillProcessing = false;
                    ClickToRefreshVisibile = true;
                    StepUpCompletedEvent.Set(); //Send signal to ixbetra, that this push notification is handled
                    EnableDragDrop = true;
                    IsPushNotificationProgress = false;
                    if (authenticator != null)
                    {
                        // Only a visible card gets its tokencode view back, either locked when PIN
                        // protected or showing the code.
                        if (authenticator.IsMfaAuthenticatorVisible)
                        {
                            if (authenticator.MfaAuthenticator.IsOtpAuthPinProtected())
                            {
                                log.LogInfo("Authenticator is PIN protected, hence closing the View of tokencode.");
                                authenticator.IsTokencodeUnlockVisible = false;
                                authenticator.IsTokencodeLockVisible = true;

                            }
                            else
                            {
                                log.LogInfo("Authenticator is NOT PIN protected, hence Showing tokencode.");
                                ShowTokencodeForSingleMfa(authenticator);
                            }
                        }
                    }
                    SelectedAuthenticator = null;

                    //Show notification if any available after the BIO Auth
                    if (SingletonToastNotificationManageInfo.Instance.IsToastApproveOrBioActionClicked)
                    {
                        SingletonToastNotificationManageInfo.Instance.IsToastApproveOrBioActionClicked = false;
                        SingletonToastNotificationManageInfo.Instance.NotificationModelClicked = null;
                    }
                    // The next pending notification is loaded first; the deferred policy update
                    // and migration run only if the pending list is then empty.
                    CheckAndLoadNotificationsIfAny();
                    List<Notification> pendindNotifications = _notificationService.GetPendingNotifications(true);
                    if (pendindNotifications == null || pendindNotifications.Count == 0)
                    {
                        if (_policyChangeUpdatePending)
                        {
                            _policyChangeUpdatePending = false;
                            PolicyUpdateChangeViewMfaAuths();
                        }
                        PerforDSTMigrationForAppLaunchFromToastNotification();
                    }
                    LoadingAuthCompletedMessage loadingAuthcnt = new LoadingAuthCompletedMessage(this);
                    // Published on every path, as in Approve, so listeners are told that loading
                    // has finished.
                    _messenger.Publish(loadingAuthcnt);
                }
            }
        }

        //This function is Biometric button Command for only Push notification 
        private async void PushNotificationUseBiometric()
        {
            // Biometric command for the push panel. The typed code or chosen option is checked
            // first; a wrong value sends Deny at once and skips the biometric prompt.
            using (PrivoDorLogContext log = new PrivoDorLogContext(_logger, this.GetType(), nameof(PushNotificationUseBiometric)))
            {
                // Declared outside the try like in the other commands; if the lookup throws, only
                // the catch runs, because this command has no finally block.
                MfaAuthenticatorModel authenticator = null;
                try
                {
                    // Stays true for None and Visual and for a correct Input or Choice; any wrong
                    // value sets it to false.
                    Boolean _doBiometric = true;
                    RespondToAuthChallengeViewModelParameter param = SingletonToastNotificationManageInfo.Instance.RespondToAuthChallengeViewModelParameter;
                    authenticator = MfaAuthenticators.First(o => o.MfaAuthenticator != null
                                           && !string.IsNullOrEmpty(o.MfaAuthenticator.UniqueId)
                                           && o.MfaAuthenticator.UniqueId.Equals(param.AuthenticatorUniqueId));

                    // The notification leaves the service before any answer, whether the biometric
                    // prompt runs or a Deny is sent.
                    _notificationService.RemoveNotification(param.AuthChallenge.RefId);

                    switch (authenticator.SecurIDFedRampConfirmationMethod)
                    {
                        case AuthChallengeConfirmationMethod.Input:
                            // A correct typed code is only cleared and the timer keeps running, so
                            // the countdown still applies while the biometric prompt is open.
                            if (authenticator.SecurIDFedRampInputCode == authenticator.ConfirmationCodeToBeChecked)
                                authenticator.SecurIDFedRampInputCode = string.Empty;
                            else
                            {
                                // A wrong code stops the timer and sends Deny, and the biometric
                                // prompt is skipped.
                                _doBiometric = false;
                                if (notificationTimer != null)
                                {
                                    notificationTimer.Stop();
                                    notificationTimer.Close();
                                    notificationTimer = null;
                                    log.LogInfo("Timer stopped as input from user is wrong.");
                                }
                                await RespondToAuthChallange(param, AuthChallengeResponse.Deny);
                                authenticator.SecurIDFedRampInputCode = string.Empty;
                            }

                            break;
                        case AuthChallengeConfirmationMethod.Choice:
                            // For Choice only a mismatch needs handling; a match leaves
                            // _doBiometric true and falls through to the prompt.
                            if (authenticator.SecurIDFedRampSelectedConfirmCode.PushNotificationData != authenticator.ConfirmationCodeToBeChecked)
                            {
                                _doBiometric = false;
                                if (notificationTimer != null)
                                {
                                    notificationTimer.Stop();
                                    notificationTimer.Close();
                                    notificationTimer = null;
                                    log.LogInfo("Timer stopped as chioce is wrong.");
                                }
                                await RespondToAuthChallange(param, AuthChallengeResponse.Deny);
                            }
                            break;
                        // None and Visual have nothing to check before the biometric prompt.
                        case AuthChallengeConfirmationMethod.None:
                            break;
                        case AuthChallengeConfirmationMethod.Visual:
                            break;
                    }
                    if (_doBiometric)
                    {
                        // The dialog is shown using AuthChallangeParameter, the field set by
                        // CheckAndLoadNotificationsIfAny, together with the email of the card's
                        // account; LaunchBiometric is then awaited with the stored parameter.
                        ShowBiometricDialog(AuthChallangeParameter, authenticator.MfaAuthenticator.UserAccount.Email);
                        await LaunchBiometric(authenticator, param, _doBiometric);
                    }
                    DisableMFAAuthControls = false;
                    // The view updates are queued on the WPF dispatcher and not awaited, so the
                    // next line can run before the queued flags are applied.
                    Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        IsPushNotificationProgress = false;
                        EnableDragDrop = true;
                        // For a visible card, the lock view is set first; the branch then either
                        // keeps the card locked when PIN protected or shows the tokencode.
                        if (authenticator.IsMfaAuthenticatorVisible)
                        {
                            authenticator.IsTokencodeLockVisible = true;
                            if (authenticator.MfaAuthenticator.IsOtpAuthPinProtected())
                            {
                                log.LogInfo("Authenticator is PIN protected, hence closing the View of tokencode.");
                                authenticator.IsTokencodeUnlockVisible = false;
                                authenticator.IsTokencodeLockVisible = true;
                            }
                            else
                            {
                                log.LogInfo("Authenticator is NOT PIN protected, hence Showing tokencode.");
                                ShowTokencodeForSingleMfa(authenticator);
                            }
                        }

                        // A challenge denied above for a wrong code or choice is released here,
                        // after the view flags, as the biometric path releases it once its dialog
                        // closes.
                        if (!_doBiometric)
                        {
                            // The task is discarded; LoadBiometric is given the false flag so it
                            // knows the prompt was skipped.
                            _ = LoadBiometric(param, authenticator, _doBiometric);
                        }
                    });
                    DisableMFAAuthControls = true;
                }
                catch (Exception ex)
                {
                    // An exception here is only logged, so the shared notification state is left
                    // as it was at the point of failure.
                    log.LogError("Caught exception in PushNotificationUseBiometric : " + ex.Message);
                }
            }
        }


        /// <summary>
        /// Processes at most one pending notification per call, because every path inside the loop
        /// ends in break or return. It then asks the server for more notifications, except when a
        /// challenge cannot be found.
        /// </summary>
        private async void CheckAndLoadNotificationsIfAny()
        {
            using (PrivoDorLogContext log = new PrivoDorLogContext(_logger, this.GetType(), nameof(CheckAndLoadNotificationsIfAny)))
            {
                try
                {
                    // Asks the navigation tiles to show Home as selected before a notification is
                    // brought up.
                    ControlSelectionOfTilesMessage ctrlHmpage = new ControlSelectionOfTilesMessage(this, NavigationIcons.Home);
                    _messenger.Publish(ctrlHmpage);
                    var pendingNotifications = _notificationService.GetPendingNotifications(true);
                    if (pendingNotifications != null && pendingNotifications.Count != 0)
                    {
                        IsDialogWithNoHeaderVisible = false;
                        // After a toast action click, the clicked notification is moved to the
                        // front so it is handled first.
                        if (SingletonToastNotificationManageInfo.Instance.IsToastApproveOrBioActionClicked)
                        {
                            log.LogInfo($"User clicked on Approve or Biometric action in Toast notification");
                            var notifModel = SingletonToastNotificationManageInfo.Instance.NotificationModelClicked;
                            if (notifModel != null)
                            {
                                // Example: with pending [A, B, C] and C clicked, C is removed and
                                // inserted at index 0, giving [C, A, B].
                                var notificationClicked = pendingNotifications.FirstOrDefault(x => x.RefID == notifModel?.RefID);
                                if (notificationClicked != null)
                                {
                                    pendingNotifications.Remove(notificationClicked);
                                    pendingNotifications.Insert(0, notificationClicked);
                                    log.LogInfo($"Notification clicked by user will show to the user first.");
                                }
                            }
                        }

                        foreach (var nm in pendingNotifications)
                        {
                            MfaAuthenticator mfa_auth = null;
                            AuthChallenge authChallenge = null;
                            // A notification without an email gets its authenticator and challenge
                            // built by GetAuthObjects; one with an email is looked up by tenant
                            // and email, and its challenge by RefID.
                            if (String.IsNullOrEmpty(nm.UserEmail))
                            {
                                log.LogInfo($"User details in notification are empty, create authchallenge and get authenticator");
                                GetAuthObjects(nm, ref mfa_auth, ref authChallenge);
                            }
                            else
                            {
                                UserAccount payLoad = new UserAccount(nm.Tenant, nm.UserEmail);
                                mfa_auth = MfaSecurIDService.GetAuthenticator(payLoad);
                                authChallenge = _notificationService.GetAuthChallangeForRefId(nm.RefID, false);
                                log.LogInfo($"Get authchallenge and authenticator for the notification received");
                            }
                            var ChallengeAuthMethod = mfa_auth.GetAuthMethod<ChallengeAuthMethod>();
                            // Returning here also skips GetNotificationfromserveAsync at the end,
                            // because the return leaves the whole method.
                            if (authChallenge == null)
                            {
                                log.LogError($"authchallenge is empty, returning from showing notification");
                                return;
                            }
                            // This field is the parameter passed to LoadPushNotification or to the
                            // Cancel response below, and the biometric command reads it later.
                            AuthChallangeParameter = new RespondToAuthChallengeViewModelParameter { AuthChallenge = authChallenge, AuthenticatorUniqueId = mfa_auth.UniqueId, ChallengeAuthMethod = ChallengeAuthMethod };
                            int secondsRemaining = 0;
                            // A notification without an email is registered with the service with
                            // a fresh 60-second budget; otherwise the remaining seconds come from
                            // the service.
                            if (String.IsNullOrEmpty(nm.UserEmail))
                            {
                                _notificationService.AddAuthChallangeAndSecondsRemaining(nm.RefID, authChallenge, 60);
                                secondsRemaining = 60;
                                log.LogInfo($"Storing notification details is success");
                            }
                            else
                            {
                                secondsRemaining = _notificationService.GetSecondsRemainingRefId(nm.RefID);
                                log.LogInfo($"Recieved remaining seconds to show the notification {secondsRemaining}");
                            }
                            // A positive time budget shows the notification on the main thread
                            // through the MvvmCross dispatcher, since LoadPushNotification changes
                            // bound view state; the loop then stops.
                            if (secondsRemaining > 0 && authChallenge != null)
                            {
                                await MvvmCross.Mvx.IoCProvider.Resolve<IMvxMainThreadAsyncDispatcher>().ExecuteOnMainThreadAsync(async () => { await LoadPushNotification(AuthChallangeParameter, true, nm.ChallangeType, secondsRemaining); });
                                break;
                            }

                            // A notification whose time has run out is cancelled. If it was the
                            // clicked one, the click flags are cleared first so they do not
                            // reorder the next call.
                            if (SingletonToastNotificationManageInfo.Instance.IsToastApproveOrBioActionClicked)
                            {
                                var notificationNotClicked = SingletonToastNotificationManageInfo.Instance.NotificationModelClicked;
                                if (notificationNotClicked != null && notificationNotClicked.RefID.Equals(nm.RefID, StringComparison.Ordinal))
                                {
                                    SingletonToastNotificationManageInfo.Instance.NotificationModelClicked = null;
                                    SingletonToastNotificationManageInfo.Instance.IsToastApproveOrBioActionClicked = false;
                                }
                            }
                            _notificationService.RemoveNotification(nm.RefID);
                            // Cancel is sent for the expired challenge, and the loop stops; the
                            // remaining notifications wait for a later call.
                            await RespondToAuthChallange(AuthChallangeParameter, AuthChallengeResponse.Cancel);
                            break;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any exception is logged only at info level with its stack trace, and the
                    // server fetch below still runs.
                    log.LogInfo("Exception " + e.StackTrace);
                }
                GetNotificationfromserveAsync();
            }
        }

        #endregion
        /// <summary>
        /// Sends one answer for a challenge through its ChallengeAuthMethod. An offline result
        /// shows the no-internet dialog, and any exception thrown by the call never reaches the
        /// caller.
        /// </summary>
        private async Task RespondToAuthChallange(RespondToAuthChallengeViewModelParameter param, AuthChallengeResponse response)
        {
            using (PrivoDorLogContext logger = new PrivoDorLogContext(_logger, this.GetType(), nameof(RespondToAuthChallange)))
            {
                try
                {
                    // The countdown value is zeroed before the answer is sent, whatever the result
                    // of the call turns out to be.
                    _PendingSeconds = 0;

                    logger.LogInfo("Sending response for RefID " + param.AuthChallenge.RefId + " and response is : " + Enum.GetName(typeof(AuthChallengeResponse), response));
                    var result = await param.ChallengeAuthMethod.RespondToAuthChallenge(param.AuthChallenge, response);
                    // Only DeviceOffline gets a dialog; every other status returns without any
                    // view change.
                    if (result == MfaStatus.DeviceOffline)
                    {
                        DialogNavigateParameter dialogNavigateParam = new DialogNavigateParameter
                        {
                            Title = Resources.ErrorDialogHeader,
                            Message = Resources.Internet_Conn_Not_Found,
                            IsDialogVisible = true
                        };
                        UpdateDialogText(dialogNavigateParam);
                        return;
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        //This function is called to prepare the view for silent push auth 
        private Task LoadPushNotification(RespondToAuthChallengeViewModelParameter param, bool showNotification, int challangeType, int timeoutInSeconds = 60)
        {
            // Shows one challenge on its card and starts the countdown. Its work is synchronous
            // and it returns a completed task on every path.
            using (PrivoDorLogContext logger = new PrivoDorLogContext(_logger, this.GetType(), nameof(LoadPushNotification)))
            {
                // While a DS100 firmware upgrade runs, the notification is ignored, and no timer
                // or view flag is changed.
                if (SingletonDs100FirmwareUpdateInfo.Instance.IsFirmwareUpgradeInProgress)
                {
                    logger.LogError("DS100 Firmware upgrade in progress, hence ignoring the Approve/Biometric Notifications.");
                    return Task.CompletedTask;
                }

                // The view is locked for the challenge: progress on, drag-drop and refresh off,
                // and the headerless dialog hidden.
                IsDialogWithNoHeaderVisible = false;
                IsMfaAuthenticatorViewEnabled = true;
                IsPushNotificationProgress = true;
                EnableDragDrop = false;
                ClickToRefreshVisibile = false;
                // An existing timer is stopped and disposed before a new one is made, so two
                // countdowns never tick at the same time.
                if (notificationTimer != null)
                {
                    notificationTimer.Stop();
                    notificationTimer.Close();
                    notificationTimer = null;
                    logger.LogInfo("Timer stopped");
                }
                notificationTimer = new Timer();
                // System.Timers raises Elapsed on a thread-pool thread, not on the UI thread.
                notificationTimer.Elapsed += new ElapsedEventHandler(PushNotification_Timer);

                // Example: the default timeout of 60 with a 1000 ms interval gives sixty
                // one-second ticks; RespondToAuthChallange sets this value back to 0.
                _PendingSeconds = timeoutInSeconds;

                notificationTimer.Interval = 1000;
                notificationTimer.Enabled = true;
                // AutoReset makes the timer fire every second until it is stopped, instead of only
                // once.
                notificationTimer.AutoReset = true;
                try
                {
                    // First throws if no card matches the challenge's authenticator id; the catch
                    // below logs it, and the timer is never started.
                    var authenticator = MfaAuthenticators.First(o => o.MfaAuthenticator != null
                                           && !string.IsNullOrEmpty(o.MfaAuthenticator.UniqueId)
                                           && o.MfaAuthenticator.UniqueId.Equals(param.AuthenticatorUniqueId));

                    // The format puts the short month name first, then the two-digit day, the
                    // four-digit year and the 12-hour time with AM or PM; a culture name
                    // containing es-ES puts the day before the month.
                    string timestampStr = param.AuthChallenge.Timestamp.ToLocalTime().ToString("MMM dd, yyyy | hh:mm tt");
                    CultureInfo cultureInfo = CultureInfo.CurrentCulture;
                    if (cultureInfo != null && cultureInfo.Name.Contains("es-ES"))
                    {
                        timestampStr = param.AuthChallenge.Timestamp.ToLocalTime().ToString("dd MMM, yyyy | hh:mm tt");
                    }
                    // The selection moves to the card of the notification. While it moves, the
                    // selection handler leaves the card's edit and delete buttons alone.
                    SingletonToastNotificationManageInfo.Instance.IsNotificationScrollInProgress = true;
                    SelectedAuthenticator = authenticator;
                    SingletonToastNotificationManageInfo.Instance.IsNotificationScrollInProgress = false;
                    // The delete and info pop-ups are closed so they cannot cover the challenge
                    // panel on the selected card.
                    IsDeleteAuthPopUpVisible = false;
                    IsInfoPopUpVisible = false;
                    PushNotificationState(showNotification, authenticator, param.AuthChallenge, timestampStr, challangeType);
                    // Storing the parameter in the singleton is what lets the Approve, Deny and
                    // Biometric commands find this challenge later.
                    _isNotificationStillProcessing = true;
                    SingletonToastNotificationManageInfo.Instance.RespondToAuthChallengeViewModelParameter = param;
                    // The timer starts only after the view and the stored parameter are in place.
                    notificationTimer.Start();
                    logger.LogInfo($"Timer started for {_PendingSeconds}  RefId : {param.AuthChallenge.RefId}");
                    return Task.CompletedTask;
                }
                catch (Exception ex)
                {
                    logger.LogError("Exception occurred in LoadPushNotification " + ex.Message);
                }
                return Task.CompletedTask;
            }
        }

    }
}
