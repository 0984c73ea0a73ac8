/*
 * Gives UI Automation a view of a WPF element as a Text item. Each answer follows the owner's
 * current Visibility: while the owner is Hidden or Collapsed, it is reported as neither a control
 * nor a content element and exposes no children.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation.Peers;

namespace PrivoDor.CustomControls.AutomationPeerClasses
{
    public class CustomTextBlockAutomationPeer : FrameworkElementAutomationPeer
    {
        private FrameworkElement myControl;
        public CustomTextBlockAutomationPeer(FrameworkElement owner) : base(owner)
        {
            this.myControl = owner;
        }

        protected override bool IsControlElementCore()
        {
            return myControl.Visibility == Visibility.Visible;
        }

        protected override bool IsContentElementCore()
        {
            return myControl.Visibility == Visibility.Visible;
        }

        /// <summary>
        /// An empty list hides the whole subtree of a non-visible owner from automation clients,
        /// not just the owner itself.
        /// </summary>
        protected override List<AutomationPeer> GetChildrenCore()
        {
            if (myControl.Visibility == Visibility.Visible)
                return base.GetChildrenCore();
            else
                return new List<AutomationPeer>();
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Text;
        }

        protected override string GetClassNameCore()
        {
            return "CustomTextBlock";
        }

    }
}
