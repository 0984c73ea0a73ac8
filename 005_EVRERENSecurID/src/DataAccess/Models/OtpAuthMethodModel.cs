
/*
 * An OTP auth method holding its token metadata and raw seed bytes.
 */
namespace EVREREN.SecurID.DataAccess.Models
{
    class OtpAuthMethodModel : AuthMethodModel
    {
        public TokenMetadataModel Metadata { get; set; }
        public byte[] Seed { get; set; }
    }
}
