namespace PrivoDor.Core.Singleton_Instances
{
    /// <summary>
    /// The page the user is on (SingletonAppLaunchInfo.CurrentPageContext); it decides which help
    /// page opens and how a pending import is routed.
    /// </summary>
    public enum CurrentPageContext
    {
        DefaultLandingPage,
        HomePage,
        CredentialPage,
        AddCredentialEnterDetailsPage,
        AddCredentialImportStdidPage,
        SettingsPage,
        DevicePwdPage,
        AboutPage,
        Ds100Page
    }
}
