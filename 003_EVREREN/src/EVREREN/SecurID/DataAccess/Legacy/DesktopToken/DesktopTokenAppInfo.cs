using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;

namespace EVREREN.SecurID.DataAccess.Legacy.DesktopToken
{
    /*** 
    Reads registry values and files to determine:
    * Is this the automation version?
    * What is the database directory?
    * What is the application version?

    Based on SecurityIDAppInfo from SecurID DotNet API, but with guard against null registry keys,
    which may be null in WOW6432 Software Token
    ***/
    internal static class DesktopTokenAppInfo
    {
        /// <summary>
        /// Cached on first access and reset by nothing, so a change to the install location is seen
        /// only after a restart.
        /// </summary>
        private static FileVersionInfo? _fileVersionInfo;

        private const string SoftwareTokenRegKeyName = @"SOFTWARE\EVREREN\Software Token\Desktop";
        private const string InstallDirValueName = "InstallDir";
        private const string SoftwareTokenAppExecutable = "SecurID.exe";

        private const string SoftwareTokenLibraryRegKeyName = @"SOFTWARE\EVREREN\Software Token\Library";
        private const string AutomationValueName = "Automation";
        private const string CopyProtectionValueName = "CopyProtection";
        private const string DatabasePathValueName = "DatabasePath";
        /// <summary>
        /// Holds the first result of GetDatabasePath. A lookup that throws leaves it null, so the
        /// next access tries again.
        /// </summary>
        private static string? _databasePath;
        private const string RoamingValueName = "Roaming";
        private const string SingleDatabaseValueName = "SingleDatabase";

        // Database file names
        private const string StaticDatabaseName = "EVRERENSecurIDStorageS";
        /// <summary>
        /// Chosen when the Automation flag is set. Otherwise StaticDatabaseName is used, as
        /// GetDatabasePath shows.
        /// </summary>
        private const string DynamicDatabaseName = "EVRERENSecurIDStorage";

        public static FileVersionInfo FileVersionInfo
        {
            get
            {
                // A failed lookup throws out of this getter and stores nothing, so every later
                // access repeats the registry and file checks.
                if (_fileVersionInfo == null)
                {
                    _fileVersionInfo = GetFileVersionInfo();
                }
                return _fileVersionInfo;
            }
        }

        /// <summary>
        /// Is this the automation version of the Software Token?
        /// </summary>
        public static bool IsAutomationVersion
        {
            get
            {
                // An absent or unreadable flag reads as false, as set here. Only a value that both
                // registry views lack or that cannot convert leaves this default.
                var isAutomation = false;
                try
                {
                    isAutomation = GetRegistryBoolValue(SoftwareTokenLibraryRegKeyName, AutomationValueName);
                }
                catch
                {
                    // Do nothing.
                    //
                    // Not all versions of Software Token have the Automation key.
                    // If we can't find it, assume default value of "false".
                }
                return isAutomation;
            }
        }

        public static bool IsCopyProtected
        {
            get
            {
                // The default here is true, unlike the other flags. A machine with no
                // CopyProtection value is treated as copy protected.
                var isCopyProtected = true;
                try
                {
                    isCopyProtected = GetRegistryBoolValue(SoftwareTokenLibraryRegKeyName, CopyProtectionValueName);
                }
                catch
                {
                    // Do nothing.
                    //
                    // Not all versions of Software Token have the CopyProtection key.
                    // If we can't find it, assume default value of "true".
                }
                return isCopyProtected;
            }
        }

        public static bool IsRoaming
        {
            get
            {
                var isRoaming = false;
                try
                {
                    isRoaming = GetRegistryBoolValue(SoftwareTokenLibraryRegKeyName, RoamingValueName);
                }
                catch
                {
                    // Do nothing.
                    //
                    // Not all versions of Software Token have the Roaming key.
                    // If we can't find it, assume default value of "false".
                }
                return isRoaming;
            }
        }

        public static bool IsSingleDatabase
        {
            get
            {
                var isSingleDatabase = false;
                try
                {
                    isSingleDatabase = GetRegistryBoolValue(SoftwareTokenLibraryRegKeyName, SingleDatabaseValueName);
                }
                catch
                {
                    // Do nothing.
                    //
                    // Not all versions of Software Token have the SingleDatabase key.
                    // If we can't find it, assume default value of "false".
                }
                return isSingleDatabase;
            }
        }

        /// <summary>
        /// The full path to the database file is looked up from the registry.
        /// If the database path value begins with "~",
        /// its expanded to the current user's profile directory.
        /// Next, if the database path value does not end with
        /// the directory separator character, one is added to it.
        /// Next, the database name is added to the end of the directory value,
        /// based on whether the database type is static or dynamic (automation version).
        /// Finally, the full path is returned after checking that the database file
        /// exists.
        /// </summary>
        public static string? DatabasePath
        {
            get
            {
                // DatabasePath reads the Automation flag when it first resolves. A later change to
                // that flag does not alter the cached path.
                if (_databasePath == null)
                {
                    _databasePath = GetDatabasePath();
                }
                return _databasePath;
            }
        }

