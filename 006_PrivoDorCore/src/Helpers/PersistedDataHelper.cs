using System.IO;

namespace PrivoDor.Core.Helpers
{
    /// <summary>
    /// Reads data the app finds persisted on disk.
    /// </summary>
    public static class PersistedDataHelper
    {
        public static class FileStore
        {
            /// <summary>
            /// The text of the file without surrounding white space (a software token file holds
            /// its seed as Base64 text).
            /// </summary>
            public static string ReadFileData(string filePath)
            {
                return File.ReadAllText(filePath).Trim();
            }
        }
    }
}
