/*
 * Reads a cyacd2 firmware image line by line and turns its hex text into binary header fields and
 * data rows, reporting every outcome as a HostReturnCode rather than by throwing. All reading goes
 * through one static reader, so OpenDataStream must run before ReadLine or ParseAppStartAndSize,
 * and CloseDataStream ends the session; because the reader is static, only one image can be read
 * at a time. A typical pass reads the header line, checks its version with CheckCyacdVersion,
 * decodes it with ParseHeader, and then feeds each ':' line to ParseRowData. ParseAppStartAndSize
 * scans the remaining lines and rewinds them so the row pass can follow.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace EVREREN.SecurID.Hardware.DS100.Bootloader
{
    public static class Parse
    {
        /** Firmware Guide states:
         *‘1’ – this file contains data in cyacd2 format. */
        public const byte SupportedCyacd2FileVersion = 1;

        /** Stream opened for Firmware Image File */
        private static TextReader cyacd2Stream;

        /// <summary>
        /// Sizes the scratch arrays allocated in ParseHeader, ParseRowData and
        /// ParseAppStartAndSize, in bytes after hex decoding.
        /// </summary>
        public const UInt16 maxBufferSize = 768;                                         /**< Maximum buffer of bootloader loader package */

        /// <summary>
        /// Lowest byte first: {0x34, 0x12} gives 0x1234. Needs at least two bytes.
        /// </summary>
        private static ushort parse2ByteValueLittleEndian(byte[] buf)
        {
            return (ushort)(buf[0] | (buf[1] << 8));
        }

        /// <summary>
        /// Joins two little-endian halves, so {0x78, 0x56, 0x34, 0x12} gives 0x12345678. Callers
        /// pass an array offset with Skip to read fields further in a row.
        /// </summary>
        private static UInt32 parse4ByteValueLittleEndian(byte[] buf)
        {
            return (UInt32)(parse2ByteValueLittleEndian(buf) | (parse2ByteValueLittleEndian(buf.Skip(2).ToArray()) << 16));
        }

        private static byte FromHex(char value)
        {
            // A character that is not a hex digit decodes as 0 instead of failing, so bad text
            // yields zeros rather than an error code.
            return Uri.IsHexDigit(value) ? (byte)Uri.FromHex(value) : (byte)0;
        }

        /// <summary>
        /// Decodes bufSize ASCII hex characters from buffer into rowData, two characters per byte
        /// with the first as the high nibble. For example, "1A2B" with bufSize 4 gives rowData
        /// {0x1A, 0x2B} and rowSize 2. An odd bufSize returns CYRET_ERR_LENGTH and leaves rowSize
        /// and rowData unchanged.
        /// </summary>
        public static HostReturnCode FromAscii(UInt32 bufSize, byte[] buffer, ref ushort rowSize, ref byte[] rowData)
        {
            ushort i;
            var result = HostReturnCode.CYRET_SUCCESS;
            if ((bufSize % 2) != 0)
            {
                result = HostReturnCode.CYRET_ERR_LENGTH;
            }
            else
            {
                for (i = 0; i < (bufSize / 2); i++)
                {
                    byte hbyte = (byte)(FromHex((char)buffer[i * 2]) << 4);
                    byte lbyte = FromHex((char)buffer[(i * 2) + 1]);
                    rowData[i] = (byte)(hbyte | lbyte);
                }

                // After the loop, i equals bufSize / 2, the number of bytes written.
                rowSize = i;
            }

            return result;
        }

        /// <summary>
        /// Replaces buffer with the ASCII bytes of the next line and skips empty lines and lines
        /// starting with '#'. Returns CYRET_ERR_EOF at the end of the data and CYRET_ERR_FILE when
        /// no stream is open.
        /// </summary>
        public static HostReturnCode ReadLine(ref byte[] buffer)
        {
            var result = HostReturnCode.CYRET_SUCCESS;
            do
            {
                if (cyacd2Stream != null)
                {
                    var line = cyacd2Stream.ReadLine();
                    if (line != null)
                    {
                        int i = line.Length;
                        while (i > 0 && (line[i - 1] == '\n' || line[i - 1] == '\r'))
                        {
                            i--;
                        }

                        // Always a fresh array, so the caller's buffer reference is replaced, not
                        // filled in place.
                        buffer = Encoding.ASCII.GetBytes(line);
                    }
                    else
                    {
                        result = HostReturnCode.CYRET_ERR_EOF;
                    }
                }
                else
                {
                    result = HostReturnCode.CYRET_ERR_FILE;
                }
            } while (result == 0 && (buffer.Length == 0 || buffer[0] == '#')); //skip comments and empty lines

            // Note that buffer keeps its last value when the result is not success, so callers
            // should check the code first.
            return result;
        }

        /// <summary>
        /// This function will read the entire Cyacd2 into a stream and leaves it open
        /// </summary>
        /// <param name="firmwareBytes">Firmware image contents</param>
        /// <returns></returns>
        public static HostReturnCode OpenDataStream(byte[] firmwareBytes)
        {
            try
            {
                // The reader wraps the caller's byte array in memory, so the whole image must
                // already be loaded.
                cyacd2Stream = new StreamReader(new MemoryStream(firmwareBytes));
            }
            catch (Exception)
            {
                return HostReturnCode.CYRET_ERR_FILE;
            }

            return HostReturnCode.CYRET_SUCCESS;
        }

        /// <summary>
        /// Closes the open Cyacd2 stream.
        /// </summary>
        public static void CloseDataStream()
        {
            cyacd2Stream?.Dispose();
        }

        public static HostReturnCode CheckCyacdVersion(byte[] header)
        {

            if (header.Length < 2)
            {
                return HostReturnCode.CYRET_ERR_FILE;

            }
            // The first two hex characters form the version byte: "01" gives 1 and succeeds, while
            // "02" gives 2 and returns CYRET_ERR_DATA. A header shorter than two characters
            // returns CYRET_ERR_FILE.
            var firmwareImageFileFormat = (byte)((FromHex((char)header[0]) << 4) | (FromHex((char)header[1]) << 0));
            return firmwareImageFileFormat != SupportedCyacd2FileVersion ? HostReturnCode.CYRET_ERR_DATA : HostReturnCode.CYRET_SUCCESS;
        }

        /// <summary>
        /// Decodes the header line, which must be exactly 24 hex characters (12 bytes). Byte 0 is
        /// the version byte checked by CheckCyacdVersion. Bytes 1 to 4 hold siliconId
        /// (little-endian), then siliconRev, chksum and appID, and bytes 8 to 11 hold productID.
        /// The ref outputs are written only on success.
        /// </summary>
        public static HostReturnCode ParseHeader(byte[] buffer, ref UInt32 siliconId, ref byte siliconRev, ref byte chksum, ref byte appID, ref UInt32 productID)
        {
            ushort rowSize = 0;
            var result = HostReturnCode.CYRET_SUCCESS;
            var rowData = new byte[maxBufferSize];

            if (result == 0)
            {
                result = Parse.FromAscii((UInt32)buffer.Length, buffer, ref rowSize, ref rowData);
            }

            if (result == 0)
            {
                // Firmware Image File Format and Firmware Checksum have already been confirmed, but we need to do that early 
                // in the process to make it possible to exit out if these user mistakes are made.
                if (rowSize == 12)
                {
                    siliconId = parse4ByteValueLittleEndian(rowData.Skip(1).ToArray());
                    siliconRev = rowData[5];
                    chksum = rowData[6];
                    appID = rowData[7];
                    productID = parse4ByteValueLittleEndian(rowData.Skip(8).ToArray());
                }
                else
                {
                    result = HostReturnCode.CYRET_ERR_LENGTH;
                }
            }

            return result;
        }

        /// <summary>
        /// Decodes a data row of the form ':' + address + data. For example, ":00100000AABB"
        /// decodes to six bytes: the address bytes 00 10 00 00 read little-endian as 0x1000, then
        /// size 2, rowData {0xAA, 0xBB} and checksum 0x65, because 0xAA + 0xBB = 0x165 keeps only
        /// its low byte. A row with no data bytes after the address returns CYRET_ERR_DATA.
        /// </summary>
        public static HostReturnCode ParseRowData(
            byte[] buffer,
            ref UInt32 address,
            ref byte[] rowData,
            ref ushort size,
            ref byte checksum)
        {
            var result = HostReturnCode.CYRET_SUCCESS;
            ushort rowSize = 0;
            var hexData = new byte[maxBufferSize];

            // Four characters or fewer cannot hold ':' plus any hex digits beyond a stub, so they
            // are rejected before decoding.
            if (buffer.Length <= 4 )
            {
                result = HostReturnCode.CYRET_ERR_LENGTH;
            }
            else if (buffer[0] != ':')
            {
                result = HostReturnCode.CYRET_ERR_CMD;
            }
            else
            {
                // The leading ':' is dropped; an odd number of hex characters after it makes
                // FromAscii return CYRET_ERR_LENGTH.
                result = Parse.FromAscii((uint)(buffer.Length - 1), buffer.Skip(1).ToArray(), ref rowSize, ref hexData);
                if (result == 0)
                {
                    address = parse4ByteValueLittleEndian(hexData);

                    checksum = 0;
                    if (4 < rowSize)
                    {
                        size = (UInt16)(rowSize - 4);
                        for (UInt32 i = 0; i < size; i++)
                        {
                            rowData[i] = hexData[4 + i];
                            // The byte sum wraps modulo 256 in the default unchecked context.
                            checksum += rowData[i];
                        }
                    }
                    else
                    {
                        result = HostReturnCode.CYRET_ERR_DATA;
                    }
                }
            }

            return result;
        }

        public static HostReturnCode ParseAppStartAndSize(ref UInt32 appStart, ref UInt32 appSize, byte[] buf)
        {
            var result = HostReturnCode.CYRET_SUCCESS;
            UInt32 address;
            UInt16 rowSize = 0;
            var rowData = new byte[maxBufferSize];
            byte chksum = 0;

            // Starting at the largest value lets the first row address always become the new
            // minimum.
            appStart = UInt32.MaxValue;
            appSize = 0;
            address = 0;

            // The caller reads the rows again after this scan, so the scan reads a copy of the
            // rest of the image and the stream then starts again from the same line.
            string rest = cyacd2Stream?.ReadToEnd();
            cyacd2Stream = rest == null ? null : new StringReader(rest);

            while (HostReturnCode.CYRET_SUCCESS == result)
            {
                result = Parse.ReadLine(ref buf);
                if (result != 0)
                {
                    break;
                }

                // Rows carry no information beyond their address and length here; their data bytes
                // are decoded only to measure the length.
                if (buf[0] == ':')
                {
                    result = Parse.ParseRowData(buf, ref address, ref rowData, ref rowSize, ref chksum);
                    if (address < appStart)
                    {
                        appStart = address;
                    }

                    appSize += rowSize;
                    continue;
                }
                else if (buf.Length >= 11)
                {
                    string str = new ASCIIEncoding().GetString(buf);

                    if (string.Compare(str, 0, "@APPINFO:0x", 0, 11) == 0)
                    {
                        // For "@APPINFO:0x10000000,0x8000", the comma is at index 19. Characters
                        // 11 to 18 build appStart as 0x10000000 one nibble at a time, and
                        // characters 22 onward build appSize as 0x8000.
                        uint comaPos = (uint)str.IndexOfAny(",".ToArray());
                        var comaAndWhat = str.Substring((int)comaPos, (str.Length - (int)comaPos));

                        if (string.Compare(comaAndWhat, 0, ",0x", 0, 3) == 0)
                        {
                            // The totals gathered from earlier rows are dropped in favour of the
                            // explicit values.
                            appStart = 0;
                            appSize = 0;

                            for (var i = 11; i < comaPos; i++)
                            {
                                appStart = appStart << 4;
                                appStart = appStart + Parse.FromHex(str[i]);
                            }
                            for (var i = comaPos + 3; i < buf.Length; i++)
                            {
                                appSize = appSize << 4;
                                appSize = appSize + Parse.FromHex(str[(int)i]);
                            }

                            break;
                        }
                        else
                        {
                            result = HostReturnCode.CYRET_ERR_FILE;
                            break;
                        }
                    }
                    else
                    {
                        result = HostReturnCode.CYRET_ERR_FILE;
                        break;
                    }
                }
                else
                {
                    result = HostReturnCode.CYRET_ERR_FILE;
                    break;
                }
            }

            // Rewinds to the same lines a second time, because the scan above consumed the first
            // copy.
            cyacd2Stream = rest == null ? null : new StringReader(rest);

            if (result == HostReturnCode.CYRET_ERR_EOF)
            {
                result = HostReturnCode.CYRET_SUCCESS;
            }

            return result;
        }

    }
}
