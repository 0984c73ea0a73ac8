/*
 * Runs the add-account screen's submit flow and reports its outcome. The flow picks one of three
 * paths: a separate pre-registration step, an OTP token import, or a push/challenge enrollment
 * built from the typed account name, email and registration code. The OTP import can come from a
 * CTKIP URL with an activation code, a CTKIP URL without one, or CTF data. The resulting MfaStatus
 * either leads to the authenticators list with a success dialog or sets the error, dialog and
 * focus properties the view binds to. Private fields carry state between calls, and later calls
 * read and reset them: the overwrite-acceptance flag, the trust-after-activation-code flag and the
 * stored CTKIP URL without activation code. A main-window message is published with false before
 * an import or enrollment runs and with true after it ends or fails. Desktop token migration
 * results and email validation through data-annotation attributes are handled here as well.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using MvvmCross.Plugin.Messenger;
using EVREREN.SecurID;
using EVREREN.SecurID.DataAccess.Legacy.DesktopToken;
using PrivoDor.Core.Events;
using PrivoDor.Core.Lang;
using PrivoDor.Core.Models;
using PrivoDor.Core.Navigation_Parameters;
using PrivoDor.Core.Services;
using PrivoDor.Core.Spec_Helpers;
using PrivoDor.Core.Utilities;
using PrivoDor.Storage.DataAccess.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using PrivoDor.Logging;
using System.IO;
using PrivoDor.Storage.DataAccess.DataServices;
using GongSolutions.Wpf.DragDrop;
using System.Linq;
using PrivoDor.Core.Singleton_Instances;

namespace PrivoDor.Core.ViewModels
{
    public partial class AddAccountViewModel : BaseViewModel<MfaAuthenticatorModel>, IDataErrorInfo, IDropTarget, IDisposable
    {
        /// <summary>
        /// Adding Authenticator for MFa. The Status code is checked for the matching methods.
        /// </summary>
        private async Task AddAuthenticatorUsingOneSDK()
        {
            // The log context is disposed by the using block on every exit, including the early
            // returns below and the outer catch.
            using (PrivoDorLogContext log = new PrivoDorLogContext(_logger, GetType(), "AddAuthenticatorUsingOneSDK"))
            {
                try
                {
                    // Starts as Fail, so a failure ends as Fail in ProcessMfaStatus unless a later
                    // call changes it. That happens when no OTP branch matches (none of
                    // IsCtkipUrl, IsCtkipWithoutActCodeUrl or IsCtfData is true), and when an
                    // import or enrollment throws before it returns a value.
                    var status = MfaStatus.Fail;
                    UserAccount userAccount = null;
                    // Clears any earlier error and result, shows the spinner and locks the view's
                    // controls for the whole attempt. The common tail near the end unlocks them
                    // again.
                    IsError = false;
                    IsMultipleError = false;
                    Result = string.Empty;
                    IsSpinnerVisible = true;
                    IsAddAccountViewControlsEnabled = false;
                    IsFileSelectedForImport = false;
                    // These two locals decide whether ProcessMfaStatus runs at the end: it is
                    // skipped only for the first pass of a CTKIP URL without an activation code.
                    var isCtkipUrlWithoutAct = false;
                    var isTrustedCertDialogSuccessFlow = false;
                    // This registration type leaves through its own pre-requisite step. The
                    // spinner and the locked controls set above are not restored here.
                    if (IsDs100Registration)
                    {
                        _isSubmitBtnClicked = true;
                        await this.Ds100RegistrationPreRequisite();
                        return;
                    }

                    #region Software Token Constraints
                    _listOfAuthenticators.Clear();
                    // Reloads the current software tokens, because the count checks and the helper
                    // call below must see the present list rather than one cached from an earlier
                    // attempt.
                    _listOfAuthenticators = this.MfaSecurIDService.GetListOfSoftwareTokensFromSDK(false);
                    if (this.IsOtpMethodRegistration)
                    {
                        log.LogInfo("URL detected, hence going ahead with OTP Registration.");
                        // When this helper returns true, keyboard focus moves to the dialog's
                        // Cancel button and the import stops before any limit check or network
                        // call.
                        if (IsAppAllowedToImportSingleAMCredential(_listOfAuthenticators))
                        {
                            SetFocusToDialogServiceCancelBtn();
                            return;
                        }
                        // Caps software tokens at 25. With 25 tokens stored the import is refused;
                        // with 24 it continues. On refusal the view is unlocked and the spinner is
                        // hidden before returning.
                        if (_listOfAuthenticators.Count >= 25)
                        {

                            IsError = true;
                            Result = Resources.SoftTokenMaxRegLimitReachedErrorMessage;
                            IsAddAccountViewControlsEnabled = true;
                            IsRegCodeTextBoxEnabled = true;
                            IsAccountNameTextBoxEnabled = true;
                            IsRegCodeTextBoxEnabled = true;
                            IsSpinnerVisible = false;
                            log.LogInfo("Maximum MFA credential are added to the Fabrikam Authentiator.");
                            // Published with true on this early exit as well, matching the true
                            // message sent after a normal import.
                            var controlMainWindowMessage = new ControlMainWindowMessage(this, true);
                            _messenger.Publish(controlMainWindowMessage);
                            return;
                        }
                        // When stored tokens are protected by an OTP auth password and no password
                        // token is cached in the singleton, the device-password dialog opens in
                        // the CTKIP/CTF import state and this attempt ends without contacting the
                        // server.
                        if (SoftwareTokenAuthenticator.IsOtpAuthPasswordProtected())
                        {
                            if(SingletonAmOtpAuthPwdToken.Instance.OtpAuthPwdToken == null)
                            {
                                log.LogInfo("Soft Tokens are OTP Auth Password Protected. Device Password Context NOT found, hence prompting for the same.");
                                ShowDevicePasswordDialog(DevicePasswordConfigState.ImportSoftThroughCtkipCtf);
                                return;
                            }
                        }
                        #endregion

                        // Published with false just before the import, so the main window receives
                        // the false/true pair around the network work.
                        var controlMainWindowMessage1 = new ControlMainWindowMessage(this, false);
                        _messenger.Publish(controlMainWindowMessage1);
                        try
                        {
                            // Waits half a second before the helper is built and the import
                            // starts.
                            await Task.Delay(500);
                            AddAmAuthenticatorHelper amAuthenticatorHelper = new AddAmAuthenticatorHelper(mvxNavigationService, mfaSecurID);
                            // The three sources are tested in this order and only the first true
                            // one runs: CTKIP with activation code, CTKIP without activation code,
                            // then CTF.
                            if (IsCtkipUrl)
                            {
                                log.LogInfo("CTKIP-URL detected, hence going ahead with Token Import using CTKIP-URL");
                                status = await amAuthenticatorHelper.AddAmAuthenticatorAsync(_isUserAcceptforOverwriteSoftwareToken,
                                    RegCode, AmTokenRegistrationType.CtkipWithActivationCode, OtpSeedValue, OtpSeedSecret,
                                    ImportCredentialsOnLaunchConfigurationsModel, IsAcceptUntrustCert);
                                // Retries once over plain HTTP. The first attempt must have failed
                                // with a communication error, the URL's schema must have been
                                // added programmatically, and the secure-protocol attempt must not
                                // already be marked complete.
                                if (status == MfaStatus.CtkipCommunicationError
                                    && SingletonCtkipImportInfo.Instance.IsSchemaProgrammaticallyAppended
                                    && !SingletonCtkipImportInfo.Instance.IsHttpSecureProtocolRequestCompleted)
                                {
                                    OtpSeedValue = "http://" + SingletonCtkipImportInfo.Instance.UrlValueWithoutSchemaPrefixed;
                                    status = await amAuthenticatorHelper.AddAmAuthenticatorAsync(_isUserAcceptforOverwriteSoftwareToken,
                                    RegCode, AmTokenRegistrationType.CtkipWithActivationCode, OtpSeedValue, OtpSeedSecret,
                                    ImportCredentialsOnLaunchConfigurationsModel, IsAcceptUntrustCert);
                                    // Marking the secure request complete and clearing the
                                    // appended-schema flag makes the condition above false next
                                    // time, so this HTTP retry happens at most once.
                                    SingletonCtkipImportInfo.Instance.IsHttpSecureProtocolRequestCompleted = true;
                                    SingletonCtkipImportInfo.Instance.IsSchemaProgrammaticallyAppended = false;
                                }
                            }
                            else if (IsCtkipWithoutActCodeUrl)
                            {
                                // Records that this was the no-activation-code path. The check
                                // near the end uses it to suppress ProcessMfaStatus for the first
                                // pass.
                                isCtkipUrlWithoutAct = true;
                                // First pass: the import runs as CtkipWithoutActivationCode with
                                // an empty secret. Second pass, after the user trusted the server
                                // certificate (ProcessMfaStatus sets the flag on
                                // CtkipUntrustedCertError), it runs as CtkipWithActivationCode and
                                // reuses the activation code saved from the user.
                                if (!_isTrustCertAcceptAfterActivationCode)
                                {
                                    log.LogInfo("CTKIP-URL Without Activation Code detected, hence prompting user to enter the activation Code.");
                                    status = await amAuthenticatorHelper.AddAmAuthenticatorAsync(_isUserAcceptforOverwriteSoftwareToken,
                                        RegCode, AmTokenRegistrationType.CtkipWithoutActivationCode, OtpSeedValue, string.Empty,
                                        ImportCredentialsOnLaunchConfigurationsModel, IsAcceptUntrustCert);
                                }
                                else
                                {
                                    log.LogInfo("User Trusted the AM Server, hence importing the AM Token using already entered Activation Code.");
                                    status = await amAuthenticatorHelper.AddAmAuthenticatorAsync(_isUserAcceptforOverwriteSoftwareToken,
                                        RegCode, AmTokenRegistrationType.CtkipWithActivationCode, OtpSeedValue, _activationCodeEnteredByUser,
                                        ImportCredentialsOnLaunchConfigurationsModel, IsAcceptUntrustCert);
                                    // Clearing the flag sends the next submission back to the
                                    // first pass. isTrustedCertDialogSuccessFlow lets this pass's
                                    // status reach ProcessMfaStatus.
                                    _isTrustCertAcceptAfterActivationCode = false;
                                    isTrustedCertDialogSuccessFlow = true;
                                }
                            }
                            else if (IsCtfData)
                            {
                                log.LogInfo("CTF-URL detected, hence going ahead with Token Import using CTF");
                                // The CTF import passes false for certificate acceptance, whereas
                                // both CTKIP calls forward IsAcceptUntrustCert.
                                status = await amAuthenticatorHelper.AddAmAuthenticatorAsync(_isUserAcceptforOverwriteSoftwareToken,
                                    RegCode, AmTokenRegistrationType.Ctf, OtpSeedValue, OtpSeedSecret,
                                    ImportCredentialsOnLaunchConfigurationsModel, false);
                            }

                            // Certificate acceptance is cleared after every import attempt, so a
                            // trust decision covers only the request just made.
                            IsAcceptUntrustCert = false;
                            IsEmailTextBoxEnabled = false;
                            IsAccountNameTextBoxEnabled = false;
                            IsRegCodeTextBoxEnabled = false;
                            // The account name and registration code boxes are disabled before
                            // this message and enabled after it. The email box stays disabled
                            // until the common tail, and that tail is not reached on the two early
                            // returns below.
                            var controlMainWindowMessage2 = new ControlMainWindowMessage(this, true);
                            _messenger.Publish(controlMainWindowMessage2);
                            IsRegCodeTextBoxEnabled = true;
                            IsAccountNameTextBoxEnabled = true;
                            // Puts back the registration code the user typed, since RegCode is
                            // what the next attempt sends.
                            this.RegCode = _registrationCodeEnteredByUser;
                            this.IsAddAccountViewControlsEnabled = true;
                            // A wrong CTF file password opens the file-password dialog with an
                            // empty secure password and its submit and cancel commands. The method
                            // then returns without running ProcessMfaStatus or the common tail.
                            if (status == MfaStatus.CtfPasswordIncorrect)
                            {
                                IsSpinnerVisible = false;
                                PasswordManagementModel = new PasswordManagementModel
                                {
                                    IsEnterFileProtectedPasswordDialogVisible = true,
                                    IsCtfImport = true,
                                    EnterFileProtectedPassword = StringUtils.StringToSecureString(string.Empty),
                                    EnterFileProtectedPasswordSubmitButtonCommand = new MvxCommand(OnFileProtectedPasswordSubmitted),
                                    CancelFileProtectedPasswordButtonCommand = new MvxCommand(OnFileProtectedPasswordCancelled),
                                };
                                return;
                            }

                            // An untrusted server certificate on this path shows the
                            // accept-certificate dialog with the server host name, keeps the view
                            // locked, and returns before ProcessMfaStatus.
                            if (status == MfaStatus.CtkipUntrustedCertError)
                            {
                                IsSpinnerVisible = false;
                                IsAcceptServerCertDialogVisible = true;
                                AcceptServerCertDialogServerName = _serverHostName;
                                this.IsAddAccountViewControlsEnabled = false;
                                return;
                            }
                        }
                        catch (Exception e)
                        {
                            // A thrown import re-sends the true message, shows the generic
                            // registration failure and resets progress to zero. Execution then
                            // continues to the common tail with status still as it was before the
                            // throw.
                            var controlMainWindowMessage3 = new ControlMainWindowMessage(this, true);
                            _messenger.Publish(controlMainWindowMessage3);
                            _logger.LogError("Caught exception : " + e.Message);
                            IsError = true;
                            IsMultipleError = true;
                            Result = Resources.Add_Account_Reg_Failed;
                            ProgressProvider.Report(0);
                            this.IsAddAccountViewControlsEnabled = true;
                        }
                        log.LogInfo("OTP Registration is Completed.");
                    }
                    else
                    {
                        try
                        {
                            log.LogInfo("MFA Registration Started.");
                            // Caps push/challenge authenticators at 10. With 10 registered the
                            // enrollment is refused and the overwrite acceptance is dropped; with
                            // 9 it continues.
                            if (this.MfaSecurIDService.GetAuthenticators<MfaAuthenticator>().Length >= 10)
                            {
                                IsError = true;
                                _isUserAcceptforOverwriteSoftwareToken = false;
                                IsMultipleError = false;
                                Result = Resources.MaxCredentialsForCasReachedErrorMessage;
                                BringErrorCloseButtonToFocus();
                                this.IsAddAccountViewControlsEnabled = true;
                                IsSpinnerVisible = false;
                                log.LogInfo("Maximum MFA credential are added to the Fabrikam Authentiator.");
                                var controlMainWindowMessage4 = new ControlMainWindowMessage(this, true);
                                _messenger.Publish(controlMainWindowMessage4);
                                return;
                            }
                            // The account is identified by the name and email the user typed. The
                            // same pair is used again in ProcessMfaStatus to look up the new
                            // authenticator after success.
                            userAccount = new UserAccount(_accountNameEnteredByUser,
                                                          _emailIdEnteredByUser);
                            // Requests both OTP and challenge authentication methods for the new
                            // authenticator.
                            var authMethods = new AuthMethodSpecification[] { OtpAuthMethodSpecification.Create(), new ChallengeAuthMethodSpecification() };

                            // The current push notification URI is logged and sent in the
                            // enrollment request.
                            string notificationUri = _NotificationService.GetCurrentPushNotificatonUri();
                            _logger.LogInfo("Using notification url : " + notificationUri);
                            var addMfaCredentialParameter = new AddMfaAuthenticatorRequest(
                                                    "YOUR_SECURID_CLIENT_ID",
                                                    userAccount,
                                                    RegCode,
                                                    notificationUri,
                                                    authMethods,
                                                    _accountNameEnteredByUser);

                            // Input boxes stay disabled while the enrollment is awaited.
                            // ProgressProvider receives progress from the service, and the catch
                            // resets it to zero.
                            IsEmailTextBoxEnabled = false;
                            IsAccountNameTextBoxEnabled = false;
                            IsRegCodeTextBoxEnabled = false;
                            status = await this.MfaSecurIDService.AddAuthenticator(addMfaCredentialParameter, ProgressProvider);
                            this.IsAddAccountViewControlsEnabled = true;
                            var controlMainWindowMessage = new ControlMainWindowMessage(this, true);
                            _messenger.Publish(controlMainWindowMessage);
                        }
                        catch (Exception e)
                        {
                            // As in the OTP branch, a thrown enrollment shows the generic failure
                            // and falls through to the common tail with status left at Fail.
                            var controlMainWindowMessage = new ControlMainWindowMessage(this, true);
                            _messenger.Publish(controlMainWindowMessage);
                            _logger.LogError("Caught exception : " + e.Message);
                            IsError = true;
                            IsMultipleError = true;
                            Result = Resources.Add_Account_Reg_Failed;
                            ProgressProvider.Report(0);
                            this.IsAddAccountViewControlsEnabled = true;
                        }
                        log.LogInfo("MFA Registration Completed.");
                    }
                    // Common tail for both registration kinds: it hides the spinner and unlocks
                    // the inputs, except the registration code box, which is re-enabled on each
                    // exit below.
                    IsSpinnerVisible = false;
                    IsEmailTextBoxEnabled = true;
                    IsAccountNameTextBoxEnabled = true;
                    this.IsAddAccountViewControlsEnabled = true;
                    // A successful token import that arrived through the custom protocol while the
                    // app was not already running is finished here rather than in
                    // ProcessMfaStatus. The null check guards the launch model, and the model is
                    // passed on with the success dialog.
                    if (ImportCredentialsOnLaunchConfigurationsModel != null
                    && ImportCredentialsOnLaunchConfigurationsModel.IsSoftTokenImportFromCustomProtocol
                    && !ImportCredentialsOnLaunchConfigurationsModel.IsRegistrationInvokedWhenAppIsRunning
                    && status == MfaStatus.Success)
                    {
                        log.LogInfo("Token Imported Successfully.");
                        // An accepted overwrite is applied before the friendly name and storage
                        // are updated, and the flag is cleared so it does not carry over to the
                        // next import.
                        if (_isUserAcceptforOverwriteSoftwareToken)
                        {
                            OverWriteSoftwareToken();
                            _isUserAcceptforOverwriteSoftwareToken = false;
                        }
                        UpdateFriendlyNameAndStorage();
                        var importTokenSuccess = new DialogNavigateParameter
                        {
                            Title = Resources.Success_Dialog_Header,
                            Message = Resources.OtpCredentialAddedSuccessMessage,
                            IsDialogVisible = true,
                            ImportCredentialsOnLaunchConfigurationsModel = this.ImportCredentialsOnLaunchConfigurationsModel
                        };
                        await NavigationService.Navigate<MfaAuthenticatorsViewModel, BaseMfaAuthViewModelParam>(importTokenSuccess);
                        IsRegCodeTextBoxEnabled = true;
                        return;
                    }
                    // ProcessMfaStatus runs for every path except the first pass of a CTKIP URL
                    // without an activation code. For example, with isCtkipUrlWithoutAct true and
                    // isTrustedCertDialogSuccessFlow false the status is not processed; the
                    // trusted second pass sets the latter to true, so it is.
                    if (!isCtkipUrlWithoutAct || isTrustedCertDialogSuccessFlow)
                    {
                        ProcessMfaStatus(status);
                    }
                    IsRegCodeTextBoxEnabled = true;
                }
                catch (Exception e)
                {
                    // This catch only logs the stack trace; none of the view flags set earlier are
                    // changed here.
                    log.LogError("Caught Exception " + e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Handles the result of migrating desktop software tokens. Every status is logged, but
        /// only Success and SomeTokensNotMigrated write the migrated tokens to storage, and only
        /// Success navigates to the authenticators list with a dialog.
        /// </summary>
        private void ProcessDSTMigrationStatus(DesktopSoftwareTokenMigrationResult desktopSoftwareTokenMigrationResult)
        {
            using (PrivoDorLogContext log = new PrivoDorLogContext(_logger, GetType(), "ProcessDSTMigrationStatus"))
            {
                try
                {
                    // Cleared before the switch, so it is false whatever the migration status is.
                    SingletonAppLaunchInfo.Instance.IsNotAppLaunchedFromStartMenu = false;
                    switch (desktopSoftwareTokenMigrationResult.MigrationStatus)
                    {
                        case DesktopSoftwareTokenMigrationStatus.Success:
                            log.LogInfo("DST Migration is Successful");
                            UpdateStorageWithMigratedSoftTokens(desktopSoftwareTokenMigrationResult.TokensMigrated);
                            // The success message is filled with the number of migrated tokens;
                            // for example, three migrated tokens put 3 into the format string.
                            var desktopTokenMigrationSucessMsg = new DialogNavigateParameter
                            {
                                Title = Resources.AmMigrationSuccessHeading,
                                Message = string.Format(Resources.SoftTokenMigrationSuccessMessage,
                                desktopSoftwareTokenMigrationResult.TokensMigrated.Count),
                                IsDialogVisible = true,
                                IsDSTMigrationCompleted = true
                            };
                            NavigationService.Navigate<MfaAuthenticatorsViewModel, BaseMfaAuthViewModelParam>(desktopTokenMigrationSucessMsg);
                            break;
                        case DesktopSoftwareTokenMigrationStatus.DatabaseUnavailable:
                            log.LogError("Desktop Software Tokencode database is not available.");
                            break;
                        case DesktopSoftwareTokenMigrationStatus.MigrationError:
                            log.LogError("Desktop Software Tokencode general error");
                            break;
                        case DesktopSoftwareTokenMigrationStatus.NoTokensToMigrate:
                            log.LogError("There are no Desktop Software Tokencode credentials are found to migrate to Fabrikam Authenticator ");
                            break;
                        case DesktopSoftwareTokenMigrationStatus.IncorrectDatabasePassword:
                            log.LogError("Entered password to migrate Desktop Software Tokencode credentials to Fabrikam Authenticator App is incorrect");
                            break;
                        case DesktopSoftwareTokenMigrationStatus.UnableToDecryptSeed:
                            log.LogError("Desktop Software Tokencode Credentials seed decyption is failed ");
                            break;
                        case DesktopSoftwareTokenMigrationStatus.NoUserProfilesFoundInDatabase:
                            log.LogError("No credentials found to migrate");
                            break;
                        case DesktopSoftwareTokenMigrationStatus.NoTokenDisplayDataFoundInDatabase:
                            log.LogError("No credentials found to migrate");
                            break;
                        // Tokens that did migrate are still saved even though the result is only
                        // partial; unlike Success, no navigation or dialog follows.
                        case DesktopSoftwareTokenMigrationStatus.SomeTokensNotMigrated:
                            log.LogError("No credentials found to migrate");
                            UpdateStorageWithMigratedSoftTokens(desktopSoftwareTokenMigrationResult.TokensMigrated);
                            break;
                        default:
                            log.LogInfo("Desktop Software tokencode migration Unsuccessful");
                            break;
                    }
                }
                catch (Exception e)
                {
                    // Failures here are logged at info level with the exception message only.
                    log.LogInfo("Caught Exception " + e.Message);
                }
            }
        }

        /// <summary>
        /// Maps an MfaStatus to view state. Success navigates to the authenticators list, while the
        /// failure statuses set a message, error flags, error-close-button focus or the certificate
        /// dialog. The method returns void, so the caller continues past its call without waiting
        /// for the navigation to finish.
        /// </summary>
        private async void ProcessMfaStatus(MfaStatus mfaStatus)
        {
            using (PrivoDorLogContext log = new PrivoDorLogContext(_logger, GetType(), "ProcessMfaStatus"))
            {
                try
                {
                    DialogNavigateParameter mfaTokenSuccess = null;
                    // Both error flags start true. Success and the untrusted-certificate case
                    // clear both, and most failure cases clear only IsMultipleError.
                    IsError = true;
                    IsMultipleError = true;
                    // Reset each time; it becomes true only in the Fail case for a CTKIP URL
                    // without an activation code.
                    IsCtkipUrlError = false;                    
                    switch (mfaStatus)
                    {
                        case MfaStatus.Success:
                            IsError = false;
                            IsMultipleError = false;
                            // A push/challenge enrollment succeeded. The client database is opened
                            // and initialized, the new authenticator is found by the same account
                            // name and email, its PIN policy is applied if it is PIN protected,
                            // and its unique id is placed at the bottom of the stored order.
                            if (!this.IsOtpMethodRegistration)
                            {
                                // The database object is initialized before it is queried for the
                                // last policy update or asked to update storage.
                                _ixbeTraClientID = new SecurIDAccessClientDb();
                                _ixbeTraClientID.Initialize();
                                var selectedUserAccount = new UserAccount(_accountNameEnteredByUser, _emailIdEnteredByUser);
                                var selectedMfaAutheticator = this.MfaSecurIDService.GetAuthenticator(selectedUserAccount);
                                string uniqueId = selectedMfaAutheticator.UniqueId;
                                if (selectedMfaAutheticator.IsOtpAuthPinProtected())
                                {
                                    // The cached PIN policy and the last recorded policy update
                                    // are both passed to ClientUserService, which applies them to
                                    // the new authenticator.
                                    AuthenticatorPinPolicy pinPolicy = selectedMfaAutheticator.GetCachedAuthenticatorPolicy<AuthenticatorPinPolicy>();
                                    DbUpdatePolicyModel lastPolicyUpdate = _ixbeTraClientID.GetLastPolicyUpdate();
                                    ClientUserService clientUserService = new ClientUserService();
                                    clientUserService.UpdatePinPolicy(lastPolicyUpdate, selectedMfaAutheticator, pinPolicy);
                                }
                                this._ixbeTraClientID.UpdateStorageToAddOnBottom(uniqueId);
                                // Disposing the database and nulling the field keeps this one-off
                                // connection from being reused.
                                _ixbeTraClientID?.Dispose();
                                _ixbeTraClientID = null;
                                log.LogInfo("Account for " + selectedMfaAutheticator.UserAccount.TenantAlias + " registered successfully");
                                mfaTokenSuccess = new DialogNavigateParameter
                                {
                                    Title = Resources.Success_Dialog_Header,
                                    Message = Resources.CasCredAddedSuccessMessage,
                                    IsDialogVisible = true,
                                };
                            }
                            else
                            {
                                log.LogInfo("Token Imported Successfully.");
                                // Same overwrite-then-clear order as the launch-time import in
                                // AddAuthenticatorUsingOneSDK, followed by the friendly name and
                                // storage update.
                                if (_isUserAcceptforOverwriteSoftwareToken)
                                {
                                    OverWriteSoftwareToken();
                                    _isUserAcceptforOverwriteSoftwareToken = false;
                                }
                                UpdateFriendlyNameAndStorage();
                                mfaTokenSuccess = new DialogNavigateParameter
                                {
                                    Title = Resources.Success_Dialog_Header,
                                    Message = Resources.OtpCredentialAddedSuccessMessage,
                                    IsDialogVisible = true,
                                };
                            }
                            await NavigationService.Navigate<MfaAuthenticatorsViewModel, BaseMfaAuthViewModelParam>(mfaTokenSuccess);
                            break;
                        // Most failure cases share one pattern: drop the overwrite acceptance,
                        // show a single error with a specific message, and move focus to the error
                        // close button.
                        case MfaStatus.UserNotFound:
                            log.LogError($"Adding credential is unsuccessful since User is NOT found. Reason: {mfaStatus}");
                            _isUserAcceptforOverwriteSoftwareToken = false;
                            IsMultipleError = false;
                            Result = Resources.Add_Account_Reg_Failed;
                            BringErrorCloseButtonToFocus();
                            break;
                        case MfaStatus.CompanyNotFound:
                            log.LogError($"Adding credential is unsuccessful since Organization ID is NOT found. Reason: {mfaStatus}");
                            _isUserAcceptforOverwriteSoftwareToken = false;
                            IsMultipleError = false;
                            Result = Resources.Add_Account_Reg_Failed;
                            BringErrorCloseButtonToFocus();
                            break;
                        case MfaStatus.UnsuccessfulAuth:
                            log.LogError($"Adding credential is unsuccessful due to wrong Inputs from the user. Reason: {mfaStatus}");
                            _isUserAcceptforOverwriteSoftwareToken = false;
                            IsMultipleError = false;
                            Result = Resources.Add_Account_Reg_Failed;
                            BringErrorCloseButtonToFocus();
                            break;
                        case MfaStatus.EnrollmentDeniedByPolicy:
                            log.LogError($"Adding credential is unsuccessful. Reason: {mfaStatus}");
                            _isUserAcceptforOverwriteSoftwareToken = false;
                            IsMultipleError = false;
                            Result = Resources.Add_Account_EnrollDeniedByPolicy;
                            BringErrorCloseButtonToFocus();
                            break;
                        case MfaStatus.DeviceOffline:
                            log.LogError($"Adding credential is unsuccessful. Reason: {mfaStatus}");
                            _isUserAcceptforOverwriteSoftwareToken = false;
                            IsMultipleError = false;
                            Result = Resources.Internet_Conn_Not_Found;
                            BringErrorCloseButtonToFocus();
                            break;
                        case MfaStatus.DeviceAlreadyEnrolledToCompanyAndUser:
                            log.LogError($"Adding credential is unsuccessful. Reason: {mfaStatus}");
                            _isUserAcceptforOverwriteSoftwareToken = false;
                            IsMultipleError = false;
                            BringErrorCloseButtonToFocus();
                            // The same pattern as above, except that focus moves to the close
                            // button before the message is set.
                            Result = Resources.Add_Account_DeviceAlreadyRegistered;
                            break;
                        case MfaStatus.MaximumNumberOfDevicesEnrolled:
                            log.LogError($"Adding credential is unsuccessful. Reason: {mfaStatus}");
                            _isUserAcceptforOverwriteSoftwareToken = false;
                            IsMultipleError = false;
                            BringErrorCloseButtonToFocus();
                            Result = Resources.Add_Account_MaxDevicesEnrolled;
                            break;
                        // A cancelled operation is shown as a connection timeout and, unlike the
                        // cases above it, does not move focus.
                        case MfaStatus.OperationCanceled:
                            log.LogError($"Adding credential is unsuccessful. Reason: {mfaStatus}");
                            _isUserAcceptforOverwriteSoftwareToken = false;
                            IsMultipleError = false;
                            Result = Resources.Conn_Timed_Out;
                            break;
                        // Not shown as an error: the accept-certificate dialog opens and the trust
                        // flag is set. The next CTKIP-without-activation-code attempt then reuses
                        // the stored activation code. The overwrite acceptance is kept for that
                        // retry.
                        case MfaStatus.CtkipUntrustedCertError:
                            IsError = false;
                            IsMultipleError = false;
                            IsSpinnerVisible = false;
                            IsAcceptServerCertDialogVisible = true;
                            AcceptServerCertDialogServerName = _serverHostName;
                            this.IsAddAccountViewControlsEnabled = false;
                            _isTrustCertAcceptAfterActivationCode = true;
                            break;                            
                        // This case and the next two, along with the default case, leave
                        // IsMultipleError true and do not move focus.
                        case MfaStatus.CtkipCommunicationError:
                            log.LogError($"Adding credential is unsuccessful. Reason: {mfaStatus}");
                            _isUserAcceptforOverwriteSoftwareToken = false;
                            Result = Resources.Conn_Timed_Out;
                            break;
                        case MfaStatus.InvalidDeviceBindingError:
                            log.LogError($"Adding credential is unsuccessful. Reason: {mfaStatus}");
                            _isUserAcceptforOverwriteSoftwareToken = false;
                            Result = Resources.SoftTokenImportFailedInvalidDeviceBinding;
                            break;
                        case MfaStatus.NotPermitted:
                            log.LogError($"Adding credential is unsuccessful. Reason: {mfaStatus}");
                            _isUserAcceptforOverwriteSoftwareToken = false;
                            Result = Resources.Add_Account_Reg_Failed;
                            break;
                        // When an OTP registration came from a CTKIP URL without an activation
                        // code, Fail shows the CTKIP/activation-code message and raises
                        // IsCtkipUrlError. Otherwise it shows the generic single error with focus
                        // on the close button.
                        case MfaStatus.Fail:
                            _isUserAcceptforOverwriteSoftwareToken = false;
                            log.LogError($"Adding credential is unsuccessful. Reason: {mfaStatus}");
                            if (IsOtpMethodRegistration
                                && !string.IsNullOrEmpty(_ctkipUrlWithoutAc))
                            {
                                Result = Resources.SoftTokenAddCredFailedDuringCtkipAndActCode;
                                IsCtkipUrlError = true;
                            }
                            else
                            {
                                IsMultipleError = false;
                                Result = Resources.Add_Account_Reg_Failed;
                                BringErrorCloseButtonToFocus();
                            }
                            break;
                        default:
                            log.LogError($"Adding credential is unsuccessful. Reason: {mfaStatus}");
                            _isUserAcceptforOverwriteSoftwareToken = false;
                            Result = Resources.Add_Account_Reg_Failed;
                            break;
                    }
                    // For a CTKIP URL without an activation code, every status ends as a single
                    // error, overriding the cases that left IsMultipleError true.
                    if (IsOtpMethodRegistration
                        && !string.IsNullOrEmpty(_ctkipUrlWithoutAc))
                    {
                        IsMultipleError = false;
                    }
                    // The stored URL is cleared after each processed status, so a later
                    // registration does not take the CTKIP-specific branches above.
                    _ctkipUrlWithoutAc = string.Empty;
                }
                catch (Exception e)
                {
                    // Navigation or storage failures are caught here and logged; the error flags
                    // keep whatever values were set before the exception.
                    log.LogError("Caught Exception " + e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Sets the flag and clears it straight away. The bound view sees a change to true, and the
        /// flag is false again, so the next call can raise it once more.
        /// </summary>
        private void BringErrorCloseButtonToFocus()
        {
            this.IsErrorCloseButtonInFocus = true;
            this.IsErrorCloseButtonInFocus = false;
        }

        #region Email
        /// <summary>
        /// Validate the email address and display or hide tool tip accordingly
        /// </summary>
        private void ValidateForEmail()
        {
            // The typed email is validated against the EmailId property's attributes. The tooltip
            // and error state are shown only when EmailId is non-empty and validation returned a
            // message.
            var error = OnValidate("EmailId", _emailIdEnteredByUser);
            if (!String.IsNullOrEmpty(EmailId))
            {
                if (string.IsNullOrEmpty(error))
                {
                    IsEmailToolTipEnabled = false;
                    IsEmailError = false;

                }
                else
                {
                    EmailToolTipText = Resources.Add_Account_Email_Error_ToolTip_Text;
                    IsEmailToolTipEnabled = true;
                    IsEmailError = true;
                }
            }
            else
            {
                // An empty email field clears both the tooltip and the error, whatever the
                // validation returned.
                IsEmailToolTipEnabled = false;
                IsEmailError = false;
            }
        }
        #endregion

        /// <summary>
        /// To highlight RegCode TextBox after popup is closed
        /// </summary>
        private void SetFocusToRegCode()
        {
            // Uses the same set-then-clear pulse as BringErrorCloseButtonToFocus to move focus to
            // the registration code box.
            IsRegCodeFocused = true;
            IsRegCodeFocused = false;
        }

        /// <summary>
        /// To set Focus to MvxDialogs -> Cancel Button programmatically.
        /// </summary>
        private void SetFocusToDialogServiceCancelBtn()
        {
            // Uses the same pulse so the bound dialog's Cancel button receives focus.
            DialogServiceCancelBtnOnFocus = true;
            DialogServiceCancelBtnOnFocus = false;
        }

        private void ValidateRegCode()
        {
        }

        /// <summary>
        /// Validates a value against one property's data-annotation attributes and returns the
        /// first error message, or an empty string. For example, OnValidate("EmailId", "abc")
        /// returns the message of the first EmailId attribute that rejects "abc".
        /// </summary>
        public virtual string OnValidate(string propertyName, string value)
        {
            var result = string.Empty;
            try
            {
                // An empty property name throws here, but the catch below swallows it, so the
                // caller gets an empty string.
                if (string.IsNullOrEmpty(propertyName))
                {
                    throw new ArgumentException("Invalid property name", propertyName);
                }

                // Capacity of one because only the first validation message is used.
                var results = new List<ValidationResult>(1);
                if (!Validator.TryValidateProperty(
                    value, new ValidationContext(this, null, null) { MemberName = propertyName }, results))
                {
                    result = results.First().ErrorMessage;
                }

                // An empty or null value returns an empty string even when a required attribute
                // failed, so a blank field never reports an error.
                if (string.IsNullOrEmpty(value))
                {
                    return string.Empty;
                }
            }
            catch
            {
                // Ignore any expections to make testing this class easier
            }

            // Returns the first validation message. It is an empty string when validation passed
            // or an exception was swallowed.
            return result;
        }
    }
}
