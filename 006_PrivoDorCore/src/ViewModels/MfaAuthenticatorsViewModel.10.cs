/*
 * Migrates desktop software token credentials into the authenticator list, and handles
 * drag-and-drop targets for the view. PerformDSTMigration checks whether migration is needed. It
 * then opens a device password dialog, opens a desktop token password dialog, or runs the
 * migration at once and passes the result to ProcessDSTMigrationStatusAsync. That method shows a
 * result dialog, adds newly stored credentials to the view through UpdateMigratedCredentials, or
 * lists unmigrated ones through UpdateCredentialList. The password dialog's commands call
 * OnDSTDevicePasswordSubmitted and OnDSTDevicePasswordCancelled: a wrong password reopens the
 * dialog, and any other result goes to the same status processing. The methods share
 * _isDSTMigrationCompleted, _isDSTMigrationRequirePassword, a singleton import-in-progress flag
 * and the wait handle StepUpEvent.StepUpCompletedEventForDialog, which completion and cancel paths
 * set. DragOver, ShouldCopyData and ExtractData implement the drop-target side.
 */
using GongSolutions.Wpf.DragDrop;
using ModernWpf.Controls;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using EVREREN.SecurID;
using EVREREN.SecurID.DataAccess.Legacy.DesktopToken;
using PrivoDor.Core.Events;
using PrivoDor.Core.Lang;
using PrivoDor.Core.Models;
using PrivoDor.Core.Navigation_Parameters;
using PrivoDor.Core.Services;
using PrivoDor.Core.Singleton_Instances;
using PrivoDor.Core.Utilities;
using PrivoDor.Logging;
using PrivoDor.Storage.DataAccess;
using PrivoDor.Storage.DataAccess.DataServices;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using MvvmCross.Base;
using MvvmCross.Plugin.Messenger;

