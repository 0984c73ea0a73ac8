namespace PrivoDor.Core.ViewModels
{
    using GongSolutions.Wpf.DragDrop;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO.Compression;
    using System.Linq;
    using System.Security;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;
    using MvvmCross.Base;
    using MvvmCross.Commands;
    using MvvmCross.Navigation;
    using MvvmCross.Plugin.Messenger;
    using PrivoDor.BusinessLogic.PinMangement;
    using PrivoDor.Core.Events;
    using PrivoDor.Core.Lang;
    using PrivoDor.Core.Models;
    using PrivoDor.Core.Navigation_Parameters;
    using PrivoDor.Core.Services;
    using PrivoDor.Core.Singleton_Instances;
    using PrivoDor.Core.Utilities;
    using PrivoDor.Policies;
    using PrivoDor.Storage.DataAccess.DataServices;
    using PrivoDor.Storage.DataAccess.Models;
    using PrivoDor.Logging;

    using EVREREN.SecurID;
    using EVREREN.SecurID.CloudServices;
    using EVREREN.SecurID.CloudServices.Models;
    using EVREREN.SecurID.DataAccess;
    using EVREREN.SecurID.DataAccess.Exceptions;
    using EVREREN.SecurID.DataAccess.Legacy.DesktopToken;


    public partial class MfaAuthenticatorsViewModel : BaseViewModel<BaseMfaAuthViewModelParam>, IDropTarget, IDisposable
    {
        #region UI methods

        /// <summary>
        /// To make the friendly name editable in edit mode
        /// </summary>
        /// <param name="obj"></param>
        private void MakeFriendlyNamEditable(IMvxCommand obj)
        {
            // If new credential is added, then make that credential as editable only
            if (NewCredentialAddedModel != null)
            {
                // A freshly added credential takes precedence over the current selection, so only
                // that credential enters edit mode.
                SelectedAuthenticator = NewCredentialAddedModel;
            }
            if (SelectedAuthenticator != null)
            {
                // The current name is saved so that deselecting the credential can put it back if
                // the edit is not confirmed.
                SelectedAuthenticator._existingFriendlyName = SelectedAuthenticator.FriendlyName;
                SelectedAuthenticator.IsNonEditViewForFriendlyNameVisible = false;
                SelectedAuthenticator.IsEditViewForFriendlyNameVisible = true;
                SelectedAuthenticator.FriendlyNameButtonVisibility = false;
                SelectedAuthenticator.DoneEditButtonClickedVisibility = true;
                SelectedAuthenticator.CancelEditButtonClickedVisibility = true;
                SelectedAuthenticator.IsReadyOnly = false;

            }
        }

        /// <summary>
        /// Method to handle click action of the already existing/previously selected items
        /// </summary>
        private void UpdateEditVisibility()
        {
            try
            {
                if (SelectedAuthenticator != null && NewCredentialAddedModel != null)
                {
                    // The new credential loses its focus highlight only when another item was
                    // picked. In both cases the marker is cleared, so later selections are treated
                    // as ordinary ones.
                    if (!SelectedAuthenticator.Equals(NewCredentialAddedModel))
                    {
                        NewCredentialAddedModel.IsNewCredentialFocus = false;
                    }
                    
                    // New credential need to be added in the case where the selected authenticator is new
                    // So nulifying it, so that once the user enters the page no new authenticator is simulated as selected either by UI or code
                    NewCredentialAddedModel = null;
                }
                // Any open expiry details view is closed whenever the selection changes.
                IsExpiryViewDetailsDialogVisible = false;

                #region Setting Previous Authenticator Model as the default State

                // Finding a newly selected authenticator
                foreach (MfaAuthenticatorModel authenticator in MfaAuthenticators)
                {
                    // Comparison will be done between the previously selected one and each of the listed one
                    // Matching one will be restored to its default, non-editable state
                    if (authenticator.Equals(_previousSelectedAuthenticator))
                    {
                        // If the previously selected authenticator is a Non-Softoken
                        if (authenticator.IsMfaAuthenticatorVisible)
                        {
                            authenticator.FriendlyNameButtonVisibility = false;
                            authenticator.DoneEditButtonClickedVisibility = false;
                            authenticator.DeleteButtonVisibility = false;
                            authenticator.IsEditViewForFriendlyNameVisible = false;
                            authenticator.IsNonEditViewForFriendlyNameVisible = true;
                            // The saved name is restored only when one was captured. An item that
                            // was never edited keeps its current name, and an empty saved value
                            // never overwrites it.
                            if(!string.IsNullOrEmpty(authenticator._existingFriendlyName))
                            {
                                authenticator.FriendlyName = authenticator._existingFriendlyName;
                            }
                            authenticator.IsReadyOnly = true;
                        }
                        else
                        {
                            // If the previously selected authenticator is a Softoken
                            if (authenticator.IsSoftwareTokenVisible)
                            {
                                authenticator.STFriendlyNameButtonVisibility = false;
                                authenticator.STDoneEditButtonClickedVisibility = false;
                                authenticator.STDeleteButtonVisibility = false;
                                authenticator.IsSTFriendlyNameEditVisible = false;
                                authenticator.IsSTFriendlyNameNonEditVisible = true;
                                if (!string.IsNullOrEmpty(authenticator._oldSTFriendlyName))
                                {
                                    authenticator.STFriendlyName = authenticator._oldSTFriendlyName;
                                }
                                authenticator.IsSTReadOnly = true;
                            }
                        }
                        // At most one item equals the previous selection, so the search stops
                        // after resetting it.
                        break;
                    }
                }
                #endregion Setting Previous Authenticator Model as the default State

                #region Updating Visiblity for the Newly Selected Authenticator

                if (SelectedAuthenticator != null)
                {
                    if (SelectedAuthenticator.IsMfaAuthenticatorVisible)
                    {
                        // If all the other dialogs opened, then we should not change the visibility of the veiw token code button and it's dependencies
                        // Added this !IsPushNotificationProgress is to update the UI correctly when the dialog closed by any time out condition

                        if (!IsPushNotificationProgress && !SingletonToastNotificationManageInfo.Instance.IsNotificationScrollInProgress && !SingletonMfaPushNotifChoiceStatus.Instance.IsChoicePushNotifInProgress)
                        {
                            SelectedAuthenticator.FriendlyNameButtonVisibility = true;
                            SelectedAuthenticator.DoneEditButtonClickedVisibility = false;
                            SelectedAuthenticator.DeleteButtonVisibility = true;
                        }
                    }
                    else if (SelectedAuthenticator.IsSoftwareTokenVisible)
                    {
                        #region Soft Token Authenticator Selected
                        // Instantiating the policy instance and calling the method which returns the setting configured.
                        // This is called every time when a soft token model is selected
                        SoftwareTokenSettings policy = new SoftwareTokenSettings();
                        // The exclude setting is read first because the second
                        // SoftwareTokenSettings instance is built from it. Both policies are
                        // re-read on every soft token selection, so a GPO change takes effect at
                        // the next click without restarting.
                        SingletonGPOSettingData.Instance.IsExcludeDSTSettingsPolicy  = policy.GetExcludeDSTSettingsPolicy();
                        policy = null;

                        /* 
                        Building a new policy instance based on the exclude setting and fetching the policy values from it

                        IsDisableDeleteTokensEnabled - GPO Policy is used to disable the deletion of the software credential
                        IsSoftwareCredentialChangeFriendlyName - GPO Policy is used to disable/enable the Change Friendly Name of the Software Credential
                        */
                        SoftwareTokenSettings temporaryPolicy = new SoftwareTokenSettings(SingletonGPOSettingData.Instance.IsExcludeDSTSettingsPolicy);
                        SingletonGPOSettingData.Instance.IsDisableDeleteTokensEnabled = temporaryPolicy.IsDisableDeleteTokensEnabled();
                        SingletonGPOSettingData.Instance.IsSoftwareCredentialChangeFriendlyName = temporaryPolicy.IsSoftwareCredentialChangeFriendlyName();

                        // Evaluating the user configurable option of changing the Friendly name of a soft token. If it's disabled, friendly name of a soft token is made Read-only and can't be edited/changed by the user.   
                        if (SingletonGPOSettingData.Instance.IsSoftwareCredentialChangeFriendlyName == true)
                        {
                            SelectedAuthenticator.STFriendlyNameButtonVisibility = false;
                        }
                        else
                        {
                            SelectedAuthenticator.STFriendlyNameButtonVisibility = true;
                        }

                        // Evaluating the user configurable option to delete/remove the soft token account from the application. If it's disabled, soft token cannot be deleted/removed by the user. 
                        if (SingletonGPOSettingData.Instance.IsDisableDeleteTokensEnabled == true)
                        {
                            SelectedAuthenticator.STDeleteButtonVisibility = false;
                        }
                        else
                        {
                            SelectedAuthenticator.STDeleteButtonVisibility = true;
                        }

                        SelectedAuthenticator.STDoneEditButtonClickedVisibility = false;
                        #endregion
                    }
                    // Leaving an item clears its dialog-open flag. Re-selecting the same item
                    // keeps the flag.
                    if (_previousSelectedAuthenticator != null && !_previousSelectedAuthenticator.Equals(SelectedAuthenticator))
                    {
                        _previousSelectedAuthenticator.IsDialogOpened = false;
                    }
                    // The current selection is recorded so that the next selection change can
                    // reset this item to its non-edit state.
                    _previousSelectedAuthenticator = SelectedAuthenticator;

                    if (SelectedAuthenticator != null && AuthModelUnderDialogProcess != null)
                    {
                        // A dialog tied to a different credential is marked closed once the user
                        // selects something else.
                        if (!SelectedAuthenticator.Equals(AuthModelUnderDialogProcess))
                        {
                            AuthModelUnderDialogProcess.IsDialogOpened = false;
                        }
                    }
                }
                #endregion Updating Visiblity for the Newly Selected Authenticator

                if (SelectedAuthenticator != null)
                {
                    // DS100 and non-DS100 hardware tokens switch the page context to the DS100
                    // page. Every other credential type uses the credential page.
                    if (SelectedAuthenticator.IsDS100Token || SelectedAuthenticator.IsNonDS100Token)
                    {
                        SingletonAppLaunchInfo.Instance.CurrentPageContext = CurrentPageContext.Ds100Page;
                    }
                    else
                    {
                        SingletonAppLaunchInfo.Instance.CurrentPageContext = CurrentPageContext.CredentialPage;
                    }
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Method to disable the PIN protection at any circumstance which is required
        /// </summary>
        private void RemoveOtpProtectionFromSDK()
        {
            try
            {
                // Null is passed straight through. Any failure is swallowed, so this can be called
                // whether or not protection exists.
                MfaAuthenticator.RemoveOtpAuthPinProtection(null);
            }
            catch (Exception)
            { }
        }

        #endregion UI Methods

        #region Event Handlers

        /// <summary>
        /// The on event on the click of viewtokencode button
        /// </summary>
        /// <param name="obj"></param>
        private void OnViewTokenCodeClick(object obj)
        {
            using (PrivoDorLogContext log = new PrivoDorLogContext(_logger, this.GetType()))
            {
                try
                {

                    // A fresh database handle is opened on every click. The finally block always
                    // disposes and clears it, including on the early returns and on failure.
                    _ixbeTraClientID = new SecurIDAccessClientDb();
                    _ixbeTraClientID.Initialize();
                    DbUpdatePolicyModel policy = _ixbeTraClientID.GetLastPolicyUpdate();
                    // The minimum PIN length comes from the most recently stored policy update
                    // before any PIN dialog is shown.
                    MinimumPinLength = policy.MinPinLength;
                    LoadPinManagement();
                    if (MfaAuthenticator.IsOtpAuthPinProtectionConfigured())
                    {
                        //Get values of creating or changing pin 
                        DbPinManagementModel dbpinmanagement = _ixbeTraClientID.GetDbPinManagementModel();
                        PinSettings pinSettings = new PinSettings();
                        // When the PIN is locked, no PIN dialog is opened.
                        if (CheckPinLocked(pinSettings, dbpinmanagement))
                        {
                            return;
                        }

                        // Check instance for pin management has already been stored earlier if value is enabled display that dialog first 
                        if (dbpinmanagement.ChangePinRequired)
                        {
                            PinManagementModel.CreateConfirmPinTag = Resources.EnterConfirmNewPinPlaceholder;
                            PinManagementModel.IsChangePinDialogVisible = true;
                            // The credential list stays disabled while a PIN dialog is shown.
                            IsMfaAuthenticatorViewEnabled = false;
                        }
                        else
                        {
                            PinManagementModel.IsEnterPinDialogVisible = true;
                            IsMfaAuthenticatorViewEnabled = false;
                        }
                        return;
                    }
                    else
                    {
                        // If no PIN protection is configured, the user must create a PIN before
                        // any code is displayed.
                        PinManagementModel.CreateConfirmPinTag = Resources.EnterConfirmPinPlaceholder;
                        PinManagementModel.IsCreatePinDialogVisible = true;
                        IsMfaAuthenticatorViewEnabled = false;
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // Ignoring exception to avoid app crash                                    
                    log.LogError("Application caught exception: ", ex.Message);
                    log.LogError("Application caught exception: ", ex.StackTrace);
                    return;
                }
                finally
                {
                    _ixbeTraClientID?.Dispose();
                    _ixbeTraClientID = null;
                }
            }
        }

        /// <summary>
        /// To Close the Dialog And Refresh the token Code
        /// </summary>
        private void ClearDialogandRestoreRefreshButton()
        {
            IsDialogWithNoActionVisible = false;

            DialogTitle = string.Empty;

            DialogContent = string.Empty;

            DialogSecondaryContent = string.Empty;

            // The refresh control is shown again once the dialog text has been cleared.
            ClickToRefreshVisibile = true;
        }


        /// <summary>
        /// To Remove the Editables if the used changed the navigation view
        /// </summary>
        /// <param name="obj"></param>
        private void RemoveEditables(object obj)
        {
        }

            #endregion Event Handlers

        #region SDK Methods

        /// <summary>
        /// Getting the Authenticators for the userId and authChallenge object as out parameter
        /// </summary>
        /// <param name="nm">The message.</param>
        /// <param name="mfaAuth">The mfa authentication.</param>
        /// <param name="authChallange">The authentication challenge.</param>
        private void GetAuthObjects(Notification nm, ref MfaAuthenticator mfaAuth, ref AuthChallenge authChallange)
        {
            using (_ = new PrivoDorLogContext(_logger, this.GetType()))
            {
                try
                {
                    // If the lookup or the AuthChallenge construction throws, the exception is
                    // swallowed. Whatever had already been assigned to the ref arguments before
                    // the failure stays as it is.
                    mfaAuth = MfaSecurIDService.GetAuthenticatorByUserId(nm.UserId);
                    var storednm = new StoredNotification()
                    {
                        UserId = nm.UserId,
                        AppName = nm.AppName,
                        ConfirmCode = nm.ConfirmCode,
                        ConfirmCodeMethod = nm.ConfirmMethod,
                        ConfirmCodes = nm.ConfirmCodes,
                        Factor = nm.Factor,
                        RefId = nm.RefID,
                        SdkId = nm.SdkId,
                        TenantId = nm.Tenant,
                        Token = nm.Token
                    };
                    authChallange = new AuthChallenge(storednm);
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion SDK Methods


        #region Overridden Methods

        /// <summary>
        /// Opens up the reading file folder with all the soft token files which can be added based on the configuration
        /// </summary>
        public override async void ViewAppearing()
        {
            using (_ = new PrivoDorLogContext(_logger, this.GetType()))
            {
                base.ViewAppearing();

                LoadAllCommandsAtStart();
                LoadAllStringsAtStart();

                /* Check for a push notification*/
                CheckAndLoadNotificationsIfAny(); // no await as waiting for the dialog to close in the method itself

                /* Check for the previous Desktop Migration, Initializations FIPS, etc and adding soft tokens already in the folder*/
                if (_sdtidFileCount > 0)
                {
                    _isTokenImportStillProcessing = true;
                }

                // The launch import runs only on the first instance of the app. It also requires
                // that the app was opened from outside the Start menu, from the user's page, or by
                // a token link.
                if (!SingletonAppLaunchInfo.Instance.IsAppAlreadyRunning)
                {
                    if (SingletonAppLaunchInfo.Instance.IsNotAppLaunchedFromStartMenu || SingletonAppLaunchInfo.Instance.IsAppOpenedFromMyPage || _isSoftwareTokenImportIsFromLinkOrMyPage)

                    {
                        #region Launch Activation Code Import handling
                        // Fording the software token import or sid based credential import on the launch, 
                        // when the native app registration is invoked while the app is already running, this method in the below if condition will be ignored.
                        if (!_isNotificationStillProcessing 
                            && !_isTokenImportStillProcessing
                            && !IsSuccessDialogVisible
                            && !IsDialogServiceWithActionVisible
                            && !IsDialogWithNoActionVisible 
                            && !_isUserSIDBasedImportIsInProgress)
                        {
                            CheckIsImportFromDefaultOrGpoOrMigrationNeeded();
                        }
                        #endregion
                    }
                }
            }
        }

        /// <summary>
        /// Method to start time to refersh the token codes after every 60 seconds interval
        /// </summary>
        private void StartUniversalAppTimer()
        {
            // Any running timer is stopped first. Otherwise a second call would leave two timers
            // decrementing counter, and the countdown would run at double speed.
            StopUniversalAppTimer();

            UniversalTimer = new System.Timers.Timer();

            //Allow the timer to start after the ViewAppearing is called
            UniversalTimer.AutoReset = true;

            //To start across the application after every one second - 1000 milliseconds in order to update every token timer out of 60 seconds
            UniversalTimer.Interval = 1000;

            // The handler is attached once per new timer instance. StopUniversalAppTimer detaches
            // it, so repeated start/stop pairs never stack handlers.
            UniversalTimer.Elapsed += UniversalTimer_Elapsed;

            //Start the timer which should be raised every 1000 milliseconds
            UniversalTimer.Enabled = true;
            UniversalTimer.Start();
        }

        /// <summary>
        /// Method that runs with the timer and performs the Refresh Operation every one second across the application
        /// </summary>
        /// <param name="sender">Universal timer object</param>
        /// <param name="e">Elapsed event arguments object</param>
        private void UniversalTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // This is a shared countdown that every token view reads through
            // SingletonTimerSyncData. The value is published before it is decremented, so readers
            // only ever see 60 down to 1, never 0. For example, when counter is 1, the tick
            // publishes 1 and leaves 0. The next tick resets counter to 60 and publishes 60.
            if (counter <= 0)
            {
                counter = 60;
            }
            SingletonTimerSyncData.Instance.CurrentRemainingSeconds = counter; 
            counter--;
        }

        /// <summary>
        /// Method to stop timer that does refresh of the token code
        /// </summary>
        private void StopUniversalAppTimer()
        {
            try
            {
                if (UniversalTimer != null)
                {
                    // The handler is detached before stopping. Elapsed can still be raised on a
                    // pool thread after Stop, and once detached it no longer reaches this view
                    // model.
                    UniversalTimer.Elapsed -= UniversalTimer_Elapsed;
                    UniversalTimer.Stop();
                    UniversalTimer.Close();
                    UniversalTimer = null;
                    UniversalTimer.DisposeIfDisposable();
                }
            }
            catch (Exception)
            {
                // Ignoring exception to avoid app crash
            }

        }

        /// <summary>
        /// Method to check according to the policy if the GPO credentials are already present or when are the created is expired, proceed with the logic
        /// </summary>
        private void CheckIsImportFromDefaultOrGpoOrMigrationNeeded()
        {
            try
            {

                // The flag is cleared so that a later ViewAppearing on the same launch does not
                // trigger the launch import a second time.
                SingletonAppLaunchInfo.Instance.IsNotAppLaunchedFromStartMenu = false;

                // This releases any code waiting on the step-up dialog event, so a pending wait
                // does not block the import that follows.
                StepUpEvent.StepUpCompletedEventForDialog.Set();

                //Storing the default and gpo location software tokens in the list to keep importing them on every app launch
                SDTIDFiles = GetSDTIDfilesFromDefaultLocation().ToList();
                // The count is kept so that ViewAppearing can mark a token import as still in
                // progress. While it is greater than zero, the file import is chosen ahead of
                // CTKIP and migration.
                _sdtidFileCount = SDTIDFiles.Count;

                // Based on the configuration in the GPO, the credential show navigate the user to the page which contains the option to import the credentials from user SID                
                UserSIDForActivationCodeModel userSidActivationCodeData = MfaSecurIDService.CheckUserSIDImportNeedsToBePerformed();

                if (_sdtidFileCount > 0)
                {
                    // In this we need not show the header as we need to set the Native App Header
                    IsDialogWithNoHeaderVisible = false;

                    // Instantly Importing the tokens - SDTID tokens from GPO.
                    // In this we are making it non-async and running the method using task run fire and forget, so that the actual ui update method will not be blocked.and the ui thread will run properly.
                    Application.Current.Dispatcher.InvokeAsync(() => { Task.Run(async () => await AddFileBasedSoftwareTokenOnTheLaunchOfApplication()); });
                }
                else
                {
                    if (userSidActivationCodeData.ListOfSoftwareTokens != null)
                    {
                        // User SID (CTKIP) import is considered only when there are no software
                        // tokens or the existing ones are expired. Otherwise control falls through
                        // to the desktop token migration.
                        if (userSidActivationCodeData.ListOfSoftwareTokens.Count <= 0 || !userSidActivationCodeData.IsSoftwareCredentialsAreNotExpired)
                        {
                            // While importing a credential to get the optimal performance, we call the soft token credential first. 
                            // If that's not applicable then move to User SID based credential
                            if (userSidActivationCodeData.IsCtkipUrlIsValid && userSidActivationCodeData.IsUserSIDAsActivationCodeEnabled && !_isUserSIDBasedImportIsInProgress)
                            {
                                ShowProgress = true;

                                // In this we need not show the header as we need to set the Native App Header
                                IsDialogWithNoHeaderVisible = false;

                                Application.Current.Dispatcher.InvokeAsync(() =>
                                {
                                    Task.Run(async () => await AddCTKIPBasedCredentialOnLaunch(userSidActivationCodeData.CtkipUrl));
                                });

                                // Returning here means DST migration is not started on this launch
                                // once a CTKIP import has been queued.
                                return;
                            }
                        }
                    }
                    // Migration runs only when there were no SDTID files and the CTKIP path was
                    // not taken. At most one of the three launch imports is queued per call.
                    Application.Current.Dispatcher.InvokeAsync(() => { Task.Run(async () => await PerformDSTMigration()); });
                }
            }
            catch (Exception)
            {
                // any Exception will be silent till this
            }
        }
        #endregion Method Overrides

        #region Overlay Dialogs visibilities

        /// <summary>
        /// Release the ViewModel level events, commands and resources when the view disappears
        /// </summary>
        public override void ViewDisappearing()
        {
            using (PrivoDorLogContext log = new PrivoDorLogContext(_logger, this.GetType()))
            {
                base.ViewDisappearing();

                RemoveRefToAllCommands();

                RemoveRefToAllStrings();

                try
                {
                    /* Pending notifications are stored in to the database before leaving the page*/
                    if (_PendingSeconds > 0 && AuthChallangeParameter != null)
                    {
                        // The seconds left on an unanswered notification are saved against its
                        // RefId so that the countdown can resume later instead of restarting.
                        _notificationService.UpdateSecondsRemainingRefId(AuthChallangeParameter.AuthChallenge.RefId, _PendingSeconds);

                        /* Unsubscribing the Token Timer Refresh of the Toast Timer*/
                        if (notificationTimer != null)
                        {
                            notificationTimer.Elapsed -= PushNotification_Timer;
                            notificationTimer.Stop();
                            notificationTimer = null;
                        }
                    }

                    // UI code that invokes the step up dialog will be released for step up dialog
                    StepUpEvent.StepUpCompletedEventForDialog.Set();

                    AuthModelUnderDialogProcess = null;

                    // Dispose any disposable value
                    _listOfAuthenticators.DisposeIfDisposable();

                    _storageService.DisposeIfDisposable();

                    SelectedAuthenticator.DisposeIfDisposable();

                    // The collection is emptied before it is disposed and nulled below, so bound
                    // views drop their items.
                    MfaAuthenticators.Clear();
                    MfaAuthenticators.DisposeIfDisposable();

                    // Drag and Drop
                    SelectionChangedCommand?.DisposeIfDisposable();
                    UnselectedCommand?.DisposeIfDisposable();


                    // Close Animation Dialogs Commands
                    CloseDialogCommand?.DisposeIfDisposable();

                    // Syncing with the server
                    GetNotificationfromserverCommand?.DisposeIfDisposable();

                    // Software Token Dialog options
                    SettingsDialogCommand?.DisposeIfDisposable();

                    // Dissmiss the Dialog with No Action Command
                    CancelButtonCommand?.DisposeIfDisposable();

                    _notificationService.DisposeIfDisposable();
                    _listOfUniqueIdsForKeys.DisposeIfDisposable();
                    mvxNavigationService.DisposeIfDisposable();
                    _mfaSecurIdService.DisposeIfDisposable();
                    _storageService.DisposeIfDisposable();

                    #region Unsubscibing all the Messages Objects which are being initialized in the bind UI Events method
                    // Each subscription token is unsubscribed, disposed and nulled, so the
                    // messenger stops delivering messages to this disposed page.
                    _messenger.Unsubscribe<DeviceRemovedMessage>(_messangerToken);
                    _messangerToken?.Dispose();
                    _messangerToken = null;

                    _messenger.Unsubscribe<GPOConfigurationChangedMessage>(_gpoConfigurationChangedToken);
                    _gpoConfigurationChangedToken?.Dispose();
                    _gpoConfigurationChangedToken = null;

                    _messenger.Unsubscribe<CancelNotificationMessage>(_windowClosingToken);
                    _windowClosingToken?.Dispose();
                    _windowClosingToken = null;

                    _messenger.Unsubscribe<ShowProgressBarMessage>(_showProgressBarToken);
                    _showProgressBarToken?.Dispose();
                    _showProgressBarToken = null;

                    _messenger.Unsubscribe<DevicePasswordMessage>(_devicePwdPromptToken);
                    _devicePwdPromptToken?.Dispose();
                    _devicePwdPromptToken = null;

                    _messenger.Unsubscribe<DevicePasswordTokenMessage>(_devicePwdSuccessToken);
                    _devicePwdSuccessToken?.Dispose();
                    _devicePwdSuccessToken = null;

                    _messenger.Unsubscribe<CancelEnterDevicePasswordMessage>(_devicePwdCancelToken);
                    _devicePwdCancelToken?.Dispose();
                    _devicePwdCancelToken = null;

                    _messenger.Unsubscribe<AuthenticatorInfoMessage>(_infoBtnClickedToken);
                    _infoBtnClickedToken?.Dispose();
                    _infoBtnClickedToken = null;

                    _messenger.Unsubscribe<Ds100FirmwareUpgradeInProcessMessage>(_ds100UpgradeToken);
                    _ds100UpgradeToken?.Dispose();
                    _ds100UpgradeToken = null;

                    _messenger.Unsubscribe<HeightNeedsToBeAdjustedMessage>(_heightNeedsToBeAdjustedToken);
                    _heightNeedsToBeAdjustedToken?.Dispose();
                    _heightNeedsToBeAdjustedToken = null;


                    _messenger?.DisposeIfDisposable();
                    // Purging happens only after the explicit unsubscriptions. The field is then
                    // nulled, so any later use of the messenger from this page fails.
                    _messenger.RequestPurgeAll();
                    _messenger = null;
                    #endregion Subscription

                    #region Nullifying all the Objects which are being initialized in the Initialization Method
                    // Nulling all the objects that initialized
                    if (MfaAuthenticators != null)
                    {
                        MfaAuthenticators = null;
                    }
                    #endregion Nullifying

                    // Every timer is stopped after the messenger teardown, so no tick keeps this
                    // view model alive.
                    StopUniversalAppTimer();
                    StopScrollTimer();
                    StopTimerForShowTokencode();
                    StopTimerForRefreshOfDs100();
                    StopResetTimer();
                }
                catch (Exception ex)
                {                    
                    log.LogError("Caught exception " + ex.StackTrace);
                }

                // calling dispose method for clearing all the class variable
                Dispose();

                // Garbage collect at the end of the page
                GC.Collect();
            }

            // The logger is released only after the log context that uses it has been disposed.
            _logger?.DisposeIfDisposable();
        }

        #endregion Implementation Methods

        public async override Task Initialize()
        {
            using (PrivoDorLogContext log = new PrivoDorLogContext(_logger, this.GetType()))
            {
                await base.Initialize();

                try
                {
                    // load authenticators
                    LoadAuthenticators(false, false);
                    LoadPinManagement();
                }
                catch (Exception ex)
                {
                    log.LogError(" Caught Exception " + ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Default Prepare Method. Not Used in this case
        /// </summary>
        public async override void Prepare()
        {

        }
        /// <summary>
        /// Overridden Prepare Method
        /// </summary>
        /// <param name="baseParam">Base MFA Authentication ViewModel Parameter</param>
        public async override void Prepare(BaseMfaAuthViewModelParam baseParam)
        {
            using (PrivoDorLogContext log = new PrivoDorLogContext(_logger, this.GetType()))
            {
                try
                {
                    // Adding new if else condition for the case of dialog navigation. Because now message is either set statically or dynamically
                    if (baseParam is DialogNavigateParameter)
                    {
                        DialogNavigateParameter dialogNavigationParameter = baseParam as DialogNavigateParameter;

                        // If the Native App Registration parameter is passed then you check for the target platform and launch the import credentials for the soft tokens based on security context.
                        if (dialogNavigationParameter.ImportCredentialsOnLaunchConfigurationsModel != null)
                        {
                            importCredentialsOnLaunchConfigurationsModel = dialogNavigationParameter.ImportCredentialsOnLaunchConfigurationsModel;

                            if (importCredentialsOnLaunchConfigurationsModel.IsRegistrationInvokedWhenAppIsRunning == false)
                            {
                                if (importCredentialsOnLaunchConfigurationsModel.IsSoftTokenImportFromCustomProtocol == true)
                                {
                                    _isSoftwareTokenImportIsFromLinkOrMyPage = true;
                                }
                            }

                        }
                        if (dialogNavigationParameter.IsMaximumCredentialsReachedtoMigrateCredentials)
                        {
                            // The max-credentials dialog text is set only once per page. Later
                            // navigations with the same flag are ignored.
                            if (!IsMaxSoftwareCredentialReachedDuringMigration)
                            {
                                UpdateCredentialList(dialogNavigationParameter.DesktopSoftwareTokenMigrationResult);
                                // An "already migrated" status gets a separate failure message
                                // that includes the product version. Any other status gets the
                                // max-credentials message.
                                if (dialogNavigationParameter.DesktopSoftwareTokenMigrationResult.MigrationStatus == DesktopSoftwareTokenMigrationStatus.MyFiles_AlreadyMigrated)
                                {
                                    IsNoCredentialsMigratedView = true;
                                    MaxSoftwareCredentialReachedInforPartA = string.Format(Resources.MigrationFailedErrorMessage1, SingletonAppLaunchInfo.Instance.VersionOfTheProduct);
                                    MaxSoftwareCredentialReachedHeading = Resources.MigrationFailedHeaderText;
                                    MaxSoftwareCredentialReachedNoCredMigrated = Resources.MigrationFailedErrorMessage2;
                                }
                                else
                                {
                                    IsNoCredentialsMigratedView = false;
                                    MaxSoftwareCredentialReachedInforPartA = string.Format(Resources.MigrationMaxCredReachedError, SingletonAppLaunchInfo.Instance.VersionOfTheProduct);
                                    MaxSoftwareCredentialReachedNoCredMigrated = string.Empty;
                                    MaxSoftwareCredentialReachedHeading = Resources.MigrationFailedHeading;
                                }
                                IsMaxSoftwareCredentialReachedDuringMigration = true;

                                // This will prevent the migration process from being triggered every time the software token list is updated
                                _isDSTMigrationCompleted = true;
                            }
                        }
                        else
                        {
                            if (dialogNavigationParameter.IsMfaApproveTimeout)
                            {
                                // The flag is cleared first, and the parameter below then sets the
                                // no-header state to true through UpdateDialogText.
                                IsDialogWithNoHeaderVisible = false;
                                DialogNavigateParameter pushNotificationCompleted = new DialogNavigateParameter()
                                {
                                    Title = string.Empty,
                                    Message = Resources.Push_Notification_Timeout,
                                    IsDialogWithNoHeaderVisible = true,
                                };
                                UpdateDialogText(pushNotificationCompleted);
                            }
                            else if (dialogNavigationParameter.IsResetErrorOccurred)
                            {
                                DisplayResetErrorDialog();
                            }
                            else
                            {
                                // Using else condition when IsMfaApproveTimeout is false and when the app launch method doesn't invoke the UpdateDialogText methid and 
                                // it doesn't invoke ResetTimer as we are doing that when completing the push notification processing
                                if (dialogNavigationParameter.IsDSTMigrationCompleted)
                                {
                                    // The completion flag is recorded before the dialog text is
                                    // updated, so that later list updates do not restart
                                    // migration.
                                    _isDSTMigrationCompleted = true;
                                }
                                UpdateDialogText(dialogNavigationParameter);
                                // Opened for a credential just added: its card is selected once
                                // the cards are loaded.
                                if (dialogNavigationParameter.SetSelectedItem)
                                {
                                    _checkForNewCred = true;
                                }
                            }
                        }
                    }

                    else if (baseParam is DSTMigrationPasswordNavigateParameter)
                    {
                        DSTMigrationPasswordNavigateParameter dstMigrationPasswordNavigateParameter = baseParam as DSTMigrationPasswordNavigateParameter;

                        // Will be executing this logic during the launch of the application
                        if (dstMigrationPasswordNavigateParameter.IsSIDAuthDevicePasswordRequired)
                        {
                            log.LogInfo("Prompting for device password");
                            // The device password model is created only when needed and reused on
                            // later prompts.
                            if (EnterDevicePasswordModel == null)
                            {
                                EnterDevicePasswordModel = new EnterDevicePasswordModel();
                            }
                            // The credential list is disabled while the migration password dialog
                            // is open.
                            IsMfaAuthenticatorViewEnabled = false;
                            EnterDevicePasswordModel.IsMigrationSecuridAuthPasswordDialogVisible = true;
                            EnterDevicePasswordModel.DevicePasswordConfigState = DevicePasswordConfigState.DSTMigrationInProgress;

                        }
                        else if (dstMigrationPasswordNavigateParameter.IsDSTMigrationRequiredPassword)
                        {
                            IsMfaAuthenticatorViewEnabled = false;
                            _isDSTMigrationRequirePassword = true;

                            PasswordManagementModel = new PasswordManagementModel()
                            {
                                IsMigrationDesktopTokenPasswordDialogVisible = true,
                                IsCtfImport = false,
                                DesktopPassword = StringUtils.StringToSecureString(string.Empty),
                                MigrationDesktopTokenPasswordSubmitButtonCommand = new MvxCommand(OnDSTDevicePasswordSubmitted),
                                CancelMigrationDesktopTokenButtonCommand = new MvxCommand(OnDSTDevicePasswordCancelled),
                                EnterPressedDuringDesktopPasswordSubmitCommand = new MvxCommand(CheckAndCallPasswordSubmit),
                            };
                        }
                    }

                    else if (baseParam is AddAccountNavigateParameter)
                    {
                        AddAccountNavigateParameter addAccountNavigateParameter = baseParam as AddAccountNavigateParameter;

                        // Without launch import settings, this navigation does nothing.
                        if (addAccountNavigateParameter.ImportCredentialsOnLaunchConfigurationsModel == null)
                        {
                            return;
                        }

                        importCredentialsOnLaunchConfigurationsModel = addAccountNavigateParameter.ImportCredentialsOnLaunchConfigurationsModel;

                        if (importCredentialsOnLaunchConfigurationsModel != null && importCredentialsOnLaunchConfigurationsModel.IsSoftwareTokenFileBasedImport)
                        {
                            // The import is marked as in progress before it starts, so
                            // ViewAppearing does not queue a second launch import at the same
                            // time.
                            _isTokenImportStillProcessing = true;

                            /*When the application launched from the control panel and the soft tokens needs to be imported into the current application from the windows open with ( :) )*/
                            SDTIDFiles = new List<string>();
                            SDTIDFiles = importCredentialsOnLaunchConfigurationsModel.SdtidFiles;
                            _sdtidFileCount = importCredentialsOnLaunchConfigurationsModel.SdtidFiles.Count;
                            log.LogInfo($"Tokens count to be imported are {_sdtidFileCount}");
                            // Unlike the launch path, this import is awaited, so Prepare continues
                            // only after it finishes or throws.
                            await AddFileBasedSoftwareTokenOnTheLaunchOfApplication();
                        }
                        else if (importCredentialsOnLaunchConfigurationsModel != null && importCredentialsOnLaunchConfigurationsModel.IsUserSIDBasedCredentialsImport && !_isUserSIDBasedImportIsInProgress)
                        {
                            // The flag is set before the await, so a repeated navigation during
                            // the import is rejected by the check above.
                            _isUserSIDBasedImportIsInProgress = true;

                            await AddCTKIPBasedCredentialOnLaunch(importCredentialsOnLaunchConfigurationsModel.CTKIPURL);
                        }
                     
                    }

                    // For Respond To Auth Challenge View Model Parameter
                    else if (baseParam is RespondToAuthChallengeViewModelParameter)
                    {
                        AuthChallangeParameter = baseParam as RespondToAuthChallengeViewModelParameter;
                    }                    
                }
                catch (Exception ex)
                {
                    log.LogError("Exception " + ex.StackTrace);
                }
            }

        }
        #region Private methods
        private void UpdateMaxHeightOfAuthenticators(HeightNeedsToBeAdjustedMessage message)
        {
            foreach (var eachauthenticator in MfaAuthenticators)
            {
                // Each credential's scroll area is capped at 100 below the window height. For
                // example, a window height of 700 gives a scroll maximum of 600.
                eachauthenticator.MaxHeightOfIndividualScroll = message.HeightOfTheWindow - 100;
            }
        }
        #endregion
    }
}
