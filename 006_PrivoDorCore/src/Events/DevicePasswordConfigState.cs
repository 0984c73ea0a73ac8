namespace PrivoDor.Core.Events
{
    /// <summary>
    /// The operation that waits for the device password and goes on once it is entered.
    /// </summary>
    public enum DevicePasswordConfigState
    {
        None,
        DSTMigrationInProgress,
        DeleteAccount,
        ImportSoftThroughCtkipCtf,
        ImportSoftThroughFile,
        ImportSoftTokenThroughMainView,
        ImportUserSIDBasedCTKIPCredential,
        UpdateFriendlyName,
        ViewOtpForPinless
    }
}
