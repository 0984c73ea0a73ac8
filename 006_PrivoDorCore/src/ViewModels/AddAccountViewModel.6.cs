/*
 * Drives the DS100 hardware branch of the add-account page, along with the dialogs, commands and
 * localized text that support it. CheckForDs100Registration decides from the registration code
 * whether this is a DS100 registration. Every user action (choosing a device, deleting a
 * credential, retrying after a network error) then leads back into Ds100RegistrationPreRequisite.
 * A failed credential deletion instead navigates to a fresh AddAccountViewModel that is flagged
 * with the error. OnHwAuthenticatorChanged reacts to devices being inserted or removed, using
 * private flags such as _isRequireUserToInsertDs100 and _multipleDs100SelectionInProgress together
 * with SingletonDs100RegStatus. The command properties stay null until LoadAllCommandsAtStart and
 * LoadDS100Commands assign them, and OnViewClosing releases the event and messenger subscriptions.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Collections.Generic;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Microsoft.Win32;
using GongSolutions.Wpf.DragDrop;
using System.Linq;
using PrivoDor.Core.Models;
using ModernWpf.Controls;
using PrivoDor.Core.Lang;
using PrivoDor.Core.Events;
using EVREREN.SecurID.Hardware;
using System.Diagnostics;
using System.Threading.Tasks.Sources;
using EVREREN.SecurID;
using PrivoDor.Logging;
using PrivoDor.Core.Services;
using PrivoDor.Core.Singleton_Instances;

namespace PrivoDor.Core.ViewModels
{
    public partial class AddAccountViewModel : BaseViewModel<MfaAuthenticatorModel>, IDataErrorInfo, IDropTarget, IDisposable
    {
        /// <summary>
        /// Shows the network-unreachable dialog and disables the page controls, so the user can
        /// only retry or cancel. DeleteCredentialAndContinueReg calls this when the device reports
        /// DeviceOffline. The dialog texts are reloaded from Resources on every call, so they
        /// follow the current culture.
        /// </summary>
        private void PromptForNetworkUnreachableDialog()
        {
            using var logContext = new PrivoDorLogContext(_logger, GetType());
            logContext.LogError($"Network is NOT reachable. User has to connect to internet and try again.");

            Ds100AuthenticatorModel.IsNetworkUnreachableDs100DialogVisible = true;
            IsAddAccountViewControlsEnabled = false;

            Ds100AuthenticatorModel.DialogContentNwNotReachExtended = Resources.Ds100NetworkErrorDialogSubContent;
            Ds100AuthenticatorModel.DialogTitleNwNotReach = Resources.Ds100NetworkErrorDialogHeading;
            Ds100AuthenticatorModel.DialogContentNwNotReach = Resources.Ds100NetworkErrorDialogContent;
            Ds100AuthenticatorModel.DialogCancelBtnTextNwNotReach = Resources.Cancel_Btn_Text;
            Ds100AuthenticatorModel.DialogRetryBtnTextNwNotReach = Resources.Ds100NetworkErrorDialogRetryBtnText;

            // Pulses the retry-button focus flag so the dialog takes focus right after it appears.
            BringNetworkUnreachableDialogToFocus();
        }

        /// <summary>
        /// Classifies RegCode as a DS100 code when it has exactly ten characters, all digits,
        /// starting with '9'. For example, "9123456789" sets IsDs100Registration to true.
        /// "912345678" (nine digits), "8123456789" and "9A23456789" all give false.
        /// </summary>
        private void CheckForDs100Registration()
        {
            using var logContext = new PrivoDorLogContext(_logger, GetType());
            try
            {
                // The null check comes before All so a null code yields false instead of throwing;
                // an empty code is rejected by the IsNullOrEmpty test on the next line.
                var isRegCodeDigits = RegCode != null && RegCode.All(char.IsDigit);
                IsDs100Registration = !string.IsNullOrEmpty(RegCode) && isRegCodeDigits && RegCode.Length == 10 && RegCode.StartsWith('9');

                if (IsDs100Registration)
                {
                    logContext.LogInfo($"Ds100 Registration Code detected. Hence going ahead with Ds100Registration.");
                }
            }
            catch (Exception e)
            {
                // Any exception leaves the flag false, so the normal non-DS100 path is taken.
                IsDs100Registration = false;
                logContext.LogError($"Exception Occured: {e.Message}. During Check for RegCode for Ds100 registration.");
            }
        }

        /// <summary>
        /// Handler for the Continue button in the multiple-device list. It does nothing unless a
        /// device is selected. It clears the selection and insertion flags before resuming, so
        /// OnHwAuthenticatorChanged no longer treats later device events as part of the list
        /// selection.
        /// </summary>
        private async void ContinueDs100Registration()
        {
            using var log = new PrivoDorLogContext(_logger, GetType());
            if (Ds100AuthenticatorModel.SelectedDs100Device != null)
            {
                log.LogInfo($"User selected the DS100 Device :" + $"{Ds100AuthenticatorModel.SelectedDs100Device.Ds100SerialNumber}, and clicked Continue.");

                _isUserSelectedDevice = true;
                _multipleDs100SelectionInProgress = false;
                // The chained assignment sets both the view's list visibility and
                // _ds100DeviceInsertedDuringProgress to false.
                _ds100DeviceInsertedDuringProgress = Ds100AuthenticatorModel.IsMultipleDs100ViewEnabled = false;
                // The chosen device becomes DS100AuthenticatorInUse, the device that
                // DeleteCredentialAndContinueReg later updates.
                DS100AuthenticatorInUse = Ds100AuthenticatorModel.SelectedDs100Device.DS100Authenticator;
                await Ds100RegistrationPreRequisite();
            }
        }

        /// <summary>
        /// Handler for the Continue button in the maximum-credentials view. It removes the one
        /// credential the user picked from DS100AuthenticatorInUse and then branches on the
        /// returned MfaStatus. Success resumes registration, DeviceOffline shows the network
        /// dialog, and any other status or an exception navigates back with the error flag set.
        /// </summary>
        private async void DeleteCredentialAndContinueReg()
        {
            using var log = new PrivoDorLogContext(_logger, GetType());
            if (Ds100AuthenticatorModel.SelectedDs100CredentialInAddAccount != null)
            {
                try
                {
                    log.LogInfo($"User selected the Credential :" + $"{Ds100AuthenticatorModel.SelectedDs100CredentialInAddAccount.Ds100CredentialId}, and clicked Continue.");

                    // Only the single credential the user picked is removed.
                    var authMethod = new List<AuthMethod>() { Ds100AuthenticatorModel.SelectedDs100CredentialInAddAccount.HwOtpAuthMethod };
                    RemoveAuthMethodsRequest rmAuthMethodsReq = new RemoveAuthMethodsRequest(authMethod.ToArray());

                    // UpdateAuthenticator receives a removal request that holds a single-element
                    // AuthMethod array.
                    var deleteStatus = await mfaSecurID.UpdateAuthenticator(DS100AuthenticatorInUse, rmAuthMethodsReq);

                    if (deleteStatus == MfaStatus.Success)
                    {
                        // Hides the credential list and re-enables the page before resuming, so
                        // the prerequisite step starts from a usable page.
                        Ds100AuthenticatorModel.IsMaxDs100CredentialsViewEnabled = false;
                        IsAddAccountViewControlsEnabled = true;
                        // _isUserSelectedDs100CredToDelete is true only while the awaited
                        // prerequisite call runs, then reset, so later calls see it false.
                        _isUserSelectedDs100CredToDelete = true;
                        await Ds100RegistrationPreRequisite();
                        _isUserSelectedDs100CredToDelete = false;
                        return;
                    }
                    else if (deleteStatus == MfaStatus.DeviceOffline)
                    {
                        // Returns without navigating away, so the Retry button can run
                        // Ds100RegistrationPreRequisite again on this same view model.
                        PromptForNetworkUnreachableDialog();
                        return;
                    }

                    log.LogError($"Error occured during Deletion of Existing Credential from DS100. MfaStatus : {deleteStatus}");
                    // Any status other than Success or DeviceOffline ends the DS100 attempt and
                    // reloads the add-account page.
                    await NavigateBackToAddAccountViewModel();
                }
                catch (Exception exception)
                {
                    log.LogError($"Error occured during Deletion of Existing Credential from DS100. Exception : {exception.Message}");
                    await NavigateBackToAddAccountViewModel();
                }
            }
        }

        /// <summary>
        /// Reloads the add-account page with a new model that keeps the account name and email the
        /// user typed but clears the registration code. IsErrorOccuredDuringDs100 is set to true on
        /// that model. Because of the using declaration, the model is disposed once the awaited
        /// navigation returns.
        /// </summary>
        private async Task NavigateBackToAddAccountViewModel()
        {
            using var addAccountAuthModel = new MfaAuthenticatorModel
            {
                CompanyName = _accountNameEnteredByUser,
                RegistrationCode = string.Empty,
                UserEmail = _emailIdEnteredByUser,
                IsErrorOccuredDuringDs100 = true
            };

            await NavigationService.Navigate<AddAccountViewModel, MfaAuthenticatorModel>(addAccountAuthModel);
        }

        /// <summary>
        /// Handler for the network dialog's Retry button. It closes the dialog first, which
        /// re-enables the page controls, then reruns the prerequisite step. Any exception is logged
        /// with its stack trace only.
        /// </summary>
        private async void RetryDs100Registration()
        {
            using var log = new PrivoDorLogContext(_logger, GetType());
            try
            {
                log.LogInfo($"Retrying the DS100 Registration.");
                CloseNetworkUnreachableDialog();
                await Ds100RegistrationPreRequisite();
            }
            catch (Exception e)
            {
                log.LogError($"Caught Exception {e.StackTrace}");
            }
        }

        /// <summary>
        /// Runs when the user dismisses the "insert a DS100" dialog. Clearing
        /// _isRequireUserToInsertDs100 and _multipleDs100SelectionInProgress stops
        /// OnHwAuthenticatorChanged from resuming registration when a single device is later
        /// inserted.
        /// </summary>
        private void CloseUserInfoDs100Dialog()
        {
            using var log = new PrivoDorLogContext(_logger, GetType());
            _isRequireUserToInsertDs100 = false;
            _multipleDs100SelectionInProgress = false;
            IsAddAccountIntialDisplay = true;
            Ds100AuthenticatorModel.IsUserInfoForDs100DialogVisible = false;

            // Restores the page for a new entry and returns focus to the registration code field.
            EnableorDisableAddAccountPage(true);
            SetFocusToRegCode();
        }

        /// <summary>
        /// Cancels the multiple-device list. Setting SelectedDs100Device to null means a later
        /// Continue does nothing until a device is chosen again. The two flags are cleared for the
        /// same reason as in CloseUserInfoDs100Dialog.
        /// </summary>
        private void CloseMultipleDevicesPrompt()
        {
            Ds100AuthenticatorModel.IsMultipleDs100ViewEnabled = false;
            IsAddAccountIntialDisplay = true;
            EnableorDisableAddAccountPage(true);
            SetFocusToRegCode();
            Ds100AuthenticatorModel.SelectedDs100Device = null;
            _isRequireUserToInsertDs100 = false;
            _multipleDs100SelectionInProgress = false;
        }

        /// <summary>
        /// Cancels the maximum-credentials list. The chained assignment hides the page spinner, the
        /// DS100 spinner and the waiting pane together. Clearing
        /// SelectedDs100CredentialInAddAccount makes DeleteCredentialAndContinueReg a no-op until a
        /// new credential is picked.
        /// </summary>
        private void CloseMaxCredentialPrompt()
        {
            Ds100AuthenticatorModel.IsMaxDs100CredentialsViewEnabled = false;
            IsAddAccountIntialDisplay = true;
            IsSpinnerVisible = Ds100AuthenticatorModel.IsDs100SpinnerVisible = Ds100AuthenticatorModel.IsAddWaitingPaneVisible = false;
            EnableorDisableAddAccountPage(true);
            SetFocusToRegCode();
            Ds100AuthenticatorModel.SelectedDs100CredentialInAddAccount = null;
        }

        /// <summary>
        /// Closes the network dialog. Both the Cancel command and RetryDs100Registration use this,
        /// so in both cases the page is re-enabled and focus moves to the submit button.
        /// </summary>
        private void CloseNetworkUnreachableDialog()
        {
            Ds100AuthenticatorModel.IsNetworkUnreachableDs100DialogVisible = false;

            EnableorDisableAddAccountPage(true);
            BringSubmitBtnToFocus();
        }

        /// <summary>
        /// Sets the flag to true and then straight back to false, so it acts as a one-shot pulse.
        /// Any listener sees the change to true, and each call starts again from false.
        /// </summary>
        private void BringUserInfoDialogToFocus()
        {
            Ds100AuthenticatorModel.DialogOnFocusDs100NotDetect = true;
            Ds100AuthenticatorModel.DialogOnFocusDs100NotDetect = false;
        }

        /// <summary>
        /// Uses the same true-then-false pulse as BringUserInfoDialogToFocus, but for the retry
        /// button of the network dialog.
        /// </summary>
        private void BringNetworkUnreachableDialogToFocus()
        {
            Ds100AuthenticatorModel.BringRetryBtnToFocus = true;
            Ds100AuthenticatorModel.BringRetryBtnToFocus = false;
        }

        /// <summary>
        /// Navigates to a fresh AddAccountViewModel with no parameter, which resets the page; the
        /// returned task is not awaited.
        /// </summary>
        private void CloseErrorDialog()
        {
            NavigationService.Navigate<AddAccountViewModel>();
        }

        /// <summary>
        /// Called when the view closes. It detaches the hardware-change handler and unsubscribes
        /// and disposes each messenger token that is set. It then drops the local messenger and
        /// requests a garbage collection.
        /// </summary>
        public void OnViewClosing()
		{
			using (var logContext = new PrivoDorLogContext(_logger, this.GetType()))
			{
				// After this, insertions or removals of devices no longer reach this instance.
				MfaSecurIDService.HwAuthenticatorChanged -= OnHwAuthenticatorChanged;
				logContext.LogInfo("Unsubscribed from HwAuthenticatorChanged event.");

			    _localMessenger?.Unsubscribe<GPOConfigurationChangedMessage>(_gpoConfigurationChangedToken);
				_gpoConfigurationChangedToken?.Dispose();
				// Each token is set to null after disposal, so a second call to OnViewClosing
				// skips the tokens already released.
				_gpoConfigurationChangedToken = null;

                if (_devicePwdDuringImportToken != null)
                {
                    _localMessenger.Unsubscribe<DevicePasswordInAddAccountMessage>(_devicePwdDuringImportToken);
                    _devicePwdDuringImportToken?.Dispose();
                    _devicePwdDuringImportToken = null;
                }

                if(_devicePwdCancelDuringImportToken != null)
                {
                    _localMessenger.Unsubscribe<CancelEnterDevicePasswordMessage>(_devicePwdCancelDuringImportToken);
                    _devicePwdCancelDuringImportToken?.Dispose();
                    _devicePwdCancelDuringImportToken = null;
                }

				_localMessenger = null;
				GC.Collect();
			}
		}

        /// <summary>
        /// Reacts to DS100 devices being inserted or removed, but only once a DS100 registration
        /// has been submitted. It reads the current device count and branches on it. Zero devices
        /// while registration is in progress asks the user to insert one. One device resumes
        /// registration if the page was waiting for an insertion or a list selection. Two or more
        /// shows the device list. For example, if the user removes one of two devices while the
        /// list is open, the count becomes 1 and registration resumes with the remaining device.
        /// </summary>
        private async void OnHwAuthenticatorChanged(object sender, EventArgs e)
        {
            using var log = new PrivoDorLogContext(_logger, GetType());
            try
            {
                //Below If statement to ensure that DS100 events are only handled during Ds100 Registration.
                if (IsDs100Registration && _isSubmitBtnClicked)
                {
                    // The count is read fresh from the service on each event, not taken from the
                    // event arguments.
                    var hwAuthenticatorCount = MfaSecurIDService.GetAuthenticators<DS100Authenticator>().Length;
                    log.LogInfo($"Current Number of Devices connected: {hwAuthenticatorCount}");
                    switch (hwAuthenticatorCount)
                    {
                        //0 DS100 Device found
                        case 0:
                            //If Ds100 Registration is going on, and if a Ds100 device removed by the user, then below if statement is hit.
                            if (SingletonDs100RegStatus.Instance.IsRegistrationInProgress)
                            {
                                // Records the removal and clears any pending insertion, then
                                // returns the page to its initial display with the waiting pane
                                // hidden.
                                _ds100DeviceRemovedInProgress = true;
                                _ds100DeviceInsertedDuringProgress = false;
                                log.LogError($"Ds100 Removed in between Registration Process. Hence showing user insert Ds100 in order to move ahead with Registration Process.");
                                ControlMainWindowMessage controlMainWindow = new ControlMainWindowMessage(this, true);
                                _messenger.Publish(controlMainWindow);
                                // Registration stays marked as running, so the device inserted
                                // after the prompt resumes it.
                                IsAddAccountIntialDisplay = true;
                                Ds100AuthenticatorModel.IsAddWaitingPaneVisible = false;
                                //Bring the user info dialog to focus to warn the user that no DS100 is detected (if user minimizes the application).
                                PromptForDs100NotDetectedDialog();
                            }
                            // A removal while no registration is in progress is ignored.
                            return;
                        //1 DS100 Device found
                        case 1:
                            //If user requires to insert a Ds100 from the default prompt, or if there are more than one DS100 devices connected and sort out
                            //the target Ds100 from the list
                            if(_isRequireUserToInsertDs100 || _multipleDs100SelectionInProgress)
                            {
                                //Checking whether registration has started or not, to avoid Ds100 registration again when onyx is inserted after
                                //Successful Ds100 Registration
                                if(SingletonDs100RegStatus.Instance.IsRegistrationInProgress)
                                {
                                    log.LogInfo($"Only One DS100 device is found, hence continuing the Ds100 Registration Process.");
                                    if (_isRequireUserToInsertDs100)
                                    {
                                        // The chained assignments hide whichever prompt was open
                                        // and clear its flag in the same step.
                                        Ds100AuthenticatorModel.IsUserInfoForDs100DialogVisible = _isRequireUserToInsertDs100 = false;
                                    }
                                    if (_multipleDs100SelectionInProgress)
                                    {
                                        Ds100AuthenticatorModel.IsMultipleDs100ViewEnabled = _multipleDs100SelectionInProgress = false;
                                    }
                                    // Both device-change flags are reset before resuming, so the
                                    // prerequisite step starts from a neutral state.
                                    _ds100DeviceInsertedDuringProgress = _ds100DeviceRemovedInProgress = false;
                                    await Ds100RegistrationPreRequisite();
                                }
                            }
                            return;
                        //More than 1 DS100 Device found
                        default:
                            //If Ds100 Registration is going on, and if a Ds100 device is inserted by the user,
                            //then the below if statement is hit.
                            if (hwAuthenticatorCount > 1 && SingletonDs100RegStatus.Instance.IsRegistrationInProgress)
                            {
                                // While the list is already open, a further insertion refreshes it
                                // so the new device can be chosen.
                                if(_multipleDs100SelectionInProgress)
                                {
                                    log.LogInfo($"User inserted one more DS100 during Multiple DS100 Selection View. Number of DS100 Devices: {hwAuthenticatorCount}.");
                                    Ds100AuthenticatorModel.IsUserInfoForDs100DialogVisible = false;
                                    ControlMainWindowMessage controlMainWindow = new ControlMainWindowMessage(this, true);
                                    _messenger.Publish(controlMainWindow);

                                    // The list is rebuilt from a new query, so it includes the
                                    // device that was just inserted.
                                    UpdateDs100DeviceList(MfaSecurIDService.GetAuthenticators<DS100Authenticator>());
                                    //Display a dialog which lists all the DS100s connected to the PC.
                                    //The dialog will be focussed to the user. In order to move ahead it requires the user to select a Ds100 device,
                                    //which will then initiate Ds100Registration process.
                                    PromptForMultipleDs100Dialog();
                                    return;
                                }
                                else
                                {
                                    // An insertion after registration started sets
                                    // _ds100DeviceInsertedDuringProgress and opens the list, so
                                    // the user picks which device to use.
                                    _ds100DeviceInsertedDuringProgress = true;
                                    log.LogInfo($"User inserted one more DS100 after Registration Process Started. Number of DS100 Devices: {hwAuthenticatorCount}.");
                                    ControlMainWindowMessage controlMainWindow = new ControlMainWindowMessage(this, true);
                                    _messenger.Publish(controlMainWindow);
                                    UpdateDs100DeviceList(MfaSecurIDService.GetAuthenticators<DS100Authenticator>());
                                    //A dialog will appear before proceeding about multiple DS100 devices detected.
                                    //Display a dialog which lists all the DS100s connected to the PC.
                                    PromptForMultipleDs100Dialog();
                                }
                            }
                            return;
                    }
                }
            }
            catch (Exception exception)
            {
                // Exceptions are logged with their stack trace and not rethrown, so the UI stays
                // on its current state.
                log.LogError($"Caught Exception {exception.StackTrace}");
            }
        }

        /// <summary>
        /// After a successful OTP creation, the Done button goes to the authenticators list.
        /// </summary>
        private async void Ds100OtpSuccessBtnClicked()
        {
            await NavigationService.Navigate<MfaAuthenticatorsViewModel>();
        }

        /// <summary>
        /// Handler for accepting the untrusted server certificate during CTKIP import.
        /// IsAcceptUntrustCert is true only while the awaited AddAuthenticatorUsingOneSDK call
        /// runs. Afterwards it and _isTrustCertAcceptAfterActivationCode are reset, so a later
        /// submit needs a fresh acceptance.
        /// </summary>
        private async void ContinueWithCtkipImport()
        {
            using var log = new PrivoDorLogContext(_logger, GetType());
            log.LogInfo("User clicked Accept on the Accept Trust Dialog during CTKIP Import. Hence continuing with Import.");

            IsAcceptServerCertDialogVisible = false;
            // The chained assignment sets both IsAcceptUntrustCert and the controls-enabled flag
            // to true.
            IsAddAccountViewControlsEnabled = IsAcceptUntrustCert = true;
            await AddAuthenticatorUsingOneSDK();
            IsAcceptUntrustCert = _isTrustCertAcceptAfterActivationCode = false;
        }
        
        /// <summary>
        /// Handler for declining the certificate. The chained assignment hides the dialog and
        /// clears _isTrustCertAcceptAfterActivationCode, and then the page is re-enabled with focus
        /// on submit.
        /// </summary>
        private void CancelImportOperation()
        {
            using var log = new PrivoDorLogContext(_logger, GetType());
            log.LogError($"User clicked Cancel on the Accept Trust Dialog during CTKIP Import. Hence cancelling the Import.");

            IsAcceptServerCertDialogVisible
                = _isTrustCertAcceptAfterActivationCode = false;
            EnableorDisableAddAccountPage(true);
            BringSubmitBtnToFocus();
        }
        
        /// <summary>
        /// Releases nothing itself; event and messenger subscriptions are released in
        /// OnViewClosing.
        /// </summary>
        public void Dispose()
        {
            
        }

        /// <summary>
        /// Restores the page, hides both administrator-instruction dialogs in one chained
        /// assignment, and then moves on to PromptUAC.
        /// </summary>
        private async Task PromptForUACToPerfromDS100OperationsAsync()
        {
            using var log = new PrivoDorLogContext(_logger, GetType());

            EnableAllControlsInAddAccountPage();
            ElevatedPrevilegesModel.IsAdminCredentialsInstructionVisible
                                    = ElevatedPrevilegesModel.InstructUserToLaunchHelperWithAdminPrevilegesDialogVisible
                                    = false;

            await PromptUAC();
        }

        /// <summary>
        /// Branches on hardwareAccessibility. AccessAllowed does nothing here. AccessPossible and
        /// AccessDenied ask the service for hardware access and resume registration only when it
        /// returns true; otherwise the page stays as restored. Any other value is just logged.
        /// </summary>
        private async Task PromptUAC()
        {
            using var log = new PrivoDorLogContext(_logger, GetType());

            switch (hardwareAccessibility)
            {
                case HardwareAccessibility.AccessAllowed:
                    break;
                case HardwareAccessibility.AccessPossible:
                case HardwareAccessibility.AccessDenied:
                    if (MfaSecurIDService.ObtainHardwareAccess())
                    {
                        await Ds100RegistrationPreRequisite();
                    }

                    break;
                default:
                    log.LogError($"HardwareAccessibiity is {hardwareAccessibility}, which is unexpected");
                    break;
            }
        }

        /// <summary>
        /// Opens a fixed help page in the default browser. Exceptions raised while launching it are
        /// caught and ignored, so the page stays as it is.
        /// </summary>
        private void OpenSecurIDURLLink()
        {           
            string myLink = "https://community.example/fido-management-service-for-microsoft-windows";
            try
            {
                OpenLinkWithDefaultBrowser(myLink);
            }
            catch(Exception)
            {
            }
        }

        /// <summary>
        /// Cancels the elevated-privileges prompt and restores the page. If ElevatedPrevilegesModel
        /// is null, a new default instance is created. Otherwise its two dialog flags are cleared.
        /// </summary>
        private void CancelDS100RegistrationOperation()
        {
            EnableAllControlsInAddAccountPage();
            if (ElevatedPrevilegesModel == null)
            {
                ElevatedPrevilegesModel = new ElevatedPrevilegesModel();
            }
            else
            {
                ElevatedPrevilegesModel.IsAdminCredentialsInstructionVisible
                       = ElevatedPrevilegesModel.InstructUserToLaunchHelperWithAdminPrevilegesDialogVisible
                       = false;
            }
        }

        /// <summary>
        /// Hides the waiting pane and both spinners, enables every input, and publishes
        /// ControlMainWindowMessage with true, as the device-change branches also do.
        /// </summary>
        private void EnableAllControlsInAddAccountPage()
        {
            Ds100AuthenticatorModel.IsAddWaitingPaneVisible =
            IsSpinnerVisible = Ds100AuthenticatorModel.IsDs100SpinnerVisible = false;
            EnableorDisableAddAccountPage(true);
            ControlMainWindowMessage controlMainWindow = new ControlMainWindowMessage(this, true);
            _messenger.Publish(controlMainWindow);
        }

        /// <summary>
        /// One flag drives four properties at once, so the submit controls and the three text boxes
        /// are always enabled or disabled together.
        /// </summary>
        private void EnableorDisableAddAccountPage(bool enableOrDisableAddAccountControls)
        {
            IsAddAccountViewControlsEnabled = 
                    IsRegCodeTextBoxEnabled = 
                    IsEmailTextBoxEnabled = 
                    IsAccountNameTextBoxEnabled = enableOrDisableAddAccountControls;
        }

        /// <summary>
        /// Fills the bound labels from the localized Resources. The three icons are made by
        /// ConvertFromUtf32, each giving a one-character string for its code point. A trailing
        /// space or " :" is appended to some labels so they read correctly next to their values.
        /// </summary>
        public void LoadAllStringsAtStart()
        {
            DeleteFontIcon = char.ConvertFromUtf32(0xE74D);
            DragDropFileHere = Resources.DragDropFileHere;
            DragDropFileOr = Resources.OrTagMessage + " ";
            ChooseFileBtnContent = Resources.ChooseFileBtnContent;
            EnterDetailsRadioBtnContent = Resources.EnterDetailsRadioBtnContent;
            ImportFileRadioBtnContent = Resources.ImportFileRadioBtnContent;
            CtkipUrlError1 = Resources.CtkipUrlIncorrectDataError;
            CtkipUrlError2 = Resources.ContactITHelpDeskText;
            Ds100AuthenticatorModel.OrganizationIdHeading = Resources.Add_Account_Tag_AccountName;
            Ds100AuthenticatorModel.CredentialNameHeading = Resources.CredentialNameHeader;
            AcceptServerCertDialogTitle = Resources.AcceptServerCertDialogTitle;
            AcceptServerCertDialogServerLabel = Resources.ServerHostNameLabel + " :";
            AcceptServerCertDialogContent = Resources.AcceptServerCertDialogContent;
            AcceptServerCertDialogCancelBtnText = Resources.Cancel_Btn_Text;
            AcceptServerCertDialogBtnText = Resources.EULA_AcceptBtnText;
            FailureMessageIcon = char.ConvertFromUtf32(0xE7BA);
            CloseMessageIcon = char.ConvertFromUtf32(0xE711);
            SelectedFileLabel = Resources.SelectedFileLabelText;
        }

        /// <summary>
        /// Loads the texts for the DS100 dialogs (device list, progress, success and maximum
        /// credentials). The success image path is a literal relative path, not a resource.
        /// </summary>
        public void LoadDS100Strings()
        {
            Ds100AuthenticatorModel.MultipleDs100Heading = Resources.MultipleDs100Heading;
            Ds100AuthenticatorModel.MultipleDs100SubHeading = Resources.MultipleDs100SubHeading;
            Ds100AuthenticatorModel.MultipleDs100ListHeadingOne = Resources.OnyxSerialNoLabel;
            Ds100AuthenticatorModel.MulitpleDs100ListHeadingTwo = Resources.MultipleDs100ListHeadingTwo;
            Ds100AuthenticatorModel.MultipleDs100DialogCancelBtnText = Resources.Cancel_Btn_Text;
            Ds100AuthenticatorModel.MultipleDs100DialogContinueBtnText = Resources.Ds100ContinueBtnText;
            Ds100AuthenticatorModel.AddingOtpHeadingText = Resources.Ds100AddingCredentialPageHeading;
            Ds100AuthenticatorModel.AddingOtpContentText = Resources.Ds100AddingCredentialPageContent;
            // The double backslashes in the literal produce single backslashes in the stored path.
            Ds100AuthenticatorModel.DisplayImagePath = "\\images\\SecurIdOtpSuccessImage.PNG";
            Ds100AuthenticatorModel.OtpCreateSuccessHeading = Resources.Ds100OtpSuccessHeading;
            Ds100AuthenticatorModel.OtpCreateSuccessContent = Resources.Ds100OtpSuccessContent;
            Ds100AuthenticatorModel.OtpCreateSuccessSubContentList1 = Resources.Ds100OtpSuccessSubContent1;
            Ds100AuthenticatorModel.OtpCreateSuccessBtnText = Resources.Ds100OtpSuccessBtnText;
            Ds100AuthenticatorModel.MaxDs100Heading = Resources.MaxDs100Heading;
            Ds100AuthenticatorModel.MaxDs100Content = Resources.MaxDs100Content;
            Ds100AuthenticatorModel.CredentialIdHeading = Resources.Ds100ManageOtpCredListCredIdHeading;
            Ds100AuthenticatorModel.MaxDs100DialogCancelBtnText = Resources.Cancel_Btn_Text;
            Ds100AuthenticatorModel.MaxDs100DialogDeleteBtnText = Resources.Delete_Btn_Text;
            Ds100AuthenticatorModel.MaxDs100WarningContent1 = Resources.DeleteDs100WarningContent1;
            Ds100AuthenticatorModel.MaxDs100WarningContent2 = Resources.DeleteDs100WarningContent2;
        }

        /// <summary>
        /// Creates the page's commands. Methods that return Task use MvxAsyncCommand, and void
        /// methods use MvxCommand. The async void handlers therefore run fire-and-forget when their
        /// command executes.
        /// </summary>
        public void LoadAllCommandsAtStart()
        {
            SubmitBtnCommand = new MvxAsyncCommand(AddAuthenticatorUsingOneSDK);
            LostFocusCommand = new MvxCommand(ValidateForEmail);
            RegCodeLostFocusCommand = new MvxCommand(ValidateRegCode);
            CloseErrorDialogCommand = new MvxCommand(CloseErrorDialog);
            CloseDialogCommand = new MvxCommand(CloseDialogWithNoHeader);
            AcceptDialogCommand = new MvxAsyncCommand(UserAcceptToOverwriteTokensAsync);
            CloseActionDialogCommand = new MvxCommand(CloseActionDialog);
            Ds100AuthenticatorModel.CloseUserInfoDialogCommand = new MvxCommand(CloseUserInfoDs100Dialog);
            BrowseFileBtnCommand = new MvxCommand(OpenFilePickerForSdtidFiles);
            ImportTokenSubmitBtnCommand = new MvxAsyncCommand(ImportSdtidFile);
            DeleteFileButtonClicked = new MvxCommand(RemoveFileInfo);
            EnterPressedByUserDuringAddCred = new MvxCommand(EnterPressedByUser);
            CloseErrorMessageBtnCommand = new MvxCommand(CloseErrorMessage);
            Ds100AuthenticatorModel.CloseNetworkUnreachableDialogCommand = new MvxCommand(CloseNetworkUnreachableDialog);
            Ds100AuthenticatorModel.ContinueAfterUserSelectsFromCredentialList = new MvxCommand(DeleteCredentialAndContinueReg);
            CloseAcceptServerCertDialogCommand = new MvxCommand(CancelImportOperation);
            AcceptServerCertCommand = new MvxCommand(ContinueWithCtkipImport);
        }

        /// <summary>
        /// Creates the commands used only by the DS100 dialogs; they are bound through
        /// Ds100AuthenticatorModel, not through properties of this class.
        /// </summary>
        public void LoadDS100Commands()
        {
            Ds100AuthenticatorModel.CloseMultipleDs100DevicesPrompt = new MvxCommand(CloseMultipleDevicesPrompt);
            Ds100AuthenticatorModel.ContinueAfterUserSelectsFromDs100List = new MvxCommand(ContinueDs100Registration);
            Ds100AuthenticatorModel.RetryForNetNotReachableCommand = new MvxCommand(RetryDs100Registration);
            Ds100AuthenticatorModel.OtpSuccessDoneBtnCommand = new MvxCommand(Ds100OtpSuccessBtnClicked);
            Ds100AuthenticatorModel.CloseMaxDs100DevicesPrompt = new MvxCommand(CloseMaxCredentialPrompt);
        }

        /// <summary>
        /// Sets to null every text that LoadAllStringsAtStart and LoadDS100Strings assign,
        /// including the two headings on Ds100AuthenticatorModel. Commands are left untouched.
        /// Calling the two load methods again restores the texts.
        /// </summary>
        public void RemoveRefToAllStrings()
        {
            DeleteFontIcon = null;
            DragDropFileHere = null;
            DragDropFileOr = null;
            ChooseFileBtnContent = null;
            EnterDetailsRadioBtnContent = null;
            ImportFileRadioBtnContent = null;
            CtkipUrlError1 = null;
            CtkipUrlError2 = null;
            Ds100AuthenticatorModel.MultipleDs100Heading = null;
            Ds100AuthenticatorModel.MultipleDs100SubHeading = null;
            Ds100AuthenticatorModel.MultipleDs100ListHeadingOne = null;
            Ds100AuthenticatorModel.MulitpleDs100ListHeadingTwo = null;
            Ds100AuthenticatorModel.MultipleDs100DialogCancelBtnText = null;
            Ds100AuthenticatorModel.MultipleDs100DialogContinueBtnText = null;
            Ds100AuthenticatorModel.AddingOtpHeadingText = null;
            Ds100AuthenticatorModel.AddingOtpContentText = null;
            Ds100AuthenticatorModel.DisplayImagePath = null;
            Ds100AuthenticatorModel.OtpCreateSuccessHeading = null;
            Ds100AuthenticatorModel.OtpCreateSuccessContent = null;
            Ds100AuthenticatorModel.OtpCreateSuccessSubContentList1 = null;
            Ds100AuthenticatorModel.OtpCreateSuccessBtnText = null;
            Ds100AuthenticatorModel.MaxDs100Heading = null;
            Ds100AuthenticatorModel.MaxDs100Content = null;
            Ds100AuthenticatorModel.CredentialIdHeading = null;
            Ds100AuthenticatorModel.OrganizationIdHeading = null;
            Ds100AuthenticatorModel.CredentialNameHeading = null;
            Ds100AuthenticatorModel.MaxDs100DialogCancelBtnText = null;
            Ds100AuthenticatorModel.MaxDs100DialogDeleteBtnText = null;
            Ds100AuthenticatorModel.MaxDs100WarningContent1 = null;
            Ds100AuthenticatorModel.MaxDs100WarningContent2 = null;
            AcceptServerCertDialogTitle = null;
            AcceptServerCertDialogServerLabel = null;
            AcceptServerCertDialogContent = null;
            AcceptServerCertDialogCancelBtnText = null;
            AcceptServerCertDialogBtnText = null;
            FailureMessageIcon = null;
            CloseMessageIcon = null;
            SelectedFileLabel = null;
        }
    }
}
