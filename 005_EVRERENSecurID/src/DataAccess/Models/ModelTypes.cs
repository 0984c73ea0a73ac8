namespace EVREREN.SecurID.DataAccess.Models
{
    /// <summary>
    /// Discriminator values stored in the AuthenticatorType column of the Authenticators table.
    /// </summary>
    internal enum AuthenticatorTypes
    {
        software = 1,
        mfa = 2
    }

    /// <summary>
    /// Discriminator values stored in the AuthMethodType column of the AuthMethods table.
    /// </summary>
    internal enum AuthMethodTypes
    {
        CHALLENGE = 1,
        QR_CODE = 2,
        OTP = 3
    }

    /// <summary>
    /// Discriminator values stored in the AuthenticatorPolicyType column of the policies table.
    /// </summary>
    internal enum AuthenticatorPolicyTypes
    {
        PinPolicy = 1
    }
}
