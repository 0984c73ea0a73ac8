namespace PrivoDor.Core.Singleton_Instances
{
    /// <summary>
    /// Hardware and FIDO service availability, shared across the app. Every flag is false until it
    /// is detected.
    /// </summary>
    public sealed class SingletonIsHardwareAccessable
    {
        public static SingletonIsHardwareAccessable Instance { get; private set; }

        public bool IsHardwareAccessable { get; set; }

        public bool IsFidoManagementServiceInstalled { get; set; }

        public bool IsUnsupportedFidoServiceVersionDetected { get; set; }

        public bool IsAtleastOnceDeviceIsMasked { get; set; }

        // Explicit static constructor to tell C# compiler
        // not to mark type as beforefieldinit
        static SingletonIsHardwareAccessable()
        {
            Instance = new SingletonIsHardwareAccessable();
        }

        // Private constructor to prevent instance creation
        private SingletonIsHardwareAccessable()
        {
        }
    }
}
