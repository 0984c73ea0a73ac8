namespace EVREREN.SecurID.CloudServices;
#pragma warning disable 1591

/// <summary>
/// Negative one is set aside for codes that fail to parse, as BadRequestException does.
/// </summary>
public enum ServerErrorResponseCode
{
    Unknown = -1,
    Success = 0,
    SystemError = 1,
    UnknownClient = 2,
    InvalidEnvelope = 3,
    ErrorDecryptingEnvelope = 4,
    ErrorVerifyingEnvelopeSignature = 5,
    JSONError = 6,
    NotPermitted = 7,
    InvalidSigningTime = 8,
    NoClientKeyOrCertificateEnclosed = 9,
    InvalidClientKeyOrCertificate = 10,
    UnknownRecipient = 11,
    // The numbers from here on are assumed (the server's list was not available); only the names are used.
    UserNotFound = 12,
    RecordNotFound = 13,
    DeviceNotPaired = 14,
    DeviceLimitReached = 15,
    NonceTimeout = 16,
    UserPasswordNotSet = 17,
    DeviceInvalidState = 18,
    NotAuthorized = 19,
    SettingNotAllowed = 20,
    InvalidRequestResource = 21
}
