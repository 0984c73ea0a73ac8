namespace EVREREN.SecurID.Hardware.DS100.Bootloader
{
    /// <summary>
    /// Return codes of the bootloader host (values of the Cypress bootloader host API). A status
    /// error reported by the device comes back as its status OR CYRET_ERR_BTLDR_MASK.
    /// </summary>
    public enum HostReturnCode : byte
    {
        CYRET_SUCCESS = 0x00,
        CYRET_ERR_FILE = 0x01,
        CYRET_ERR_EOF = 0x02,
        CYRET_ERR_LENGTH = 0x03,
        CYRET_ERR_DATA = 0x04,
        CYRET_ERR_CMD = 0x05,
        CYRET_ERR_DEVICE = 0x06,
        CYRET_ERR_VERSION = 0x07,
        CYRET_ERR_CHECKSUM = 0x08,
        CYRET_ERR_UNKNOWN = 0x0F,
        CYRET_ERR_BTLDR_MASK = 0x40,
        CYRET_ABORT = 0xFF
    }
}
