namespace EVREREN.SecurID.Hardware
{
    /// <summary>
    /// An authenticator device, reached in process (Impl) or through the helper's pipe (Proxy).
    /// </summary>
    public interface IAuthDevice
    {
        /// <summary>
        /// Path and type of the device, as found by the device collection.
        /// </summary>
        AuthDeviceInfo AuthDeviceInfo { get; }

        /// <summary>
        /// True when this process can talk to the device, in process or through the helper.
        /// </summary>
        bool CanAccessHardware { get; }

        /// <summary>
        /// Reads the HID properties of the device.
        /// </summary>
        AuthDeviceProperties GetAuthDeviceProperties();
    }
}
