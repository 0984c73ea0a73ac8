using System;

namespace EVREREN.SecurID.DataAccess.Legacy.DesktopToken.Exceptions;

/// <summary>
/// Exception thrown when the datasource is protected with a password and none was supplied
/// </summary>
internal class DesktopTokenDataMigratorPasswordRequiredException : Exception
{
    /// <summary>
    /// The message text is a constant so callers can compare against it without copying the string.
    /// </summary>
    internal const string DesktopTokenDataMigratorPasswordRequiredExceptionMessage = "Password required to decrypt token seeds.";

    public DesktopTokenDataMigratorPasswordRequiredException()
        : base(DesktopTokenDataMigratorPasswordRequiredExceptionMessage)
    {
    }
}
