using Newtonsoft.Json;

namespace EVREREN.SecurID
{
    /// <summary>
    /// Represents the device status of a DS100.
    /// </summary>
    public class DS100DeviceStatus
    {
        /// <summary>
        /// Gets the protocol version.
        /// </summary>
        [JsonProperty]
        public string ProtocolVersion { get; internal set; }

        /// <summary>
        /// Gets the hardware version.
        /// </summary>
        [JsonProperty]
        public string HwVersion { get; internal set; }

        /// <summary>
        /// Gets the chip identifier.
        /// </summary>
        [JsonProperty]
        public string ChipId { get; internal set; }

        /// <summary>
        /// Gets the bootloader version.
        /// </summary>
        [JsonProperty]
        public string BtldrDrVersion { get; internal set; }

        /// <summary>
        /// Gets the firmware version.
        /// </summary>
        [JsonProperty]
        public string FwVersion { get; internal set; }

        /// <summary>
        /// Gets the firmware hash.
        /// </summary>
        [JsonProperty]
        public string FwHash { get; internal set; }

        /// <summary>
        /// Gets the token time.
        /// </summary>
        [JsonProperty]
        public string TokenTime { get; internal set; }

        /// <summary>
        /// Gets the token serial number.
        /// </summary>
        [JsonProperty]
        public string TokenSerialNumber { get; internal set; }

        /// <summary>
        /// Gets the token state.
        /// </summary>
        [JsonProperty]
        public DS100TokenState TokenState { get; internal set; }

        /// <summary>
        /// Public parameterless constructor for JSON deserialization. [JsonProperty] lets
        /// Newtonsoft.Json populate the internal setters.
        /// </summary>
        public DS100DeviceStatus()
        {
        }
    }
}
