/*
 * Outcomes of a DS100 OTP enrollment, carried by EnrollDS100OtpException as its Status.
 */
namespace EVREREN.SecurID.CloudServices;

public enum EnrollDS100OtpOperationStatus
{
    Success,
    CompanyNotFound,
    UserNotFound,
    MaximumNumberOfDevicesEnrolled,
    UnsuccessfulAuth,
    DeviceOffline,
    EnrollmentDeniedByPolicy,
    InternalError
}
