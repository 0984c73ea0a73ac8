/*
 * Drives a help window whose content is a local help file path, optionally followed by a '#'
 * anchor chosen from a help-type value. Prepare sets the path first from the navigation parameter.
 * It is set again whenever a UserClickedOnHelpNavItemMessage arrives through a messenger
 * subscription that the constructor creates, ViewDisappearing removes and ViewAppearing restores.
 * OnViewLoaded and OnViewClosing attach and detach a handler for hardware authenticator changes,
 * which writes accessibility flags to a shared singleton. ViewAppearing also sets the title and
 * turns screen sharing on or off, based on the page context held in another singleton.
 */
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using PrivoDor.Core.Events;
using PrivoDor.Logging;
using PrivoDor.Core.Lang;
using PrivoDor.Core.Navigation_Parameters;
using PrivoDor.Core.Services;
using PrivoDor.Core.Singleton_Instances;
using PrivoDor.Core.Utilities;
using System;
using System.Linq;
using EVREREN.SecurID;

namespace PrivoDor.Core.ViewModels
{
    public class LocalUserHelpViewModel : BaseViewModel<LocalUserHelpNavigateParam>, IDisposable
    {
        #region Public Properties

        /// <summary>
        /// Token of the help-click subscription. Null means not subscribed, and ViewAppearing
        /// checks for that before subscribing again, so the constructor's subscription is not
        /// duplicated.
        /// </summary>
        private MvxSubscriptionToken _helpButtonClickedToken;
        private string _localUserHelpTitle;
        /// <summary>
        /// Help file path plus an optional anchor, as built by LoadLocalUserHelp. Every assignment
        /// raises a change notification, even when the value is the same.
        /// </summary>
        private string _localUserHelpSource;

        public string LocalUserHelpTitle
        {
            get => _localUserHelpTitle;
            set
            {
                _localUserHelpTitle = value;
                RaisePropertyChanged(() => LocalUserHelpTitle);
            }
        }

        public string LocalUserHelpSource
        {
            get => _localUserHelpSource;
            set
            {
                _localUserHelpSource = value;
                RaisePropertyChanged(() => LocalUserHelpSource);
            }
        }

        /// <summary>
        /// Starts true. The false-then-true toggle in ShowLocalUserHelp leaves the value true but
        /// raises two change notifications.
        /// </summary>
        public bool LocalUserHelpEnabled
        {
            get => _localUserHelpEnabled;
            set
            {
                _localUserHelpEnabled = value;
                RaisePropertyChanged(() => LocalUserHelpEnabled);
            }
        }

        #endregion Public Properties

        #region Private Members

        private IPrivoDorLogger _logger = new PrivoDorLoggerFactory().GetLogger();
        /// <summary>
        /// Resolved from the IoC container when the object is created. ViewDisappearing sets it to
        /// null, and ViewAppearing resolves it again if it is missing.
        /// </summary>
        private IMvxMessenger messenger = MvvmCross.Mvx.IoCProvider.Resolve<IMvxMessenger>();

        #endregion Private Members

        #region COnstructor

        private bool _localUserHelpEnabled = true;

        public LocalUserHelpViewModel(IMvxNavigationService navigationService, IMfaSecurIDService mfaSecurIDService) : base(navigationService, mfaSecurIDService)
        {
            // SubscribeOnMainThread delivers each message to ShowLocalUserHelp on the main thread,
            // so the property notifications it raises happen there.
            _helpButtonClickedToken = messenger.SubscribeOnMainThread<UserClickedOnHelpNavItemMessage>(ShowLocalUserHelp);
        }

        #endregion COnstructor

        #region Private Methods

        /// <summary>
        /// Handler for help-click messages. It rebuilds the source from the help type the message
        /// carries.
        /// </summary>
        private void ShowLocalUserHelp(UserClickedOnHelpNavItemMessage obj)
        {
            LoadLocalUserHelp(obj.LocalUserHelpType);
            // To Refresh Help Page using HACK
            // Making Local User  help false and then again making it true to refresh the page.
            LocalUserHelpEnabled = false;
            LocalUserHelpEnabled = true;
        }

