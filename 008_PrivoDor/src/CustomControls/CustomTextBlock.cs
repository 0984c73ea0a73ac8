using System.Windows.Automation.Peers;
using System.Windows.Controls;
using PrivoDor.CustomControls.AutomationPeerClasses;

namespace PrivoDor.CustomControls
{
    /// <summary>
    /// A TextBlock that screen readers see only while it is visible (CustomTextBlockAutomationPeer),
    /// used for hints and messages that the views show and hide.
    /// </summary>
    public class CustomTextBlock : TextBlock
    {
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new CustomTextBlockAutomationPeer(this);
        }
    }
}
