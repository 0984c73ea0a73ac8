namespace Thor.Storage.Models
{
    /// <summary>
    /// EULA settings.
    /// </summary>
    public class EulaSettings
    {
        /// <summary>
        /// Gets or sets a value indicating whether Gets or sets a value if the last EULA was accepted.
        /// </summary>
        public bool EulaAccepted { get; set; }

        /// <summary>
        /// Gets or sets the version of the EULA.
        /// </summary>
        public int EulaVersion { get; set; }
    }
}
