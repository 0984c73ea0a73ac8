using MvvmCross.Plugin.Messenger;

namespace PrivoDor.Core.Events
{
    /// <summary>
    /// The PIN policy has changed.
    /// </summary>
    public class PinManagementMessage : MvxMessage
    {
        public PinManagementMessage(object sender) : base(sender)
        {
        }
    }
}
