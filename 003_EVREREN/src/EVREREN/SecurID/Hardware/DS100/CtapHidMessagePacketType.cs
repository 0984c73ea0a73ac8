namespace EVREREN.SecurID.Hardware.DS100
{
    /// <summary>
    /// A CTAPHID packet starts a message (initialization) or carries the rest of it (continuation).
    /// </summary>
    internal enum CtapHidMessagePacketType
    {
        InitializationPacket,
        ContinuationPacket
    }
}
