using System;

namespace EVREREN.SecurID.DataAccess.Legacy.DesktopToken.Exceptions;

/// <summary>
/// Exception thrown when the datasource is protected with a password but when data is decrypted with the supplied password, the authentication tag is incorrect
/// </summary>
internal class DesktopTokenDataMigratorSeedDecryptionException : Exception
{
    /// <summary>
    /// The message text is a constant so callers can compare against it and match this failure to
    /// its cause.
    /// </summary>
    internal const string DesktopTokenDataMigratorSeedDecryptionExceptionMessage = "Unable to decrypt token seed(s).";

    public DesktopTokenDataMigratorSeedDecryptionException()
        : base(DesktopTokenDataMigratorSeedDecryptionExceptionMessage)
    {
    }
}
