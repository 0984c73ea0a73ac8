/*
 * Code-behind for a WPF user control that reports PIN-entry elements to assistive technology. Each
 * handler casts its sender to one expected control type and returns if the cast fails. When that
 * element's own Visibility is Visible, the handler raises LiveRegionChanged through its automation
 * peer. Two handlers respond to visibility changes, and three respond to a password control
 * gaining focus, so each field is announced as the user moves into it. No handler shares state
 * with another.
 */
using System.Windows.Automation.Peers;

namespace PrivoDor.CustomControls;

public partial class ChangeFidoPinDialogControl
{
    #region constructors
    public ChangeFidoPinDialogControl()
    {
        InitializeComponent();
    }
    #endregion

    #region private methods
    /// <summary>
    /// FromElement returns null when no peer exists yet, so CreatePeerForElement fills it in; the
    /// null-conditional call covers an element that supplies no peer at all.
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
    /// Runs on focus rather than on visibility, so the current-PIN field is announced every time it
    /// receives focus while visible.
    /// </summary>
    private void CurrentPinPasswordBox_GotFocus(object sender, System.Windows.RoutedEventArgs e)
    {
        if (sender is not PasswordBoxControl.FidoCurrentPinPasswordControl currentPin) return;

        if (currentPin.Visibility == System.Windows.Visibility.Visible)
        {
            var peer = UIElementAutomationPeer.FromElement(currentPin);

            peer ??= UIElementAutomationPeer.CreatePeerForElement(currentPin);

            peer?.RaiseAutomationEvent(AutomationEvents.LiveRegionChanged);
        }
    }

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

    /// <summary>
    /// Same focus-time announcement for the new-PIN field.
    /// </summary>
    private void NewPinPasswordBox_GotFocus(object sender, System.Windows.RoutedEventArgs e)
    {
        if (sender is not PasswordBoxControl.FidoNewPinPasswordControl newPin) return;

        if (newPin.Visibility == System.Windows.Visibility.Visible)
        {
            var peer = UIElementAutomationPeer.FromElement(newPin);

            peer ??= UIElementAutomationPeer.CreatePeerForElement(newPin);

            peer?.RaiseAutomationEvent(AutomationEvents.LiveRegionChanged);
        }
    }

    /// <summary>
    /// Same focus-time announcement for the confirmation field; a sender of any other type does
    /// nothing.
    /// </summary>
    private void ConfirmNewPinPasswordBox_GotFocus(object sender, System.Windows.RoutedEventArgs e)
    {
        if (sender is not PasswordBoxControl.FidoConfirmNewPinPasswordControl confirmNewPin) return;

        if (confirmNewPin.Visibility == System.Windows.Visibility.Visible)
        {
            var peer = UIElementAutomationPeer.FromElement(confirmNewPin);

            peer ??= UIElementAutomationPeer.CreatePeerForElement(confirmNewPin);

            peer?.RaiseAutomationEvent(AutomationEvents.LiveRegionChanged);
        }
    }

    #endregion
}
