using MvvmCross.Plugin.Messenger;

namespace PrivoDor.Core.Events
{
    /// <summary>
    /// Enables or disables the main window while a long operation runs.
    /// </summary>
    public class ControlMainWindowMessage : MvxMessage
    {
        public ControlMainWindowMessage(object sender, bool sendEnableCall) : base(sender)
        {
            EnableMainView = sendEnableCall;
        }

        public bool EnableMainView { get; private set; }
    }
}
