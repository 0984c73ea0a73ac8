/*
 * Hosts the main window, with a navigation pane and a content frame. The constructor connects
 * several event sources. Strings from a named pipe are turned into ImportTokenFromFile messages. A
 * messenger subscription switches whether the window can be screen-captured. A theme-change
 * handler swaps the app's colour brushes and broadcasts the new theme. Move and resize handlers
 * report the window's screen position and height to the view model, but only after Loaded sets
 * _isWindowLoaded. The window's width is locked at its loaded value and widened only while the
 * pane is open. Unloaded releases the messenger subscription.
 */
using System;
using System.ComponentModel;
using System.Windows.Interop;
using PrivoDor.Core.ViewModels;
using MvvmCross.Platforms.Wpf.Views;
using PrivoDor.Core.Events;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using System.Windows;
using System.Windows.Controls;
using ModernWpf;
using PrivoDor.Logging;

namespace PrivoDor.Views
{
    /// <summary>
    /// Interaction logic for MainNavigationView.xaml
    /// </summary>  
    public partial class MainNavigationView : MvxWindow
    {
        /// <summary>
        /// Holds the window width saved when the pane opens, so that closing the pane can restore
        /// it; it starts at 500.
        /// </summary>
        private double screenWidth;
        private Point posMW;
        /// <summary>
        /// Move and resize events can fire before the window is loaded, when PointToScreen would
        /// throw because there is no presentation source yet, so those handlers check this flag.
        /// </summary>
        private bool _isWindowLoaded;

        /// <summary>
        /// Values passed to SetWindowDisplayAffinity. None allows capture, and Monitor limits the
        /// window's contents to the monitor.
        /// </summary>
        private enum DisplayAffinity : uint
        {
            None = 0x00000000,
            Monitor = 0x00000001
        }

        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern bool SetWindowDisplayAffinity(IntPtr hwnd, DisplayAffinity affinity);

        private IMvxMessenger _messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
        MvxSubscriptionToken _setWindowDisplayAffinityMessage;

        public MainNavigationView()
        {

            // Loads all the resources
            this.InitializeComponent();

            //Called when a named pipe string arrives
            SingleInstanceNamedPipe<string> namedPipeString = new SingleInstanceNamedPipe<string>(SingleInstanceNamedPipe<string>.NameTypes.PipeType1);
            namedPipeString.OnRequest += NamedPipeString_OnRequest;
            // Listening starts here, and every received string goes to NamedPipeString_OnRequest.
            namedPipeString.Start();

            // The token is kept so that MvxWindow_Unloaded can remove this subscription.
            this._setWindowDisplayAffinityMessage = _messenger.SubscribeOnMainThread<SetWindowDisplayAffinityMessage>(this.OnSetDisplayAffinity);

            ThemeManager.AddActualThemeChangedHandler(this, ThemeChangedHandler);

            this.LocationChanged += MainNavigationView_LocationChanged;
            this.SizeChanged += MainNavigationView_SizeChanged;


        }

        private void MainNavigationView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            MainNavigationViewModel mainNavViewModel = DataContext as MainNavigationViewModel;
            if (mainNavViewModel != null && _isWindowLoaded)
            {
                // The client area's top-left corner is taken in screen pixels, so the view model
                // always holds the current position and height.
                posMW = this.PointToScreen(new Point(0, 0));
                mainNavViewModel.SetWindowPositionObject(posMW);
                mainNavViewModel.SetWindowHeight(this.Height);
            }

        }

        private void MainNavigationView_LocationChanged(object sender, EventArgs e)
        {
            MainNavigationViewModel mainNavViewModel = DataContext as MainNavigationViewModel;
            if (mainNavViewModel != null && _isWindowLoaded)
            {                
                posMW = this.PointToScreen(new Point(0, 0));
                mainNavViewModel.SetWindowPositionObject(posMW);
                mainNavViewModel.SetWindowHeight(this.Height);
            }
        }

