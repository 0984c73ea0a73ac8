using System;
using System.Linq;

namespace EVREREN.SecurID.Hardware
{
    /// <summary>
    /// HID properties of an authenticator device.
    /// </summary>
    public class AuthDeviceProperties
    {
        /// <summary>
        /// Interface class GUID of HID devices (what HidD_GetHidGuid returns).
        /// </summary>
        private static readonly Guid HidInterfaceClassGuid = new Guid("4D1E55B2-F16F-11CF-88CB-001111000030");

        public string ProductName { get; internal set; }
        public string Manufacturer { get; internal set; }
        public string SerialNumber { get; internal set; }
        public string Version { get; internal set; }
        public Guid HidGuid { get; internal set; }
        public bool IsFakeDevice { get; internal set; }
        public ushort UsagePage { get; internal set; }
        public ushort UsageId { get; internal set; }
        public short ProductId { get; internal set; }
        public short VendorId { get; internal set; }

        /// <summary>
        /// Reads the properties of the HID device at the info's path; needs no elevation, so the
        /// Impl and the Proxy both read them in process. A simulated device has no HID device and
        /// gives only IsFakeDevice; a real device that is gone gives null.
        /// </summary>
        internal static AuthDeviceProperties Read(AuthDeviceInfo authDeviceInfo)
        {
            var hidDevice = HidSharp.DeviceList.Local.GetHidDevices()
                .FirstOrDefault(d => string.Equals(d.DevicePath, authDeviceInfo.DevicePath, StringComparison.OrdinalIgnoreCase));

            if (hidDevice == null)
            {
                return authDeviceInfo.IsFakeDevice ? new AuthDeviceProperties { IsFakeDevice = true } : null;
            }

            // The first top-level collection's usage: usage page in the high 16 bits.
            uint usage = hidDevice.GetReportDescriptor().DeviceItems.SelectMany(i => i.Usages.GetAllValues()).FirstOrDefault();

            return new AuthDeviceProperties
            {
                ProductName = hidDevice.GetProductName(),
                Manufacturer = hidDevice.GetManufacturer(),
                SerialNumber = hidDevice.GetSerialNumber(),
                Version = hidDevice.ReleaseNumber.ToString(),
                HidGuid = HidInterfaceClassGuid,
                IsFakeDevice = authDeviceInfo.IsFakeDevice,
                UsagePage = (ushort)(usage >> 16),
                UsageId = (ushort)(usage & 0xFFFF),
                ProductId = (short)hidDevice.ProductID,
                VendorId = (short)hidDevice.VendorID
            };
        }
    }
}
