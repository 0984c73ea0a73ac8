namespace Thor.Storage.Models
{
    using System;

    /// <summary>
    /// Push notification channel URI settings.
    /// </summary>
    public class PushNotificationChannelUriSettings
    {
        /// <summary>
        /// Gets or sets the uri.
        /// </summary>
        public string Uri { get; set; }

        /// <summary>
        /// Gets or sets the expiration time.
        /// </summary>
        public DateTimeOffset ExpirationTime { get; set; }
    }
}