        void ThemeChangedHandler(object sender, RoutedEventArgs e)
        {
            Action<ApplicationTheme> ts = UpdateMergedDictionary;
            // The brush swap is queued on the dispatcher rather than done inside the theme-change
            // callback.
            Application.Current.Dispatcher.BeginInvoke(ts, ThemeManager.Current.ActualApplicationTheme);

            IMvxMessenger _messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();

            // Any theme other than Dark is broadcast as Light.
            ThemeChangedMessage.CurrentTheme currentTheme = ThemeChangedMessage.CurrentTheme.Light;  //Defaults to light theme
            var curTheme = ThemeManager.Current.ActualApplicationTheme;
            if (curTheme == ApplicationTheme.Dark)
                currentTheme = ThemeChangedMessage.CurrentTheme.Dark;

            ThemeChangedMessage themeChangedMessage = new ThemeChangedMessage(this, currentTheme);
            _messenger.Publish(themeChangedMessage);
        }

        private void UpdateMergedDictionary(ApplicationTheme curTheme)
		{
			ResourceDictionary activeTheme = new ResourceDictionary
			{
                Source = curTheme != ApplicationTheme.Dark ?
                new Uri("/PrivoDor;component/Styles/ColorBrushes.xaml",
						UriKind.RelativeOrAbsolute) :
						new Uri("/PrivoDor;component/Styles/ColorBrushes.Dark.xaml",
						UriKind.RelativeOrAbsolute)
			};

            // Replaces the dictionary at index 2 of the app's merged dictionaries; if there are
            // fewer than three entries, this throws ArgumentOutOfRangeException. Resources that
            // are looked up dynamically pick up the new brushes.
            Application.Current.Resources.MergedDictionaries[2] = activeTheme;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            Action<ApplicationTheme> ts = UpdateMergedDictionary;
            // Applies the brushes for the current theme once, at startup, because the theme-change
            // handler only runs on later changes.
            Application.Current.Dispatcher.BeginInvoke(ts, ThemeManager.Current.ActualApplicationTheme);
        }

        private void NamedPipeString_OnRequest(string t)
        {
            IMvxMessenger _messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();

            // Any failure while building or publishing the message is swallowed so that it does
            // not escape the pipe callback.
            try
            {
                ImportTokenFromFile importTokenFromFile = new ImportTokenFromFile(this, t);
                _messenger.Publish(importTokenFromFile);
            }
            catch (System.Exception)
            {

            }
        }

        private void CenterWindowOnApplication()
        {            
            // Retrieves the dimension of the display in device-independent units (1/96")
            double screen_width = System.Windows.SystemParameters.WorkArea.Width;
            double screen_height = System.Windows.SystemParameters.WorkArea.Height;

            // On short work areas the window is shrunk to fit. For example, a work area 800 high
            // gives a height of 700, while a work area 1080 high keeps the XAML height.
            if (screen_height < 900)
            {
                this.Height = screen_height - 100;
            }            

            double window_width = this.Width;
            double window_height = this.Height;

            // Center the window within the display
            this.Left = (screen_width / 2) - (window_width / 2);
            // Example: with a work area of 1920 by 800 and a 500-wide window, Left = 960 - 250 =
            // 710 and Top = 400 - 350 = 50.
            this.Top = (screen_height / 2) - (window_height / 2);

            
        }

        private void MvxWindow_Loaded(object sender, RoutedEventArgs e)
        {
            CenterWindowOnApplication();

            MainNavigationViewModel mainNavViewModel = DataContext as MainNavigationViewModel;
            if (mainNavViewModel != null)
            {
                mainNavViewModel.SetWindowPositionObject(this.PointToScreen(new Point(0, 0)));
                mainNavViewModel.SetWindowHeight(this.Height);
                mainNavViewModel.OnViewLoaded();
                // Opens the first page in the frame: the licence page until it is accepted, else
                // the page the start arguments call for.
                mainNavViewModel.LoadWindowCommand.Execute(null);
            }
            // From this point on, the move and resize handlers start reporting to the view model.
            _isWindowLoaded = true;
            // Setting MinWidth and MaxWidth to the laid-out width stops the user from resizing
            // horizontally.
            this.MinWidth = this.ActualWidth;
            this.MaxWidth = this.ActualWidth;
        }

