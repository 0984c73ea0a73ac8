namespace Thor.Storage.Models
{
    /// <summary>
    /// Device info settings.
    /// </summary>
    public class DeviceInfoSettings
    {
        /// <summary>
        /// Gets or sets operating system device name.
        /// </summary>
        public string DeviceName { get; set; }

        /// <summary>
        /// Gets or sets operating system device OS type.
        /// </summary>
        public string DeviceOsType { get; set; }

        /// <summary>
        /// Gets or sets operating system device locale.
        /// </summary>
        public string DeviceLocale { get; set; }
    }
}
