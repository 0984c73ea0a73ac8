/*
 * Rebuilds the authenticator panel of the MFA page from the SDK's current authenticators. It also
 * manages the timers that follow such a rebuild. LoadAuthenticators first refreshes the shared
 * hardware-access flags, then orders the SDK list by the saved id order and sends each
 * authenticator to a type-specific loader. Those loaders build one MfaAuthenticatorModel per
 * authenticator and append it to MfaAuthenticators, updating shared counters, lists and singletons
 * as they go. After loading, either a short scroll timer highlights a newly added entry or a reset
 * timer is started, and each timer has a stop method that unhooks and discards it before a new one
 * is made.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using GongSolutions.Wpf.DragDrop;

using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using PrivoDor.Core.Events;
using PrivoDor.Core.Lang;
using PrivoDor.Core.Models;
using PrivoDor.Core.Navigation_Parameters;
using PrivoDor.Core.Services;
using PrivoDor.Core.Singleton_Instances;
using PrivoDor.Core.Utilities;
using PrivoDor.Logging;
using PrivoDor.Policies;
using PrivoDor.Storage;
using Window = System.Windows.Window;
using EVREREN.SecurID;
using System.Timers;

namespace PrivoDor.Core.ViewModels
{
    /// <summary>
    /// View Model for Mfa Authenticator Page
    /// </summary>
    public partial class MfaAuthenticatorsViewModel : BaseViewModel<BaseMfaAuthViewModelParam>, IDropTarget, IDisposable
    {
        /// <summary>
        /// Loads all the authenticators and populates the accounts panel
        /// </summary>
        public void LoadAuthenticators(bool ignoreScrollUp = false, bool isUnlock = false)
        {
            // The log context is disposed when the method leaves, including on the early returns
            // below, so every exit closes the same logging scope.
            using (PrivoDorLogContext context = new PrivoDorLogContext(_logger, GetType(), "LoadAuthenticators"))
            {
                try
                {
                    // Seconds left in the current minute are written both to the shared timer data
                    // and to the local counter field. For example, at 10:15:45 the value is 60 -
                    // 45 = 15. The range is 1 to 60, never 0.
                    SingletonTimerSyncData.Instance.CurrentRemainingSeconds = counter = 60 - DateTime.Now.Second;
                    // The app timer is started before the firmware check, so that check has to
                    // stop it again when it returns early.
                    StartUniversalAppTimer();
                    // While a firmware upgrade runs, the list is left as it is. The return still
                    // passes through the finally block, so the new-credential and reset-timer
                    // handling below runs on this path too.
                    if (SingletonDs100FirmwareUpdateInfo.Instance.IsFirmwareUpgradeInProgress)
                    {
                        StopUniversalAppTimer();
                        context.LogError("Firmware Upgrade In Progress, hence NOT re-loading the authenticators.");
                        return;
                    }
                    var checkIfFidoVersionSupported = string.Empty;
                    // The out parameter receives the service version string, and the return value
                    // says whether the service is installed.
                    SingletonIsHardwareAccessable.Instance.IsFidoManagementServiceInstalled = MfaSecurIDService.CheckIfFidoServiceInstalled(out checkIfFidoVersionSupported);
                    // A version counts as unsupported only when the service is installed and its
                    // version text equals this one literal exactly, compared by ordinal string
                    // equality.
                    SingletonIsHardwareAccessable.Instance.IsUnsupportedFidoServiceVersionDetected = SingletonIsHardwareAccessable.Instance.IsFidoManagementServiceInstalled && !string.IsNullOrEmpty(checkIfFidoVersionSupported) && checkIfFidoVersionSupported == "1.0.0.173";
                    if (SingletonIsHardwareAccessable.Instance.IsFidoManagementServiceInstalled)
                    {
                        if (SingletonIsHardwareAccessable.Instance.IsUnsupportedFidoServiceVersionDetected)
                        {
                            context.LogError("Unsupported RSA FIDO Management Service Version Detected: v" + checkIfFidoVersionSupported);
                            // An unsupported service forces hardware access off. The block below
                            // then cannot turn it back on, because it also checks the unsupported
                            // flag.
                            SingletonIsHardwareAccessable.Instance.IsHardwareAccessable = false;
                        }
                        else
                        {
                            context.LogInfo("Supported RSA FIDO Management Service Version Detected: v" + checkIfFidoVersionSupported);
                        }
                    }
                    else
                    {
                        context.LogInfo("RSA FIDO Management Service is NOT detected.");
                    }

                    // Hardware access is only re-evaluated when it is currently off. A value of
                    // true from an earlier load is kept without being checked again.
                    if (!SingletonIsHardwareAccessable.Instance.IsHardwareAccessable)
                    {
                        var hwAuthenticators = MfaSecurIDService.GetAuthenticators<HwAuthenticator>();
                        // Only the first hardware authenticator returned decides access. An empty
                        // list, a first entry that cannot reach the hardware, or an unsupported
                        // service version each lead to the else branch.
                        if (hwAuthenticators.Count() > 0 && hwAuthenticators[0].CanAccessHardware && !SingletonIsHardwareAccessable.Instance.IsUnsupportedFidoServiceVersionDetected)
                        {
                            SingletonIsHardwareAccessable.Instance.IsHardwareAccessable = true;
                        }
                        else
                        {
                            SingletonIsHardwareAccessable.Instance.IsHardwareAccessable = false;
                            // The masked flag is only ever set to true here. It records that a
                            // device has been masked at least once.
                            SingletonIsHardwareAccessable.Instance.IsAtleastOnceDeviceIsMasked = true;
                        }
                    }

                    // The result is treated as an array below, because its Length is logged and it
                    // is copied with CopyTo.
                    var listOfAuthenticatorsFromSDK = GetListOfAuthenticatorsFromSDK();

                    // Null and empty are handled the same way: there is no active user, so the
                    // page is cleared and left.
                    if (listOfAuthenticatorsFromSDK == null || listOfAuthenticatorsFromSDK.Count() <= 0)
                    {
                        // Clearing the OTP protection and the PIN retries runs on a thread-pool
                        // task that is not awaited. Navigation and clearing go ahead without
                        // waiting for it.
                        _ = Task.Run(async () =>
                        {
                            RemoveOtpProtectionFromSDK();
                            ClearPinRetriesInDb();
                        });

                        // Navigation to the home page is held back while a token import, a DST
                        // migration that needs a password, or a SID-based import is still in
                        // progress. Those flows keep the user on this page.
                        if (!_isTokenImportStillProcessing && !_isDSTMigrationRequirePassword && !_isUserSIDBasedImportIsInProgress)
                        {
                            NavigationService.Navigate<HomeViewModel>();
                        }
                        MfaAuthenticators.Clear();
                        context.LogInfo("There are no credentials to load the authenticators. Returning from the load authenticator");

                        return; // no active user
                    }
                    context.LogInfo($"Total authenticators from SDK = {listOfAuthenticatorsFromSDK.Length}");

                    // Starts as a copy of the SDK order. When a saved order exists, matched items
                    // come first and the remaining SDK items follow in SDK order.
                    Authenticator[] sortedAuthenticators = new Authenticator[listOfAuthenticatorsFromSDK.Length];
                    // The starting value is true. LoadMFAAuthenticator can overwrite it through
                    // its ref parameter, and it is forced back to true when no MFA authenticator
                    // was loaded.
                    bool isFlagUpdateRequired = true;
                    listOfAuthenticatorsFromSDK.CopyTo(sortedAuthenticators, 0);

                    // These are the saved ids in display order, compared below against each
                    // authenticator's UniqueId.
                    string[] authenticatorOrderList = GetListFromDB();

                    // With no saved order, the SDK array itself is used and the copy made above is
                    // dropped.
                    if (authenticatorOrderList == null)
                    {
                        // No authenticator order is saved in the database
                        sortedAuthenticators = listOfAuthenticatorsFromSDK;
                    }
                    else
                    {
                        // Blank and whitespace-only ids and repeated ids are removed first. This
                        // stops a duplicate saved id from placing the same authenticator twice.
                        authenticatorOrderList = authenticatorOrderList.Where(s => !string.IsNullOrWhiteSpace(s)).Distinct().ToArray();
                        int i = 0;
                        // If every saved id was blank, the filtered array is empty and the SDK
                        // order is used unchanged.
                        if (authenticatorOrderList == null || authenticatorOrderList.Length == 0)
                        {
                            sortedAuthenticators = listOfAuthenticatorsFromSDK;
                        }
                        else
                        {
                            context.LogInfo($"Total count of authenticators from storage = {authenticatorOrderList.Length}");
                            // One slot is made per saved id. Slots for saved ids with no matching
                            // authenticator stay null.
                            sortedAuthenticators = new Authenticator[authenticatorOrderList.Length];
                            // The index i advances once per saved id, whether or not it matched,
                            // so each saved id has its own slot. Unmatched slots are dropped
                            // afterwards.
                            foreach (string serialNumber in authenticatorOrderList)
                            {
                                if (string.IsNullOrEmpty(serialNumber))
                                {
                                    break;
                                }

                                // Matching is by exact ordinal comparison of UniqueId. An
                                // authenticator counts only if it is one of the four checked
                                // types, and the first match ends the search for that saved id.
                                foreach (Authenticator authenticator in listOfAuthenticatorsFromSDK)
                                {
                                    //Check uniqueKey is MFAuthenticator first before trying to cast it to the MFAauthenticator
                                    if (authenticator is MfaAuthenticator)
                                    {
                                        if (serialNumber.Equals(authenticator.UniqueId, StringComparison.Ordinal))
                                        {
                                            sortedAuthenticators[i] = authenticator;
                                            break;
                                        }
                                    }
                                    //Check uniqueKey is DS100Authenticator 
                                    if (authenticator is DS100Authenticator)
                                    {
                                        // The DS100 branch casts before reading UniqueId. The
                                        // comparison is the same ordinal match as in the other
                                        // branches.
                                        DS100Authenticator dS100Authenticator = (DS100Authenticator)authenticator;
                                        if (serialNumber.Equals(dS100Authenticator.UniqueId, StringComparison.Ordinal))
                                        {
                                            sortedAuthenticators[i] = authenticator;
                                            break;
                                        }
                                    }
                                    //Check uniqueKey is FidoKeyAuthenticator 
                                    if (authenticator is FidoKeyAuthenticator)
                                    {
                                        if (serialNumber.Equals(authenticator.UniqueId, StringComparison.Ordinal))
                                        {
                                            sortedAuthenticators[i] = authenticator;
                                            break;
                                        }
                                    }

                                    //Check uniqueKey is Software Token
                                    if (authenticator is SoftwareTokenAuthenticator)
                                    {
                                        if (serialNumber.Equals(authenticator.UniqueId, StringComparison.Ordinal))
                                        {
                                            sortedAuthenticators[i] = authenticator;
                                            break;
                                        }
                                    }
                                }
                                // Example: with SDK order [A, B, C] and saved ids [C, X, A], the
                                // slots become [C, null, A], because X matches nothing.
                                i++;
                            }
                            // Continuing the example, dropping the null slots gives [C, A].
                            Authenticator[] placedAuthenticators = sortedAuthenticators.Where(a => a != null).ToArray();
                            // Authenticators missing from the saved order are appended in SDK
                            // order. In the example, B is added to give [C, A, B]. New devices
                            // that were never saved therefore appear at the end.
                            sortedAuthenticators = placedAuthenticators.Concat(listOfAuthenticatorsFromSDK.Where(a => !placedAuthenticators.Contains(a))).ToArray();
                        }
                    }

                    // The visible collection is cleared only after ordering succeeds, so an
                    // exception in the ordering code leaves the previous entries on screen.
                    MfaAuthenticators.Clear();

                    int totalCountOfAuth = 0;
                    int totalCountOfSoftToken = 0;
                    bool isScreenShareEnabled = false;
                    // This is reset before the rebuild so that no value from the previous load
                    // carries over.
                    firstVisibleOtpAuthMethod = null;
                    // The type tests run in this order, and the first one that matches wins. Any
                    // authenticator that is not DS100, FIDO key or MFA is cast to a software
                    // token. If that cast fails, the exception goes to the outer catch and the
                    // remaining authenticators are not loaded.
                    foreach (Authenticator authenticator in sortedAuthenticators)
                    {
                        context.LogInfo("Checking and adding current Fido/Onyx available Keys.");
                        if (authenticator is DS100Authenticator)
                        {
                            LoadDS100Authenticator(authenticator);
                        }
                        else if (authenticator is FidoKeyAuthenticator)
                        {
                            LoadFidoAuthenticator(authenticator);
                        }
                        else if (authenticator is MfaAuthenticator)
                        {
                            // The ref arguments gather results across the loop. The PIN flag ends
                            // up holding the value set by the last MFA authenticator that was
                            // checked. The count rises by one per MFA entry. The screen-share flag
                            // becomes true once any tenant needs it.
                            LoadMFAAuthenticator(isUnlock, ref isFlagUpdateRequired, ref totalCountOfAuth, authenticator, ref isScreenShareEnabled);
                        }
                        else
                        {
                            // This local counter only tracks software tokens in this pass.
                            // LoadSoftwareTokens separately increments the numberOfSoftTokens
                            // field.
                            totalCountOfSoftToken++;
                            LoadSoftwareTokens((SoftwareTokenAuthenticator)authenticator);
                        }
                    }

                    CheckAndClearPinDb();

                    // The click-to-refresh button is enabled only when at least one MFA
                    // authenticator was loaded. Otherwise it is hidden and the PIN flag is reset
                    // to true.
                    if (totalCountOfAuth >= 1)
                    {
                        EnableClickToRefreshButton();
                    }
                    else
                    {
                        isFlagUpdateRequired = true;
                        ClickToRefreshVisibile = false;
                    }

                    // Display affinity is turned on for the window only if at least one loaded MFA
                    // tenant matched the rule in IsDisplayAffinityNeedsToBeEnabled.
                    SendMessageToEnableOrDisableDisplayAffinity(isScreenShareEnabled);
                    // This runs after the collection is rebuilt, so time and token values are
                    // refreshed for every new model at once.
                    UpdateViewWithLatestTimeAndToken(UpdateTimerViewType.AllCred);

                    // The working arrays are disposed where supported and then released. Their
                    // elements stay referenced by the models that were added to MfaAuthenticators.
                    sortedAuthenticators.DisposeIfDisposable();
                    authenticatorOrderList.DisposeIfDisposable();
                    listOfAuthenticatorsFromSDK.DisposeIfDisposable();

                    sortedAuthenticators = null;
                    authenticatorOrderList = null;
                    listOfAuthenticatorsFromSDK = null;
                }
                catch (Exception ex)
                {
                    // Only the message is logged, and the exception is not rethrown. The finally
                    // block still runs, so the timers are set up even after a failed load.
                    context.LogError("Exception Caught: " + ex.Message);
                }
                finally
                {
                    // This is a one-shot request: the flag is cleared before it is acted on, so
                    // the highlight happens once per request.
                    if (_checkForNewCred == true)
                    {
                        _checkForNewCred = false;
                        // The newest credential is taken to be the last entry in the collection.
                        // This matches the ordering above, where authenticators without a saved
                        // position come last.
                        if (MfaAuthenticators != null && MfaAuthenticators.Count > 0)
                        {
                            IsNewCredAdded = true;
                            // Setting ignoreScrollUp here skips the reset block below. The list
                            // stays on the highlighted entry instead of scrolling back up.
                            ignoreScrollUp = true;
                            SelectedAuthenticator = MfaAuthenticators[MfaAuthenticators.Count - 1];
                            SelectedAuthenticator.IsNewCredentialFocus = true;
                            NewCredentialAddedModel = MfaAuthenticators[MfaAuthenticators.Count - 1];
                            StartScrollTimer();
                        }
                    }
                    if (!ignoreScrollUp)
                    {
                        // The reset timer ticks once per second starting from 5. Any previous
                        // reset timer is stopped first, so only one is ever running.
                        this.Reset = true;
                        StopResetTimer();
                        resetTimer = new DispatcherTimer();
                        resetTimer.Interval = TimeSpan.FromSeconds(1);
                        resetTimer.Tick += ResetTimer_Tick;
                        timeRemainingForReset = 5;
                        resetTimer.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Stops and discards the reset timer. The handler is unhooked before stopping, so the old
        /// timer cannot call ResetTimer_Tick again, and the field is nulled so a later call does
        /// nothing.
        /// </summary>
        private void StopResetTimer()
        {
            if (resetTimer != null)
            {
                resetTimer.Tick -= ResetTimer_Tick;
                resetTimer.Stop();
                resetTimer = null;
            }
        }

        /// <summary>
        /// This is a System.Timers timer, so Elapsed runs on a thread-pool thread, not the UI
        /// dispatcher. Because AutoReset is true, it fires every interval until stopped.
        /// </summary>
        private void StartScrollTimer()
        {
            // Any running scroll timer is torn down first, so there is never more than one.
            StopScrollTimer();
            scrollTimer = new System.Timers.Timer();
            scrollTimer.Interval = 1000;
            scrollTimer.AutoReset = true;
            scrollTimer.Elapsed += ScrollTimer_Elapsed;

            // With a 1000 ms interval and a starting value of 2, the highlight is cleared on the
            // second Elapsed call, about two seconds after starting.
            isNewCredAddedScrollTime = 2;
            // Setting Enabled to true and calling Start have the same effect on a System.Timers
            // timer, so the timer starts once.
            scrollTimer.Enabled = true;
            scrollTimer.Start();
        }

        /// <summary>
        /// Unhooks, stops and closes the scroll timer, then nulls the field so repeat calls do
        /// nothing.
        /// </summary>
        private void StopScrollTimer()
        {
            if (scrollTimer != null)
            {
                scrollTimer.Elapsed -= this.ScrollTimer_Elapsed;
                scrollTimer.Stop();
                scrollTimer.Close();
                scrollTimer = null;
            }
        }

        /// <summary>
        /// Each call counts down by one. For example, 2 becomes 1 on the first call and 0 on the
        /// second, which clears the highlight and the selection and then stops and closes the
        /// timer. This runs on a thread-pool thread. The empty catch keeps any exception from
        /// leaving the timer callback.
        /// </summary>
        private void ScrollTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                isNewCredAddedScrollTime--;
                if (isNewCredAddedScrollTime <= 0)
                {
                    IsNewCredAdded = false;
                    SelectedAuthenticator = null;

                    if (scrollTimer != null)
                    {
                        scrollTimer.Stop();
                        scrollTimer.Close();
                        scrollTimer = null;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Builds one MFA model, appends it to MfaAuthenticators and reports back through the ref
        /// parameters. The PIN flag is changed only when isUnlock is false. The MFA count always
        /// goes up by one. The screen-share flag only ever changes from false to true.
        /// </summary>
        private void LoadMFAAuthenticator(bool isUnlock, ref bool isPinRequiredForMfaAuthenticator, ref int numberOfMfaAuths, Authenticator auth, ref bool isScreenShareEnable)
        {
            var emailId = string.Empty;
            var friendlyName = string.Empty;
            var tenantAlias = string.Empty;
            bool isPinProtected = false;
            List<int> listOfMinLengthOfPin = new List<int>();
            MfaAuthenticator mfaAuthenticator = (MfaAuthenticator)auth;
            emailId = mfaAuthenticator.UserAccount.Email;
            friendlyName = mfaAuthenticator.FriendlyName;
            // When no friendly name is set, the tenant alias is shown in its place.
            if (string.IsNullOrEmpty(friendlyName))
            {
                friendlyName = mfaAuthenticator.UserAccount.TenantAlias;
            }
            tenantAlias = mfaAuthenticator.UserAccount.TenantAlias;

            // Once an earlier authenticator in the same load has turned screen-share protection
            // on, later tenants are not checked. The shared singleton therefore keeps the value
            // true from that match.
            if (!isScreenShareEnable)
            {
                if (IsDisplayAffinityNeedsToBeEnabled(tenantAlias))
                {
                    isScreenShareEnable = true;
                }
            }

            // On unlock, the entry is shown as unprotected and the caller's PIN flag is left
            // unchanged.
            if (isUnlock)
            {
                isPinProtected = false; ;
            }
            else
            {
                isPinProtected = mfaAuthenticator.IsOtpAuthPinProtected();
                if (isPinProtected)
                {
                    // The cached PIN policy is read only for protected authenticators. Its minimum
                    // PIN length goes into a list that exists only inside this method.
                    AuthenticatorPinPolicy tryGetPolicies = mfaAuthenticator.GetCachedAuthenticatorPolicy<AuthenticatorPinPolicy>();
                    listOfMinLengthOfPin.Add(tryGetPolicies.PinMinLength);
                    isPinRequiredForMfaAuthenticator = true;

                    // The field is set to true here alongside the ref flag. This method never sets
                    // the field back to false.
                    _isPinRequiredForMfaAuthenticator = true;
                }
                else
                {
                    isPinRequiredForMfaAuthenticator = false;
                }
            }

            MfaAuthenticatorModel key = new MfaAuthenticatorModel();
            {
                key.FriendlyName = friendlyName;
                key.Email = emailId;
                key.TenantAlias = tenantAlias;
                key.MfaAuthenticator = mfaAuthenticator;
                key.ViewTokencode = Resources.ViewStTokencodeBtnContent;
                // The unlock and lock indicators are always opposites of each other, chosen by
                // isPinProtected.
                key.IsTokencodeUnlockVisible = !isPinProtected;
                key.IsTokencodeLockVisible = isPinProtected;
                // Every MFA model receives the same current _pin value held by the view model.
                key.ProtectedPin = _pin;
                key.FriendlyNameButtonVisibility = false;
                key.DoneEditButtonClickedVisibility = false;
                key.CancelEditButtonClickedVisibility = false;
                key.EditFriendlyNameBtnCommand = new MvxCommand<IMvxCommand>(MakeFriendlyNamEditable);

                key.CopiedToolTipText = Resources.Mfa_Auth_Token_Copied;
                key.DoneButtonCommand = new MvxCommand<IMvxCommand>(OnDoneButtonClick);
                key.CancelEditButtonCommand = new MvxCommand<IMvxCommand>(OnCancelButtonClick);

                key.TokenSerialNumberLabelTextVisibility = false;
                key.TokenExpirationDateLabelTextVisibility = false;
                key.CopyIcon = char.ConvertFromUtf32(0x000E8C8);
                key.EditIcon = char.ConvertFromUtf32(0x000E70F);
                key.DoneIcon = char.ConvertFromUtf32(0x000E8FB);
                key.DeleteIcon = char.ConvertFromUtf32(0x000E74D);
                key.TokenInfoIcon = char.ConvertFromUtf32(0x000E946);
                key.ViewTokenCodeCommand = new MvxCommand<IMvxCommand>(OnViewTokenCodeClick);

                key.SecurIDPushNotificationText = Resources.PushNotificationHeadingText;
                key.SecurIDPushNotificationSignLabelVisibility = false;
                key.SecurIDAuthTokenInfoButtonVisibility = true;
                key.SecurIDFedRampTextLabel = String.Format(Lang.Resources.SecurIDFedRampText_Label);
                key.SecurIDFedRampTextLabelVisibility = false;
                key.SecurIDFedRampCodeLabelVisibility = false;
                key.SecurIDFedRampConfirmCodesListVisibility = false;
                key.SecurIDFedRampInputCodeVisibility = false;
                key.SecurIDPushNotificationDeviceLabelVisibility = false;
                key.SecurIDPushNotificationDateLabelVisibility = false;
                key.SecurIDPushNotificationDenyButtonVisibility = false;
                key.SecurIDPushNotificationApproveButtonVisibility = false;
                key.SecurIDPushNotificationUseBiometricButtonVisibility = false;
                key.PushNotificationDeny = new MvxCommand(this.PushNotificationDeny);
                key.PushNotificationApprove = new MvxCommand(this.PushNotificationApprove);
                key.PushNotificationUseBiometric = new MvxCommand(this.PushNotificationUseBiometric);

                key.IsEmailIDVisible = true;
                key.IsMfaAuthenticatorVisible = true;
                key.IsFidoAuthenticatorVisible = false;
                key.IsSoftwareTokenVisible = false;
                key.CurrentAuthMethodForMfa = mfaAuthenticator.GetAuthMethod<OtpAuthMethod>();
                key.IsLoadedAfterHwChanged = IsGeneratedAfterHwChangeEvent;
                // The key joins the email and the tenant alias with an underscore. For example,
                // "user" and "tenant" become "user_tenant".
                key.AuthenticatorCounter = key.Email + "_" + key.TenantAlias;
                // The scroll height is the window height minus 100. For example, a 700-unit window
                // gives 600.
                key.MaxHeightOfIndividualScroll = SingletonAmOtpAuthPwdToken.Instance.CurrentWindowHeight - 100;


                MfaAuthenticators.Add(key);

                numberOfMfaAuths++;
                // Only unprotected entries go into listOfVisibleMfa and numberOfVisibleMfa. This
                // method adds to them and does not reset them.
                if (!isPinProtected)
                {
                    listOfVisibleMfa.Add(key);
                    numberOfVisibleMfa++;
                }
            }
        }

        /// <summary>
        /// Returns true for the exact alias "eng-access" or any alias starting with "titans", and
        /// stores the same answer in the shared display-affinity singleton. Equals compares
        /// ordinally, so letter case matters. A null alias throws.
        /// </summary>
        private bool IsDisplayAffinityNeedsToBeEnabled(string tenantAlias)
        {
            if (tenantAlias.Equals("eng-access") || tenantAlias.StartsWith("titans"))
            {
                SingletonEnableOrDisableWindowDisplayAffinity.Instance.IsDisplayAffinityNeedsToBeEnabled = true;
                return true;
            }
            else
            {
                SingletonEnableOrDisableWindowDisplayAffinity.Instance.IsDisplayAffinityNeedsToBeEnabled = false;
                return false;
            }
        }
        /// <summary>
        /// Loads the software tokens
        /// </summary>
        /// <param name="auth">Authenciator instance</param>
        private void LoadSoftwareTokens(SoftwareTokenAuthenticator auth, bool IsFromFileImport = false)
        {
            // Exceptions here are logged and swallowed inside this method, so one bad software
            // token does not stop the rest of the load.
            using (PrivoDorLogContext context = new PrivoDorLogContext(_logger, GetType(), "LoadSoftwareTokens"))
            {
                try
                {
                    context.LogInfo("Checking and adding current Software Token available Keys.");
                    // A null token adds no model and leaves numberOfSoftTokens unchanged.
                    if (auth != null)
                    {
                        context.LogInfo("Adding Software Token: " + auth.FriendlyName + " to MvxObservableCollection<MfaAuthenticators>");

                        MfaAuthenticatorModel softwareAuthenticatorModel = new MfaAuthenticatorModel(); // load soft token
                        {
                            softwareAuthenticatorModel.SoftwareTokenAuthenticator = auth;
                            softwareAuthenticatorModel.IsMfaAuthenticatorVisible = false;
                            softwareAuthenticatorModel.IsFidoAuthenticatorVisible = false;
                            softwareAuthenticatorModel.IsSoftwareTokenVisible = true;
                            softwareAuthenticatorModel.STFriendlyName = auth.FriendlyName;
                            softwareAuthenticatorModel.STEditFriendlyNameBtnCommand = new MvxCommand<IMvxCommand>(MakeSTFriendlyNamEditable);
                            softwareAuthenticatorModel.STDoneButtonCommand = new MvxCommand<IMvxCommand>(OnSTDoneButtonClick);
                            softwareAuthenticatorModel.EnterPressedByUserDuringStNameChangeCommand = new MvxCommand<IMvxCommand>(OnSTDoneButtonClick);
                            softwareAuthenticatorModel.CopyIcon = char.ConvertFromUtf32(0x000E8C8);
                            softwareAuthenticatorModel.STFriendlyNameButtonVisibility = false;
                            softwareAuthenticatorModel.STDoneEditButtonClickedVisibility = false;
                            softwareAuthenticatorModel.IsSTFriendlyNameNonEditVisible = true;
                            softwareAuthenticatorModel.StEnterNewPinTag = Resources.EnterPinHeading;
                            softwareAuthenticatorModel.DeleteIcon = char.ConvertFromUtf32(0x000E74D);
                            softwareAuthenticatorModel.TokenInfoIcon = char.ConvertFromUtf32(0x000E946);
                            softwareAuthenticatorModel.EditIcon = char.ConvertFromUtf32(0x000E70F);
                            softwareAuthenticatorModel.DoneIcon = char.ConvertFromUtf32(0x000E8FB);
                            softwareAuthenticatorModel.NextTokenCodeBtnIcon = char.ConvertFromUtf32(0x000E893);
                            softwareAuthenticatorModel.NextTokenCodeBtnToolTip = Resources.NextTokencodeToolTipMessage;
                            // The PIN-locked view is the default. It stays in place unless the
                            // pin-type branches below replace it.
                            softwareAuthenticatorModel.IsSTPinLock = true;
                            softwareAuthenticatorModel.StCopyDisplayText = Resources.Mfa_Auth_Token_Copied;
                            softwareAuthenticatorModel.SubmitButtonName = Resources.Add_Account_Submit_Btn_Content;
                            softwareAuthenticatorModel.IsOtpAuthPasswordProtected = SingletonAmOtpAuthPwdToken.Instance.IsOtpAuthPwdProtected;
                            softwareAuthenticatorModel.UniqueIdOfSoftToken = auth.UniqueId;
                            softwareAuthenticatorModel.MaxHeightOfIndividualScroll = SingletonAmOtpAuthPwdToken.Instance.CurrentWindowHeight - 100;

                            var otpAuthMethod = auth.GetAuthMethod<OtpAuthMethod>();
                            // The model keeps the OTP method even when it is null. In that case a
                            // model with no serial-based counter is still added.
                            softwareAuthenticatorModel.OtpAuthMethod = otpAuthMethod;

                            if (otpAuthMethod != null)
                            {
                                context.LogInfo("Adding Software Token with Serial Number: " + otpAuthMethod.TokenMetadata.TokenSerialNumber);

                                var tokenMetadata = otpAuthMethod.TokenMetadata;
                                // When the expiry check returns true, the pin-type view setup
                                // below is skipped and the expiry state is what gets shown. Only
                                // the counter key is still set.
                                if (!softwareAuthenticatorModel.UpdateSoftwareTokenExpiryWarning(tokenMetadata, softwareAuthenticatorModel.SoftwareTokenAuthenticator.FriendlyName,
                                    SingletonGPOSettingData.Instance.IsSoftwareCredentialExpirationNotificationEnabled,
                                    SingletonGPOSettingData.Instance.GetConfiguredDaysToShowExpiredNotificationForSC,
                                    SingletonGPOSettingData.Instance.RenewalURL))
                                {
                                    //Added the below condition to fetch the token code for the newly added token which has a blank password
                                    if (tokenMetadata.TokenPinType == TokenPinType.SystemGenerated || tokenMetadata.TokenPinType == TokenPinType.Fob)
                                    {
                                        if (tokenMetadata.TokenPinType == TokenPinType.SystemGenerated)
                                        {
                                            softwareAuthenticatorModel.IsPinlessType = true;
                                            softwareAuthenticatorModel.IsFobStyleType = false;
                                        }
                                        else
                                        {
                                            softwareAuthenticatorModel.IsPinlessType = false;
                                            softwareAuthenticatorModel.IsFobStyleType = true;
                                        }

                                        // If OTP password protection is on but no password token
                                        // is held yet, the token is shown in the
                                        // password-protected view with both PIN indicators hidden.
                                        if (SingletonAmOtpAuthPwdToken.Instance.IsOtpAuthPwdProtected && SingletonAmOtpAuthPwdToken.Instance.OtpAuthPwdToken == null)
                                        {
                                            context.LogInfo($"Soft Token :{softwareAuthenticatorModel.STFriendlyName} is of Pinless/Fobstyle type.");
                                            softwareAuthenticatorModel.IsPwdProtectedViewForPinless = true;
                                            softwareAuthenticatorModel.IsStPinUnlock = false;
                                            softwareAuthenticatorModel.IsSTPinLock = false;
                                        }
                                        else
                                        {
                                            // Otherwise the shared password token is passed in,
                                            // which may be null when protection is off, and the
                                            // view is updated. A file import passes false and a
                                            // normal load passes true.
                                            softwareAuthenticatorModel.OtpAuthPasswordProtectionToken = SingletonAmOtpAuthPwdToken.Instance.OtpAuthPwdToken;
                                            if (IsFromFileImport)
                                            {
                                                softwareAuthenticatorModel.UpdateSoftwareTokenView(false);
                                            }
                                            else
                                            {
                                                softwareAuthenticatorModel.UpdateSoftwareTokenView(true);
                                            }
                                        }
                                    }
                                    else if (SingletonAmOtpAuthPwdToken.Instance.IsOtpAuthPwdProtected && SingletonAmOtpAuthPwdToken.Instance.OtpAuthPwdToken == null)
                                    {
                                        context.LogInfo($"Soft Token :{softwareAuthenticatorModel.STFriendlyName} is of Pinless/Fobstyle type.");
                                        softwareAuthenticatorModel.IsPwdProtectedViewForPinless = true;
                                        softwareAuthenticatorModel.IsStPinUnlock = false;
                                        softwareAuthenticatorModel.IsSTPinLock = false;
                                    }
                                }
                                // Software tokens are keyed by their token serial number. MFA
                                // entries use email and tenant instead.
                                softwareAuthenticatorModel.AuthenticatorCounter = tokenMetadata.TokenSerialNumber;

                                // The metadata is disposed after its serial number has been copied
                                // into the model.
                                tokenMetadata.DisposeIfDisposable();
                                tokenMetadata = null;
                            }

                            MfaAuthenticators.Add(softwareAuthenticatorModel); // inserting soft token to collection
                            numberOfSoftTokens++;
                            if (otpAuthMethod != null)
                            {
                                otpAuthMethod.DisposeIfDisposable();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    context.LogError("Exception Caught: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Loads the ds100 authenticator.
        /// </summary>
        /// <param name="auth">Authenciator instance</param>
        private void LoadDS100Authenticator(Authenticator auth, bool IsKeyInserted = false)
        {
            // The cast sits outside the try, so a non-DS100 argument throws to the caller instead
            // of being masked.
            using (PrivoDorLogContext context = new PrivoDorLogContext(_logger, GetType(), "LoadDS100Authenticator"))
            {
                DS100Authenticator dS100Authenticator = (DS100Authenticator)auth;
                try
                {
                    // Without hardware access the device is handed to MaskDS100Card and no full
                    // model is built.
                    if (!SingletonIsHardwareAccessable.Instance.IsHardwareAccessable)
                    {
                        MaskDS100Card(IsKeyInserted, dS100Authenticator);
                    }
                    else
                    {
                        context.LogInfo("Adding OnyxAuthenticator: " + dS100Authenticator.ProductName + " to MvxObservableCollection<MfaAuthenticators>");
                        MfaAuthenticatorModel onyxAuthenticatorModel = new MfaAuthenticatorModel(); // load ds100 authenticator
                        {
                            // The model is given the navigation and SecurID services here,
                            // apparently for its own commands.
                            onyxAuthenticatorModel.NavigationService = mvxNavigationService;
                            onyxAuthenticatorModel.mfaSecurIDService = _mfaSecurIdService;
                            onyxAuthenticatorModel.DS100Authenticator = dS100Authenticator;
                            onyxAuthenticatorModel.IsDS100Token = true;
                            onyxAuthenticatorModel.FidoAuthenticatorModel.SerialNumber = dS100Authenticator.SerialNumber;
                            onyxAuthenticatorModel.IsDS100Token = true;
                            onyxAuthenticatorModel.IsNonDS100Token = false;
                            onyxAuthenticatorModel.IsMfaAuthenticatorVisible = false;
                            onyxAuthenticatorModel.IsSoftwareTokenVisible = false;
                            // This branch runs only when hardware access is true, so the FIDO
                            // panel is shown and the DS100 lock icon is hidden.
                            onyxAuthenticatorModel.IsFidoAuthenticatorVisible = SingletonIsHardwareAccessable.Instance.IsHardwareAccessable;
                            onyxAuthenticatorModel.Ds100AuthenticatorModel.IsDS100DeviceLockVisible = !SingletonIsHardwareAccessable.Instance.IsHardwareAccessable;
                            // A completed update and a cancelled update share the same handler. A
                            // failed update reloads all authenticators instead.
                            onyxAuthenticatorModel.Ds100AuthenticatorModel.UpdateProgressCompleteDoneCommand = new MvxCommand(UpdateViewAfterDoneButtonClickedForDs100);
                            onyxAuthenticatorModel.Ds100AuthenticatorModel.UpdateProgressFailedDoneCommand = new MvxCommand(ReloadAuthenticators);
                            onyxAuthenticatorModel.Ds100AuthenticatorModel.UpdateProgressCancelledDoneCommand = new MvxCommand(UpdateViewAfterDoneButtonClickedForDs100);
                            onyxAuthenticatorModel.HwOtpAuthMethod = dS100Authenticator.GetAuthMethod<HwOtpAuthMethod>();
                            // SetProperties is called after the DS100 authenticator and its
                            // hardware OTP method have been assigned.
                            onyxAuthenticatorModel.SetProperties();
                            onyxAuthenticatorModel.AuthenticatorCounter = onyxAuthenticatorModel.DS100Authenticator.UniqueId;
                            onyxAuthenticatorModel.MaxHeightOfIndividualScroll = SingletonAmOtpAuthPwdToken.Instance.CurrentWindowHeight - 100;

                            // A newly inserted key goes to the top of the list. Its stored order
                            // entry is deleted and then recorded again, and a
                            // LoadingAuthCompletedMessage is published. LoadAuthenticators calls
                            // this with the default false, so during a full load the key is
                            // appended in order.
                            if (IsKeyInserted)
                            {
                                MfaAuthenticators.Insert(0, onyxAuthenticatorModel);

                                DeleteEntryFromTheStorage(dS100Authenticator.UniqueId);
                                UpdateUniqueIdInDB(dS100Authenticator.UniqueId);
                                LoadingAuthCompletedMessage loadingAuthCompletedMessage = new LoadingAuthCompletedMessage(this);
                                _messenger.Publish(loadingAuthCompletedMessage);
                            }
                            else
                            {
                                MfaAuthenticators.Add(onyxAuthenticatorModel);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while building the model falls back to showing the device
                    // masked, the same way as when hardware access is off.
                    context.LogError("Exception occured while adding to MvxObservableCollection<MfaAuthenticators>: " + ex.Message);
                    MaskDS100Card(IsKeyInserted, dS100Authenticator);
                }
            }
        }
    }
}
