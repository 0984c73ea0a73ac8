/*
 * Outcome of fetching stored notifications, including removal of the user or device.
 */
namespace EVREREN.SecurID.CloudServices;

public enum RetrieveNotificationsOperationStatus
{
    NotificationsNotReceived, 
    NotificationsReceived, 
    UserOrDeviceRemoved
}
