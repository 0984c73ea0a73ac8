using MvvmCross.Plugin.Messenger;

namespace PrivoDor.Core.Events
{
    /// <summary>
    /// A DS100 firmware update has failed.
    /// </summary>
    public class Ds100FirmwareUpgradeFailedMessage : MvxMessage
    {
        public Ds100FirmwareUpgradeFailedMessage(object sender) : base(sender)
        {
        }
    }
}
