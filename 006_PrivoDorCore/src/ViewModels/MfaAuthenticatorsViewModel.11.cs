/*
 * Handles drag-and-drop reordering of the authenticator list and saves the new order, reads the
 * authenticator inventory from the SDK service while rebuilding the tracked unique-id lists, and
 * drives file-based software token import, including the file password prompt. Each database task
 * creates a fresh `_ixbeTraClientID` client, initializes it, uses it, then disposes and nulls it,
 * so that field holds a live client only during one operation. Import progress is tracked by
 * `_sdtidFileCount` and `_tokensImportProcessedCount`. Each import outcome shown here that is not
 * a wrong-password result bumps the processed count and calls ReleaseMenuViewControls, which
 * releases the menu once the two counts match or no files were queued. Device password messages
 * route to token import, DST migration, CTKIP import or per-token actions, then refresh the
 * software token views.
 */
using GongSolutions.Wpf.DragDrop;
using GongSolutions.Wpf.DragDrop.Utilities;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using PrivoDor.Core.Events;
using PrivoDor.Core.Lang;
using PrivoDor.Core.Models;
using PrivoDor.Core.Navigation_Parameters;
using PrivoDor.Core.Singleton_Instances;
using PrivoDor.Core.Spec_Helpers;
using PrivoDor.Core.Utilities;
using PrivoDor.Logging;
using PrivoDor.Storage.DataAccess.DataServices;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Application = System.Windows.Application;

namespace PrivoDor.Core.ViewModels
{
    public partial class MfaAuthenticatorsViewModel : BaseViewModel<BaseMfaAuthViewModelParam>, IDropTarget, IDisposable
    {
        /// <summary>
        /// Backing field for CountOfTotalDevices, written from the SDK authenticator count.
        /// </summary>
        private int _countOfTotalDevices;

        /// <summary>
        /// Uses SetProperty, which raises change notification only when the value actually differs.
        /// </summary>
        public int CountOfTotalDevices
        {
            get { return _countOfTotalDevices; }
            set { SetProperty(ref _countOfTotalDevices, value); }
        }

