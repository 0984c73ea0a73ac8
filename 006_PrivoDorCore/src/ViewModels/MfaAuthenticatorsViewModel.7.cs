/*
 * Builds and maintains the authenticator cards in MfaAuthenticators, and handles per-card
 * friendly-name edits and deletion. Hardware keys become either fully populated cards or masked
 * cards, depending on SingletonIsHardwareAccessable. A key reported as inserted goes to index 0,
 * is passed to DeleteEntryFromTheStorage and UpdateUniqueIdInDB, and triggers a
 * LoadingAuthCompletedMessage on _messenger; keys found during a normal load are appended. A
 * timer-driven pass walks the same collection and refreshes countdowns and tokencodes according to
 * an UpdateTimerViewType, using the shared remaining-seconds value in SingletonTimerSyncData.
 * Friendly-name edits switch a card's visibility flags into an edit state, then validate the
 * length and send the name through UpdateFriendlyNameInSDK, restoring the saved name when
 * validation fails.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using MvvmCross.Navigation;
using PrivoDor.Core.Navigation_Parameters;
using PrivoDor.Core.Models;
using PrivoDor.Core.Services;
using System.Threading.Tasks;
using System.Linq;
using PrivoDor.Logging;
using EVREREN.SecurID;
using System.Windows;
using System.Resources;
using System.Windows.Controls;
using PrivoDor.Core.Lang;
using System.Diagnostics;
using GongSolutions.Wpf.DragDrop;
using PrivoDor.Core.Singleton_Instances;
using PrivoDor.Core.Utilities;
using Newtonsoft.Json;
using PrivoDor.Core.Events;
using MvvmCross.Plugin.Messenger;
using System.Windows.Threading;


namespace PrivoDor.Core.ViewModels
{
    public partial class MfaAuthenticatorsViewModel : BaseViewModel<BaseMfaAuthViewModelParam>, IDropTarget, IDisposable
    {
        #region "FUnctions & Methods"
        /// <summary>
        /// Builds a masked card for a DS100 authenticator. The device's details are not shown; the
        /// card gets only the DS100 info view and a locked command. When IsKeyInserted is true the
        /// card goes first and the insertion bookkeeping runs; otherwise the card is appended.
        /// </summary>
        private void MaskDS100Card(Boolean IsKeyInserted, DS100Authenticator ds100Auth)
        {
            // The model stays in MfaAuthenticators for as long as the card is shown, so it is not
            // disposed here.
            MfaAuthenticatorModel mfaAuthenticatorModel = new MfaAuthenticatorModel();
            {
                mfaAuthenticatorModel.NavigationService = mvxNavigationService;
                mfaAuthenticatorModel.mfaSecurIDService = _mfaSecurIdService;
                mfaAuthenticatorModel.DS100Authenticator = ds100Auth;
                // The card's locked command calls UpdatePromptForDS100 on this view model, so the
                // prompt handling for the card stays here.
                mfaAuthenticatorModel.Ds100AuthenticatorModel.DS100LockedCommand = new MvxCommand(UpdatePromptForDS100);
                // The info view is chosen after DS100Authenticator is assigned, so the model
                // already holds the authenticator when the view is set up.
                mfaAuthenticatorModel.UpdateHardwareGetInfoView(HardwareTypes.DS100);

                // A freshly inserted key goes to index 0 so it appears at the top of the list.
                // Cards created while loading are appended, which keeps them in load order.
                if (IsKeyInserted)
                {
                    MfaAuthenticators.Insert(0, mfaAuthenticatorModel);
                    // For an inserted key the same UniqueId is passed first to
                    // DeleteEntryFromTheStorage and then to UpdateUniqueIdInDB; neither call is
                    // made on the load path.
                    DeleteEntryFromTheStorage(ds100Auth.UniqueId);
                    UpdateUniqueIdInDB(ds100Auth.UniqueId);
                    // The completion message is published only on the insertion path. During a
                    // bulk load, ReloadAuthenticators publishes a single message once
                    // LoadAuthenticators returns.
                    LoadingAuthCompletedMessage navigateToDS100ViewModel = new LoadingAuthCompletedMessage(this);
                    _messenger.Publish(navigateToDS100ViewModel);
                }
                else
                {
                    MfaAuthenticators.Add(mfaAuthenticatorModel);
                }
            }
        }
        /// <summary>
        /// Reruns the whole load and then publishes one LoadingAuthCompletedMessage, so subscribers
        /// are notified only after LoadAuthenticators has returned.
        /// </summary>
        private void ReloadAuthenticators()
        {
            LoadAuthenticators();
            LoadingAuthCompletedMessage navigateToDS100ViewModel = new LoadingAuthCompletedMessage(this);
            _messenger.Publish(navigateToDS100ViewModel);
        }

        /// <summary>
        /// Adds a card for a FIDO key. It builds a full card when hardware is accessible and a
        /// masked card otherwise, and also falls back to a masked card if building the full card
        /// throws. IsKeyInserted has the same top-or-append meaning as in MaskDS100Card.
        /// </summary>
        private void LoadFidoAuthenticator(Authenticator auth, Boolean IsKeyInserted = false)
        {
            using (var logContext = new PrivoDorLogContext(_logger, GetType(), nameof(LoadFidoAuthenticator)))
            {
                // auth must be a FidoKeyAuthenticator. The cast sits before the try block, so a
                // failed cast is not turned into a masked card and propagates to the caller.
                var fidoauth = (FidoKeyAuthenticator)auth;
                try
                {
                    // When the hardware-access flag is false, the key's details are not read at
                    // all and the whole job is handed to MaskFidoCredential.
                    if (!SingletonIsHardwareAccessable.Instance.IsHardwareAccessable)
                    {
                        MaskFidoCredential(IsKeyInserted, fidoauth);
                    }
                    else
                    {
                        logContext.LogInfo("Adding FidoAuthenticator: " + fidoauth.ProductName +
                        " to MvxObservableCollection<MfaAuthenticators>");
                        MfaAuthenticatorModel mfaAuthenticatorModel = new MfaAuthenticatorModel();
                        {
                            mfaAuthenticatorModel.NavigationService = mvxNavigationService;
                            mfaAuthenticatorModel.mfaSecurIDService = _mfaSecurIdService;
                            mfaAuthenticatorModel.FidoKeyAuthenticator = fidoauth;
                            mfaAuthenticatorModel.FidoAuthenticatorModel.SerialNumber = fidoauth.SerialNumber;
                            // A FIDO card counts as a non-DS100 token and hides the MFA and
                            // software-token views, so the timer pass, which checks only those two
                            // flags, skips it.
                            mfaAuthenticatorModel.IsDS100Token = false;
                            mfaAuthenticatorModel.IsNonDS100Token = true;
                            mfaAuthenticatorModel.IsMfaAuthenticatorVisible = false;
                            mfaAuthenticatorModel.IsSoftwareTokenVisible = false;
                            // Both flags are read again from the hardware-access singleton. With
                            // hardware accessible, the FIDO view shows and the DS100 lock view
                            // stays hidden.
                            mfaAuthenticatorModel.IsFidoAuthenticatorVisible = SingletonIsHardwareAccessable.Instance.IsHardwareAccessable;
                            mfaAuthenticatorModel.Ds100AuthenticatorModel.IsDS100DeviceLockVisible = !SingletonIsHardwareAccessable.Instance.IsHardwareAccessable;
                            // SetProperties runs after FidoKeyAuthenticator and the visibility
                            // flags are assigned and before AuthenticatorCounter reads
                            // FidoKeyAuthenticator.UniqueId, so it sees the completed setup.
                            mfaAuthenticatorModel.SetProperties();
                            mfaAuthenticatorModel.AuthenticatorCounter = mfaAuthenticatorModel.FidoKeyAuthenticator.UniqueId;
                            // The per-card scroll limit is the current window height minus 100;
                            // for example, a window height of 800 gives a maximum of 700.
                            mfaAuthenticatorModel.MaxHeightOfIndividualScroll = SingletonAmOtpAuthPwdToken.Instance.CurrentWindowHeight - 100d;
                            // Same placement rule as for masked cards: an inserted key goes to
                            // index 0 and gets storage cleanup, the database update and the
                            // completion message, while a loaded key is appended.
                            if (IsKeyInserted)
                            {
                                logContext.LogInfo("User Inserted Hardware Key, hence adding to the top");
                                MfaAuthenticators.Insert(0, mfaAuthenticatorModel);
                                DeleteEntryFromTheStorage(fidoauth.UniqueId);
                                UpdateUniqueIdInDB(fidoauth.UniqueId);
                                LoadingAuthCompletedMessage navigateToDS100ViewModel = new LoadingAuthCompletedMessage(this);
                                _messenger.Publish(navigateToDS100ViewModel);
                            }
                            else
                            {
                                MfaAuthenticators.Add(mfaAuthenticatorModel);
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    // Only the exception message is logged. The key still gets a card through the
                    // masked path, so a failure while building the full card does not drop the key
                    // from the list.
                    logContext.LogError("Exception occured while adding to MvxObservableCollection<MfaAuthenticators>: " + exception.Message);
                    MaskFidoCredential(IsKeyInserted, fidoauth);
                }
            }
        }

        /// <summary>
        /// Builds a masked card for a FIDO key. The info view and the locked command depend on
        /// whether the key reports itself as a Yubico device. Placement follows the same
        /// inserted-versus-loaded rule as the other builders.
        /// </summary>
        private void MaskFidoCredential(Boolean IsKeyInserted, FidoKeyAuthenticator fidoAuth)
        {
            using (var logContext = new PrivoDorLogContext(_logger, GetType(), nameof(MaskFidoCredential)))
            {
                MfaAuthenticatorModel mfaAuthenticatorModel = new MfaAuthenticatorModel();
                {
                    mfaAuthenticatorModel.NavigationService = mvxNavigationService;
                    mfaAuthenticatorModel.mfaSecurIDService = _mfaSecurIdService;
                    mfaAuthenticatorModel.FidoKeyAuthenticator = fidoAuth;
                    // When IsYubicoDevice is true the card uses HardwareTypes.YubiKey and
                    // UpdatePromptForYubiKey. Any other key, including a null fidoAuth, uses the
                    // DS100 info view with UpdatePromptForFido.
                    if (fidoAuth != null && fidoAuth.IsYubicoDevice == true)
                    {
                        mfaAuthenticatorModel.Ds100AuthenticatorModel.DS100LockedCommand = new MvxCommand(UpdatePromptForYubiKey);
                        mfaAuthenticatorModel.UpdateHardwareGetInfoView(HardwareTypes.YubiKey);
                    }
                    else
                    {
                        mfaAuthenticatorModel.Ds100AuthenticatorModel.DS100LockedCommand = new MvxCommand(UpdatePromptForFido);
                        mfaAuthenticatorModel.UpdateHardwareGetInfoView(HardwareTypes.DS100);
                    }
                    // On the inserted path fidoAuth.UniqueId is read for the storage and database
                    // calls, so this path expects a non-null fidoAuth.
                    if (IsKeyInserted)
                    {
                        logContext.LogInfo("User Inserted Hardware Key, hence adding to the top");
                        MfaAuthenticators.Insert(0, mfaAuthenticatorModel);
                        DeleteEntryFromTheStorage(fidoAuth.UniqueId);
                        UpdateUniqueIdInDB(fidoAuth.UniqueId);
                        LoadingAuthCompletedMessage navigateToDS100ViewModel = new LoadingAuthCompletedMessage(this);
                        _messenger.Publish(navigateToDS100ViewModel);
                    }
                    else
                    {
                        MfaAuthenticators.Add(mfaAuthenticatorModel);
                    }
                }
            }
        }


        /// <summary>
        /// Deletes a software token through MfaSecurIDService and updates the list to match the
        /// returned status. The method is async void, so callers cannot await it; all of its
        /// outcomes are reported through view-model and card properties.
        /// </summary>
        private async void DeleteSoftToken(MfaAuthenticatorModel mfaAuthenticatorModel)
        {

            using var log = new PrivoDorLogContext(_logger, GetType(), nameof(DeleteSoftToken));
            try
            {
                // The progress indicator stays on for the whole service call and is turned off
                // again whatever status comes back.
                ShowProgress = true;
                // The id is captured before the await so it is still available for the storage
                // cleanup after the card has left the collection.
                string AMID = mfaAuthenticatorModel.SoftwareTokenAuthenticator.UniqueId;
                MfaStatus result = await MfaSecurIDService.DeleteAuthenticator(mfaAuthenticatorModel.SoftwareTokenAuthenticator);
                IsMfaAuthenticatorViewEnabled = true;
                ShowProgress = false;

                // The card is removed only on Success; any other status leaves it in the list.
                if (result == MfaStatus.Success)
                {
                    mfaAuthenticatorModel.IsDialogServiceWithActionVisible = false;
                    MfaAuthenticators.Remove(mfaAuthenticatorModel);

                    // The storage cleanup and the empty-list check run on a thread-pool task that
                    // is not awaited. The Count check sees the collection after Remove, so
                    // deleting the last card (Count goes from 1 to 0) navigates to HomeViewModel.
                    Task.Run(async () =>
                    {
                        DeleteEntryFromTheStorage(AMID);
                        if (MfaAuthenticators.Count == 0)
                        {
                            log.LogInfo("There is not a single authenticator available to display so navigationg to HomeView");
                            NavigationService.Navigate<HomeViewModel>();
                        }
                    });

                }
                else if (result == MfaStatus.DeviceOffline)
                {
                    // On DeviceOffline the card's action dialog is closed and an error dialog is
                    // raised through UpdateDialogText using the localized header and the
                    // no-connection message; the card stays in the list.
                    log.LogError("Device is in offline, check your internet connection");
                    mfaAuthenticatorModel.IsDialogServiceWithActionVisible = false;
                    DialogNavigateParameter dialogNavigationParameter = new DialogNavigateParameter()
                    {
                        Title = PrivoDor.Core.Lang.Resources.ErrorDialogHeader,
                        Message = PrivoDor.Core.Lang.Resources.Internet_Conn_Not_Found,
                        IsDialogVisible = true
                    };
                    UpdateDialogText(dialogNavigationParameter);
                }
                else
                {
                    // Any other status only closes the card's dialog, with no message, and the
                    // card remains.
                    mfaAuthenticatorModel.IsDialogServiceWithActionVisible = false;
                }
            }
            catch (Exception ex)
            {

                // The catch closes the card's dialog when a card was supplied and turns progress
                // off; the card stays in the collection.
                if (mfaAuthenticatorModel != null)
                {
                    mfaAuthenticatorModel.IsDialogServiceWithActionVisible = false;
                }
                ShowProgress = false;
            }
        }



        /// <summary>
        /// Refreshes every card for one timer event. The enum chooses which card kinds
        /// (IsSoftwareTokenVisible or IsMfaAuthenticatorVisible) get a new countdown and which also
        /// get a new tokencode.
        /// </summary>
        private void UpdateViewWithLatestTimeAndToken(UpdateTimerViewType updateTimerViewType)
        {
            using (var logContext = new PrivoDorLogContext(_logger, GetType(), nameof(UpdateViewWithLatestTimeAndToken)))
            {
                try
                {
                    // The remaining seconds are read once per pass, so every card updated in this
                    // pass shows the same countdown value.
                    int currentRemainingSeconds = SingletonTimerSyncData.Instance.CurrentRemainingSeconds;
                    switch (updateTimerViewType)
                    {
                        // Only software-token cards get a new countdown; their codes are left
                        // unchanged.
                        case UpdateTimerViewType.OnlyAmTime:
                            foreach (MfaAuthenticatorModel mfaAuthenticatorModel in MfaAuthenticators)
                            {
                                if (mfaAuthenticatorModel.IsSoftwareTokenVisible)
                                {
                                    mfaAuthenticatorModel.UpdateRemainingOtpTime(currentRemainingSeconds);
                                }
                            }
                            break;
                        case UpdateTimerViewType.OnlyMfaTime:
                            foreach (MfaAuthenticatorModel mfaAuthenticatorModel in MfaAuthenticators)
                            {
                                if (mfaAuthenticatorModel.IsMfaAuthenticatorVisible)
                                {
                                    mfaAuthenticatorModel.UpdateRemainingOtpTimeForMfa(currentRemainingSeconds);
                                }
                            }
                            break;
                        // Software-token cards get a new code from UpdateStTokencode before the
                        // countdown is reset, so the code and the timer change together.
                        case UpdateTimerViewType.OnlyAmTimeAndToken:
                            foreach (MfaAuthenticatorModel mfaAuthenticatorModel in MfaAuthenticators)
                            {
                                if (mfaAuthenticatorModel.IsSoftwareTokenVisible)
                                {
                                    mfaAuthenticatorModel.UpdateStTokencode();
                                    mfaAuthenticatorModel.UpdateRemainingOtpTime(currentRemainingSeconds);
                                }
                            }
                            break;
                        // MFA cards are unlocked (lock icon hidden, unlock shown), get their next
                        // code and then a new countdown.
                        case UpdateTimerViewType.OnlyMfaTimeAndToken:
                            foreach (MfaAuthenticatorModel mfaAuthenticatorModel in MfaAuthenticators)
                            {
                                if (mfaAuthenticatorModel.IsMfaAuthenticatorVisible)
                                {
                                    // While a push notification is in progress and a challenge
                                    // parameter exists, the card whose MfaAuthenticator.UniqueId
                                    // matches param.AuthenticatorUniqueId is skipped. For example,
                                    // with the challenge for id A and cards A and B, only B is
                                    // refreshed.
                                    if (IsPushNotificationProgress && SingletonToastNotificationManageInfo.Instance.RespondToAuthChallengeViewModelParameter != null)
                                    {
                                        var param = SingletonToastNotificationManageInfo.Instance.RespondToAuthChallengeViewModelParameter;
                                        // The lookup is repeated for every visible MFA card.
                                        // FirstOrDefault returns the first visible MFA card with a
                                        // non-empty matching id, or null when none matches, in
                                        // which case no card is skipped.
                                        var mfaAuthCard = MfaAuthenticators.FirstOrDefault(o => o.IsMfaAuthenticatorVisible &&
                                        !String.IsNullOrEmpty(o.MfaAuthenticator.UniqueId) && o.MfaAuthenticator.UniqueId.Equals(param.AuthenticatorUniqueId));
                                        if (mfaAuthCard != null && mfaAuthenticatorModel.MfaAuthenticator.UniqueId.Equals(mfaAuthCard.MfaAuthenticator.UniqueId))
                                        {
                                            continue;
                                        }
                                    }
                                    mfaAuthenticatorModel.IsTokencodeLockVisible = false;
                                    mfaAuthenticatorModel.IsTokencodeUnlockVisible = true;
                                    mfaAuthenticatorModel.CheckAndGetNextTokencode();
                                    mfaAuthenticatorModel.UpdateRemainingOtpTimeForMfa(currentRemainingSeconds);
                                }
                            }
                            break;
                        // MFA cards get a new code and countdown, and software-token cards get a
                        // countdown only. Because of the else-if, a card with both flags set is
                        // handled as MFA.
                        case UpdateTimerViewType.MfaTimeAndTokenAmOnlyTime:
                            foreach (MfaAuthenticatorModel mfaAuthenticatorModel in MfaAuthenticators)
                            {
                                if (mfaAuthenticatorModel.IsMfaAuthenticatorVisible)
                                {
                                    if (IsPushNotificationProgress && SingletonToastNotificationManageInfo.Instance.RespondToAuthChallengeViewModelParameter != null)
                                    {
                                        var param = SingletonToastNotificationManageInfo.Instance.RespondToAuthChallengeViewModelParameter;
                                        var mfaAuthCard = MfaAuthenticators.FirstOrDefault(o => o.IsMfaAuthenticatorVisible &&
                                        !String.IsNullOrEmpty(o.MfaAuthenticator.UniqueId) && o.MfaAuthenticator.UniqueId.Equals(param.AuthenticatorUniqueId));
                                        if (mfaAuthCard != null && mfaAuthenticatorModel.MfaAuthenticator.UniqueId.Equals(mfaAuthCard.MfaAuthenticator.UniqueId))
                                        {
                                            continue;
                                        }
                                    }
                                    mfaAuthenticatorModel.IsTokencodeLockVisible = false;
                                    mfaAuthenticatorModel.IsTokencodeUnlockVisible = true;
                                    mfaAuthenticatorModel.CheckAndGetNextTokencode();
                                    mfaAuthenticatorModel.UpdateRemainingOtpTimeForMfa(currentRemainingSeconds);
                                }
                                else if (mfaAuthenticatorModel.IsSoftwareTokenVisible)
                                {
                                    mfaAuthenticatorModel.UpdateRemainingOtpTime(currentRemainingSeconds);
                                }
                            }
                            break;
                        // Countdown only, for both kinds. Here software-token visibility is
                        // checked first, so a card with both flags set is handled as a software
                        // token.
                        case UpdateTimerViewType.AmAndMfaOnlyTime:
                            foreach (MfaAuthenticatorModel mfaAuthenticatorModel in MfaAuthenticators)
                            {
                                if (mfaAuthenticatorModel.IsSoftwareTokenVisible)
                                {
                                    mfaAuthenticatorModel.UpdateRemainingOtpTime(currentRemainingSeconds);
                                }
                                else if (mfaAuthenticatorModel.IsMfaAuthenticatorVisible)
                                {
                                    mfaAuthenticatorModel.UpdateRemainingOtpTimeForMfa(currentRemainingSeconds);
                                }
                            }
                            break;
                        // Handles cards exactly as AmAndMfaOnlyTime does: software-token cards
                        // first, then MFA cards, with countdowns only.
                        case UpdateTimerViewType.AllCred:
                            foreach (MfaAuthenticatorModel mfaAuthenticatorModel in MfaAuthenticators)
                            {
                                if (mfaAuthenticatorModel.IsSoftwareTokenVisible)
                                {
                                    mfaAuthenticatorModel.UpdateRemainingOtpTime(currentRemainingSeconds);
                                }
                                else if (mfaAuthenticatorModel.IsMfaAuthenticatorVisible)
                                {
                                    mfaAuthenticatorModel.UpdateRemainingOtpTimeForMfa(currentRemainingSeconds);
                                }
                            }
                            break;
                    }

                }
                catch (Exception ex)
                {
                    // The stack trace is logged, and cards later in the collection are not updated
                    // during this pass.
                    logContext.LogError("Exception occured during update of Time and Tokencode: " + ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Shows the refresh control with a glyph made from a fixed Unicode code point and the
        /// localized button text.
        /// </summary>
        private void EnableClickToRefreshButton()
        {
            ClickToRefreshIcon = char.ConvertFromUtf32(0xE777);
            ClickToRefresh = PrivoDor.Core.Lang.Resources.Click_To_Refresh_Btn_Txt;
            ClickToRefreshVisibile = true;
        }

        /// <summary>
        /// Puts a software-token card into name-edit mode. A newly added credential model, when
        /// present, replaces the current selection first, so that card is the one edited.
        /// </summary>
        private void MakeSTFriendlyNamEditable(IMvxCommand obj)
        {
            if (NewCredentialAddedModel != null)
            {
                SelectedAuthenticator = NewCredentialAddedModel;
            }
            if (SelectedAuthenticator != null)
            {
                // The current name is saved into _oldSTFriendlyName so that the done handlers can
                // restore it after a rejected or blocked edit.
                SelectedAuthenticator._oldSTFriendlyName = SelectedAuthenticator.STFriendlyName;
                SelectedAuthenticator.IsSTFriendlyNameNonEditVisible = false;
                SelectedAuthenticator.IsSTFriendlyNameEditVisible = true;
                SelectedAuthenticator.STFriendlyNameButtonVisibility = false;
                SelectedAuthenticator.STDoneEditButtonClickedVisibility = true;
                SelectedAuthenticator.IsSTReadOnly = false;
                // Focus is requested after the edit box is made visible and writable.
                SelectedAuthenticator.BringStFriendlyNameTextBoxToFocus();
            }
        }

        /// <summary>
        /// Completes a software-token rename for the selected card. The change can be blocked by
        /// the policy flag, postponed behind a device-password prompt, or rejected by validation; a
        /// valid name is sent to the SDK.
        /// </summary>
        private async void OnSTDoneButtonClick(IMvxCommand obj)
        {
            using (var log = new PrivoDorLogContext(_logger, GetType(), nameof(OnSTDoneButtonClick)))
            {
                try
                {
                    if (SelectedAuthenticator != null)
                    {
                        // When IsSoftwareCredentialChangeFriendlyName is set, the edit is
                        // discarded. The saved name is restored and the card is locked read-only
                        // with the edit button hidden.
                        if (SingletonGPOSettingData.Instance.IsSoftwareCredentialChangeFriendlyName)
                        {
                            SelectedAuthenticator.STFriendlyName = SelectedAuthenticator._oldSTFriendlyName;
                            SelectedAuthenticator.IsSTFriendlyNameNonEditVisible = true;
                            SelectedAuthenticator.IsSTFriendlyNameEditVisible = false;
                            SelectedAuthenticator.STFriendlyNameButtonVisibility = false;
                            SelectedAuthenticator.STDoneEditButtonClickedVisibility = false;
                            SelectedAuthenticator.IsSTReadOnly = true;
                            return;
                        }

                        var UIDOfSoftToken = SelectedAuthenticator.SoftwareTokenAuthenticator.UniqueId;
                        // If OTP auth password protection is on and no password token is held, the
                        // card's id is stored and the user is prompted with the UpdateFriendlyName
                        // state; the rename is not performed in this call.
                        if (SingletonAmOtpAuthPwdToken.Instance.IsOtpAuthPwdProtected &&
                            SingletonAmOtpAuthPwdToken.Instance.OtpAuthPwdToken == null)
                        {

                            log.LogInfo("Soft Token: " + SelectedAuthenticator.STFriendlyName + " is OTP Auth Password Protected " +
                                "and Device Password Context NOT found. Hence showing the Device Password Prompt.");
                            SelectedAuthenticator.UniqueIdOfSoftToken = UIDOfSoftToken;
                            SelectedAuthenticator.PromptAndRecievePwdFromUser(DevicePasswordConfigState.UpdateFriendlyName);
                            return;
                        }

                        // These interim flags keep the edit view shown and both buttons hidden
                        // while the SDK call is in progress.
                        SelectedAuthenticator.IsSTReadOnly = false;
                        SelectedAuthenticator.IsSTFriendlyNameEditVisible = true;
                        SelectedAuthenticator.IsSTFriendlyNameNonEditVisible = false;
                        SelectedAuthenticator.STFriendlyNameButtonVisibility = false;
                        SelectedAuthenticator.STDoneEditButtonClickedVisibility = false;
                        // A name is accepted only if it is non-blank and at most 256 characters
                        // long, so 256 characters pass and 257 are reverted. A whitespace-only
                        // name is also reverted.
                        if (!string.IsNullOrEmpty(SelectedAuthenticator.STFriendlyName) && !string.IsNullOrWhiteSpace(SelectedAuthenticator.STFriendlyName) && SelectedAuthenticator.STFriendlyName.Length < 257)
                        {
                            var result = await UpdateFriendlyNameInSDK(SelectedAuthenticator.STFriendlyName, SelectedAuthenticator.SoftwareTokenAuthenticator);
                            // After a successful rename, every occurrence of the old name in the
                            // expiry text is replaced. For example, the old name X and the new
                            // name Y turn "X expires soon" into "Y expires soon".
                            if (result == MfaStatus.Success && !string.IsNullOrEmpty(SelectedAuthenticator.TokenExpirationDescription))
                            {
                                string tokenExpirationDescription = SelectedAuthenticator.TokenExpirationDescription.
                                                                        Replace(SelectedAuthenticator._oldSTFriendlyName, SelectedAuthenticator.STFriendlyName);
                                SelectedAuthenticator.TokenExpirationDescription = tokenExpirationDescription;
                            }
                        }
                        else
                        {
                            SelectedAuthenticator.STFriendlyName = SelectedAuthenticator._oldSTFriendlyName;
                        }
                        SelectedAuthenticator.STFriendlyNameButtonVisibility = true;
                        SelectedAuthenticator.IsSTFriendlyNameNonEditVisible = true;
                        SelectedAuthenticator.IsSTFriendlyNameEditVisible = false;
                        SelectedAuthenticator.IsSoftwareTokenVisible = true;
                        // The accepted name becomes the new baseline for the next edit.
                        SelectedAuthenticator._oldSTFriendlyName = SelectedAuthenticator.STFriendlyName;
                    }
                }
                catch (System.Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Renames the software token of a card passed in directly. It follows the same policy
        /// check and 256-character rule as OnSTDoneButtonClick, but with no device-password check,
        /// no expiry-text update, and no check of the SDK result.
        /// </summary>
        private async void UpdateFriendlyNameOfSoftToken(MfaAuthenticatorModel mfaAuthenticatorModel)
        {
            try
            {
                if (mfaAuthenticatorModel != null)
                {
                    if (SingletonGPOSettingData.Instance.IsSoftwareCredentialChangeFriendlyName)
                    {
                        mfaAuthenticatorModel.STFriendlyName = mfaAuthenticatorModel._oldSTFriendlyName;
                        mfaAuthenticatorModel.IsSTFriendlyNameNonEditVisible = true;
                        mfaAuthenticatorModel.IsSTFriendlyNameEditVisible = false;
                        mfaAuthenticatorModel.STFriendlyNameButtonVisibility = false;
                        mfaAuthenticatorModel.STDoneEditButtonClickedVisibility = false;
                        mfaAuthenticatorModel.IsSTReadOnly = true;
                        return;
                    }
                    mfaAuthenticatorModel.IsSTReadOnly = false;
                    mfaAuthenticatorModel.IsSTFriendlyNameEditVisible = true;
                    mfaAuthenticatorModel.IsSTFriendlyNameNonEditVisible = false;
                    mfaAuthenticatorModel.STFriendlyNameButtonVisibility = false;
                    mfaAuthenticatorModel.STDoneEditButtonClickedVisibility = false;
                    if (!string.IsNullOrEmpty(mfaAuthenticatorModel.STFriendlyName) && !string.IsNullOrWhiteSpace(mfaAuthenticatorModel.STFriendlyName) && mfaAuthenticatorModel.STFriendlyName.Length < 257)
                    {
                        await UpdateFriendlyNameInSDK(mfaAuthenticatorModel.STFriendlyName, mfaAuthenticatorModel.SoftwareTokenAuthenticator);
                    }
                    else
                    {
                        mfaAuthenticatorModel.STFriendlyName = mfaAuthenticatorModel._oldSTFriendlyName;
                    }
                    mfaAuthenticatorModel.STFriendlyNameButtonVisibility = true;
                    mfaAuthenticatorModel.IsSTFriendlyNameNonEditVisible = true;
                    mfaAuthenticatorModel.IsSTFriendlyNameEditVisible = false;
                    mfaAuthenticatorModel.IsSoftwareTokenVisible = true;
                    mfaAuthenticatorModel._oldSTFriendlyName = mfaAuthenticatorModel.STFriendlyName;
                }

            }
            catch (System.Exception ex)
            {
            }

        }


        /// <summary>
        /// Counts down once per tick. When the counter reaches zero or below, Reset is cleared and
        /// the timer stops; for example, a start value of 3 stops on the third tick.
        /// </summary>
        private void ResetTimer_Tick(object sender, EventArgs e)
        {
            timeRemainingForReset--;
            if (timeRemainingForReset <= 0)
            {
                Reset = false;
                StopResetTimer();
            }
        }

        /// <summary>
        /// Builds PinManagementModel according to whether a PIN is required for the MFA
        /// authenticator, and wires its buttons and Enter-key actions to this view model's
        /// handlers.
        /// </summary>
        private void LoadPinManagement()
        {
            if (_isPinRequiredForMfaAuthenticator)
            {
                // Both instructions are formatted from the CreatePinInstruction resource with
                // MinimumPinLength filling its placeholder, so the create and change texts are
                // identical.
                PinManagementModel = new PinManagementModel(this._isPinRequiredForMfaAuthenticator)
                {
                    CreatePinInstruction = string.Format(PrivoDor.Core.Lang.Resources.CreatePinInstruction, this.MinimumPinLength),
                    ChangePinInstruction = string.Format(PrivoDor.Core.Lang.Resources.CreatePinInstruction, this.MinimumPinLength),
                    CreatePinSubmitCommand = new MvxCommand(this.OnSetSubmitButtonAsync),
                    EnterPressedByUserSetAuthPinCommand = new MvxCommand(this.CheckAndClickOnSetSubmit),
                    EnterPressedByUserEnterPinCommand = new MvxCommand(this.CheckAndClickOnEnterPinSubmit),
                    EnterPressedByUserChangeAuthPinCommand = new MvxCommand(this.CheckAndClickOnChangePinSubmit),
                    CancelButtonCommand = new MvxCommand(this.OnCancelButtonClick),
                    EnterSubmitButtonCommand = new MvxCommand(this.OnEnterPinSubmitClick),
                    ForgotPinButtonCommand = new MvxCommand(this.OnForgotPinButtonClick),
                    SubmitChangePinButtonCommand = new MvxCommand(this.OnSubmitChangeButtonClick),
                    ChangePinButtonCommand = new MvxCommand(this.OnChangePinButtonClick)
                };
            }
            else
            {
                // When no PIN is required, the model is created with false and none of its
                // commands are assigned.
                PinManagementModel = new PinManagementModel(false);
            }
        }

        /// <summary>
        /// Completes an MFA authenticator rename for the selected card. Names up to 50 characters
        /// (Length &lt; 51) that are not blank go to the SDK; any other name reverts to
        /// _existingFriendlyName.
        /// </summary>
        private async void OnDoneButtonClick(IMvxCommand obj)
        {
            try
            {
                if (SelectedAuthenticator != null)
                {
                    SelectedAuthenticator.IsReadyOnly = false;
                    SelectedAuthenticator.IsEditViewForFriendlyNameVisible = true;
                    SelectedAuthenticator.IsNonEditViewForFriendlyNameVisible = false;
                    SelectedAuthenticator.FriendlyNameButtonVisibility = false;
                    SelectedAuthenticator.DoneEditButtonClickedVisibility = false;
                    if (!string.IsNullOrEmpty(SelectedAuthenticator.FriendlyName) && !string.IsNullOrWhiteSpace(SelectedAuthenticator.FriendlyName) && SelectedAuthenticator.FriendlyName.Length < 51)
                    {
                        await UpdateFriendlyNameInSDK(SelectedAuthenticator.FriendlyName, SelectedAuthenticator.MfaAuthenticator);
                    }
                    else
                    {
                        SelectedAuthenticator.FriendlyName = SelectedAuthenticator._existingFriendlyName;
                    }

                    SelectedAuthenticator.FriendlyNameButtonVisibility = true;
                    SelectedAuthenticator.IsNonEditViewForFriendlyNameVisible = true;
                    SelectedAuthenticator.IsEditViewForFriendlyNameVisible = false;
                    SelectedAuthenticator.IsReadyOnly = true;
                    // The final name becomes the baseline that OnCancelButtonClick restores on a
                    // later cancel.
                    SelectedAuthenticator._existingFriendlyName = SelectedAuthenticator.FriendlyName;
                }
            }
            catch (System.Exception ex)
            {
            }
        }
        /// <summary>
        /// Wraps the name in an UpdateFriendlyNameRequest and passes it with the authenticator to
        /// MfaSecurIDService. It returns the service's status, or Fail if the call throws. Both the
        /// software-token and MFA rename paths use it.
        /// </summary>
        public async Task<MfaStatus> UpdateFriendlyNameInSDK(string FriendlyName, EVREREN.SecurID.Authenticator authenticator)
        {
            MfaStatus mfaStatus = MfaStatus.Fail;

            try
            {
                UpdateAuthenticatorRequest request = new UpdateFriendlyNameRequest(FriendlyName);
                mfaStatus = await MfaSecurIDService.UpdateAuthenticator(authenticator, request);
                return mfaStatus;

            }
            catch (System.Exception ex)
            {
                return mfaStatus;
            }
        }

        /// <summary>
        /// Leaves edit mode on the selected card without calling the SDK: the read-only view and
        /// edit button return, both edit-action buttons are hidden, and the saved name is put back.
        /// </summary>
        private void OnCancelButtonClick(IMvxCommand obj)
        {
            if (SelectedAuthenticator != null)
            {
                SelectedAuthenticator.IsReadyOnly = true;
                SelectedAuthenticator.IsNonEditViewForFriendlyNameVisible = true;
                SelectedAuthenticator.IsEditViewForFriendlyNameVisible = false;
                SelectedAuthenticator.FriendlyNameButtonVisibility = true;
                SelectedAuthenticator.DoneEditButtonClickedVisibility = false;
                SelectedAuthenticator.CancelEditButtonClickedVisibility = false;
                // The name saved before editing is restored.
                _selectedAuthenticator.FriendlyName = _selectedAuthenticator._existingFriendlyName;
            }
        }
        #endregion
    }

}
