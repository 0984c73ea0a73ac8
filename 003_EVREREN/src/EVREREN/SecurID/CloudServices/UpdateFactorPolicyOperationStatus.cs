/*
 * Outcome of refreshing the factor policy, including removal of the user or device.
 */
namespace EVREREN.SecurID.CloudServices;
 public enum UpdateFactorPolicyOperationStatus
 {
    PolicyNotUpdated, 
    PolicyUpdated, 
    UserOrDeviceRemoved
 }
