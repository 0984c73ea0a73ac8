using MvvmCross.Plugin.Messenger;
using PrivoDor.Core.Utilities;

namespace PrivoDor.Core.Events
{
    /// <summary>
    /// The user opened the help for a page.
    /// </summary>
    public class UserClickedOnHelpNavItemMessage : MvxMessage
    {
        public UserClickedOnHelpNavItemMessage(object sender, LocalUserHelpType localUserHelpType) : base(sender)
        {
            LocalUserHelpType = localUserHelpType;
        }

        public LocalUserHelpType LocalUserHelpType { get; private set; }
    }
}
