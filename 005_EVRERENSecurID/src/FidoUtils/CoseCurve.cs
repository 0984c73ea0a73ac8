/*
 * COSE elliptic-curve identifiers, where 0 means no curve has been set.
 */
namespace EVREREN.SecurID.FidoUtils
{
    // https://tools.ietf.org/html/rfc8152#page-25
    public enum CoseCurve
    {
        Unspecified = 0,
        P256 = 1,
        P384 = 2,
        P521 = 3,
        X25519 = 4,
        X448 = 5,
        Ed25519 = 6,
        Ed448 = 7
    }
}
