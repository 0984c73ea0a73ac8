using System;

namespace PrivoDor.Storage.DataAccess.Models
{
    /// <summary>
    /// One row with the PIN policy last fetched from the cloud: the authenticator it came from,
    /// its minimum PIN length and when it was stored.
    /// </summary>
    public class DbUpdatePolicyModel
    {
        public int Id { get; set; }
        public string UniqueId { get; set; }
        public int MinPinLength { get; set; }
        public DateTime LastPolicyUpdateTime { get; set; }
    }
}
