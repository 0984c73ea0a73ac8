using MvvmCross.Plugin.Messenger;

namespace PrivoDor.Core.Events
{
    /// <summary>
    /// Setting, changing or removing the device password has ended.
    /// </summary>
    public class DevicePasswordConfigDoneMessage : MvxMessage
    {
        public DevicePasswordConfigDoneMessage(object sender, bool isConfigCancelOrSubmit) : base(sender)
        {
            IsConfigCancelOrSubmit = isConfigCancelOrSubmit;
        }

        public bool IsConfigCancelOrSubmit { get; private set; }
    }
}
