using MvvmCross.Plugin.Messenger;

namespace PrivoDor.Core.Events
{
    /// <summary>
    /// Turns the protection of the window against screen capture on or off.
    /// </summary>
    public class SetWindowDisplayAffinityMessage : MvxMessage
    {
        public SetWindowDisplayAffinityMessage(object sender, bool isScreenShareEnable) : base(sender)
        {
            IsScreenShareEnable = isScreenShareEnable;
        }

        public bool IsScreenShareEnable { get; private set; }
    }
}
