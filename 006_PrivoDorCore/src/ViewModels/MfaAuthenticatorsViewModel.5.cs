/*
 * Ends and sequences push-notification sign-in challenges for the authenticator list. A challenge
 * can end in three ways: a countdown timer runs out and the challenge is denied, the user cancels
 * the Windows Hello prompt, or a biometric check produces the answer; each way sends a response,
 * resets the authenticator card and the shared flags, and signals StepUpCompletedEvent.
 * GetNotificationfromserveAsync pulls pending challenges from the server and waits on that same
 * event before it shows each one, so challenges are shown one at a time. When no other
 * notification is pending, the ending paths also run any deferred policy update and the credential
 * migration check. ActionDialog handles confirmation of an action dialog, either by opening
 * Windows Hello settings or by going on with a software token overwrite import.
 */
using GongSolutions.Wpf.DragDrop;
using EVREREN.SecurID;
using PrivoDor.Constants;
using PrivoDor.Core.Events;
using static PrivoDor.Core.Events.StepUpEvent;
using PrivoDor.Core.Helpers;
using PrivoDor.Core.Lang;
using PrivoDor.Core.Models;
using PrivoDor.Core.Navigation_Parameters;
using PrivoDor.Core.Services;
using PrivoDor.Core.Singleton_Instances;
using PrivoDor.Logging;
using PrivoDor.Storage.DataAccess.DataServices;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

