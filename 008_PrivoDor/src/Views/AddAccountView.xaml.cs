/*
 * Code-behind for the add-account page. It forwards load and unload to AddAccountViewModel. When
 * certain text elements become visible, it raises a live-region event so screen readers announce
 * their content. The three IsVisibleChanged handlers share the same steps and differ only in the
 * control type they accept.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;
using MvvmCross.Platforms.Wpf.Views;
using MvvmCross.ViewModels;
using PrivoDor.Core.ViewModels;

namespace PrivoDor.Views
{
    [MvxViewFor(typeof(AddAccountViewModel))]
    [MvxContentPresentation(WindowIdentifier = nameof(MainNavigationView),
     StackNavigation = false)]

    public partial class AddAccountView : MvxWpfView
    {
        public AddAccountView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The handler returns to WPF at the first incomplete await, so Loaded completes before the
        /// view model's load work finishes.
        /// </summary>
        private async void MvxWpfView_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is AddAccountViewModel addAccountViewModel)
                await addAccountViewModel.OnViewLoaded();
        }
        private void MvxWpfView_Unloaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is AddAccountViewModel addAccountViewModel)
                addAccountViewModel.OnViewClosing();
        }

        private void TextBoxForInput_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Senders of any other type are ignored.
            if (!(sender is CustomControls.TextBoxForInput textBoxForInput))
                return;

            // This reads the element's own Visibility rather than e.NewValue, so it also passes
            // when IsVisible changes because an ancestor was shown or hidden.
            if (textBoxForInput.Visibility == Visibility.Visible)
            {
                // FromElement returns the existing automation peer or null; in the null case a
                // peer is created so the event can still be raised.
                AutomationPeer peer = UIElementAutomationPeer.FromElement(textBoxForInput) ?? UIElementAutomationPeer.CreatePeerForElement(textBoxForInput);
                peer?.RaiseAutomationEvent(AutomationEvents.LiveRegionChanged);
            }
        }

        private void SecurIDAddAccountErrorMessage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is System.Windows.Controls.TextBlock securIDAddAccountErrorMessage))
                return;

            if (securIDAddAccountErrorMessage.Visibility == Visibility.Visible)
            {
                AutomationPeer peer = UIElementAutomationPeer.FromElement(securIDAddAccountErrorMessage) ?? UIElementAutomationPeer.CreatePeerForElement(securIDAddAccountErrorMessage);
                peer?.RaiseAutomationEvent(AutomationEvents.LiveRegionChanged);
            }
        }

        private void CustomTextBlock_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is CustomControls.CustomTextBlock customTextBlock))
                return;

            if (customTextBlock.Visibility == Visibility.Visible)
            {
                AutomationPeer peer = UIElementAutomationPeer.FromElement(customTextBlock) ?? UIElementAutomationPeer.CreatePeerForElement(customTextBlock);
                peer?.RaiseAutomationEvent(AutomationEvents.LiveRegionChanged);
            }
        }

    }
}
