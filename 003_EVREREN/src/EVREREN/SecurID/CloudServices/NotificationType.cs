/*
 * Distinguishes approve from biometric notifications; Approve is the default value 0.
 */
namespace EVREREN.SecurID.CloudServices;

internal enum NotificationType
{
    Approve, 
    Biometric
}
