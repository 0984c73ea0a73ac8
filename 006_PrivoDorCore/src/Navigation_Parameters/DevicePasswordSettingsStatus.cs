namespace PrivoDor.Core.Navigation_Parameters
{
    /// <summary>
    /// The outcome of setting, changing or removing the device password, passed to the settings
    /// page.
    /// </summary>
    public enum DevicePasswordSettingsStatus
    {
        AddDevicePwdSuccess,
        AddDevicePwdFail,
        ChangeDevicePwdSuccess,
        ChangeDevicePwdFail,
        RemoveDevicePwdSuccess,
        RemoveDevicePwdFail
    }
}
