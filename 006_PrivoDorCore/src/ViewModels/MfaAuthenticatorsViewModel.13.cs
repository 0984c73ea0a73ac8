/*
 * Maintains the authenticator list view: it closes the "deleted in CAS" dialog, keeps a
 * comma-separated list of authenticator unique IDs in a SecurIDAccessClientDb store, builds the
 * privilege-elevation dialog, sets up and clears the view's strings and commands, and fetches
 * token codes for authenticators that scroll into view. The store helpers share the
 * _ixbeTraClientID field; each one creates, initializes, disposes and nulls it, so they must run
 * one after another and never overlap. UpdateUACPromptDialog stores hardwareAccessibility, and
 * PromptUAC reads it later when the user confirms, so the dialog must be built first. The
 * IsPreviousVisible flag makes a token code fetch happen once each time an item enters the view.
 */
using GongSolutions.Wpf.DragDrop;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using MvvmCross.Plugin.Messenger;
using EVREREN.SecurID.Hardware;
using PrivoDor.Core.Events;
using PrivoDor.Core.Models;
using PrivoDor.Core.Navigation_Parameters;
using PrivoDor.Core.Singleton_Instances;
using PrivoDor.Logging;
using PrivoDor.Storage.DataAccess.DataServices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PrivoDor.Core.ViewModels
{
    public partial class MfaAuthenticatorsViewModel : BaseViewModel<BaseMfaAuthViewModelParam>, IDropTarget, IDisposable
    {
        /// <summary>
        /// Static, so this lock object is shared by every instance of this view model.
        /// </summary>
        private static object _syncLock = new object();
        /// <summary>
        /// The three timers are static as well, so every instance of the view model shares them.
        /// </summary>
        private static System.Timers.Timer _showTokencodeTimer = new System.Timers.Timer();
        private static System.Timers.Timer _ds100RebootTimer = new System.Timers.Timer();
        private static System.Timers.Timer _ds100RefreshTimer = new System.Timers.Timer();

        /// <summary>
        /// Re-enables the view and hides the dialog before deciding where to go, so both flags are
        /// reset on either path. _isDevicesOrUsernameRemoved is cleared only on the path that stays
        /// on this page.
        /// </summary>
        private void CloseMfaDeletedInCasDialog()
        {
            IsMfaAuthenticatorViewEnabled = true;
            IsMfaDeletedInCasInfoDialogVisible = false;

            // Navigates home only when no authenticators remain and no token import or
            // notification work is still running. For example, an empty authenticator array with
            // an import still running keeps the page open and reloads PIN management.
            if (MfaSecurIDService.GetAuthenticators().Length == 0 && !_isTokenImportStillProcessing && !_isNotificationStillProcessing)
            {
                NavigationService.Navigate<HomeViewModel>();
                return;
            }

            LoadPinManagement();
            _isDevicesOrUsernameRemoved = false;
        }

        /// <summary>
        /// Function to handle updation of UniqueIds to data base
        /// </summary>
        /// <param name="uniqueId"></param>
        private void UpdateUniqueIdInDB(string uniqueId)
        {
            // The using declaration disposes the log context when the method returns, including
            // the early exits.
            using var logContext = new PrivoDorLogContext(_logger, GetType(), "UpdateUniqueIdInDB");

            try
            {
                // A new store client is opened on every call. The shared field is disposed and
                // nulled in the finally block, so it is null again after this method, whether it
                // succeeds or fails.
                _ixbeTraClientID = new SecurIDAccessClientDb();
                _ixbeTraClientID.Initialize();
                // The stored list is one comma-separated string, and the check below is an exact,
                // case-sensitive match against each part. An empty stored string splits into a
                // single empty entry, which never equals a real ID. A null stored list is treated
                // as empty.
                string[] listOfUniqueIds = (_ixbeTraClientID.GetAuthenticatorsList().ListOfAuthenticators ?? string.Empty).Split(',');
                // The flag is set on the first exact match, and the loop stops there.
                bool isAlreadyInDb = false;
                //Iterate through data base and add only the unique keys that are not present in database
                foreach (string keyInList in listOfUniqueIds)
                {
                    if (keyInList.Equals(uniqueId))
                    {
                        isAlreadyInDb = true;
                        break;
                    }
                }
                // The ID is written only when it is absent. For a stored value "a,b", calling with
                // "b" writes nothing, while "c" calls UpdateStorageToAddOnTop("c"), so repeated
                // calls with one ID add it once.
                if (!isAlreadyInDb)
                {
                    logContext.LogInfo("New Fido/Onyx Key found, adding UniqueID: " + uniqueId + " to database");
                    _ixbeTraClientID.UpdateStorageToAddOnTop(uniqueId);
                }
            }
            catch (Exception exception)
            {
            }
            finally
            {
                // Runs after both success and failure. Exceptions are caught above and not
                // rethrown, so the caller receives no signal that the update failed.
                _ixbeTraClientID?.Dispose();
                _ixbeTraClientID = null;
            }
        }
        /// <summary>
        /// Function to check and remove least recently used Unique Ids
        /// Delete the entry from data base when Fido/Onyx key no longer exist
        /// </summary>
        /// <param name="listOfUniqueIdsForKeys"> List containing Onyx and FIDO Authenticators</param>
        private void CheckAndRemoveNonExistingKeys(List<string> listOfUniqueIdsForKeys)
        {
            // Deletes each stored ID that is not in the supplied list of keys currently present.
            // The loop walks the array read here, while each deletion rereads and rewrites the
            // whole stored list. Example: stored "a,b,c" with present keys ["b"] deletes "a"
            // (leaving "b,c"), then deletes "c" (leaving "b"). Both deletions take a full read and
            // write of the store.
            using var logContext = new PrivoDorLogContext(_logger, GetType(), "CheckAndRemoveNonExistingKeys");

            try
            {
                var uniqueIdsFromDBArr = GetListFromDB();
                // Null means the stored list was empty or could not be read, so there is nothing
                // to remove.
                if (uniqueIdsFromDBArr != null)
                {
                    foreach (var uniqueIdFromDB in uniqueIdsFromDBArr)
                    {
                        // The match is exact, using List.Contains. Empty entries, such as the
                        // middle entry from splitting "a,,b", are skipped rather than deleted. A
                        // null listOfUniqueIdsForKeys throws here and ends up in the catch below.
                        if (!listOfUniqueIdsForKeys.Contains(uniqueIdFromDB) && uniqueIdFromDB.Length > 0)
                        {
                            logContext.LogInfo("Deleting UniqueID: " + uniqueIdFromDB + " from Data base");
                            DeleteEntryFromTheStorage(uniqueIdFromDB);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Only the stack trace is logged. IDs already deleted before the failure stay
                // deleted.
                logContext.LogError("Caught exception " + exception.StackTrace);
            }
        }
        /// <summary>
        /// Function to read the list of Unique Ids stored in the data base
        /// </summary>
        private string[] GetListFromDB()
        {
            // Returns null both when the stored string is null or empty and when any step throws,
            // so callers cannot tell an empty list from a failure. Otherwise it returns the split
            // parts, which can include empty strings: "a,b" gives ["a","b"], and "a," gives
            // ["a",""].
            try
            {
                _ixbeTraClientID = new SecurIDAccessClientDb();
                _ixbeTraClientID.Initialize();
                string stringOfUniqueIds = _ixbeTraClientID.GetAuthenticatorsList().ListOfAuthenticators;
                // The client is closed right after the single read, before the value is examined,
                // so the field is null again for the caller's next store access.
                _ixbeTraClientID?.Dispose();
                _ixbeTraClientID = null;
                if (string.IsNullOrEmpty(stringOfUniqueIds))
                {
                    return null;
                }

                // Uses the string overload of Split, with no trimming and no removal of empty
                // entries.
                return stringOfUniqueIds.Split(",");
            }
            catch (Exception exception)
            {
                // This method has no finally block, so the failure path repeats the cleanup that
                // the success path does.
                _ixbeTraClientID?.Dispose();
                _ixbeTraClientID = null;
                return null;
            }
        }
        /// <summary>
        /// Function to delete the entry from the databases
        /// </summary>
        /// <param name="uniqueIdOfAuth"> Unique Id to be deleted from the data base</param>
        private void DeleteEntryFromTheStorage(string uniqueIdOfAuth)
        {
            // Reads the list through GetListFromDB, which opens and closes its own client. It
            // removes every entry equal to the given ID, then opens a fresh client to write the
            // result. Example: stored "a,b,a" with "a" removed becomes "b". When the stored list
            // is empty or unreadable, nothing is written.
            try
            {
                var uniqueIdsFromDBArr = GetListFromDB();
                if (uniqueIdsFromDBArr != null)
                {
                    // Ordinal string equality is used, so every copy of the ID is dropped, not
                    // only the first.
                    uniqueIdsFromDBArr = uniqueIdsFromDBArr.Where(val => val != uniqueIdOfAuth).ToArray();
                    //update data base
                    _ixbeTraClientID = new SecurIDAccessClientDb();
                    _ixbeTraClientID.Initialize();
                    // The record is read back from the store, and only its ListOfAuthenticators is
                    // replaced before it is saved, so any other values on that object are written
                    // back as read.
                    var ixbeTraClientIDTemp = _ixbeTraClientID.GetAuthenticatorsList();
                    // Removing the last ID joins an empty array to an empty string. GetListFromDB
                    // later reports that as null.
                    ixbeTraClientIDTemp.ListOfAuthenticators = string.Join(",", uniqueIdsFromDBArr);
                    _ixbeTraClientID.SetAuthenticatorsList(ixbeTraClientIDTemp);
                }
            }
            catch (Exception exception)
            {
            }
            finally
            {
                // Disposes the client opened for the write, if one was opened. Exceptions from
                // either step are caught above without logging.
                _ixbeTraClientID?.Dispose();
                _ixbeTraClientID = null;
            }
        }
        public void Dispose()
        {
        }

        /// <summary>
        /// The three UpdatePromptFor methods differ only in the IsDs100Launch and IsYubiKey flags.
        /// Those flags pick the device name in the dialog, and DS100 wins over YubiKey, which wins
        /// over FIDO Security Key.
        /// </summary>
        private void UpdatePromptForDS100()
        {
            // When there is an elevation dialog change CurrentPageContext to be DS100Page because it will be treated as a transition during OTP operations
            SingletonAppLaunchInfo.Instance.CurrentPageContext = Singleton_Instances.CurrentPageContext.Ds100Page;
            IsDs100Launch = true;
            IsYubiKey = false;
            // Must follow the flag assignments, because UpdateUACPromptDialog reads both flags to
            // pick the dialog text.
            UpdateUACPromptDialog();

        }
        private void UpdatePromptForFido()
        {
            // When there is an elevation dialog change CurrentPageContext to be DS100Page because it will be treated as a transition during OTP operations
            SingletonAppLaunchInfo.Instance.CurrentPageContext = Singleton_Instances.CurrentPageContext.Ds100Page;
            IsDs100Launch = false;
            IsYubiKey = false;
            UpdateUACPromptDialog();
        }

        private void UpdatePromptForYubiKey()
        {
            // When there is an elevation dialog change CurrentPageContext to be DS100Page because it will be treated as a transition during OTP operations
            SingletonAppLaunchInfo.Instance.CurrentPageContext = Singleton_Instances.CurrentPageContext.Ds100Page;
            IsDs100Launch = false;
            IsYubiKey = true;
            UpdateUACPromptDialog();
        }

        /// <summary>
        /// Queries hardware accessibility and saves it in hardwareAccessibility, which PromptUAC
        /// later reads when the user confirms. AccessDenied shows the standard-user elevation
        /// dialog. AccessDisabled shows the admin-credentials variant with its link command.
        /// AccessPossible changes nothing. The model is created lazily and then reused, so a value
        /// set by an earlier call, such as the button text or part B, stays on the model unless a
        /// later call overwrites it.
        /// </summary>
        private void UpdateUACPromptDialog()
        {
            using var logContext = new PrivoDorLogContext(_logger,
                GetType(), "UpdateUACPromptDialog");
            try
            {
                //HardwareAccessibility
                hardwareAccessibility = MfaSecurIDService.GetHardwareAccessibility();
                // Only the AccessDenied case sets the button text and part B. Only the
                // AccessDisabled case sets parts D and E, the link command and the admin
                // instruction.
                switch (hardwareAccessibility)
                {
                    case HardwareAccessibility.AccessDenied:
                        // user is a standard user
                        IsMfaAuthenticatorViewEnabled = false;
                        // Hide the existing glass content and display no tiles and a call in the middle asking user to change privilege
                        if (ElevatedPrevilegesModel == null)
                        {
                            ElevatedPrevilegesModel = new Models.ElevatedPrevilegesModel();
                        }

                        ElevatedPrevilegesModel.InstructUserToLaunchHelperWithAdminPrevilegesBtnText = PrivoDor.Core.Lang.Resources.ElevateAdminPermissionBtnText;
                        ElevatedPrevilegesModel.IsStandardUserElevation = true;
                        ElevatedPrevilegesModel.InstructUserToLaunchHelperWithAdminPrevilegesDialogVisible = true;
                        // Confirming runs PromptUAC through PromptForUACToPerfromDS100Operations,
                        // and cancelling re-enables the view and hides the dialog.
                        ElevatedPrevilegesModel.InstructUserToLaunchHelperWithAdminPrevilegesDialogOkayCommand = new MvxAsyncCommand(async() => await PromptForUACToPerfromDS100Operations());
                        ElevatedPrevilegesModel.InstructUserToLaunchHelperWithAdminPrevilegesDialogCancelCommand = new MvxCommand(() => CancelDS100RegistrationOperation());
                        // Both flags are read here, so the matching UpdatePromptFor method must
                        // have set them before this call.
                        if (IsDs100Launch)
                        {
                            ElevatedPrevilegesModel.InstructUserToLaunchHelperWithAdminPrevilegesDialogTextPartA = string.Format(PrivoDor.Core.Lang.Resources.ElevateAdminPermissionWindowsBlockContent1, "DS100");
                            ElevatedPrevilegesModel.InstructUserToLaunchHelperWithAdminPrevilegesHeading = string.Format(PrivoDor.Core.Lang.Resources.ElevateAdminPermissionHeading, "DS100");
                        }
                        else if (IsYubiKey)
                        {
                            ElevatedPrevilegesModel.InstructUserToLaunchHelperWithAdminPrevilegesDialogTextPartA = string.Format(PrivoDor.Core.Lang.Resources.ElevateAdminPermissionWindowsBlockContent1, "YubiKey");
                            ElevatedPrevilegesModel.InstructUserToLaunchHelperWithAdminPrevilegesHeading = string.Format(PrivoDor.Core.Lang.Resources.ElevateAdminPermissionHeading, "YubiKey");
                        }
                        else
                        {
                            ElevatedPrevilegesModel.InstructUserToLaunchHelperWithAdminPrevilegesDialogTextPartA = string.Format(PrivoDor.Core.Lang.Resources.ElevateAdminPermissionWindowsBlockContent1, "FIDO Security Key");
                            ElevatedPrevilegesModel.InstructUserToLaunchHelperWithAdminPrevilegesHeading = string.Format(PrivoDor.Core.Lang.Resources.ElevateAdminPermissionHeading, "FIDO Security Key");
                        }
                        ElevatedPrevilegesModel.InstructUserToLaunchHelperWithAdminPrevilegesDialogTextPartB = PrivoDor.Core.Lang.Resources.ElevateAdminPermissionWindowsBlockContent2;
                        ElevatedPrevilegesModel.IsAdminCredentialsInstructionVisible = false;
                        break;
                    // Leaves IsStandardUserElevation false and shows the admin-credentials
                    // instruction, unlike the AccessDenied case.
                    case HardwareAccessibility.AccessDisabled:
                        // block the App View, Prompt that they need IT Admin Privileges to even use the WPF
                        IsMfaAuthenticatorViewEnabled = false;
                        if (ElevatedPrevilegesModel == null)
                        {
                            ElevatedPrevilegesModel = new Models.ElevatedPrevilegesModel();
                        }

                        ElevatedPrevilegesModel.IsStandardUserElevation = false;
                        ElevatedPrevilegesModel.InstructUserToLaunchHelperWithAdminPrevilegesDialogVisible = true;
                        if (IsDs100Launch)
                        {
                            ElevatedPrevilegesModel.InstructUserToLaunchHelperWithAdminPrevilegesDialogTextPartA = string.Format(PrivoDor.Core.Lang.Resources.ElevateAdminPermissionWindowsBlockContent1, "DS100");
                            ElevatedPrevilegesModel.InstructUserToLaunchHelperWithAdminPrevilegesHeading = string.Format(PrivoDor.Core.Lang.Resources.ElevateAdminPermissionHeading, "DS100");
                        }
                        else if (IsYubiKey)
                        {
                            ElevatedPrevilegesModel.InstructUserToLaunchHelperWithAdminPrevilegesDialogTextPartA = string.Format(PrivoDor.Core.Lang.Resources.ElevateAdminPermissionWindowsBlockContent1, "YubiKey");
                            ElevatedPrevilegesModel.InstructUserToLaunchHelperWithAdminPrevilegesHeading = string.Format(PrivoDor.Core.Lang.Resources.ElevateAdminPermissionHeading, "YubiKey");
                        }
                        else
                        {
                            ElevatedPrevilegesModel.InstructUserToLaunchHelperWithAdminPrevilegesDialogTextPartA = string.Format(PrivoDor.Core.Lang.Resources.ElevateAdminPermissionWindowsBlockContent1, "FIDO Security Key");
                            ElevatedPrevilegesModel.InstructUserToLaunchHelperWithAdminPrevilegesHeading = string.Format(PrivoDor.Core.Lang.Resources.ElevateAdminPermissionHeading, "FIDO Security Key");
                        }
                        ElevatedPrevilegesModel.InstructUserToLaunchHelperWithAdminPrevilegesDialogTextPartD = PrivoDor.Core.Lang.Resources.ElevateAdminPermissionWindowsBlockContent3;
                        ElevatedPrevilegesModel.InstructUserToLaunchHelperWithAdminPrevilegesDialogTextPartE = PrivoDor.Core.Lang.Resources.FromMessageTag + ":";
                        ElevatedPrevilegesModel.InstructUserToLaunchHelperWithAdminPrevilegesDialogOkayCommand = new MvxAsyncCommand(async() => await PromptForUACToPerfromDS100Operations());
                        ElevatedPrevilegesModel.InstructUserToLaunchHelperWithAdminPrevilegesDialogCancelCommand = new MvxCommand(() => CancelDS100RegistrationOperation());
                        ElevatedPrevilegesModel.SecurIDURLCommand = new MvxCommand(() => OpenSecurIDURLLink());
                        ElevatedPrevilegesModel.IsAdminCredentialsInstructionVisible = true;
                        break;
                    // The view-enabled flag and the model stay as they were.
                    case HardwareAccessibility.AccessPossible:
                        // user is an Admin user
                        break;
                    // An unexpected value is logged and the view stays as it was. PromptUAC logs
                    // the same value again if the dialog is later confirmed.
                    default:
                        logContext.LogError($"HardwareAccessibiity is {hardwareAccessibility}, which is unexpected");
                        break;
                }
                // Checked after the switch, so an unsupported FIDO service version shows the
                // dialog even for an admin user with AccessPossible. For AccessDenied or
                // AccessDisabled, it replaces part D with the upgrade text and forces the
                // admin-instruction layout.
                if (SingletonIsHardwareAccessable.Instance.IsUnsupportedFidoServiceVersionDetected)
                {
                    IsMfaAuthenticatorViewEnabled = false;
                    // Hide the existing glass content and display no tiles and a call in the middle asking user to change privilege
                    if (ElevatedPrevilegesModel == null)
                    {
                        ElevatedPrevilegesModel = new Models.ElevatedPrevilegesModel();
                    }

                    ElevatedPrevilegesModel.IsStandardUserElevation = false;
                    ElevatedPrevilegesModel.InstructUserToLaunchHelperWithAdminPrevilegesDialogVisible = true;
                    if (IsDs100Launch)
                    {
                        ElevatedPrevilegesModel.InstructUserToLaunchHelperWithAdminPrevilegesDialogTextPartA = string.Format(PrivoDor.Core.Lang.Resources.ElevateAdminPermissionWindowsBlockContent1, "DS100");
                        ElevatedPrevilegesModel.InstructUserToLaunchHelperWithAdminPrevilegesHeading = string.Format(PrivoDor.Core.Lang.Resources.ElevateAdminPermissionHeading, "DS100");
                    }
                    else if (IsYubiKey)
                    {
                        ElevatedPrevilegesModel.InstructUserToLaunchHelperWithAdminPrevilegesDialogTextPartA = string.Format(PrivoDor.Core.Lang.Resources.ElevateAdminPermissionWindowsBlockContent1, "YubiKey");
                        ElevatedPrevilegesModel.InstructUserToLaunchHelperWithAdminPrevilegesHeading = string.Format(PrivoDor.Core.Lang.Resources.ElevateAdminPermissionHeading, "YubiKey");
                    }
                    else
                    {
                        ElevatedPrevilegesModel.InstructUserToLaunchHelperWithAdminPrevilegesDialogTextPartA = string.Format(PrivoDor.Core.Lang.Resources.ElevateAdminPermissionWindowsBlockContent1, "FIDO Security Key");
                        ElevatedPrevilegesModel.InstructUserToLaunchHelperWithAdminPrevilegesHeading = string.Format(PrivoDor.Core.Lang.Resources.ElevateAdminPermissionHeading, "FIDO Security Key");
                    }
                    ElevatedPrevilegesModel.InstructUserToLaunchHelperWithAdminPrevilegesDialogTextPartD = PrivoDor.Core.Lang.Resources.UpgradeFidoManageServiceText;
                        
                    ElevatedPrevilegesModel.InstructUserToLaunchHelperWithAdminPrevilegesDialogTextPartE = PrivoDor.Core.Lang.Resources.FromMessageTag + ":";
                    // These method-group commands call the same methods as the lambda forms in the
                    // switch cases.
                    ElevatedPrevilegesModel.InstructUserToLaunchHelperWithAdminPrevilegesDialogOkayCommand = new MvxAsyncCommand(PromptForUACToPerfromDS100Operations);
                    ElevatedPrevilegesModel.InstructUserToLaunchHelperWithAdminPrevilegesDialogCancelCommand = new MvxCommand(CancelDS100RegistrationOperation);
                    ElevatedPrevilegesModel.SecurIDURLCommand = new MvxCommand(OpenSecurIDURLLink);
                    ElevatedPrevilegesModel.IsAdminCredentialsInstructionVisible = true;                }
            }
            catch (Exception exception)
            {
                // Only the stack trace is logged. The model may be left partly updated if a setter
                // throws.
                logContext.LogError("Caught Exception " + exception.StackTrace);
            }
        }

        /// <summary>
        /// Opens a fixed address in the default browser. Any exception from the launch is caught
        /// and ignored, so the dialog stays as it is.
        /// </summary>
        private void OpenSecurIDURLLink()
        {
            string url = "https://community.example/fido-management-service-for-microsoft-windows";
            try
            {
                OpenLinkWithDefaultBrowser(url);
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Re-enables the view and hides the dialog and its admin instruction. When no model exists
        /// yet, an empty one is created so later code finds a non-null model.
        /// </summary>
        private void CancelDS100RegistrationOperation()
        {
            IsMfaAuthenticatorViewEnabled = true;
            if (ElevatedPrevilegesModel != null)
            {
                ElevatedPrevilegesModel.InstructUserToLaunchHelperWithAdminPrevilegesDialogVisible = false;
                ElevatedPrevilegesModel.IsAdminCredentialsInstructionVisible = false;
            }
            else
            {
                ElevatedPrevilegesModel = new Models.ElevatedPrevilegesModel();
            }
        }


        /// <summary>
        /// Replaces the configured model with a new instance before requesting access, then
        /// re-enables the view after PromptUAC returns, whether or not access was granted.
        /// </summary>
        private async Task PromptForUACToPerfromDS100Operations()
        {
            using var logContext = new PrivoDorLogContext(_logger,
                GetType(), "PromptForUACToPerfromDS100Operations");
            try
            {
                ElevatedPrevilegesModel = new Models.ElevatedPrevilegesModel();
                //call method to UAC prompt the user to perform DS100 operations
                PromptUAC();
                IsMfaAuthenticatorViewEnabled = true;
            }
            catch (Exception exception)
            {
                logContext.LogError("Caught Exception " + exception.StackTrace);
            }
        }

        /// <summary>
        /// Acts on the hardwareAccessibility value stored by UpdateUACPromptDialog. For
        /// AccessDenied or AccessDisabled, it asks the service for hardware access, and on success
        /// it reloads the authenticators and publishes LoadingAuthCompletedMessage so subscribers
        /// know the load has finished. A refused request is only logged. AccessPossible does
        /// nothing here, including the case where only the unsupported service version caused the
        /// dialog.
        /// </summary>
        private void PromptUAC()
        {
            using var logContext = new PrivoDorLogContext(_logger,
                GetType(), "PromptUAC");
            switch (hardwareAccessibility)
            {
                case HardwareAccessibility.AccessPossible:
                    // user is an Admin user
                    break;
                case HardwareAccessibility.AccessDenied:
                case HardwareAccessibility.AccessDisabled:
                    // user is a standard user
                    if (MfaSecurIDService.ObtainHardwareAccess())
                    {
                        // The reload must finish before the completion message is published, since
                        // subscribers act on the loaded list.
                        LoadAuthenticators(false,false);
                        logContext.LogInfo("Elevation Successful. Hence getting OTPs");
                        var loadingAuthCompletedMessage = new LoadingAuthCompletedMessage(this);
                        _messenger.Publish(loadingAuthCompletedMessage);
                    }
                    else
                    {
                        logContext.LogError("User do not have enough permission to get hardware access");
                    }
                    break;
                default:
                    logContext.LogError($"HardwareAccessibiity is {hardwareAccessibility}, which is unexpected");
                    break;
            }
        }
        
        /// <summary>
        /// Sets the dialog strings from the localized resources. RemoveRefToAllStrings nulls the
        /// same seven properties, so the two methods must stay in step.
        /// </summary>
        public void LoadAllStringsAtStart()
        {
            MfaDeletedInCasInfoDialogBtnText = PrivoDor.Core.Lang.Resources.OK_Btn_Text;
            //Delete Auth Dialog 
            DeleteAuthDialogTitleText = PrivoDor.Core.Lang.Resources.Mfa_Auth_Delete_Dialog_Header;
            DeleteAuthBtnText = PrivoDor.Core.Lang.Resources.Delete_Btn_Text;
            CancelAuthBtnText = PrivoDor.Core.Lang.Resources.Cancel_Btn_Text;
            //Soft Token Expiry Strings
            TokenExpirationText = PrivoDor.Core.Lang.Resources.TokenExpirationText;
            OrDisplay = PrivoDor.Core.Lang.Resources.OrTagMessage;
            // Converts the code point to the one-character string that the view binds as the close
            // icon.
            CloseIcon = Char.ConvertFromUtf32(0xedae);
        }
        /// <summary>
        /// FidoResetManageModel must be non-null before this is called, or the first assignment
        /// throws.
        /// </summary>
        public void LoadAllCommandsAtStart()
        {
            FidoResetManageModel.ResetFidoErrorOkBtnCommand = new MvxCommand(CloseResetErrorDialog);
            //Error Dialog Command
            CloseErrorDialogCommand = new MvxCommand(CloseErrorDialog);
            CloseStMigrationSuccessDialogCommand = new MvxCommand(CloseStSuccessDialog);
            //Delete Auth Dialog 
            TokenInformationClose = new MvxCommand(TokenInformationCloseMethod);
            DeleteAuthButtonClick = new MvxCommand(DeleteAuthenticatorClicked);
            CancelDeleteAuthButtonClick = new MvxCommand(CloseDeleteDialog);
            CloseTokenExpiryViewDetailsDialog = new MvxCommand(CloseExpiryDialog);
            RenewalURLCommand = new MvxCommand(OnRenewalURLClick);
            CloseMfaDeletedInCasInfoDialogCommand = new MvxCommand(CloseMfaDeletedInCasDialog);
        }
        /// <summary>
        /// Clears exactly the properties set in LoadAllStringsAtStart.
        /// </summary>
        public void RemoveRefToAllStrings()
        {
            MfaDeletedInCasInfoDialogBtnText = null;

            //Delete Auth Dialog 
            DeleteAuthDialogTitleText = null;
            DeleteAuthBtnText = null;
            CancelAuthBtnText = null;
            //Soft Token Expiry Strings
            TokenExpirationText = null;
            OrDisplay = null;
            CloseIcon = null;

        }
        /// <summary>
        /// Clears the commands set in LoadAllCommandsAtStart and also CancelButtonCommand, which
        /// that method does not set. FidoResetManageModel must still be non-null here.
        /// </summary>
        public void RemoveRefToAllCommands()
        {
            FidoResetManageModel.ResetFidoErrorOkBtnCommand = null;

            CloseErrorDialogCommand = null;
            CloseStMigrationSuccessDialogCommand = null;

            //Delete Auth Dialog 
            TokenInformationClose = null;
            DeleteAuthButtonClick = null;
            CancelDeleteAuthButtonClick = null;
            CloseTokenExpiryViewDetailsDialog = null;
            RenewalURLCommand = null;

            CloseMfaDeletedInCasInfoDialogCommand = null;

            CancelButtonCommand = null;

        }

        /// <summary>
        /// Method to update the list of Authenticators visible to the user only on the screen. It checks tokencode status and loads it from xml, or generates next tokencode. 
        /// </summary>
        /// <param name="visibleItems"></param>
        /// <param name="invisibleItems"></param>
        public void UpdateOtpForVisibleItems(List<MfaAuthenticatorModel> visibleItems, List<MfaAuthenticatorModel> invisibleItems)
        {
            // Walks the visible items and fetches a token code for each one that has just come
            // into view. It then marks every invisible item as unseen, so scrolling back later
            // triggers a fresh fetch. Example: an item enters the view, gets a code, and
            // IsPreviousVisible becomes true. Later calls skip it while it stays visible. Once it
            // leaves the view, the flag is reset, and it fetches again when it returns.
            using var logContext = new PrivoDorLogContext(_logger, GetType(), "UpdateOtpForVisibleItems");

            foreach (var auth in visibleItems)
            {
                auth.IsVisibleToUser = true; // Record whether the Authenticator is visible on the screen
                // This soft-token branch does not set IsPreviousVisible, so it runs again on every
                // call until the token-code block below sets the flag.
                if (auth.IsSoftwareTokenVisible && !auth.IsPreviousVisible)
                {
                    //If the token is Onlypin type /Custom Pin type /Custom Switch Fob style/ or Flip Fob Style
                    if (auth.IsFobStyleType || auth.IsPinlessType)
                    {
                        // When password protection is on but no token has been obtained yet, the
                        // item shows its password view with both PIN states cleared. Otherwise the
                        // shared token is handed to the item, and its view is refreshed.
                        if (SingletonAmOtpAuthPwdToken.Instance.IsOtpAuthPwdProtected && SingletonAmOtpAuthPwdToken.Instance.OtpAuthPwdToken == null)
                        {
                            logContext.LogInfo("Soft Token :" + auth.STFriendlyName + " is of Pinless/Fobstyle type.");
                            auth.IsPwdProtectedViewForPinless = true;
                            auth.IsStPinUnlock = false;
                            auth.IsSTPinLock = false;
                        }
                        else
                        {
                            auth.OtpAuthPasswordProtectionToken = SingletonAmOtpAuthPwdToken.Instance.OtpAuthPwdToken;
                            auth.UpdateSoftwareTokenView();
                        }
                     }
                       
                }
                // Only items with a token-code unlock view that were not already handled get a
                // fetch.
                if (auth.IsMfaAuthenticatorVisible && auth.IsTokencodeUnlockVisible && !auth.IsPreviousVisible)
                {
                    bool skipCurrentToken = false;
                    //If a push notification is being processed, we need to skip the token for which transaction was initiated, meanwhile display for the rest
                    if (IsPushNotificationProgress && SingletonToastNotificationManageInfo.Instance.RespondToAuthChallengeViewModelParameter != null)
                    {
                        logContext.LogInfo("Push Notification in progress for this Mfa Cred, so not getting Tokencode yet.");
                        var tempParam = SingletonToastNotificationManageInfo.Instance.RespondToAuthChallengeViewModelParameter;
                        // Finds the visible authenticator targeted by the pending push challenge.
                        // Entries with an empty UniqueId are skipped so they never match.
                        var tempRespondToChallengeAuth = MfaAuthenticators.FirstOrDefault(o => o.IsMfaAuthenticatorVisible && !String.IsNullOrEmpty(o.MfaAuthenticator.UniqueId) && o.MfaAuthenticator.UniqueId.Equals(tempParam.AuthenticatorUniqueId));
                        if (tempRespondToChallengeAuth != null)
                        {
                            // The current item's UniqueId must be non-null here, or Equals throws,
                            // and this method has no catch.
                            if (auth.MfaAuthenticator.UniqueId.Equals(tempRespondToChallengeAuth.MfaAuthenticator.UniqueId))
                            {
                                skipCurrentToken = true;
                            }
                        }

                    }
                    // A skipped item keeps IsPreviousVisible false, so a later call fetches its
                    // code once the push is no longer in progress.
                    if (!skipCurrentToken)
                    {
                        logContext.LogInfo("Adding MFA Credential");
                        auth.CheckAndGetNextTokencode();
                        auth.IsPreviousVisible = true;
                    }
                }
            }
            // Resetting both flags is what lets an item fetch a fresh code the next time it
            // scrolls into view.
            foreach (var auth in invisibleItems)
            {
                auth.IsVisibleToUser = false; // Record whether the Authenticator is visible on the screen
                auth.IsPreviousVisible = false;
            }
        }

        /// <summary>
        /// Method to update the list of Authenticators visible to the user only on the screen. It checks tokencode status and loads it from xml, or generates next tokencode.
        /// </summary>
        /// <param name="visibleItems"></param>

        public void UpdateOtpForVisibleItemsDuringPushNotification(List<MfaAuthenticatorModel> visibleItems)
        {
            // Handles visible items exactly as UpdateOtpForVisibleItems does, but takes no
            // invisible list. Items outside the view keep their current IsVisibleToUser and
            // IsPreviousVisible values until the next call to the non-push method.
            using var logContext = new PrivoDorLogContext(_logger, GetType(), "UpdateOtpForVisibleItemsDuringPushNotification");

            foreach (var auth in visibleItems)
            {
                auth.IsVisibleToUser = true; // Record whether the Authenticator is visible on the screen
                if (auth.IsSoftwareTokenVisible && !auth.IsPreviousVisible)
                {
                    //If the token is Onlypin type /Custom Pin type /Custom Switch Fob style/ or Flip Fob Style
                    if (auth.IsFobStyleType || auth.IsPinlessType)
                    {
                        if (SingletonAmOtpAuthPwdToken.Instance.IsOtpAuthPwdProtected && SingletonAmOtpAuthPwdToken.Instance.OtpAuthPwdToken == null)
                        {
                            logContext.LogInfo("Soft Token :" + auth.STFriendlyName + " is of Pinless/Fobstyle type.");
                            auth.IsPwdProtectedViewForPinless = true;
                            auth.IsStPinUnlock = false;
                            auth.IsSTPinLock = false;
                        }
                        else
                        {
                            auth.OtpAuthPasswordProtectionToken = SingletonAmOtpAuthPwdToken.Instance.OtpAuthPwdToken;
                            auth.UpdateSoftwareTokenView();
                        }
                        
                    }

                }
                // The push check below skips only the authenticator named in the pending
                // challenge, and the rest still get their codes.
                if (auth.IsMfaAuthenticatorVisible && auth.IsTokencodeUnlockVisible && !auth.IsPreviousVisible)
                {
                    bool skipCurrentToken = false;
                    //If a push notification is being processed, we need to skip the token for which transaction was initiated, meanwhile display for the rest
                    if (IsPushNotificationProgress && SingletonToastNotificationManageInfo.Instance.RespondToAuthChallengeViewModelParameter != null)
                    {
                        logContext.LogInfo("Push Notification in progress for this Mfa Cred, so not getting Tokencode yet.");
                        var tempParam = SingletonToastNotificationManageInfo.Instance.RespondToAuthChallengeViewModelParameter;
                        var tempRespondToChallengeAuth = MfaAuthenticators.FirstOrDefault(o => o.IsMfaAuthenticatorVisible && !String.IsNullOrEmpty(o.MfaAuthenticator.UniqueId) && o.MfaAuthenticator.UniqueId.Equals(tempParam.AuthenticatorUniqueId));
                        if (tempRespondToChallengeAuth != null)
                        {
                            if (auth.MfaAuthenticator.UniqueId.Equals(tempRespondToChallengeAuth.MfaAuthenticator.UniqueId))
                            {
                                skipCurrentToken = true;
                            }
                        }

                    }
                    if (!skipCurrentToken)
                    {
                        logContext.LogInfo("Adding MFA Credential");
                        auth.CheckAndGetNextTokencode();
                        auth.IsPreviousVisible = true;
                        }
                    }
            }
        }
    }
}
