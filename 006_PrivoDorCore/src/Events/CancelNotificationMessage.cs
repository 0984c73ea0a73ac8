using MvvmCross.Plugin.Messenger;

namespace PrivoDor.Core.Events
{
    /// <summary>
    /// The app is closing; timers and notifications stop.
    /// </summary>
    public class CancelNotificationMessage : MvxMessage
    {
        public CancelNotificationMessage(object sender) : base(sender)
        {
        }
    }
}