        /// <summary>
        /// The view model decides whether the window may close; it can cancel the close through
        /// the event arguments.
        /// </summary>
        private void MvxWindow_Closing(object sender, CancelEventArgs e)
        {
            MainNavigationViewModel mainNavViewModel = DataContext as MainNavigationViewModel;
            mainNavViewModel?.WindowClosingCommand.Execute(e);
        }

        /// <summary>
        /// A menu item was clicked: the view model opens the page named by the item's text.
        /// </summary>
        private void MainNavView_ItemInvoked(ModernWpf.Controls.NavigationView sender, ModernWpf.Controls.NavigationViewItemInvokedEventArgs args)
        {
            MainNavigationViewModel mainNavViewModel = DataContext as MainNavigationViewModel;
            mainNavViewModel?.NavigateToViewCommand.Execute(args);
        }

        /// <summary>
        /// Screen capture of the window is allowed while screen sharing is enabled, and blocked
        /// (the window shows black in captures) otherwise.
        /// </summary>
        private void OnSetDisplayAffinity(SetWindowDisplayAffinityMessage message)
        {
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            SetWindowDisplayAffinity(hwnd, message.IsScreenShareEnable ? DisplayAffinity.None : DisplayAffinity.Monitor);
        }

        private void MainNavView_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as ModernWpf.Controls.NavigationView).OpenPaneLength = 40;
            screenWidth = 500;
        }

        private void MainNavView_PaneOpening(ModernWpf.Controls.NavigationView sender, object args)
        {
            // Example: a width of 600 becomes MinWidth 710 while the pane widens from 40 to 155.
            // WPF lets MinWidth win over a smaller MaxWidth, so the window is forced wider even
            // though MaxWidth was locked at load.
            screenWidth = this.Width;
            sender.OpenPaneLength = 155;
            this.MinWidth = screenWidth + 110;
        }

        private void MainNavView_PaneClosing(ModernWpf.Controls.NavigationView sender, ModernWpf.Controls.NavigationViewPaneClosingEventArgs args)
        {
            sender.OpenPaneLength = 40;
            this.MinWidth = 500;
            // Puts the pre-opening width back after lowering the minimum to 500.
            this.Width = screenWidth;
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            // Returning to the normal state publishes NotificationInDBMessage.
            if (WindowState == WindowState.Normal)
            {
                IMvxMessenger _messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
                NotificationInDBMessage notificationInDBMessage = new NotificationInDBMessage(this);
                _messenger.Publish(notificationInDBMessage);
            }
            
            if (WindowState == WindowState.Maximized)
            {
                // Maximizing is undone at once. Setting the state raises StateChanged again, this
                // time as Normal, so the notification message is also published.
                WindowState = WindowState.Normal;
            }
        }

        private void MvxWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            MainNavigationViewModel mainNavViewModel = DataContext as MainNavigationViewModel;
            if (mainNavViewModel != null)
            {
                mainNavViewModel.OnViewClosing();
            }

            // The subscription is removed and its token disposed and cleared, so display-affinity
            // messages no longer reach this window after it unloads.
            _messenger.Unsubscribe<SetWindowDisplayAffinityMessage>(_setWindowDisplayAffinityMessage);
            _setWindowDisplayAffinityMessage?.Dispose();
            _setWindowDisplayAffinityMessage = null;

        }

        private void contentFrame_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ModernWpf.Controls.Frame frame = sender as ModernWpf.Controls.Frame;
            if (frame != null)
            {
                // Clears the frame's whole back stack each time its DataContext changes, so back
                // navigation cannot return to earlier pages.
                while (frame.CanGoBack)
                    frame.RemoveBackEntry();
            }
            frame = null;
        }
    }
}
