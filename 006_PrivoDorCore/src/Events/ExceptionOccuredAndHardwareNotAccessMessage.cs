using MvvmCross.Plugin.Messenger;

namespace PrivoDor.Core.Events
{
    /// <summary>
    /// The hardware keys could not be reached; their tiles are locked.
    /// </summary>
    public class ExceptionOccuredAndHardwareNotAccessMessage : MvxMessage
    {
        public ExceptionOccuredAndHardwareNotAccessMessage(object sender) : base(sender)
        {
        }
    }
}
