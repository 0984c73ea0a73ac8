namespace EVREREN.SecurID.Hardware
{
    /// <summary>
    /// Whether this process can reach authenticator devices.
    /// </summary>
    public enum HardwareAccessibility
    {
        /// <summary>
        /// The process is elevated or the elevated helper is running.
        /// </summary>
        AccessAllowed,

        /// <summary>
        /// The user is an administrator, so the helper can be launched elevated.
        /// </summary>
        AccessPossible,

        /// <summary>
        /// The user is not an administrator; elevation needs an administrator's credentials.
        /// </summary>
        AccessDenied,

        /// <summary>
        /// The hardware service is disabled.
        /// </summary>
        AccessDisabled
    }
}
