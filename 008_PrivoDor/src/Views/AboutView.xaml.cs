/*
 * Code-behind for the about page, shown in the main navigation window's content area and bound to
 * AboutViewModel. On load it notifies the view model, then builds the trademarks paragraph from
 * view model strings, including a link that opens the trademarks URL. The save button publishes a
 * user-chosen zip path over the MvvmCross messenger. Unloading tells the view model the view is
 * closing.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using Microsoft.Win32;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;
using MvvmCross.Platforms.Wpf.Views;
using MvvmCross.ViewModels;
using PrivoDor.Core.Events;
using PrivoDor.Core.ViewModels;

namespace PrivoDor.Views
{
    [MvxViewFor(typeof(AboutViewModel))]
    [MvxContentPresentation(WindowIdentifier = nameof(MainNavigationView),
       StackNavigation = false)]
    public partial class AboutView : MvxWpfView
    {
        /// <summary>
        /// Set when the view loads so the paragraph builder can read its strings; the click and
        /// unload handlers read DataContext again instead.
        /// </summary>
        AboutViewModel _viewModel;

        public AboutView()
        {
            InitializeComponent();
        }

        private void MvxWpfView_Loaded(object sender, RoutedEventArgs e)
        {
            var currentContext = DataContext;
            _viewModel = DataContext as AboutViewModel;
            _viewModel.OnViewLoaded();
            TrademarksDescriptionWithLink.TextWrapping = TextWrapping.Wrap;
            // Adding the Hyperlink along with the Text and create the link for the Trademarks page
            var hyperlinkTrademarks = new Hyperlink();
            // The link shows the URL itself, the same value the click handler opens.
            hyperlinkTrademarks.Inlines.Add(new Run { Text = _viewModel.TrademarksLink });
            var blueColor = ColorTranslator.FromHtml("#0078D7");
            // ColorTranslator returns a System.Drawing color, so its channels are copied into a
            // WPF color for the brush.
            System.Windows.Media.Color color2 = System.Windows.Media.Color.FromRgb(blueColor.R, blueColor.G, blueColor.B);
            hyperlinkTrademarks.Foreground = new SolidColorBrush(color2);
            hyperlinkTrademarks.Click += new RoutedEventHandler(HyperlinkTrademarks_Click);
            // The paragraph is assembled in display order: intro, space, link text, space, the
            // hyperlink, a line break, then the closing text. Reordering these calls reorders the
            // sentence.
            TrademarksDescriptionWithLink.Inlines.Add(new Run { Text = _viewModel.TrademarksIntroText });
            TrademarksDescriptionWithLink.Inlines.Add(_viewModel.TrademarksSpace);
            TrademarksDescriptionWithLink.Inlines.Add(_viewModel.TrademarksLinkText);
            TrademarksDescriptionWithLink.Inlines.Add(_viewModel.TrademarksSpace);
            TrademarksDescriptionWithLink.Inlines.Add(hyperlinkTrademarks);
            TrademarksDescriptionWithLink.Inlines.Add(_viewModel.TrademarksLineBreak);
            TrademarksDescriptionWithLink.Inlines.Add(new Run { Text = _viewModel.TrademarksClosingText });
        }

        private void HyperlinkTrademarks_Click(object sender, RoutedEventArgs e)
        {
            var currentContext = DataContext;
            var aboutPageUrl = (DataContext as AboutViewModel).TrademarksLink;
            // Process.Start with a URL fails when UseShellExecute is false, its default on .NET
            // Core. The catch therefore retries through the shell on Windows and rethrows on other
            // platforms.
            try
            {
                System.Diagnostics.Process.Start(aboutPageUrl);
            }
            catch
            {
                // hack because of this: https://github.com/dotnet/corefx/issues/10361
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(aboutPageUrl) { UseShellExecute = true });
                }
                else
                    throw;
            }
        }

        private void SaveLogsBtnClick(object sender, RoutedEventArgs e)
        {
            // Opens file explorer for user to select where to save logs
            SaveFileDialog saveFileDialogue = new SaveFileDialog
            {
                CheckPathExists = true,
                DefaultExt = ".zip",
                FileName = "EVREREN_AuthenticatorLogs",
                AddExtension = true,
                Filter = "Zip Files|*.zip"
            };

            // ShowDialog returns a nullable bool, so cancelling the dialog publishes nothing.
            if (saveFileDialogue.ShowDialog() == true)
            {
                // The view writes no archive; it only publishes the chosen path for whichever
                // subscriber handles ZipFileMessage.
                IMvxMessenger messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
                messenger.Publish(new ZipFileMessage(this) { ZipFilePath = saveFileDialogue.FileName });
            }
        }
        private void MvxWpfView_Unloaded(object sender, RoutedEventArgs e)
        {
            // The pattern match makes this a no-op when DataContext is null or of another type.
            if (DataContext is AboutViewModel _viewmodel)
                _viewmodel.OnViewClosing();
        }
    }
}
