namespace PrivoDor.Core.Utilities
{
    /// <summary>
    /// Which tiles get their timer and/or tokencode refreshed: all credentials, only the software
    /// tokens (Am), only the cloud accounts (Mfa), or a mix.
    /// </summary>
    public enum UpdateTimerViewType
    {
        AllCred,
        OnlyAmTime,
        OnlyMfaTime,
        OnlyAmTimeAndToken,
        OnlyMfaTimeAndToken,
        AmAndMfaOnlyTime,
        MfaTimeAndTokenAmOnlyTime
    }
}
