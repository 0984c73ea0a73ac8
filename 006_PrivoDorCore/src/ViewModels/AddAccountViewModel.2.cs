/*
 * Drives the add-account page: it exposes bindable state and commands for entering a registration
 * code, e-mail and account name, and for importing a token file. The constructor builds the dialog
 * and DS-100 models and subscribes to GPO change messages. Prepare then picks a flow from the
 * navigation parameter, and OnViewLoaded fills labels and may seed RegCode from the GPO CT-KIP
 * URL. Field edits go through the Update and Validate methods, which feed
 * CheckIfSubmitBtnBeEnabled; its IsSubmitBtnEnabled result gates both the button and the Enter
 * key. ViewAppearing rebuilds strings and commands, and ViewDisappearing releases them and
 * disposes the view model, so each appearance starts from fresh bindings.
 */
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using GongSolutions.Wpf.DragDrop;
using Microsoft.Win32;
using PrivoDor.Core.Events;
using PrivoDor.Core.Lang;
using PrivoDor.Core.Models;
using PrivoDor.Core.Services;
using PrivoDor.Core.Singleton_Instances;
using PrivoDor.Logging;
using PrivoDor.Storage;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using EVREREN.SecurID;
using System.Security.Principal;
using Windows.Foundation.Collections;
using System.Security.Cryptography;
using Windows.Security.ExchangeActiveSyncProvisioning;

namespace PrivoDor.Core.ViewModels
{
    public partial class AddAccountViewModel : BaseViewModel<MfaAuthenticatorModel>, IDataErrorInfo, IDropTarget, IDisposable
    {
        #region private member variables and Properties

        /// <summary>
        /// Resolved from the IoC container when the object is created, apart from the injected
        /// _localMessenger; this instance publishes the tile-selection message in ViewAppearing and
        /// is purged in ViewDisappearing.
        /// </summary>
        private readonly IMvxMessenger _messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();

        private string _serverHostName = string.Empty;
        private List<Authenticator> _listOfAuthenticators = new List<Authenticator>();
        private string _filepath = string.Empty;
        /// <summary>
        /// Built from the factory rather than taken from the constructor's logger argument; every
        /// method here except the constructor logs through this instance.
        /// </summary>
        private IPrivoDorLogger _logger = new PrivoDorLoggerFactory().GetLogger();

        private string OtpSeedValue = string.Empty;
        private string OtpSeedSecret = string.Empty;

        /// <summary>
        /// Filled by Prepare in the CT-KIP-without-activation-code flow, with the same URL that is
        /// copied into RegCode there.
        /// </summary>
        private string _ctkipUrlWithoutAc = string.Empty;

        /// <summary>
        /// These flags start true, so the file-chooser, drag-drop and enter-details parts are
        /// enabled and visible until some other code clears them.
        /// </summary>
        bool _isChooseFileBtnEnabled = true;
        bool _enableDragDropFiles = true;
        bool _isEnterDetailsViewVisible = true;
        bool _enterDetailsChecked = true;
        private bool _isAddAccountViewControlsEnabled = true;
        private bool _isAddAccountIntialDisplay = true;

        /// <summary>
        /// Holds the activation code passed in through Prepare when the page is reopened for a
        /// CT-KIP URL that has no activation code.
        /// </summary>
        private string _activationCodeEnteredByUser = string.Empty;

        /// <summary>
        /// Every setter in this region raises PropertyChanged unconditionally, even when the new
        /// value equals the old one; BringImportSubmitBtnToFocus depends on that.
        /// </summary>
        public bool IsAddAccountViewControlsEnabled
        {
            get { return _isAddAccountViewControlsEnabled; }
            set
            {
                _isAddAccountViewControlsEnabled = value;
                RaisePropertyChanged(() => IsAddAccountViewControlsEnabled);
            }
        }

        public IMvxCommand EnterPressedByUserDuringAddCred
        {
            get => _enterPressedByUserDuringAddCred;
            set
            {
                _enterPressedByUserDuringAddCred = value;
                RaisePropertyChanged(() => EnterPressedByUserDuringAddCred);
            }
        }

        public string FailureMessageIcon
        {
            get { return _failureMessageIcon; }
            set { _failureMessageIcon = value; RaisePropertyChanged(() => FailureMessageIcon); }
        }

