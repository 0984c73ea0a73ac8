namespace PrivoDor.Core.Singleton_Instances
{
    /// <summary>
    /// Shared flag that is set while a DS100 registration is running.
    /// </summary>
    public sealed class SingletonDs100RegStatus
    {
        public static SingletonDs100RegStatus Instance { get; private set; }

        public bool IsRegistrationInProgress { get; set; }

        // Explicit static constructor to tell C# compiler
        // not to mark type as beforefieldinit
        static SingletonDs100RegStatus()
        {
            Instance = new SingletonDs100RegStatus();
        }

        // Private constructor to prevent instance creation
        private SingletonDs100RegStatus()
        {
        }
    }
}
