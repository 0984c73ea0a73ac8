namespace PrivoDor.Core.Models
{
    /// <summary>
    /// The dialog a credential tile asks for.
    /// </summary>
    public enum AuthenticatorPopUpType
    {
        Information,
        DeletionOfMfa,
        DeletionOfSoftToken,
        ExpiryViewDetailsOfSoftToken
    }
}
