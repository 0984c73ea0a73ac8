namespace EVREREN.SecurID.Hardware.DS100
{
    /// <summary>
    /// CTAPHID commands (CTAP specification, with bit 7 cleared as CtapHidMessagePacket keeps them).
    /// </summary>
    internal enum CtapHidCommand : byte
    {
        CTAPHID_MSG = 0x03,
        CTAPHID_INIT = 0x06
    }
}