namespace PrivoDor.Core.ViewModels
{
    public partial class MfaAuthenticatorsViewModel : BaseViewModel<BaseMfaAuthViewModelParam>, IDropTarget, IDisposable
    {
        /// <summary>
        /// Push notification timer elapsed handler
        /// </summary>
        /// <param name="sender">Timer</param>
        /// <param name="e">Timer elapsed event data</param>
        private async void PushNotification_Timer(object sender, ElapsedEventArgs e)
        {
            // Nothing awaits an async void handler, so this try/catch is the only place where a
            // failure of a tick is handled.
            try
            {
                // One unit is taken off per tick, and the timeout branch runs only once the count
                // reaches zero or less. For example, with 3 left, the first two ticks only count
                // down to 2 and 1, and the third tick reaches 0 and ends the challenge.
                _PendingSeconds--;
                if (_PendingSeconds <= 0)
                {
                    using var log = new PrivoDorLogContext(_logger, GetType());

                    // The timer is stopped, closed and set to null so it raises no further ticks.
                    // If another path has already cleared it, this block is skipped and the
                    // timeout goes on.
                    if (notificationTimer != null)
                    {
                        /* Notification is not responded untill timer out. Hence stopping notification. */
                        notificationTimer.Stop();
                        notificationTimer.Close();
                        notificationTimer = null;
                        log.LogError("Timer stopped");
                    }

                    // First throws when no authenticator matches the stored unique id, or when the
                    // toast parameter is null; the catch below then releases the processing state,
                    // but the deny and the timeout dialog are skipped.
                    MfaAuthenticatorModel authenticator = MfaAuthenticators.First(o => (o.MfaAuthenticator != null) && !string.IsNullOrEmpty(o.MfaAuthenticator.UniqueId) && o.MfaAuthenticator.UniqueId.Equals(SingletonToastNotificationManageInfo.Instance.RespondToAuthChallengeViewModelParameter.AuthenticatorUniqueId));
                    // PushNotificationState with false and empty arguments switches the card for
                    // this authenticator from the pending push view back to its normal view.
                    log.LogInfo("Updating View of Authenticator with Friendly Name: " + authenticator.FriendlyName);
                    PushNotificationState(false, authenticator, null, null, 0);

                    // The toast for the expired challenge is removed by its RefId before the deny
                    // response goes to the server.
                    _notificationService.RemoveNotification(SingletonToastNotificationManageInfo.Instance.RespondToAuthChallengeViewModelParameter.AuthChallenge.RefId);
                    // A challenge that nobody answered in time is answered as Deny, not left open.
                    await RespondToAuthChallange(SingletonToastNotificationManageInfo.Instance.RespondToAuthChallengeViewModelParameter, AuthChallengeResponse.Deny);
                    // The flag is cleared before the timeout reset. Unless something between here
                    // and the check below marks processing again, the event is then set and a
                    // waiting challenge may go ahead.
                    _isNotificationStillProcessing = false;
                    ClickToRefreshVisibile = true;


                    // All the work of PushNotificationTimeoutAsync runs before it returns, so the
                    // view is reset by the time the next line runs.
                    await PushNotificationTimeoutAsync(authenticator);

                    // The challenge parameter is cleared in the singleton and on this view model,
                    // so the next challenge starts from an empty state.
                    SingletonToastNotificationManageInfo.Instance.RespondToAuthChallengeViewModelParameter = null;
                    AuthChallangeParameter = null;
                    if (!_isNotificationStillProcessing)
                    {
                        StepUpCompletedEvent.Set();
                    }

                    // The toast-click marker and the clicked notification model are cleared
                    // together, so neither one still points at the expired toast.
                    if (SingletonToastNotificationManageInfo.Instance.IsToastApproveOrBioActionClicked)
                    {
                        SingletonToastNotificationManageInfo.Instance.IsToastApproveOrBioActionClicked = false;
                        SingletonToastNotificationManageInfo.Instance.NotificationModelClicked = null;
                    }

                    // Deferred work waits until no notification is pending. A null list and an
                    // empty list both count as none.
                    List<Notification> pushNotificationList = _notificationService.GetPendingNotifications(true);
                    if (pushNotificationList == null || pushNotificationList.Count == 0)
                    {
                        if (_policyChangeUpdatePending)
                        {
                            // The pending flag is cleared before the policy update runs, so one
                            // queued policy change is applied once.
                            _policyChangeUpdatePending = false;
                            PolicyUpdateChangeViewMfaAuths();
                        }

                        PerforDSTMigrationForAppLaunchFromToastNotification();
                    }

                    /* Showing FIDO Timeout dialog */
                    DialogNavigateParameter dialogNavigateParameter = new() { IsMfaApproveTimeout = true };
                    // The timeout dialog is shown only after the state is reset and the event is
                    // set, so the dialog does not hold up the next challenge.
                    await NavigationService.Navigate<MfaAuthenticatorsViewModel, BaseMfaAuthViewModelParam>(dialogNavigateParameter);

                    return;
                }
            }
            catch (Exception ex1)
            {
                // Any exception ends this tick; the timer may already be stopped and null, and in
                // that case the timeout branch will not run again, so a processing state still
                // held is released here.
                using var log = new PrivoDorLogContext(_logger, GetType());
                log.LogError("Got the exception in PushNotification_Timer " + ex1.Message);
                // The release happens only when the countdown had already run out. An exception on
                // an earlier tick changes no flags, and a later tick can still run the timeout
                // branch while the timer is running.
                if (_PendingSeconds <= 0 && _isNotificationStillProcessing)
                {
                    _isNotificationStillProcessing = false;
                    ClickToRefreshVisibile = true;
                    StepUpCompletedEvent.Set();
                }
                return;
            }
            finally
            {
                // The finally block only creates and disposes a log context and changes no state.
                using var _ = new PrivoDorLogContext(_logger, GetType());
            }
        }

        /// <summary>
        /// To perform DST migration for appllaunch from toast notification for simulataneous import scenario.
        /// As we wont perform DST migration for appllaunch from toast notification.
        /// </summary>
        private void PerforDSTMigrationForAppLaunchFromToastNotification()
        {
            // When the app was launched from the Start menu this does nothing. Otherwise it marks
            // the import as started after a notification and then runs the import and migration
            // check. The callers run it once notification handling has ended.
            if(SingletonAppLaunchInfo.Instance.IsNotAppLaunchedFromStartMenu)
            {
                _isSoftwareCredentialImportStartedAfterNotification = true;
                CheckIsImportFromDefaultOrGpoOrMigrationNeeded();
            }
        }

