namespace EVREREN.SecurID
{
    /// <summary>
    /// Marker base for authenticator policy kinds.
    /// </summary>
    public abstract class AuthenticatorPolicy
    {
        protected AuthenticatorPolicy()
        { }
    }
}
