/*
 * Reports whether the process runs with a package identity by asking kernel32 for its package full
 * name; the log configuration uses the answer to choose the log folder.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace PrivoDor.Logging
{
    public static class DesktopBridgeHelper
    {
        private const long APPMODEL_ERROR_NO_PACKAGE = 15700L;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int GetCurrentPackageFullName(ref int packageFullNameLength, StringBuilder packageFullName);

        public static bool IsRunningAsStoreApp()
        {
            try
            {
                int packageFullNameLength = 0;
                StringBuilder packageFullName = new StringBuilder(0);
                // With a zero length, this call only learns the needed buffer size, which it
                // writes back into packageFullNameLength.
                GetCurrentPackageFullName(ref packageFullNameLength, packageFullName);

                packageFullName = new StringBuilder(packageFullNameLength);
                // 15700 means the process has no package; any other result counts as packaged, and
                // any exception gives false.
                return GetCurrentPackageFullName(ref packageFullNameLength, packageFullName) != APPMODEL_ERROR_NO_PACKAGE;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
