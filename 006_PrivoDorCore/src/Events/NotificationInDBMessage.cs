using MvvmCross.Plugin.Messenger;

namespace PrivoDor.Core.Events
{
    /// <summary>
    /// A push notification was stored in the database.
    /// </summary>
    public class NotificationInDBMessage : MvxMessage
    {
        public NotificationInDBMessage(object sender) : base(sender)
        {
        }
    }
}
