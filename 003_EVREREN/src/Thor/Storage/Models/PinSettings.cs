namespace Thor.Storage.Models
{
    /// <summary>
    /// PIN settings.
    /// </summary>
    public class PinSettings
    {
        /// <summary>
        /// Gets or sets the protected hash of the PIN.
        /// </summary>
        public byte[] ProtectedPinHash { get; set; }

        /// <summary>
        /// Gets or sets how many times in a row the PIN was wrong.
        /// </summary>
        public int BadPinCount { get; set; }

        /// <summary>
        /// Gets or sets minimum length for PIN entry.
        /// </summary>
        public int MinimumPinLength { get; set; }
    }
}
