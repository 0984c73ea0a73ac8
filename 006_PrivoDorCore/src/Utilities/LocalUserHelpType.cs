namespace PrivoDor.Core.Utilities
{
    /// <summary>
    /// The page whose local help is opened.
    /// </summary>
    public enum LocalUserHelpType
    {
        DefaultLanding,
        MainHelp,
        AddCredEnterDetailsHelp,
        AddCredImportStdidHelp,
        SettingsPageHelp,
        SettingsDevicePwdHelp,
        AboutPageHelp,
        Ds100MainHelp
    }
}
