/*
 * Backs the About page by filling bound label, version and link strings from resources and launch
 * info, and by creating the command that opens the privacy statement. It also listens for
 * ZipFileMessage and zips the log folder into the path that the message carries. Each
 * ViewAppearing subscribes to the messenger again and reloads strings and commands.
 * ViewDisappearing tears the subscription down and nulls every bound value, so bindings hold data
 * only while the page is shown. Between OnViewLoaded and OnViewClosing, hardware authenticator
 * changes update the shared SingletonIsHardwareAccessable flags.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;

using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;

using PrivoDor.Core.Events;
using PrivoDor.Core.Lang;
using PrivoDor.Core.Services;
using PrivoDor.Core.Singleton_Instances;
using PrivoDor.Logging;

namespace PrivoDor.Core.ViewModels
{
    public class AboutViewModel : BaseViewModel, IDisposable
    {
        #region Logging
        /// <summary>
        /// Created per instance from the factory; the logger passed to the constructor is not
        /// stored here.
        /// </summary>
        private IPrivoDorLogger _Logger = new PrivoDorLoggerFactory().GetLogger();
        #endregion

        #region Message Subscription
        /// <summary>
        /// A null token means there is no live subscription; ViewAppearing subscribes only in that
        /// case, which prevents a second subscription.
        /// </summary>
        private MvxSubscriptionToken _ZipFileMessageToken = null;
        #endregion

        #region Messenger
        /// <summary>
        /// Resolved when the object is created; ViewDisappearing sets it to null and ViewAppearing
        /// resolves it again.
        /// </summary>
        private IMvxMessenger messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
        #endregion

        #region View Properties
        private string _aboutPageHeader;
        public string AboutPageHeader
        {
            get => _aboutPageHeader;
            set
            {
                _aboutPageHeader = value;
                RaisePropertyChanged(() => AboutPageHeader);
            }
        }

        private string _appVersion;
        public string AppVersion
        {
            get => _appVersion;
            set
            {
                _appVersion = value;
                RaisePropertyChanged(() => AppVersion);
            }
        }

        private string _copyright;
        public string Copyright
        {
            get => _copyright;
            set
            {
                _copyright = value;
                RaisePropertyChanged(() => Copyright);
            }
        }

        private string _trademarksIntroText;
        public string TrademarksIntroText
        {
            get => _trademarksIntroText;
            set
            {
                _trademarksIntroText = value;
                RaisePropertyChanged(() => TrademarksIntroText);
            }
        }

        private string _trademarksLinkText;     // Link text
        public string TrademarksLinkText
        {
            get => _trademarksLinkText;
            set
            {
                _trademarksLinkText = value;
                RaisePropertyChanged(() => TrademarksLinkText);
            }
        }

        private string _trademarksLink;
        public string TrademarksLink
        {
            get => _trademarksLink;
            set
            {
                _trademarksLink = value;
                RaisePropertyChanged(() => TrademarksLink);
            }
        }

        private string _trademarksClosingText;
        public string TrademarksClosingText
        {
            get => _trademarksClosingText;
            set
            {
                _trademarksClosingText = value;
                RaisePropertyChanged(() => TrademarksClosingText);
            }
        }

        private string _privacyStatementUrl;
        public string PrivacyStatementUrl
        {
            get => _privacyStatementUrl;
            set
            {
                _privacyStatementUrl = value;
                RaisePropertyChanged(() => PrivacyStatementUrl);
            }
        }

        private string _appVersionLabel;
        public string AppVersionLabel
        {
            get => _appVersionLabel;
            set
            {
                _appVersionLabel = value;
                RaisePropertyChanged(() => AppVersionLabel);
            }
        }

        private string _copyrightLabel;
        public string CopyrightLabel
        {
            get => _copyrightLabel;
            set
            {
                _copyrightLabel = value;
                RaisePropertyChanged(() => CopyrightLabel);
            }
        }

        private string _trademarksLabel;
        public string TrademarksLabel
        {
            get => _trademarksLabel;
            set
            {
                _trademarksLabel = value;
                RaisePropertyChanged(() => TrademarksLabel);
            }
        }

        /// <summary>
        /// Holds a period plus newline, which ends the intro sentence after the link text.
        /// </summary>
        private string _trademarksLineBreak;
        public string TrademarksLineBreak
        {
            get => _trademarksLineBreak;
            set
            {
                _trademarksLineBreak = value;
                RaisePropertyChanged(() => TrademarksLineBreak);
            }
        }

        private string _trademarksSpace;
        public string TrademarksSpace
        {
            get => _trademarksSpace;
            set
            {
                _trademarksSpace = value;
                RaisePropertyChanged(() => TrademarksSpace);
            }
        }

        private string _privacyLabel;
        public string PrivacyLabel
        {
            get => _privacyLabel;
            set
            {
                _privacyLabel = value;
                RaisePropertyChanged(() => PrivacyLabel);
            }
        }

        private string _SaveLogsBtnName;
        public string SaveLogsBtnName
        {
            get => _SaveLogsBtnName;
            set
            {
                _SaveLogsBtnName = value;
                RaisePropertyChanged(() => SaveLogsBtnName);
            }
        }
        #endregion

        #region View Models

        /// <summary>
        /// Set to the logger factory's static folder path while the page is shown, and null after
        /// ViewDisappearing.
        /// </summary>
        private string _logFolderPath;
        public string LogFolderPath
        {
            get => _logFolderPath;
            set
            {
                _logFolderPath = value;
                RaisePropertyChanged(() => LogFolderPath);
            }
        }

        #endregion

        #region ViewModel Commands
        private IMvxCommand _openHttpLinkCommand;
        public IMvxCommand OpenHttpLinkCommand
        {
            get => _openHttpLinkCommand;
            set
            {
                _openHttpLinkCommand = value;
                RaisePropertyChanged(() => OpenHttpLinkCommand);
            }
        }
        #endregion

        #region Class Constructor
        /// <summary>
        /// Subscribes at construction so zip requests are handled before the first appearance. Any
        /// exception is swallowed, which leaves the token null so ViewAppearing subscribes later.
        /// </summary>
        public AboutViewModel(IMvxNavigationService navigationService, IMfaSecurIDService mfaSecurIDService, IPrivoDorLogger logger)
            : base(navigationService, mfaSecurIDService)
        {
            try
            {
                // Records in the launch-info singleton that the About page is the current page.
                SingletonAppLaunchInfo.Instance.CurrentPageContext = CurrentPageContext.AboutPage;

                _ZipFileMessageToken = messenger.Subscribe<ZipFileMessage>(OnZipLogFiles);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The messenger calls this as an async void handler, so every exception has to be caught
        /// and logged here; nothing awaits it to observe a failure.
        /// </summary>
        private async void OnZipLogFiles(ZipFileMessage obj)
        {
            try
            {
                // Uses the factory's static folder rather than the LogFolderPath property, so
                // zipping still works after ViewDisappearing has nulled that property.
                await CreateZipFile(Logging.PrivoDorLoggerFactory.LogFolderPath, obj.ZipFilePath);
            }
            catch (Exception e)
            {
                _Logger.LogError("Caught exception : " + e.Message);
            }
        }

        /// <summary>
        /// ZipFile.CreateFromDirectory throws if the target file exists, so an old archive is
        /// deleted first. If the delete fails, the error is logged and zipping still runs; the
        /// resulting exception then reaches OnZipLogFiles, which logs it.
        /// </summary>
        private async Task CreateZipFile(string logsPath, string zipPath)
        {
            FileInfo fi = new FileInfo(zipPath);

            if (fi.Exists)
            {
                try
                {
                    File.Delete(zipPath);
                }
                catch (Exception e)
                {
                    _Logger.LogError("Failed to delete file : " + zipPath + " Exception is " + e.Message);
                }
            }

            // Compressing a directory is blocking I/O, so it runs on a thread-pool thread to keep
            // the caller's thread free.
            await Task.Run(() =>
            {
                ZipFile.CreateFromDirectory(logsPath, zipPath);
            });
        }

        #endregion

        #region Command Methods

        /// <summary>
        /// Opens PrivacyStatementUrl, which LoadAllStringsAtStart sets on each appearance; any
        /// exception from the browser launch is ignored.
        /// </summary>
        private void OpenHttpLink()
        {
            try
            {
                OpenLinkWithDefaultBrowser(PrivacyStatementUrl);
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Class Life Cycle Methods
        public override void ViewAppearing()
        {
            base.ViewAppearing();
            // ViewDisappearing sets the messenger to null, so it is resolved again when the page
            // reappears.
            if (messenger == null)
            {
                messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            }
            if (_ZipFileMessageToken == null)
            {
                _ZipFileMessageToken = messenger.Subscribe<ZipFileMessage>(OnZipLogFiles);
            }
            LoadAllStringsAtStart();
            // The command is created on each appearance because ViewDisappearing nulls it.
            LoadAllCommandsAtStart();
            EnableOrDisableCurrentPagescreenshare(true);
        }

        /// <summary>
        /// Teardown order: unsubscribe and dispose the token, purge the messenger, then drop the
        /// messenger reference. ViewAppearing subscribes again.
        /// </summary>
        public override void ViewDisappearing()
        {
            // Let's unsubscribe from all messages
            messenger?.Unsubscribe<ZipFileMessage>(_ZipFileMessageToken);

            if (_ZipFileMessageToken != null)
            {
                _ZipFileMessageToken.Dispose();
                _ZipFileMessageToken = null;
            }

            // After the token is removed, this asks the messenger to purge subscriptions across
            // all message types.
            messenger?.RequestPurgeAll();


            // Nulling the reference makes the null-conditional calls above do nothing on a second
            // disappearance, and it signals ViewAppearing to resolve the messenger again.
            messenger = null;

            // Each setter raises PropertyChanged, so bound controls receive null too.
            RemoveRefToAllStrings();
            RemoveRefToAllCommands();

            Dispose();
        }

        public void Dispose()
        {
        }
        #endregion

        #region XAML Events
        /// <summary>
        /// Must be balanced by OnViewClosing; each call adds the handler once more, so a second
        /// load without a close makes it run twice per event.
        /// </summary>
        public void OnViewLoaded()
        {
            MfaSecurIDService.HwAuthenticatorChanged += OnHwAuthenticatorChanged;
        }

        public void OnViewClosing()
        {
            MfaSecurIDService.HwAuthenticatorChanged -= OnHwAuthenticatorChanged;
        }
        #endregion

        /// <summary>
        /// Looks up the hardware authenticators of the given type and updates the shared flags.
        /// When the result is null or empty, the FIDO flags keep their old values and only
        /// IsHardwareAccessable is set to false.
        /// </summary>
        private void OnHwAuthenticatorChanged(object sender, System.EventArgs e)
        {
            EVREREN.SecurID.HwAuthenticator[] secHwAuth = MfaSecurIDService.GetAuthenticators<EVREREN.SecurID.HwAuthenticator>();

            if (secHwAuth != null && secHwAuth.Count() > 0)
            {
                // Check if the FIDO service installed.
                string FidoMangaementServiceInstalledDirectoryPath = string.Empty;
                // The out argument receives a string from the service, which is compared next.
                SingletonIsHardwareAccessable.Instance.IsFidoManagementServiceInstalled = MfaSecurIDService.CheckIfFidoServiceInstalled(out FidoMangaementServiceInstalledDirectoryPath);
                // True only when the service reports the FIDO management service as installed and
                // the returned string is non-empty and equals that exact value.
                SingletonIsHardwareAccessable.Instance.IsUnsupportedFidoServiceVersionDetected = SingletonIsHardwareAccessable.Instance.IsFidoManagementServiceInstalled &&
                                                                                                    !string.IsNullOrEmpty(FidoMangaementServiceInstalledDirectoryPath) &&
                                                                                                    FidoMangaementServiceInstalledDirectoryPath.Equals("1.0.0.173");
            }

            // Only the first authenticator's CanAccessHardware is checked. For example, a
            // non-empty array whose first entry can access hardware, with no unsupported version
            // detected, sets the flag true; every other case sets it false.
            if (secHwAuth != null && secHwAuth.Count() > 0 && secHwAuth[0].CanAccessHardware
                && !SingletonIsHardwareAccessable.Instance.IsUnsupportedFidoServiceVersionDetected)
            {
                SingletonIsHardwareAccessable.Instance.IsHardwareAccessable = true;
            }
            else
            {
                SingletonIsHardwareAccessable.Instance.IsHardwareAccessable = false;
            }
        }

        #region Load and Remove Binded Properties

        /// <summary>
        /// Runs on each ViewAppearing, so a culture or resource change between appearances is
        /// picked up.
        /// </summary>
        private void LoadAllStringsAtStart()
        {
            AboutPageHeader = Resources.Nav_Btn_About_Text;
            AppVersion = SingletonAppLaunchInfo.Instance.FullVersionOfTheProduct;
            AppVersionLabel = Resources.AboutAppVersionLabel;
            CopyrightLabel = Resources.AboutCopyrightLabel;
            TrademarksLabel = Resources.AboutTrademarksLabel;

            try
            {
                CultureInfo currentCulture = CultureInfo.CurrentCulture;
                // This is a substring match on the culture name, so names such as "de-DE" or
                // "de-CH" get the hard-coded two-line label with a CRLF break, and every other
                // name gets the resource string. Exceptions here leave PrivacyLabel unchanged, so
                // the other strings still load.
                if (currentCulture != null && currentCulture.Name.Contains("de"))
                {
                    PrivacyLabel = "Datenschutz-\r\nerklärung";
                }
                else
                {
                    PrivacyLabel = Resources.AboutPrivacyLabel;
                }
            }
            catch (Exception)
            {

            }

            Copyright = Resources.AboutCopyrightText;
            TrademarksIntroText = Resources.AboutTrademarksIntroText;
            // A single space that separates the intro text from the link text in the view.
            TrademarksSpace = @" ";
            TrademarksLinkText = Resources.AboutTrademarksLinkText;
            TrademarksLink = @"http://www.company.example/en-us/company/trademarks";
            TrademarksLineBreak = ".\n";
            TrademarksClosingText = Resources.AboutTrademarksClosingText;
            PrivacyStatementUrl = @"https://www.company.example/en-us/company/privacy";
            SaveLogsBtnName = Resources.About_Save_Logs_Btn_Content;
            LogFolderPath = PrivoDorLoggerFactory.LogFolderPath;
        }

        private void LoadAllCommandsAtStart()
        {
            OpenHttpLinkCommand = new MvxCommand(OpenHttpLink);
        }

        /// <summary>
        /// Values are restored only by LoadAllStringsAtStart on the next ViewAppearing.
        /// </summary>
        private void RemoveRefToAllStrings()
        {
            AboutPageHeader = null;
            AppVersion = null;
            AppVersionLabel = null;
            CopyrightLabel = null;
            TrademarksLabel = null;
            PrivacyLabel = null;
            Copyright = null;
            TrademarksIntroText = null;
            TrademarksSpace = null;
            TrademarksLinkText = null;
            TrademarksLink = null;
            TrademarksLineBreak = null;
            TrademarksClosingText = null;
            PrivacyStatementUrl = null;
            SaveLogsBtnName = null;
            LogFolderPath = null;
        }

        private void RemoveRefToAllCommands()
        {
            OpenHttpLinkCommand = null;
        }
        #endregion
    }
}
