/*
 * Adds software tokens to the authenticator list, either from a dropped or chosen .sdtid file
 * through MfaSecurIDService or from a CTF URL through AddAmAuthenticatorHelper, and releases
 * command references before the view is left. For a file import, AddSwTokenToList first takes a
 * snapshot of the existing software tokens and then adds the new one. It hands the resulting
 * status to ImportTokenFromFileStatus, which turns each status into a message in Result and, on
 * success after overwrite consent, deletes the tokens in the snapshot. Both import paths share
 * _isUserAcceptforOverwriteSoftwareToken, Result, IsError and PasswordManagementModel, and a wrong
 * password on either path opens the password dialog instead of a status message. DragOver fills
 * ImportFilePath and DisplayFileName while a single .sdtid file is dragged over the view.
 */
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using EVREREN.SecurID;
using PrivoDor.Core.Events;
using PrivoDor.Core.Lang;
using PrivoDor.Core.Models;
using PrivoDor.Core.Navigation_Parameters;
using PrivoDor.Core.Spec_Helpers;
using PrivoDor.Core.Utilities;
using PrivoDor.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using GongSolutions.Wpf.DragDrop;

namespace PrivoDor.Core.ViewModels
{
    /// <summary>
    /// Viewmodel for Add Authenticator view.
    /// </summary>
    public partial class AddAccountViewModel : BaseViewModel<MfaAuthenticatorModel>, IDataErrorInfo, IDropTarget, IDisposable
    {
        /// <summary>
        /// Static, so this one lock object is shared by every instance of the view model.
        /// </summary>
        private static object _syncLockDevices = new object();

        /// <summary>
        /// Static as well, so one object is shared across all instances.
        /// </summary>
        private static object _syncLockCredential = new object();

        /// <summary>
        /// Function to remove all the references before navigating to the different view, to avoid any memory leak.
        /// </summary>
        public void RemoveRefToAllCommands()
        {
            // Each command property is set to null so bindings no longer hold delegates into this
            // instance. The Ds100AuthenticatorModel commands are cleared through that model
            // without a null check, so the model must be set when this runs.
            SubmitBtnCommand = null;
            LostFocusCommand = null;
            RegCodeLostFocusCommand = null;
            CloseErrorDialogCommand = null;
            CloseDialogCommand = null;
            AcceptDialogCommand = null;
            CloseActionDialogCommand = null;
            Ds100AuthenticatorModel.CloseUserInfoDialogCommand = null;
            BrowseFileBtnCommand = null;
            ImportTokenSubmitBtnCommand = null;
            DeleteFileButtonClicked = null;
            EnterPressedByUserDuringAddCred = null;
            CloseErrorMessageBtnCommand = null;
            Ds100AuthenticatorModel.CloseMultipleDs100DevicesPrompt = null;
            Ds100AuthenticatorModel.ContinueAfterUserSelectsFromDs100List = null;
            Ds100AuthenticatorModel.CloseNetworkUnreachableDialogCommand = null;
            Ds100AuthenticatorModel.RetryForNetNotReachableCommand = null;
            Ds100AuthenticatorModel.OtpSuccessDoneBtnCommand = null;
            Ds100AuthenticatorModel.CloseMaxDs100DevicesPrompt = null;
            Ds100AuthenticatorModel.ContinueAfterUserSelectsFromCredentialList = null;
            CloseAcceptServerCertDialogCommand = null;
            AcceptServerCertCommand = null;
        }