        public string CloseMessageIcon
        {
            get { return _closeMessageIcon; }
            set { _closeMessageIcon = value; RaisePropertyChanged(() => CloseMessageIcon); }
        }

        public IMvxCommand CloseErrorMessageBtnCommand
        {
            get => _closeErrorMessageBtnCommand;
            set
            {
                _closeErrorMessageBtnCommand = value;
                RaisePropertyChanged(() => CloseErrorMessageBtnCommand);
            }
        }

        public bool IsCtkipUrlError
        {
            get => _isCtkipUrlError;
            set
            {
                _isCtkipUrlError = value;
                RaisePropertyChanged(() => IsCtkipUrlError);
            }
        }
        public bool IsCasOtpCredLimitReachedDialogVisible
        {
            get => _isCasOtpCredLimitReachedDialogVisible;
            set
            {
                _isCasOtpCredLimitReachedDialogVisible = value;
                RaisePropertyChanged(() => IsCasOtpCredLimitReachedDialogVisible);
            }
        }

        public string CtkipUrlError1
        {
            get => _ctkipUrlError1;
            set
            {
                _ctkipUrlError1 = value;
                RaisePropertyChanged(() => CtkipUrlError1);
            }
        }
        public string CtkipUrlError2
        {
            get => _ctkipUrlError2;
            set
            {
                _ctkipUrlError2 = value;
                RaisePropertyChanged(() => CtkipUrlError2);
            }
        }

        /// <summary>
        /// Used as a pulse rather than a steady state: BringImportSubmitBtnToFocus sets it true and
        /// then false, so it normally reads false between calls.
        /// </summary>
        public bool ImportTokenBtnFocus
        {
            get => _importTokenBtnFocus;
            set
            {
                _importTokenBtnFocus = value;
                RaisePropertyChanged(() => ImportTokenBtnFocus);
            }
        }

        public bool IsSubmitBtnInFocus
        {
            get => _isSubmitBtnInFocus;
            set
            {
                _isSubmitBtnInFocus = value;
                RaisePropertyChanged(() => IsSubmitBtnInFocus);
            }
        }
    
        public bool IsAddAccountIntialDisplay
        {
            get { return _isAddAccountIntialDisplay; }
            set { _isAddAccountIntialDisplay = value; RaisePropertyChanged(() => IsAddAccountIntialDisplay); }
        }

        public bool IsAcceptServerCertDialogVisible
        {
            get { return _isAcceptServerCertDialogVisible; }
            set
            {
                _isAcceptServerCertDialogVisible = value; RaisePropertyChanged(() => IsAcceptServerCertDialogVisible);
            }
        }
        public string AcceptServerCertDialogServerName
        {
            get { return _acceptServerCertDialogServerName; }
            set
            {
                _acceptServerCertDialogServerName = value;
                RaisePropertyChanged(() => AcceptServerCertDialogServerName);
            }
        }
        public IMvxCommand CloseAcceptServerCertDialogCommand
        {
            get => _closeAcceptServerCertDialogCommand;
            set
            {
                _closeAcceptServerCertDialogCommand = value;
                RaisePropertyChanged(() => CloseAcceptServerCertDialogCommand);
            }
        }

        public IMvxCommand AcceptServerCertCommand
        {
            get => _acceptServerCertCommand;
            set
            {
                _acceptServerCertCommand = value;
                RaisePropertyChanged(() => AcceptServerCertCommand);
            }
        }

        public string AcceptServerCertDialogTitle
        {
            get => _acceptServerCertDialogTitle;
            set
            {
                _acceptServerCertDialogTitle = value;
                RaisePropertyChanged(() => AcceptServerCertDialogTitle);
            }
        }
        public string AcceptServerCertDialogServerLabel
        {
            get => _acceptServerCertDialogServerLabel;
            set
            {
                _acceptServerCertDialogServerLabel = value;
                RaisePropertyChanged(() => AcceptServerCertDialogServerLabel);
            }
        }
        public string AcceptServerCertDialogContent
        {
            get => _acceptServerCertDialogContent;
            set
            {
                _acceptServerCertDialogContent = value;
                RaisePropertyChanged(() => AcceptServerCertDialogContent);
            }
        }

