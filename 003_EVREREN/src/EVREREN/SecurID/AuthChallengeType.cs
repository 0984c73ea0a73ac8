namespace EVREREN.SecurID;
/// <summary>
/// Contains possible authenticator verification methods
/// </summary>
public enum AuthChallengeType
{
    /// <summary>
    /// Has no explicit values, so UPRequired is 0.
    /// </summary>
    UPRequired,
    UVRequired
}
