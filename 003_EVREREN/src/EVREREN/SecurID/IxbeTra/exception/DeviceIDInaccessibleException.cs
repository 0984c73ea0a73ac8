namespace EVREREN.SecurID.IxbeTra.exception
{
    /// <summary>
    /// Exception indicating the device ID is not accessible.
    /// </summary>
    public class DeviceIDInaccessibleException : SecurIDLibException
    {
        /// <summary>
        /// Listed as a possible outcome of key derivation in DeviceInfo.
        /// </summary>
        internal const string DeviceIDInaccessibleExceptionMessage = "The device ID is not accessible.";

        /// <summary>
        /// Constructor.
        /// </summary>
        public DeviceIDInaccessibleException()
            : base(DeviceIDInaccessibleExceptionMessage)
        { }
    }
}
