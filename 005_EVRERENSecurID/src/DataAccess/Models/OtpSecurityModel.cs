
/*
 * Stores six byte arrays and a checksum under an integer id; this class only holds them and
 * computes nothing.
 */
namespace EVREREN.SecurID.DataAccess.Models
{
    class OtpSecurityModel
    {
        public int Id { get; set; }
        public byte[] Hkspip { get; set; }
        public byte[] Hdpip { get; set; }
        public byte[] Hpip { get; set; }
        public byte[] Hkspap { get; set; }
        public byte[] Hdpap { get; set; }
        public byte[] Hpap { get; set; }
        public byte[] Checksum { get; set; }
    }
}
