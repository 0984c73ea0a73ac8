namespace EVREREN.SecurID.DataAccess.Models
{
    // AuthMethod implementation for challenge-response OTP
    internal class ChallengeAuthMethodModel : AuthMethodModel
    {
    }
}
