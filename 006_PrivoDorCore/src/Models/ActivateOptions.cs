namespace PrivoDor.Core.Models
{
    /// <summary>
    /// How a software token is being activated; chooses the text MfaSecurIDService.GetMfaStatus
    /// gives for a failure.
    /// </summary>
    public enum ActivateOptions
    {
        /// <summary>From a CTKIP link and its activation code.</summary>
        ActivationCode,
        /// <summary>From a token file (.sdtid), with or without its password.</summary>
        File
    }
}
