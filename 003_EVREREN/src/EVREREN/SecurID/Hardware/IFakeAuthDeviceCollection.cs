namespace EVREREN.SecurID.Hardware
{
    /// <summary>
    /// The devices of the Auth Device Simulator.
    /// </summary>
    internal interface IFakeAuthDeviceCollection
    {
        AuthDeviceInfo[] GetAuthDevicesInfo();
    }
}
