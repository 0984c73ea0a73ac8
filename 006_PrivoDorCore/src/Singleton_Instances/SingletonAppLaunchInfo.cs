/*
 * Keeps launch-time facts about the running app in the object the static constructor puts in
 * Instance: the page context, two version strings and several launch flags, all settable by any
 * caller.
 */
namespace PrivoDor.Core.Singleton_Instances
{
    public sealed class SingletonAppLaunchInfo
    {
        public static SingletonAppLaunchInfo Instance { get; private set; }

        public CurrentPageContext CurrentPageContext { get; set; } = CurrentPageContext.DefaultLandingPage;

        public string VersionOfTheProduct { get; set; } = string.Empty;

        public string FullVersionOfTheProduct { get; set; } = string.Empty;

        public bool IsNotAppLaunchedFromStartMenu { get; set; }

        public bool IsLocalUserHelpWindowOpened { get; set; }

        public bool IsAppOpenedFromMyPage { get; set; }

        public bool IsAppAlreadyRunning { get; set; }

        // Explicit static constructor to tell C# compiler
        // not to mark type as beforefieldinit
        static SingletonAppLaunchInfo()
        {
            Instance = new SingletonAppLaunchInfo();
        }

        /// <summary>
        /// This constructor is public, so objects made with it are separate from Instance and share
        /// none of its values.
        /// </summary>
        public SingletonAppLaunchInfo()
        {
        }
    }
}