        /// <summary>
        /// Resets the authenticator view after a push notification timed out.
        /// </summary>
        /// <returns>Task</returns>
        private Task<Task> PushNotificationTimeoutAsync(MfaAuthenticatorModel authenticator)
        {
            // Resets the view after a timeout. The caller has already sent the deny response and
            // cleared the processing flag.
            using var log = new PrivoDorLogContext(_logger, GetType());
            // The progress flag is cleared even when no authenticator card is visible.
            IsPushNotificationProgress = false;
            // A null or hidden authenticator skips the card reset, but the common reset below
            // still runs.
            if (authenticator != null && authenticator.IsMfaAuthenticatorVisible)
            {
                PushNotificationState(false, authenticator, null, null, 0);
                // A PIN-protected authenticator goes back to its locked state, with the tokencode
                // hidden until the PIN is entered. Other authenticators show their tokencode at
                // once.
                if (authenticator.MfaAuthenticator.IsOtpAuthPinProtected())
                {
                    /* Dont show tokencode for PIN Authenticator until PIN is provided */
                    log.LogInfo("Authenticator is PIN protected, hence closing the View of tokencode.");
                    authenticator.IsTokencodeUnlockVisible = false;
                    authenticator.IsTokencodeLockVisible = true;
                }
                else
                {
                    log.LogInfo("Authenticator is NOT PIN protected, hence Showing tokencode.");
                    ShowTokencodeForSingleMfa(authenticator);
                }
                /** To clear fedramp input after display the Tokencode */
                authenticator.SecurIDFedRampInputCode = string.Empty;

            }

            // Enable drag and drop
            EnableDragDrop = true;

            // Clearing the selection and turning drag and drop back on return the list to its idle
            // state.
            SelectedAuthenticator = null;

            // Publish event which enables the left control panel
            LoadingAuthCompletedMessage message = new(this);
            _messenger.Publish(message);

            // The result is an already-completed Task<Task>, so an await of it gives control back
            // at once.
            return Task.FromResult(Task.CompletedTask);
        }

