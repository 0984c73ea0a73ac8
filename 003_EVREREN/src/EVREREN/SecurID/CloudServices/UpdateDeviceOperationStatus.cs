/*
 * Outcomes of a device update; UpdateDeviceOperationException wraps one of them.
 */
namespace EVREREN.SecurID.CloudServices;
 public enum UpdateDeviceOperationStatus
 {
    Success,
    Fail,
    DeviceOffline,
    UserOrDeviceRemoved
 }
