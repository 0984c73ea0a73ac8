using MvvmCross.Plugin.Messenger;
using System.Security;

namespace PrivoDor.Core.Events
{
    /// <summary>
    /// Asks for the device password before an operation on a software token.
    /// </summary>
    public class DevicePasswordMessage : MvxMessage
    {
        public DevicePasswordMessage(object sender, SecureString uniqueIdOfSoftToken, DevicePasswordConfigState devicePasswordConfigState) : base(sender)
        {
            UniqueIdOfSoftToken = uniqueIdOfSoftToken;
            DevicePasswordConfigState = devicePasswordConfigState;
        }

        public SecureString UniqueIdOfSoftToken { get; private set; }
        public DevicePasswordConfigState DevicePasswordConfigState { get; private set; }
    }
}
