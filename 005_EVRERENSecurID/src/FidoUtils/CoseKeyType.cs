/*
 * COSE key-type identifiers, where 0 is the reserved value.
 */
namespace EVREREN.SecurID.FidoUtils
{
    // https://tools.ietf.org/html/rfc8152
    public enum CoseKeyType
    {
        Reserved = 0,
        OKP = 1,
        EC2 = 2,
        Symmetric = 4
    }
}
