using MvvmCross.Plugin.Messenger;

namespace PrivoDor.Core.Events
{
    /// <summary>
    /// The app theme has changed; pages swap their images to match it.
    /// </summary>
    public class ThemeChangedMessage : MvxMessage
    {
        public enum CurrentTheme
        {
            Light,
            Dark
        }

        public ThemeChangedMessage(object sender, CurrentTheme theme) : base(sender)
        {
            Theme = theme;
        }

        public CurrentTheme Theme { get; private set; }
    }
}
