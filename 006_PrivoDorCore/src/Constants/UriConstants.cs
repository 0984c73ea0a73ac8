namespace PrivoDor.Constants
{
    /// <summary>
    /// Addresses the app opens.
    /// </summary>
    public static class UriConstants
    {
        /// <summary>
        /// The sign-in options page of Windows Settings, where Windows Hello is set up.
        /// </summary>
        public const string WINDOWSHELLO_SETTINGS = "ms-settings:signinoptions";
    }
}
