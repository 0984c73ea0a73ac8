/*
 * Exposes one shared, settable flag, false at start, for whether a push-notification choice is in
 * progress; the static constructor creates the only instance the private constructor allows.
 */
namespace PrivoDor.Core.Singleton_Instances
{
    public sealed class SingletonMfaPushNotifChoiceStatus
    {
        public static SingletonMfaPushNotifChoiceStatus Instance { get; private set; }

        public bool IsChoicePushNotifInProgress { get; set; }

        static SingletonMfaPushNotifChoiceStatus()
        {
            Instance = new SingletonMfaPushNotifChoiceStatus();
        }

        // Private constructor to prevent instance creation
        private SingletonMfaPushNotifChoiceStatus()
        {
        }
    }
}