        /// <summary>
        /// Drop handler for the drag-drop library. It computes the insert position, removes moved
        /// items from their source, and inserts them into the target, cloning them when the effect
        /// is copy or link. It then writes the new order of unique ids to the database, publishes a
        /// loading-completed message and refreshes all credential views.
        /// </summary>
        public void Drop(IDropInfo? dropInfo)
        {
            // Cleared first so the shared drag flag resets even when the drop info is incomplete
            // and the method returns early.
            SingletonDragDropManageInfo.Instance.IsDragOperationInProgress = false;
            if (dropInfo == null || dropInfo.DragInfo == null)
            {
                return;
            }

            // When filtering or sorting makes the visible index differ from the underlying list
            // index, the unfiltered index is used, because items are inserted into the raw
            // collection.
            var insertIndex = dropInfo.InsertIndex != dropInfo.UnfilteredInsertIndex
                ? dropInfo.UnfilteredInsertIndex
                : dropInfo.InsertIndex;

            if (dropInfo.VisualTarget is ItemsControl itemsControl)
            {
                var collectionViewNew = itemsControl.Items as IEditableCollectionView;
                if (collectionViewNew != null)
                {
                    var newItemPlaceholderPosition = collectionViewNew.NewItemPlaceholderPosition;

                    // An editable collection view may show a new-item placeholder row, and a drop
                    // must not land on its slot. Index 0 becomes 1 when the placeholder is first.
                    // An index equal to the item count is pulled back by one when the placeholder
                    // is last.
                    if (newItemPlaceholderPosition == NewItemPlaceholderPosition.AtBeginning && insertIndex == 0)
                    {
                        ++insertIndex;
                    }
                    else if (newItemPlaceholderPosition == NewItemPlaceholderPosition.AtEnd && insertIndex ==
                        itemsControl.Items.Count)
                    {
                        --insertIndex;
                    }
                }
            }

            var destinationList = dropInfo.TargetCollection.TryGetList();
            // ExtractData yields the dragged payload as a sequence, whether one item or several,
            // and it is materialized so the same list drives both removal and insertion.
            var data = ExtractData(dropInfo.Data).OfType<object>().ToList();

            // For a move rather than a copy, each dragged item found in the source list is removed
            // before anything is inserted.
            if (!ShouldCopyData(dropInfo))
            {
                var sourceList = dropInfo.DragInfo.SourceCollection.TryGetList();
                if (sourceList != null)
                {
                    foreach (var o in data)
                    {
                        var index = sourceList.IndexOf(o);
                        if (index != -1)
                        {
                            sourceList.RemoveAt(index);

                            // In a reorder within one list, removing an item above the insertion
                            // point shifts later items up by one, so the target index is
                            // decremented. Example: in [A,B,C,D,E], dragging B to index 4 removes
                            // it, making the index 3. The result is [A,C,D,B,E], with B directly
                            // before E as intended.
                            if (destinationList != null && Equals(sourceList, destinationList) && index < insertIndex)
                            {
                                --insertIndex;
                            }
                        }
                    }
                }
            }

            if (destinationList != null)
            {
                var tabControl = dropInfo.VisualTarget as TabControl;
                // Copy or link effects insert a clone when the item implements ICloneable;
                // otherwise the same instance is inserted.
                var copyData = dropInfo.Effects.HasFlag(DragDropEffects.Copy) ||
                               dropInfo.Effects.HasFlag(DragDropEffects.Link);

                foreach (var o in data)
                {
                    var obj2Insert = o;

                    if (copyData)
                    {
                        var cloneable = o as ICloneable;
                        if (cloneable != null)
                        {
                            obj2Insert = cloneable.Clone();
                        }
                    }

                    // The post-increment places several dragged items at consecutive positions, in
                    // the order they were extracted.
                    destinationList.Insert(insertIndex++, obj2Insert);

                    // For a tab control target, each inserted item's tab container gets its
                    // template applied and the item becomes the selected tab.
                    if (tabControl != null)
                    {
                        var tabItem =
                            tabControl.ItemContainerGenerator.ContainerFromItem(obj2Insert) as TabItem;
                        if (tabItem != null)
                        {
                            tabItem.ApplyTemplate();
                        }

                        tabControl.SetSelectedItem(obj2Insert);
                    }
                }

                // A fresh database client is created just for saving the order and is disposed and
                // cleared straight after.
                _ixbeTraClientID = new SecurIDAccessClientDb();
                _ixbeTraClientID.Initialize();
                var AuthenticatorsList = _ixbeTraClientID.GetAuthenticatorsList();

                // Builds the stored order string of unique ids in display order. Each entry gets a
                // trailing comma, so ids a and b yield "a,b,". Trim removes only whitespace, so
                // the trailing comma stays in the stored value.
                var bld = new StringBuilder();
                // The foreach casts every element to MfaAuthenticatorModel, so a destination list
                // holding any other element type throws InvalidCastException here.
                foreach (MfaAuthenticatorModel i in destinationList)
                {
                    // The branch follows which flag is set, checked in order: MFA authenticator,
                    // then software token, then DS100 token, and anything else is treated as a
                    // FIDO key. For MFA and software tokens, friendly-name editing is closed and
                    // the shown name is reset to the stored one, discarding any unsaved edit.
                    if (i.IsMfaAuthenticatorVisible)
                    {
                        bld.Append(i.MfaAuthenticator.UniqueId + ",");
                        i.FriendlyNameButtonVisibility = false;
                        i.IsEditViewForFriendlyNameVisible = false;
                        i.IsNonEditViewForFriendlyNameVisible = true;
                        i.DoneEditButtonClickedVisibility = false;
                        i.DeleteButtonVisibility = false;
                        i.FriendlyName = i.MfaAuthenticator.FriendlyName;
                    }
                    else if (i.IsSoftwareTokenVisible)
                    {
                        bld.Append(i.SoftwareTokenAuthenticator.UniqueId + ",");
                        i.STFriendlyNameButtonVisibility = false;
                        i.IsSTFriendlyNameEditVisible = false;
                        i.IsSTFriendlyNameNonEditVisible = true;
                        i.STDoneEditButtonClickedVisibility = false;
                        i.STDeleteButtonVisibility = false;
                        i.STFriendlyName = i.SoftwareTokenAuthenticator.FriendlyName;
                    }
                    else if (i.IsDS100Token)
                    {
                        bld.Append(i.DS100Authenticator.UniqueId + ",");
                    }
                    else
                    {
                        bld.Append(i.FidoKeyAuthenticator.UniqueId + ",");
                    }
                }

                AuthenticatorsList.ListOfAuthenticators = bld.ToString().Trim();
                _ixbeTraClientID.SetAuthenticatorsList(AuthenticatorsList);
                _ixbeTraClientID?.Dispose();
                _ixbeTraClientID = null;

                var loadingAuthCompleted = new LoadingAuthCompletedMessage(this);
                _messenger.Publish(loadingAuthCompleted);
                UpdateViewWithLatestTimeAndToken(UpdateTimerViewType.AllCred);
            }
        }

        /// <summary>
        /// Resets the PIN entry field to a new SecureString built from an empty string.
        /// </summary>
        private void ClearPin()
        {
            PinManagementModel.EnterPIN = StringUtils.StringToSecureString(string.Empty);
        }

