/*
 * Drives the home screen and, on the first appearance after launch, decides where to send the
 * user. The options are a file-based import of software token files, a user-SID activation import,
 * a desktop software token migration, or the authenticator list. Hardware authenticator changes
 * are handled while the view is loaded; OnViewLoaded adds the handler and OnViewClosing removes it
 * and also tears down the theme subscription and messenger. Prepare takes a dialog parameter and
 * shows either the FIDO reset error dialog or a headerless message dialog. The dialog commands are
 * created in ViewAppearing and cleared in ViewDisappearing.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using EVREREN.SecurID;
using PrivoDor.Core.Events;
using PrivoDor.Core.Lang;
using PrivoDor.Core.Models;
using PrivoDor.Core.Navigation_Parameters;
using PrivoDor.Core.Services;
using PrivoDor.Core.Singleton_Instances;
using PrivoDor.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
namespace PrivoDor.Core.ViewModels
{
    public class HomeViewModel : BaseViewModel<BaseMfaAuthViewModelParam>, IDisposable
    {
        # region Declaration
        string displayImagePath;
        /// <summary>
        /// Resolved when the instance is created; OnViewClosing sets it to null.
        /// </summary>
        IMvxMessenger _messenger = MvvmCross.Mvx.IoCProvider.Resolve<IMvxMessenger>();
        /// <summary>
        /// Held so the weak theme subscription stays alive until OnViewClosing disposes it.
        /// </summary>
        MvxSubscriptionToken _ThemeChangedToken;
        private bool _isDialogWithNoHeaderVisible;
        private string _dialogContent;
        private string _dialogBtnText;
        private bool _dialogServiceWithNoHeaderOnFocus;
        private IMvxCommand _dialogOkCommand;
        private FidoResetManageModel _fidoResetManageModel;
        IPrivoDorLogger _logger = new PrivoDorLoggerFactory().GetLogger();
        #endregion
        #region Properties
        public string DisplayImagePath
        {
            get { return displayImagePath; }
            set
            {
                displayImagePath = value;
                 RaisePropertyChanged(() => DisplayImagePath);
            }
        }
        /// <summary>
        /// Raises a change on every set, even when the value is unchanged.
        /// </summary>
        public bool IsDialogWithNoHeaderVisible
        {
            get => _isDialogWithNoHeaderVisible;
            set
            {
                _isDialogWithNoHeaderVisible = value;
                RaisePropertyChanged(()=> IsDialogWithNoHeaderVisible);
            }
        }
        public string DialogContent
        {
            get => _dialogContent;
            set=> SetProperty(ref _dialogContent, value);
        }
        public string DialogBtnText
        {
            get => _dialogBtnText;
            set => SetProperty(ref _dialogBtnText, value);
        }
        public bool DialogServiceWithNoHeaderOnFocus
        {
            get => _dialogServiceWithNoHeaderOnFocus;
            set => SetProperty(ref _dialogServiceWithNoHeaderOnFocus, value);
        }
        /// <summary>
        /// Bound through FidoResetManageModel.ResetFidoErrorOkBtnCommand; it hides the reset error
        /// dialog by clearing the model's flag.
        /// </summary>
        void CloseResetErrorDialog()
        {
            FidoResetManageModel.IsResetFidoError = false;
        }
        public IMvxCommand DialogOkCommand
        {
            get { return _dialogOkCommand; }
            set 
            { 
                _dialogOkCommand = value;
                RaisePropertyChanged(() => DialogOkCommand);
            }
        }
        /// <summary>
        /// Set to true only when PerformDSTMigration takes the device-password route; nothing in
        /// this class sets it back to false.
        /// </summary>
        public bool _isDSTMigrationRequirePassword { get; private set; }
        public FidoResetManageModel FidoResetManageModel
        {
            get
            {
                return _fidoResetManageModel;
            }
            set
            {
                _fidoResetManageModel = value;
                RaisePropertyChanged(() => FidoResetManageModel);
            }
        }
        #endregion
        public HomeViewModel(IMvxNavigationService navigationService,IMfaSecurIDService mfaSecurIDService) : base(navigationService, mfaSecurIDService)
        {
            // Records the home page as the current page in the shared launch-info singleton.
            SingletonAppLaunchInfo.Instance.CurrentPageContext = CurrentPageContext.HomePage;
            // Starting logo, set without notification; Initialize switches it to the dark logo
            // when the dark theme is active.
            displayImagePath = "\\images\\rsalogo.jpg";
            _ThemeChangedToken = _messenger.Subscribe<ThemeChangedMessage>(OnThemeChanged);
            // Must exist before ViewAppearing, because LoadAllCommandsAtStart writes a command
            // into it.
            FidoResetManageModel = new FidoResetManageModel();
        }
        public override async Task Initialize()
        {
            await base.Initialize();
            if (ModernWpf.ThemeManager.Current.ActualApplicationTheme == ModernWpf.ApplicationTheme.Dark)
            {
                DisplayImagePath = "\\images\\rsalogoDark.png";
            }
        }
        /// <summary>
        /// Called before ViewDidAppear when the view controls are getting ready to appear.
        /// </summary>
        public override void ViewAppearing()
        {
            try
            {
                // Commands are created before the base call and before any navigation below.
                LoadAllCommandsAtStart();
                base.ViewAppearing();
                EnableOrDisableCurrentPagescreenshare(true);
                // Tells listeners to mark the Home tile as selected.
                var navigationMenuMessage = new ControlSelectionOfTilesMessage(this, NavigationIcons.Home);
                _messenger.Publish(navigationMenuMessage);
                // The flag is cleared before any routing, so launch-time routing runs once per
                // launch even if a later step throws.
                if (SingletonAppLaunchInfo.Instance.IsNotAppLaunchedFromStartMenu)
                {
                    SingletonAppLaunchInfo.Instance.IsNotAppLaunchedFromStartMenu = false;
                    // Materialized once. One or more files found leads to a file-based import on
                    // the authenticators screen; none found falls back to the SID-import and
                    // migration checks.
                    var sdtidFiles = GetSDTIDfilesFromDefaultLocation().ToList();
                    if (sdtidFiles.Count() > 0)
                    {
                        var importCredentialsOnLaunchConfigurationsModel = new ImportCredentialsOnLaunchConfigurationsModel();
                        var addAccountNavigateParameter = new AddAccountNavigateParameter();
                        List<string> listOfSdtidFiles = new List<string>(sdtidFiles);
                        importCredentialsOnLaunchConfigurationsModel.SdtidFiles = listOfSdtidFiles;   
                        importCredentialsOnLaunchConfigurationsModel.IsSoftwareTokenFileBasedImport = true;
                        addAccountNavigateParameter.ImportCredentialsOnLaunchConfigurationsModel = importCredentialsOnLaunchConfigurationsModel;
                        NavigationService.Navigate<MfaAuthenticatorsViewModel, BaseMfaAuthViewModelParam>(addAccountNavigateParameter);
                    }
                    else
                    {
                        PerformImportFromGPOOrMigration();
                    }
                }
            }
            catch (Exception )
            {
               
            }
        }
        /// <summary>
        /// Must be paired with OnViewClosing, which removes the same handler; otherwise the service
        /// keeps a reference to this instance.
        /// </summary>
        public void OnViewLoaded()
        {
            MfaSecurIDService.HwAuthenticatorChanged += OnHwAuthenticatorChanged;
        }
        public void OnViewClosing()
        {
            MfaSecurIDService.HwAuthenticatorChanged -= OnHwAuthenticatorChanged;
            // The subscription is removed using the token before the token is disposed and
            // cleared.
            _messenger.Unsubscribe<ThemeChangedMessage>(_ThemeChangedToken);
            _ThemeChangedToken?.Dispose();
            _ThemeChangedToken = null;
            // Purges subscriptions whose targets are gone, then drops the messenger reference.
            _messenger.RequestPurgeAll();
            _messenger = null;
            Dispose();
            GC.Collect();
        }
        /// <summary>
        /// Only the dialog commands are cleared here; the theme subscription and hardware handler
        /// stay until OnViewClosing.
        /// </summary>
        public override void ViewDisappearing()
        {
            RemoveRefToAllCommands();
            base.ViewDisappearing();
        }
        /// <summary>
        /// Acts only when the service reports at least one authenticator of any kind, and in that
        /// case it always navigates to the authenticator list. Example: one hardware authenticator
        /// that can access hardware, with the FIDO service installed at a different version, gives
        /// unsupported false and accessible true. The same authenticator with the version equal to
        /// the literal gives accessible false.
        /// </summary>
        private void OnHwAuthenticatorChanged(object sender, EventArgs e)
        {
            if (MfaSecurIDService.GetAuthenticators().Length > 0)
            {
                HwAuthenticator[] hwAuthenticators = MfaSecurIDService.GetAuthenticators<HwAuthenticator>();
                if (hwAuthenticators != null && hwAuthenticators.Count() > 0)
                {
                    // Starts empty so an unset out value counts as no version.
                    string fidoMsiVersion = string.Empty;
                    SingletonIsHardwareAccessable.Instance.IsFidoManagementServiceInstalled = MfaSecurIDService.CheckIfFidoServiceInstalled(out fidoMsiVersion);
                    // The version counts as unsupported only when the service is installed, the
                    // version is non-empty and it equals the literal exactly.
                    SingletonIsHardwareAccessable.Instance.IsUnsupportedFidoServiceVersionDetected = SingletonIsHardwareAccessable.Instance.IsFidoManagementServiceInstalled && !String.IsNullOrEmpty(fidoMsiVersion) && fidoMsiVersion == "1.0.0.173";
                }
                // Only the first hardware authenticator's CanAccessHardware is checked. With no
                // hardware authenticators the unsupported flag keeps its earlier value and access
                // is set to false.
                if (hwAuthenticators != null && hwAuthenticators.Count() > 0 && hwAuthenticators[0].CanAccessHardware && !SingletonIsHardwareAccessable.Instance.IsUnsupportedFidoServiceVersionDetected)
                {
                    SingletonIsHardwareAccessable.Instance.IsHardwareAccessable = true;
                }
                else
                {
                    SingletonIsHardwareAccessable.Instance.IsHardwareAccessable = false;
                }
                NavigationService.Navigate<MfaAuthenticatorsViewModel>();
            }
        }
        /// <summary>
        /// Only a DialogNavigateParameter changes state; other parameter types and null fail the
        /// type test and are ignored.
        /// </summary>
        public override void Prepare(BaseMfaAuthViewModelParam baseParam)
        {
            using (new PrivoDorLogContext(_logger, this.GetType(), "Prepare"))
            {
                if (baseParam is DialogNavigateParameter)
                {
                    UpdateDialogText(baseParam as DialogNavigateParameter);
                }
            }
        }

        private void UpdateDialogText(DialogNavigateParameter dialogNavigateParameter)
        {
            // A reset error shows the FIDO error dialog. The focus flag is set true and then
            // false, so it ends false, and any effect of the true assignment happens inside the
            // model's setter.
            if(dialogNavigateParameter.IsResetErrorOccurred)
            {
                FidoResetManageModel.IsResetFidoError = true;
                FidoResetManageModel.IsOkButtonFocusResetFailed = true;
                FidoResetManageModel.IsOkButtonFocusResetFailed = false;
            }
            else
            {
                // Otherwise the headerless dialog's visibility follows the parameter, its text is
                // the message, and its button gets the localized OK text.
                IsDialogWithNoHeaderVisible = dialogNavigateParameter.IsDialogWithNoHeaderVisible;
                DialogContent = dialogNavigateParameter.Message;
                DialogBtnText= Resources.OK_Btn_Text;
            }
        }

        /// <summary>
        /// Only Light and Dark are handled; any other value leaves the logo unchanged.
        /// </summary>
        private void OnThemeChanged(ThemeChangedMessage obj)
        {
            switch (obj.Theme)
            {
                case ThemeChangedMessage.CurrentTheme.Light:
                    DisplayImagePath = "\\images\\rsalogo.jpg";
                    break;
                case ThemeChangedMessage.CurrentTheme.Dark:
                    DisplayImagePath = "\\images\\rsalogoDark.png";
                    break;
            }
        }
        /// <summary>
        /// Only hides the dialog; its content and button text stay as they were.
        /// </summary>
        private void DialogOkBtnClicked()
        {
            IsDialogWithNoHeaderVisible = false;
        }
        /// <summary>
        /// The SID import is chosen only when the token list is non-null, is either empty or
        /// IsSoftwareCredentialsAreNotExpired is false, and the CTKIP URL is valid with
        /// SID-as-activation enabled. Example: an empty list with a valid URL and the feature
        /// enabled navigates to the SID import and returns. Two unexpired tokens, or a null list,
        /// fall through to PerformDSTMigration.
        /// </summary>
        private void PerformImportFromGPOOrMigration()
        {
            using (PrivoDorLogContext logContext = new PrivoDorLogContext(_logger, GetType(), "PerformImportFromGPOOrMigration"))
            {
                try
                {
                    ImportCredentialsOnLaunchConfigurationsModel importCredentialsOnLaunchConfigurationsModel = new ImportCredentialsOnLaunchConfigurationsModel();
                    UserSIDForActivationCodeModel userSIDForActivationCodeModel = MfaSecurIDService.CheckUserSIDImportNeedsToBePerformed();
                    if (userSIDForActivationCodeModel.ListOfSoftwareTokens != null)
                    {
                        if (userSIDForActivationCodeModel.ListOfSoftwareTokens.Count <= 0 || !userSIDForActivationCodeModel.IsSoftwareCredentialsAreNotExpired)
                        {
                            if (userSIDForActivationCodeModel.IsCtkipUrlIsValid && userSIDForActivationCodeModel.IsUserSIDAsActivationCodeEnabled)
                            {
                                importCredentialsOnLaunchConfigurationsModel.IsUserSIDBasedCredentialsImport = true;
                                importCredentialsOnLaunchConfigurationsModel.CTKIPURL = userSIDForActivationCodeModel.CtkipUrl;
                                AddAccountNavigateParameter addAccountNavigateParameter = new AddAccountNavigateParameter();
                                addAccountNavigateParameter.ImportCredentialsOnLaunchConfigurationsModel = importCredentialsOnLaunchConfigurationsModel;
                                NavigationService.Navigate<MfaAuthenticatorsViewModel, BaseMfaAuthViewModelParam>(addAccountNavigateParameter);
                                return;
                            }
                        }
                    }
                    PerformDSTMigration();
                }
                catch (Exception ex)
                {
                    // Only the stack trace is logged and no navigation happens, so the user stays
                    // on the home screen.
                    logContext.LogError("Caught Exception: " + ex.StackTrace);
                }
            }
        }
        /// <summary>
        /// Migration that is not available or not needed goes to NavigateToMFAOrHomeViewPage. When
        /// it is needed, a password-protected OTP store with no cached token leads to a password
        /// prompt. Otherwise a required device password leads to a different prompt, and if neither
        /// applies, migration runs at once and its result is processed.
        /// </summary>
        private void PerformDSTMigration()
        {
            try
            {
                if (MfaSecurIDService.IsDesktopSoftwareTokenMigrationAvailableAndNeeded())
                {
                    // The OTP store password check comes first. A cached token skips this prompt
                    // and goes on to the device password check.
                    if (SoftwareTokenAuthenticator.IsOtpAuthPasswordProtected() && SingletonAmOtpAuthPwdToken.Instance.OtpAuthPwdToken is null)
                    {
                            // This prompt requests the SID auth device password and sets the DST
                            // migration password flag to false.
                            DSTMigrationPasswordNavigateParameter dstMigrationPasswordNavigate = new DSTMigrationPasswordNavigateParameter()
                            {
                                IsDSTMigrationRequiredPassword = false,
                                IsSIDAuthDevicePasswordRequired = true
                        };
                        NavigationService.Navigate<MfaAuthenticatorsViewModel, BaseMfaAuthViewModelParam>(dstMigrationPasswordNavigate);
                            return;
                        
                    }
                    else
                    {
                        if (MfaSecurIDService.IsDesktopSoftwareTokenDevicePasswordRequired())
                        {
                            // Records that the device-password route was taken before navigating
                            // to the prompt.
                            _isDSTMigrationRequirePassword = true;
                            DSTMigrationPasswordNavigateParameter dstMigrationPasswordNavigate = new DSTMigrationPasswordNavigateParameter()
                            {
                                IsDSTMigrationRequiredPassword = true,
                            };
                            NavigationService.Navigate<MfaAuthenticatorsViewModel, BaseMfaAuthViewModelParam>(dstMigrationPasswordNavigate);
                        }
                        else
                        {
                            var desktopSoftwareTokenMigrationResult = MfaSecurIDService.MigrateDesktopSoftwareTokens();
                            ProcessDSTMigrationStatus(desktopSoftwareTokenMigrationResult);
                        }
                    }
                }
                else
                {
                    NavigateToMFAOrHomeViewPage();
                }
            }
            catch (Exception )
            {
              
            }
        }
        /// <summary>
        /// Success stores the migrated tokens, then shows a success dialog on the authenticators
        /// screen; for example, three migrated tokens give a message formatted with 3. The two
        /// limit statuses pass the full result with the maximum-reached flag. Every other status,
        /// including unknown ones, is logged and goes to NavigateToMFAOrHomeViewPage.
        /// </summary>
        private void ProcessDSTMigrationStatus(EVREREN.SecurID.DataAccess.Legacy.DesktopToken.DesktopSoftwareTokenMigrationResult desktopSoftwareTokenMigrationResult)
        {
            using (PrivoDorLogContext logContext = new PrivoDorLogContext(_logger, GetType(), "ProcessDSTMigrationStatus"))
            {
                try
                {
                    switch (desktopSoftwareTokenMigrationResult.MigrationStatus)
                    {
                        case EVREREN.SecurID.DataAccess.Legacy.DesktopToken.DesktopSoftwareTokenMigrationStatus.Success:
                            logContext.LogInfo("DST Migration is Successful");
                            // Storage is updated before the navigation call.
                            UpdateStorageWithMigratedSoftTokens(desktopSoftwareTokenMigrationResult.TokensMigrated);
                            DialogNavigateParameter dialogParams = new DialogNavigateParameter()
                            {
                                Title = Resources.AmMigrationSuccessHeading,
                                Message = String.Format(Resources.SoftTokenMigrationSuccessMessage, desktopSoftwareTokenMigrationResult.TokensMigrated.Count),
                                IsDialogVisible = true,
                                IsDSTMigrationCompleted = true
                            };
                            NavigationService.Navigate<MfaAuthenticatorsViewModel, BaseMfaAuthViewModelParam>(dialogParams);
                            break;
                        case EVREREN.SecurID.DataAccess.Legacy.DesktopToken.DesktopSoftwareTokenMigrationStatus.NotAccessible:
                            logContext.LogError("Desktop Software Tokencode database is not available.");
                            NavigateToMFAOrHomeViewPage();
                            break;
                        case EVREREN.SecurID.DataAccess.Legacy.DesktopToken.DesktopSoftwareTokenMigrationStatus.ErrorOccurred:
                            logContext.LogError("Desktop Software Tokencode general error");
                            NavigateToMFAOrHomeViewPage();
                            break;
                        case EVREREN.SecurID.DataAccess.Legacy.DesktopToken.DesktopSoftwareTokenMigrationStatus.NoTokensFound:
                            logContext.LogError("There are no Desktop Software Tokencode credentials are found to migrate to EVREREN Authenticator ");
                            NavigateToMFAOrHomeViewPage();
                            break;
                        case EVREREN.SecurID.DataAccess.Legacy.DesktopToken.DesktopSoftwareTokenMigrationStatus.PasswordIncorrect:
                            logContext.LogError("Entered password to migrate Desktop Software Tokencode credentials to EVREREN Authenticator App is incorrect");
                            NavigateToMFAOrHomeViewPage();
                            break;
                        case EVREREN.SecurID.DataAccess.Legacy.DesktopToken.DesktopSoftwareTokenMigrationStatus.SeedDecryptionFailed:
                            logContext.LogError("Desktop Software Tokencode Credentials seed decyption is failed ");
                            NavigateToMFAOrHomeViewPage();
                            break;
                        case EVREREN.SecurID.DataAccess.Legacy.DesktopToken.DesktopSoftwareTokenMigrationStatus.SessionSecretDecryptionFailed:
                            logContext.LogError("No credentials found to migrate");
                            NavigateToMFAOrHomeViewPage();
                            break;
                        case EVREREN.SecurID.DataAccess.Legacy.DesktopToken.DesktopSoftwareTokenMigrationStatus.MaximumAllowedAmCredentialReached:
                            logContext.LogError("No credentials found to migrate");
                            // This case and DefaultImportLocationReachedLimit build identical
                            // parameters, so the next screen cannot tell them apart from the flag
                            // alone.
                            DialogNavigateParameter dialogNavigateParameter= new DialogNavigateParameter()
                            {
                                IsMaximumCredentialsReachedtoMigrateCredentials=true,
                                DesktopSoftwareTokenMigrationResult=desktopSoftwareTokenMigrationResult
                            };
                            NavigationService.Navigate<MfaAuthenticatorsViewModel, BaseMfaAuthViewModelParam>(dialogNavigateParameter);
                            break;
                        case EVREREN.SecurID.DataAccess.Legacy.DesktopToken.DesktopSoftwareTokenMigrationStatus.DefaultImportLocationReachedLimit:
                            logContext.LogError("No credentials found to migrate");
                            DialogNavigateParameter dialogNavigateParameterForDefaultLocationTokensreached = new DialogNavigateParameter()
                            {
                                IsMaximumCredentialsReachedtoMigrateCredentials = true,
                                DesktopSoftwareTokenMigrationResult = desktopSoftwareTokenMigrationResult
                            };
                            NavigationService.Navigate<MfaAuthenticatorsViewModel, BaseMfaAuthViewModelParam>(dialogNavigateParameterForDefaultLocationTokensreached);
                            break;
                        default:
                            logContext.LogInfo("Desktop Software tokencode migration Unsuccessful");
                            NavigateToMFAOrHomeViewPage();
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged at info level with the message only, and no navigation
                    // follows.
                    logContext.LogInfo("Caught Exception " + ex.Message);
                }
            }
        }
        /// <summary>
        /// One or more authenticators lead to the authenticator list; none leads to a fresh Home
        /// view.
        /// </summary>
        private void NavigateToMFAOrHomeViewPage()
        {
            if (MfaSecurIDService.GetAuthenticators().Length > 0)
            {
                NavigationService.Navigate<MfaAuthenticatorsViewModel>();
            }
            else
            {
                NavigationService.Navigate<HomeViewModel>();
            }
        }
        #region IDisposable
        public void Dispose()
        {
           
        }
        #endregion
        /// <summary>
        /// Assumes FidoResetManageModel is non-null. The constructor sets it, but the public setter
        /// accepts null.
        /// </summary>
        public void LoadAllCommandsAtStart()
        {
            FidoResetManageModel.ResetFidoErrorOkBtnCommand = new MvxCommand(CloseResetErrorDialog);
            DialogOkCommand = new MvxCommand(DialogOkBtnClicked);
        }
        /// <summary>
        /// Clearing the commands releases their references to this instance's methods while the
        /// view is away.
        /// </summary>
        public void RemoveRefToAllCommands()
        {
            FidoResetManageModel.ResetFidoErrorOkBtnCommand = null;
            DialogOkCommand = null;
        }
    }
}
