namespace EVREREN.SecurID.Hardware
{
    /// <summary>
    /// A FIDO security key. Failures come as FidoException with the CTAP or library error code.
    /// </summary>
    internal interface IFidoKeyAuthDevice : IAuthDevice
    {
        FidoKeyInfo GetFidoKeyInfo();

        int GetPinRetries();

        void SetPin(string pin);

        void VerifyPin(string pin);

        void ChangePin(string oldPin, string newPin);

        void Reset();
    }
}
