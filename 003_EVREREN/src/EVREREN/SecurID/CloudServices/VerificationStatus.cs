/*
 * Verification result; Success is the default value 0, followed by Fail and Cancel.
 */
namespace EVREREN.SecurID.CloudServices;

public enum VerificationStatus
{
    Success, 
    Fail, 
    Cancel
}
