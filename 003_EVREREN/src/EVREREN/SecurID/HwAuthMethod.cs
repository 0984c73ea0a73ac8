using EVREREN.SecurID.Hardware;

namespace EVREREN.SecurID
{
    /// <summary>
    /// Represents a base class for all hardware authentication methods.
    /// </summary>
    public abstract class HwAuthMethod : AuthMethod
    {
        /// <summary>
        /// Gets the associated AuthDevice instance.
        /// </summary>
        protected IAuthDevice AuthDevice { get; }

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        internal override int Id => 0;

        /// <summary>
        /// authDevice is required, and a null value throws ArgumentNullException. Every hardware
        /// method reports Id 0.
        /// </summary>
        internal HwAuthMethod(ILoggerFactory loggerFactory, IAuthDevice authDevice) : base(null, loggerFactory)
        {
            AuthDevice = authDevice ?? throw new System.ArgumentNullException(nameof(authDevice));
        }
    }
}
