
/*
 * A QR code auth method variant that adds no members to its base.
 */
namespace EVREREN.SecurID.DataAccess.Models
{
    class QRCodeAuthMethodModel : AuthMethodModel
    {
    }
}
