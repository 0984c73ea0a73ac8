using MvvmCross.Plugin.Messenger;

namespace PrivoDor.Core.Events
{
    /// <summary>
    /// Managing a FIDO key or DS100 failed; its tile is refreshed.
    /// </summary>
    public class ExceptionOccuredDuringFidoAccessMessage : MvxMessage
    {
        public ExceptionOccuredDuringFidoAccessMessage(object sender, string uniqueIdOfFidoDevice) : base(sender)
        {
            UniqueIdOfFidoDevice = uniqueIdOfFidoDevice;
        }

        public string UniqueIdOfFidoDevice { get; private set; }
    }
}
