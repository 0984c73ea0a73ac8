namespace EVREREN.SecurID.Hardware
{
    /// <summary>
    /// A DS100 key: a FIDO key that also holds OTP credentials. Device failures come as
    /// DS100.StatusException.
    /// </summary>
    internal interface IDS100AuthDevice : IFidoKeyAuthDevice
    {
        DS100DeviceStatus GetDeviceStatus();

        byte[] GetSeedRequestAttestationBytes();

        byte[] GetDeviceProfileAttestationBytes();

        DS100OtpCredentialsInfo GetOtpCredentialsInfo();

        void AddOtpCredential(byte[] ds100OtpSeedResponseBytes);

        void DeleteOtpCredential(string credentialId);

        string GetOtp(string credentialId);

        DS100FirmwareUpdateError StartFirmwareUpdate(byte[] firmwareBytes);

        void CancelFirmwareUpdate();

        DS100FirmwareUpdateStatus GetFirmwareUpdateStatus();

        void CloseFirmwareUpdate();

        void SetCurrentTime();
    }
}
