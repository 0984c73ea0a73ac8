using MvvmCross.Plugin.Messenger;
using PrivoDor.Core.Models;

namespace PrivoDor.Core.Events
{
    /// <summary>
    /// Selects a navigation tile.
    /// </summary>
    public class ControlSelectionOfTilesMessage : MvxMessage
    {
        public ControlSelectionOfTilesMessage(object sender, NavigationIcons navigationIconSelected) : base(sender)
        {
            NavigationIconSelected = navigationIconSelected;
        }

        public NavigationIcons NavigationIconSelected { get; private set; }
    }
}
