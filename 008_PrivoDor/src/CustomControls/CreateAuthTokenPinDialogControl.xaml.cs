/*
 * Code-behind for a WPF user control that announces visible messages to assistive technology and
 * moves keyboard focus into its PIN field. Three handlers raise LiveRegionChanged on their sender
 * when that sender's own Visibility is Visible. The control's visibility handler queues focus onto
 * NewPinPasswordBox whenever the control becomes visible.
 */
using System.Windows.Automation.Peers;
using System.Windows.Input;
using System.Windows.Threading;

namespace PrivoDor.CustomControls;

public partial class CreateAuthTokenPinDialogControl
{
    #region constructors
    public CreateAuthTokenPinDialogControl()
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
    /// Tests this control's Visibility, not the sender's; Keyboard.Focus is queued at Render
    /// priority so it runs after the visibility callback has returned.
    /// </summary>
    private void UserControl_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
    {
        if (Visibility == System.Windows.Visibility.Visible)
            Dispatcher.BeginInvoke(DispatcherPriority.Render, () => Keyboard.Focus(NewPinPasswordBox));
    }

    /// <summary>
    /// Expects a TextBoxForInput sender and follows the same peer lookup, creation and announcement
    /// steps as the other handlers.
    /// </summary>
    private void PasswordBoxError_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
    {
        if (sender is not TextBoxForInput passwordBoxError) return;

        if (passwordBoxError.Visibility == System.Windows.Visibility.Visible)
        {
            var peer = UIElementAutomationPeer.FromElement(passwordBoxError);

            peer ??= UIElementAutomationPeer.CreatePeerForElement(passwordBoxError);

            peer?.RaiseAutomationEvent(AutomationEvents.LiveRegionChanged);
        }
    }

    /// <summary>
    /// Same steps again for another TextBoxForInput sender; the body matches the error handler
    /// above.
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
