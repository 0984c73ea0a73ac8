namespace EVREREN.SecurID.IxbeTra.exception
{
    /// <summary>
    /// Exception indicating the device binding is invalid.
    /// </summary>
    public class InvalidDeviceBindingException : SecurIDLibException
    {
        /// <summary>
        /// Listed as a possible outcome of key derivation in DeviceInfo.
        /// </summary>
        internal const string InvalidDeviceBindingExceptionMessage = "The device binding is invalid.";

        /// <summary>
        /// Constructor.
        /// </summary>
        public InvalidDeviceBindingException()
            : base(InvalidDeviceBindingExceptionMessage)
        {}
    }
}
