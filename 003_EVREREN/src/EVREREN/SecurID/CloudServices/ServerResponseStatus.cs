#pragma warning disable  CS1591
namespace EVREREN.SecurID.CloudServices;

public enum ServerResponseStatus
{
    /// <summary>
    /// The values are not contiguous, so casting an unlisted integer such as -3 gives an unnamed
    /// value whose ToString is "-3".
    /// </summary>
    InternalServerError = -999,
    IllegalAccess = -998,
    SystemError = -122,
    AmbiguousUser = -37,
    UserNotFound = -36,
    NotVerified = -35,
    TpServiceNotFound = -34,
    NotApproved = -33,
    DeviceAlreadyEnrolled = -32,
    JITSyncUserNotFound = -29,
    EnrollmentBlockedByPolicy = -28,
    DeviceNotFound = -25,
    LimitOfRegisteredDevicesReached = -23,
    InvalidUser = -19,
    DeviceIsNotEnrolled = -16,
    SendNotificationError = -15,
    FactorVerificationCancelled = -14,
    FactorVerificationTimedOut = -13,
    MissingJsonParameter = -12,
    FactorLocked = -11,
    AmbiguousDevice = -10,
    UserNotActive = -9,
    FactorVerificationError = -8,
    VerificationProviderError = -7,
    OperationFailed = -6,
    BackendServerError = -5,
    FactorNotEnrolled = -4,
    InvalidJsonParam = -2,
    UnknownError = -1,
    Ok = 0,
    VerificationPending = 1
}
