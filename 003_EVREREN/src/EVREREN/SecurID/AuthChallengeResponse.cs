namespace EVREREN.SecurID;
/// <summary>
/// Defines the result of an authentication attempt
/// </summary>
public enum AuthChallengeResponse
{
    /// <summary>
    /// Authentication is declined
    /// </summary>
    Deny,
    /// <summary>
    /// Authentication is approved
    /// </summary>
    Approve,
    /// <summary>
    /// Authentication is cancelled
    /// </summary>
    Cancel
}