        /// <summary>
        /// Clears the new and confirm PIN fields used when setting a PIN.
        /// </summary>
        private void ClearPins()
        {
            PinManagementModel.ConfirmPIN = StringUtils.StringToSecureString(string.Empty);
            PinManagementModel.NewPIN = StringUtils.StringToSecureString(string.Empty);
        }

        /// <summary>
        /// Clears all three fields of the change-PIN form: new, confirm and old.
        /// </summary>
        private void ClearChangePins()
        {
            PinManagementModel.ChangeNewPIN = StringUtils.StringToSecureString(string.Empty);
            PinManagementModel.ChangeConfirmPIN = StringUtils.StringToSecureString(string.Empty);
            PinManagementModel.OldPIN = StringUtils.StringToSecureString(string.Empty);
        }

        /// <summary>
        /// Resets the stored bad-PIN counter to zero. It also removes the last policy update
        /// record, but only when that record has a non-empty unique id. Any exception is swallowed,
        /// and the finally block still disposes and clears the client field.
        /// </summary>
        private void ClearPinRetriesInDb()
        {
            try
            {
                _ixbeTraClientID = new SecurIDAccessClientDb();
                _ixbeTraClientID.Initialize();
                var dbPinManagementModel = _ixbeTraClientID.GetDbPinManagementModel();
                dbPinManagementModel.BadPinCount = 0;
                _ixbeTraClientID.SetDbPinManagementModel(dbPinManagementModel);
                var lastPolicyupdateTime = _ixbeTraClientID.GetLastPolicyUpdate();
                if (!string.IsNullOrEmpty(lastPolicyupdateTime.UniqueId))
                {
                    _ixbeTraClientID.RemoveLastPolicyUpdateTime(lastPolicyupdateTime);
                }
            }
            catch (Exception)
            {
                // ignored
            }
            finally
            {
                _ixbeTraClientID?.Dispose();
                _ixbeTraClientID = null;
            }
        }

        /// <summary>
        /// Fetches all authenticators from the SDK service and returns them as an array. As a side
        /// effect it rebuilds `_listOfUniqueIdsForKeys` for the four handled types and
        /// `_listOfHardwareKeys` for DS100 and FIDO only, counts hardware devices in
        /// originalCountOfDevices, and hands the ids to CheckAndRemoveNonExistingKeys. It returns
        /// null when the SDK reports none; after an exception it returns whatever was collected
        /// before the failure.
        /// </summary>
        public EVREREN.SecurID.Authenticator[] GetListOfAuthenticatorsFromSDK()
        {
            using (var log = new PrivoDorLogContext(_logger, GetType(), nameof(GetListOfAuthenticatorsFromSDK)))
            {
                var listOfAuthenticators = new List<EVREREN.SecurID.Authenticator>();
                try
                {
                    var list = MfaSecurIDService.GetAuthenticators();
                    // An empty result returns null, not an empty array, and leaves the count and
                    // id lists as the previous call left them.
                    if (list.Count() <= 0)
                    {
                        return null;
                    }

                    // CountOfTotalDevices counts every authenticator, while originalCountOfDevices
                    // counts only hardware keys. For example, two MFA, one DS100 and one FIDO
                    // authenticator give 4 and 2.
                    CountOfTotalDevices = list.Length;
                    originalCountOfDevices = 0;
                    // Both lists are cleared so they reflect only this fetch.
                    _listOfUniqueIdsForKeys.Clear();
                    _listOfHardwareKeys.Clear();
                    foreach (var item in list)
                    {
                        // Each item is added to the result before its id bookkeeping, so a failure
                        // in that bookkeeping does not drop it from the returned array.
                        listOfAuthenticators.Add(item);
                        switch (item)
                        {
                            case EVREREN.SecurID.MfaAuthenticator:
                                _listOfUniqueIdsForKeys.Add(item.UniqueId.ToString());
                                break;

                            case EVREREN.SecurID.DS100Authenticator:
                            {
                                originalCountOfDevices++;
                                // Per-key errors are swallowed so one failing hardware key does
                                // not stop the loop; the device counter has already been
                                // incremented before the try.
                                try
                                {
                                    var uniqueId = ((EVREREN.SecurID.DS100Authenticator)item).UniqueId;
                                    _listOfUniqueIdsForKeys.Add(uniqueId);
                                    _listOfHardwareKeys.Add(uniqueId);
                                    UpdateUniqueIdInDB(uniqueId);
                                }
                                catch (Exception)
                                {
                                    // ignored
                                }

                                break;
                            }

                            case EVREREN.SecurID.FidoKeyAuthenticator:
                            {
                                originalCountOfDevices++;
                                try
                                {
                                    var uniqueId = item.UniqueId;
                                    _listOfUniqueIdsForKeys.Add(uniqueId);
                                    _listOfHardwareKeys.Add(uniqueId);
                                    UpdateUniqueIdInDB(uniqueId);
                                }
                                catch (Exception)
                                {
                                    // ignored
                                }

                                break;
                            }

                            case EVREREN.SecurID.SoftwareTokenAuthenticator:
                                _listOfUniqueIdsForKeys.Add(item.UniqueId);
                                break;
                        }
                    }

                    // Runs after the loop so CheckAndRemoveNonExistingKeys receives the complete
                    // set of ids from this fetch.
                    CheckAndRemoveNonExistingKeys(_listOfUniqueIdsForKeys);
                    list?.DisposeIfDisposable();
                    return listOfAuthenticators.ToArray();
                }
                catch (Exception e)
                {
                    // Only the stack trace is logged here, not the exception message.
                    log.LogError("Caught exception " + e.StackTrace);
                }

                return listOfAuthenticators.ToArray();
            }
        }

