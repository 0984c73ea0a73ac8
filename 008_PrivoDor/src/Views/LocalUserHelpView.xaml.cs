/*
 * Shows local help content in an embedded browser window. When the window is constructed it takes
 * the app window that was active at that moment as its owner, and it sets a shared flag saying
 * that help is open; closing the window clears the flag. On load, and whenever the help frame's
 * enabled state changes, the browser goes to the view model's help source. Any navigation whose
 * scheme is not "file" is cancelled and passed to the system to open instead.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Windows;
using System.Windows.Interop;
using PrivoDor.Core.ViewModels;
using PrivoDor.Core.Singleton_Instances;
using MvvmCross.Platforms.Wpf.Views;
using System.Runtime.InteropServices;
using PrivoDor.Logging;
using System.ComponentModel;
using System.Windows.Navigation;

namespace PrivoDor.Views
{
    /// <summary>
    /// Interaction logic for LocalUserHelpView.xaml
    /// </summary>
    public partial class LocalUserHelpView : MvxWindow
    {
        private readonly IPrivoDorLogger _logger = new PrivoDorLoggerFactory().GetLogger();

        [DllImport("user32.dll")]
        private static extern IntPtr GetActiveWindow();
        /// <summary>
        /// Field initializers run before the constructor body, so this handle is captured before
        /// InitializeComponent runs and before this window is shown.
        /// </summary>
        IntPtr active = GetActiveWindow();
        public LocalUserHelpView()
        {
            using (var context = new PrivoDorLogContext(_logger, this.GetType()))
            {
                this.InitializeComponent();
                try
                {
                    // Windows are matched by native handle, and SingleOrDefault throws if more
                    // than one matches. The catch below logs that failure, and any other failure,
                    // and leaves the window without an owner.
                    Window _owner = Application.Current.Windows.OfType<Window>().SingleOrDefault(x => new WindowInteropHelper(x).Handle == active);

                    if (_owner != null)
                    {
                        context.LogInfo("Setting Active Window Instance as the owner of the Local User Help window.");
                        this.Owner = _owner;
                    }

                }
                catch(Exception ex)
                {
                    context.LogError("Exception occured while setting the Owner for Local User Help Window. : " + ex.StackTrace);
                }


                // This flag lives on an app-wide singleton so that other code can see help is
                // open; MvxWindow_Closing resets it.
                SingletonAppLaunchInfo.Instance.IsLocalUserHelpWindowOpened = true;


            }
        }

        private void MvxWindow_Closing(object sender, CancelEventArgs e)
        {
            SingletonAppLaunchInfo.Instance.IsLocalUserHelpWindowOpened = false;
        }

        private void helpFrame_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

            LocalUserHelpViewModel viewModel = DataContext as LocalUserHelpViewModel;

            if (viewModel != null)
            {

                // Re-navigates to the same help source when the frame's enabled state flips. Uri
                // throws UriFormatException if the source is not an absolute URI.
                LocalHelpBrowseControl.Navigate(new Uri(viewModel.LocalUserHelpSource));




            }
        }

        private void MvxWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // A stored height of zero means none has been recorded, so the height set in XAML is
            // kept.
            if (SingletonAmOtpAuthPwdToken.Instance.CurrentWindowHeight != 0)
            {
                Height = SingletonAmOtpAuthPwdToken.Instance.CurrentWindowHeight;
            }

            LocalUserHelpViewModel viewModel = DataContext as LocalUserHelpViewModel;
            if (viewModel != null)
            {
                viewModel.OnViewLoaded();

                LocalHelpBrowseControl.Navigate(new Uri(viewModel.LocalUserHelpSource));

            }

        }

        private void LocalHelpBrowseControl_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // Open link in system browser and cancel webbrowser navigation
            string scheme = null;
            try
            {
                scheme = e.Uri.Scheme;
            }
            catch { }

            if (scheme != "file")
            {
                e.Cancel = true;
                var viewModel = DataContext as LocalUserHelpViewModel;
                // The link is only opened externally when the view model is present; otherwise the
                // navigation is just cancelled.
                if (viewModel != null)
                {
                    string link = e.Uri.AbsoluteUri;

                    try
                    {
                        // On .NET Core, Process.Start(string) does not use the shell, so starting
                        // a bare URL throws; the catch retries with shell execution.
                        Process.Start(link);
                    }


                    catch
                    {
                        // hack because of this: https://github.com/dotnet/corefx/issues/10361
                        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                        {
                            Process.Start(new ProcessStartInfo(link) { UseShellExecute = true });
                        }
                        else
                        {
                            // On other platforms the original exception propagates to the caller.
                            throw;
                        }
                    }
                }
            }
        }

        private void MvxWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            LocalUserHelpViewModel viewModel = DataContext as LocalUserHelpViewModel;
            if (viewModel != null)
            {
                viewModel.OnViewClosing();
            }
        }
    }
}
