/*
 * Code-behind for a WPF user control that announces messages to assistive technology and places
 * keyboard focus. Two handlers raise a live-region event on their sender when it is visible. The
 * control's own visibility handler queues focus onto OldPinPasswordBox whenever the control
 * becomes visible.
 */
using System.Windows.Automation.Peers;
using System.Windows.Input;
using System.Windows.Threading;

namespace PrivoDor.CustomControls;

public partial class ChangeAuthTokenPinDialogControl
{
    #region constructors
    public ChangeAuthTokenPinDialogControl()
    {
        InitializeComponent();
    }

    #endregion

    #region private methods
    /// <summary>
    /// Gets the element's existing automation peer, or creates one if none exists, then raises
    /// LiveRegionChanged so a screen reader re-reads its content; a sender of any other type is
    /// ignored.
    /// </summary>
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
    /// Checks this control's Visibility rather than the sender's, then queues the focus call on the
    /// dispatcher at Render priority instead of running it inside the visibility callback.
    /// </summary>
    private void UserControl_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
    {
        if (Visibility == System.Windows.Visibility.Visible)
            Dispatcher.BeginInvoke(DispatcherPriority.Render, () => Keyboard.Focus(OldPinPasswordBox));
    }

    /// <summary>
    /// Same announcement steps as the text-block handler, for a TextBoxForInput sender.
    /// </summary>
    private void TextBoxForInput_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
    {
        if (sender is not TextBoxForInput textBoxForInput) return;

        if (textBoxForInput.Visibility == System.Windows.Visibility.Visible)
        {
            var peer = UIElementAutomationPeer.FromElement(textBoxForInput);

            peer ??= UIElementAutomationPeer.CreatePeerForElement(textBoxForInput);

            peer?.RaiseAutomationEvent(AutomationEvents.LiveRegionChanged);
        }
    }
    #endregion
}