        /// <summary>
        /// Sets the focus flag and immediately resets it, so the property ends false; a binding
        /// that observes the change sees a one-shot transition.
        /// </summary>
        private void BringDialogToFocus()
        {
            DialogOnFocus = true;
            DialogOnFocus = false;
        }

        /// <summary>
        /// Same true-then-false pulse, for the dialog-with-action focus flag.
        /// </summary>
        private void BringDialogServiceWithActionToFocus()
        {
            DialogServiceWithActionOnFocus = true;
            DialogServiceWithActionOnFocus = false;
        }

        /// <summary>
        /// Same true-then-false pulse, for the dialog-without-header focus flag.
        /// </summary>
        private void BringDialogWithNoHeaderToFocus()
        {
            DialogServiceWithNoHeaderOnFocus = true;
            DialogServiceWithNoHeaderOnFocus = false;
        }

        /// <summary>
        /// Does its check on a thread-pool task. Once every queued sdtid file has been processed,
        /// or none were queued, it signals the step-up dialog event, publishes a menu-enabling
        /// message, hides progress and resets the import state.
        /// </summary>
        private void ReleaseMenuViewControls()
        {
            var log = new PrivoDorLogContext(_logger, GetType(), "ReleaseMenuViewControls");
            try
            {
                Task.Run(async () =>
                {
                    // Example: with three files queued, the first two calls compare 3 with 1 and
                    // then 3 with 2 and do nothing, and the third compares 3 with 3 and releases
                    // the controls.
                    if (_sdtidFileCount == _tokensImportProcessedCount || _sdtidFileCount == 0)
                    {
                        try
                        {
                            StepUpEvent.StepUpCompletedEventForDialog.Set();
                            var controlMenuItemMessage = new ControlMenuItemMessage(this, true);
                            _messenger.Publish(controlMenuItemMessage);
                            Task.Delay(1500);
                            ShowProgress = false;
                            _isTokenImportStillProcessing = false;
                            // Resetting the file count to zero makes later calls pass this check
                            // through its zero case.
                            _sdtidFileCount = 0;
                        }
                        catch (Exception e)
                        {
                            log.LogError("Caught exception: " + e.StackTrace);
                        }
                    }
                });
            }
            finally
            {
                log.Dispose();
            }
        }

