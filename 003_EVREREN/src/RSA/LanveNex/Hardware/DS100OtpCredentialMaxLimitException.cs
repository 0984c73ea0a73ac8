using System;

namespace EVREREN.SecurID.Hardware;

/// <summary>
///     DS100 OTP credential maximum limit exception
/// </summary>
internal class DS100OtpCredentialMaxLimitException : Exception
{
    #region Constants

    /// <summary>
    /// The message is fixed; callers cannot supply their own.
    /// </summary>
    private const string ErrorMessage = "Max OTP credentials limit reached";
    #endregion

    #region Constructors

    /// <summary>
    ///     Default constructor.
    /// </summary>
    internal DS100OtpCredentialMaxLimitException() : base(ErrorMessage)
    {
    }
    #endregion
}
