using Newtonsoft.Json;

namespace EVREREN.SecurID
{
    /// <summary>
    /// Represents the information of a SecurID-compliant FIDO key.
    /// </summary>
    public class FidoKeyInfo
    {
        /// <summary>
        /// Gets the unique device path.
        /// </summary>
        [JsonProperty]
        public string Path { get; internal set; }

        /// <summary>
        /// Gets the HID device product.
        /// </summary>
        [JsonProperty]
        public short Product { get; internal set; }

        /// <summary>
        /// Gets the HID device vendor.
        /// </summary>
        [JsonProperty]
        public short Vendor { get; internal set; }

        /// <summary>
        /// Gets the HID device manufacturer.
        /// </summary>
        [JsonProperty]
        public string Manufacturer { get; internal set; }

        /// <summary>
        /// Gets the HID device product string.
        /// </summary>
        [JsonProperty]
        public string ProductString { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether the FIDO key is a standard FIDO2 (FIDO 2.0) key.
        /// </summary>
        /// <remarks>
        /// If <c>false</c>, the FIDO key is a standard U2F (FIDO 1.0) key.
        /// </remarks>
        [JsonProperty]
        public bool IsFido2 { get; internal set; }

        /// <summary>
        /// Gets the firmware version.
        /// </summary>
        [JsonProperty]
        public string FirmwareVersion { get; internal set; }

        /// <summary>
        /// Gets the capabilities.
        /// </summary>
        [JsonProperty]
        public byte Capabilities { get; internal set; }

        /// <summary>
        /// Gets the supported FIDO protocol versions.
        /// </summary>
        [JsonProperty]
        public string[] ProtocolVersions { get; internal set; }

        /// <summary>
        /// Gets the supported extensions.
        /// </summary>
        [JsonProperty]
        public string[] Extensions { get; internal set; }

        /// <summary>
        /// Gets the AAGUID.
        /// </summary>
        /// <remarks>
        /// The AAGUID is not available if <c>IsFido2</c> is <c>false</c>.
        /// </remarks>
        [JsonProperty]
        public System.Guid? AAGuid { get; internal set; }

        /// <summary>
        /// Gets the supported PIN protocols.
        /// </summary>
        /// <remarks>
        /// The PIN protocols are not supported if <c>IsFido2</c> is <c>false</c>.
        /// </remarks>
        [JsonProperty]
        public byte[] PinProtocols { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether the FIDO key supports a PIN.
        /// </summary>
        /// <remarks>
        /// The PIN is not supported if <c>IsFido2</c> is <c>false</c>.
        /// </remarks>
        [JsonProperty]
        public bool SupportsPin { get; internal set; }

        // Default constructor is needed for deserialization
        internal FidoKeyInfo()
        {
        }
    }
}
