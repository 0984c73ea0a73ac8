/*
 * Builds, once its text block becomes visible, a message from two model text parts followed by a
 * clickable link to the model's SecurIDURL, then handles that link: left click opens the address,
 * right click copies it and plays a confirmation animation. All three handlers read an
 * ElevatedPrevilegesModel from DataContext and catch every exception, so a wrong context or a
 * failing step leaves the view as it was.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ModernWpf;
using PrivoDor.Core.Models;

namespace PrivoDor.CustomControls
{
    /// <summary>
    /// Interaction logic for InstructUserToLaunchHelperWithAdminPrevileges.xaml
    /// </summary>
    public partial class InstructUserToLaunchHelperWithAdminPrevileges : UserControl
    {
        public InstructUserToLaunchHelperWithAdminPrevileges()
        {
            InitializeComponent();
        }
        private void InstallFidoServiceTextBlock_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // Only the change to visible does work; a new value that is not a bool makes the
                // cast throw into the catch.
                if ((bool)e.NewValue)
                {
                    var data = this.DataContext as ElevatedPrevilegesModel;
                    if (data != null && !string.IsNullOrEmpty(data.SecurIDURL))
                    {
                        TextBlock txt = this.InstallFidoServiceTextBlock;
                        // Setting Text replaces all inlines, so each time the block becomes
                        // visible the content is rebuilt rather than appended to.
                        txt.Text = string.Empty;
                        txt.TextWrapping = TextWrapping.Wrap;
                        Hyperlink hyperlink = new Hyperlink();
                        hyperlink.Inlines.Add(new Run() { Text = data.SecurIDURL });
                        // The HTML hex string is parsed through System.Drawing and copied byte by
                        // byte into a WPF Color, since the two color types differ.
                        System.Drawing.Color colors = System.Drawing.ColorTranslator.FromHtml("#0078D7");                      
                        System.Windows.Media.Color hyperlink_color = System.Windows.Media.Color.FromRgb(
                        Convert.ToByte(colors.R), Convert.ToByte(colors.G), Convert.ToByte(colors.B));
                        hyperlink.Foreground = new SolidColorBrush(hyperlink_color);
                        hyperlink.Click += HyperlinkTrademarks_Click;
                        hyperlink.MouseRightButtonDown += HyperlinkTrademarks_MouseRightButtonDown;
                        // Resulting order: part D, a space, part E, a space, then the link.
                        txt.Inlines.Add(new Run() { Text = data.InstructUserToLaunchHelperWithAdminPrevilegesDialogTextPartD });                        
                        txt.Inlines.Add(" ");
                        txt.Inlines.Add(data.InstructUserToLaunchHelperWithAdminPrevilegesDialogTextPartE);
                        txt.Inlines.Add(" ");
                        txt.Inlines.Add(hyperlink);
                    }
                }
            }
            catch(Exception ex)
            {
            }
        }
        private void HyperlinkTrademarks_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var data = this.DataContext as ElevatedPrevilegesModel;
                if (data != null)
                {
                    // The text is copied first; if the HyperLinkCopySB resource is missing,
                    // FindResource throws and only the animation is lost.
                    Clipboard.SetText(data.SecurIDURL);
                    Storyboard myStoryboard = FindResource("HyperLinkCopySB") as Storyboard;
                    Storyboard.SetTarget(myStoryboard, CopyHyperLinkDisplay);
                    myStoryboard.Begin();
                }
            }
            catch(Exception ex)
            {
            }
        }
        private void HyperlinkTrademarks_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var data = this.DataContext as ElevatedPrevilegesModel;
                if (data != null)
                {
                    string url = data.SecurIDURL;
                    try
                    {
                        // Starting a bare address can throw where shell execution is off by
                        // default, as on .NET Core.
                        Process.Start(url);
                    }
                    catch
                    {
                        // hack because of this: https://github.com/dotnet/corefx/issues/10361
                        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                        {
                            // Retries through the shell, which passes the address to its
                            // registered handler.
                            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
                        }
                        else
                        {
                            // On other platforms the error is rethrown and then absorbed by the
                            // outer catch.
                            throw;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
            }
        }
    }
}
