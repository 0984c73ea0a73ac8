namespace PrivoDor.Core.Models
{
    /// <summary>
    /// The navigation tiles that can be selected from a page.
    /// </summary>
    public enum NavigationIcons
    {
        Home,
        AddAccount
    }
}
