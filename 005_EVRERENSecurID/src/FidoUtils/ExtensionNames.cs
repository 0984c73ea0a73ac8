/*
 * String keys for WebAuthn extensions and device-information fields. Fixed constants keep lookups
 * exact.
 */
namespace EVREREN.SecurID.FidoUtils
{
    // Extension strings - Hardcoded because they differ slightly between versions.
    // https://w3c.github.io/webauthn/#sctn-defined-extensions
    internal static class ExtensionNames
    {
        public const string BatteryStatus = "batteryStatus";
        public const string DeviceModel = "deviceModel";
        public const string DeviceSN = "deviceSN";
        public const string FwVersion = "fwVersion";
        public const string HwVersion = "hwVersion";
        public const string OtpLength = "otpLength";
        public const string CredProtect = "credProtect";
        /// <summary>
        /// Unlike the camelCase names above, this one is hyphenated and must be matched character
        /// for character.
        /// </summary>
        public const string HmacSecret = "hmac-secret";
    }
}
