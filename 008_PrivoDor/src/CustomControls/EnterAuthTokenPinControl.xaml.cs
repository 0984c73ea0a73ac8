/*
 * Code-behind for a WPF user control that asks for a PIN. A visible text element is announced to
 * assistive technology through a LiveRegionChanged event, and each time the control becomes
 * visible, keyboard focus is queued onto EnterAuthPinPasswordBox.
 */
using System.Windows.Automation.Peers;
using System.Windows.Input;
using System.Windows.Threading;

namespace PrivoDor.CustomControls;

public partial class EnterAuthTokenPinControl
{
    #region constructors
    public EnterAuthTokenPinControl()
    {
        InitializeComponent();
    }

    #endregion

    #region private methods
    private void CustomTextBlock_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
    {
        if (sender is not CustomTextBlock customTextBlock) return;

        if (customTextBlock.Visibility == System.Windows.Visibility.Visible)
        {
            var peer = UIElementAutomationPeer.FromElement(customTextBlock);

            peer ??= UIElementAutomationPeer.CreatePeerForElement(customTextBlock);

            peer?.RaiseAutomationEvent(AutomationEvents.LiveRegionChanged);
        }
    }

    /// <summary>
    /// Focus is deferred through the dispatcher at Render priority rather than set inside the
    /// visibility callback.
    /// </summary>
    private void UserControl_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
    {
        if (Visibility == System.Windows.Visibility.Visible)
            Dispatcher.BeginInvoke(DispatcherPriority.Render, () => Keyboard.Focus(EnterAuthPinPasswordBox));
    }
    #endregion
}
