/*
 * Outcomes of a DS100 device profile update, carried by UpdateDS100DeviceProfileException.
 */
namespace EVREREN.SecurID.CloudServices;

public enum UpdateDS100DeviceProfileOperationStatus
{
    Success,
    CompanyNotFound,
    DeviceOffline,
    InternalError,
    Fail
}
