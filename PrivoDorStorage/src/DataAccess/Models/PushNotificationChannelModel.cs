using System;

namespace PrivoDor.Storage.DataAccess.Models
{
    /// <summary>
    /// One row with the address of the app's push notification channel and when it expires.
    /// </summary>
    public class PushNotificationChannelModel
    {
        public int Id { get; set; }
        public string Uri { get; set; }
        public DateTimeOffset ExpirationTime { get; set; }
    }
}
