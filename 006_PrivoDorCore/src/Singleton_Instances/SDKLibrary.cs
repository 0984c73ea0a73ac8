using PrivoDor.Policies;

namespace PrivoDor.Core.Singleton_Instances
{
    /// <summary>
    /// Shared access to the policies that govern the software tokens of the SDK, as the
    /// file-based import applies them to the tokens already on the device.
    /// </summary>
    public sealed class SDKLibrary
    {
        public static SDKLibrary Instance { get; private set; }

        /// <summary>
        /// The software-token policies (GPO/registry) as they stand now. Read afresh on each call,
        /// so a policy changed while the app runs is seen by the next import.
        /// </summary>
        public SoftwareTokenSettings ServerPolicies
        {
            get { return new SoftwareTokenSettings(SingletonGPOSettingData.Instance.IsExcludeDSTSettingsPolicy); }
        }

        // Explicit static constructor to tell C# compiler
        // not to mark type as beforefieldinit
        static SDKLibrary()
        {
            Instance = new SDKLibrary();
        }

        // Private constructor to prevent instance creation
        private SDKLibrary()
        {
        }
    }
}
