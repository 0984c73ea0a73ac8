using Newtonsoft.Json;

namespace EVREREN.SecurID.Hardware;

/// <summary>
///     DS100 FIDO2 firmware update status.
/// </summary>
internal class DS100FirmwareUpdateStatus
{
    /// <summary>
    ///     <see cref="DS100FirmwareUpdateState"/>
    /// </summary>
    [JsonProperty]
    public DS100FirmwareUpdateState State
    {
        get;
        internal set;
    }

    /// <summary>
    ///     Percentage of completion that firmware update process has attained.
    /// </summary>
    [JsonProperty]
    public int Progress
    {
        // Set to 100 when the update succeeds; after a failure or cancel it keeps the last
        // reported value.
        get;
        internal set;
    }
}
