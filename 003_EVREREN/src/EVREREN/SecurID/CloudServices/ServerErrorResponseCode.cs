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
    UnknownRecipient = 11
}
