using MvvmCross.Plugin.Messenger;

namespace PrivoDor.Core.Events
{
    /// <summary>
    /// The group policy or registry settings of the app have changed.
    /// </summary>
    public class GPOConfigurationChangedMessage : MvxMessage
    {
        public GPOConfigurationChangedMessage(object sender) : base(sender)
        {
        }
    }
}
