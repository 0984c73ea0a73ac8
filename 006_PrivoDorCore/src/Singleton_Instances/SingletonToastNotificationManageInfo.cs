using PrivoDor.Core.Navigation_Parameters;
using PrivoDor.Storage.DataAccess.Models;

namespace PrivoDor.Core.Singleton_Instances
{
    /// <summary>
    /// The toast action and notification the user clicked, kept so the app can respond to that
    /// challenge after it activates.
    /// </summary>
    public sealed class SingletonToastNotificationManageInfo
    {
        public static SingletonToastNotificationManageInfo Instance { get; private set; }

        public bool IsToastApproveOrBioActionClicked { get; set; }

        public NotificationModel NotificationModelClicked { get; set; }

        public bool IsNotificationScrollInProgress { get; set; }

        /// <summary>
        /// Holds the parameters for the challenge response page. It stays null until a toast sets
        /// it.
        /// </summary>
        public RespondToAuthChallengeViewModelParameter RespondToAuthChallengeViewModelParameter { get; set; }

        // Explicit static constructor to tell C# compiler
        // not to mark type as beforefieldinit
        static SingletonToastNotificationManageInfo()
        {
            Instance = new SingletonToastNotificationManageInfo();
        }

        // Private constructor to prevent instance creation
        private SingletonToastNotificationManageInfo()
        {
        }
    }
}
