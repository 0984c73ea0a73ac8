using MvvmCross.Plugin.Messenger;

namespace PrivoDor.Core.Events
{
    /// <summary>
    /// A DS100 firmware update has started.
    /// </summary>
    public class Ds100FirmwareUpgradeInProcessMessage : MvxMessage
    {
        public Ds100FirmwareUpgradeInProcessMessage(object sender) : base(sender)
        {
        }
    }
}
