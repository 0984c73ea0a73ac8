using System;
using System.Linq;
using System.Text;
using System.Threading;

namespace EVREREN.SecurID.Hardware.DS100.Bootloader
{
    /// <summary>
    /// Bootloader host: programs a .cyacd2 firmware image into the device with the commands of the
    /// Cypress bootloader protocol. Every packet is SOP, command (or status in a response), 2-byte
    /// little-endian data length, data, 2-byte checksum and EOP. Parse holds the image's stream,
    /// so one image is programmed at a time.
    /// </summary>
    internal static class BootloaderAPI
    {
        #region Protocol constants
        private const byte CMD_START = 0x01;
        private const byte CMD_STOP = 0x17;
        private const int BASE_CMD_SIZE = 7;

        private const byte CMD_VERIFY_APP = 0x31;
        private const byte CMD_SEND_DATA = 0x37;
        private const byte CMD_ENTER_BOOTLOADER = 0x38;
        private const byte CMD_EXIT_BOOTLOADER = 0x3B;
        private const byte CMD_PROGRAM_DATA = 0x49;
        private const byte CMD_SET_METADATA = 0x4C;
        private const byte CMD_SET_EIVECTOR = 0x4D;

        /// <summary>
        /// Checksum type byte of the header that selects CRC-16 for the packets; any other value
        /// selects the 2's complement sum.
        /// </summary>
        private const byte CRC_CHECKSUM = 1;

        private const string EivPrefix = "@EIV:";
        #endregion

        /// <summary>
        /// Enters the bootloader, checks the device against the image header, sends the
        /// application metadata, programs every row, verifies the application and exits the
        /// bootloader. Progress goes from 0 to 100 over the rows. A cancel is checked before each
        /// line and returns CYRET_ABORT.
        /// </summary>
        public static HostReturnCode Program(byte[] cyacd2, ICommunicationData comm, IProgress<int> progress, CancellationToken cancellationToken)
        {
            int totalRows = Encoding.ASCII.GetString(cyacd2).Split('\n').Count(line => line.StartsWith(':'));
            int rowsProgrammed = 0;

            var result = Parse.OpenDataStream(cyacd2);
            if (result != HostReturnCode.CYRET_SUCCESS)
            {
                return result;
            }

            try
            {
                byte[] line = null;
                result = Parse.ReadLine(ref line);
                if (result == HostReturnCode.CYRET_SUCCESS)
                {
                    result = Parse.CheckCyacdVersion(line);
                }

                uint siliconId = 0, productId = 0;
                byte siliconRev = 0, checksumType = 0, appId = 0;
                if (result == HostReturnCode.CYRET_SUCCESS)
                {
                    result = Parse.ParseHeader(line, ref siliconId, ref siliconRev, ref checksumType, ref appId, ref productId);
                }

                if (result != HostReturnCode.CYRET_SUCCESS)
                {
                    return result;
                }

                var session = new Session(comm, checksumType == CRC_CHECKSUM);

                result = session.StartBootloadOperation(siliconId, siliconRev, productId);
                if (result != HostReturnCode.CYRET_SUCCESS)
                {
                    return result;
                }

                uint appStart = 0, appSize = 0;
                result = Parse.ParseAppStartAndSize(ref appStart, ref appSize, line);
                if (result == HostReturnCode.CYRET_SUCCESS)
                {
                    result = session.Send(CMD_SET_METADATA, new[] { appId }.Concat(BitConverter.GetBytes(appStart)).Concat(BitConverter.GetBytes(appSize)).ToArray(), out _);
                }

                while (result == HostReturnCode.CYRET_SUCCESS)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        result = HostReturnCode.CYRET_ABORT;
                        break;
                    }

                    result = Parse.ReadLine(ref line);
                    if (result != HostReturnCode.CYRET_SUCCESS)
                    {
                        break;
                    }

                    if (line[0] == ':')
                    {
                        uint address = 0;
                        var rowData = new byte[Parse.maxBufferSize];
                        ushort rowSize = 0;
                        byte rowChecksum = 0;

                        result = Parse.ParseRowData(line, ref address, ref rowData, ref rowSize, ref rowChecksum);
                        if (result == HostReturnCode.CYRET_SUCCESS)
                        {
                            result = session.ProgramDataRow(address, rowData.AsSpan(0, rowSize).ToArray());
                        }

                        if (result == HostReturnCode.CYRET_SUCCESS)
                        {
                            progress?.Report(++rowsProgrammed * 100 / totalRows);
                        }
                    }
                    else if (Encoding.ASCII.GetString(line).StartsWith(EivPrefix))
                    {
                        // Initial vector of an encrypted image.
                        var eivAscii = line.Skip(EivPrefix.Length).ToArray();
                        var eiv = new byte[eivAscii.Length / 2];
                        ushort eivSize = 0;

                        result = Parse.FromAscii((uint)eivAscii.Length, eivAscii, ref eivSize, ref eiv);
                        if (result == HostReturnCode.CYRET_SUCCESS)
                        {
                            result = session.Send(CMD_SET_EIVECTOR, eiv, out _);
                        }
                    }
                }

