using System;
using System.IO;

namespace PrivoDor.Core.Helpers
{
    /// <summary>
    /// Reads what a software token file dropped in a server's folder says about where it came
    /// from: the folder is named after the server's host and the file after a GUID.
    /// </summary>
    public static class StepUpHelper
    {
        /// <summary>
        /// Pattern of a GUID written as 32 hexadecimal digits without separators.
        /// </summary>
        public static string GenerateGuidPatternForHexFormat()
        {
            return "^[0-9a-fA-F]{32}$";
        }

        /// <summary>
        /// The host name of the server that issued the file: the name of the folder that holds it.
        /// </summary>
        public static string ExtractHostNameFromGuidFilePath(string filePath)
        {
            return Path.GetFileName(Path.GetDirectoryName(filePath));
        }

        /// <summary>
        /// The server address for a host name, e.g. "https://host.example/".
        /// </summary>
        public static string ConstructHostName(string hostName)
        {
            return new UriBuilder(Uri.UriSchemeHttps, hostName).Uri.ToString();
        }
    }
}
