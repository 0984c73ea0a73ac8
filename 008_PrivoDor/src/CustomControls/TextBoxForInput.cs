using System.Windows.Automation.Peers;
using System.Windows.Controls;
using PrivoDor.CustomControls.AutomationPeerClasses;

namespace PrivoDor.CustomControls
{
    /// <summary>
    /// A TextBox that screen readers see, as an edit field, only while it is visible
    /// (CustomTextBoxForInputAutomationPeer).
    /// </summary>
    public class TextBoxForInput : TextBox
    {
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new CustomTextBoxForInputAutomationPeer(this);
        }
    }
}