        /// <summary>
        /// Imports one sdtid token file with no password. An incorrect-password status opens the
        /// file password dialog and returns without counting the file. Other outcomes count it,
        /// call ReleaseMenuViewControls, delete the file on success and pass the status to
        /// ProcessFileBasedImportMfaStatus. An exception counts the file, clears the overwrite
        /// acceptance and shows a registration-failed error.
        /// </summary>
        private async Task ImportAndOverwriteTokenAsync(string filepath)
        {
            using (var log = new PrivoDorLogContext(_logger, GetType(), nameof(ImportAndOverwriteTokenAsync)))
            {
                if (string.IsNullOrEmpty(filepath))
                {
                    return;
                }

                // Starts at Fail so the status holds a defined value before the SDK call assigns
                // it.
                var mfaStatus = EVREREN.SecurID.MfaStatus.Fail;
                // The seed source is the file, with an empty password and the final flag false,
                // and that one method specification forms the whole add request.
                var Otpspec = OtpMethodSpecificationHelper.CreateOtpMethodSpecification(
                    EVREREN.SecurID.OtpSeedSource.File, filepath, string.Empty, false);

                var newAuthenticatorSpec = new List<EVREREN.SecurID.AuthMethodSpecification> { Otpspec.OtpAuthMethodSpecification };
                var addRequest = new EVREREN.SecurID.AddAuthenticatorRequest(newAuthenticatorSpec.ToArray(), null);

                try
                {
                    mfaStatus = await MfaSecurIDService.AddAuthenticator(addRequest);

                    // Returning here leaves _tokensImportProcessedCount unchanged, so the menu
                    // stays held until the password dialog's submit or cancel path counts this
                    // file.
                    if (mfaStatus == EVREREN.SecurID.MfaStatus.SdtidPasswordIncorrect)
                    {
                        IsMfaAuthenticatorViewEnabled = false;
                        System.IO.Path.GetFileName(filepath);

                        // The dialog's buttons route to OnFileProtectedPasswordSubmitted and
                        // OnFileProtectedPasswordCancelled, and the file name it shows is taken
                        // from the _filepath field.
                        PasswordManagementModel = new PasswordManagementModel
                        {
                            IsEnterFileProtectedPasswordDialogVisible = true,
                            IsCtfImport = false,
                            EnterFileProtectedPasswordInstruction = Resources.EnterStdidFilePwdPriInstruct + " :",
                            EnterFileProtectedPasswordInstruction2 = System.IO.Path.GetFileName(_filepath),
                            EnterFileProtectedPasswordInstruction3 = Resources.EnterStdidFilePwdSecInstruct,
                            EnterFileProtectedPassword = StringUtils.StringToSecureString(string.Empty),
                            EnterFileProtectedPasswordSubmitButtonCommand = new MvxCommand(OnFileProtectedPasswordSubmitted),
                            CancelFileProtectedPasswordButtonCommand = new MvxCommand(OnFileProtectedPasswordCancelled)
                        };
                        return;
                    }

                    // The file is counted before ReleaseMenuViewControls so that call already sees
                    // it as done.
                    _tokensImportProcessedCount++;
                    log.LogInfo($"Mfastatus {mfaStatus}");
                    ReleaseMenuViewControls();
                    if (mfaStatus == EVREREN.SecurID.MfaStatus.Success)
                    {
                        // The token file is deleted only after a successful import; files that
                        // fail to import stay on disk.
                        DeleteSDTIDFile(filepath);
                        log.LogInfo("Deleted STDID file from the following location " + filepath + ".");
                    }

                    // The file-import flag is set before the status is handed on for processing.
                    _isSoftwareTokenImportIsFromFile = true;
                    await ProcessFileBasedImportMfaStatus(log, mfaStatus);
                }
                catch (Exception ex)
                {
                    log.LogError("Exception Caught: " + ex.StackTrace);
                    _tokensImportProcessedCount++;
                    _isUserAcceptforOverwriteSoftwareToken = false;
                    ReleaseMenuViewControls();
                    var dialogNavigate = new DialogNavigateParameter
                    {
                        Title = Resources.ErrorDialogHeader,
                        Message = Resources.Add_Account_Reg_Failed,
                        IsDialogVisible = true
                    };
                    UpdateDialogText(dialogNavigate);
                }
            }
        }

