namespace PrivoDor.Core.Navigation_Parameters
{
    /// <summary>
    /// How a software token is registered: from a CTF string, or by CTKIP with or without an
    /// activation code.
    /// </summary>
    public enum AmTokenRegistrationType
    {
        Ctf,
        CtkipWithActivationCode,
        CtkipWithoutActivationCode
    }
}
