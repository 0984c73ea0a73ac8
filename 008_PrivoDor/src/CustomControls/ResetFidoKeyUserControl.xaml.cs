/*
 * Code-behind for a WPF user control that announces its dialog elements to assistive technology
 * once they become visible. Both handlers follow the same steps and differ only in the sender type
 * they accept.
 */
using System.Windows.Automation.Peers;

namespace PrivoDor.CustomControls;

public partial class ResetFidoKeyUserControl
{
    public ResetFidoKeyUserControl()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Reuses the element's automation peer or creates one, then raises LiveRegionChanged; senders
    /// that are hidden or of the wrong type are ignored.
    /// </summary>
    private void DialogServiceWithNoHeader_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
    {
        if (sender is not DialogServiceWithNoHeader dialogService) return;

        if (dialogService.Visibility == System.Windows.Visibility.Visible)
        {
            var peer = UIElementAutomationPeer.FromElement(dialogService);

            peer ??= UIElementAutomationPeer.CreatePeerForElement(dialogService);

            peer?.RaiseAutomationEvent(AutomationEvents.LiveRegionChanged);
        }
    }

    /// <summary>
    /// Same steps for a DialogServiceWithNoAction sender.
    /// </summary>
    private void DialogServiceWithNoAction_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
    {
        if (sender is not DialogServiceWithNoAction dialogService) return;

        if (dialogService.Visibility == System.Windows.Visibility.Visible)
        {
            var peer = UIElementAutomationPeer.FromElement(dialogService);

            peer ??= UIElementAutomationPeer.CreatePeerForElement(dialogService);

            peer?.RaiseAutomationEvent(AutomationEvents.LiveRegionChanged);
        }
    }
}
