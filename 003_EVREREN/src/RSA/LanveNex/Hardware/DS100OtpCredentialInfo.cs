using Newtonsoft.Json;

namespace EVREREN.SecurID.Hardware;

/// <summary>
///     DS100 OTP credential info
/// </summary>
internal class DS100OtpCredentialInfo
{
    #region Properties

    /// <summary>
    ///     The name of the credential.
    /// </summary>
    [JsonProperty]
    public string CredentialName
    {
        // Every setter is internal, so values outside this assembly come only from JSON
        // deserialization.
        get;
        internal set;
    }

    /// <summary>
    ///     Unique OTP credential ID.
    /// </summary>
    [JsonProperty]
    public string CredentialId
    {
        get;
        internal set;
    }

    /// <summary>
    ///     The name of the Cloud Authentication service tenant.
    /// </summary>
    [JsonProperty]
    public string Tenant
    {
        get;
        internal set;
    }
    #endregion
}