        /// <summary>
        /// Helper method to close loading spionner and input of bio section
        /// </summary>
        /// <returns></returns>
        private async Task CancelBiometric(MfaAuthenticatorModel authenticator)
        {
            using var log = new PrivoDorLogContext(_logger, GetType());

            // This local messenger, resolved from the container, hides the field of the same name,
            // so every publish in this method uses the resolved instance.
            var _messenger = MvvmCross.Mvx.IoCProvider.Resolve<MvvmCross.Plugin.Messenger.IMvxMessenger>();

            try
            {
                // The refresh button is hidden and the processing flag is set before any check, so
                // a server refresh started now waits on the event.
                ClickToRefreshVisibile = false;
                _isNotificationStillProcessing = true;
                // During a DS100 firmware upgrade the challenge is not answered. The return still
                // runs the finally block below, which removes the challenge parameter and resets
                // the view as on every other exit.
                if (SingletonDs100FirmwareUpdateInfo.Instance.IsFirmwareUpgradeInProgress)
                {
                    log.LogError("DS100 Firmware upgrade in progress, hence ignoring the Approve/Biometric Notifications.");
                    DisableMFAAuthControls = true;
                    StepUpCompletedEvent.Set();
                    IsDialogWithNoActionVisible = false;
                    _isNotificationStillProcessing = false;
                    return;
                }

                // If no challenge parameter is stored, the RefId access below throws and control
                // goes to the catch block and then the finally block.
                RespondToAuthChallengeViewModelParameter parameter = AuthChallangeParameter;

                _notificationService.RemoveNotification(parameter.AuthChallenge.RefId);

                // Close +tray
                ControlMainWindowMessage MainWindowMessage = new(this, false);
                _messenger.Publish(MainWindowMessage);

                // Cancelling the biometric prompt always answers the challenge with Deny.
                AuthChallengeResponse denyorignore = AuthChallengeResponse.Deny;

                log.LogInfo($"Calling PushNotificationState to reset the display back to MFAAuthenticator view");
                PushNotificationState(false, authenticator, null, null, 0);

                /** To clear fedramp input after Bio is denied */
                authenticator.SecurIDFedRampInputCode = string.Empty;

                // Topen +tray
                ControlMainWindowMessage MainWindowMessage1 = new(this, true);
                _messenger.Publish<ControlMainWindowMessage>(MainWindowMessage1);

                // When the device is offline, the processing flag is set again and an error dialog
                // reports that no internet connection was found. This stops the event from being
                // set just below, but the finally block still clears the flag and sets the event
                // on every exit.
                if (await parameter.ChallengeAuthMethod.RespondToAuthChallenge(parameter.AuthChallenge, denyorignore) == MfaStatus.DeviceOffline)
                {
                    _isNotificationStillProcessing = true;
                    DialogNavigateParameter dialogParam = new()
                    {
                        Title = Resources.ErrorDialogHeader,
                        Message = Resources.Internet_Conn_Not_Found,
                        IsDialogVisible = true
                    };
                    UpdateDialogText(dialogParam);
                }

                if (!_isNotificationStillProcessing)
                {
                    StepUpCompletedEvent.Set();
                }
            }
            catch (Exception e)
            {
                // On failure the window is reopened and the event is set, so a challenge waiting
                // in a server refresh is not blocked. The migration check is skipped while an
                // action dialog is still waiting for the user.
                log.LogError("Caught exception " + e.StackTrace);
                ClickToRefreshVisibile = true;
                ControlMainWindowMessage MainWindowMessage = new(this, true);
                _messenger.Publish(MainWindowMessage);
                StepUpCompletedEvent.Set();
                IsDialogWithNoActionVisible = false;

                if(!IsDialogServiceWithActionVisible)
                {
                    PerforDSTMigrationForAppLaunchFromToastNotification();
                }
            }
            finally
            {
                // Common teardown for every exit from the method: the early return, a normal
                // finish and an exception.
                log.LogInfo("Entering finally of CancelBiometric");
                SingletonToastNotificationManageInfo.Instance.RespondToAuthChallengeViewModelParameter = null;
                AuthChallangeParameter = null;
                _isNotificationStillProcessing = false;
                ClickToRefreshVisibile = true;
                StepUpCompletedEvent.Set();

                // Enable drag and drop
                EnableDragDrop = true;

                IsPushNotificationProgress = false;

                log.LogInfo($"Authenticator IsMfaAuthenticatorVisible is {authenticator?.IsMfaAuthenticatorVisible}");
                // The same tokencode rule as after a timeout: a PIN-protected authenticator stays
                // locked, and any other shows its tokencode.
                if (authenticator != null && authenticator.IsMfaAuthenticatorVisible)
                {
                    if (authenticator.MfaAuthenticator.IsOtpAuthPinProtected())
                    {
                        /* Dont show tokencode for PIN Authenticator until PIN is provided */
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

                SelectedAuthenticator = null;

                if (SingletonToastNotificationManageInfo.Instance.IsToastApproveOrBioActionClicked)
                {
                    SingletonToastNotificationManageInfo.Instance.IsToastApproveOrBioActionClicked = false;
                    SingletonToastNotificationManageInfo.Instance.NotificationModelClicked = null;
                }
                // Check and load notifications if any other is pending
                CheckAndLoadNotificationsIfAny();

                List<Notification> pushNotificationList = _notificationService.GetPendingNotifications(true);
                if(pushNotificationList == null || pushNotificationList.Count == 0)
                {
                    if (_policyChangeUpdatePending)
                    {
                        _policyChangeUpdatePending = false;
                        PolicyUpdateChangeViewMfaAuths();
                    }

                    PerforDSTMigrationForAppLaunchFromToastNotification();
                }

                // Publish event which enables the left control panel
                LoadingAuthCompletedMessage message = new(this);
                // This message turns the left control panel back on. It is published last, after
                // the authenticator state has been reset.
                _messenger.Publish(message);
            }
        }

        /// <summary>
        /// Helper method to load biometric
        /// </summary>
        /// <returns></returns>
        private async Task LoadBiometric(RespondToAuthChallengeViewModelParameter param, MfaAuthenticatorModel authenticator, bool _doBiometric)
        {
            // With _doBiometric false the try block does nothing, and the finally block resets the
            // card and the shared state. With true it asks for Windows Hello and sends the result
            // to the server.
            using var log = new PrivoDorLogContext(_logger, GetType());

            var _messenger = MvvmCross.Mvx.IoCProvider.Resolve<MvvmCross.Plugin.Messenger.IMvxMessenger>();

            try
            {
                if (_doBiometric)
                {
                    ClickToRefreshVisibile = false;
                    // As in CancelBiometric, processing is marked first so a concurrent server
                    // refresh waits on the event.
                    _isNotificationStillProcessing = true;

                    // A firmware upgrade skips the biometric check. The return still passes
                    // through the finally block.
                    if (SingletonDs100FirmwareUpdateInfo.Instance.IsFirmwareUpgradeInProgress)
                    {
                        log.LogError("DS100 Firmware upgrade in progress, hence ignoring the Approve/Biometric Notifications.");
                        DisableMFAAuthControls = true;
                        StepUpCompletedEvent.Set();
                        IsDialogWithNoActionVisible = false;
                        _isNotificationStillProcessing = false;
                        return;
                    }

                    // Close +tray
                    ControlMainWindowMessage MainWindowMessage = new(this, false);
                    _messenger.Publish(MainWindowMessage);

                    // The challenge is answered with whatever response VerifyBiometric gives for
                    // this application name and timestamp.
                    AuthChallengeResponse response = await VerifyBiometric(param.AuthChallenge.ApplicationName, param.AuthChallenge.Timestamp);

                    log.LogInfo($"Calling PushNotificationState to reset the display back to MFAAuthenticator view");
                    PushNotificationState(false, authenticator, null, null, 0);

                    // Topen +tray
                    ControlMainWindowMessage MainWindowMessage1 = new(this, true);
                    _messenger.Publish(MainWindowMessage1);

                    // An offline result shows the no-connection dialog. The finally block still
                    // clears the processing flag and sets the event.
                    if (await param.ChallengeAuthMethod.RespondToAuthChallenge(param.AuthChallenge, response) == MfaStatus.DeviceOffline)
                    {
                        _isNotificationStillProcessing = true;
                        DialogNavigateParameter dialogParam = new()
                        {
                            Title = Resources.ErrorDialogHeader,
                            Message = Resources.Internet_Conn_Not_Found,
                            IsDialogVisible = true
                        };
                        UpdateDialogText(dialogParam);
                    }

                    if (!_isNotificationStillProcessing)
                    {
                        StepUpCompletedEvent.Set();
                    }
                }

                return;
            }

            catch (Exception e)
            {
                log.LogError("Caught exception " + e.StackTrace);
                ClickToRefreshVisibile = true;
                ControlMainWindowMessage MainWindowMessage = new(this, true);
                _messenger.Publish(MainWindowMessage);
                StepUpCompletedEvent.Set();
                IsDialogWithNoActionVisible = false;

                // The migration check in the catch block is skipped while an action dialog is
                // visible.
                if (!IsDialogServiceWithActionVisible)
                {
                    PerforDSTMigrationForAppLaunchFromToastNotification();
                }
            }
            finally
            {
                log.LogInfo("Entering finally of LoadBiometric");
                // The card is reset here only when no biometric check was asked for. On the
                // biometric path it was already reset after verification.
                if(!_doBiometric)
                {
                    PushNotificationState(false, authenticator, null, null, 0);
                }
                SingletonToastNotificationManageInfo.Instance.RespondToAuthChallengeViewModelParameter = null;
                AuthChallangeParameter = null;
                _isNotificationStillProcessing = false;
                ClickToRefreshVisibile = true;
                StepUpCompletedEvent.Set();

                // Enable drag and drop
                EnableDragDrop = true;

                IsPushNotificationProgress = false;

                log.LogInfo($"Authenticator IsMfaAuthenticatorVisible is {authenticator?.IsMfaAuthenticatorVisible}");
                if (authenticator != null && authenticator.IsMfaAuthenticatorVisible)
                {
                    if (authenticator.MfaAuthenticator.IsOtpAuthPinProtected())
                    {
                        /* Dont show tokencode for PIN Authenticator until PIN is provided */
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

                SelectedAuthenticator = null;

                if (SingletonToastNotificationManageInfo.Instance.IsToastApproveOrBioActionClicked)
                {
                    SingletonToastNotificationManageInfo.Instance.IsToastApproveOrBioActionClicked = false;
                    SingletonToastNotificationManageInfo.Instance.NotificationModelClicked = null;
                }
                // Check and load notifications if any other is pending
                CheckAndLoadNotificationsIfAny();

                List<Notification> pushNotificationList = _notificationService.GetPendingNotifications(true);
                if (pushNotificationList == null || pushNotificationList.Count == 0)
                {
                    if (_policyChangeUpdatePending)
                    {
                        _policyChangeUpdatePending = false;
                        PolicyUpdateChangeViewMfaAuths();
                    }

                    PerforDSTMigrationForAppLaunchFromToastNotification();
                }

                // Publish event which enables the left control panel
                LoadingAuthCompletedMessage message = new(this);
                _messenger.Publish(message);
            }
        }

        /// <summary>
        /// As an async void method, nothing awaits it. Exactly one case is handled per call: the
        /// Windows Hello case returns early, and otherwise the import case is handled if its flag
        /// is set.
        /// </summary>
        private async void ActionDialog()
        {
            using var log = new PrivoDorLogContext(_logger, GetType());

            IsMfaAuthenticatorViewEnabled = true;
            // The flag is cleared first, so a second confirmation does not open the settings
            // again.
            if (_isWindowsHelloNotSet)
            {
                _isWindowsHelloNotSet = false;

                IsDialogServiceWithActionVisible = false;

                // The calling thread is blocked until the call that launches the Windows Hello
                // settings page returns.
                Task.Run(() => ButtonHelper.LaunchSettingsAppWithGroup($"{UriConstants.WINDOWSHELLO_SETTINGS}")).Wait();
                // Ending this notification here clears the flag and sets the event, so the next
                // queued challenge can be shown.
                _isNotificationStillProcessing = false;
                log.LogInfo("User clicked on go to settings . Curren thread is done with processing notification {_isNotificationStillProcessing}");
                StepUpCompletedEvent.Set();
                ClickToRefreshVisibile = true;

                PerforDSTMigrationForAppLaunchFromToastNotification();
                return;
            }

            if (_isSoftwareTokenFileBasedImport)
            {
                try
                {
                    //Enable MFA Authenticator Control
                    IsMfaAuthenticatorViewEnabled = true;
                    IsDialogServiceWithActionVisible = false;
                    _isSoftwareTokenFileBasedImport = false;
                    // An empty or null path is only logged. The dialog flags are already cleared,
                    // and nothing is reloaded.
                    if (string.IsNullOrEmpty(_filepath))
                    {
                        log.LogInfo("Specified filepath is null");
                    }
                    else
                    {
                        // With SDTIDFiles set, the user has agreed to overwrite the existing
                        // tokens, and the file is imported over them. Without it, the import
                        // counts as processed but declined, and the list is reloaded from storage.
                        if (SDTIDFiles != null)
                        {
                            log.LogInfo("User accepted to overwrite the existing software tokens with " + _filepath);
                            _isUserAcceptforOverwriteSoftwareToken = true;
                            await ImportAndOverwriteTokenAsync(_filepath);
                            ReleaseMenuViewControls();
                        }
                        else
                        {
                            // A declined import still raises the processed count.
                            _tokensImportProcessedCount++;
                            log.LogInfo("Import is unsuccessful since user cancel the overwrite operation");
                            ReleaseMenuViewControls();
                            LoadAuthenticators(true, false);
                            LoadingAuthCompletedMessage loadingAuthMessage = new(this);
                            _messenger.Publish(loadingAuthMessage);
                        }
                    }
                }
                catch (Exception)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Fetches pending challenges for every authenticator that has a challenge method and shows
        /// them one after another. The work runs inside Task.Run, so the blocking WaitOne calls run
        /// on a pool thread, not on the caller's thread.
        /// </summary>
        private async void GetNotificationfromserveAsync()
        {
            using var log = new PrivoDorLogContext(_logger, GetType());

            try
            {
                // A new client store is created and initialized for this fetch, and each
                // NotificationQueue below uses it. It is disposed in the finally block.
                _ixbeTraClientID = new SecurIDAccessClientDb();
                _ixbeTraClientID.Initialize();
                await Task.Run(async () =>
                {
                    MfaAuthenticator[] ListofMfaAuth = MfaSecurIDService.GetAuthenticators<MfaAuthenticator>();

                    foreach (MfaAuthenticator authenticator in ListofMfaAuth)
                    {
                        // An authenticator without a challenge method cannot receive push
                        // challenges and is skipped.
                        ChallengeAuthMethod challengeAuthMethod = authenticator.GetAuthMethod<ChallengeAuthMethod>();

                        if (challengeAuthMethod == null)
                        {
                            continue;
                        }

                        AuthChallenge[] authChallenges = await challengeAuthMethod.GetAuthChallenges(default);

                        // An authenticator with no challenges is skipped, and the later
                        // authenticators in the list are still checked.
                        if (authChallenges.Count() <= 0)
                        {
                            log.LogInfo("There are no pending notification from the server.");
                            continue;
                        }

                        // If nothing is being processed, the event is set so the first WaitOne
                        // below returns at once and does not wait for a signal.
                        if (!_isNotificationStillProcessing)
                        {
                            StepUpCompletedEvent.Set();
                        }

                        foreach (AuthChallenge authChallenge in authChallenges)
                        {
                            log.LogInfo($"RefreshButton:Start waiting for StepUpCompletedEvent. Thread ID {Thread.CurrentThread.ManagedThreadId}");
                            // Each challenge waits here until the handling of the one before it
                            // signals the event: a timeout, a cancel, a biometric result or an
                            // error path. For example, with three challenges the second waits
                            // until the first has ended.
                            StepUpCompletedEvent.WaitOne();
                            log.LogInfo($"RefreshButton:Waiting completed for StepUpCompletedEvent. Thread ID {Thread.CurrentThread.ManagedThreadId}");

                            // The shared parameter is replaced for each challenge, so the ending
                            // paths above act on the one being shown now.
                            AuthChallangeParameter = new RespondToAuthChallengeViewModelParameter
                            {
                                AuthChallenge = authChallenge,
                                AuthenticatorUniqueId = authenticator.UniqueId,
                                ChallengeAuthMethod = challengeAuthMethod
                            };

                            // Each challenge is recorded with 60 seconds remaining.
                            _notificationService.AddAuthChallangeAndSecondsRemaining(authChallenge.RefId, authChallenge, 60);

                            // 1 asks for a plain approval (user presence), 2 for one confirmed with
                            // Windows Hello (user verification), as stored notifications are typed.
                            int notificationType = -1; //-1 for unknown , 1 for normal , 2 for biometric

                            if (authChallenge.AuthChallengeType == AuthChallengeType.UVRequired)
                            {
                                notificationType = 2;
                            }
                            else if (authChallenge.AuthChallengeType == AuthChallengeType.UPRequired)
                            {
                                notificationType = 1;
                            }

                            // The challenge is stored under the email and tenant alias of the
                            // account before it is shown.
                            NotificationQueue ns = new NotificationQueue(_logger, _ixbeTraClientID);
                            ns.AddNotification(authenticator.UserAccount.Email, authenticator.UserAccount.TenantAlias, authChallenge);
                            var mainthread = MvvmCross.Mvx.IoCProvider.Resolve<MvvmCross.Base.IMvxMainThreadAsyncDispatcher>();
                            // LoadPushNotification runs on the main thread, because it changes
                            // view-model state that is bound to the UI. It is awaited before the
                            // loop waits for the next signal.
                            await mainthread.ExecuteOnMainThreadAsync(async () => await LoadPushNotification(AuthChallangeParameter, true, notificationType));
                        }


                    }
                });

                return;
            }

            catch (Exception ex)
            {
                // On failure, the event is set and the processing flag is cleared so later
                // refreshes and challenges are not blocked. The dialog without actions is hidden.
                log.LogInfo($"Exception: " + ex.StackTrace);
                StepUpCompletedEvent.Set();
                IsDialogWithNoActionVisible = false;
                _isNotificationStillProcessing = false;
            }
            finally
            {
                // _ixbeTraClientID is a field, so overlapping fetches share it, and the first
                // one to finish disposes it for both.
                _ixbeTraClientID?.Dispose();
                // The field is set to null after disposal, so a later fetch starts with a new
                // instance.
                _ixbeTraClientID = null;
            }

        }

        /// <summary>
        /// Fills the Windows Hello prompt: the title is the localized prompt followed by the
        /// application name, the secondary line is the challenge time, and the body is the email.
        /// </summary>
        private void ShowBiometricDialog(RespondToAuthChallengeViewModelParameter param, string email)
        {
            // Localize the date time format use the current culture            
            var timeStampString = param.AuthChallenge.Timestamp.ToLocalTime().ToString("MMM dd, yyy, hh:mm tt");

            // The time is converted to local time and formatted with a 12-hour clock and an AM/PM
            // marker. The current culture supplies the month name and the marker.
            DialogTitle = Resources.Perform_Windows_Hello + " " + param.AuthChallenge.ApplicationName;
            DialogSecondaryContent = timeStampString ?? "";
            DialogContent = email;

            // The dialog is made visible only after all its text has been set.
            IsDialogWithNoActionVisible = true;
        }
    }
}
