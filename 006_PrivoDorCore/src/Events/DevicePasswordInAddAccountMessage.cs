using MvvmCross.Plugin.Messenger;

namespace PrivoDor.Core.Events
{
    /// <summary>
    /// Tells the add-credential page that the device password was entered, so the import can go on.
    /// </summary>
    public class DevicePasswordInAddAccountMessage : MvxMessage
    {
        public DevicePasswordInAddAccountMessage(object sender, string registrationCode, DevicePasswordConfigState devicePasswordConfigState) : base(sender)
        {
            RegistrationCode = registrationCode;
            DevicePasswordConfigState = devicePasswordConfigState;
        }

        public string RegistrationCode { get; private set; }
        public DevicePasswordConfigState DevicePasswordConfigState { get; private set; }
    }
}
