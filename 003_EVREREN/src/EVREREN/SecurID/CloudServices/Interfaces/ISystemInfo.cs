/*
 * Supplies the device name, device identifier and operating system type as strings.
 */
namespace EVREREN.SecurID.CloudServices.Interfaces;

internal interface ISystemInfo
{
    string DeviceName { get; }

    string DeviceId { get; }

    string OperatingSystemType { get; }
}