namespace PrivoDor.Core.ViewModels
{
    public partial class MfaAuthenticatorsViewModel : BaseViewModel<BaseMfaAuthViewModelParam>, IDropTarget, IDisposable
    {
        /// <summary>
        /// Contains no await, so it runs synchronously on its caller's thread. The first call
        /// decides between prompting for a password, migrating directly and skipping migration.
        /// Calls made after _isDSTMigrationCompleted is set only check whether any authenticators
        /// are left to show.
        /// </summary>
        private async Task PerformDSTMigration()
        {
            using (var log = new PrivoDorLogContext(_logger, GetType(), "PerformDSTMigration"))
            {
                try
                {
                    // The import-in-progress flag is raised before any branch. The skip path and
                    // the completed-migration branch lower it again. Both password prompt paths
                    // and the direct-migration path leave it raised.
                    SingletonAppLaunchInfo.Instance.IsNotAppLaunchedFromStartMenu = false;
                    SingletonSoftwareCredentialsImportIsInProgress.Instance.IsSingletonSoftwareCredentialsImportIsInProgress = true;

                    // Becomes true once ProcessDSTMigrationStatusAsync or the skip path below has
                    // run, so migration is attempted only until one of those finishes.
                    if (!_isDSTMigrationCompleted) //  FOR DST MIGRATION
                    {
                        IsDialogWithNoHeaderVisible = false;

                        if (MfaSecurIDService.IsDesktopSoftwareTokenMigrationAvailableAndNeeded())
                        {
                            // If the authenticator is password protected and no password token is
                            // held yet, migration cannot start. The device password dialog is
                            // shown in its DSTMigrationInProgress state, the main view is disabled
                            // and the method returns without migrating.
                            if (SingletonAmOtpAuthPwdToken.Instance.IsOtpAuthPwdProtected && SingletonAmOtpAuthPwdToken.Instance.OtpAuthPwdToken == null)
                            {
                                log.LogInfo("Prompting for device password");
                                // An existing EnterDevicePasswordModel is reused, so a repeated
                                // call only changes its flags.
                                if (EnterDevicePasswordModel == null)
                                {
                                    EnterDevicePasswordModel = new EnterDevicePasswordModel();
                                }
                                IsMfaAuthenticatorViewEnabled = false;
                                EnterDevicePasswordModel.IsMigrationSecuridAuthPasswordDialogVisible = true;
                                EnterDevicePasswordModel.DevicePasswordConfigState = DevicePasswordConfigState.DSTMigrationInProgress;
                                return;
                            }

                            // Blocks the current thread until the step-up wait handle is signaled.
                            // Cancel, completion and skip paths in this class call Set on it.
                            StepUpEvent.StepUpCompletedEventForDialog.WaitOne();

                            // When the desktop token store needs its own password,
                            // _isDSTMigrationRequirePassword is set. This keeps the
                            // home-navigation check below from firing while the password dialog is
                            // open. The dialog's commands lead to OnDSTDevicePasswordSubmitted and
                            // OnDSTDevicePasswordCancelled.
                            if (MfaSecurIDService.IsDesktopSoftwareTokenDevicePasswordRequired())
                            {
                                _isDSTMigrationRequirePassword = true;
                                log.LogInfo("Password is required to migrate Desktop Software Tokencode credentials to RSA Authenticator App");
                                IsMfaAuthenticatorViewEnabled = false;
                                PasswordManagementModel = new PasswordManagementModel
                                {
                                    IsMigrationDesktopTokenPasswordDialogVisible = true,
                                    IsCtfImport = false,
                                    DesktopPassword = StringUtils.StringToSecureString(string.Empty),
                                    MigrationDesktopTokenPasswordSubmitButtonCommand = new MvxCommand(OnDSTDevicePasswordSubmitted),
                                    CancelMigrationDesktopTokenButtonCommand = new MvxCommand(OnDSTDevicePasswordCancelled),
                                    EnterPressedDuringDesktopPasswordSubmitCommand = new MvxCommand(CheckAndCallPasswordSubmit)
                                };
                            }
                            else
                            {
                                // The credential list is captured before migrating so
                                // UpdateMigratedCredentials can tell how many credentials the
                                // migration added. Migration is then attempted with a null
                                // password.
                                var listOfSoftwareCredentialsBeforeMigration = _mfaSecurIdService.GetListOfRegisteredSoftwareCredentials();
                                var desktopSoftwareTokenMigrationResult = MfaSecurIDService.MigrateDesktopSoftwareTokens(null);
                                // The call is not awaited, but the called method has no await and
                                // so finishes before the next line releases the snapshot it reads.
                                ProcessDSTMigrationStatusAsync(desktopSoftwareTokenMigrationResult, listOfSoftwareCredentialsBeforeMigration);
                                listOfSoftwareCredentialsBeforeMigration.DisposeIfDisposable();
                            }
                        }
                        else
                        {
                            // Migration is unavailable or not needed. Both control messages are
                            // published with true, the step-up wait handle is signaled, migration
                            // is marked completed, and the import flag is lowered.
                            var controlMenuMessage = new ControlMainWindowMessage(this, true);
                            _messenger.Publish(controlMenuMessage);
                            StepUpEvent.StepUpCompletedEventForDialog.Set();
                            var controlMenuItemMessage = new ControlMenuItemMessage(this, true);
                            _messenger.Publish(controlMenuItemMessage);
                            _isDSTMigrationCompleted = true;
                            SingletonSoftwareCredentialsImportIsInProgress.Instance.IsSingletonSoftwareCredentialsImportIsInProgress = false;
                            log.LogInfo("Making IsSingletonSoftwareCredentialsImportIsInProgress FALSE");
                        }

                        // Navigates home only when no authenticators exist and nothing is pending:
                        // no token import, no password prompt, no user-SID import, and migration
                        // completed. After a direct migration that stored nothing, this condition
                        // can be met.
                        if (MfaSecurIDService.GetAuthenticators().Length == 0 && !_isTokenImportStillProcessing && !_isDSTMigrationRequirePassword && _isDSTMigrationCompleted && !_isUserSIDBasedImportIsInProgress)
                        {
                            log.LogInfo("There is not a single authenticator available to display so navigationg to HomeView");
                            NavigationService.Navigate<HomeViewModel>();
                        }
                    }
                    else
                    {
                        // Same emptiness check as above. Here the import flag is lowered on both
                        // outcomes: before navigating home, or at the end of the branch.
                        if (MfaSecurIDService.GetAuthenticators().Length == 0 && !_isTokenImportStillProcessing && !_isDSTMigrationRequirePassword && _isDSTMigrationCompleted && !_isUserSIDBasedImportIsInProgress)
                        {
                            SingletonSoftwareCredentialsImportIsInProgress.Instance.IsSingletonSoftwareCredentialsImportIsInProgress = false;
                            log.LogInfo("There is not a single authenticator available to display so navigationg to HomeView");
                            NavigationService.Navigate<HomeViewModel>();
                            return;
                        }
                        SingletonSoftwareCredentialsImportIsInProgress.Instance.IsSingletonSoftwareCredentialsImportIsInProgress = false;
                    }
                }
                catch (Exception)
                {
                    // Any exception ends the method without logging. The using block still
                    // disposes the log context.
                    return;
                }
            }
        }