        /// <summary>
        /// Function to add software token to soft token list.
        /// </summary>
        private async Task AddSwTokenToList()
        {
            // Given Fail before the add is attempted; the add call then overwrites it with the
            // returned status.
            MfaStatus mfaStatus;

            // With no file path, nothing runs: no request is made, no message is published and the
            // spinner state is left as it is.
            if (!string.IsNullOrEmpty(_filepath))
            {
                await Task.Delay(500);
                // The SecureString password is turned into a plain string for the helper. Only the
                // OtpAuthMethodSpecification part of the helper's result is used, and it is
                // wrapped below in a one-element request array.
                OtpAuthMethodSpecification otpAuthMethodSpecification = OtpMethodSpecificationHelper.CreateOtpMethodSpecification(OtpSeedSource.File, _filepath, StringUtils.SecureStringToString(fileProtectedPassword), false).OtpAuthMethodSpecification;
                var authMethodSpecifications = new List<AuthMethodSpecification>();
                authMethodSpecifications.Add(otpAuthMethodSpecification);
                mfaStatus = MfaStatus.Fail;
                var addAuthenticatorRequest = new AddAuthenticatorRequest(authMethodSpecifications.ToArray());

                // The existing tokens are read before the add. After a successful import with
                // overwrite accepted, ImportTokenFromFileStatus deletes exactly these earlier
                // tokens and not the one just added.
                List<Authenticator> listOfSoftwareTokens = MfaSecurIDService.GetListOfSoftwareTokensFromSDK(false);

                try
                {
                    // A new CancellationToken() is the default token, which is never cancelled, so
                    // this add cannot be cancelled from here.
                    mfaStatus = await MfaSecurIDService.AddAuthenticator(addAuthenticatorRequest, ProgressProvider, new CancellationToken());

                    // Publishing true restores the main window once the add has returned, whatever
                    // status came back.
                    _messenger.Publish(new ControlMainWindowMessage(this, true));

                    IsStImportSpinnerVisible = false;

                    // When the sdtid password is wrong, no status message is shown. Instead, a
                    // password dialog opens with an empty password, its error flag set and the
                    // file name as the middle instruction line. On this path count and the
                    // overwrite consent are left unchanged.
                    if (mfaStatus == MfaStatus.SdtidPasswordIncorrect)
                    {
                        PasswordManagementModel = new PasswordManagementModel
                        {
                            IsEnterFileProtectedPasswordDialogVisible = true,
                            IsCtfImport = false,
                            EnterFileProtectedPassword = StringUtils.StringToSecureString(string.Empty),
                            EnterFileProtectedPasswordSubmitButtonCommand = new MvxCommand(OnFileProtectedPasswordSubmitted),
                            CancelFileProtectedPasswordButtonCommand = new MvxCommand(OnFileProtectedPasswordCancelled),
                            IsEnterFileProtectedPasswordErrorOccured = true,
                            EnterFileProtectedPasswordInstruction = Lang.Resources.EnterStdidFilePwdPriInstruct + " :",
                            EnterFileProtectedPasswordInstruction2 = Path.GetFileName(_filepath),
                            EnterFileProtectedPasswordInstruction3 = Lang.Resources.EnterStdidFilePwdSecInstruct,
                            IsEntireFileProtectedPasswordErrorToolTipEnabled = true,
                            EnterFileProtectedPasswordErrorMessage = Lang.Resources.FileProtectedPasswordWrongMessage,
                        };
                    }
                    else
                    {
                        // Every other status, Success included, goes to the shared status handler
                        // together with the token snapshot.
                        await ImportTokenFromFileStatus(listOfSoftwareTokens, mfaStatus);
                    }
                }
                catch (Exception ex)
                {
                    // When the add throws, this path repeats the window restore and hides the
                    // spinner, as the normal path does.
                    _messenger.Publish(new ControlMainWindowMessage(this, true));
                    IsStImportSpinnerVisible = false;
                    // count counts failed files in a multi-file import. For example, with
                    // _sdtidFileCount 3, the third exception brings count to 3. That publishes the
                    // menu-item message, waits 1.5 s, hides the progress bar and resets
                    // _sdtidFileCount to 0, while count itself keeps its value.
                    count++;
                    // Consent is cleared so a later import does not delete existing tokens without
                    // asking again.
                    _isUserAcceptforOverwriteSoftwareToken = false;
                    //The indicator for progress shouldn't appear when token import throws exception
                    if (_sdtidFileCount == count)
                    {
                        var showProgessBar = new ControlMenuItemMessage(this, true);
                        _messenger.Publish(showProgessBar);
                        await Task.Delay(1500);

                        var showProgress = new ShowProgressBarMessage(this, false);
                        _messenger.Publish(showProgress);
                        //Reset file count for next import token operation
                        _sdtidFileCount = 0;
                    }
                    string eMessage = string.Empty;
                    // The exception message is compared exactly and with case; any other wording
                    // falls through to the general registration-failed text.
                    if (ex.Message.Equals("The token already exists."))
                    {
                        eMessage = Lang.Resources.SoftTokenImportFailedDuplicateToken;
                    }
                    else
                    {
                        eMessage = Lang.Resources.Add_Account_Reg_Failed;
                    }
                    // Result and IsError are set last, after the progress handling above.
                    Result = eMessage;
                    IsError = true;
                }
            }
        }

