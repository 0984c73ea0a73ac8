using System;
using System.Collections.Generic;

namespace EVREREN.SecurID.DataAccess.Legacy.DesktopToken
{
    /// <summary>
    /// Result of attempt to Migrate from Windows Desktop to the database isolated storage
    /// </summary>
    public class DesktopSoftwareTokenMigrationResult
    {
        public DesktopSoftwareTokenMigrationStatus MigrationStatus { get; internal set; }
        /// <summary>
        /// The meaning of the two strings in each pair is not fixed here and is set by the code
        /// that fills the list.
        /// </summary>
        public List<Tuple<string, string>> TokensMigrated { get; internal set; }
        public List<Tuple<string, string>> TokensAlreadyMigrated { get; internal set; }
        /// <summary>
        /// These lists start as null until the code that builds the result assigns them.
        /// </summary>
        public List<Tuple<string, string>> TokensNotMigrated { get; internal set; }
    }
}