        public string AcceptServerCertDialogCancelBtnText
        {
            get => _acceptServerCertDialogCancelBtnText;
            set
            {
                _acceptServerCertDialogCancelBtnText = value;
                RaisePropertyChanged(() => AcceptServerCertDialogCancelBtnText);
            }
        }

        public string AcceptServerCertDialogBtnText
        {
            get => _acceptServerCertDialogBtnText;
            set
            {
                _acceptServerCertDialogBtnText = value;
                RaisePropertyChanged(() => AcceptServerCertDialogBtnText);
            }
        }
        #endregion
        #region constructor

        /// <summary>
        /// Runs before Prepare and OnViewLoaded, so the models, services and GPO flag set here are
        /// ready when those methods start.
        /// </summary>
        public AddAccountViewModel(IMvxNavigationService navigationService, IMfaSecurIDService mfaSecurIDService, IStorageService storageService, IMvxMessenger messenger, INotificationService ns, IPrivoDorLogger logger) : base(navigationService, mfaSecurIDService, storageService)
        {
            using (PrivoDorLogContext logContext = new PrivoDorLogContext(logger, GetType()))
            {
                Ds100AuthenticatorModel = new Ds100AuthenticatorModel();
                ElevatedPrevilegesModel = new ElevatedPrevilegesModel();
                ErrorDuringFidoOrDs100ManagementModel = new ErrorDuringFidoOrDs100ManagementModel();

                // Records the enter-details page as the current page context in the app-wide
                // launch singleton as soon as the view model exists.
                SingletonAppLaunchInfo.Instance.CurrentPageContext = CurrentPageContext.AddCredentialEnterDetailsPage;

                _NotificationService = ns;
                mvxNavigationService = navigationService;
                _localMessenger = messenger;
                mfaSecurID = mfaSecurIDService;
                _storageService = storageService;
                // Cached copy of the GPO setting; OnGPOConfigurationChangedMessage refreshes it
                // whenever policy changes.
                _isOnlyOneSoftwareTokenImportAllowed = SingletonGPOSettingData.Instance.IsAllowOnlyOneSoftwareCredentialGPOEnabled;

                // The token is kept in a field because MvvmCross holds subscribers weakly by
                // default, and dropping the token would end the subscription.
                _gpoConfigurationChangedToken = _localMessenger.Subscribe<GPOConfigurationChangedMessage>(OnGPOConfigurationChangedMessage);

                PasswordManagementModel = new PasswordManagementModel();
                PasswordManagementModel.IsEnterFileProtectedPasswordDialogVisible = false;

                EnterDevicePasswordModel = new EnterDevicePasswordModel()
                {
                    IsEnterDevicePasswordDialogVisible = false
                };

                // Each DS-100 collection is registered with WPF collection synchronization and its
                // own lock object, so code on other threads can change it while it is bound. Any
                // such code must take the same lock (_syncLockDevices or _syncLockCredential).
                Ds100AuthenticatorModel.ListOfDs100Devices = new MvxObservableCollection<Ds100AuthenticatorData>();
                System.Windows.Data.BindingOperations.EnableCollectionSynchronization(Ds100AuthenticatorModel.ListOfDs100Devices, _syncLockDevices);

                Ds100AuthenticatorModel.ListOfDs100CredentialsInAddAccount = new MvxObservableCollection<Ds100CredentialData>();
                System.Windows.Data.BindingOperations.EnableCollectionSynchronization(Ds100AuthenticatorModel.ListOfDs100CredentialsInAddAccount, _syncLockCredential);
            }
        }
        #endregion
        #region private methods

        /// <summary>
        /// Handles a policy change on the live page: it re-reads the single-software-credential
        /// flag and overwrites RegCode with the GPO CT-KIP URL, replacing whatever the user had
        /// typed.
        /// </summary>
        private void OnGPOConfigurationChangedMessage(GPOConfigurationChangedMessage obj)
        {
            _isOnlyOneSoftwareTokenImportAllowed = SingletonGPOSettingData.Instance.IsAllowOnlyOneSoftwareCredentialGPOEnabled;
            RegCode = SingletonGPOSettingData.Instance.CtKipURL;
        }

