/*
 * Tracks the state of a firmware upgrade on a Ds100 device in one shared instance; ShutdownService
 * reads its flags and calls into the device model when the app is closed mid-upgrade.
 */
using PrivoDor.Core.Models;
using System.Collections.Generic;

namespace PrivoDor.Core.Singleton_Instances
{
    public sealed class SingletonDs100FirmwareUpdateInfo
    {
        public static SingletonDs100FirmwareUpdateInfo Instance { get; private set; }

        public bool IsFirmwareUpgradeInProgress { get; set; }

        /// <summary>
        /// RequestShutdown calls CancelUpdatingOfFirmware on this value when the upgrade flag is
        /// set and the reboot flag is not, so it must be assigned whenever that state can occur.
        /// </summary>
        public MfaAuthenticatorModel Ds100DeviceUnderFirmwareUpgrade { get; set; }

        public bool IsFirmwareRebootInProgress { get; set; }
        public bool IsRefreshOfMainPageToHappen { get; set; }

        public List<string> ListOfHwDevicesBeforeFirmwareUpgradeStart { get; set; }

        public bool IsUserClosedAppDuringUpgrade { get; set; }


        // Explicit static constructor to tell C# compiler
        // not to mark type as beforefieldinit
        static SingletonDs100FirmwareUpdateInfo()
        {
            Instance = new SingletonDs100FirmwareUpdateInfo();
        }

        // Private constructor to prevent instance creation
        private SingletonDs100FirmwareUpdateInfo()
        {
        }
    }
}
