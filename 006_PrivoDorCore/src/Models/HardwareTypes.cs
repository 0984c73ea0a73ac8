namespace PrivoDor.Core.Models
{
    /// <summary>
    /// The kinds of hardware key a tile can show.
    /// </summary>
    public enum HardwareTypes
    {
        DS100,
        FIDO,
        YubiKey
    }
}
