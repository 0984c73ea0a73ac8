/*
 * Code-behind for a waiting panel that announces its status text to assistive technology whenever
 * that text is shown.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using ModernWpf;

namespace PrivoDor.CustomControls
{
    /// <summary>
    /// Interaction logic for Ds100RegWaitingPanelControl.xaml
    /// </summary>
    public partial class Ds100RegWaitingPanelControl : UserControl
    {
        public Ds100RegWaitingPanelControl()
        {
            InitializeComponent();
        }
        private void CustomTextBlock_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var block = sender as CustomTextBlock;
            if (block == null)
            {
                return;
            }
            // IsVisibleChanged also fires on hiding, so checking Visibility lets only blocks set
            // to Visible raise the event.
            if (block.Visibility == Visibility.Visible)
            {
                // Reuses the element's automation peer or creates one, then raises
                // LiveRegionChanged so screen readers read the updated text.
                var peer = UIElementAutomationPeer.FromElement(block);
                if (peer == null)
                {
                    peer = UIElementAutomationPeer.CreatePeerForElement(block);
                }
                peer?.RaiseAutomationEvent(AutomationEvents.LiveRegionChanged);
            }
        }
    }
}
