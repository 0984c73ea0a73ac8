using MvvmCross.Plugin.Messenger;

namespace PrivoDor.Core.Events
{
    /// <summary>
    /// Shows the navigation menu once the licence agreement is accepted.
    /// </summary>
    public class ControlNavigationMenuVisibility : MvxMessage
    {
        public ControlNavigationMenuVisibility(object sender) : base(sender)
        {
        }
    }
}
