/*
 * Part of the add-account view model covering three flows: importing a token file dropped onto the
 * view, pausing an import to ask for the device password and then resuming it, and registering an
 * OTP credential on a connected DS100 hardware authenticator. A drop fills ImportFilePath and its
 * validation tooltip, and CheckIfImportFileSubmitBtnEnabled turns those two values into the submit
 * button state. ShowDevicePasswordDialog subscribes to messenger replies, and
 * OnDevicePwdSubmitSuccess routes the carried registration code or file path back into the
 * matching import call. Ds100RegistrationPreRequisite checks for devices and hardware access and
 * opens the not-detected, device-choice or elevation dialog when one is needed. Otherwise it sends
 * the registration and hands the returned status to ProcessMfaStatusForDs100, while flags set by
 * the prompt methods decide whether a failure is shown to the user.
 */
namespace PrivoDor.Core.ViewModels
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Security.Principal;
    using System.Threading.Tasks;
    using System.Windows;
    using GongSolutions.Wpf.DragDrop;
    using MfaSdk = EVREREN.SecurID;
    using Hardware = EVREREN.SecurID.Hardware;
    using Storage = PrivoDor.Storage.DataAccess;
    using PrivoDor.Core.Events;
    using PrivoDor.Core.Lang;
    using PrivoDor.Core.Models;
    using PrivoDor.Core.Singleton_Instances;
    using PrivoDor.Logging;
    using MvvmCross.Plugin.Messenger;
    using System.Collections.Generic;
    using PrivoDor.Storage.DataAccess.Models;
    using MvvmCross.Commands;

    public partial class AddAccountViewModel : BaseViewModel<MfaAuthenticatorModel>, IDataErrorInfo, IDropTarget, IDisposable
    {
        /// <summary>
        /// Recomputes the import submit button from the current path and its validation state, so
        /// it should run after either of them changes, as the drop handler does at its end.
        /// </summary>
        private void CheckIfImportFileSubmitBtnEnabled()
        {
            // Both conditions must hold: no path error tooltip is active and a path has been set.
            // An empty path keeps the button disabled even when there is no error.
            this.IsImportTokenSubmitBtnEnabled = !this.IsImportFilePathErrorToolTipEnabled && !string.IsNullOrEmpty(this.ImportFilePath);

            // Focus moves to the button only when it has just been computed as enabled, so a
            // disabled button never takes focus.
            if (this.IsImportTokenSubmitBtnEnabled)
            {
                this.BringImportSubmitBtnToFocus();
            }
        }

        /// <summary>
        /// Decides the cursor effect while files are dragged over the view. Copy is offered only
        /// when exactly one file is dragged and its extension is ".sdtid"; every other case gets
        /// None.
        /// </summary>
        void IDropTarget.DragOver(IDropInfo dropInfo)
        {
            try
            {
                var IsMultipleFilesDragged = false;
                // The cast assumes the drag data is a WPF DataObject carrying a file drop list.
                // When it is not, the cast throws, the empty catch below swallows it, and Effects
                // keeps whatever value it already had.
                var filePaths = ((DataObject)dropInfo.Data).GetFileDropList().Cast<string>();
                if (filePaths.Count() > 1)
                {
                    IsMultipleFilesDragged = true;
                }

                // Because IsMultipleFilesDragged is checked inside the predicate, two ".sdtid"
                // files still give None. The comparison is ordinal and case-sensitive, so
                // "token.SDTID" is rejected while "token.sdtid" is accepted.
                dropInfo.Effects = filePaths.Any(item =>
                {
                    var extension = Path.GetExtension(item);
                    return extension != null && extension.Equals(".sdtid") && IsMultipleFilesDragged == false;
                }) ? DragDropEffects.Copy : DragDropEffects.None;

                return;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Handles a file dropped on the view. DragOver has already limited a drop to a single
        /// ".sdtid" file, so only the first path in the drop list is taken. The handler is async
        /// void, so callers cannot await it.
        /// </summary>
        async void IDropTarget.Drop(IDropInfo dropInfo)
        {
            using (var log = new PrivoDorLogContext(this._logger, this.GetType()))
            {
                try
                {
                    // With an empty drop list FirstOrDefault returns null. The FileInfo
                    // constructor then throws, which is not a Win32Exception and is rethrown by
                    // the outer catch.
                    string filePath = ((DataObject)dropInfo.Data).GetFileDropList().Cast<string>().FirstOrDefault();
                    this.ImportFilePath = filePath;
                    FileInfo fileInfo = new FileInfo(filePath);
                    IntPtr token = WindowsIdentity.GetCurrent().Token;
                    // The validation result becomes the path error tooltip, which in turn feeds
                    // the submit-button check at the end of this method.
                    FilePathErrorToolTip = CheckForFileValidation(fileInfo);
                    log.LogInfo("Sdtid File is Successfully added by dragging and drop.");
                    // The view-state updates are wrapped separately so that a failure there is
                    // only logged, and the submit button state is still recomputed afterwards.
                    try
                    {
                        Singleton_Instances.SingletonAppLaunchInfo.Instance.IsNotAppLaunchedFromStartMenu = false;
                        IsFileSelectedForImport = true;
                        UpdateImportFileView(fileInfo.Name);
                        PrivoDorLogContext.BumpTransactionId();
                        // Yields briefly on the async path before the button state is recomputed.
                        await Task.Delay(TimeSpan.FromMilliseconds(10));
                    }
                    catch(Exception exe)
                    {
                        log.LogError(exe.Message);
                    }
                    this.CheckIfImportFileSubmitBtnEnabled();

                }
                catch (Exception e)
                {
                    // Only Win32Exception is swallowed here; any other exception escapes this
                    // async void handler.
                    if (!(e is System.ComponentModel.Win32Exception))
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the import view to its no-file state: drag and drop and the choose-file button
        /// are enabled again, and the path is cleared.
        /// </summary>
        private void RemoveFileInfo()
        {
            this.EnableDragDropFiles = this.IsChooseFileBtnEnabled = true;
            this.IsFileSelectedForImport = false;
            this.ImportFilePath = string.Empty;
        }

        /// <summary>
        /// Syncs the page context and pane visibility with the selected radio option. The two
        /// checks are independent, so if both flags were true the import branch runs last and its
        /// visibility settings win.
        /// </summary>
        private void UpdateViewOfAddCredentialPage()
        {
            if (this.EnterDetailsChecked)
            {
                Singleton_Instances.SingletonAppLaunchInfo.Instance.CurrentPageContext = Singleton_Instances.CurrentPageContext.AddCredentialEnterDetailsPage;

                this.IsCtkipUrlError = this.IsMultipleError = this.IsError = this.IsImportFileViewVisible = false;
                this.IsEnterDetailsViewVisible = true;

                // Switching to manual entry discards any file chosen for import, so returning to
                // the import tab starts with an empty path.
                if (this.IsFileSelectedForImport)
                {
                    this.RemoveFileInfo();
                }
            }

            if (this.ImportFileChecked)
            {
                Singleton_Instances.SingletonAppLaunchInfo.Instance.CurrentPageContext = Singleton_Instances.CurrentPageContext.AddCredentialImportStdidPage;

                // Unlike the enter-details branch, IsMultipleError is not cleared here and a
                // previously chosen file is kept.
                this.IsError = this.IsCtkipUrlError = this.IsEnterDetailsViewVisible = false;
                this.IsImportFileViewVisible = true;
            }
        }

        /// <summary>
        /// Opens the device password prompt that pauses an import until the user either enters the
        /// password or cancels. The reply arrives later through the messenger handlers subscribed
        /// here.
        /// </summary>
        private void ShowDevicePasswordDialog(DevicePasswordConfigState devicePasswordConfigState)
        {
            using (var log = new PrivoDorLogContext(this._logger, this.GetType()))
            {
                try
                {
                    // Subscribing on the main thread lets the handlers change bound properties
                    // directly. The returned tokens are kept in fields, and every call overwrites
                    // the tokens stored by the previous one.
                    this._devicePwdDuringImportToken = this._localMessenger.SubscribeOnMainThread<DevicePasswordInAddAccountMessage>(this.OnDevicePwdSubmitSuccess);
                    this._devicePwdCancelDuringImportToken = this._localMessenger.SubscribeOnMainThread<CancelEnterDevicePasswordMessage>(this.OnDevicePwdCancel);

                    if (this.EnterDevicePasswordModel == null)
                    {
                        this.EnterDevicePasswordModel = new EnterDevicePasswordModel();
                    }

                    switch (devicePasswordConfigState)
                    {
                        case DevicePasswordConfigState.ImportSoftThroughCtkipCtf:
                            {
                                log.LogInfo("Device Password to be entered to continue Importing through CTKIP URL or CTF.");
                                // RegistrationCode carries whatever value the resumed import
                                // needs. For the CTKIP or CTF flow that is the registration code;
                                // OnDevicePwdSubmitSuccess copies it back into RegCode.
                                this.EnterDevicePasswordModel.RegistrationCode = this.RegCode;
                                break;
                            }

                        case DevicePasswordConfigState.ImportSoftThroughFile:
                            {
                                log.LogInfo("Device Password to be entered to continue Importing through Import .SDTID File Option.");
                                // For the file flow the same field carries the file path, which
                                // OnDevicePwdSubmitSuccess writes back into ImportFilePath before
                                // calling ImportSdtidFile.
                                this.EnterDevicePasswordModel.RegistrationCode = this.ImportFilePath;
                                break;
                            }
                    }

                    // The rest of the view stays disabled while the prompt is open.
                    // OnDevicePwdCancel or OnDevicePwdSubmitSuccess enables it again.
                    this.IsAddAccountViewControlsEnabled = false;
                    this.EnterDevicePasswordModel.IsEnterDevicePasswordDialogVisible = true;
                    this.EnterDevicePasswordModel.EnterDevicePasswordInstruction = Resources.EnterDevicePwdToProceedImport;
                    this.EnterDevicePasswordModel.DevicePasswordConfigState = devicePasswordConfigState;
                }
                catch (Exception e)
                {
                    log.LogError("Caught Exception " + e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Runs when the password prompt is cancelled. It stops the spinner and re-enables the
        /// view, and the paused import is simply not resumed.
        /// </summary>
        private void OnDevicePwdCancel(CancelEnterDevicePasswordMessage obj)
        {
            using (var log = new PrivoDorLogContext(this._logger, this.GetType()))
            {
                log.LogInfo("User Clicked cancel on Enter Device Password Prompt.");
                this.IsSpinnerVisible = false;
                this.IsAddAccountViewControlsEnabled = true;
                SingletonAppLaunchInfo.Instance.IsNotAppLaunchedFromStartMenu = false;
            }
        }

        /// <summary>
        /// Resumes the paused import after the device password is accepted. The state carried by
        /// the message, not the current radio selection, chooses between the CTKIP or CTF path and
        /// the file path.
        /// </summary>
        private void OnDevicePwdSubmitSuccess(DevicePasswordInAddAccountMessage obj)
        {
            using (var log = new PrivoDorLogContext(this._logger, this.GetType()))
            {
                try
                {
                    log.LogInfo("User Successfully Entered Device Password, hence continuing to import Soft Token.");
                    this.IsAddAccountViewControlsEnabled = true;
                    switch (obj.DevicePasswordConfigState)
                    {
                        case DevicePasswordConfigState.ImportSoftThroughCtkipCtf:
                            {
                                // The registration code is restored from the message before the
                                // SDK call, so the value handed to the prompt is the one that gets
                                // used.
                                this.RegCode = obj.RegistrationCode;
                                this.AddAuthenticatorUsingOneSDK();
                                break;
                            }

                        case DevicePasswordConfigState.ImportSoftThroughFile:
                            {
                                this.ImportFilePath = obj.RegistrationCode;
                                this.ImportSdtidFile();
                                break;
                            }
                    }
                }
                catch (Exception e)
                {
                    log.LogError("Caught Exception " + e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Pulses the focus flag true and then back to false. Each call therefore moves the flag
        /// from false to true again, which lets a later call request focus once more.
        /// </summary>
        private void BringSubmitBtnToFocus()
        {
            this.IsSubmitBtnInFocus = true;
            this.IsSubmitBtnInFocus = false;
        }

        /// <summary>
        /// Removes one authenticator id from the comma-separated list kept in storage. For example,
        /// a stored list "a,b,c" with id "b" is written back as "a,c"; every entry equal to the id
        /// is dropped.
        /// </summary>
        private void DeleteEntryFromTheStorage(string uniqueIdOfAuth)
        {
            try
            {
                var listOfStoredAuth = this.GetListFromDB();

                // A null list means storage held an empty string, and in that case nothing is
                // written back.
                if (listOfStoredAuth != null)
                {
                    listOfStoredAuth = listOfStoredAuth.Where(val => val != uniqueIdOfAuth).ToArray();

                    // A new client is opened for the write because GetListFromDB has already
                    // disposed the one it used for the read.
                    this._ixbeTraClientID = new Storage.DataServices.SecurIDAccessClientDb();
                    this._ixbeTraClientID.Initialize();

                    AuthenticatorsListModel authenticatorDetails = this._ixbeTraClientID.GetAuthenticatorsList();
                    authenticatorDetails.ListOfAuthenticators = String.Join(",", listOfStoredAuth);

                    this._ixbeTraClientID.SetAuthenticatorsList(authenticatorDetails);
                }
            }
            catch (Exception)
            {
                // nop
            }
            finally
            {
                // GetListFromDB uses the same field, so if it fails after creating its client,
                // this finally block still disposes that client. Errors themselves are swallowed
                // and the stored list is left unchanged.
                this._ixbeTraClientID?.Dispose();
                this._ixbeTraClientID = null;
            }
        }

        /// <summary>
        /// Reads the stored authenticator list and splits it on commas, for example "x,y" becomes
        /// ["x","y"]. It returns null instead of an empty array when nothing is stored, so callers
        /// must check for null.
        /// </summary>
        private string[] GetListFromDB()
        {
            this._ixbeTraClientID = new Storage.DataServices.SecurIDAccessClientDb();
            this._ixbeTraClientID.Initialize();

            AuthenticatorsListModel authenticatorDetails = this._ixbeTraClientID.GetAuthenticatorsList();
            var dbList = authenticatorDetails.ListOfAuthenticators;
            // The client is disposed and the field cleared before parsing, so the field no longer
            // holds an open client once this method returns normally.
            this._ixbeTraClientID?.Dispose();
            this._ixbeTraClientID = null;

            if (string.IsNullOrEmpty(dbList))
            {
                return null;
            }

            return dbList.Split(",");
        }


        /// <summary>
        /// Only per-property validation is offered, and reading the object-level error always
        /// throws.
        /// </summary>
        string IDataErrorInfo.Error => throw new NotSupportedException("IDataErrorInfo.Error is not supported, use IDataErrorInfo.this[propertyName] instead.");

        /// <summary>
        /// Each property's validation message comes from OnValidate, with an empty string as the
        /// fallback value.
        /// </summary>
        string IDataErrorInfo.this[string propertyName] => this.OnValidate(propertyName, string.Empty);

        /// <summary>
        /// Drives a DS100 OTP registration from detection through to the SDK call. Most early exits
        /// open a dialog and return; a later retry, for example after the user picks a device,
        /// re-enters this method.
        /// </summary>
        private async Task Ds100RegistrationPreRequisite()
        {
            using (PrivoDorLogContext log = new PrivoDorLogContext(this._logger, this.GetType()))
            {
                try
                {
                    this.LoadDS100Strings();

                    this.LoadDS100Commands();

                    // Marks a registration as running in the shared singleton before any device
                    // checks, and the input text boxes are locked for the rest of the attempt.
                    SingletonDs100RegStatus.Instance.IsRegistrationInProgress = true;

                    this.IsError = this.IsMultipleError = this.IsEmailTextBoxEnabled = this.IsAccountNameTextBoxEnabled =
                        this.IsRegCodeTextBoxEnabled = false;
                    this.Result = string.Empty;

                    new MfaSdk.UserAccount(this._accountNameEnteredByUser, this._emailIdEnteredByUser);

                    MfaSdk.DS100Authenticator[] listOfDs100Auths = MfaSecurIDService.GetAuthenticators<MfaSdk.DS100Authenticator>();

                    string fidoServiceVersion = String.Empty;

                    // Records whether the FIDO management service is present and reads its version
                    // through the out parameter.
                    SingletonIsHardwareAccessable.Instance.IsFidoManagementServiceInstalled =
                        MfaSecurIDService.CheckIfFidoServiceInstalled(out fidoServiceVersion);

                    SingletonIsHardwareAccessable.Instance.IsUnsupportedFidoServiceVersionDetected =
                        SingletonIsHardwareAccessable.Instance.IsFidoManagementServiceInstalled &&
                        string.IsNullOrEmpty(fidoServiceVersion) == false && fidoServiceVersion == "1.0.0.173";

                    if (SingletonIsHardwareAccessable.Instance.IsFidoManagementServiceInstalled)
                    {
                        if (SingletonIsHardwareAccessable.Instance.IsUnsupportedFidoServiceVersionDetected)
                        {
                            log.LogError("Unsupported RSA FIDO Management Service Version Detected: v" + fidoServiceVersion);
                        }
                        else
                        {
                            log.LogInfo("Supported RSA FIDO Management Service Version Detected: v" + fidoServiceVersion);
                        }
                    }
                    else
                    {
                        log.LogInfo("RSA FIDO Management Service is NOT detected.");
                    }

                    // Hardware access is only re-evaluated while it is still false. Once set to
                    // true it stays true in the singleton, and this method does not test it again.
                    if (!SingletonIsHardwareAccessable.Instance.IsHardwareAccessable)
                    {
                        MfaSdk.HwAuthenticator[] listOfHwAuthenticators = MfaSecurIDService.GetAuthenticators<MfaSdk.HwAuthenticator>();

                        // Access counts as available only when the first hardware authenticator
                        // reports that it can reach the hardware and the service version is not
                        // flagged as unsupported. An empty array gives false.
                        if (listOfHwAuthenticators.Length > 0 && listOfHwAuthenticators[0].CanAccessHardware &&
                            !SingletonIsHardwareAccessable.Instance.IsUnsupportedFidoServiceVersionDetected)
                        {
                            SingletonIsHardwareAccessable.Instance.IsHardwareAccessable = true;
                        }
                        else
                        {
                            SingletonIsHardwareAccessable.Instance.IsHardwareAccessable = false;
                        }
                    }

                    // With no DS100 present, the not-detected dialog is shown. That dialog also
                    // sets _isRequireUserToInsertDs100, which silences error reporting in the
                    // catch block below.
                    if (listOfDs100Auths == null || listOfDs100Auths.Length == 0)
                    {
                        log.LogError("DS100 is not detected. Please insert DS100 and try again.");
                        this.PromptForDs100NotDetectedDialog();
                        return;
                    }

                    // Several devices need a choice, unless the user has already picked one or is
                    // inside the credential-delete flow. Either of those flags skips this prompt
                    // and keeps the existing DS100AuthenticatorInUse.
                    if (listOfDs100Auths.Length > 1 && this._isUserSelectedDevice == false && this._isUserSelectedDs100CredToDelete == false)
                    {
                        if (!SingletonIsHardwareAccessable.Instance.IsHardwareAccessable)
                        {
                            // Without hardware access the elevation prompt comes first, and the
                            // device list is not shown until access is available.
                            this.UpdateUACPromptDialog();
                            return;
                        }
                        else
                        {
                            // The device list is rebuilt from the current enumeration, and the
                            // inserted-during-progress flag is reset so that a later registration
                            // result is not discarded.
                            this._ds100DeviceInsertedDuringProgress = false;
                            this.UpdateDs100DeviceList(listOfDs100Auths);
                            this.PromptForMultipleDs100Dialog();
                            log.LogError("Multiple DS100 devices detected. Please insert only one DS100 during registration.");
                            return;
                        }

                    }

                    // The spinner is shown before the single-device access check, so that branch
                    // has to hide it again when it returns early.
                    this.IsSpinnerVisible = true;

                    if (listOfDs100Auths.Length == 1)
                    {
                        if (!SingletonIsHardwareAccessable.Instance.IsHardwareAccessable)
                        {
                            this.IsSpinnerVisible = false;
                            this.UpdateUACPromptDialog();
                            return;
                        }
                        else
                        {
                            // With exactly one device it becomes the target. With several, the
                            // target is whatever the user picked earlier.
                            this.DS100AuthenticatorInUse = listOfDs100Auths[0];
                        }
                    }

                    try
                    {
                        this.IsAddAccountIntialDisplay = false;
                        this.Ds100AuthenticatorModel.IsAddWaitingPaneVisible = true;
                        this.Ds100AuthenticatorModel.IsDs100SpinnerVisible = true;

                        // The user's device choice is used up by this attempt. The next call with
                        // several devices will ask for a choice again.
                        if (this._isUserSelectedDevice)
                        {
                            this._isUserSelectedDevice = false;
                        }

                        // The main window is disabled for the duration of the awaited SDK call. It
                        // is re-enabled after the call returns, or in the catch block when the
                        // call throws.
                        this._messenger.Publish<ControlMainWindowMessage>(new ControlMainWindowMessage(this, false));

                        List<MfaSdk.AuthMethodSpecification> authMethodSpecifications = new List<MfaSdk.AuthMethodSpecification>();

                        // A single hardware OTP method is requested, built from the account name,
                        // registration code and email entered by the user. The last two arguments
                        // are left null.
                        MfaSdk.HwOtpAuthMethodSpecification hwOtpAuthMethodSpecification = new MfaSdk.HwOtpAuthMethodSpecification(
                            this._accountNameEnteredByUser,
                            this.RegCode,
                            this._emailIdEnteredByUser,
                            null,
                            null);

                        authMethodSpecifications.Add(hwOtpAuthMethodSpecification);
                        MfaSdk.AddAuthMethodsRequest addAuthMethodsRequest = new MfaSdk.AddAuthMethodsRequest(authMethodSpecifications.ToArray());

                        MfaSdk.MfaStatus mfaStatus = await MfaSdk.MfaSecurID.GetInstance().UpdateAuthenticator(
                            this.DS100AuthenticatorInUse, addAuthMethodsRequest);

                        this._messenger.Publish<ControlMainWindowMessage>(new ControlMainWindowMessage(this, true));

                        // If a device was removed or inserted while the call was running, the
                        // returned status is ignored and no success or failure view is shown.
                        if (!(this._ds100DeviceRemovedInProgress || this._ds100DeviceInsertedDuringProgress))
                        {
                            this.ProcessMfaStatusForDs100(mfaStatus);
                        }
                    }
                    catch (Exception e)
                    {
                        // Failures are only reported when no insert prompt or device choice is in
                        // progress, because those dialogs already explain the state to the user.
                        if (!(this._isRequireUserToInsertDs100 || this._multipleDs100SelectionInProgress))
                        {
                            // An exception whose message is exactly "DeviceOffline" is treated as
                            // a network problem. Any other message gets the generic
                            // registration-failed text.
                            if (e.Message.Equals("DeviceOffline"))
                            {
                                this.PromptForNetworkUnreachableDialog();
                            }
                            else
                            {
                                this.IsError = true;
                                this.Result = Resources.Ds100RegFailed;
                            }
                        }

                        log.LogError("OTP Registration is not complete: " + e.Message);
                        // This blocks the current thread for half a second before the spinner is
                        // hidden and the main window is re-enabled.
                        System.Threading.Thread.Sleep(500);
                        this.IsSpinnerVisible = false;
                        this._messenger.Publish<ControlMainWindowMessage>(new ControlMainWindowMessage(this, true));
                    }
                }
                catch (Exception e)
                {
                    // Any failure outside the SDK call, including during device detection, ends in
                    // the generic management error dialog. The dialog model is created on first
                    // use.
                    log.LogError("Exception Occured: " + e.StackTrace);

                    if (this.ErrorDuringFidoOrDs100ManagementModel == null)
                    {
                        this.ErrorDuringFidoOrDs100ManagementModel = new ErrorDuringFidoOrDs100ManagementModel();
                    }

                    this.ErrorDuringFidoOrDs100ManagementModel.ErrorDuringFidoOrDs100ManageDialogVisible = true;
                    // The device type is inserted into the resource format string. Its OK button
                    // only hides the dialog through CloseFidoManageErrorDialog.
                    this.ErrorDuringFidoOrDs100ManagementModel.ErrorDuringFidoOrDs100ManageDialogTextPartA = string.Format(
                        Resources.ErrorDuringFidoManageText, "DS100");
                    this.ErrorDuringFidoOrDs100ManagementModel.ErrorDuringFidoOrDs100ManageDialogOkayBtnCommand =
                        new MvxCommand(() => this.CloseFidoManageErrorDialog());
                }
            }
        }

        /// <summary>
        /// Hides the management error dialog. It does nothing if the dialog model was never
        /// created.
        /// </summary>
        private void CloseFidoManageErrorDialog()
        {
            if (this.ErrorDuringFidoOrDs100ManagementModel != null)
            {
                this.ErrorDuringFidoOrDs100ManagementModel.ErrorDuringFidoOrDs100ManageDialogVisible = false;
            }
        }

        /// <summary>
        /// Chooses which elevation dialog to show based on the hardware accessibility reported by
        /// the service. AccessPossible needs no dialog and leaves the view as it is.
        /// </summary>
        private void UpdateUACPromptDialog()
        {
            using (var log = new PrivoDorLogContext(this._logger, this.GetType()))
            {
                try
                {
                    this.hardwareAccessibility = MfaSecurIDService.GetHardwareAccessibility();
                    switch (hardwareAccessibility)
                    {
                        // A denied access gets the standard-user elevation dialog, with its own
                        // button text and parts A and B, and the administrator instructions
                        // hidden.
                        case Hardware.HardwareAccessibility.AccessDenied:
                            {
                                this.UpdateElevatedPrevilegesModel();
                                this.ElevatedPrevilegesModel.InstructUserToLaunchHelperWithAdminPrevilegesBtnText = Resources.ElevateAdminPermissionBtnText;
                                this.ElevatedPrevilegesModel.IsStandardUserElevation = true;
                                this.ElevatedPrevilegesModel.InstructUserToLaunchHelperWithAdminPrevilegesDialogTextPartA =
                                    string.Format(Resources.ElevateAdminPermissionWindowsBlockContent1, "DS100");
                                this.ElevatedPrevilegesModel.InstructUserToLaunchHelperWithAdminPrevilegesDialogTextPartB =
                                    Resources.ElevateAdminPermissionWindowsBlockContent2;
                                this.ElevatedPrevilegesModel.IsAdminCredentialsInstructionVisible = false;
                                break;
                            }

                        // A disabled access gets the administrator-instruction variant: parts A, D
                        // and E, a command that opens the link, and the administrator instructions
                        // made visible.
                        case Hardware.HardwareAccessibility.AccessDisabled:
                            {
                                this.UpdateElevatedPrevilegesModel();
                                this.ElevatedPrevilegesModel.IsStandardUserElevation = false;
                                this.ElevatedPrevilegesModel.InstructUserToLaunchHelperWithAdminPrevilegesDialogTextPartA =
                                    string.Format(Resources.ElevateAdminPermissionWindowsBlockContent1, "DS100");
                                this.ElevatedPrevilegesModel.InstructUserToLaunchHelperWithAdminPrevilegesDialogTextPartD =
                                    Resources.ElevateAdminPermissionWindowsBlockContent3;
                                this.ElevatedPrevilegesModel.InstructUserToLaunchHelperWithAdminPrevilegesDialogTextPartE =
                                    Resources.FromMessageTag + ":";
                                this.ElevatedPrevilegesModel.SecurIDURLCommand = new MvxCommand(() => this.OpenSecurIDURLLink());
                                this.ElevatedPrevilegesModel.IsAdminCredentialsInstructionVisible = true;
                                break;
                            }

                        case Hardware.HardwareAccessibility.AccessPossible: break;

                        default:
                            // Unknown values are only logged. No dialog opens, so the view's
                            // enabled state is not changed here.
                            log.LogError($"HardwareAccessibiity is {hardwareAccessibility}, which is unexpected"); break;
                    }
                }
                catch (Exception e)
                {

                    log.LogError("Caught Exception " + e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Shared setup for both elevation dialogs. It creates the model on first use, disables the
        /// view, makes the dialog visible and wires OK to the elevation prompt and Cancel to
        /// cancelling the registration.
        /// </summary>
        private void UpdateElevatedPrevilegesModel()
        {
            if (this.ElevatedPrevilegesModel == null)
            {
                this.ElevatedPrevilegesModel = new ElevatedPrevilegesModel();
            }

            this.IsAddAccountViewControlsEnabled = false;
            this.ElevatedPrevilegesModel.InstructUserToLaunchHelperWithAdminPrevilegesDialogVisible = true;
            // The OK command is async and starts the elevated DS100 operation. Cancel runs
            // synchronously.
            this.ElevatedPrevilegesModel.InstructUserToLaunchHelperWithAdminPrevilegesDialogOkayCommand =
                new MvxAsyncCommand(() => this.PromptForUACToPerfromDS100OperationsAsync());
            this.ElevatedPrevilegesModel.InstructUserToLaunchHelperWithAdminPrevilegesDialogCancelCommand =
                new MvxCommand(() => this.CancelDS100RegistrationOperation());
        }

        /// <summary>
        /// Turns the SDK status into the next view. It is async void so that the default case can
        /// await navigation, and callers do not wait for it to finish.
        /// </summary>
        private async void ProcessMfaStatusForDs100(MfaSdk.MfaStatus mfaStatus)
        {
            using (var log = new PrivoDorLogContext(this._logger, this.GetType()))
            {
                try
                {
                    switch (mfaStatus)
                    {
                        case MfaSdk.MfaStatus.Success:
                            // Successful DS100 Registration
                            this.IsAddAccountViewControlsEnabled = true;
                            this.Ds100AuthenticatorModel.IsOtpAddedSuccess = true;

                            // The same true-then-false pulse as BringSubmitBtnToFocus, so the Done
                            // button receives focus on every success.
                            this.Ds100AuthenticatorModel.IsOtpDoneBtnOnFocus = true;
                            this.Ds100AuthenticatorModel.IsOtpDoneBtnOnFocus = false;

                            this.Ds100AuthenticatorModel.IsDs100SpinnerVisible = this.Ds100AuthenticatorModel.IsAddWaitingPaneVisible = false;
                            log.LogInfo("Successfully Registered DS100.");
                            break;

                        case MfaSdk.MfaStatus.DS100OtpCredentialMaxLimit:

                            // Tenant Credential Limit Reached Case
                            this.UpdateDs100CredentialsList(this.GetListOfHwOtpAuthMethods());
                            this.PromptForMaxDs100CredDialog();
                            break;

                        case MfaSdk.MfaStatus.DeviceOffline:
                            this.PromptForNetworkUnreachableDialog();
                            break;

                        default:
                            log.LogError($"Registration Failed. MfaStatus: {mfaStatus}");
                            // Any status not handled above navigates back after logging, with no
                            // dialog shown.
                            await this.NavigateBackToAddAccountViewModel();

                            break;
                    }
                }
                catch (Exception e)
                {

                    log.LogError("Caught Exception " + e.StackTrace);
                }
            }
        }

        // Get list in the order Added to Authenticator
        private List<MfaSdk.HwOtpAuthMethod> GetListOfHwOtpAuthMethods()
        {
            // If DS100AuthenticatorInUse is null or reading its methods fails, the error is
            // swallowed and an empty list is returned.
            List<MfaSdk.HwOtpAuthMethod> hwOtpAuthMethods = new List<MfaSdk.HwOtpAuthMethod>();
            try
            {
                MfaSdk.AuthMethod[] authenticators = this.DS100AuthenticatorInUse.GetAuthMethods();

                foreach (MfaSdk.AuthMethod auth in authenticators)
                {
                    // Only hardware OTP methods are kept; methods of any other type on the device
                    // are skipped.
                    if (auth is MfaSdk.HwOtpAuthMethod hwOtpAuthMethod)
                    {
                        hwOtpAuthMethods.Add(hwOtpAuthMethod);
                    }
                }
            }
            catch (Exception)
            {
                // nop
            }

            return hwOtpAuthMethods;
        }

        /// <summary>
        /// Returns how many hardware OTP methods the given device currently holds, for example 2
        /// for a device with two OTP methods and one other method. Any failure returns 0, so 0 can
        /// also mean the count could not be read.
        /// </summary>
        private int GetNumberOfSlotsAvailable(MfaSdk.DS100Authenticator dS100Authenticator)
        {
            List<MfaSdk.HwOtpAuthMethod> hwOtpAuthMethods = new List<MfaSdk.HwOtpAuthMethod>();

            try
            {
                MfaSdk.AuthMethod[] authMethod = dS100Authenticator.GetAuthMethods();

                foreach (MfaSdk.AuthMethod auth in authMethod)
                {
                    if (auth is MfaSdk.HwOtpAuthMethod hwOtpAuthMethod)
                    {
                        hwOtpAuthMethods.Add(hwOtpAuthMethod);
                    }
                }
            }
            catch (Exception)
            {
                return default;
            }

            return hwOtpAuthMethods.Count;
        }

        /// <summary>
        /// Rebuilds the bound device list shown in the multiple-device dialog, numbering entries
        /// from 1 in enumeration order as display strings.
        /// </summary>
        private void UpdateDs100DeviceList(MfaSdk.DS100Authenticator[] listOfDs100Auths)
        {
            using (var log = new PrivoDorLogContext(this._logger, this.GetType()))
            {
                try
                {
                    log.LogInfo("Updating the DS100 Devices List to display.");
                    var count = 0;
                    // The clear and each add take _syncLockDevices separately rather than holding
                    // it for the whole loop, so the per-device method count below is queried
                    // outside the lock.
                    lock (_syncLockDevices)
                    {
                        this.Ds100AuthenticatorModel.ListOfDs100Devices.Clear();
                    }
                    foreach (MfaSdk.DS100Authenticator ds100Auth in listOfDs100Auths)
                    {
                        count = count + 1;

                        Ds100AuthenticatorData ds100AuthenticatorData = new Ds100AuthenticatorData()
                        {
                            Ds100DeviceCount = count.ToString(),
                            DS100Authenticator = ds100Auth,
                            Ds100SerialNumber = ds100Auth.SerialNumber,
                            Ds100NumberOfSlots = this.GetNumberOfSlotsAvailable(ds100Auth).ToString()
                        };

                        lock (_syncLockDevices)
                        {
                            this.Ds100AuthenticatorModel.ListOfDs100Devices.Add(ds100AuthenticatorData);
                        }
                    }
                }
                catch (Exception e)
                {
                    log.LogError("Caught Exception " + e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Rebuilds the bound credential list shown in the credential-limit dialog and sets its
        /// subheading. Entries are numbered from 1 in the order the methods were supplied.
        /// </summary>
        private void UpdateDs100CredentialsList(List<MfaSdk.HwOtpAuthMethod> hwOtpAuthMethods)
        {
            using (var log = new PrivoDorLogContext(this._logger, this.GetType()))
            {
                try
                {
                    var count = 0;

                    lock (_syncLockCredential)
                    {
                        this.Ds100AuthenticatorModel.ListOfDs100CredentialsInAddAccount.Clear();
                    }

                    // When the loop finishes, count equals the number of credentials, and the
                    // subheading below uses that value.
                    foreach (MfaSdk.HwOtpAuthMethod hwOtpAuthMethod in hwOtpAuthMethods)
                    {
                        count = count + 1;

                        Ds100CredentialData ds100CredentialData = new Ds100CredentialData()
                        {
                            Ds100CredentialIdCount = count.ToString(),
                            HwOtpAuthMethod = hwOtpAuthMethod,
                            Ds100CredentialId = hwOtpAuthMethod.CredentialId,
                            Ds100CredentialName = hwOtpAuthMethod.CredentialName,
                            Ds100OrganizationId = hwOtpAuthMethod.Tenant
                        };

                        lock (_syncLockCredential)
                        {
                            this.Ds100AuthenticatorModel.ListOfDs100CredentialsInAddAccount.Add(ds100CredentialData);
                        }
                    }

                    CultureInfo culture = CultureInfo.CurrentCulture;
                    // For the fr-FR culture with exactly one credential, a fixed singular sentence
                    // replaces the resource format. Every other case, for example a count of 3,
                    // formats Resources.MaxDs100SubHeading with the count.
                    if (culture != null && culture.Name.Equals("fr-FR") && count == 1)
                    {
                        this.Ds100AuthenticatorModel.MaxDs100SubHeading = $"Ce DS100 ne peut contenir que {count} information d'identification OTP.";
                    }
                    else
                    {
                        this.Ds100AuthenticatorModel.MaxDs100SubHeading = string.Format(Resources.MaxDs100SubHeading, count);
                    }
                }
                catch (Exception e)
                {
                    log.LogError("Caught Exception " + e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Shows the insert-device dialog. It also sets _isRequireUserToInsertDs100, which makes
        /// the registration catch block skip its own error reporting.
        /// </summary>
        private void PromptForDs100NotDetectedDialog()
        {
            using (var log = new PrivoDorLogContext(this._logger, this.GetType()))
            {
                log.LogError("DS100 device NOT detected. So prompting for user to do so.");
                this._isRequireUserToInsertDs100 = true;
                this.IsSpinnerVisible = this.IsAddAccountViewControlsEnabled = false;

                this.Ds100AuthenticatorModel.IsUserInfoForDs100DialogVisible = true;
                this.Ds100AuthenticatorModel.DialogTitleDs100NotDetect = Resources.Ds100NotDetectedDialogHeading;
                this.Ds100AuthenticatorModel.DialogContentDs100NotDetect = Resources.Ds100NotDetectedDialogContent;
                this.Ds100AuthenticatorModel.DialogBtnTextDs100NotDetect = Resources.OK_Btn_Text;

                this.BringUserInfoDialogToFocus();
            }
        }

        /// <summary>
        /// Fills the general dialog's title, content and confirm text. The cancel text always comes
        /// from the shared resource, whatever the caller passes.
        /// </summary>
        private void UpdateDialog(string title, string content, string buttonText)
        {
            this.DialogTitle = title;
            this.DialogContent = content;
            this.DialogBtnText = buttonText;
            this.DialogCancelBtnText = Resources.Cancel_Btn_Text;
        }

        /// <summary>
        /// Opens the device-choice view with Continue disabled and the view locked. It also sets
        /// _multipleDs100SelectionInProgress, which suppresses error reporting in the registration
        /// catch block.
        /// </summary>
        private void PromptForMultipleDs100Dialog()
        {
            using (var log = new PrivoDorLogContext(this._logger, this.GetType()))
            {
                log.LogError("Multiple DS100 devices detected. Hence displaying list so that user can select.");
                this.Ds100AuthenticatorModel.IsContinueBtnEnabled = this.IsSpinnerVisible = this.IsAddAccountViewControlsEnabled = false;
                this.Ds100AuthenticatorModel.IsMultipleDs100ViewEnabled = this._multipleDs100SelectionInProgress = true;
            }
        }

        /// <summary>
        /// Opens the credential-limit view with no credential selected and the delete button
        /// disabled. The rest of the add-account view stays locked while it is open.
        /// </summary>
        private void PromptForMaxDs100CredDialog()
        {
            using (var log = new PrivoDorLogContext(this._logger, this.GetType()))
            {
                log.LogError("Max DS100 Credentials Limit reached. Hence displaying list so that user can select and delete.");
                this.Ds100AuthenticatorModel.IsDeleteDs100CredBtnEnabled = this.IsAddAccountViewControlsEnabled = this.Ds100AuthenticatorModel.IsOtpCredentialSelected = false;
                this.Ds100AuthenticatorModel.IsMaxDs100CredentialsViewEnabled = true;
            }
        }
    }
}
