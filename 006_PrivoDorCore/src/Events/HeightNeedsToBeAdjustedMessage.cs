using MvvmCross.Plugin.Messenger;

namespace PrivoDor.Core.Events
{
    /// <summary>
    /// The main window has a new height; the tiles adjust to it.
    /// </summary>
    public class HeightNeedsToBeAdjustedMessage : MvxMessage
    {
        public HeightNeedsToBeAdjustedMessage(object sender, double heightOfTheWindow) : base(sender)
        {
            HeightOfTheWindow = heightOfTheWindow;
        }

        public double HeightOfTheWindow { get; private set; }
    }
}
