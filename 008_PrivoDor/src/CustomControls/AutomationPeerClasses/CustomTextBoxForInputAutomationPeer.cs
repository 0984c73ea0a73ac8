/*
 * Gives UI Automation a view of a WPF element as an Edit control, so clients treat it as a
 * text-entry field. Visibility gates every answer: a Hidden or Collapsed owner is reported as
 * neither a control nor a content element and has no children.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation.Peers;

namespace PrivoDor.CustomControls.AutomationPeerClasses
{
    public class CustomTextBoxForInputAutomationPeer : FrameworkElementAutomationPeer
    {
        private FrameworkElement myControl;
        public CustomTextBoxForInputAutomationPeer(FrameworkElement owner) : base(owner)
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
        /// The base children are passed through only while visible; otherwise clients get an empty
        /// list and skip the subtree.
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
            return AutomationControlType.Edit;
        }

        protected override string GetClassNameCore()
        {
            return "CustomTextBlockForInput";
        }
    }
}
