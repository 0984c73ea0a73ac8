using MvvmCross.Plugin.Messenger;

namespace PrivoDor.Core.Events
{
    /// <summary>
    /// A DS100 is rebooting after its firmware update.
    /// </summary>
    public class RebootOfDs100StartedMessage : MvxMessage
    {
        public RebootOfDs100StartedMessage(object sender, string uniqueIdOfDs100UnderReboot) : base(sender)
        {
            UniqueIdOfDs100UnderReboot = uniqueIdOfDs100UnderReboot;
        }

        public string UniqueIdOfDs100UnderReboot { get; private set; }
    }
}