                if (result == HostReturnCode.CYRET_ERR_EOF)
                {
                    result = HostReturnCode.CYRET_SUCCESS;
                }

                if (result == HostReturnCode.CYRET_SUCCESS)
                {
                    result = session.Send(CMD_VERIFY_APP, new[] { appId }, out byte[] verifyData);
                    if (result == HostReturnCode.CYRET_SUCCESS && (verifyData.Length < 1 || verifyData[0] == 0))
                    {
                        result = HostReturnCode.CYRET_ERR_CHECKSUM;
                    }
                }

                session.EndBootloadOperation();

                return result;
            }
            finally
            {
                Parse.CloseDataStream();
            }
        }

        /// <summary>
        /// One bootload operation over a transport, with the packet checksum the image selects.
        /// </summary>
        private class Session
        {
            private readonly ICommunicationData _comm;
            private readonly bool _crcChecksum;

            internal Session(ICommunicationData comm, bool crcChecksum)
            {
                _comm = comm;
                _crcChecksum = crcChecksum;
            }

            /// <summary>
            /// Opens the connection and enters the bootloader; the device's silicon ID and revision
            /// must be those of the image header.
            /// </summary>
            internal HostReturnCode StartBootloadOperation(uint siliconId, byte siliconRev, uint productId)
            {
                var result = _comm.OpenConnection();
                if (result != HostReturnCode.CYRET_SUCCESS)
                {
                    return result;
                }

                result = Send(CMD_ENTER_BOOTLOADER, BitConverter.GetBytes(productId), out byte[] data);
                if (result != HostReturnCode.CYRET_SUCCESS)
                {
                    return result;
                }

                // Silicon ID (4 bytes), silicon revision, bootloader version (3 bytes).
                if (data.Length < 8)
                {
                    return HostReturnCode.CYRET_ERR_LENGTH;
                }

                if (BitConverter.ToUInt32(data, 0) != siliconId)
                {
                    return HostReturnCode.CYRET_ERR_DEVICE;
                }

                return data[4] != siliconRev ? HostReturnCode.CYRET_ERR_VERSION : HostReturnCode.CYRET_SUCCESS;
            }

            /// <summary>
            /// Sends the exit command, which has no response, and closes the connection.
            /// </summary>
            internal void EndBootloadOperation()
            {
                var packet = CreatePacket(CMD_EXIT_BOOTLOADER, Array.Empty<byte>());
                _comm.WriteData(packet, (uint)packet.Length);
                _comm.CloseConnection();
            }

            /// <summary>
            /// Sends the row in pieces that fit the transport, the last piece with the program
            /// command, its address and the CRC-32C of the whole row.
            /// </summary>
            internal HostReturnCode ProgramDataRow(uint address, byte[] row)
            {
                var result = HostReturnCode.CYRET_SUCCESS;
                int offset = 0;
                // The program command carries 8 bytes of address and CRC before the data.
                int maxDataSize = _comm.MaxTransferSize - BASE_CMD_SIZE;

                while (result == HostReturnCode.CYRET_SUCCESS && row.Length - offset + 8 > maxDataSize)
                {
                    result = Send(CMD_SEND_DATA, row.Skip(offset).Take(maxDataSize).ToArray(), out _);
                    offset += maxDataSize;
                }

                if (result == HostReturnCode.CYRET_SUCCESS)
                {
                    var data = BitConverter.GetBytes(address).Concat(BitConverter.GetBytes(ComputeChecksum32bit(row))).Concat(row.Skip(offset)).ToArray();
                    result = Send(CMD_PROGRAM_DATA, data, out _);
                }

                return result;
            }

            /// <summary>
            /// Sends one command packet and reads the response packet; a status other than success
            /// is returned OR CYRET_ERR_BTLDR_MASK.
            /// </summary>
            internal HostReturnCode Send(byte command, byte[] data, out byte[] responseData)
            {
                responseData = null;

                var packet = CreatePacket(command, data);
                var result = _comm.WriteData(packet, (uint)packet.Length);
                if (result != HostReturnCode.CYRET_SUCCESS)
                {
                    return result;
                }

                var response = new byte[Parse.maxBufferSize];
                result = _comm.ReadData(response, (uint)response.Length);
                if (result != HostReturnCode.CYRET_SUCCESS)
                {
                    return result;
                }

                if (response[0] != CMD_START)
                {
                    return HostReturnCode.CYRET_ERR_DATA;
                }

                int dataSize = response[2] | (response[3] << 8);
                if (dataSize + BASE_CMD_SIZE > response.Length)
                {
                    return HostReturnCode.CYRET_ERR_LENGTH;
                }

                if (response[dataSize + 6] != CMD_STOP)
                {
                    return HostReturnCode.CYRET_ERR_DATA;
                }

                if ((response[dataSize + 4] | (response[dataSize + 5] << 8)) != ComputeChecksum16bit(response, dataSize + 4))
                {
                    return HostReturnCode.CYRET_ERR_CHECKSUM;
                }

                if (response[1] != (byte)HostReturnCode.CYRET_SUCCESS)
                {
                    return (HostReturnCode)(response[1] | (byte)HostReturnCode.CYRET_ERR_BTLDR_MASK);
                }

                responseData = response.AsSpan(4, dataSize).ToArray();

                return HostReturnCode.CYRET_SUCCESS;
            }

            private byte[] CreatePacket(byte command, byte[] data)
            {
                var packet = new byte[data.Length + BASE_CMD_SIZE];
                packet[0] = CMD_START;
                packet[1] = command;
                packet[2] = (byte)data.Length;
                packet[3] = (byte)(data.Length >> 8);
                data.CopyTo(packet, 4);

                ushort checksum = ComputeChecksum16bit(packet, data.Length + 4);
                packet[data.Length + 4] = (byte)checksum;
                packet[data.Length + 5] = (byte)(checksum >> 8);
                packet[data.Length + 6] = CMD_STOP;

                return packet;
            }

            /// <summary>
            /// Packet checksum: CRC-16-CCITT (reflected, byte-swapped) or the 2's complement of the
            /// byte sum.
            /// </summary>
            private ushort ComputeChecksum16bit(byte[] buffer, int size)
            {
                if (_crcChecksum)
                {
                    ushort crc = 0xFFFF;
                    for (int i = 0; i < size; i++)
                    {
                        int value = buffer[i];
                        for (int bit = 0; bit < 8; bit++, value >>= 1)
                        {
                            crc = ((crc ^ value) & 0x0001) != 0 ? (ushort)((crc >> 1) ^ 0x8408) : (ushort)(crc >> 1);
                        }
                    }

                    crc = (ushort)~crc;
                    return (ushort)((crc << 8) | (crc >> 8));
                }

                ushort sum = 0;
                for (int i = 0; i < size; i++)
                {
                    sum += buffer[i];
                }

                return (ushort)(1 + ~sum);
            }

            /// <summary>
            /// CRC-32C of a row, which the device checks after programming it.
            /// </summary>
            private static uint ComputeChecksum32bit(byte[] buffer)
            {
                uint crc = 0xFFFFFFFF;
                foreach (byte b in buffer)
                {
                    crc ^= b;
                    for (int bit = 0; bit < 8; bit++)
                    {
                        crc = (crc & 1) != 0 ? (crc >> 1) ^ 0x82F63B78 : crc >> 1;
                    }
                }

                return ~crc;
            }
        }
    }
}
