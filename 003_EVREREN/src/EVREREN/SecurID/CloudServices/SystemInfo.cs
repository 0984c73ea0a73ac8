using EVREREN.SecurID.CloudServices.Interfaces;
using EVREREN.SecurID.IxbeTra.device;
using System;

namespace EVREREN.SecurID.CloudServices
{
    internal class SystemInfo : ISystemInfo
    {
        /// <summary>
        /// Device ID
        /// </summary>
        private string _deviceId;

        /// <summary>
        /// Operating System Type
        /// </summary>
        private string _operatingSystemType;

        /// <summary>
        /// Returns the device name of the system where the SDK is executed.
        /// </summary>
        public string DeviceName => Environment.MachineName;

        /// <summary>
        /// Returns the device unique id of the system where the SDK is executed.
        /// </summary>
        public string DeviceId 
        { 
            // Read once and cached, but only when the value is non-null, so a null id is read
            // again on every access; there is no locking, so concurrent first reads may each fetch
            // it.
            get 
            { 
                if (_deviceId == null) 
                { 
                    _deviceId = DeviceInfo.DeviceId; 
                } 
                return _deviceId; 
            } 
        }

        /// <summary>
        /// Returns the OS type of the system where the SDK is executed.
        /// </summary>
        public string OperatingSystemType 
        { 
            get 
            { 
                if (_operatingSystemType == null) 
                { 
                    // Reports the version numbers from Environment.OSVersion with a fixed
                    // "Windows" prefix, for example "Windows 10.0.19045.0".
                    _operatingSystemType = $"Windows {Environment.OSVersion.Version.Major}.{Environment.OSVersion.Version.Minor}.{Environment.OSVersion.Version.Build}.{Environment.OSVersion.Version.Revision}"; 
                } 
                return _operatingSystemType; 
            } 
        }
    }
}
