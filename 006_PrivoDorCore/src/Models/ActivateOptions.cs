namespace PrivoDor.Core.Models
{
    /// <summary>
    /// How a software token is being activated, as the file-password import names it to
    /// MfaSecurIDService.GetMfaStatus.
    /// </summary>
    public enum ActivateOptions
    {
        ActivationCode
    }
}