        private void LoadLocalUserHelp(LocalUserHelpType localUserHelpType)
        {
            // The log context wraps the work. Any exception while building the path is logged with
            // its stack trace and swallowed, which leaves LocalUserHelpSource at its previous
            // value.
            using (var _ = new PrivoDorLogContext(_logger, GetType()))
            {
                try
                {
                    // Each case appends a fixed anchor to the same file path; for example,
                    // SettingsPageHelp gives the path plus "#Settings". MainHelp, DefaultLanding
                    // and any unlisted value use the bare path.
                    switch (localUserHelpType)
                    {
                        case LocalUserHelpType.AboutPageHelp:
                            LocalUserHelpSource = LocalUserHelpService.GetFilePathName() + "#logs";
                            break;

                        case LocalUserHelpType.AddCredEnterDetailsHelp:
                            LocalUserHelpSource = LocalUserHelpService.GetFilePathName() + "#Add";
                            break;

                        case LocalUserHelpType.SettingsPageHelp:
                            LocalUserHelpSource = LocalUserHelpService.GetFilePathName() + "#Settings";
                            break;

                        case LocalUserHelpType.MainHelp:
                            LocalUserHelpSource = LocalUserHelpService.GetFilePathName();
                            break;

                        case LocalUserHelpType.AddCredImportStdidHelp:
                            LocalUserHelpSource = LocalUserHelpService.GetFilePathName() + "#SDTID_File";
                            break;

                        case LocalUserHelpType.SettingsDevicePwdHelp:
                            LocalUserHelpSource = LocalUserHelpService.GetFilePathName() + "#Device";
                            break;

                        case LocalUserHelpType.Ds100MainHelp:
                            LocalUserHelpSource = LocalUserHelpService.GetFilePathName() + "#DS100";
                            break;

                        case LocalUserHelpType.DefaultLanding:
                        default:
                            LocalUserHelpSource = LocalUserHelpService.GetFilePathName();
                            break;
                    }
                }
                catch (Exception e)
                {
                    _.LogError("Exception Occured during opening of Local User Help: " + e.StackTrace);
                }
            }
        }

        #endregion Private Methods

        #region Public Methods

        public void OnViewLoaded()
        {
            // Each call adds another handler, so it should be paired with OnViewClosing. Two loads
            // without a close would run OnHwAuthenticatorChanged twice per event.
            MfaSecurIDService.HwAuthenticatorChanged += OnHwAuthenticatorChanged;
        }

        public void OnViewClosing()
        {
            MfaSecurIDService.HwAuthenticatorChanged -= OnHwAuthenticatorChanged; ;
        }

        private void OnHwAuthenticatorChanged(object sender, EventArgs e)
        {

            // Reads the current hardware authenticators. A null or empty result skips the service
            // check below and ends with IsHardwareAccessable set to false.
            HwAuthenticator[] tokens = MfaSecurIDService.GetAuthenticators<HwAuthenticator>();

            if (tokens != null && tokens.Count() > 0)
            {
                var outFidoServiceVersion = string.Empty;
                // Records whether the FIDO management service is installed and reports its
                // version. The version counts as unsupported only when the service is installed,
                // the version is non-empty and it equals one specific version string.
                SingletonIsHardwareAccessable.Instance.IsFidoManagementServiceInstalled = MfaSecurIDService.CheckIfFidoServiceInstalled(out outFidoServiceVersion);
                SingletonIsHardwareAccessable.Instance.IsUnsupportedFidoServiceVersionDetected = (SingletonIsHardwareAccessable.Instance.IsFidoManagementServiceInstalled
                      && !string.IsNullOrEmpty(outFidoServiceVersion) && outFidoServiceVersion == "1.0.0.173");
            }
            //Hardware is accessable and fido services are installed correctly
            if (tokens != null && tokens.Count() > 0 && tokens[0].CanAccessHardware && !SingletonIsHardwareAccessable.Instance.IsUnsupportedFidoServiceVersionDetected)
            {
                // Reached only when the first authenticator reports hardware access and no
                // unsupported service version has been flagged.
                SingletonIsHardwareAccessable.Instance.IsHardwareAccessable = true;
            }
            else
            {
                SingletonIsHardwareAccessable.Instance.IsHardwareAccessable = false;
            }
        }

