using EVREREN.SecurID.Logging;

namespace EVREREN.SecurID.Hardware
{
    /// <summary>
    /// Base of the in-process devices, used when this process is elevated (the app itself or the
    /// helper serving a pipe request).
    /// </summary>
    internal abstract class AuthDeviceImpl : LoggableObject, IAuthDevice
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="loggerFactory"></param>
        /// <param name="authDeviceInfo">authDeviceInfo from device collection</param>
        protected AuthDeviceImpl(ILoggerFactory loggerFactory, AuthDeviceInfo authDeviceInfo) : base(loggerFactory)
        {
            using var logContext = new LogContext(Logger, typeof(AuthDeviceImpl));

            AuthDeviceInfo = authDeviceInfo;
        }

        /// <inheritdoc/>
        public AuthDeviceInfo AuthDeviceInfo { get; }

        /// <summary>
        /// The device is opened in this process, which only happens with the rights to do so.
        /// </summary>
        public bool CanAccessHardware => true;

        /// <inheritdoc/>
        public AuthDeviceProperties GetAuthDeviceProperties()
        {
            using var logContext = new LogContext(Logger, typeof(AuthDeviceImpl));

            return AuthDeviceProperties.Read(AuthDeviceInfo);
        }
    }
}
