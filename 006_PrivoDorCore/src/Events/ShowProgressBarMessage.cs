using MvvmCross.Plugin.Messenger;

namespace PrivoDor.Core.Events
{
    /// <summary>
    /// Shows or hides the progress bar.
    /// </summary>
    public class ShowProgressBarMessage : MvxMessage
    {
        public ShowProgressBarMessage(object sender, bool showProgressBar) : base(sender)
        {
            ShowProgressBar = showProgressBar;
        }

        public bool ShowProgressBar { get; private set; }
    }
}