        /// <summary>
        /// Prepare for Local User Help ViewModel
        /// </summary>
        /// <param name="parameter"></param>
        public override void Prepare(LocalUserHelpNavigateParam parameter)
        {
            using (var _ = new PrivoDorLogContext(_logger, GetType()))
            {
                _.LogInfo("Opening the Local User Help Window.");
                // Sets the initial source from the navigation parameter before the view appears.
                // Later changes arrive through messages.
                LoadLocalUserHelp(parameter.localUserHelpType);
            }
        }

        /// <summary>
        /// View appearing callback
        /// </summary>
        public override void ViewAppearing()
        {
            base.ViewAppearing();
            // After ViewDisappearing, the token is null and the messenger has been cleared, so the
            // messenger is resolved again before resubscribing.
            if (_helpButtonClickedToken == null)
            {
                messenger = messenger ?? MvvmCross.Mvx.IoCProvider.Resolve<IMvxMessenger>();
                _helpButtonClickedToken = messenger.SubscribeOnMainThread<UserClickedOnHelpNavItemMessage>(ShowLocalUserHelp);
            }
            LocalUserHelpTitle = "Sample Authenticator - " + Resources.Nav_Btn_Help_Text;

            // Screen sharing is decided by the page the help was opened from, as read from the
            // shared launch-info singleton. The four listed contexts turn it off, and any other
            // context turns it on.
            if (SingletonAppLaunchInfo.Instance.CurrentPageContext.Equals(CurrentPageContext.AddCredentialEnterDetailsPage) ||
                SingletonAppLaunchInfo.Instance.CurrentPageContext.Equals(CurrentPageContext.AddCredentialImportStdidPage) ||
                SingletonAppLaunchInfo.Instance.CurrentPageContext.Equals(CurrentPageContext.Ds100Page) ||
                SingletonAppLaunchInfo.Instance.CurrentPageContext.Equals(CurrentPageContext.CredentialPage))
            {
                //For this Page we dont want to capture screenshots and send them to OnScreenshareService
                EnableOrDisableCurrentPagescreenshare(false);
            }
            else
            {
                //For this Page capture screenshots and send them to  the OnScreenshareService
                EnableOrDisableCurrentPagescreenshare(true);

            }
        }

        /// <summary>
        /// View Disappearing Callback
        /// </summary>
        public override void ViewDisappearing()
        {
            // Teardown order matters. The subscription is removed while the messenger reference is
            // still valid, and the messenger is set to null last. ViewAppearing resolves the
            // messenger and subscribes again.
            messenger.Unsubscribe<UserClickedOnHelpNavItemMessage>(_helpButtonClickedToken);
            // The token is disposed after Unsubscribe, then set to null so that ViewAppearing
            // knows to subscribe again.
            _helpButtonClickedToken?.Dispose();
            _helpButtonClickedToken = null;
            // Asks the messenger to purge subscriptions whose targets are no longer alive, before
            // its reference is dropped.
            messenger.RequestPurgeAll();
            messenger = null;

            // ViewAppearing rebuilds the title, so clearing it here only lasts while the view is
            // hidden.
            LocalUserHelpTitle = null;

            // Clean up memory once user disappears from this view
            this.Dispose();
            // Forces a full garbage collection after the references above have been released.
            GC.Collect();
        }

        public void Dispose()
        {

        }

        #endregion Public Methods
    }
}
