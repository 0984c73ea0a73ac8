/*
 * Runs the license agreement screen. The constructor fills the display texts from localized
 * resources, subscribes to theme changes and creates the accept and cancel commands. Accepting
 * writes an accepted flag through a short-lived client database object and then publishes a
 * navigation-menu visibility message. Cancelling shuts the application down. ViewAppearing and
 * ViewDisappearing work as a pair: appearing picks the logo for the current theme, restores the
 * messenger and subscription if they were torn down, and creates the link commands; disappearing
 * undoes all three.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using PrivoDor.Core.Events;
using PrivoDor.Core.Lang;
using PrivoDor.Storage.DataAccess.Models;
using PrivoDor.Core.Navigation_Parameters;
using PrivoDor.Core.Services;
using PrivoDor.Storage.DataAccess.DataServices;
using System;
using System.Linq.Expressions;
namespace PrivoDor.Core.ViewModels
{
    public class EulaViewModel : BaseViewModel, IDisposable
    {
        #region Private Variables
        /// <summary>
        /// Holding the token keeps the theme subscription alive, because MvvmCross messenger
        /// subscriptions are weak by default. It is null between ViewDisappearing and the next
        /// ViewAppearing.
        /// </summary>
        private MvxSubscriptionToken _ThemeChangedToken;
        private string _introText;
        private string _termsofServiceUrl;
        private string _termsofServiceLinkText;
        private string _joiningText;
        private string _privacyPolicyUrl;
        private string _privacyPolicyLinkText;
        private string _closingText;
        private string _cancelButtonText;
        private string _acceptButtonText;
        string displayImagePath;
        /// <summary>
        /// Exists only while EulaAccepted runs; its finally block disposes it and resets it to
        /// null.
        /// </summary>
        private SecurIDAccessClientDb _ixbeTraClientID;
        /// <summary>
        /// The two link commands are created in LoadAllCommandsAtStart and cleared in
        /// RemoveRefToAllCommands, so they are null while the view is away.
        /// </summary>
        private IMvxCommand _termsOfServiceCommand;
        private IMvxCommand _privacyPolicyCommand; 
        public IMvxCommand EulaAcceptedCommand { get; private set; }
        public IMvxCommand EulaCanceledCommand { get; private set; }
        public string IntroText
        {
            get => _introText;
            set => SetProperty(ref _introText, value);
        }
        public string TermsofServiceLinkText
        {
            get => _termsofServiceLinkText;
            set => SetProperty(ref _termsofServiceLinkText, value);
        }
        public string JoiningText
        {
            get => _joiningText;
            set => SetProperty(ref _joiningText, value);
        }
        public string PrivacyPolicyLinkText
        {
            get => _privacyPolicyLinkText;
            set => SetProperty(ref _privacyPolicyLinkText, value);
        }
        public string ClosingText
        {
            get => _closingText;
            set => SetProperty(ref _closingText, value);
        }
        public string AcceptButtonText
        {
            get => _acceptButtonText;
            set => SetProperty(ref _acceptButtonText, value);
        }
        public string CancelButtonText
        {
            get => _cancelButtonText;
            set => SetProperty(ref _cancelButtonText, value);
        }
        /// <summary>
        /// Unlike the SetProperty-based texts, this setter raises a change even when the value is
        /// unchanged.
        /// </summary>
        public string DisplayImagePath
        {
            get { return displayImagePath; }
            set
            {
                displayImagePath = value;
                 RaisePropertyChanged(() => DisplayImagePath);
            }
        }
        
     public IMvxCommand TermsOfServiceCommand
        {
           get { return _termsOfServiceCommand; }
            set  
            { 
                _termsOfServiceCommand = value; 
                RaisePropertyChanged(() => TermsOfServiceCommand); 
            }
        }


        public IMvxCommand PrivacyPolicyCommand
        {
            get { return _privacyPolicyCommand; }
            set
            {
                _privacyPolicyCommand = value;
                RaisePropertyChanged(() => PrivacyPolicyCommand);
            }
        }
        #endregion
        /// <summary>
        /// Resolved from the IoC container when the instance is created rather than injected;
        /// ViewDisappearing sets it to null and ViewAppearing resolves it again.
        /// </summary>
        IMvxMessenger _messenger = MvvmCross.Mvx.IoCProvider.Resolve<IMvxMessenger>();
        #region Constructor
        public EulaViewModel(IMvxNavigationService navigationService,IMfaSecurIDService mfaSecurIDService) : base(navigationService, mfaSecurIDService)
        {
            // The light logo is written to the backing field without notification as the starting
            // value; ViewAppearing switches it to the dark logo when the dark theme is active.
            displayImagePath = "\\images\\rsalogo.jpg";
            // ViewAppearing subscribes again only when the token is null, so a subscription made
            // here is not duplicated.
            _ThemeChangedToken = _messenger.Subscribe<ThemeChangedMessage>(OnThemeChanged);
            // These pieces read in order IntroText, terms link, JoiningText, privacy link,
            // ClosingText. The added spaces separate the plain text from the two link texts.
            IntroText = Resources.EULA_IntroText+" ";
            
            TermsofServiceLinkText = Resources.EULA_TermsOfServiceLinkText;
            
            JoiningText = " "+Resources.EULA_JoiningText+" ";
            
            PrivacyPolicyLinkText = Resources.AboutPrivacyLabel;
            
            ClosingText = ".";
            AcceptButtonText = Resources.EULA_AcceptBtnText;
            CancelButtonText = Resources.Cancel_Btn_Text;
            // Accept and cancel commands are created once and never cleared, unlike the link
            // commands.
            EulaAcceptedCommand = new MvxCommand(EulaAccepted);
            EulaCanceledCommand = new MvxCommand(EulaCanceled);
        }
        #endregion
        #region Private Functions
        private void EulaAccepted()
        {
            try
            {
                // A new database object is created for each acceptance, and Initialize runs before
                // the setting is written.
                _ixbeTraClientID = new SecurIDAccessClientDb();
                _ixbeTraClientID.Initialize();
                var eulaConfig = new EulaModel { EulaAccepted = true }; 
                _ixbeTraClientID.SetEulaSettings(eulaConfig);
                // Resolved locally rather than through _messenger, which is null after
                // ViewDisappearing.
                IMvxMessenger _Messenger = MvvmCross.Mvx.IoCProvider.Resolve<IMvxMessenger>();
                var navigationMenuVisibilityMessage = new ControlNavigationMenuVisibility(this);
                _Messenger.Publish(navigationMenuVisibilityMessage);
            }
            catch (Exception )
            {
                // On any exception the menu message is not published. The finally block still
                // disposes the database object.
                return;
            }
            finally
            {
                _ixbeTraClientID?.Dispose();
                _ixbeTraClientID = null;
            }
        }
        private void EulaCanceled()
        {
            // Ends the whole WPF application, not just this view.
            System.Windows.Application.Current.Shutdown();
        }
        private void OnThemeChanged(ThemeChangedMessage obj)
        {
            // Only Light and Dark are handled; any other value leaves the logo unchanged.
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
        /// Called before ViewDidAppear when the view controls are getting ready to appear.
        /// </summary>
        public override  void ViewAppearing()
        {
           
            // Only switches to dark. In a light theme the current path stays, which is the
            // constructor's light logo or whatever a later theme message set.
            if (ModernWpf.ThemeManager.Current.ActualApplicationTheme == ModernWpf.ApplicationTheme.Dark)
            {
                DisplayImagePath = "\\images\\rsalogoDark.png";
            }
            base.ViewAppearing();
            // Restores what ViewDisappearing tore down, so a view that shows again still receives
            // theme changes.
            if (_messenger == null)
            {
                _messenger = MvvmCross.Mvx.IoCProvider.Resolve<IMvxMessenger>();
            }
            if (_ThemeChangedToken == null)
            {
                _ThemeChangedToken = _messenger.Subscribe<ThemeChangedMessage>(OnThemeChanged);
            }
            // Link commands are rebuilt on every appearance; their setters notify the view.
            LoadAllCommandsAtStart();
            EnableOrDisableCurrentPagescreenshare(true);
        }
        /// <summary>
        /// Tears down the theme subscription, the messenger reference and the link commands.
        /// ViewAppearing resolves the messenger and subscribes again.
        /// </summary>
        public override void ViewDisappearing()
        {
            // The subscription is removed with the token before the token is disposed. The null
            // checks cover a second teardown when both are already null.
            _messenger?.Unsubscribe<ThemeChangedMessage>(_ThemeChangedToken);
            _ThemeChangedToken?.Dispose();
            _ThemeChangedToken = null;
            // Asks the messenger to drop subscriptions whose targets are gone, before this
            // instance gives up its reference.
            _messenger?.RequestPurgeAll();
            _messenger = null;
            RemoveRefToAllCommands();
            Dispose();
            GC.Collect();
        }
        private void OpenPrivacyPolicy()
        {
            OpenLinkWithDefaultBrowser("https://www.vendor.example/en-us/company/privacy");
        }
        private void OpenTermsOfService()
        {
            OpenLinkWithDefaultBrowser("https://www.vendor.example/content/dam/en/terms/eula-shrinkwrap.pdf");
        }
        public void Dispose()
        {

        }
        public void LoadAllCommandsAtStart()
        {
            TermsOfServiceCommand = new MvxCommand(OpenTermsOfService);
            PrivacyPolicyCommand = new MvxCommand(OpenPrivacyPolicy);
        }
        public void RemoveRefToAllCommands()
        {
            TermsOfServiceCommand = null;
            PrivacyPolicyCommand = null;
        }
        #endregion
    }
}
