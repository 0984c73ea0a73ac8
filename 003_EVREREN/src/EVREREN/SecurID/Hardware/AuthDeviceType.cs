namespace EVREREN.SecurID.Hardware
{
    /// <summary>
    /// Kind of an authenticator device.
    /// </summary>
    public enum AuthDeviceType
    {
        FidoKeyAuthDevice,
        DS100AuthDevice
    }
}
