/*
 * Plain data holder that groups five boolean flags, two strings and a string list as settable
 * properties, with no logic or checks of its own.
 */
using System.Collections.Generic;

namespace PrivoDor.Core.Models
{
    public class ImportCredentialsOnLaunchConfigurationsModel
    {
        public bool IsRegistrationInvokedWhenAppIsRunning { get; set; }
        public bool IsSoftTokenImportFromCustomProtocol { get; set; }
        public string DataInTheLinkClicked { get; set; }
        public bool IsDS100LaunchTheApp { get; set; }
        /// <summary>
        /// Nothing creates this list, so it stays null until a caller assigns one.
        /// </summary>
        public List<string> SdtidFiles { get; set; }
        public bool IsSoftwareTokenFileBasedImport { get; set; }
        public bool IsUserSIDBasedCredentialsImport { get; set; }
        public string CTKIPURL { get; set; }

    }
}
