namespace EVREREN.SecurID.Hardware.DS100.Bootloader
{
    /// <summary>
    /// Transport between the bootloader host and the device.
    /// </summary>
    internal interface ICommunicationData
    {
        /// <summary>
        /// Largest packet, in bytes, the transport carries at once.
        /// </summary>
        int MaxTransferSize { get; }

        HostReturnCode OpenConnection();

        HostReturnCode CloseConnection();

        /// <summary>
        /// Reads the device's next packet into dataBuf.
        /// </summary>
        HostReturnCode ReadData(byte[] dataBuf, uint numBytes);

        /// <summary>
        /// Writes the first numBytes of dataBuf as one packet.
        /// </summary>
        HostReturnCode WriteData(byte[] dataBuf, uint numBytes);
    }
}
