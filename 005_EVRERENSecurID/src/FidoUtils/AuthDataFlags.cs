/*
 * Named bits of the WebAuthn authenticator-data flags byte, combinable with bitwise OR.
 */
using System;

namespace EVREREN.SecurID.FidoUtils
{
    // https://www.w3.org/TR/webauthn-2/#flags
    [Flags]
    public enum AuthDataFlags : byte
    {
        UserPresent = 0x01,
        UserVerified = 0x04,
        AttestedCredential = 0x40,
        ExtensionData = 0x80
    }
}
