/*
 * Turns the outcome of a software-token import into view-model state and user dialogs, and
 * switches one authenticator row between its normal layout and its push-notification layout.
 * ProcessMfaStatusForSoftwareToken handles an import status. On success it can first delete the
 * existing tokens the user agreed to overwrite, then loads the newest token from the SDK,
 * refreshes the timers and shows a success dialog; each failure status shows its own error dialog.
 * PushNotificationState with state true hides the token-code, edit and info controls and builds a
 * Choice, Input or Visual confirmation view from the challenge; with state false it restores the
 * normal row. Both methods read and write fields of this partial class, such as
 * _isUserAcceptforOverwriteSoftwareToken, _isNotificationStillProcessing and
 * pushNotificationTokenCodeState.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Data;
using GongSolutions.Wpf.DragDrop;
using EVREREN.SecurID;
using PrivoDor.Core.Events;
using PrivoDor.Core.Lang;
using PrivoDor.Core.Models;
using PrivoDor.Core.Navigation_Parameters;
using PrivoDor.Core.Singleton_Instances;
using PrivoDor.Core.Utilities;
using PrivoDor.Logging;
using Windows.Security.Credentials.UI;

namespace PrivoDor.Core.ViewModels
{
    public partial class MfaAuthenticatorsViewModel : BaseViewModel<BaseMfaAuthViewModelParam>, IDropTarget, IDisposable
    {
        /// <summary>
        /// Maps one import status to its side effects, and every case ends with UpdateDialogText.
        /// Fail, Undefined, CtkipCommunicationError, InvalidCtfFormat and any status without its
        /// own case all share the Add_Account_Reg_Failed message. An exception thrown anywhere
        /// inside, including from awaited SDK calls, reaches the outer catch and the method simply
        /// returns, so no dialog is shown in that case.
        /// </summary>
        public async Task ProcessMfaStatusForSoftwareToken(MfaStatus mfaStatus, PrivoDorLogContext log)
        {
            try
            {
                // Holds empty texts and no visibility flag. Every case replaces it before calling
                // UpdateDialogText, so this first instance is never passed on.
                DialogNavigateParameter DialogNavigateParameter = new DialogNavigateParameter() { Title = string.Empty, Message = string.Empty };
                switch (mfaStatus)
                {
                    case MfaStatus.Success:
                        log.LogInfo("Token Imported Successfully.");
                        UpdateFriendlyNameAndStorage();
                        // Overwrite path: the user has agreed to replace the existing tokens, so
                        // each authenticator in _listOfAuthenticators is deleted through the SDK
                        // before the newly imported token is loaded.
                        if (_isUserAcceptforOverwriteSoftwareToken)
                        {
                            // Refers to the same List instance as _listOfAuthenticators, not to a
                            // copy, so the loop walks the live list.
                            List<Authenticator> tempListAuthenticator = _listOfAuthenticators;
                            foreach (Authenticator authenticator in tempListAuthenticator)
                            {
                                // Each deletion has its own try, so one failing token is logged
                                // and the loop goes on to the next one.
                                try
                                {
                                    // Only a Success result removes the row and the storage entry.
                                    // DeviceOffline is only logged, and any other status leaves
                                    // the token in place without a log line.
                                    MfaStatus DeleteStatus = await MfaSecurIDService.DeleteAuthenticator(authenticator);
                                    if (DeleteStatus == MfaStatus.Success)
                                    {
                                        log.LogInfo("Deleting following Software Token " + authenticator.FriendlyName);
                                        MfaAuthenticatorModel RemoveFromList = new MfaAuthenticatorModel();
                                        // Checks every row, skipping rows with no
                                        // SoftwareTokenAuthenticator. If several rows share the
                                        // UniqueId, the last match wins, because each match
                                        // overwrites RemoveFromList.
                                        foreach (MfaAuthenticatorModel item in MfaAuthenticators)
                                        {
                                            if (item.SoftwareTokenAuthenticator != null && authenticator.UniqueId.Equals(item.SoftwareTokenAuthenticator.UniqueId))
                                            {
                                                log.LogInfo("Removed following  softwaretoken " + item.Email);
                                                RemoveFromList = item;
                                            }
                                        }
                                        if (RemoveFromList != null)
                                        {
                                            MfaAuthenticators.Remove(RemoveFromList);
                                            log.LogInfo("Removed following  softwaretoken from the model " + authenticator.UniqueId);
                                        }
                                        // The storage entry is removed by the same UniqueId after
                                        // the row is removed, whether or not a matching row was
                                        // found.
                                        DeleteEntryFromTheStorage(authenticator.UniqueId);
                                    }
                                    else if (DeleteStatus == MfaStatus.DeviceOffline)
                                    {
                                        log.LogError("Device is in offline, check your internet connection");
                                    }

                                }
                                catch (Exception ex)
                                {
                                    log.LogError("Caught Exception" + ex.Message);
                                }
                            }
                            // Both flags are reset only after all deletions have been tried. The
                            // LoadingAuthCompletedMessage is then published with this view model
                            // as its sender, which signals subscribers that loading has finished.
                            _isUserAcceptforOverwriteSoftwareToken = false;
                            _isTokenImportStillProcessing = false;
                            LoadingAuthCompletedMessage loadingAuthCompletedMessage = new(this);
                            _messenger.Publish(loadingAuthCompletedMessage);
                        }
                        // Reads the token list from the SDK again and treats its last entry as the
                        // token just imported; for example, with three tokens returned, index 2 is
                        // loaded. An empty list gives index -1 and throws, and an entry that is
                        // not a SoftwareTokenAuthenticator makes the cast throw. Both end in the
                        // outer catch, which skips the timer refresh and the success dialog.
                        List<Authenticator> TempListAuthenticator = MfaSecurIDService.GetListOfSoftwareTokensFromSDK(false);
                        var authenticator_Value = TempListAuthenticator[TempListAuthenticator.Count - 1];
                        LoadSoftwareTokens((SoftwareTokenAuthenticator)authenticator_Value, true);
                        // Refreshes the shown time and token code for the AmAndMfaOnlyTime view
                        // type now that the new token is in the list.
                        UpdateViewWithLatestTimeAndToken(UpdateTimerViewType.AmAndMfaOnlyTime);

                        // Checked only on Success. The current page's display setting is changed
                        // only when the singleton reports that display affinity does not need to
                        // be enabled.
                        if (!SingletonEnableOrDisableWindowDisplayAffinity.Instance.IsDisplayAffinityNeedsToBeEnabled)
                        {
                            EnableOrDisableCurrentPagescreenshare(false);
                        }

                        // anything needed for displaying done message 
                        DialogNavigateParameter = new DialogNavigateParameter() { Title = Resources.Success_Dialog_Header, Message = Resources.OtpCredentialAddedSuccessMessage, IsDialogVisible = true };
                        UpdateDialogText(DialogNavigateParameter);
                        // _checkForNewCred works once: it is cleared before use, so only the first
                        // successful import after it is set selects and highlights a row.
                        if (_checkForNewCred)
                        {
                            _checkForNewCred = false;
                            // The newest row is taken to be the last one in MfaAuthenticators. It
                            // becomes the selection, gets new-credential focus and is stored as
                            // NewCredentialAddedModel before StartScrollTimer runs. A null or
                            // empty collection skips the highlight, but the flag stays cleared.
                            if (MfaAuthenticators != null && MfaAuthenticators.Count > 0)
                            {
                                IsNewCredAdded = true;
                                SelectedAuthenticator = MfaAuthenticators[MfaAuthenticators.Count - 1];
                                SelectedAuthenticator.IsNewCredentialFocus = true;
                                NewCredentialAddedModel = MfaAuthenticators[MfaAuthenticators.Count - 1];
                                StartScrollTimer();
                            }
                        }
                        break;

                    // Each failure case clears _isUserAcceptforOverwriteSoftwareToken, so an
                    // overwrite consent does not carry over to a later import. Existing tokens
                    // stay untouched, because deletion happens only in the Success case.
                    case MfaStatus.DeviceOffline:
                        log.LogError("Token import failed. Device is offline.");
                        _isUserAcceptforOverwriteSoftwareToken = false;
                        DialogNavigateParameter = new DialogNavigateParameter() { Title = Resources.ErrorDialogHeader, Message = Resources.Internet_Conn_Not_Found, IsDialogVisible = true };
                        UpdateDialogText(DialogNavigateParameter);
                        break;

                    case MfaStatus.DuplicateToken:
                        log.LogError("Token import failed. Token already registered.");
                        _isUserAcceptforOverwriteSoftwareToken = false;
                        DialogNavigateParameter = new DialogNavigateParameter() { Title = Resources.ErrorDialogHeader, Message = Resources.SoftTokenImportFailedDuplicateToken, IsDialogVisible = true };
                        UpdateDialogText(DialogNavigateParameter);
                        break;

                    case MfaStatus.ExpiredToken:
                        log.LogError("Token import failed. Token is expired.");
                        _isUserAcceptforOverwriteSoftwareToken = false;
                        DialogNavigateParameter = new DialogNavigateParameter() { Title = Resources.ErrorDialogHeader, Message = Resources.SoftTokenImportFailedExpiredToken, IsDialogVisible = true };
                        UpdateDialogText(DialogNavigateParameter);
                        break;

                    case MfaStatus.Fail:
                    case MfaStatus.Undefined:
                    case MfaStatus.CtkipCommunicationError:
                        log.LogError("Token import failed");
                        _isUserAcceptforOverwriteSoftwareToken = false;
                        DialogNavigateParameter = new DialogNavigateParameter() { Title = Resources.ErrorDialogHeader, Message = Resources.Add_Account_Reg_Failed, IsDialogVisible = true };
                        UpdateDialogText(DialogNavigateParameter);
                        break;

                    // InvalidFileFormat and InvalidParameter log the same generic line, but each
                    // shows its own specific message.
                    case MfaStatus.InvalidFileFormat:
                        log.LogError("Token import failed");
                        _isUserAcceptforOverwriteSoftwareToken = false;
                        DialogNavigateParameter = new DialogNavigateParameter() { Title = Resources.ErrorDialogHeader, Message = Resources.SoftTokenImportFailedInvalidFileFormat, IsDialogVisible = true };
                        UpdateDialogText(DialogNavigateParameter);
                        break;

                    case MfaStatus.InvalidParameter:
                        log.LogError("Token import failed");
                        _isUserAcceptforOverwriteSoftwareToken = false;
                        DialogNavigateParameter = new DialogNavigateParameter() { Title = Resources.ErrorDialogHeader, Message = Resources.SoftTokenImportFailedInvalidParameter, IsDialogVisible = true };
                        UpdateDialogText(DialogNavigateParameter);
                        break;

                    // Reached when the SDK refuses another token; the dialog uses the
                    // max-devices-enrolled text.
                    case MfaStatus.MaxAuthenicatorsLimitReached:
                        log.LogError("Token import failed. Maximum Software Tokenncode limit has been reached");
                        _isUserAcceptforOverwriteSoftwareToken = false;
                        DialogNavigateParameter = new DialogNavigateParameter() { Title = Resources.ErrorDialogHeader, Message = Resources.Add_Account_MaxDevicesEnrolled, IsDialogVisible = true };
                        UpdateDialogText(DialogNavigateParameter);
                        break;

                    // CtfPasswordIncorrect shows the unknown-reason message.
                    // SdtidPasswordIncorrect below shows the wrong-password message for a
                    // protected file instead.
                    case MfaStatus.CtfPasswordIncorrect:
                        log.LogError("Token import failed. Invalid password");
                        _isUserAcceptforOverwriteSoftwareToken = false;
                        DialogNavigateParameter = new DialogNavigateParameter() { Title = Resources.ErrorDialogHeader, Message = Resources.SoftTokenImportFailedUnknownReason, IsDialogVisible = true };
                        UpdateDialogText(DialogNavigateParameter);
                        break;

                    // ReplacedToken and SdtidPasswordIncorrect write no log line; they only reset
                    // the flag and show their dialogs.
                    case MfaStatus.ReplacedToken:
                        _isUserAcceptforOverwriteSoftwareToken = false;
                        DialogNavigateParameter = new DialogNavigateParameter() { Title = Resources.ErrorDialogHeader, Message = Resources.SoftTokenImportFailedReplaceToken, IsDialogVisible = true };
                        UpdateDialogText(DialogNavigateParameter);
                        break;

                    case MfaStatus.SdtidPasswordIncorrect:
                        _isUserAcceptforOverwriteSoftwareToken = false;
                        DialogNavigateParameter = new DialogNavigateParameter() { Title = Resources.ErrorDialogHeader, Message = Resources.FileProtectedPasswordWrongMessage, IsDialogVisible = true };
                        UpdateDialogText(DialogNavigateParameter);
                        break;

                    case MfaStatus.InvalidDeviceBindingError:
                        log.LogError("Token import failed. Device intended for this token not found. Connect the device or contact your administrator");
                        _isUserAcceptforOverwriteSoftwareToken = false;
                        DialogNavigateParameter = new DialogNavigateParameter() { Title = Resources.ErrorDialogHeader, Message = Resources.SoftTokenImportFailedInvalidDeviceBinding, IsDialogVisible = true };
                        UpdateDialogText(DialogNavigateParameter);
                        break;

                    // CtkipUntrustedCertError is shown to the user with the connection-timed-out
                    // text, while the log line records the status name through ToString.
                    case MfaStatus.CtkipUntrustedCertError:
                        log.LogError("Adding credential is unsuccessful. Reason: " + mfaStatus.ToString());
                        _isUserAcceptforOverwriteSoftwareToken = false;
                        DialogNavigateParameter = new DialogNavigateParameter() { Title = Resources.ErrorDialogHeader, Message = Resources.Conn_Timed_Out, IsDialogVisible = true };
                        UpdateDialogText(DialogNavigateParameter);
                        break;

                    case MfaStatus.InvalidCtfFormat:
                        log.LogError("Adding credential is unsuccessful. Reason: " + mfaStatus.ToString());
                        _isUserAcceptforOverwriteSoftwareToken = false;
                        DialogNavigateParameter = new DialogNavigateParameter() { Title = Resources.ErrorDialogHeader, Message = Resources.Add_Account_Reg_Failed, IsDialogVisible = true };
                        UpdateDialogText(DialogNavigateParameter);
                        break;

                    // Any status without a case of its own falls back to the generic
                    // registration-failed message, and its name is logged.
                    default:
                        log.LogError("Adding credential is unsuccessful. Reason: " + mfaStatus.ToString());
                        _isUserAcceptforOverwriteSoftwareToken = false;
                        DialogNavigateParameter = new DialogNavigateParameter() { Title = Resources.ErrorDialogHeader, Message = Resources.Add_Account_Reg_Failed, IsDialogVisible = true };
                        UpdateDialogText(DialogNavigateParameter);
                        break;
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Switches one authenticator row into push-notification mode (state true) or back out of
        /// it (state false). Because it is async void, the caller cannot await it. Control returns
        /// to the caller at the Windows Hello availability check if that await does not finish at
        /// once; that check happens only when challangeType is not 1.
        /// </summary>
        public async void PushNotificationState(bool state, MfaAuthenticatorModel authenticator, AuthChallenge authChallenge, string notificationTimeStamp, int challangeType)
        {
            // The log context is disposed when the using block ends, and that covers both branches
            // and the early return.
            using (PrivoDorLogContext log = new PrivoDorLogContext(_logger, GetType(), nameof(PushNotificationState)))
            {
                if (state)
                {
                    // Make TokenCOde Lock and  Unlcok visibilty false
                    authenticator.DeleteButtonVisibility = false;
                    // Records that the unlock icon was visible before it is hidden, so the state
                    // false branch restores unlock instead of lock. This flag is a member of the
                    // view model, not of the authenticator, so all rows share it.
                    if (authenticator.IsTokencodeUnlockVisible)
                    {
                        authenticator.IsTokencodeUnlockVisible = false;
                        pushNotificationTokenCodeState = true;
                    }
                    authenticator.IsTokencodeUnlockVisible = false;
                    authenticator.IsTokencodeLockVisible = false;
                    authenticator.IsEmailIDVisible = false;

                    // make Friendly Name edit view to false
                    authenticator.FriendlyNameButtonVisibility = false;

                    // make push notification info visbile
                    authenticator.SecurIDPushNotificationDeviceLabelVisibility = true;
                    authenticator.SecurIDPushNotificationText = Resources.PushNotificationHeadingText;
                    // make the push notification permission to true
                    authenticator.SecurIDPushNotificationSignLabelVisibility = true;
                    // make the info button in-visibile
                    authenticator.SecurIDAuthTokenInfoButtonVisibility = false;
                    // A non-empty ConfirmCode picks one of three layouts by confirmationMethod:
                    // Choice, Input, or any other value treated as Visual. With no ConfirmCode,
                    // only the approve button is enabled.
                    if (!string.IsNullOrEmpty(authChallenge.ConfirmCode))
                    {
                        if (authChallenge.confirmationMethod.Equals(AuthChallengeConfirmationMethod.Choice))
                        {
                            // Choice marks the global singleton as busy; the state false branch
                            // clears it. ConfirmationCodeToBeChecked keeps the expected answer,
                            // while the options are built from confirmationDisplayCodes.
                            SingletonMfaPushNotifChoiceStatus.Instance.IsChoicePushNotifInProgress = true;
                            _logger.LogInfo("Loading Choice view for notification");
                            authenticator.SecurIDFedRampConfirmationMethod = authChallenge.confirmationMethod;
                            authenticator.SecurIDFedRampCodeLabelVisibility = false;
                            authenticator.ConfirmationCodeToBeChecked = authChallenge.ConfirmCode;
                            authenticator.SecurIDFedRampTextLabel = string.Format(Resources.SecurIDFedRampChoiceText_Label);
                            authenticator.SecurIDFedRampConfirmCodesListVisibility = true;
                            // The list is created and registered once with
                            // EnableCollectionSynchronization under _syncLock, so WPF bindings
                            // accept changes made on other threads. Later challenges reuse the
                            // list and only clear it, which keeps the registration.
                            if (authenticator.SecurIDFedRampConfirmCodesList == null)
                            {
                                authenticator.SecurIDFedRampConfirmCodesList = new();
                                BindingOperations.EnableCollectionSynchronization(authenticator.SecurIDFedRampConfirmCodesList, _syncLock);
                            }
                            else
                            {
                                authenticator.SecurIDFedRampConfirmCodesList.Clear();
                            }
                            // Each display code becomes one selectable entry, in the challenge's
                            // order; for example, three codes give three entries.
                            foreach (string options in authChallenge.confirmationDisplayCodes)
                            {
                                PushNotificationSelectionData choiceViewOptions = new()
                                {
                                    PushNotificationData = options
                                };
                                authenticator.SecurIDFedRampConfirmCodesList.Add(choiceViewOptions);
                            }

                        }
                        else if (authChallenge.confirmationMethod.Equals(AuthChallengeConfirmationMethod.Input))
                        {
                            _logger.LogInfo("Loading Input view for notification");
                            authenticator.SecurIDFedRampConfirmationMethod = authChallenge.confirmationMethod;
                            authenticator.SecurIDFedRampTextLabel = string.Format(Resources.SecurIDFedRampInputText_Label);
                            authenticator.SecurIDFedRampCodeLabelVisibility = false;
                            authenticator.SecurIDFedRampInputCodeVisibility = true;
                            authenticator.ConfirmationCodeToBeChecked = authChallenge.ConfirmCode;
                            // The input length comes from the expected code; for example, a
                            // four-character ConfirmCode gives 4.
                            authenticator.SecurIDFedRampInputCodeLength = authChallenge.ConfirmCode.Length;
                            authenticator.IsEnterCodeTextBoxFocusable = true;
                            authenticator.IsEnterCodeTextBoxFocusable = false;
                        }
                        else
                        {
                            _logger.LogInfo("Loading Visual view for notification");
                            // Any method other than Choice or Input is stored as Visual, and the
                            // code itself is shown for the user to compare. Approve is enabled
                            // here at once, which the Choice and Input layouts do not do in this
                            // method.
                            authenticator.SecurIDFedRampConfirmationMethod = AuthChallengeConfirmationMethod.Visual;
                            authenticator.SecurIDFedRampTextLabelVisibility = true;
                            authenticator.SecurIDFedRampTextLabel = string.Format(Resources.SecurIDFedRampText_Label);
                            authenticator.SecurIDFedRampCodeLabelVisibility = true;
                            authenticator.SecurIDFedRampCodeLabel = authChallenge.ConfirmCode;
                            authenticator.SecurIDApproveButtonEnabled = true;
                        }
                    }
                    else
                    {
                        // make the approve button enabled
                        authenticator.SecurIDApproveButtonEnabled = true;
                    }
                    // make the device label visible
                    authenticator.SecurIDPushNotificationDeviceLabelVisibility = true;
                    // These labels are filled for every challenge: the application name, the
                    // timestamp string exactly as passed in, and the tenant alias and email read
                    // from the authenticator itself.
                    authenticator.SecurIDPushNotificationDeviceLabel = authChallenge.ApplicationName;
                    authenticator.SecurIDPushNotificationDateLabelVisibility = true;
                    authenticator.SecurIDPushNotificationDateLabel = notificationTimeStamp;
                    authenticator.SecurIDPushNotificationOrgIdLabel = authenticator.TenantAlias;
                    authenticator.SecurIDPushNotificationEmailIdLabel = authenticator.Email;

                    // Make Push Notification buttons visible
                    authenticator.SecurIDPushNotificationDenyButtonVisibility = true;
                    // A challangeType of 1 shows a plain approve button. Any other value needs
                    // Windows Hello, which UserConsentVerifier checks before the biometric button
                    // is offered.
                    if (challangeType == 1)
                    {
                        authenticator.SecurIDPushNotificationApproveButtonVisibility = true;
                        authenticator.SecurIDPushNotificationUseBiometricButtonVisibility = false;
                    }
                    else
                    {
                        UserConsentVerifierAvailability biometricAvailable = await UserConsentVerifier.CheckAvailabilityAsync();
                        // If Windows Hello is unavailable, the biometric flow is cancelled, the
                        // refresh button is restored, and a dialog with a go-to-settings action is
                        // shown. The early return means the biometric button is not made visible
                        // and the scroll-height update at the end does not run.
                        if (biometricAvailable != UserConsentVerifierAvailability.Available)
                        {
                            await CancelBiometric(authenticator);
                            _isNotificationStillProcessing = true;
                            ClearDialogandRestoreRefreshButton();
                            log.LogInfo("Windows Hello is not setup for the machine");
                            _isWindowsHelloNotSet = true;
                            DialogNavigateParameter DialogNavigateParameter = new DialogNavigateParameter() { Title = Resources.Set_Windows_Pin_Header, Message = Resources.Set_Windows_Pin_Message, ActionButtonText = Resources.Go_to_Settings_Btn_Txt, IsDialogServiceWithActionVisible = true };
                            UpdateDialogText(DialogNavigateParameter);
                            return;
                        }
                        authenticator.SecurIDPushNotificationUseBiometricButtonVisibility = true;
                        authenticator.SecurIDPushNotificationApproveButtonVisibility = false;
                    }
                }
                else
                {
                    // Restores whichever token-code icon was hidden when the row entered push
                    // mode, based on pushNotificationTokenCodeState. This branch leaves the flag
                    // itself unchanged.
                    if (pushNotificationTokenCodeState)
                    {
                        authenticator.IsTokencodeUnlockVisible = true;
                    }
                    else
                    {
                        authenticator.IsTokencodeLockVisible = true;
                    }
                    authenticator.IsEmailIDVisible = true;

                    // make Friendly Name edit view to false
                    authenticator.FriendlyNameButtonVisibility = false;
                    authenticator.DoneEditButtonClickedVisibility = false;

                    // make delete button visibility to false
                    authenticator.DeleteButtonVisibility = false;

                    // make Friendly Name views to false
                    authenticator.IsEditViewForFriendlyNameVisible = false;
                    authenticator.IsNonEditViewForFriendlyNameVisible = true;
                    // A friendly-name edit left open is rolled back to _existingFriendlyName when
                    // one is stored. A null or empty stored name keeps the current text.
                    if (!string.IsNullOrEmpty(authenticator._existingFriendlyName))
                        authenticator.FriendlyName = authenticator._existingFriendlyName;
                    // set focus to false
                    authenticator.IsReadyOnly = true;
                    // make push notification labels invisible
                    authenticator.SecurIDFedRampTextLabelVisibility = false;
                    authenticator.SecurIDPushNotificationDeviceLabelVisibility = false;
                    authenticator.SecurIDPushNotificationSignLabelVisibility = false;
                    // make the info button visible
                    authenticator.SecurIDAuthTokenInfoButtonVisibility = true;

                    // make the confirmation text and rest push notification text area invisible
                    authenticator.SecurIDFedRampCodeLabelVisibility = false;
                    authenticator.SecurIDPushNotificationDeviceLabelVisibility = false;
                    authenticator.SecurIDPushNotificationDateLabelVisibility = false;
                    authenticator.SecurIDFedRampConfirmCodesListVisibility = false;
                    authenticator.SecurIDFedRampInputCodeVisibility = false;

                    // make below three invisbile
                    authenticator.SecurIDPushNotificationDenyButtonVisibility = false;
                    authenticator.SecurIDPushNotificationApproveButtonVisibility = false;
                    authenticator.SecurIDPushNotificationUseBiometricButtonVisibility = false;
                    // Clears the global Choice flag on every exit from push mode, even if this row
                    // never used the Choice layout.
                    SingletonMfaPushNotifChoiceStatus.Instance.IsChoicePushNotifInProgress = false;
                }
                // Set true on both branches, and also on the Windows Hello early exit above.
                _isNotificationStillProcessing = true;

                // Limits each row's scroll area to 100 units less than the current window height;
                // for example, a 700-high window gives 600. This runs for both states, but not
                // after the Windows Hello early return.
                authenticator.MaxHeightOfIndividualScroll = SingletonAmOtpAuthPwdToken.Instance.CurrentWindowHeight - 100;
            }
        }
    }
}