        /// <summary>
        /// Turns a migration status into UI state. It also has no await and runs synchronously.
        /// Both the normal path and the exception path end by signaling the step-up wait handle,
        /// setting _isDSTMigrationCompleted and publishing ControlMainWindowMessage with true.
        /// </summary>
        private async Task ProcessDSTMigrationStatusAsync(DesktopSoftwareTokenMigrationResult desktopSoftwareTokenMigrationResult, List<SoftwareTokenAuthenticator> listOfSoftwareCredentialsBeforeMigration)//  FOR DST MIGRATION
        {
            using (var log = new PrivoDorLogContext(_logger, GetType(), "ProcessDSTMigrationStatusAsync"))
            {
                try
                {
                    ControlMainWindowMessage controlMenuMessage;
                    // Created up front, but inside the try it is published only for Success. The
                    // catch block builds and publishes its own copy.
                    var controlMenuItemMessage = new ControlMenuItemMessage(this, true);

                    switch (desktopSoftwareTokenMigrationResult.MigrationStatus)
                    {
                        // On success, the dialog text is formatted with the number of migrated
                        // tokens; for example, three entries in TokensMigrated give the message
                        // with 3. The new credentials are then loaded into the view.
                        case DesktopSoftwareTokenMigrationStatus.Success:
                            log.LogInfo("DST Migration is Successful");
                            log.LogInfo("Show migration success after the software token import from the GPO");
                            var dialogNavigateParameter = new DialogNavigateParameter()
                            {
                                Title = Resources.AmMigrationSuccessHeading,
                                Message = string.Format(Resources.SoftTokenMigrationSuccessMessage, desktopSoftwareTokenMigrationResult.TokensMigrated.Count),
                                IsDialogVisible = true,
                                IsDSTMigrationCompleted = true,
                            };
                            UpdateDialogText(dialogNavigateParameter);
                            UpdateMigratedCredentials(listOfSoftwareCredentialsBeforeMigration);
                            _messenger.Publish(controlMenuItemMessage);
                            break;
                        // DatabaseNotFound, GeneralError and DecryptErrorSeedMigration all show
                        // the same generic failure dialog. Only the log line tells them apart.
                        case DesktopSoftwareTokenMigrationStatus.DatabaseNotFound:
                            log.LogError("Desktop Software Tokencode database is not available.");
                            var errorDatabaseNotFoundDialogNavigateParameter = new DialogNavigateParameter()
                            {
                                Title = Resources.ErrorDialogHeader,
                                Message = Resources.SoftTokenMigrationFailureMessage,
                                IsDialogVisible = true,
                                IsDSTMigrationCompleted = true,
                            };
                            UpdateDialogText(errorDatabaseNotFoundDialogNavigateParameter);
                            break;
                        case DesktopSoftwareTokenMigrationStatus.GeneralError:
                            log.LogError("Desktop Software Tokencode general error");
                            var errorGeneralErrorDialogNavigateParameter = new DialogNavigateParameter()
                            {
                                Title = Resources.ErrorDialogHeader,
                                Message = Resources.SoftTokenMigrationFailureMessage,
                                IsDialogVisible = true,
                                IsDSTMigrationCompleted = true,
                            };
                            UpdateDialogText(errorGeneralErrorDialogNavigateParameter);
                            break;
                        // NoCredentialsFound, NoValidApplicationsFound and
                        // NoApplicableCredentialsFound only log, so no dialog appears for them.
                        case DesktopSoftwareTokenMigrationStatus.NoCredentialsFound:
                            log.LogError("There are no Desktop Software Tokencode credentials are found to migrate to RSA Authenticator ");
                            break;
                        case DesktopSoftwareTokenMigrationStatus.NoValidApplicationsFound:
                            log.LogError("There are no Desktop Software Tokencode Application versions are found to migrate to RSA Authenticator ");
                            break;
                        // Opens the desktop token password dialog with an empty password, as
                        // PerformDSTMigration does. The code after the switch still signals the
                        // wait handle and marks migration completed, while
                        // _isDSTMigrationRequirePassword stays true until a password is submitted.
                        case DesktopSoftwareTokenMigrationStatus.PasswordRequired:
                            IsMfaAuthenticatorViewEnabled = false;
                            _isDSTMigrationRequirePassword = true;
                            log.LogInfo("Password is required to migrate   Desktop Software Tokencode credentials to RSA Authenticator App is incorrect");
                            PasswordManagementModel = new PasswordManagementModel
                            {
                                IsMigrationDesktopTokenPasswordDialogVisible = true,
                                IsCtfImport = false,
                                DesktopPassword = StringUtils.StringToSecureString(string.Empty),
                                MigrationDesktopTokenPasswordSubmitButtonCommand = new MvxCommand(OnDSTDevicePasswordSubmitted),
                                CancelMigrationDesktopTokenButtonCommand = new MvxCommand(OnDSTDevicePasswordCancelled),
                                EnterPressedDuringDesktopPasswordSubmitCommand = new MvxCommand(CheckAndCallPasswordSubmit)
                            };
                            break;
                        case DesktopSoftwareTokenMigrationStatus.DecryptErrorSeedMigration:
                            log.LogError("Desktop Software Tokencode Credentials seed decyption is failed ");
                            var errorSeedDecryptionDialogNavigateParameter = new DialogNavigateParameter()
                            {
                                Title = Resources.ErrorDialogHeader,
                                Message = Resources.SoftTokenMigrationFailureMessage,
                                IsDialogVisible = true,
                                IsDSTMigrationCompleted = true,
                            };
                            UpdateDialogText(errorSeedDecryptionDialogNavigateParameter);
                            break;
                        case DesktopSoftwareTokenMigrationStatus.NoApplicableCredentialsFound:
                            log.LogError("No credentials found to migrate");
                            break;
                        // Shows the no-credentials-migrated view, with the product version
                        // inserted into its first message. Any credentials the migration did store
                        // are still loaded into the view.
                        case DesktopSoftwareTokenMigrationStatus.MaximumSoftwareCredentialsReached:
                            log.LogError("No credentials found to migrate");
                            IsNoCredentialsMigratedView = true;
                            MaxSoftwareCredentialReachedInforPartA = string.Format(Resources.MigrationFailedErrorMessage1, SingletonAppLaunchInfo.Instance.VersionOfTheProduct);
                            MaxSoftwareCredentialReachedHeading = Resources.MigrationFailedHeaderText;
                            MaxSoftwareCredentialReachedNoCredMigrated = Resources.MigrationFailedErrorMessage2;

                            UpdateMigratedCredentials(listOfSoftwareCredentialsBeforeMigration);
                            // The list of unmigrated credentials is built only the first time this
                            // limit is hit. A later result with the same status leaves the
                            // existing list in place.
                            if (!IsMaxSoftwareCredentialReachedDuringMigration)
                            {
                                UpdateCredentialList(desktopSoftwareTokenMigrationResult);
                                IsMaxSoftwareCredentialReachedDuringMigration = true;
                            }
                            break;
                        // Same handling as the previous case, but without setting the
                        // no-credentials-migrated view or its texts.
                        case DesktopSoftwareTokenMigrationStatus.MaximumXFAAndSoftwareCredentialsReached:
                            log.LogError("No credentials found to migrate");
                            UpdateMigratedCredentials(listOfSoftwareCredentialsBeforeMigration);
                            if (!IsMaxSoftwareCredentialReachedDuringMigration)
                            {
                                UpdateCredentialList(desktopSoftwareTokenMigrationResult);
                                IsMaxSoftwareCredentialReachedDuringMigration = true;
                            }
                            break;
                        // Any status not listed, such as PasswordIncorrect, is only logged here.
                        default:
                            log.LogInfo("Desktop Software tokencode migration Unsuccessful");
                            break;
                    }

                    // Runs after every switch case, including PasswordRequired, so a thread
                    // blocked in PerformDSTMigration's WaitOne is released.
                    StepUpEvent.StepUpCompletedEventForDialog.Set();
                    _isDSTMigrationCompleted = true;
                    controlMenuMessage = new ControlMainWindowMessage(this, true);
                    _messenger.Publish(controlMenuMessage);
                }
                catch (Exception e)
                {
                    // Mirrors the completion steps and also publishes the menu item message, so
                    // the UI receives both messages even when processing fails partway.
                    log.LogInfo("Caught Exception " + e.Message);
                    StepUpEvent.StepUpCompletedEventForDialog.Set();
                    _isDSTMigrationCompleted = true;
                    var controlMenuMessage = new ControlMainWindowMessage(this, true);
                    _messenger.Publish(controlMenuMessage);
                    var controlMenuItemMessage = new ControlMenuItemMessage(this, true);
                    _messenger.Publish(controlMenuItemMessage);
                }
            }
        }

