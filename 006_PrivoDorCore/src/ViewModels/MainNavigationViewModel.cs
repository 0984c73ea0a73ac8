/*
 * Drives the main window's navigation pane and picks the first page to show, both when the window
 * loads and when other parts of the app send messages. On load, and again when a navigation-menu
 * or file-import message arrives, the EULA state is read from a fresh database client; if the EULA
 * is accepted, NavigateToView inspects the launch parameter and the default-location .sdtid files.
 * After those it falls back to user-SID import, then desktop software token migration, and finally
 * the authenticator list or home page. Pane clicks arrive through NavigateToViewCommand and are
 * routed by matching their localized label text. Routing state passes between these steps through
 * the parameter and isAppRunningAlready fields and through several singleton instances. The five
 * messenger subscriptions made in the constructor stay live until ViewDisappearing removes them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using ModernWpf.Controls;
using Newtonsoft.Json.Linq;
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
using PrivoDor.Storage;
using PrivoDor.Storage.DataAccess.DataServices;
using Windows.ApplicationModel;

namespace PrivoDor.Core.ViewModels
{
    /// <summary>
    /// The string type argument means the navigation framework hands a string to Prepare(string).
    /// That string becomes the launch parameter that NavigateToView routes on.
    /// </summary>
    public class MainNavigationViewModel : BaseViewModel<string>, IDisposable
    {
        #region Private Variables
        /// <summary>
        /// Used only to open PrivoDorLogContext scopes in the navigation and migration methods.
        /// </summary>
        private IPrivoDorLogger _logger = new PrivoDorLoggerFactory().GetLogger();
        /// <summary>
        /// Injected messenger that holds all five subscriptions and carries the Help-window
        /// message. ViewDisappearing sets it to null.
        /// </summary>
        private IMvxMessenger mvxMessenger;
        /// <summary>
        /// Resolved from the IoC container when the field initializes, separately from the injected
        /// one, and used only by SetWindowHeight.
        /// </summary>
        private IMvxMessenger _messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
        /// <summary>
        /// Each token here keeps one constructor subscription alive. ViewDisappearing unsubscribes,
        /// disposes and nulls every one of them.
        /// </summary>
        private MvxSubscriptionToken _controlMainViewToken;
        private MvxSubscriptionToken mvxSubscriptionToken;
        private MvxSubscriptionToken _controlNavigationMenuVisibilityToken;
        private MvxSubscriptionToken _controlNavigationMenuToken;
        private MvxSubscriptionToken _importTokenFromFileToken;
        /// <summary>
        /// Short-lived database client. Each method that uses it creates a new instance, calls
        /// Initialize before querying, and disposes it in a finally block. ImportTokenFromFileView
        /// and NavigateToHomeView also reset the field to null afterward.
        /// </summary>
        private SecurIDAccessClientDb _ixbeTraClientID;
        /// <summary>
        /// Launch argument that arrives either from Prepare or from an ImportTokenFromFile message.
        /// NavigateToView sets it to null after a JSON link import or a .sdtid import. The toast
        /// and ctkip/ctf routes leave it unchanged.
        /// </summary>
        private string parameter;
        /// <summary>
        /// Initial value of MainDialogTitle until a caller assigns another.
        /// </summary>
        private string _dialogTitle = "RSA Authenticator";
        private string _homeContent;
        /// <summary>
        /// Set to true in ProcessDSTMigrationStatus when the migration reports Success.
        /// </summary>
        private bool _dstMigrationSuccess = false;
        /// <summary>
        /// Set to true in PerformDSTMigration just before navigating to the device-password prompt;
        /// nothing here sets it back to false.
        /// </summary>
        private bool _isDSTMigrationRequirePassword = false;
        private bool _isSoftwareTokencodeImportFromGPO = false;
        /// <summary>
        /// True once a file path has arrived through an ImportTokenFromFile message. NavigateToView
        /// copies it into the import model and the launch singleton. The .sdtid branch sets it back
        /// to false after using it.
        /// </summary>
        private bool isAppRunningAlready;
        #endregion
        #region Public Properties
        /// <summary>
        /// Each invocation builds a new ShutdownService and passes it the window's CancelEventArgs.
        /// </summary>
        public IMvxCommand<CancelEventArgs> WindowClosingCommand
        {
            get; private set;
        }
        /// <summary>
        /// Declared as a plain IMvxCommand but built as
        /// MvxCommand&lt;NavigationViewItemInvokedEventArgs&gt;. The view must therefore pass the
        /// pane's invoked-item args as the command parameter.
        /// </summary>
        public IMvxCommand NavigateToViewCommand
        {
            get; private set;
        }
        /// <summary>
        /// Runs NavigateToHomeView, which performs the EULA check and then the first-page routing.
        /// </summary>
        public IMvxCommand LoadWindowCommand
        {
            get; private set;
        }

        /// <summary>
        /// Set only by the toast branch of NavigateToView. While it is true, later calls skip both
        /// the default-location .sdtid import and PerformImportFromGPOOrMigration, and go straight
        /// to the authenticator list or the home page.
        /// </summary>
        private bool IsAppLaunchFromNotification { get; set; } = false;

        /// <summary>
        /// SetProperty raises PropertyChanged only when the new value differs. Every other setter
        /// in this class raises it on each assignment.
        /// </summary>
        public string MainDialogTitle
        {
            get
            {
                return _dialogTitle;
            }
            set
            {
                SetProperty(ref _dialogTitle, value);
            }
        }
        public string HomeContent
        {
            get { return _homeContent; }
            set { _homeContent = value; RaisePropertyChanged(() => HomeContent); }
        }

        private bool _navigationViewVisibility = true;
        /// <summary>
        /// Hidden while the EULA page is shown. It is shown again once the EULA is accepted, and on
        /// every ControlNavigationMenuVisibility message.
        /// </summary>
        public bool NavigationViewVisibility
        {
            get
            {
                return _navigationViewVisibility;
            }
            set
            {
                _navigationViewVisibility = value;
                RaisePropertyChanged(() => NavigationViewVisibility);
            }
        }


        private string _homeIcon;
        public string HomeIcon
        {
            get { return _homeIcon; }
            set { _homeIcon = value; RaisePropertyChanged(() => HomeIcon); }
        }

        private string _addAccountContent;
        public string AddAccountContent
        {
            get { return _addAccountContent; }
            set { _addAccountContent = value; RaisePropertyChanged(() => AddAccountContent); }
        }

        private string _addAccountIcon;
        public string AddAccountIcon
        {
            get { return _addAccountIcon; }
            set { _addAccountIcon = value; RaisePropertyChanged(() => AddAccountIcon); }
        }

        private string _aboutContent;
        public string AboutContent
        {
            get { return _aboutContent; }
            set { _aboutContent = value; RaisePropertyChanged(() => AboutContent); }
        }

        private string _aboutIcon;
        public string AboutIcon
        {
            get { return _aboutIcon; }
            set { _aboutIcon = value; RaisePropertyChanged(() => AboutIcon); }
        }

        private string _helpContent;
        public string HelpContent
        {
            get { return _helpContent; }
            set { _helpContent = value; RaisePropertyChanged(() => HelpContent); }
        }

        private string _helpIcon;
        public string HelpIcon
        {
            get { return _helpIcon; }
            set { _helpIcon = value; RaisePropertyChanged(() => HelpIcon); }
        }

        private string _settingsContent;
        public string SettingsContent
        {
            get { return _settingsContent; }
            set { _settingsContent = value; RaisePropertyChanged(() => SettingsContent); }
        }

        private string _settingsIcon;
        public string SettingsIcon
        {
            get { return _settingsIcon; }
            set { _settingsIcon = value; RaisePropertyChanged(() => SettingsIcon); }
        }

        private string _toolTipText;
        public string ToolTipText
        {
            get { return _toolTipText; }
            set { _toolTipText = value; RaisePropertyChanged(() => ToolTipText); }
        }
        /// <summary>
        /// Bindable window coordinates; no method in this class assigns them.
        /// </summary>
        private double _mainNavigationWindowLeft;
        public double MainNavigationWindowLeft
        {
            get
            {
                return _mainNavigationWindowLeft;
            }
            set
            {
                _mainNavigationWindowLeft = value;
                RaisePropertyChanged(() => MainNavigationWindowLeft);
            }
        }

        private double _mainNavigationWindowTop;
        public double MainNavigationWindowTop
        {
            get
            {
                return _mainNavigationWindowTop;
            }
            set
            {
                _mainNavigationWindowTop = value;
                RaisePropertyChanged(() => MainNavigationWindowTop);
            }
        }

        /// <summary>
        /// Like the other selection flags, this setter notifies even when the value is unchanged.
        /// The Help branch of NavigateToViewModel depends on that to re-assert a selection.
        /// </summary>
        private bool _isHomeSelected;
        public bool IsHomeSelected
        {
            get { return _isHomeSelected; }
            set
            {
                _isHomeSelected = value;
                RaisePropertyChanged(() => IsHomeSelected);

            }
        }

        private bool _isAddAccountSelected;
        public bool IsAddAccountSelected
        {
            get { return _isAddAccountSelected; }
            set
            {
                _isAddAccountSelected = value;
                RaisePropertyChanged(() => IsAddAccountSelected);

            }
        }

        private bool _isAboutSelected;
        public bool IsAboutSelected
        {
            get { return _isAboutSelected; }
            set
            {
                _isAboutSelected = value;
                RaisePropertyChanged(() => IsAboutSelected);
            }
        }

        private bool _isSettingsSelected;
        public bool IsSettingsSelected
        {
            get { return _isSettingsSelected; }
            set
            {
                _isSettingsSelected = value;
                RaisePropertyChanged(() => IsSettingsSelected);

            }
        }
        /// <summary>
        /// Receives ControlMainWindowMessage.EnableMainView unchanged, so a true message value
        /// leaves this flag true. It starts as true.
        /// </summary>
        private bool _disableMFAAuthControls = true;
        public bool DisableMFAAuthControls
        {
            get
            {
                return _disableMFAAuthControls;
            }
            set
            {
                _disableMFAAuthControls = value;
                RaisePropertyChanged(() => DisableMFAAuthControls);
            }

        }

        /// <summary>
        /// Set to false while a file-based or SID-based import runs. It only becomes true again
        /// when a ControlMenuItemMessage arrives with EnableMenuItems set.
        /// </summary>
        private bool _isMenuItemEnabled = true;
        public bool IsMenuItemEnabled
        {
            get
            {
                return _isMenuItemEnabled;
            }
            set
            {
                _isMenuItemEnabled = value;
                RaisePropertyChanged(() => IsMenuItemEnabled);
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Order matters here: commands and labels are set up first, then the subscriptions, then
        /// the product version is written into SingletonAppLaunchInfo. Four subscriptions deliver
        /// on the main thread; the tile-selection one does not.
        /// </summary>
        public MainNavigationViewModel(IMvxNavigationService navigationService, IMfaSecurIDService mfaSecurIDService, IMvxMessenger messenger, IPrivoDorLogger logger)
        : base(navigationService, mfaSecurIDService)
        {
            mvxMessenger = messenger;
            LoadWindowCommand = new MvxCommand(NavigateToHomeView);

            NavigateToViewCommand = new MvxCommand<NavigationViewItemInvokedEventArgs> (NavigateToViewModel);
            WindowClosingCommand = new MvxCommand<CancelEventArgs>((args) => new ShutdownService().MainWindowClosing(args));
         
            // Fills the backing fields directly and raises no notifications, which is enough
            // because no view is bound yet while the constructor runs.
            LoadMenuItems();
            _controlMainViewToken = mvxMessenger.SubscribeOnMainThread<ControlMainWindowMessage>(ControlMainWindow);
            // Plain Subscribe delivers on the publisher's thread, so UpdateSelectedTile can run
            // off the UI thread, unlike the other four handlers.
            mvxSubscriptionToken = mvxMessenger.Subscribe<ControlSelectionOfTilesMessage>(UpdateSelectedTile);
            _controlNavigationMenuVisibilityToken = mvxMessenger.SubscribeOnMainThread<ControlNavigationMenuVisibility>(ControlNavigationMenuView);
            _controlNavigationMenuToken = mvxMessenger.SubscribeOnMainThread<ControlMenuItemMessage>(ControlMenuItemView);
            _importTokenFromFileToken = mvxMessenger.SubscribeOnMainThread<ImportTokenFromFile>(ImportTokenFromFileView);

            // Package.Current is read only after confirming the process runs as a packaged app,
            // because that property is unavailable without package identity.
            if(DesktopBridgeHelper.IsRunningAsStoreApp())
            {
                var version = Package.Current.Id.Version;
                SingletonAppLaunchInfo.Instance.VersionOfTheProduct = $"{version.Major}.{version.Minor}";
                SingletonAppLaunchInfo.Instance.FullVersionOfTheProduct = $"{version.Major}.{version.Minor}.{version.Build}";
            }
            else
            {
                // Outside a package, the executing assembly's version is formatted the same way:
                // major.minor and major.minor.build.
                var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                SingletonAppLaunchInfo.Instance.VersionOfTheProduct = $"{version.Major}.{version.Minor}";
                SingletonAppLaunchInfo.Instance.FullVersionOfTheProduct = $"{version.Major}.{version.Minor}.{version.Build}";
            }
        }
        #endregion

        public override void Prepare()
        {
            //do not remove, keep it for future use
        }

        /// <summary>
        /// Stores the window's screen position on a singleton so other view models can read it.
        /// </summary>
        public void SetWindowPositionObject(Point pointOnScreen)
        {
            SingletonAmOtpAuthPwdToken.Instance.PointOnTheScreen = pointOnScreen;
        }

        /// <summary>
        /// Records the height on the singleton before publishing, so subscribers reading the
        /// singleton while handling HeightNeedsToBeAdjustedMessage already see the new value.
        /// </summary>
        public void SetWindowHeight(double height)
        {
            SingletonAmOtpAuthPwdToken.Instance.CurrentWindowHeight = height;

            var message = new HeightNeedsToBeAdjustedMessage(this, height);
            _messenger.Publish(message);
        }

        /// <summary>
        /// Each call adds one more handler. Calling it twice without OnViewClosing makes
        /// OnHwAuthenticatorChanged run twice per event.
        /// </summary>
        public void OnViewLoaded()
        {
            MfaSecurIDService.HwAuthenticatorChanged += OnHwAuthenticatorChanged;
        }

        /// <summary>
        /// When you subscribe to events such as OnViewLoaded(),
        /// you are responsible to dispose of the subscription to avoid the memory leak.
        /// This is because subscribe will add the subscription to delegates inside the subscriber.
        /// Otherwise once the subscriber destructs, it will cause memory leak 
        /// by keeping the subscriber alive due to other subscribe event’s delegates connected with it.
        /// </summary>
        public void OnViewClosing()
        {
            MfaSecurIDService.HwAuthenticatorChanged -= OnHwAuthenticatorChanged;
        }

        /// <summary>
        /// Recomputes the shared hardware-access flags whenever the service reports a change. The
        /// FIDO service check runs only when at least one hardware authenticator exists; otherwise
        /// the two FIDO flags keep their previous values while IsHardwareAccessable becomes false.
        /// </summary>
        private void OnHwAuthenticatorChanged(object sender, EventArgs e)
        {
            var hwAuthenticators = MfaSecurIDService.GetAuthenticators<HwAuthenticator>();

            if (hwAuthenticators != null && hwAuthenticators.Count() > 0)
            {
                string version = string.Empty;
                SingletonIsHardwareAccessable.Instance.IsFidoManagementServiceInstalled = MfaSecurIDService.CheckIfFidoServiceInstalled(out version);
                SingletonIsHardwareAccessable.Instance.IsUnsupportedFidoServiceVersionDetected = SingletonIsHardwareAccessable.Instance.IsFidoManagementServiceInstalled && !string.IsNullOrEmpty(version) && version == "1.0.0.173";
            }

            // Only the first hardware authenticator's CanAccessHardware is consulted. Example: two
            // authenticators where only the second can access hardware still yield false.
            if (hwAuthenticators != null && hwAuthenticators.Count() > 0 && hwAuthenticators[0].CanAccessHardware && !SingletonIsHardwareAccessable.Instance.IsUnsupportedFidoServiceVersionDetected)
            {
                SingletonIsHardwareAccessable.Instance.IsHardwareAccessable = true;
            }
            else
            {
                SingletonIsHardwareAccessable.Instance.IsHardwareAccessable = false;
            }
        }

        /// <summary>
        /// Handles a file opened while the app is running. A null or empty FilePath does nothing.
        /// Otherwise the path replaces the launch parameter and the window is brought forward. Then
        /// the same EULA gate as NavigateToHomeView runs, and NavigateToView takes the .sdtid
        /// already-running branch. Any exception ends the handler quietly, and the finally block
        /// still disposes and clears the database client.
        /// </summary>
        private void ImportTokenFromFileView(ImportTokenFromFile obj)
        {
            try
            {
                if (!string.IsNullOrEmpty(obj.FilePath))
                {
                    if (obj.FilePath != null)
                    {
                        parameter = obj.FilePath;
                        isAppRunningAlready = true; //file is import from the app launched from start screen
                    }
                    // Activates the window, then restores it if minimized. Both calls use the
                    // current process's main window handle, and their return values are ignored.
                    Process current = Process.GetCurrentProcess();
                    SetForegroundWindow(current.MainWindowHandle);
                    ShowWindowAsync(current.MainWindowHandle, 9 /*SW_RESTORE*/);
                    // A new client is created for this call only, because the finally block below
                    // disposes it and sets the field to null.
                    _ixbeTraClientID = new SecurIDAccessClientDb();
                    _ixbeTraClientID.Initialize();
                    var eulaStatus = _ixbeTraClientID.GetEulaSettings();
                    if (!eulaStatus.EulaAccepted)
                    {
                        NavigationViewVisibility = false;
                        NavigationService.Navigate<EulaViewModel>();
                    }
                    else
                    {
                        NavigationViewVisibility = true;
                        NavigateToView();
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                _ixbeTraClientID?.Dispose();
                _ixbeTraClientID = null;
            }

        }

        /// <summary>
        /// Win32 entry points used only by ImportTokenFromFileView.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// The framework calls this with the navigation parameter before Initialize. The stored
        /// value is read later by NavigateToView, once the EULA check passes.
        /// </summary>
        public override void Prepare(string parameter)
        {
            this.parameter = parameter;
            Console.WriteLine(parameter);
        }

        #region Public Methods

        /// <summary>
        /// Adds nothing beyond the base initialization.
        /// </summary>
        public override async Task Initialize()
        {
            await base.Initialize();
        }
        #endregion

        #region Private Methods and commands
        /// <summary>
        /// Both the Add label and the tooltip use the same resource string. Three icons are plain
        /// strings, and the About and Settings icons are each a single character built from a code
        /// point.
        /// </summary>
        private void LoadMenuItems()
        {
            _homeContent = Resources.Nav_Btn_Home_Text;
            _homeIcon = "Home";
            _addAccountContent = Resources.Add_Account_Page_Header;
            _toolTipText = Resources.Add_Account_Page_Header;
            _addAccountIcon = "Add";
            _aboutContent = Resources.Nav_Btn_About_Text;
            _aboutIcon = char.ConvertFromUtf32(59718);
            _helpContent = Resources.Nav_Btn_Help_Text;
            _helpIcon = "Help";
            _settingsContent = Resources.SettingsTag;
            _settingsIcon = char.ConvertFromUtf32(59155);
        }


        /// <summary>
        /// Routes a pane click by casting InvokedItem to a TextBlock and comparing its Text
        /// ordinally with the localized resource strings. Pane items must therefore be TextBlocks
        /// whose text exactly matches those resources in the current language. Text matching none
        /// of them does nothing, and a non-TextBlock item throws an exception that the empty catch
        /// discards. Clicking the item for the page already shown only logs, so that page is not
        /// reloaded.
        /// </summary>
        private void NavigateToViewModel(NavigationViewItemInvokedEventArgs invokedItemargs)
        {
            using (var logContext = new PrivoDorLogContext(_logger, GetType()))
            {
                try
                {
                    if (null != invokedItemargs)
                    {
                        string navViewSelection = ((System.Windows.Controls.TextBlock)(invokedItemargs.InvokedItem)).Text;

                        if (navViewSelection.Equals(Resources.Nav_Btn_Home_Text, StringComparison.Ordinal))
                        {
                            // The Credential and Ds100 pages count as Home, so clicking Home from
                            // them does not navigate.
                            var pageContext = SingletonAppLaunchInfo.Instance.CurrentPageContext;
                            if (pageContext == CurrentPageContext.HomePage ||
                                pageContext == CurrentPageContext.CredentialPage ||
                                pageContext == CurrentPageContext.Ds100Page)
                            {
                                logContext.LogInfo("User clicked on Home Navigation button when Home Screen is in Context. Hence NOT refreshing, staying in same screen.");
                            }
                            else
                            {
                                // Outside those pages, Home means the authenticator list when any
                                // authenticator exists, and the home page when none does.
                                var mfaAuthenticators = MfaSecurIDService.GetAuthenticators();

                                if (mfaAuthenticators.Length > 0)
                                {
                                    NavigationService.Navigate<MfaAuthenticatorsViewModel>();
                                }
                                else
                                {
                                    NavigationService.Navigate<HomeViewModel>();
                                }
                            }

                        }
                        else if (navViewSelection.Equals(Resources.Add_Account_Page_Header, StringComparison.Ordinal))
                        {
                            // Both add-credential pages count as being on Add, so clicking Add
                            // from either one stays put.
                            var pageContext = SingletonAppLaunchInfo.Instance.CurrentPageContext;
                            if (pageContext == CurrentPageContext.AddCredentialEnterDetailsPage ||
                                pageContext == CurrentPageContext.AddCredentialImportStdidPage)
                            {
                                logContext.LogInfo("User clicked on Add Credential Navigation button when Add Credential Screen is in Context. Hence NOT refreshing, staying in same screen.");
                            }
                            else
                            {
                                NavigationService.Navigate<AddAccountViewModel>();
                            }
                        }
                        else if (navViewSelection.Equals(Resources.Nav_Btn_About_Text, StringComparison.Ordinal))
                        {
                            if(SingletonAppLaunchInfo.Instance.CurrentPageContext == CurrentPageContext.AboutPage)
                            {
                                logContext.LogInfo("User clicked on About Navigation button when About Screen is in Context. Hence NOT refreshing, staying in same screen.");
                            }
                            else
                            {
                                NavigationService.Navigate<AboutViewModel>();
                            }
                        }                        
                        else if (navViewSelection.Equals(Resources.Nav_Btn_Help_Text, StringComparison.Ordinal))
                        {
                            // The Help item maps the current page to a help type and re-selects
                            // that page's pane item. Pages not listed, for example one where
                            // CurrentPageContext is still its initial value, fall to
                            // DefaultLanding with Home selected.
                            LocalUserHelpType helpType = LocalUserHelpType.MainHelp;
                            var pageContext = SingletonAppLaunchInfo.Instance.CurrentPageContext;
                            switch (pageContext)
                            {
                                case CurrentPageContext.HomePage:
                                case CurrentPageContext.CredentialPage:
                                    helpType = LocalUserHelpType.MainHelp;
                                    // Setting true, false, then true raises three change
                                    // notifications and leaves the flag true. A bound control
                                    // therefore sees a change even when the flag was already true
                                    // before the click. Each case below repeats this pattern for
                                    // its own flag.
                                    IsHomeSelected = true;
                                    IsHomeSelected = false;
                                    IsHomeSelected = true;
                                    break;
                                case CurrentPageContext.AboutPage:
                                    helpType = LocalUserHelpType.AboutPageHelp;
                                    IsAboutSelected = true;
                                    IsAboutSelected = false;
                                    IsAboutSelected = true;
                                    break;
                                case CurrentPageContext.AddCredentialEnterDetailsPage:
                                    helpType = LocalUserHelpType.AddCredEnterDetailsHelp;
                                    IsAddAccountSelected = true;
                                    IsAddAccountSelected = false;
                                    IsAddAccountSelected = true;
                                    break;
                                case CurrentPageContext.AddCredentialImportStdidPage:
                                    helpType = LocalUserHelpType.AddCredImportStdidHelp;
                                    IsAddAccountSelected = true;
                                    IsAddAccountSelected = false;
                                    IsAddAccountSelected = true;
                                    break;
                                case CurrentPageContext.SettingsPage:
                                    helpType = LocalUserHelpType.SettingsPageHelp;
                                    IsSettingsSelected = true;
                                    IsSettingsSelected = false;
                                    IsSettingsSelected = true;
                                    break;                              
                                // The device-password page re-selects Settings, the same pane item
                                // as the Settings page, but opens its own help type.
                                case CurrentPageContext.DevicePwdPage:
                                    helpType = LocalUserHelpType.SettingsDevicePwdHelp;
                                    IsSettingsSelected = true;
                                    IsSettingsSelected = false;
                                    IsSettingsSelected = true;
                                    break;
                                case CurrentPageContext.Ds100Page:
                                    helpType = LocalUserHelpType.Ds100MainHelp;
                                    IsHomeSelected = true;
                                    IsHomeSelected = false;
                                    IsHomeSelected = true;
                                    break;
                                default:
                                    helpType = LocalUserHelpType.DefaultLanding;
                                    IsHomeSelected = true;
                                    IsHomeSelected = false;
                                    IsHomeSelected = true;
                                    break;
                            }

                            // When the help window is already open, the help type is published as
                            // a message instead of opening a second window. The message goes out
                            // on mvxMessenger, which is null after ViewDisappearing.
                            if (SingletonAppLaunchInfo.Instance.IsLocalUserHelpWindowOpened)
                            {
                                //Bring to focus the Help Window, user clicked on Help Nav Item.
                                UserClickedOnHelpNavItemMessage localUserHelpMessage = new UserClickedOnHelpNavItemMessage(this, helpType);
                                mvxMessenger.Publish(localUserHelpMessage);
                            }
                            else
                            {
                                // The help type computed above travels to the help view model as
                                // its navigation parameter.
                                LocalUserHelpNavigateParam localUserHelpNavigateParam = new LocalUserHelpNavigateParam();
                                localUserHelpNavigateParam.localUserHelpType = helpType;
                                NavigationService.Navigate<LocalUserHelpViewModel, LocalUserHelpNavigateParam>(localUserHelpNavigateParam);
                            }
                        }
                        else if (navViewSelection.Equals(Resources.SettingsTag, StringComparison.Ordinal))
                        {
                            // The device-password page counts as being on Settings, so clicking
                            // Settings there stays put.
                            var pageContext = SingletonAppLaunchInfo.Instance.CurrentPageContext;
                            if (pageContext == CurrentPageContext.SettingsPage ||
                                pageContext == CurrentPageContext.DevicePwdPage)
                            {
                                logContext.LogInfo("User clicked on Settings Navigation button when Settings Screen is in Context. Hence NOT refreshing, staying in same screen.");
                            }
                            else
                            {
                                NavigationService.Navigate<SettingsViewModel>();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Runs on window load. A not-accepted EULA hides the pane and shows the EULA page;
        /// otherwise the pane is shown and NavigateToView chooses the page. If the client or the
        /// EULA query throws, nothing navigates. The finally block disposes whatever client was
        /// created and clears the field.
        /// </summary>
        private void NavigateToHomeView()
        {
            try
            {
                _ixbeTraClientID = new SecurIDAccessClientDb();
                _ixbeTraClientID.Initialize();
                var eulaStatus = _ixbeTraClientID.GetEulaSettings();
                if (!eulaStatus.EulaAccepted)
                {
                    NavigationViewVisibility = false;
                    NavigationService.Navigate<EulaViewModel>();
                }
                else
                {
                    NavigationViewVisibility = true;
                    NavigateToView();
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                _ixbeTraClientID?.Dispose();
                _ixbeTraClientID = null;
            }
        }

        /// <summary>
        /// Enables or disables the pane items from the message's EnableMenuItems value.
        /// </summary>
        private void ControlMenuItemView(ControlMenuItemMessage obj)
        {
            IsMenuItemEnabled = obj.EnableMenuItems;
        }

        /// <summary>
        /// Always shows the pane. It then asks storage to move every MfaAuthenticator to the bottom
        /// of the list, one call per authenticator in the order GetAuthenticators returns them.
        /// Non-MFA and null entries are skipped. If the loop throws, the remaining moves are
        /// skipped, but NavigateToView still runs because it sits after the try block.
        /// </summary>
        private void ControlNavigationMenuView(ControlNavigationMenuVisibility obj)
        {
            NavigationViewVisibility = true; //set this to false to hide navigation bar in NavigationView control.

            //Move all MFA Authenticators to bottom of the list
            try
            {
                var mfaAuthenticators = MfaSecurIDService.GetAuthenticators<Authenticator>();
                _ixbeTraClientID = new SecurIDAccessClientDb();
                _ixbeTraClientID.Initialize();
                foreach (Authenticator eachAuthenticator in mfaAuthenticators)
                {
                    //Check for MFA Authenticator
                    if ((eachAuthenticator != null) && (eachAuthenticator is MfaAuthenticator))
                    {
                        _ixbeTraClientID.UpdateStorageToAddOnBottom(eachAuthenticator.UniqueId);
                    }
                }
            }
            catch (Exception ex)
            {
            }
            finally
            {
                _ixbeTraClientID.Dispose();
            }

            NavigateToView();
        }

        /// <summary>
        /// Chooses the page in priority order; the first rule that applies wins. A firmware upgrade
        /// in progress blocks everything. After that come a toast activation, a custom-scheme link,
        /// a .sdtid path, default-location .sdtid files, and finally
        /// PerformImportFromGPOOrMigration or the fixed fallback page. Any exception ends the
        /// method without navigating.
        /// </summary>
        private void NavigateToView()
        {
            using (var logContext = new PrivoDorLogContext(_logger, GetType()))
            {
                try
                {
                    if(SingletonDs100FirmwareUpdateInfo.Instance.IsFirmwareUpgradeInProgress)
                    {
                        logContext.LogError("Firmware Upgrade In Progress, hence ignoring the user activity.");
                        return;
                    }
                    ImportCredentialsOnLaunchConfigurationsModel importCredentialsOnLaunchConfigurationsModel = new ImportCredentialsOnLaunchConfigurationsModel();
                    // Default-location files are collected on every call, even when an earlier
                    // rule handles the parameter.
                    var sdtidArgsFromGlobalLocation = GetSDTIDfilesFromDefaultLocation();
                    // Single-element array holding the current parameter, which may be null. Only
                    // the .sdtid branch reads it.
                    var sdtidArgs = new string[] { parameter };

                    bool isGlobalLocation = false;
                    // A parameter containing ".sdtid" anywhere is never treated as a link below,
                    // even when it starts with a custom scheme.
                    if (!string.IsNullOrEmpty(parameter) && parameter.Contains(".sdtid"))
                    {
                        isGlobalLocation = true;
                    }

                    // Propagates the already-running state before any branch runs, so the
                    // add-account page and later checks see it.
                    if (isAppRunningAlready)
                    {
                        importCredentialsOnLaunchConfigurationsModel.IsRegistrationInvokedWhenAppIsRunning = isAppRunningAlready;
                        SingletonAppLaunchInfo.Instance.IsAppAlreadyRunning = isAppRunningAlready;
                        SingletonAppLaunchInfo.Instance.IsNotAppLaunchedFromStartMenu = false;
                    }
                    //Toast Notification Quick Action Button click event
                    if (!string.IsNullOrEmpty(parameter) && parameter.Contains("ToastActivated"))
                    {
                        IsAppLaunchFromNotification = true;
                        SingletonAppLaunchInfo.Instance.IsNotAppLaunchedFromStartMenu = true;
                        return;
                    }
                    else if (!string.IsNullOrEmpty(parameter) && (parameter.StartsWith("securidauthenticator") || parameter.StartsWith("rsaauthenticator")) && parameter.Contains('?') && !isGlobalLocation)
                    {
                        // Requires one of the two scheme prefixes (a case-sensitive check) and a
                        // '?'. A link that is neither a json nor a ctkip/ctf link falls out of
                        // this block without navigating anywhere.
                        using (MfaAuthenticatorModel mfaAuthenticatorModel = new MfaAuthenticatorModel())
                        {
                            var queryValue = parameter.Split('?')[1];
                            if (parameter.Contains("://json"))
                            {
                                // The query must be Base64 of UTF-8 JSON carrying user, company
                                // and activationCode fields. Invalid Base64 or invalid JSON
                                // throws, which the outer catch swallows, so nothing navigates.
                                byte[] decodedBytes = Convert.FromBase64String(queryValue);
                                var jsonstring = Encoding.UTF8.GetString(decodedBytes);
                                dynamic json = JObject.Parse(jsonstring);
                                importCredentialsOnLaunchConfigurationsModel.IsDS100LaunchTheApp = true;
                                mfaAuthenticatorModel.UserEmail = json.user;
                                mfaAuthenticatorModel.CompanyName = json.company;
                                mfaAuthenticatorModel.RegistrationCode = json.activationCode;
                                mfaAuthenticatorModel.ImportCredentialsOnLaunchConfigurationsModel = importCredentialsOnLaunchConfigurationsModel;
                                // Cleared so that a later call does not register the same link
                                // again. IsAppOpenedFromMyPage is set only when this is not an
                                // already-running import.
                                parameter = null;
                                if (!isAppRunningAlready)
                                {
                                    SingletonAppLaunchInfo.Instance.IsAppOpenedFromMyPage = true;
                                }
                                NavigationService.Navigate<AddAccountViewModel, MfaAuthenticatorModel>(mfaAuthenticatorModel);
                                return;
                            }
                            if (parameter.Contains("://ctkip") || parameter.Contains("://ctf"))
                            {
                                logContext.LogInfo("Checking for ctkip or ctf soft token registration.");
                                // Only the part before the first '?' is logged. The full link,
                                // query included, goes to the add-account page in
                                // DataInTheLinkClicked for parsing there.
                                logContext.LogInfo("URL clicked is: " + parameter.Split('?')[0]);
                                importCredentialsOnLaunchConfigurationsModel.IsSoftTokenImportFromCustomProtocol = true;
                                importCredentialsOnLaunchConfigurationsModel.DataInTheLinkClicked = parameter;
                                if (!isAppRunningAlready)
                                {
                                    SingletonAppLaunchInfo.Instance.IsAppOpenedFromMyPage = true;
                                }
                                mfaAuthenticatorModel.ImportCredentialsOnLaunchConfigurationsModel = importCredentialsOnLaunchConfigurationsModel;
                                NavigationService.Navigate<AddAccountViewModel, MfaAuthenticatorModel>(mfaAuthenticatorModel);
                                return;
                            }
                        }
                    }
                    //Raw .SDTID File Registration
                    else if (!string.IsNullOrEmpty(parameter) && parameter.Contains(".sdtid"))
                    {
                        // In the already-running case only the one clicked file is imported. The
                        // flag is reset so the next call is treated as a fresh launch unless
                        // another ImportTokenFromFile message sets it again.
                        if (isAppRunningAlready)
                        {
                            //From second instances Env: Application is running and user clicked on the .sdtid file from File Explorer.
                            importCredentialsOnLaunchConfigurationsModel.SdtidFiles = sdtidArgs.ToList();
                            isAppRunningAlready = false;
                        }
                        else
                        {
                            //From First instance Env: Application was NOT running and user triggered the execution by clicking on a .sdtid file from File Explorer.
                            //User wants to add Software Tokencode from Global Location(Not from specific location) - Pick all the available SDTID files in the default location. 
                            SingletonAppLaunchInfo.Instance.IsNotAppLaunchedFromStartMenu = true;
                            IsMenuItemEnabled = false;
                            // Puts the clicked file first and removes its duplicate from the
                            // default-location list. Example: default files [a.sdtid, b.sdtid] and
                            // a click on b.sdtid give [b.sdtid, a.sdtid]. A click on c.sdtid gives
                            // [c.sdtid, a.sdtid, b.sdtid].
                            List<string> userSelection = sdtidArgs.ToList() ?? Enumerable.Empty<string>().ToList();
                            List<string> defaultFilepathsFromGlobalLocation = (sdtidArgsFromGlobalLocation ?? Enumerable.Empty<string>()).ToList();
                            foreach (string userSelectedFile in userSelection)
                            {
                                foreach (string filePath in userSelection)
                                {
                                    if (filePath.Equals(userSelectedFile))
                                    {
                                        defaultFilepathsFromGlobalLocation.Remove(filePath);
                                    }
                                }
                                defaultFilepathsFromGlobalLocation.Insert(0, userSelectedFile);
                            }
                            importCredentialsOnLaunchConfigurationsModel.SdtidFiles = defaultFilepathsFromGlobalLocation;
                        }
                        // The path is cleared so a later call does not import the same file again.
                        parameter = null;
                        // Both .sdtid paths converge here and open the authenticator list with a
                        // file-based import request, passed as its BaseMfaAuthViewModelParam.
                        importCredentialsOnLaunchConfigurationsModel.IsSoftwareTokenFileBasedImport = true;
                        AddAccountNavigateParameter addAccountNavigateParameter = new AddAccountNavigateParameter();
                        addAccountNavigateParameter.ImportCredentialsOnLaunchConfigurationsModel = importCredentialsOnLaunchConfigurationsModel;
                        NavigationService.Navigate<MfaAuthenticatorsViewModel, BaseMfaAuthViewModelParam>(addAccountNavigateParameter);

                    }
                    else if (sdtidArgsFromGlobalLocation.Count() > 0 && !IsAppLaunchFromNotification)
                    {
                        AddAccountNavigateParameter addAccountNavigateParameter = new AddAccountNavigateParameter();
                        //Scenario 1: User environment is migration situation - RSA Authenticator app is launched from start menu when existing Windows users have credentials in default location
                        //Scenario 2: User environment is GPO deployment situation - RSA Authenticator app is launched from start menu when there are new Windows users, must have 'filePath' key in GPO
                        importCredentialsOnLaunchConfigurationsModel.SdtidFiles = sdtidArgsFromGlobalLocation.ToList();

                        importCredentialsOnLaunchConfigurationsModel.IsSoftwareTokenFileBasedImport = true;
                        IsMenuItemEnabled = false;
                        addAccountNavigateParameter.ImportCredentialsOnLaunchConfigurationsModel = importCredentialsOnLaunchConfigurationsModel;
                        NavigationService.Navigate<MfaAuthenticatorsViewModel, BaseMfaAuthViewModelParam>(addAccountNavigateParameter);
                    }
                    else if (MfaSecurIDService.GetAuthenticators().Length > 0)
                    {
                        if (!IsAppLaunchFromNotification)
                        {
                            PerformImportFromGPOOrMigration();
                        }
                        else
                        {
                            NavigationService.Navigate<MfaAuthenticatorsViewModel>();
                        }
                    }
                    else
                    {
                        if (!IsAppLaunchFromNotification)
                        {
                            PerformImportFromGPOOrMigration();
                        }
                        else
                        {
                            NavigationService.Navigate<HomeViewModel>();
                        }
                    }
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Outcomes: when ListOfSoftwareTokens is null, migration runs. A non-empty list whose
        /// credentials are not expired also leads to migration. Otherwise, a valid ctkip URL with
        /// SID activation enabled starts a SID-based import with the menu disabled; any other case
        /// falls through to migration. If the SID check throws, the empty catch leaves the window
        /// without navigating.
        /// </summary>
        private void PerformImportFromGPOOrMigration()
        {
            //First try: Try to import from GPO File registration driven by assertion is prioritized. 
            //If there is no file or users already imported software tokencodes from an assertion, then go for second priority - Software Tokencode DST Migration
            using (var logContext = new PrivoDorLogContext(_logger, GetType()))
            {
                try
                {
                    ImportCredentialsOnLaunchConfigurationsModel importCredentialsOnLaunchConfigurationsModel = new ImportCredentialsOnLaunchConfigurationsModel();
                    // This check runs on every launch that reaches this point, including those
                    // that end in plain migration.
                    UserSIDForActivationCodeModel userSIDForActivationCodeModel = MfaSecurIDService.CheckUserSIDImportNeedsToBePerformed();
                    if (userSIDForActivationCodeModel.ListOfSoftwareTokens != null)
                    {
                        if (userSIDForActivationCodeModel.ListOfSoftwareTokens.Count > 0 && userSIDForActivationCodeModel.IsSoftwareCredentialsAreNotExpired)
                        {
                            //Import already performed, restricting from registering again.
                            PerformDSTMigration();
                            return;
                        }
                        else
                        {
                            if (userSIDForActivationCodeModel.IsCtkipUrlIsValid && userSIDForActivationCodeModel.IsUserSIDAsActivationCodeEnabled)
                            {
                                IsMenuItemEnabled = false;
                                importCredentialsOnLaunchConfigurationsModel.IsUserSIDBasedCredentialsImport = true;
                                importCredentialsOnLaunchConfigurationsModel.CTKIPURL = userSIDForActivationCodeModel.CtkipUrl;
                                AddAccountNavigateParameter addAccountNavigateParameter = new AddAccountNavigateParameter();
                                addAccountNavigateParameter.ImportCredentialsOnLaunchConfigurationsModel = importCredentialsOnLaunchConfigurationsModel;
                                NavigationService.Navigate<MfaAuthenticatorsViewModel,BaseMfaAuthViewModelParam>(addAccountNavigateParameter);
                                return;
                            }
                        }
                    }

                    //FallBack Scenario: Import not performed, navigate to DST Software Tokencode migration
                    PerformDSTMigration();
                    return;
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Shared fallback used after migration finishes, fails, or is not needed.
        /// </summary>
        private void NavigateToMFAOrHomeViewPage()
        {
            #region Navigate to MFA Authenticator or Home View page
            if (MfaSecurIDService.GetAuthenticators().Length > 0)
            {
                NavigationService.Navigate<MfaAuthenticatorsViewModel>();
            }
            else
            {
                NavigationService.Navigate<HomeViewModel>();
            }
            #endregion
        }

        /// <summary>
        /// Runs only when the service reports that migration is both available and needed;
        /// otherwise it goes straight to the fallback page. A protected OTP auth password with no
        /// cached token on the singleton is checked first and asks for the SID device password.
        /// Next, a required device password sets _isDSTMigrationRequirePassword and asks for that
        /// password. Otherwise migration runs immediately.
        /// </summary>
        private void PerformDSTMigration()
        {
            using (var logContext = new PrivoDorLogContext(_logger, GetType()))
            {
                try
                {
                    if (MfaSecurIDService.IsDesktopSoftwareTokenMigrationAvailableAndNeeded())
                    {
                        if (EVREREN.SecurID.SoftwareTokenAuthenticator.IsOtpAuthPasswordProtected() && SingletonAmOtpAuthPwdToken.Instance.OtpAuthPwdToken == null)
                        {
                            var dSTMigrationPasswordNavigateParameter = new DSTMigrationPasswordNavigateParameter()
                            {
                                IsDSTMigrationRequiredPassword = false,
                                IsSIDAuthDevicePasswordRequired = true
                            };
                            NavigationService.Navigate<MfaAuthenticatorsViewModel, BaseMfaAuthViewModelParam>(dSTMigrationPasswordNavigateParameter);
                        }
                        else
                        {
                            if (MfaSecurIDService.IsDesktopSoftwareTokenDevicePasswordRequired())
                            {
                                _isDSTMigrationRequirePassword = true;
                                logContext.LogInfo("Password is required to migrate Desktop Software Tokencode credentials to RSA Authenticator App");
                                var dSTMigrationPasswordNavigateParameter = new DSTMigrationPasswordNavigateParameter()
                                {
                                    IsDSTMigrationRequiredPassword = true,
                                };
                                NavigationService.Navigate<MfaAuthenticatorsViewModel, BaseMfaAuthViewModelParam>(dSTMigrationPasswordNavigateParameter);
                            }
                            else
                            {
                                // A null argument migrates without a password; this path is
                                // reached only when the service reports no device password is
                                // required.
                                DesktopSoftwareTokenMigrationResult desktopSoftwareTokenMigrationResult = MfaSecurIDService.MigrateDesktopSoftwareTokens(null);
                                ProcessDSTMigrationStatus(desktopSoftwareTokenMigrationResult);
                            }
                        }
                    }
                    else
                    {
                        /// No DST Software Tokencode Migration Needed, continue with normal execution
                        NavigateToMFAOrHomeViewPage();
                    }
                    return;
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Turns a migration result into a page. Success stores the migrated tokens and shows a
        /// success dialog whose message is formatted with the token count; for example, three
        /// tokens put 3 into the message. DialogCredentialMaxReached and
        /// SuccessWithSomeCredentialsMigrated both show the max-reached dialog with the full
        /// result, but only the partial-success case stores tokens first. Every other status logs
        /// and falls back. Unlike the other catches in this class, this one logs the exception
        /// message.
        /// </summary>
        private void ProcessDSTMigrationStatus(DesktopSoftwareTokenMigrationResult desktopSoftwareTokenMigrationResult)
        {
            using (var logContext = new PrivoDorLogContext(_logger, GetType()))
            {
                try
                {
                    switch (desktopSoftwareTokenMigrationResult.MigrationStatus)
                    {
                        case DesktopSoftwareTokenMigrationStatus.Success:
                            _dstMigrationSuccess = true;
                            logContext.LogInfo("DST Migration is Successful");
                            // Storage is updated before navigating, so the authenticator list
                            // opened next can include the migrated tokens.
                            UpdateStorageWithMigratedSoftTokens(desktopSoftwareTokenMigrationResult.TokensMigrated);
                            var dSTMigrationSuccessNavigateParameter = new DialogNavigateParameter()
                            {
                                Title = Resources.AmMigrationSuccessHeading,
                                Message = string.Format(Resources.SoftTokenMigrationSuccessMessage, desktopSoftwareTokenMigrationResult.TokensMigrated.Count),
                                IsDialogVisible = true,
                                IsDSTMigrationCompleted = true
                            };
                            NavigationService.Navigate<MfaAuthenticatorsViewModel, BaseMfaAuthViewModelParam>(dSTMigrationSuccessNavigateParameter);
                            break;
                        case DesktopSoftwareTokenMigrationStatus.ErrorDstDbNotAvailable:
                            logContext.LogError("Desktop Software Tokencode database is not available.");
                            NavigateToMFAOrHomeViewPage();
                            break;
                        case DesktopSoftwareTokenMigrationStatus.ErrorGeneral:
                            logContext.LogError("Desktop Software Tokencode general error");
                            NavigateToMFAOrHomeViewPage();
                            break;
                        case DesktopSoftwareTokenMigrationStatus.ErrorNoHardTokenCredentials:
                            logContext.LogError("There are no Desktop Software Tokencode credentials are found to migrate to RSA Authenticator ");
                            NavigateToMFAOrHomeViewPage();
                            break;
                        case DesktopSoftwareTokenMigrationStatus.ErrorPasswordIncorrect:
                            logContext.LogError("Entered password to migrate Desktop Software Tokencode credentials to RSA Authenticator App is incorrect");
                            NavigateToMFAOrHomeViewPage();
                            break;
                        case DesktopSoftwareTokenMigrationStatus.ErrorHardTokenDecrypt:
                            logContext.LogError("Desktop Software Tokencode Credentials seed decyption is failed ");
                            NavigateToMFAOrHomeViewPage();
                            break;
                        // CredentialsMaxReached shows no dialog and falls back directly, unlike
                        // DialogCredentialMaxReached below.
                        case DesktopSoftwareTokenMigrationStatus.CredentialsMaxReached:
                            logContext.LogError("No credentials found to migrate");
                            NavigateToMFAOrHomeViewPage();
                            break;
                        case DesktopSoftwareTokenMigrationStatus.DialogCredentialMaxReached:
                            logContext.LogError("No credentials found to migrate");
                            var dSTMigrationMaxReachedNavigateParameter = new DialogNavigateParameter()
                            {
                                IsMaximumCredentialsReachedtoMigrateCredentials = true,
                                DesktopSoftwareTokenMigrationResult = desktopSoftwareTokenMigrationResult
                            };
                            NavigationService.Navigate<MfaAuthenticatorsViewModel, BaseMfaAuthViewModelParam>(dSTMigrationMaxReachedNavigateParameter);
                            break;
                        case DesktopSoftwareTokenMigrationStatus.SuccessWithSomeCredentialsMigrated:
                            logContext.LogError("No credentials found to migrate");
                            UpdateStorageWithMigratedSoftTokens(desktopSoftwareTokenMigrationResult.TokensMigrated);
                            var dSTMigrationSuccessPartialNavigateParameter = new DialogNavigateParameter()
                            {
                                IsMaximumCredentialsReachedtoMigrateCredentials = true,
                                DesktopSoftwareTokenMigrationResult = desktopSoftwareTokenMigrationResult
                            };
                            NavigationService.Navigate<MfaAuthenticatorsViewModel, BaseMfaAuthViewModelParam>(dSTMigrationSuccessPartialNavigateParameter);
                            break;
                        default:
                            logContext.LogInfo("Desktop Software tokencode migration Unsuccessful");
                            NavigateToMFAOrHomeViewPage();
                            break;
                    }
                    return;
                }
                catch (Exception ex)
                {
                    logContext.LogInfo("Caught Exception " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Handles only the Home and AddAccount icons; any other value is ignored. It sets a flag
        /// to true and never clears the others.
        /// </summary>
        private void UpdateSelectedTile(ControlSelectionOfTilesMessage obj)
        {
            switch (obj.NavigationIconSelected)
            {
                case NavigationIcons.Home:
                    IsHomeSelected = true;
                    break;
                case NavigationIcons.AddAccount:
                    IsAddAccountSelected = true;
                    break;
            }
        }

        /// <summary>
        /// Copies EnableMainView into DisableMFAAuthControls unchanged.
        /// </summary>
        private void ControlMainWindow(ControlMainWindowMessage obj)
        {
            DisableMFAAuthControls = obj.EnableMainView;
        }        
        #endregion

        #region Life Cycle
        /// <summary>
        /// Removes each of the five messenger subscriptions and disposes and nulls each token. It
        /// then purges the messenger and drops the reference to it. The HwAuthenticatorChanged
        /// handler is not touched here; only OnViewClosing removes it.
        /// </summary>
        public override void ViewDisappearing()
        {
            mvxMessenger.Unsubscribe<ControlMainWindowMessage>(_controlMainViewToken);
            _controlMainViewToken?.Dispose();
            _controlMainViewToken = null;

            mvxMessenger.Unsubscribe<ControlSelectionOfTilesMessage>(mvxSubscriptionToken);
            mvxSubscriptionToken?.Dispose();
            mvxSubscriptionToken = null;

            mvxMessenger.Unsubscribe<ControlNavigationMenuVisibility>(_controlNavigationMenuVisibilityToken);
            _controlNavigationMenuVisibilityToken?.Dispose();
            _controlNavigationMenuVisibilityToken = null;

            mvxMessenger.Unsubscribe<ControlMenuItemMessage>(_controlNavigationMenuToken);
            _controlNavigationMenuToken?.Dispose();
            _controlNavigationMenuToken = null;

            mvxMessenger.Unsubscribe<ImportTokenFromFile>(_importTokenFromFileToken);
            _importTokenFromFileToken?.Dispose();
            _importTokenFromFileToken = null;

            // Asks the messenger to drop subscriptions whose targets have been collected. The
            // reference is then set to null, so any later Help-window publish from this instance
            // has no messenger to use.
            mvxMessenger.RequestPurgeAll();
            mvxMessenger = null;

            this.Dispose();
            // Forces a full garbage collection after the view model has let go of its
            // subscriptions.
            GC.Collect();
        }

        public void Dispose()
        {

        }
        #endregion

    }
}
