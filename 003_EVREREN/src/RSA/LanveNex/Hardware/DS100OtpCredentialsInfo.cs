using Newtonsoft.Json;
using System.Collections.Generic;

namespace EVREREN.SecurID.Hardware;

/// <summary>
///     DS100 OTP credentials info.
/// </summary>
internal class DS100OtpCredentialsInfo
{
    #region Properties

    /// <summary>
    ///     Max OTP credentials supported by device.
    /// </summary>
    [JsonProperty]
    public int MaxOtpCredentialCount
    {
        // The device's limit; compare it with OtpCredentials.Length to see how many slots are
        // free.
        get;
        internal set;
    }

    /// <summary>
    ///     List of <see cref="DS100OtpCredentialInfo"/>.
    /// </summary>
    [JsonProperty]
    public DS100OtpCredentialInfo[] OtpCredentials { get; set; }
    #endregion
}
