using EVREREN.SecurID.Cryptography;
using EVREREN.SecurID.DataAccess.Models;

namespace EVREREN.SecurID.DataAccess.Legacy.DesktopToken
{
    /// <summary>
    /// Holds the details and seed of one legacy desktop token.
    /// </summary>
    internal class DesktopSoftwareTokenObject
    {
        internal TokenMetadataModel TokenMetadataModel { get; set; }
        /// <summary>
        /// Kept as a PinnedByteArray type from the cryptography library.
        /// </summary>
        internal PinnedByteArray Seed { get; set; }

        public DesktopSoftwareTokenObject()
        {
        }
    }
}
