namespace EVREREN.SecurID.Hardware
{
    /// <summary>
    /// The FIDO Management Service, which can launch the helper with the rights it needs.
    /// </summary>
    internal interface IFidoManagementService
    {
        bool LaunchPrivoDorHelper(string workingDirectory, int parentPid, string pipeName);
    }
}
