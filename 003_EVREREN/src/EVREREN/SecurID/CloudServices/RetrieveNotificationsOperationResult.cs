/*
 * Holds the outcome of retrieving notifications: a status value and the array of stored
 * notifications.
 */
using EVREREN.SecurID.CloudServices.Models;

namespace EVREREN.SecurID.CloudServices
{
    internal class RetrieveNotificationsOperationResult
    {
        public RetrieveNotificationsOperationStatus Status { get; set; }

        public StoredNotification[] StoredNotifications { get; set; }
    }
}
