using System.Diagnostics;

namespace PrivoDor.Core.Helpers
{
    /// <summary>
    /// Actions behind buttons that leave the app.
    /// </summary>
    public static class ButtonHelper
    {
        /// <summary>
        /// Opens the page of Windows Settings that the ms-settings URI names.
        /// </summary>
        public static void LaunchSettingsAppWithGroup(string settingsUri)
        {
            Process.Start(new ProcessStartInfo(settingsUri) { UseShellExecute = true });
        }
    }
}
