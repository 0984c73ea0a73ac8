/*
 * Stores an OTP token's descriptive data and turns part of it into bytes. Serialize writes the
 * non-null strings as UTF-8, then PRN duration, PRN type and expiration date, into a memory
 * stream, and copies the stream out one byte at a time. PRNLength, Checksum, Nickname and the ids
 * are not in the output.
 */
using System;
using System.IO;
using System.Text;

namespace EVREREN.SecurID.DataAccess.Models
{
    class TokenMetadataModel
    {
        public int Id { get; set; }
        public string TokenSerial { get; set; }
        public string UserId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string ExtendedAttributes { get; set; }
        public int PRNDuration { get; set; }
        public int PRNLength { get; set; }
        public int PRNType { get; set; }
        public ulong ExpirationDate { get; set; }
        public byte[] Checksum { get; set; }
        public string Nickname { get; set; }
        /// <summary>
        /// This key is paired with the OtpAuthMethodModel navigation below, whose Metadata property
        /// is the other side.
        /// </summary>
        public int OtpAuthMethodModelId { get; set; }
        public OtpAuthMethodModel OtpAuthMethodModel { get; set; }

        public byte[] Serialize()
        {
            using (var memoryStream = new BinaryWriter(new MemoryStream()))
            {
                // Strings are written as raw UTF-8 bytes with no length prefix or separator, and
                // null ones are skipped, so serial "AB" with user "C" gives the same bytes as
                // serial "A" with user "BC".
                if (this.TokenSerial != null)
                {
                    memoryStream.Write(Encoding.UTF8.GetBytes(this.TokenSerial));
                }
                if (this.UserId != null)
                {
                    memoryStream.Write(Encoding.UTF8.GetBytes(this.UserId));
                }
                if (this.FirstName != null)
                {
                    memoryStream.Write(Encoding.UTF8.GetBytes(this.FirstName));
                }
                if (this.LastName != null)
                {
                    memoryStream.Write(Encoding.UTF8.GetBytes(this.LastName));
                }
                if (this.ExtendedAttributes != null)
                {
                    memoryStream.Write(Encoding.UTF8.GetBytes(this.ExtendedAttributes));
                }
                // BitConverter uses the machine's byte order, and these three writes always add 16
                // bytes (4 + 4 + 8). For example, TokenSerial "123" alone gives 3 + 16 = 19 bytes.
                memoryStream.Write(BitConverter.GetBytes(this.PRNDuration));
                memoryStream.Write(BitConverter.GetBytes(this.PRNType));
                memoryStream.Write(BitConverter.GetBytes(this.ExpirationDate));

                //Convert to byte[]
                using (var reader = new BinaryReader(memoryStream.BaseStream))
                {
                    // The writer left the position at the end, so rewinding makes the copy start
                    // at byte 0. The reader shares the writer's stream, and disposing it closes
                    // that stream after the copy.
                    reader.BaseStream.Position = 0;
                    int index = 0;
                    byte[] byteArray = new Byte[reader.BaseStream.Length];

                    // A do-while works here because the fixed 16-byte tail means the stream is
                    // never empty.
                    do
                    {
                        byteArray[index++] = reader.ReadByte();
                    } while (reader.BaseStream.Position < reader.BaseStream.Length);

                    memoryStream.Flush();
                    return byteArray;
                }
            }
        }
    }
}