        /// <summary>
        /// Finds the credentials the migration added by comparing the snapshot taken before
        /// migrating with a fresh list. For each new credential it records the credential in the
        /// client database at the bottom, loads it into the view and refreshes the time and token
        /// display.
        /// </summary>
        private void UpdateMigratedCredentials(List<SoftwareTokenAuthenticator> listOfSoftwareCredentialsBeforeMigration)
        {
            try
            {
                var listOfSoftwareCredentialsAfterMigration = _mfaSecurIdService.GetListOfRegisteredSoftwareCredentials();
                // The client database is opened for this call only. It is held in the field until
                // the finally block disposes it and clears the field.
                _ixbeTraClientID = new SecurIDAccessClientDb();
                _ixbeTraClientID.Initialize();

                // When nothing existed before migration, every credential now stored counts as
                // migrated. Each is added in list order, for example 4 credentials after migration
                // give 4 additions.
                if (listOfSoftwareCredentialsBeforeMigration != null && listOfSoftwareCredentialsBeforeMigration.Count <= 0 && listOfSoftwareCredentialsAfterMigration.Count > 0)
                {
                    foreach (var authenticator in listOfSoftwareCredentialsAfterMigration)
                    {
                        _ixbeTraClientID.UpdateStorageToAddOnBottom(authenticator.UniqueId);
                        LoadSoftwareTokens(authenticator, true);
                        UpdateViewWithLatestTimeAndToken(UpdateTimerViewType.AmAndMfaOnlyTime);
                    }
                }
                else if (listOfSoftwareCredentialsAfterMigration.Count > 0)
                {
                    SoftwareTokenAuthenticator lastAuthenticatorFromDb = null;
                    // This assumes newly migrated credentials are at the end of the list. For
                    // example, with 3 before and 5 after, 2 were migrated: offsetFromEnd starts at 2 and
                    // picks index 3, then 1 and picks index 4. They are added in their list order.
                    var noOfCredentialsMigrated = listOfSoftwareCredentialsAfterMigration.Count - listOfSoftwareCredentialsBeforeMigration.Count;
                    int offsetFromEnd = noOfCredentialsMigrated;
                    // If the list did not grow, the count is zero or negative and the loop adds
                    // nothing. For example, 5 credentials before and 5 after give 0 additions.
                    for (var i = 0; i < noOfCredentialsMigrated; i++)
                    {
                        lastAuthenticatorFromDb = listOfSoftwareCredentialsAfterMigration[listOfSoftwareCredentialsAfterMigration.Count - offsetFromEnd];
                        // The credential is placed at the bottom of the stored order before it is
                        // loaded into the view. This matches the order in which the loop walks the
                        // new entries.
                        _ixbeTraClientID.UpdateStorageToAddOnBottom(lastAuthenticatorFromDb.UniqueId);
                        offsetFromEnd--;
                        LoadSoftwareTokens(lastAuthenticatorFromDb, true);
                        UpdateViewWithLatestTimeAndToken(UpdateTimerViewType.AmAndMfaOnlyTime);
                    }
                }
            }
            catch (Exception)
            {
                // Exceptions are swallowed. Credentials added before the failure stay in the view,
                // and the finally block still runs.
                return;
            }
            finally
            {
                // The null-conditional covers the field being null, so disposal itself does not
                // throw when no database was opened.
                _ixbeTraClientID?.Dispose();
                _ixbeTraClientID = null;
            }
        }

