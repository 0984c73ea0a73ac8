using EVREREN.SecurID.FidoUtils;
using System;
using System.Linq;
using System.Text;

namespace EVREREN.SecurID.Hardware;

/// <summary>
///     An OTP attestation format for the DS100.
/// </summary>
public class DS100OtpSeedRequest : DS100DeviceProfile
{
    #region Properties

    /// <summary>
    ///     A 128-bit identifier indicating the type of the authenticator.
    /// </summary>
    public Guid AAGuid => Attestation.AuthData.AttestedCredentialData.AAGuid;

    /// <summary>
    ///     Contains the public key.
    /// </summary>
    public PublicKey PublicKey => Attestation.AuthData.AttestedCredentialData.PublicKey;

    /// <summary>
    ///     Credential ID.
    /// </summary>
    public string CredentialId => Encoding.UTF8.GetString(Attestation.AuthData.AttestedCredentialData.CredentialId.ToArray());

    /// <summary>
    ///     OTP length.
    /// </summary>
    public int OtpLength => (int)(Attestation.AuthData.Extensions["otpLength"].Value);

    #endregion

    #region Constructors

    /// <summary>
    ///     Constructor
    /// </summary>
    /// <param name="attestationBytes"></param>
    public DS100OtpSeedRequest(byte[] attestationBytes) : base(attestationBytes)
    {
    }
    #endregion
}
