namespace EVREREN.SecurID
{
    /// <summary>
    /// Represents a FIDO key authentication method.
    /// </summary>
    public class HwFidoKeyAuthMethod : HwAuthMethod
    {
        private FidoKeyInfo _fidoKeyInfo;

        private Hardware.IFidoKeyAuthDevice FidoKeyAuthDevice => (Hardware.IFidoKeyAuthDevice)AuthDevice;

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        internal override int Id => 0;

        internal HwFidoKeyAuthMethod(ILoggerFactory loggerFactory, Hardware.IFidoKeyAuthDevice fidoKeyAuthDevice)
            : base(loggerFactory, fidoKeyAuthDevice)
        {
        }

        /// <summary>
        /// Gets information about the FIDO key.
        /// </summary>
        /// <returns>Returns information about the FIDO key or <c>null</c> if information cannot be obtained.</returns>
        public FidoKeyInfo GetFidoKeyInfo()
        {
            // Only a non-null result is cached. If the device returns null, the next call asks the
            // device again.
            if (_fidoKeyInfo == null)
            {
                _fidoKeyInfo = FidoKeyAuthDevice.GetFidoKeyInfo();
            }
            return _fidoKeyInfo;
        }

        /// <summary>
        /// Gets the available PIN retries.
        /// </summary>
        /// <returns>The available PIN retries, or -1 if the count could not be determined.</returns>
        public int GetPinRetries()
        {
            // This and the PIN methods below pass straight through to the device. Any exception
            // the device raises reaches the caller.
            return FidoKeyAuthDevice.GetPinRetries();
        }

        /// <summary>
        /// Sets the PIN for the FIDO key.
        /// </summary>
        /// <param name="pin">The PIN.</param>
        public void SetPin(string pin)
        {
            FidoKeyAuthDevice.SetPin(pin);
        }

        /// <summary>
        /// Verifies the PIN for the FIDO key.
        /// </summary>
        /// <param name="pin">The PIN.</param>
        public void VerifyPin(string pin)
        {
            FidoKeyAuthDevice.VerifyPin(pin);
        }

        /// <summary>
        /// Changes the PIN for the FIDO key.
        /// </summary>
        /// <param name="oldPin">The old PIN.</param>
        /// <param name="newPin">The new PIN.</param>
        public void ChangePin(string oldPin, string newPin)
        {
            FidoKeyAuthDevice.ChangePin(oldPin, newPin);
        }

        /// <summary>
        /// Resets the FIDO key.
        /// </summary>
        public void Reset()
        {
            // Resetting the device does not clear _fidoKeyInfo, so GetFidoKeyInfo keeps returning
            // the cached value.
            FidoKeyAuthDevice.Reset();
        }
    }
}