        /// <summary>
        /// Function to handle the result of a software token imported from file.
        /// </summary>
        /// <param name="listOfSoftwareTokens"></param>
        /// <param name="mfaStatus"></param>
        private async Task ImportTokenFromFileStatus(List<Authenticator> listOfSoftwareTokens, MfaStatus mfaStatus)
        {
            // The log context is disposed when the handler ends, on both the normal and the
            // exception path.
            using (PrivoDorLogContext log = new PrivoDorLogContext(_logger, GetType()))
            {
                try
                {
                    DialogNavigateParameter dialogNavigateParameter = null;
                    // IsError is true for every status except Success, and it is set before the
                    // switch fills Result.
                    IsError = mfaStatus != MfaStatus.Success;
                    switch (mfaStatus)
                    {
                        case MfaStatus.Success:
                            IsStMultipleError = false;
                            log.LogInfo("Token Imported Successfully.");
                            // The sdtid file is deleted only here, on success; on any failure
                            // status it stays where it is.
                            DeleteSDTIDFile(ImportFilePath);
                            log.LogInfo("Deleted STDID file from the following location " + ImportFilePath + ".");
                            // With overwrite accepted, each token from the pre-import snapshot is
                            // deleted from the SDK. Its storage entry is removed only when that
                            // delete returns Success and _storageService is set. A failure on one
                            // token is logged and the loop goes on to the next token.
                            if (_isUserAcceptforOverwriteSoftwareToken)
                            {
                                foreach (Authenticator softwareToken in listOfSoftwareTokens)
                                {
                                    try
                                    {
                                        log.LogInfo("Deleting following Software Token " + softwareToken.FriendlyName);
                                        MfaStatus deleteStatus = await MfaSecurIDService.DeleteAuthenticator(softwareToken, new CancellationToken());
                                        if (deleteStatus == MfaStatus.Success)
                                        {
                                            if (_storageService != null)
                                            {
                                                DeleteEntryFromTheStorage(softwareToken.UniqueId);
                                            }
                                            else
                                            {
                                                log.LogInfo("storageService object is null");
                                            }
                                        }
                                        else if (deleteStatus == MfaStatus.DeviceOffline)
                                        {
                                            log.LogError("Device is in offline, check your internet connection");
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        log.LogError("Caught Exception" + ex.Message);
                                    }
                                }
                                // Consent is reset only after every token in the snapshot has been
                                // tried.
                                _isUserAcceptforOverwriteSoftwareToken = false;
                            }
                            // Runs on every success, whether or not old tokens were deleted.
                            UpdateFriendlyNameAndStorage();
                            dialogNavigateParameter = new DialogNavigateParameter
                            {
                                Title = Lang.Resources.Success_Dialog_Header,
                                Message = Lang.Resources.OtpCredentialAddedSuccessMessage,
                                IsDialogVisible = true,
                            };
                            // The success dialog is awaited before the switch ends and
                            // ImportFilePath is cleared.
                            await ShowDialog(dialogNavigateParameter);
                            break;
                        // Each failure case follows the same pattern: it logs the status, clears
                        // the overwrite consent, sets a status-specific Result and reports 0 to
                        // ProgressProvider.
                        case MfaStatus.DeviceOffline:
                            log.LogError($"Token import failed. Device is offline. MfaStatus: {mfaStatus}");
                            _isUserAcceptforOverwriteSoftwareToken = false;
                            Result = Lang.Resources.Internet_Conn_Not_Found;
                            ProgressProvider.Report(0);
                            break;
                        case MfaStatus.DuplicateToken:
                            log.LogError($"Token import failed. Token already registered. MfaStatus: {mfaStatus}");
                            _isUserAcceptforOverwriteSoftwareToken = false;
                            Result = Lang.Resources.SoftTokenImportFailedDuplicateToken;
                            ProgressProvider.Report(0);
                            break;
                        case MfaStatus.ExpiredToken:
                            log.LogError($"Token import failed. Token is expired. MfaStatus: {mfaStatus}");
                            _isUserAcceptforOverwriteSoftwareToken = false;
                            Result = Lang.Resources.SoftTokenImportFailedExpiredToken;
                            ProgressProvider.Report(0);
                            break;
                        // Fail and the four grouped statuses below lead to the same general
                        // registration-failed message.
                        case MfaStatus.Fail:
                            log.LogError($"Token import failed. MfaStatus: {mfaStatus}");
                            _isUserAcceptforOverwriteSoftwareToken = false;
                            Result = Lang.Resources.Add_Account_Reg_Failed;
                            ProgressProvider.Report(0);
                            break;
                        case MfaStatus.Undefined:
                        case MfaStatus.InternalError:
                        case MfaStatus.OperationCanceled:
                        case MfaStatus.TokenImportFailure:
                            log.LogError($"Token import failed. MfaStatus: {mfaStatus}");
                            _isUserAcceptforOverwriteSoftwareToken = false;
                            Result = Lang.Resources.Add_Account_Reg_Failed;
                            ProgressProvider.Report(0);
                            break;
                        case MfaStatus.InvalidFileFormat:
                            log.LogError($"Token import failed. MfaStatus: {mfaStatus}");
                            _isUserAcceptforOverwriteSoftwareToken = false;
                            Result = Lang.Resources.SoftTokenImportFailedInvalidFileFormat;
                            ProgressProvider.Report(0);
                            break;
                        case MfaStatus.InvalidParameter:
                            log.LogError($"Token import failed. MfaStatus: {mfaStatus}");
                            _isUserAcceptforOverwriteSoftwareToken = false;
                            Result = Lang.Resources.SoftTokenImportFailedInvalidParameter;
                            ProgressProvider.Report(0);
                            break;
                        case MfaStatus.MaxAuthenicatorsLimitReached:
                            log.LogError($"Token import failed. Maximum Software Tokenncode limit has been reached. MfaStatus: {mfaStatus}");
                            _isUserAcceptforOverwriteSoftwareToken = false;
                            Result = Lang.Resources.Add_Account_MaxDevicesEnrolled;
                            ProgressProvider.Report(0);
                            break;
                        // In the file path this status only yields the unknown-reason text;
                        // AddCtfToken checks for it before ProcessMfaStatus and opens a password
                        // dialog instead.
                        case MfaStatus.CtfPasswordIncorrect:
                            log.LogError($"Token import failed. Invalid password. MfaStatus: {mfaStatus}");
                            _isUserAcceptforOverwriteSoftwareToken = false;
                            Result = Lang.Resources.SoftTokenImportFailedUnknownReason;
                            ProgressProvider.Report(0);
                            break;
                        case MfaStatus.ReplacedToken:
                            log.LogError($"Token import failed. MfaStatus: {mfaStatus}");
                            _isUserAcceptforOverwriteSoftwareToken = false;
                            Result = Lang.Resources.SoftTokenImportFailedReplaceToken;
                            ProgressProvider.Report(0);
                            break;
                        case MfaStatus.InvalidDeviceBindingError:
                            log.LogError($"Token import failed. Device intended for this token not found. Connect the device or contact your administrator. MfaStatus: {mfaStatus}");
                            _isUserAcceptforOverwriteSoftwareToken = false;
                            Result = Lang.Resources.SoftTokenImportFailedInvalidDeviceBinding;
                            ProgressProvider.Report(0);
                            break;
                        // Any status not named above ends here, such as SdtidPasswordIncorrect if
                        // a caller passes it in, since AddSwTokenToList handles that status
                        // itself.
                        default:
                            log.LogError($"Token import Failed. MfaStatus: {mfaStatus}");
                            _isUserAcceptforOverwriteSoftwareToken = false;
                            Result = Lang.Resources.SoftTokenImportFailedUnknownReason;
                            ProgressProvider.Report(0);
                            break;
                    }
                    // Cleared after every handled status. If an exception is thrown inside the
                    // switch, this line is skipped and the path stays set.
                    ImportFilePath = string.Empty;
                    log.LogInfo("OTP Registration is Completed.");
                }
                catch (Exception ex)
                {
                    // Exceptions are only logged, with their stack trace, and are not passed on to
                    // AddSwTokenToList.
                    log.LogError("Caught Exception " + ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Function to import token from ctf url.
        /// </summary>
        private async Task AddCtfToken()
        {
            PrivoDorLogContext log = new PrivoDorLogContext(_logger, GetType());
            // The spinner is shown before the seed check. The empty-seed branch at the end hides
            // it again.
            IsSpinnerVisible = true;
            // Published with false before the import. The success path, the exception path and
            // the empty-seed path publish true afterwards to restore the window.
            _messenger.Publish(new ControlMainWindowMessage(this, false));
            // An empty OtpSeedValue skips the import entirely and only restores the window and the
            // spinner.
            if (!string.IsNullOrEmpty(OtpSeedValue))
            {
                try
                {
                    log.LogInfo("CTF-URL detected, hence going ahead with Token Import using CTF");
                    // The helper receives the current overwrite consent, the registration code,
                    // the Ctf registration type, the seed and the CTF password converted from
                    // SecureString to a plain string.
                    MfaStatus status = await new AddAmAuthenticatorHelper(mvxNavigationService, mfaSecurID).AddAmAuthenticatorAsync(_isUserAcceptforOverwriteSoftwareToken, RegCode, AmTokenRegistrationType.Ctf, OtpSeedValue, StringUtils.SecureStringToString(ctfProtectedPassword), ImportCredentialsOnLaunchConfigurationsModel);
                    // The account name box is enabled again a few lines below, so after this block
                    // only the email box remains disabled.
                    IsEmailTextBoxEnabled = false;
                    IsAccountNameTextBoxEnabled = false;

                    var showBusyIndicatorHide = new ControlMainWindowMessage(this, true);
                    _messenger.Publish(showBusyIndicatorHide);

                    IsSpinnerVisible = false;
                    IsRegCodeTextBoxEnabled = true;
                    IsAccountNameTextBoxEnabled = true;

                    // RegCode is set back to the value stored in _registrationCodeEnteredByUser,
                    // on this path and on the exception path alike.
                    RegCode = _registrationCodeEnteredByUser;

                    // A wrong CTF password opens the same password dialog as the sdtid case, with
                    // the same submit and cancel commands. Here IsCtfImport is true and the device
                    // password texts are used instead of the file name.
                    if (status == MfaStatus.CtfPasswordIncorrect)
                    {
                        PasswordManagementModel = new PasswordManagementModel
                        {
                            IsEnterFileProtectedPasswordDialogVisible = true,
                            IsCtfImport = true,
                            EnterFileProtectedPassword = StringUtils.StringToSecureString(string.Empty),
                            EnterFileProtectedPasswordInstruction = Lang.Resources.EnterDevicePasswordTag,
                            EnterFileProtectedPasswordSubmitButtonCommand = new MvxCommand(OnFileProtectedPasswordSubmitted),
                            CancelFileProtectedPasswordButtonCommand = new MvxCommand(OnFileProtectedPasswordCancelled),
                            IsEnterFileProtectedPasswordErrorOccured = true,
                            IsEntireFileProtectedPasswordErrorToolTipEnabled = true,
                            EnterFileProtectedPasswordErrorMessage = Lang.Resources.EnterDevicePasswordErrorMessage,
                        };
                    }
                    else
                    {
                        // ProcessMfaStatus handles every other status. Unlike the exception path,
                        // this path does not clear the overwrite consent here.
                        ProcessMfaStatus(status);
                    }
                }
                catch (Exception ex)
                {

                    // When the helper throws, this path repeats the window, spinner, text box and
                    // RegCode restoration, then clears the overwrite consent.
                    _messenger.Publish(new ControlMainWindowMessage(this, true));

                    IsSpinnerVisible = false;
                    IsRegCodeTextBoxEnabled = true;
                    IsAccountNameTextBoxEnabled = true;

                    RegCode = _registrationCodeEnteredByUser;

                    _isUserAcceptforOverwriteSoftwareToken = false;


                    string eMessage = string.Empty;
                    // The same exact, case-sensitive message match as in the file import decides
                    // between the duplicate-token and general failure texts.
                    if (ex.Message.Equals("The token already exists."))
                    {
                        eMessage = Lang.Resources.SoftTokenImportFailedDuplicateToken;
                    }
                    else
                    {
                        eMessage = Lang.Resources.Add_Account_Reg_Failed;
                    }

                    Result = eMessage;
                    IsError = true;
                }
            }
            else
            {
                _messenger.Publish(new ControlMainWindowMessage(this, true));
                IsSpinnerVisible = false;
            }
        }


        #region IDropTarget

        /// <summary>
        /// Runs on each drag movement over the drop target. It accepts only a single file with a
        /// .sdtid extension, and any exception from reading the drag data is caught here.
        /// </summary>
        public async void DragOver(IDropInfo dropInfo)
        {
            try
            {
                // The drag data is cast to a WPF DataObject and its file drop list is read as
                // strings; data that cannot be cast or read ends in the catch.
                List<string> listOfFilePath = ((DataObject)dropInfo.Data).GetFileDropList().Cast<string>().ToList();
                // With more than one file, Effects is not set in this method at all. With zero
                // files, FindAll finds nothing and Effects becomes None.
                if (listOfFilePath.Count <= 1)
                {
                    // The extension check is case-sensitive. For example, "token.sdtid" is
                    // accepted with Copy, while "token.SDTID" gets None.
                    if (listOfFilePath.FindAll(item => Path.GetExtension(item).Equals(".sdtid")).Any())
                    {
                        dropInfo.Effects = DragDropEffects.Copy;
                        if (dropInfo.Effects != DragDropEffects.None)
                        {
                            // The name and path are set during the drag, before any drop.
                            // Choose-file and further drag-drop are turned off at the same time,
                            // and IsFileSelectedForImport is set to true.
                            DisplayFileName = Path.GetFileName(listOfFilePath.First());
                            ImportFilePath = listOfFilePath.First();
                            // Settings to enable Import soft token.
                            IsFileSelectedForImport = true;
                            IsChooseFileBtnEnabled = EnableDragDropFiles = false;
                        }
                    }
                    else
                    {
                        dropInfo.Effects = DragDropEffects.None;
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }
        #endregion
    }
}