        /// <summary>
        /// Clears both the general error and the CT-KIP URL error flags, so one close action hides
        /// either kind of message.
        /// </summary>
        private void CloseErrorMessage()
        {
            IsError = false;
            IsCtkipUrlError = false;
        }

        /// <summary>
        /// Enter starts the same registration call as the submit button, but only while
        /// IsSubmitBtnEnabled is true, so Enter cannot bypass the validation done in
        /// CheckIfSubmitBtnBeEnabled.
        /// </summary>
        private async void EnterPressedByUser()
        {
            if (IsSubmitBtnEnabled)
            {
                await AddAuthenticatorUsingOneSDK();
            }
        }

        /// <summary>
        /// Sets the property to true and then to false, which raises two notifications. A binding
        /// that reacts to the true value sees it, and the property ends false, so the next call can
        /// raise true again.
        /// </summary>
        private void BringImportSubmitBtnToFocus()
        {
            ImportTokenBtnFocus = true;
            ImportTokenBtnFocus = false;
        }

        /// <summary>
        /// Sets page text, subscribes to hardware-authenticator changes, and may seed RegCode from
        /// GPO. The flow depends on ImportCredentialsOnLaunchConfigurationsModel, which Prepare
        /// assigns before this runs.
        /// </summary>
        public async Task OnViewLoaded()
        {
            using (PrivoDorLogContext log = new PrivoDorLogContext(_logger, GetType()))
            {
                try
                {
                    // Awaiting an already completed task does not yield, so the rest of the method
                    // runs synchronously on the caller's thread.
                    await Task.FromResult(false);
                    // Progress<int> posts its callbacks to the synchronization context that was
                    // current when it was built. Creating it here on the view's thread lets the
                    // background import in AddCtfProtectedImportToken report percentages into
                    // Progress.
                    ProgressProvider = new Progress<int>(percent =>
                    {
                        Progress = percent;
                    });

                    AddAccountPageHeader = PrivoDor.Core.Lang.Resources.Add_Account_Page_Header;
                    AddAccountPageSubtitle = PrivoDor.Core.Lang.Resources.Add_Account_Page_Subtitle;

                    TagForRegCode = PrivoDor.Core.Lang.Resources.Add_Account_Tag_RegCode;
                    TagForEmailId = PrivoDor.Core.Lang.Resources.Add_Account_Tag_Email;
                    TagForAccountName = PrivoDor.Core.Lang.Resources.Add_Account_Tag_AccountName;
                    SubmitBtnName = PrivoDor.Core.Lang.Resources.Add_Account_Submit_Btn_Content;

                    IsAccountNameTextBoxEnabled = true;
                    IsEmailTextBoxEnabled = true;
                    IsDialogWithNoHeaderVisible = false;

                    AccountNameToolTipText = PrivoDor.Core.Lang.Resources.AddAccountInvalidCredName;

                    ImportStTokenPageHeader = PrivoDor.Core.Lang.Resources.StImportTokenRegionHeading;
                    BrowseFileBtnContent = PrivoDor.Core.Lang.Resources.StImportBrowseBtnText;
                    ImportTokenSubmitBtnName = PrivoDor.Core.Lang.Resources.StImportTokenRegionHeading;

                    IsFilePathTextBoxEnabled = true;
                    IsAcceptUntrustCert = false;

                    // The handler is attached each time this method runs.
                    MfaSecurIDService.HwAuthenticatorChanged += OnHwAuthenticatorChanged;
                    log.LogInfo("Subscribed for HwAuthenticatorChanged event.");
                    // OnViewClosing releases the messenger, so a page loaded again subscribes again.
                    if (_localMessenger == null)
                    {
                        _localMessenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
                        _gpoConfigurationChangedToken = _localMessenger.Subscribe<GPOConfigurationChangedMessage>(OnGPOConfigurationChangedMessage);
                    }

                    string regCode = string.Empty;

                    // Returns early unless the launch configuration is both a custom-protocol
                    // soft-token import and a DS-100 launch. Example:
                    // IsSoftTokenImportFromCustomProtocol true with IsDS100LaunchTheApp false
                    // takes this path, so the GPO URL is not read and focus is not moved.
                    if (ImportCredentialsOnLaunchConfigurationsModel != null)
                    {
                        if (!ImportCredentialsOnLaunchConfigurationsModel.IsSoftTokenImportFromCustomProtocol || !ImportCredentialsOnLaunchConfigurationsModel.IsDS100LaunchTheApp)
                        {
                            log.LogInfo("Application launch from CT-KIP URL or my page");
                            IsRegCodeTextBoxEnabled = true;
                            return;
                        }
                    }
                    // Without a launch configuration, or when both launch flags are set, the
                    // registration code is seeded from the GPO CT-KIP URL setting.
                    regCode = PrivoDor.Core.Singleton_Instances.SingletonGPOSettingData.Instance.CtKipURL;

                    IsRegCodeTextBoxEnabled = true;
                    if (!string.IsNullOrEmpty(regCode))
                    {
                        // Assigning RegCode first lets CheckIfSubmitBtnBeEnabled and the
                        // IsCtkipUrl/IsCtkipWithoutActCodeUrl checks work on the GPO value.
                        RegCode = regCode;
                        CheckIfSubmitBtnBeEnabled();
                        IsRegCodeTextBoxEnabled = true;
                        // An invalid GPO URL is only logged; RegCode keeps the value, and the text
                        // box stays enabled so the user can correct it.
                        if (IsCtkipUrl || IsCtkipWithoutActCodeUrl)
                        {
                            log.LogInfo("Importing software token from GPO");
                        }
                        else
                        {
                            log.LogError("CTKIPURL is not valid");
                        }
                    }
                    else
                    {
                        log.LogInfo("Configured ctkipUrl is not valid");
                        IsRegCodeTextBoxEnabled = true;
                    }
                    SetFocusToRegCode();
                }
                catch (Exception e)
                {
                    // Only the stack trace is logged, not the exception message; the page stays in
                    // whatever state it reached before the exception.
                    log.LogError("Caught Exception " + e.StackTrace);
                }

            }
            return;
        }