        /// <summary>
        /// Cancel handler for the file password dialog. It re-enables the view, hides the dialog,
        /// counts the file as processed, and releases the step-up event and menu controls. If this
        /// was the last queued file, or none were queued, it either starts a user-SID CTKIP import
        /// or starts DST migration. If files remain but the SDK has no authenticators and no
        /// import, migration or SID import is pending, it navigates to the home view.
        /// </summary>
        private void OnFileProtectedPasswordCancelled()
        {
            using (var log = new PrivoDorLogContext(_logger, GetType(), nameof(OnFileProtectedPasswordCancelled)))
            {
                try
                {
                    IsMfaAuthenticatorViewEnabled = true;
                    PasswordManagementModel.IsEnterFileProtectedPasswordDialogVisible = false;
                    _tokensImportProcessedCount++;
                    _isUserAcceptforOverwriteSoftwareToken = false;
                    StepUpEvent.StepUpCompletedEventForDialog.Set();
                    ReleaseMenuViewControls();
                    if (_sdtidFileCount == _tokensImportProcessedCount || _sdtidFileCount == 0)
                    {
                        SingletonAppLaunchInfo.Instance.IsNotAppLaunchedFromStartMenu = false;
                        var accountSetup = MfaSecurIDService.CheckUserSIDImportNeedsToBePerformed();
                        if (accountSetup.ListOfSoftwareTokens != null)
                        {
                            // CTKIP import starts when there are no software tokens or they are
                            // expired, the CTKIP URL is valid, user-SID activation is enabled and
                            // no SID import is already running. Example: zero tokens, a valid URL,
                            // activation enabled and nothing running start the import, and the
                            // return then skips DST migration.
                            if ((accountSetup.ListOfSoftwareTokens.Count <= 0 || !accountSetup.IsSoftwareCredentialsAreNotExpired)
                                && (accountSetup.IsCtkipUrlIsValid && accountSetup.IsUserSIDAsActivationCodeEnabled) && !_isUserSIDBasedImportIsInProgress)
                            {
                                ShowProgress = true;
                                // The import is queued on the UI dispatcher and then moved to a
                                // background task, so this handler returns without waiting for it.
                                Application.Current.Dispatcher.InvokeAsync(delegate
                                {
                                    Task.Run(async () =>
                                    {
                                        await AddCTKIPBasedCredentialOnLaunch(accountSetup.CtkipUrl);
                                    });
                                });
                                return;
                            }
                        }

                        // If the CTKIP condition does not start an import, DST migration is
                        // started the same way, without waiting for it.
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Task.Run(async () =>
                            {
                                await PerformDSTMigration();
                            });
                        });
                    }
                    else if (MfaSecurIDService.GetAuthenticators().Length == 0 && !_isTokenImportStillProcessing && !_isDSTMigrationRequirePassword && _isDSTMigrationCompleted && !_isUserSIDBasedImportIsInProgress)
                    {
                        NavigationService.Navigate<HomeViewModel>();
                    }
                }
                catch (Exception e)
                {
                    log.LogError("Caught Exception" + e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Submit handler for the file password dialog. An empty password is only logged, and the
        /// dialog stays open. Otherwise the dialog is hidden and AddFileProtectedTokenAsync is
        /// started with the entered SecureString, and its task is not awaited.
        /// </summary>
        private void OnFileProtectedPasswordSubmitted()
        {
            using (var log = new PrivoDorLogContext(_logger, GetType(), nameof(OnFileProtectedPasswordSubmitted)))
            {
                IsMfaAuthenticatorViewEnabled = true;
                var pwd = PasswordManagementModel.EnterFileProtectedPassword;
                // The SecureString is turned into a plain string only for the emptiness check;
                // null or empty input returns here with the dialog still visible.
                if (string.IsNullOrEmpty(StringUtils.SecureStringToString(pwd)))
                {
                    log.LogError("Password collected from the user is empty");
                    return;
                }

                if (pwd != null)
                {
                    try
                    {
                        log.LogInfo("Password collected. Submit the password to SDK");
                        PasswordManagementModel.IsEnterFileProtectedPasswordDialogVisible = false;
                        if (string.IsNullOrEmpty(_filepath) && pwd == null)
                        {
                            return;
                        }

                        AddFileProtectedTokenAsync(pwd);
                    }
                    catch (Exception e)
                    {
                        log.LogError("Caught exception " + e.StackTrace);
                    }
                }
            }
        }

        /// <summary>
        /// Retries importing the file in _filepath with the user's password and reports progress
        /// through ProgressProvider. A wrong password reopens the dialog with an error message and
        /// tooltip. Any other result takes the same path as ImportAndOverwriteTokenAsync: count the
        /// file, release controls, delete it on success and process the status.
        /// </summary>
        private async Task AddFileProtectedTokenAsync(SecureString fileProtectedPassword)
        {
            using (var log = new PrivoDorLogContext(_logger, GetType(), nameof(AddFileProtectedTokenAsync)))
            {
                var filepath = string.Empty;
                // With no stored path, nothing is imported and the file is not counted as
                // processed.
                if (string.IsNullOrEmpty(_filepath))
                {
                    log.LogError("Specified path is null");
                    return;
                }

                filepath = _filepath;
                if (!string.IsNullOrEmpty(filepath))
                {
                    // The password is turned into plain text here because the specification helper
                    // takes a string.
                    var Otpspec = OtpMethodSpecificationHelper.CreateOtpMethodSpecification(
                        EVREREN.SecurID.OtpSeedSource.File, filepath,
                        StringUtils.SecureStringToString(fileProtectedPassword), false);

                    var newAuthenticatorSpec = new List<EVREREN.SecurID.AuthMethodSpecification>();
                    newAuthenticatorSpec.Add(Otpspec.OtpAuthMethodSpecification);
                    var mfaStatus = EVREREN.SecurID.MfaStatus.Fail;
                    var addRequest = new EVREREN.SecurID.AddAuthenticatorRequest(newAuthenticatorSpec.ToArray(), null);

                    try
                    {
                        mfaStatus = await MfaSecurIDService.AddAuthenticator(addRequest, ProgressProvider);
                        // A wrong password again leaves the file uncounted, so the user can retry
                        // until the import succeeds, hits another error, or is cancelled.
                        if (mfaStatus == EVREREN.SecurID.MfaStatus.SdtidPasswordIncorrect)
                        {
                            IsMfaAuthenticatorViewEnabled = false;
                            System.IO.Path.GetFileName(filepath);

                            PasswordManagementModel = new PasswordManagementModel
                            {
                                IsEnterFileProtectedPasswordDialogVisible = true,
                                IsCtfImport = false,
                                EnterFileProtectedPasswordInstruction = Resources.EnterStdidFilePwdPriInstruct + " :",
                                EnterFileProtectedPasswordInstruction2 = System.IO.Path.GetFileName(_filepath),
                                EnterFileProtectedPasswordInstruction3 = Resources.EnterStdidFilePwdSecInstruct,
                                EnterFileProtectedPassword = StringUtils.StringToSecureString(string.Empty),
                                EnterFileProtectedPasswordSubmitButtonCommand = new MvxCommand(OnFileProtectedPasswordSubmitted),
                                CancelFileProtectedPasswordButtonCommand = new MvxCommand(OnFileProtectedPasswordCancelled),
                                IsEnterFileProtectedPasswordErrorOccured = true,
                                IsEntireFileProtectedPasswordErrorToolTipEnabled = true,
                                EnterFileProtectedPasswordErrorMessage = Resources.FileProtectedPasswordWrongMessage
                            };

                            return;
                        }

                        _tokensImportProcessedCount++;
                        ReleaseMenuViewControls();
                        if (mfaStatus == EVREREN.SecurID.MfaStatus.Success)
                        {
                            DeleteSDTIDFile(filepath);
                            log.LogInfo("Deleted STDID file from the following location " + filepath + ".");
                        }

                        _isSoftwareTokenImportIsFromFile = true;
                        await ProcessFileBasedImportMfaStatus(log, mfaStatus);
                    }
                    catch (Exception)
                    {
                        // Any exception still counts the file, so the queued import sequence can
                        // finish, and then a registration-failed dialog is shown.
                        _tokensImportProcessedCount++;
                        _isUserAcceptforOverwriteSoftwareToken = false;
                        ReleaseMenuViewControls();
                        var dialogNavigate = new DialogNavigateParameter
                        {
                            Title = Resources.ErrorDialogHeader,
                            Message = Resources.Add_Account_Reg_Failed,
                            IsDialogVisible = true
                        };
                        UpdateDialogText(dialogNavigate);
                    }
                }
            }
        }


        /// <summary>
        /// This setter raises change notification on every assignment, even when the value is
        /// unchanged, unlike the SetProperty-based CountOfTotalDevices.
        /// </summary>
        public bool IsMfaAuthenticatorViewEnabled
        {
            get => _isMfaAuthenticatorViewEnabled;
            set
            {
                _isMfaAuthenticatorViewEnabled = value;
                RaisePropertyChanged(() => IsMfaAuthenticatorViewEnabled);
            }
        }

        /// <summary>
        /// Handles a device password result message. It first re-enables the view and publishes the
        /// menu-enabling message. If device password configuration was in progress, it clears that
        /// flag and branches on the state: import the queued token files, start DST migration,
        /// start a user-SID CTKIP import, or find a soft token by unique id to rename or delete it.
        /// Unless an exception occurs, it ends by refreshing the software token views, whether or
        /// not configuration was in progress.
        /// </summary>
        private void CheckAndPerformDevicePwdConfig(DevicePasswordTokenMessage obj)
        {
            using (var log = new PrivoDorLogContext(_logger, GetType(), nameof(CheckAndPerformDevicePwdConfig)))
            {
                try
                {
                    IsMfaAuthenticatorViewEnabled = true;
                    var controlMenuItemMessage = new ControlMenuItemMessage(this, true);
                    _messenger.Publish(controlMenuItemMessage);

                    if (SingletonAmOtpAuthPwdToken.Instance.IsConfigInProgress)
                    {
                        SingletonAmOtpAuthPwdToken.Instance.IsConfigInProgress = false;
                        if (obj.DevicePasswordConfigState ==
                            DevicePasswordConfigState.ImportSoftTokenThroughMainView)
                        {
                            log.LogInfo("Device Password Entered Successfully. Now trying to import soft tokens.");
                            SDTIDFiles = new List<string>();
                            // The file names and their count seed the import counters, so
                            // ReleaseMenuViewControls waits until that many files have been
                            // processed.
                            SDTIDFiles = obj.SdtidFileNames;
                            _sdtidFileCount = obj.SdtidFileNames.Count;
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                Task.Run(async () =>
                                {
                                    await AddFileBasedSoftwareTokenOnTheLaunchOfApplication();
                                });
                            });
                        }
                        else if (obj.DevicePasswordConfigState == DevicePasswordConfigState.DSTMigrationInProgress)
                        {
                            // Both step-up events are set before DST migration begins.
                            StepUpEvent.StepUpCompletedEventForDialog.Set();
                            StepUpEvent.StepUpCompletedEvent.Set();
                            PerformDSTMigration();
                        }
                        else if (obj.DevicePasswordConfigState ==
                            DevicePasswordConfigState.ImportUserSIDBasedCTKIPCredential)
                        {
                            // An empty CTKIP URL only logs a message; nothing is imported and
                            // progress is not shown.
                            if (!string.IsNullOrEmpty(obj.CtkipURL))
                            {
                                // The flag is set before starting, so
                                // OnFileProtectedPasswordCancelled will not start a second SID
                                // import while this one runs.
                                _isUserSIDBasedImportIsInProgress = true;
                                ShowProgress = true;
                                StepUpEvent.StepUpCompletedEventForDialog.Set();
                                StepUpEvent.StepUpCompletedEvent.Set();
                                Application.Current.Dispatcher.InvokeAsync(delegate
                                {
                                    Task.Run(async () =>
                                    {
                                        await AddCTKIPBasedCredentialOnLaunch(obj.CtkipURL);
                                    });
                                });
                            }
                            else
                            {
                                log.LogInfo("Configured CTKIP URL is not valid");
                            }
                        }
                        else if (obj.DevicePasswordConfigState != DevicePasswordConfigState.ViewOtpForPinless)
                        {
                            // The per-token states carry the token's unique id as a SecureString.
                            // ViewOtpForPinless skips this lookup and reaches only the view
                            // refresh below.
                            var uniqueId = StringUtils.SecureStringToString(obj.UniqueIdOfToken);
                            log.LogInfo("Entered Device Password is Correct. Hence need to update view of Authenticator with uniqueId: " + uniqueId);
                            MfaAuthenticatorModel mismatchingAuth = null;
                            // Takes the first soft token whose id matches; with no match, nothing
                            // is renamed or deleted.
                            foreach (var softToken in MfaAuthenticators)
                            {
                                if (softToken.UniqueIdOfSoftToken.Equals(uniqueId))
                                {
                                    mismatchingAuth = softToken;
                                    break;
                                }
                            }

                            if (mismatchingAuth != null)
                            {
                                // Only UpdateFriendlyName and DeleteAccount act here, and any
                                // other state does nothing. Both copy the password protection
                                // token from the message onto the matched token before acting.
                                switch (obj.DevicePasswordConfigState)
                                {
                                    case DevicePasswordConfigState.UpdateFriendlyName:
                                    {
                                        log.LogInfo("Updating Friendly Name.");
                                        mismatchingAuth.OtpAuthPasswordProtectionToken = obj.OtpAuthPasswordProtectionToken;
                                        UpdateFriendlyNameOfSoftToken(mismatchingAuth);
                                    }

                                        break;

                                    case DevicePasswordConfigState.DeleteAccount:
                                    {
                                        IsMfaAuthenticatorViewEnabled = true;
                                        mismatchingAuth.IsDialogServiceWithActionVisible = false;
                                        log.LogInfo("Deleting the Soft Token: " + mismatchingAuth.STFriendlyName);
                                        mismatchingAuth.OtpAuthPasswordProtectionToken = obj.OtpAuthPasswordProtectionToken;
                                        // The matched token is made SelectedAuthenticator before
                                        // DeleteAuthenticatorClicked, which takes no argument, is
                                        // called.
                                        SelectedAuthenticator = mismatchingAuth;
                                        DeleteAuthenticatorClicked();
                                    }
                                        break;
                                }
                            }
                        }
                    }

                    UpdateSoftTokensView(obj);
                }
                catch (Exception e)
                {
                    log.LogError("Caught Exception " + e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Re-enables the view, then acts only when at least one software token exists. Pinless and
        /// fob-style software tokens receive the new protection token and their view is refreshed.
        /// Other software tokens are only marked with the PIN lock flag. Entries that are not
        /// software tokens are left untouched.
        /// </summary>
        private void UpdateSoftTokensView(DevicePasswordTokenMessage obj)
        {
            using (var log = new PrivoDorLogContext(_logger, GetType(), nameof(UpdateSoftTokensView)))
            {
                IsMfaAuthenticatorViewEnabled = true;
                if (numberOfSoftTokens > 0)
                {
                    log.LogInfo("Device Password Entered Successfully. Hence updating views of Software tokens.");
                    foreach (var authenticator in MfaAuthenticators)
                    {
                        if (authenticator.IsSoftwareTokenVisible)
                        {
                            if (authenticator.IsPinlessType || authenticator.IsFobStyleType)
                            {
                                authenticator.OtpAuthPasswordProtectionToken = obj.OtpAuthPasswordProtectionToken;
                                authenticator.IsPwdProtectedViewForPinless = false;
                                authenticator.UpdateSoftwareTokenView(false);
                            }
                            else
                            {
                                authenticator.IsPwdProtectedViewForPinless = false;
                                authenticator.IsSTPinLock = true;
                            }
                        }
                    }
                }
            }
        }
    }
}
