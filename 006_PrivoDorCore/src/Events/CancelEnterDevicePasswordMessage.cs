using MvvmCross.Plugin.Messenger;

namespace PrivoDor.Core.Events
{
    /// <summary>
    /// The device password prompt was cancelled.
    /// </summary>
    public class CancelEnterDevicePasswordMessage : MvxMessage
    {
        public CancelEnterDevicePasswordMessage(object sender) : base(sender)
        {
        }
    }
}