        #region UserActionMethods

        /// <summary>
        /// Dismisses the only-soft-token dialog and gives back control: it re-enables the page
        /// controls, hides the spinner, refocuses the registration code, and sets
        /// IsAppOpenedFromMyPage in the launch singleton.
        /// </summary>
        private void CloseActionDialog()
        {
            using (PrivoDorLogContext log = new PrivoDorLogContext(_logger, GetType()))
            {
                try
                {
                    IsAddAccountViewControlsEnabled = true;
                    SetFocusToRegCode();
                    IsAllowOnlySoftTokenDialogVisible = false;
                    IsSpinnerVisible = false;
                    SingletonAppLaunchInfo.Instance.IsAppOpenedFromMyPage = true;
                }
                catch (Exception e)
                {
                    log.LogError("Caught Exception " + e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Runs after the user agrees to overwrite an existing software token. It records the
        /// consent in _isUserAcceptforOverwriteSoftwareToken before retrying, so the retried flow
        /// runs with the flag set. The retry is the file import when _isImportFromBrowse is set,
        /// otherwise the registration-code flow.
        /// </summary>
        private async Task UserAcceptToOverwriteTokensAsync()
        {
            try
            {
                IsAddAccountViewControlsEnabled = true;
                _isUserAcceptforOverwriteSoftwareToken = true;
                IsAllowOnlySoftTokenDialogVisible = false;
                if (_isImportFromBrowse)
                {
                    await ImportSdtidFile();
                    return;
                }
                await AddAuthenticatorUsingOneSDK();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Imports the .sdtid file at _filepath with the user's password on a thread-pool task and
        /// returns without waiting. Progress goes through ProgressProvider, which OnViewLoaded
        /// creates.
        /// </summary>
        private void AddCtfProtectedImportToken(SecureString ctfProtectedPassword)
        {
            using (PrivoDorLogContext log = new PrivoDorLogContext(_logger, GetType()))
            {
                try
                {
                    Task.Run(async () =>
                    {
                        var result = AuthenticatorManager.Instance.ImportAuthenticatorFromFile(_filepath, ctfProtectedPassword, ProgressProvider, true);

                        // The import returns a two-item array: index 0 is a dynamically typed
                        // result with Succeeded, ResultCode and ResultMessage, and index 1 is the
                        // Authenticator.
                        dynamic errorResult = result[0];

                        Authenticator authenticator = (Authenticator)result[1];

                        #region Error Handling

                        if (!errorResult.Succeeded)
                        {
                            IsSpinnerVisible = false;
                            IsAddAccountViewControlsEnabled = true;
                            IsError = true;

                            // A user abort, or a pending untrusted-certificate state, ends
                            // quietly: the controls come back, the password dialog closes and
                            // IsError is reset, so no failure message is shown.
                            if (errorResult.ResultCode == AuthenticatorManager.ReCode.USERABORTED || IsAcceptUntrustCert)
                            {
                                if (IsAcceptUntrustCert)
                                {
                                    log.LogError("No Internet Connection. User did not click Add Account button again");
                                }
                                IsAddAccountViewControlsEnabled = true;
                                IsSpinnerVisible = false;
                                IsError = false;
                                PasswordManagementModel.IsEnterFileProtectedPasswordDialogVisible = false;
                                return;
                            }
                            PasswordManagementModel.IsEnterFileProtectedPasswordDialogVisible = false;
                            // Any other failure shows the import's own result message with the
                            // failure icon and closes the password dialog.
                            Result = errorResult.ResultMessage;
                            FailureMessageIcon = "\ue81c";
                            try
                            {
                                log.LogError("Import soft token from file dialog result :" + errorResult.ResultCode);
                            }
                            catch (Exception except)
                            {
                                log.LogError(except.Message, except.StackTrace.ToString());
                            }

                        }
                        else
                        {
                            IsSpinnerVisible = false;
                            IsAddAccountViewControlsEnabled = true;

                            var tokenType = authenticator.Type;

                            if (tokenType == AuthenticatorType.HARDWARE)
                            {
                                log.LogInfo("Hardware token is imported from RSA SecurID .sdtid file");
                            }
                            else if (tokenType == AuthenticatorType.CTF)
                            {
                                log.LogInfo("Import CTF protected software token from RSA SecurID .sdtid file");
                            }
                            else if (tokenType == AuthenticatorType.SOFTWARE)
                            {
                                log.LogInfo("Import unprotected software token from RSA SecurID .sdtid file");
                            }
                            PasswordManagementModel.IsEnterFileProtectedPasswordDialogVisible = false;

                            // The storage location is built before the existing setting
                            // information is deleted and is then handed to whichever add call runs
                            // below.
                            CStorageLocationInfo info = FillCStorageLocation(dispatcher);

                            try
                            {
                                // A failure to delete the old settings is logged and does not stop
                                // the new authenticator from being added.
                                mfaSecurID.DeleteSettingInformationFromStorageLocation();

                                log.LogInfo("Inside Add Account: Deleted setting information from storagelocation");
                            }
                            catch (Exception e)
                            {
                                log.LogError("Caught Exception while deleting setting information during add account." + e.StackTrace);
                            }

                            #region Post Processing

                            // The imported token's type chooses how it is stored. Only the CTF
                            // case passes on the file password, and every type other than HARDWARE
                            // or CTF uses the plain software add.
                            switch (tokenType)
                            {
                                case AuthenticatorType.HARDWARE:
                                    mfaSecurID.AddHwAuthenticator(authenticator, false, info);
                                    break;
                                case AuthenticatorType.CTF:
                                    mfaSecurID.AddCTFAuthenticator(authenticator, false, info, ctfProtectedPassword);
                                    break;
                                default:
                                    mfaSecurID.AddAuthenticator(authenticator, false, false, info);
                                    break;
                            }

                            #endregion

                        }

                        #endregion

                    });
                }
                catch (Exception e)
                {
                    // Reached only if starting the task throws; the work inside the task runs
                    // after this method has already returned.
                    log.LogError("Caught Exception " + e.StackTrace);
                }
            }
        }

        #endregion

        #endregion

        #region Public methods

        /// <summary>
        /// Publishes the tile-selection message for NavigationIcons.AddAccount and shows the page
        /// parts. It reloads the strings and commands that ViewDisappearing removes, so each
        /// appearance rebinds fresh instances.
        /// </summary>
        public override void ViewAppearing()
        {
            using (PrivoDorLogContext logContext = new PrivoDorLogContext(_logger, GetType()))
            {
                base.ViewAppearing();
                ControlSelectionOfTilesMessage tilesMessage = new ControlSelectionOfTilesMessage(this,NavigationIcons.AddAccount);
                _messenger.Publish(tilesMessage);

                IsAddAccountHeaderVisible = true;
                IsAddAccountContentVisible = true;
                LoadAllStringsAtStart();
                LoadAllCommandsAtStart();

                EnableOrDisableCurrentPagescreenshare(false);
            }
        }

        public override void Prepare()
        {

        }

        /// <summary>
        /// Chooses one of three entry flows from the navigation parameter. A null parameter throws
        /// on its first access, and the exception is caught and logged.
        /// </summary>
        public async override void Prepare(MfaAuthenticatorModel parameter)
        {
            using (PrivoDorLogContext log = new PrivoDorLogContext(_logger, GetType()))
            {
                try
                {
                    this.ImportCredentialsOnLaunchConfigurationsModel = parameter.ImportCredentialsOnLaunchConfigurationsModel;

                    // CT-KIP URL without an activation code: the page comes back in OTP mode,
                    // carrying over the URL, the activation code and the user's earlier overwrite
                    // consent, and then handles the returned MFA status.
                    if (parameter.IsSoftwareTokenCtkipWithoutAc)
                    {
                        _isUserAcceptforOverwriteSoftwareToken = parameter.IsUserAcceptedToOverwrite;
                        IsOtpMethodRegistration = true;
                        RegCode = parameter.CtkipUrlWithoutAc;
                        _ctkipUrlWithoutAc = parameter.CtkipUrlWithoutAc;
                        _activationCodeEnteredByUser = parameter.ActivationCodeEnteredByUser;
                        ProcessMfaStatus(parameter.MfaStatus);
                    }
                    else if ((ImportCredentialsOnLaunchConfigurationsModel != null) && ImportCredentialsOnLaunchConfigurationsModel.IsSoftTokenImportFromCustomProtocol)
                    {
                        RegCode = ImportCredentialsOnLaunchConfigurationsModel.DataInTheLinkClicked;
                        CheckIfOtpRegistration();
                        if (IsOtpMethodRegistration == true)
                        {
                            await AddAuthenticatorUsingOneSDK();
                        }
                    }
                    else
                    {
                        // The user cancelled the activation-code view: the URL is restored and run
                        // through the same path as a manual edit, so OTP mode and the submit state
                        // are recomputed.
                        if (parameter.CanceledFromActivationCodeView)
                        {
                            RegCode = parameter.CtkipUrlWithoutAc;
                            UpdateRegistrationCode();
                        }
                        else
                        {
                            // DS-100 from My Page: each field is set and validated before
                            // CheckIfSubmitBtnBeEnabled runs, because that check reads the tooltip
                            // error flags the validators set.
                            IsDs100Registration = true; // set the DS-100 flow on 
                            IsDs100RegistrationFromMyPage = true; // set the DS-100 flow on from My Page
                            
                            RegCode = parameter.RegistrationCode;
                            ValidateRegCode();

                            EmailId = parameter.UserEmail;
                            ValidateForEmail();

                            AccountName = parameter.CompanyName;
                            ValidateAccountName();

                            CheckIfSubmitBtnBeEnabled();

                            // An earlier DS-100 failure is shown on the refilled form, so the user
                            // can retry with the same values.
                            if (parameter.IsErrorOccuredDuringDs100)
                            {
                                IsError = true;
                                Result = PrivoDor.Core.Lang.Resources.Ds100RegFailed;
                                log.LogError(@"DS100 Registration failed.");
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    log.LogError("Caught Exception " + e.StackTrace);
                }
                return;
            }


        }

        /// <summary>
        /// Tears the page down. It purges the messenger, signals the step-up event so anything
        /// waiting on it is released, removes commands and strings, and then disposes. Dispose
        /// comes last because the view model is not used after it.
        /// </summary>
        public override void ViewDisappearing()
        {
            using (PrivoDorLogContext logContext = new PrivoDorLogContext(_logger, GetType()))
            {
                _messenger.RequestPurgeAll();
                base.ViewDisappearing();
                StepUpEvent.StepUpCompletedEventForDialog.Set();
                RemoveRefToAllCommands();
                RemoveRefToAllStrings();
                Dispose();
            }
        }

        public override async Task Initialize()
        {
            await base.Initialize();
        }

        #region Events methods

        /// <summary>
        /// Stores the typed code, then re-derives OTP mode before the submit check, because
        /// CheckIfSubmitBtnBeEnabled uses IsOtpMethodRegistration to decide which fields are
        /// required.
        /// </summary>
        private void UpdateRegistrationCode()
        {
            try
            {
                _registrationCodeEnteredByUser = RegCode;
                CheckIfOtpRegistration();
                CheckIfSubmitBtnBeEnabled();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Both branches clear the e-mail error and tooltip. Only the empty case also clears
        /// IsMultipleError, and only a non-empty value is copied to _emailIdEnteredByUser, so that
        /// field keeps the last non-empty entry.
        /// </summary>
        private void UpdateEmailId()
        {
            try
            {
                if (string.IsNullOrEmpty(_emailId))
                {
                    IsEmailToolTipEnabled = false;
                    IsEmailError = false;
                    EmailToolTipText = string.Empty;
                    IsMultipleError = false;
                }
                else
                {
                    IsEmailError = false;
                    IsEmailToolTipEnabled = false;
                    EmailToolTipText = string.Empty;
                    _emailIdEnteredByUser = _emailId;
                }
                CheckIfSubmitBtnBeEnabled();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Records the name, re-validates it and recomputes the submit state, in that order,
        /// because the submit check reads the tooltip flag set by validation.
        /// </summary>
        private void UpdateAccountName()
        {
            try
            {
                IsMultipleError = false;
                _accountNameEnteredByUser = _accountName;
                ValidateAccountName();
                CheckIfSubmitBtnBeEnabled();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// OnValidate returns error text for the field, and an empty result means valid. The
        /// tooltip flag doubles as the error flag that CheckIfSubmitBtnBeEnabled checks.
        /// </summary>
        private void ValidateAccountName()
        {
            try
            {
                if (string.IsNullOrEmpty(OnValidate("AccountName", AccountName)))
                {
                    IsAccountNameToolTipEnabled = false;
                }
                else
                {
                    IsAccountNameToolTipEnabled = true;
                }
            }
            catch (Exception)
            {

            }
        }

        #endregion



        /// <summary>
        /// Non-OTP mode needs a non-empty code, e-mail and name with no tooltip errors. In OTP mode
        /// the second block overrides the first and only the code counts. Example: RegCode "abc",
        /// an empty EmailId and OTP mode give false from the first block and then true, with the
        /// e-mail and name boxes disabled.
        /// </summary>
        private void CheckIfSubmitBtnBeEnabled()
        {
            try
            {
                if (!string.IsNullOrEmpty(RegCode) && !string.IsNullOrEmpty(EmailId) && !string.IsNullOrEmpty(AccountName) && !IsEmailToolTipEnabled && !IsAccountNameToolTipEnabled && !IsRegCodeToolTipEnabled)
                {
                    IsSubmitBtnEnabled = true;
                }
                else
                {
                    IsSubmitBtnEnabled = false;
                }
                if(IsOtpMethodRegistration)
                {
                    if(!string.IsNullOrEmpty(RegCode) && !IsRegCodeToolTipEnabled)
                    {
                        IsSubmitBtnEnabled = true;
                    }
                    else
                    {
                        IsSubmitBtnEnabled = false;
                    }

                    IsEmailTextBoxEnabled = false;
                    IsAccountNameTextBoxEnabled = false;
                }
                else
                {
                    IsEmailTextBoxEnabled = true;
                    IsAccountNameTextBoxEnabled = true;
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Clears the dialog's text as well as hiding it, so stale text is not shown the next time
        /// the dialog opens, then returns focus to the registration code.
        /// </summary>
        private void CloseDialogWithNoHeader()
        {
            DialogBtnText = string.Empty;
            DialogContent = string.Empty;
            IsDialogWithNoHeaderVisible = false;
            SetFocusToRegCode();
        }

        #endregion

    }
}
