/*
 * Public status codes with explicit values from -1 to 41. Undefined is -1, so a
 * default-initialized MfaStatus field reads Success (0), not Undefined.
 */
namespace EVREREN.SecurID;

public enum MfaStatus
{
    Undefined = -1,
    Success = 0,
    Fail = 1,
    OperationCanceled = 2,
    NotPermitted = 3,
    NotSupported = 4,
    InvalidParameter = 5,
    AuthenticatorNotFound = 6,
    AuthMethodNotFound = 7,
    ExpiredToken = 8,
    TokenImportFailure = 9,
    DeviceOffline = 10,
    DuplicateToken = 11,
    ReplacedToken = 12,
    MaxAuthenicatorsLimitReached = 13,
    /// <summary>
    /// The codes from 14 to 23 correspond by name to the Ctkip, Ctf and SDTID file import sources
    /// listed in OtpSeedSource.
    /// </summary>
    CtkipInvalidActivationCodeLength = 14,
    CtkipInvalidUrl = 15,
    CtkipInvalidUrlLength = 16,
    CtkipCommunicationError = 17,
    CtkipUntrustedCertError = 18,
    CtfTypoChecksumError = 19,
    CtfPasswordIncorrect = 20,
    InvalidCtfFormat = 21,
    InvalidFileFormat = 22,
    SdtidPasswordIncorrect = 23,
    InvalidDeviceBindingError = 24,
    AddMfaAuthenticatorInvalidAuthMethod = 25,
    UpdateAuthenticatorInvalidAuthMethod = 26,
    UpdateAuthenticatorAuthMethodAlreadyExists = 27,
    UpdateAuthenticatorInvalidSpecification = 28,
    UpdateAuthenticatorAuthMethodNotFound = 29,   
    UpdateAuthenticatorInvalidUpdateRequest = 30,
    /// <summary>
    /// Most values from 31 on share names with members of the CloudServices operation status enums,
    /// but the numbers differ: EnrollDeviceOperationStatus.CompanyNotFound is 1 while here it is
    /// 32, so casting one enum to the other would give Fail. Map these values by name or case by
    /// case.
    /// </summary>
    UserOrDeviceRemoved = 31,
    CompanyNotFound = 32,
    UserNotFound = 33,
    DeviceAlreadyEnrolledToCompanyAndUser = 34,
    MaximumNumberOfDevicesEnrolled = 35,
    UnsuccessfulAuth = 36,
    EnrollmentDeniedByPolicy = 37,
    UseOnlyHardwareDevicesIsConfigured = 38,
    DS100OtpCredentialMaxLimit = 39, 
    DS100Error = 40,
    InternalError = 41
}