        #region Helper Methods
        // Reads a value from this computer's registry in the specified key and with the specified value name.
        // The registry value is expected to be of a type that is convertable to a Boolean.
        //
        // See https://msdn.microsoft.com/en-us/library/6y6xbyht(v=vs.110).aspx for more information
        private static bool GetRegistryBoolValue(string keyName, string valueName)
        {
            // The default view is tried first. On a 64-bit process this is the 64-bit hive, and a
            // missing key or value falls through to the 32-bit view.
            using var registryKey = Registry.LocalMachine.OpenSubKey(keyName);

            if (registryKey == null)
            {
                return GetRegistryBoolValue_WOW6432(keyName, valueName);
            }

            var registryValue = registryKey.GetValue(valueName);
            if (registryValue == null)
            {
                return GetRegistryBoolValue_WOW6432(keyName, valueName);
            }

            // A string value must read "True" or "False", ignoring case. A DWORD counts as true
            // when it is nonzero. Any other string throws FormatException, and the flag getters
            // then keep their default.
            return Convert.ToBoolean(registryValue);
        }

        /// <summary>
        /// Reads from the explicitly specified Registry32 view of the registry
        /// </summary>
        private static bool GetRegistryBoolValue_WOW6432(string keyName, string valueName)
        {
            // The 32-bit view is the last source tried. Each missing level throws, so callers must
            // catch the exception to use a default.
            using var registryKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)
                ?? throw new Exception("Unable to OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)");
            using var subKey = registryKey.OpenSubKey(keyName)
                ?? throw new Exception("Unable to open registry key \"" + keyName + "\"");
            var registryValue = subKey.GetValue(valueName)
                ?? throw new Exception($"Value for \"{valueName}\"was not found in registry key \"{keyName}\"");

            return Convert.ToBoolean(registryValue);
        }

        // Reads a value from this computer's registry in the specified key and with the specified value name.
        // The registry value is expected to be of type string.
        // Throws if the singular registry key or value does not exist.
        //
        // See https://msdn.microsoft.com/en-us/library/6y6xbyht(v=vs.110).aspx for more information
        /// <summary>
        /// This version prefers reading 64-bit value then falls back to 32-bit value.
        /// </summary>
        private static string GetRegistryStringValue(string keyName, string valueName)
        {
            using var registryKey = Registry.LocalMachine.OpenSubKey(keyName);
            if (registryKey == null)
            {
                return GetRegistryStringValue_WOW6432(keyName, valueName);
            }

            // A value of another registry type, such as a DWORD, is treated as absent here and
            // sent to the 32-bit view.
            if (registryKey.GetValue(valueName) is not string registryValue)
            {
                return GetRegistryStringValue_WOW6432(keyName, valueName);
            }
            return registryValue;
        }

        private static string GetRegistryStringValue_WOW6432(string keyName, string valueName)
        {
            using var registryKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)
                ?? throw new Exception("Unable to OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)");
            using var subKey = registryKey.OpenSubKey(keyName)
                ?? throw new Exception("Unable to open registry key \"" + keyName + "\"");
            var registryValue = (subKey.GetValue(valueName) as string)
                ?? throw new Exception($"Value for \"{valueName}\"was not found in registry key \"{keyName}\"");

            return registryValue;
        }

        private static FileVersionInfo GetFileVersionInfo()
        {
            var installDir = GetRegistryStringValue(SoftwareTokenRegKeyName, InstallDirValueName);

            // The slash is added so that the file name joins as a child of the directory. For
            // example, C:\App becomes C:\App\SecurID.exe.
            if (!installDir.EndsWith(@"\")) // Add ending directory separator if necessary
            {
                installDir = installDir + @"\";
            }

            var fileName = installDir + SoftwareTokenAppExecutable;
            // An install entry that points to a missing executable fails here, before the version
            // is read.
            if (!File.Exists(fileName))
            {
                throw new Exception("Unable to access \"" + fileName + "\"");
            }

            return FileVersionInfo.GetVersionInfo(fileName);
        }

        private static string GetDatabasePath()
        {
            // Get database directory from registry
            var dbDirectory = GetRegistryStringValue(SoftwareTokenLibraryRegKeyName, DatabasePathValueName);

            // Convert "~" to current user's profile directory
            if (dbDirectory.StartsWith("~"))
            {
                // Only the "~" is dropped and the rest is kept. For example, "~\Data" becomes the
                // profile path followed by "\Data". No separator is added, so "~Data" joins
                // straight onto the profile name.
                dbDirectory = dbDirectory.Substring(1, dbDirectory.Length - 1);
                dbDirectory = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + dbDirectory;
            }

            // Ensure ending directory separator
            if (!dbDirectory.EndsWith(@"\"))
            {
                // The slash is added even when the path ends in "/", so a path such as "C:/x/"
                // ends up as "C:/x/\".
                dbDirectory = dbDirectory + @"\";
            }

            // Add database file name
            var databaseFileName = IsAutomationVersion ? DynamicDatabaseName : StaticDatabaseName;
            var databaseFilePath = dbDirectory + databaseFileName;

            // The existence check runs only once, when the path is first resolved. A file deleted
            // afterwards is not detected by the cached value.
            if (!File.Exists(databaseFilePath))
            {
                throw new Exception("Unable to access \"" + databaseFilePath + "\"");
            }

            return databaseFilePath;
        }
        #endregion
    }
}
