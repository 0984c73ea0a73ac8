namespace EVREREN.SecurID.Hardware
{
    /// <summary>
    /// State of a DS100 firmware update.
    /// </summary>
    internal enum DS100FirmwareUpdateState
    {
        Inactive,
        InProgress,
        Succeeded,
        Canceled,
        Failed,
        UserOrDeviceRemoved
    }

    /// <summary>
    /// Result of starting a DS100 firmware update.
    /// </summary>
    internal enum DS100FirmwareUpdateError
    {
        None,
        FirmwareUpdateAlreadyStarted
    }
}
