/*
 * COSE algorithm identifiers. The named algorithms use negative integers, and 0 stands for no
 * algorithm chosen.
 */
namespace EVREREN.SecurID.FidoUtils
{
    // https://tools.ietf.org/html/rfc8152
    // https://w3c.github.io/webauthn/#sctn-interoperable-credential-parameters
    // https://tools.ietf.org/html/rfc8812
    public enum CoseAlg
    {
        /// <summary>
        /// Zero is not a registered algorithm and serves as the default value.
        /// </summary>
        Unspecified = 0,
        ES256 = -7,
        EDDSA = -8,
        ECDH_ES256 = -25,
        ECDH_ES512 = -26,
        ES384 = -35,
        ES512 = -36,
        RS256 = -257,
        RS384 = -258,
        RS512 = -259
    }
}
