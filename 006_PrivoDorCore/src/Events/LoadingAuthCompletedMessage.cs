using MvvmCross.Plugin.Messenger;

namespace PrivoDor.Core.Events
{
    /// <summary>
    /// Tells that the credential list has been loaded again.
    /// </summary>
    public class LoadingAuthCompletedMessage : MvxMessage
    {
        public LoadingAuthCompletedMessage(object sender) : base(sender)
        {
        }
    }
}
