/*
 * Outcomes of a device enrollment; EnrollDeviceOperationException carries one and uses its name as
 * the exception message.
 */
namespace EVREREN.SecurID.CloudServices;

public enum EnrollDeviceOperationStatus
{
    Success,
    CompanyNotFound,
    UserNotFound,
    DeviceAlreadyEnrolledToCompanyAndUser,
    MaximumNumberOfDevicesEnrolled,
    UnsuccessfulAuth,
    DeviceOffline,
    EnrollmentDeniedByPolicy,
    InternalError
}
