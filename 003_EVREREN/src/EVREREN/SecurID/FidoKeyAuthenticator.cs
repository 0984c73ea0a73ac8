namespace EVREREN.SecurID
{
    /// <summary>
    /// Represents an authenticator that is backed by a FIDO key.
    /// </summary>
    public class FidoKeyAuthenticator : HwAuthenticator
    {
        /// <summary>
        /// The FIDO method is added only when hardware is accessible. Otherwise GetAuthMethods
        /// returns an empty array. DS100Authenticator keeps this entry when it rebuilds its OTP
        /// methods.
        /// </summary>
        internal FidoKeyAuthenticator(ILoggerFactory loggerFactory, Hardware.IFidoKeyAuthDevice fidoKeyAuthDevice)
            : base(loggerFactory, fidoKeyAuthDevice)
        {
            using var logContext = new Logging.LogContext(Logger, GetType());

            if (!CanAccessHardware)
            {
                logContext.LogWarn("Hardware cannot be accessed.");
                return;
            }

            // Add FIDO key authentication method
            HwAuthMethods.Add(new HwFidoKeyAuthMethod(LoggerFactory, fidoKeyAuthDevice));
        }
    }
}
