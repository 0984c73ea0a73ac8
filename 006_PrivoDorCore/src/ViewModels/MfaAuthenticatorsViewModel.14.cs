/*
 * Handles three flows for the MFA authenticator screen: loading biometric sign-in on the UI
 * thread, opening the Windows sign-in settings page, and importing a software token from an sdtid
 * file. The import waits on the shared StepUpCompletedEventForDialog, refreshes
 * _listOfAuthenticators from the SDK, and stops at three gates: no queued files, the
 * one-credential policy, and a 25-token limit. Otherwise it sends an add request. A
 * password-protected file opens a password dialog instead of finishing. Every other status is
 * passed to ProcessFileBasedImportMfaStatus, which on success matches cached tokens to view models
 * by UniqueId and processes each one.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Threading;
using GongSolutions.Wpf.DragDrop;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using MvvmCross.Plugin.Messenger;
using Newtonsoft.Json;
using EVREREN.SecurID;
using PrivoDor.BusinessLogic;
using PrivoDor.Core.Events;
using PrivoDor.Core.Helpers;
using PrivoDor.Core.Lang;
using PrivoDor.Core.Models;
using PrivoDor.Core.Navigation_Parameters;
using PrivoDor.Core.Singleton_Instances;
using PrivoDor.Core.Spec_Helpers;
using PrivoDor.Core.Utilities;
using PrivoDor.Logging;
using System.Threading;

namespace PrivoDor.Core.ViewModels
{
    public partial class MfaAuthenticatorsViewModel : BaseViewModel<BaseMfaAuthViewModelParam>, IDropTarget, IDisposable
    {
        /// <summary>
        /// searches authenticator from list of authenticators and does biometric
        /// </summary>
        internal async Task<Task> LaunchBiometric(PrivoDor.Core.Models.MfaAuthenticatorModel authenticator, RespondToAuthChallengeViewModelParameter param, bool _doBiometric)
        {
            // The work goes through the MvvmCross main-thread dispatcher so that LoadBiometric
            // changes UI-bound state on the UI thread. When _doBiometric is false the delegate
            // does nothing.
            await Mvx.IoCProvider.Resolve<IMvxMainThreadAsyncDispatcher>().ExecuteOnMainThreadAsync(async () =>
            {
                #region _doBiometric header
                if (_doBiometric == true)
                {
                    LoadBiometric(AuthChallangeParameter, authenticator, _doBiometric);
                }
                #endregion _doBiometric header
            });
            // An already-completed task is returned, so a caller awaiting the returned Task gets
            // no further work from it.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Deep link to Windows Settings
        /// </summary>
        private async Task LaunchWindowsSettings()
        {
            // The ms-settings:signinoptions URI opens the Windows Sign-in options page. The launch
            // result is discarded.
            _ = await Windows.System.Launcher.LaunchUriAsync(new Uri("ms-settings:signinoptions"));
        }

        /// <summary>
        /// Imports a software token from the given sdtid file
        /// </summary>
        private async Task ImportSoftwareTokenFromFileAsync(PrivoDorLogContext log, string filepath)
        {
            try
            {
                // Publishing the message with false disables the menu items while the import runs.
                // Each exit path that finishes the import publishes it again with true or calls
                // ReleaseMenuViewControls.
                ControlMenuItemMessage controlMenuItemMessage = new ControlMenuItemMessage(this, false);
                _messenger.Publish(controlMenuItemMessage);
                SingletonAppLaunchInfo.Instance.IsNotAppLaunchedFromStartMenu = false;
                log.LogInfo(string.Concat(" Waiting for import  token from the following path", filepath));
                // This blocks the calling thread until something else signals the step-up event.
                // The early exits for zero files and for the token limit set it again themselves.
                StepUpEvent.StepUpCompletedEventForDialog.WaitOne();
                _filepath = filepath;
                _isTokenImportStillProcessing = true;
                log.LogInfo(string.Concat(" Waiting completed to import the token from the following ", filepath, " path"));
                _listOfAuthenticators.Clear();
                // This list holds the tokens that exist before this file is added. Both the policy
                // and limit checks and the later UniqueId matching work from it.
                _listOfAuthenticators = MfaSecurIDService.GetListOfSoftwareTokensFromSDK(false);

                // With no sdtid files queued there is nothing to import, so the step-up event is
                // signalled, the menu items disabled above are re-enabled, the in-progress flag
                // is reset and the method returns.
                if (_sdtidFileCount == 0)
                {
                    StepUpEvent.StepUpCompletedEventForDialog.Set();
                    _messenger.Publish(new ControlMenuItemMessage(this, true));
                    SingletonSoftwareCredentialsImportIsInProgress.Instance.IsSingletonSoftwareCredentialsImportIsInProgress = false;
                    return;
                }

                // Example: with the single-credential policy on, one token already registered and
                // no overwrite consent, a warning dialog opens and the import stops. In that case
                // the step-up event is not set here and the menu is not re-enabled here.
                if (SingletonGPOSettingData.Instance.IsAllowOnlyOneSoftwareCredentialGPOEnabled && _listOfAuthenticators.Count >= 1 && !_isUserAcceptforOverwriteSoftwareToken && _sdtidFileCount != 0)
                {
                    // This flag records that the current dialog came from a file-based import.
                    _isSoftwareTokenImportIsFromFile = true;
                    DialogNavigateParameter dialogNavigateParameter = new DialogNavigateParameter
                    {
                        Title = Resources.SoftTokenWarningDialogHeading,
                        Message = Resources.SoftTokenWarningDialogContent,
                        ActionButtonText = Resources.OK_Btn_Text,
                        IsDialogServiceWithActionVisible = true,
                        isSoftwareTokenFileBasedImport = true
                    };
                    UpdateDialogText(dialogNavigateParameter);
                    SingletonSoftwareCredentialsImportIsInProgress.Instance.IsSingletonSoftwareCredentialsImportIsInProgress = false;
                    log.LogInfo("Making IsSingletonSoftwareCredentialsImportIsInProgress FALSE");
                    return;
                }

                // Example: with 25 tokens the error dialog opens, the step-up event is set, the
                // menu is released, progress is hidden and both in-progress flags are cleared.
                // With 24 tokens the import continues.
                if (_listOfAuthenticators.Count >= 25)
                {
                    SingletonAppLaunchInfo.Instance.IsNotAppLaunchedFromStartMenu = false;
                    _isSoftwareTokenImportIsFromFile = true;
                    DialogBtnText = Resources.OK_Btn_Text;
                    DialogContent = Resources.SoftTokenMaxRegLimitReachedErrorMessage;
                    IsErrorDialogWithNoHeaderVisible = true;
                    IsMfaAuthenticatorViewEnabled = false;
                    log.LogInfo("Maximum MFA credential are added to the RSA Authentiator.");
                    StepUpEvent.StepUpCompletedEventForDialog.Set();
                    ControlMenuItemMessage releaseMenuItemMessage = new ControlMenuItemMessage(this, true);
                    _messenger.Publish(releaseMenuItemMessage);
                    ShowProgress = false;
                    _isTokenImportStillProcessing = false;
                    SingletonSoftwareCredentialsImportIsInProgress.Instance.IsSingletonSoftwareCredentialsImportIsInProgress = false;
                    return;
                }

                // Before the SDK call, a main-window control message is published and the progress
                // indicator is shown.
                ControlMainWindowMessage controlMainWindowMessage = new ControlMainWindowMessage(this, true);
                _messenger.Publish(controlMainWindowMessage);
                ShowProgress = true;
                // The first attempt always sends an empty password. A password-protected file
                // comes back as SdtidPasswordIncorrect, and the real password is then gathered by
                // the dialog below.
                string password = string.Empty;
                log.LogInfo(string.Concat("Creating Otp method specification for ", Path.GetFileName(filepath)));
                // The specification reads the seed from the file at filepath, using the empty
                // password set above.
                OtpAuthMethodSpecification otpAuthMethodSpecification = OtpMethodSpecificationHelper.CreateOtpMethodSpecification(OtpSeedSource.File, filepath, password, false).OtpAuthMethodSpecification;
                AddAuthenticatorRequest addAuthenticatorRequest = new AddAuthenticatorRequest(new List<AuthMethodSpecification> { otpAuthMethodSpecification }.ToArray(), null);

                try
                {
                    log.LogInfo(string.Concat("Add Authenticator request initialised for ", Path.GetFileName(filepath)));
                    // The default token means this request cannot be cancelled from here.
                    MfaStatus mfaStatus = await MfaSecurIDService.AddAuthenticator(addAuthenticatorRequest, null, default(CancellationToken));

                    // For a protected file the view is disabled and the password dialog is built.
                    // It names the file using _filepath, which was stored earlier. The method
                    // returns without counting the file as processed, so submit and cancel
                    // continue through their own handlers.
                    if (mfaStatus == MfaStatus.SdtidPasswordIncorrect)
                    {
                        IsMfaAuthenticatorViewEnabled = false;
                        log.LogInfo(string.Concat(Path.GetFileName(filepath), " file is protected with Password."));
                        PasswordManagementModel = new PasswordManagementModel
                        {
                            IsEnterFileProtectedPasswordDialogVisible = true,
                            IsCtfImport = false,
                            EnterFileProtectedPasswordInstruction = string.Concat(Resources.EnterStdidFilePwdPriInstruct, " :"),
                            EnterFileProtectedPasswordInstruction2 = Path.GetFileName(_filepath),
                            EnterFileProtectedPasswordInstruction3 = Resources.EnterStdidFilePwdSecInstruct,
                            EnterFileProtectedPassword = StringUtils.StringToSecureString(string.Empty),
                            EnterFileProtectedPasswordSubmitButtonCommand = new MvxCommand(OnFileProtectedPasswordSubmitted),
                            CancelFileProtectedPasswordButtonCommand = new MvxCommand(OnFileProtectedPasswordCancelled)
                        };
                        return;
                    }

                    // Every status other than a password request counts as processed, failures
                    // included.
                    _tokensImportProcessedCount++;
                    log.LogInfo($"Mfastatus {mfaStatus}");
                    ReleaseMenuViewControls();
                    // Only a successful import deletes the source file. With any other status the
                    // file stays on disk.
                    if (mfaStatus == MfaStatus.Success)
                    {
                        DeleteSDTIDFile(filepath);
                        log.LogInfo(string.Concat("Deleted STDID file from the following location ", filepath, "."));
                    }

                    log.LogInfo(string.Concat("Deleted STDID file from the following location ", filepath, "."));
                    _isSoftwareTokenImportIsFromFile = true;
                    // Post-import handling depends only on the status. Non-success statuses need
                    // no work in ProcessFileBasedImportMfaStatus.
                    await ProcessFileBasedImportMfaStatus(log, mfaStatus);
                }
                catch (Exception ex)
                {
                    log.LogError(string.Concat("Exception Caught: ", ex.StackTrace));
                    // A file that throws still counts as processed, and overwrite consent is
                    // cleared so a later import has to obtain it again.
                    _tokensImportProcessedCount++;
                    _isUserAcceptforOverwriteSoftwareToken = false;
                    ReleaseMenuViewControls();
                    DialogNavigateParameter errorDialogParameter = new DialogNavigateParameter
                    {
                        Title = Resources.ErrorDialogHeader,
                        Message = Resources.Add_Account_Reg_Failed,
                        IsDialogVisible = true
                    };
                    UpdateDialogText(errorDialogParameter);
                }
            }
            catch (Exception ex)
            {
                // Failures before or around setup land here. Unlike the inner handler, this one
                // does not increment _tokensImportProcessedCount.
                log.LogError(string.Concat("Exception Caught: ", ex.StackTrace));
                _isUserAcceptforOverwriteSoftwareToken = false;
                ReleaseMenuViewControls();
                DialogNavigateParameter errorDialogParameter = new DialogNavigateParameter
                {
                    Title = Resources.ErrorDialogHeader,
                    Message = Resources.Add_Account_Reg_Failed,
                    IsDialogVisible = true
                };
                UpdateDialogText(errorDialogParameter);
            }
        }

        /// <summary>
        /// Runs the per-token file-based processing after a successful add. It looks up each token
        /// from the pre-import list among the view models, and does nothing for any status other
        /// than Success.
        /// </summary>
        internal async Task ProcessFileBasedImportMfaStatus(PrivoDorLogContext log, MfaStatus mfaStatus)
        {
            switch (mfaStatus)
            {
                case MfaStatus.Success:
                    foreach (Authenticator authenticator in _listOfAuthenticators)
                    {
                        MfaAuthenticatorModel mfaAuthenticatorModel = null;
                        // GetAuthenticators is called on every iteration, so
                        // MfaAuthenticatorModelsList is refreshed before each lookup.
                        GetAuthenticators();
                        // A model matches only when its authenticator has a non-empty UniqueId
                        // equal to this token's UniqueId. Tokens with no match are skipped without
                        // processing.
                        if ((mfaAuthenticatorModel = MfaAuthenticatorModelsList.Where(o => o.MfaAuthenticator != null && (!string.IsNullOrEmpty(o.MfaAuthenticator.UniqueId)) && o.MfaAuthenticator.UniqueId.Equals(authenticator.UniqueId)).FirstOrDefault()) != null)
                        {
                            try
                            {
                                log.LogInfo("Software token imported success partial in DragEnter event.");
                                await ProcessFileBased(SDKLibrary.Instance.ServerPolicies, authenticator, log);
                                IsMfaAuthenticatorViewEnabled = true;
                            }
                            catch (Exception ex)
                            {
                                log.LogError(string.Concat("Exception caught :" + ex.StackTrace));
                                log.LogError("Failed to load Software token  in DragEnter event");
                                IsMfaAuthenticatorViewEnabled = true;
                                // An exception while processing one token stops the whole loop.
                                // The view is still re-enabled first.
                                break;
                            }
                        }

                        // Once _isTokenImportStillProcessing is false, the loop stops after the
                        // current token, whether or not that token matched.
                        if (!_isTokenImportStillProcessing)
                        {
                            break;
                        }
                    }

                    break;
                // Every other status is ignored here. Error feedback for those statuses comes from
                // elsewhere.
                default:
                    break;
            }
        }
    }
}
