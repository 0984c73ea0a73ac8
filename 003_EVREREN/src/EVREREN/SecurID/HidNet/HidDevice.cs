using System;
using System.IO;
using System.Linq;

namespace EVREREN.SecurID.HidNet
{
    /// <summary>
    /// Raw HID reports of one device, read and written through HidSharp. Reports are handed in and
    /// out without the report ID byte (report ID 0).
    /// </summary>
    internal class HidDevice : IDisposable
    {
        private readonly HidSharp.HidStream _hidStream;

        /// <summary>
        /// Opens the HID device at the path; throws IOException when no such device is present.
        /// </summary>
        internal HidDevice(string devicePath)
        {
            var hidDevice = HidSharp.DeviceList.Local.GetHidDevices()
                .FirstOrDefault(d => string.Equals(d.DevicePath, devicePath, StringComparison.OrdinalIgnoreCase))
                ?? throw new IOException($"HID device not found: {devicePath}");

            _hidStream = hidDevice.Open();
        }

        public void WriteHidReport(byte[] reportBytes)
        {
            var report = new byte[reportBytes.Length + 1];
            Array.Copy(reportBytes, 0, report, 1, reportBytes.Length);

            _hidStream.Write(report);
        }

        public byte[] ReadHidReport()
        {
            var report = _hidStream.Read();

            return report.AsSpan(1).ToArray();
        }

        public void Dispose()
        {
            _hidStream.Dispose();
        }
    }
}
