namespace PrivoDor.Core.Singleton_Instances
{
    /// <summary>
    /// The seconds left in the current code period, shared so every display counts down together.
    /// </summary>
    public sealed class SingletonTimerSyncData
    {
        public static SingletonTimerSyncData Instance { get; private set; }

        public int CurrentRemainingSeconds { get; set; }

        // Explicit static constructor to tell C# compiler
        // not to mark type as beforefieldinit
        static SingletonTimerSyncData()
        {
            Instance = new SingletonTimerSyncData();
        }

        // Private constructor to prevent instance creation
        private SingletonTimerSyncData()
        {
        }
    }
}
