/*
 * Holds policy settings in one shared instance: two URL strings that start empty, a set of feature
 * flags that start false, and a day count that starts at 0 until other code fills them in.
 */
namespace PrivoDor.Core.Singleton_Instances
{
    public sealed class SingletonGPOSettingData
    {
        public static SingletonGPOSettingData Instance { get; private set; }

        public string CtKipURL { get; set; } = string.Empty;

        public string RenewalURL { get; set; } = string.Empty;

        public bool IsDisableDeleteTokensEnabled { get; set; }

        public bool IsAllowOnlyOneSoftwareCredentialGPOEnabled { get; set; }

        public bool IsSoftwareCredentialChangeFriendlyName { get; set; }

        public bool IsDisableDevicePasswordSettingsEnabled { get; set; }

        public bool IsSoftwareCredentialExpirationNotificationEnabled { get; set; }

        /// <summary>
        /// Despite its name this is a plain settable int, not a method; 0 is what callers see if it
        /// was never set.
        /// </summary>
        public int GetConfiguredDaysToShowExpiredNotificationForSC { get; set; }

        public bool IsUserSIDAsActivationCodeEnabled { get; set; }

        public bool IsExcludeDSTSettingsPolicy { get; set; }

        // Explicit static constructor to tell C# compiler
        // not to mark type as beforefieldinit
        static SingletonGPOSettingData()
        {
            Instance = new SingletonGPOSettingData();
        }

        // Private constructor to prevent instance creation
        private SingletonGPOSettingData()
        {
        }
    }
}