        /// <summary>
        /// Rebuilds SoftwareTokenNames from the migration result's TokensNotMigrated entries,
        /// numbering them from 1. Each entry supplies the name as Item1 and the serial number as
        /// Item2.
        /// </summary>
        private void UpdateCredentialList(DesktopSoftwareTokenMigrationResult desktopSoftwareTokenMigrationResult) // FOR DST MIGRATION
        {
            using (var log = new PrivoDorLogContext(_logger, GetType(), MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    log.LogInfo($"Updating AM OTP Credentials List");
                    var count = 0;
                    // An existing collection is cleared rather than replaced, so bindings keep the
                    // same instance. A new collection is registered with
                    // EnableCollectionSynchronization under _syncLock, which lets WPF bindings
                    // read it while other threads change it under that lock.
                    if (SoftwareTokenNames != null)
                    {
                        SoftwareTokenNames.Clear();
                    }
                    else if (SoftwareTokenNames == null)
                    {
                        SoftwareTokenNames = new MvxObservableCollection<SoftwareTokenCredData>();
                        BindingOperations.EnableCollectionSynchronization(SoftwareTokenNames, _syncLock);
                    }
                    // A null TokensNotMigrated leaves the collection empty after the clear above.
                    if (desktopSoftwareTokenMigrationResult.TokensNotMigrated != null)
                    {
                        foreach (var serialNumberAndName in desktopSoftwareTokenMigrationResult.TokensNotMigrated)
                        {
                            var CredentialName = string.Empty;
                            var CredentialSerialNumber = string.Empty;
                            try
                            {
                                if (string.IsNullOrEmpty(CredentialName))
                                {
                                    CredentialName = "N/A";
                                }
                                if (string.IsNullOrEmpty(CredentialSerialNumber))
                                {
                                    CredentialSerialNumber = "N/A";
                                }
                                CredentialSerialNumber = serialNumberAndName.Item2;
                                CredentialName = serialNumberAndName.Item1;
                            }
                            catch (Exception)
                            {
                                CredentialName = "N/A";
                                CredentialSerialNumber = "N/A";
                            }

                            // The counter becomes the entry's automation value as a string: the
                            // first entry gets "1", the second "2", and so on.
                            count++;
                            var softwareTokenDataTemp = new SoftwareTokenCredData()
                            {
                                CredentialAutomationCounter = count.ToString(),
                                CredentialName = CredentialName,
                                CredentialSerialNumber = CredentialSerialNumber
                            };
                            log.LogInfo($"Adding Credential Name: {CredentialName} and Credential Serial Number: {CredentialSerialNumber} to the list");
                            SoftwareTokenNames.Add(softwareTokenDataTemp);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Logs only the stack trace. Entries added before the failure stay in the
                    // collection.
                    log.LogError("Caught exception " + e.StackTrace);
                    return;
                }
            }
        }

        /// <summary>
        /// Hides both password dialogs, re-enables the view and signals the step-up wait handle so
        /// any waiting thread resumes. It does not change _isDSTMigrationCompleted or
        /// _isDSTMigrationRequirePassword.
        /// </summary>
        private void OnDSTDevicePasswordCancelled()
        {
            using (var log = new PrivoDorLogContext(_logger, GetType(), "OnDSTDevicePasswordCancelled"))    //FOR DST MIGRATION
            {
                IsMfaAuthenticatorViewEnabled = true;
                PasswordManagementModel.IsMigrationDesktopTokenPasswordDialogVisible = false;
                PasswordManagementModel.IsEnterFileProtectedPasswordDialogVisible = false;
                StepUpEvent.StepUpCompletedEventForDialog.Set();

                // When devices or the username were removed, the view is disabled again and
                // nothing else is done.
                if (_isDevicesOrUsernameRemoved)
                {
                    IsMfaAuthenticatorViewEnabled = false;
                }
                else
                {
                    ReleaseMenuViewControls();
                    // Unlike the checks in PerformDSTMigration, this one looks at
                    // _isNotificationStillProcessing rather than the migration flags before
                    // navigating home.
                    if (MfaSecurIDService.GetAuthenticators().Length == 0 && !_isTokenImportStillProcessing && !_isNotificationStillProcessing)
                    {
                        log.LogInfo("There is not a single authenticator available to display so navigationg to HomeView");
                        NavigationService.Navigate<HomeViewModel>();
                    }
                }
            }
        }

        /// <summary>
        /// Async void because it runs as a command handler. The 500 ms await yields so the
        /// dispatcher can draw the spinner before the synchronous migration call that follows.
        /// </summary>
        private async void OnDSTDevicePasswordSubmitted()   //FOR DST MIGRATION
        {
            using (var log = new PrivoDorLogContext(_logger, GetType(), "OnDSTDevicePasswordSubmitted"))
            {
                PasswordManagementModel.IsMigrationDesktopTokenSpinnerVisible = true;
                await Task.Delay(500);
                if (_isDevicesOrUsernameRemoved)
                {
                    IsMfaAuthenticatorViewEnabled = false;
                }
                else
                {
                    IsMfaAuthenticatorViewEnabled = true;
                }

                SecureString devicePassword;
                // The password comes from whichever dialog is visible: the desktop token dialog,
                // or else the file-protected password dialog.
                if (PasswordManagementModel.IsMigrationDesktopTokenPasswordDialogVisible)
                {
                    devicePassword = PasswordManagementModel.DesktopPassword;
                }
                else
                {
                    devicePassword = PasswordManagementModel.EnterFileProtectedPassword; ;
                }

                // A null or empty password is logged and the method returns. The dialog stays open
                // and the spinner flag stays set.
                if (devicePassword == null || string.IsNullOrEmpty(StringUtils.SecureStringToString(devicePassword)))
                {
                    log.LogError("Password collected from the user is empty");
                    return;
                }

                if (devicePassword != null)
                {
                    try
                    {
                        log.LogError("Password collected. Submit the password to SDK");
                        // Both dialogs are hidden before migrating, so a wrong-password result
                        // reopens the dialog with a new model.
                        PasswordManagementModel.IsMigrationDesktopTokenPasswordDialogVisible = false;
                        PasswordManagementModel.IsEnterFileProtectedPasswordDialogVisible = false;
                        if (string.IsNullOrEmpty(_filepath) && devicePassword == null)
                        {
                            return;
                        }

                        // A new snapshot is taken for this attempt so
                        // ProcessDSTMigrationStatusAsync can work out which credentials this
                        // submission added.
                        var listOfSoftwareCredentialsBeforeMigration = _mfaSecurIdService.GetListOfRegisteredSoftwareCredentials();
                        var migrationResult =
                            MfaSecurIDService.MigrateDesktopSoftwareTokens(StringUtils.SecureStringToString(devicePassword));
                        // After a password was given, PasswordIncorrect reopens the dialog
                        // with the password error message instead of reporting a failure.
                        if (migrationResult.MigrationStatus == DesktopSoftwareTokenMigrationStatus.PasswordIncorrect)
                        {
                            IsMfaAuthenticatorViewEnabled = false;
                            PasswordManagementModel = new PasswordManagementModel
                            {
                                IsMigrationDesktopTokenPasswordDialogVisible = true,
                                IsCtfImport = false,
                                DesktopPassword = StringUtils.StringToSecureString(string.Empty),
                                MigrationDesktopTokenPasswordSubmitButtonCommand = new MvxCommand(OnDSTDevicePasswordSubmitted),
                                CancelMigrationDesktopTokenButtonCommand = new MvxCommand(OnDSTDevicePasswordCancelled),
                                EnterPressedDuringDesktopPasswordSubmitCommand = new MvxCommand(CheckAndCallPasswordSubmit),
                                MigrationDesktopTokenPasswordErrorMessage = Resources.EnterDevicePasswordErrorMessage,
                                IsMigrationDesktopPasswordErrorToolTipEnabled = true
                            };
                        }
                        else
                        {
                            // Clearing the flag lets the home-navigation check in
                            // PerformDSTMigration pass on a later call. Every status other than
                            // PasswordIncorrect is then handled by the shared status processing.
                            _isDSTMigrationRequirePassword = false;
                            ProcessDSTMigrationStatusAsync(migrationResult, listOfSoftwareCredentialsBeforeMigration);
                        }
                    }
                    catch (Exception)
                    {
                        // Exceptions are swallowed after the dialogs have already been hidden.
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Called while an item is dragged over the target. It marks a drag as in progress in the
        /// shared singleton, chooses copy or move with ShouldCopyData, and picks the drop adorner.
        /// </summary>
        public void DragOver(IDropInfo dropInfo)
        {
            SingletonDragDropManageInfo.Instance.IsDragOperationInProgress = true;
            var shouldCopy = ShouldCopyData(dropInfo);
            // Copy is shown only when ShouldCopyData returns true; in every other case the effect
            // is move.
            dropInfo.Effects = shouldCopy ? DragDropEffects.Copy : DragDropEffects.Move;

            // Different adorners for top level items versus child items.
            bool insertIntoTopLevelNode = dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.TargetItemCenter) &&
                                          (dropInfo.VisualTargetItem is TreeViewItem);
            dropInfo.DropTargetAdorner = insertIntoTopLevelNode
                ? DropTargetAdorners.Highlight
                : DropTargetAdorners.Insert;
        }

        /// <summary>
        /// Normalizes drag data into a sequence. A collection is returned as it is, and any other
        /// object, including a string, becomes a one-item sequence. For example, "abc" yields one
        /// item "abc" rather than three characters, and a three-item list yields three items.
        /// </summary>
        public static IEnumerable ExtractData(object data)
        {
            if (data is IEnumerable enumerable && !(data is string))
            {
                return enumerable;
            }
            else
            {
                return Enumerable.Repeat(data, 1);
            }
        }

        /// <summary>
        /// A null drop info or drag info means move. Copy requires one of two conditions: the
        /// configured copy key state is non-zero and currently held, or that key state includes the
        /// left mouse button. The source item must also not be a headered control or a ListBoxItem.
        /// For example, with ControlKey configured and Ctrl held, dragging a ListBoxItem still
        /// gives false.
        /// </summary>
        public static bool ShouldCopyData(IDropInfo dropInfo)
        {
            if (dropInfo?.DragInfo == null) return false;

            return ((dropInfo.DragInfo.DragDropCopyKeyState != 0 && dropInfo.KeyStates.HasFlag(dropInfo.DragInfo.DragDropCopyKeyState))
                    || dropInfo.DragInfo.DragDropCopyKeyState.HasFlag(DragDropKeyStates.LeftMouseButton))

                   && !(dropInfo.DragInfo.SourceItem is HeaderedContentControl)
                   && !(dropInfo.DragInfo.SourceItem is HeaderedItemsControl)
                   && !(dropInfo.DragInfo.SourceItem is ListBoxItem);
        }
    }
}
