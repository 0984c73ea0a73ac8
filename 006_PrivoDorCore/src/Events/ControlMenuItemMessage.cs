using MvvmCross.Plugin.Messenger;

namespace PrivoDor.Core.Events
{
    /// <summary>
    /// Enables or disables the navigation menu items.
    /// </summary>
    public class ControlMenuItemMessage : MvxMessage
    {
        public ControlMenuItemMessage(object sender, bool sendEnableCall) : base(sender)
        {
            EnableMenuItems = sendEnableCall;
        }

        public bool EnableMenuItems { get; private set; }
    }
}
