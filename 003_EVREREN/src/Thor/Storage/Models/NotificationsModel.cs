using Prism.Mvvm;

namespace Thor.Storage.Models
{
    /// <summary>
    /// One cached notifications payload per tenant, replaced as a whole by
    /// ThorDb.AddOrUpdateNotifications rather than edited in place.
    /// </summary>
    public class NotificationsModel : BindableBase
    {
        private int _notificationsModelId;
        /// <summary>
        /// Lookup key for ThorDb's notification methods; it is compared by exact string match, so
        /// case and trailing characters matter.
        /// </summary>
        private string _tenant;
        private string _serializedNotifications;

        /// <summary>
        /// Gets or sets the notifications model identifier.
        /// </summary>
        public int NotificationsModelId
        {
            get => _notificationsModelId;
            set { SetProperty(ref _notificationsModelId, value); }
        }

        /// <summary>
        /// Gets or sets the tenant (company ID or commandServerUrl depending on whichever is available).
        /// </summary>
        public string Tenant
        {
            get => _tenant;
            set { SetProperty(ref _tenant, value); }
        }

        /// <summary>
        /// Gets or sets notifications in JSON format (serialized Notifications model object).
        /// </summary>
        public string SerializedNotifications
        {
            get => _serializedNotifications;
            set { SetProperty(ref _serializedNotifications, value); }
        }
    }
}
