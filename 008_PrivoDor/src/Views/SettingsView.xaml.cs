/*
 * Code-behind for the MvvmCross settings view. It raises accessibility announcements when a text
 * block appears, plays named storyboard resources when the device type or binding ID values are
 * clicked, and adjusts the clear-OTP button's top margin by culture when it becomes visible.
 */
using PrivoDor.CustomControls;
using System;
using System.Linq;
using System.Windows.Automation.Peers;
using PrivoDor.Core.ViewModels;
using System.Windows;
using System.Windows.Media.Animation;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;
using MvvmCross.ViewModels;
using System.Globalization;

namespace PrivoDor.Views
{
    /// <summary>
    /// Interaction logic for SettingsView.xaml
    /// </summary>
    [MvxViewFor(typeof(SettingsViewModel))]
    [MvxContentPresentation(WindowIdentifier = nameof(Core.Constants.MainNavigationView), StackNavigation = false)]
    public partial class SettingsView
    {
        public SettingsView()
        {
            InitializeComponent();
        }

        private void CustomTextBlock_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only a CustomTextBlock that becomes visible raises LiveRegionChanged, using its
            // existing automation peer or a newly created one.
            if (!(sender is CustomTextBlock textBlock)) return;
            if (textBlock.Visibility == Visibility.Visible)
            {
                AutomationPeer peer = UIElementAutomationPeer.FromElement(textBlock);
                if (peer == null) peer = UIElementAutomationPeer.CreatePeerForElement(textBlock);
                peer?.RaiseAutomationEvent(AutomationEvents.LiveRegionChanged);
            }
        }

        private void DeviceTypeValue_Click(object sender, RoutedEventArgs e)
        {
            // FindResource throws if no resource with this key is found, and the cast requires it
            // to be a Storyboard.
            Storyboard sb = (Storyboard)FindResource("DeviceTypeSB");
            Storyboard.SetTarget(sb, DeviceTypeCopyDisplay);
            sb.Begin();
        }

        private void BindingIDValue_Click(object sender, RoutedEventArgs e)
        {
            Storyboard sb = (Storyboard)FindResource("DeviceBindingIDSB");
            Storyboard.SetTarget(sb, CopyBindingIDDisplay);
            sb.Begin();
        }
        private void ClearOtpCredBtn_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The margin is set only when the button becomes visible.
            if ((bool)e.NewValue)
            {
                try
                {
                    var culture = CultureInfo.CurrentCulture;
                    // The check matches any culture name that contains "de". Example: "de-DE" gets
                    // a top margin of 16, while "en-US" gets -1.
                    if (culture != null && culture.Name.Contains("de"))
                    {
                        ClearOtpCredBtn.Margin = new Thickness(10, 16, 0, 0);
                    }
                    else
                    {
                        ClearOtpCredBtn.Margin = new Thickness(10, -1, 0, 0);
                    }


                }
                catch (Exception ex)
                {
                }
            }
        }
    }
}
