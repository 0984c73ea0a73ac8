using System;
using Newtonsoft.Json;

namespace EVREREN.SecurID.Hardware
{
    /// <summary>
    /// Describes one device found by the device collection; sent as the context of every pipe
    /// request.
    /// </summary>
    public class AuthDeviceInfo
    {
        /// <summary>
        /// USB vendor ID of Yubico.
        /// </summary>
        private const string YubicoVendorIdTag = "VID_1050";

        /// <summary>
        /// Device interface path (the HID device Id on Windows).
        /// </summary>
        public string DevicePath { get; set; }

        public AuthDeviceType DeviceType { get; set; }

        /// <summary>
        /// True for a device of the Auth Device Simulator.
        /// </summary>
        public bool IsFakeDevice { get; set; }

        /// <summary>
        /// True when the device path names Yubico's vendor ID.
        /// </summary>
        [JsonIgnore]
        public bool IsYubicoDevice => DevicePath?.IndexOf(YubicoVendorIdTag, StringComparison.OrdinalIgnoreCase) >= 0;
    }

    /// <summary>
    /// Two infos are equal when they name the same device path (without regard to case), type and
    /// origin.
    /// </summary>
    internal class AuthDeviceInfoEqualityComparer : System.Collections.Generic.IEqualityComparer<AuthDeviceInfo>
    {
        public bool Equals(AuthDeviceInfo x, AuthDeviceInfo y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x is null || y is null)
            {
                return false;
            }

            return string.Equals(x.DevicePath, y.DevicePath, StringComparison.OrdinalIgnoreCase)
                && x.DeviceType == y.DeviceType
                && x.IsFakeDevice == y.IsFakeDevice;
        }

        public int GetHashCode(AuthDeviceInfo obj)
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(obj.DevicePath ?? string.Empty);
        }
    }
}
