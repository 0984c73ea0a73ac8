namespace EVREREN.SecurID;
/// <summary>
/// Gets the 2ME confirm code validation method one of
/// <see cref="AuthChallengeConfirmationMethod.None "/>,
/// <see cref="AuthChallengeConfirmationMethod.Visual "/>,
/// <see cref="AuthChallengeConfirmationMethod.Input "/>,
/// <see cref="AuthChallengeConfirmationMethod.Choice "/>
/// </summary>
public enum AuthChallengeConfirmationMethod
{
    /// <summary>
    /// No validation shall be performed
    /// </summary>
    None,
    /// <summary>
    /// Code shall be visually checked
    /// </summary>
    Visual,
    /// <summary>
    /// Code shall be entered in the app
    /// </summary>
    Input,
    /// <summary>
    /// Code shall be choosed from a list
    /// </summary>
    Choice
}
