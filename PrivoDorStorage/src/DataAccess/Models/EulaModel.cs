namespace PrivoDor.Storage.DataAccess.Models
{
    /// <summary>
    /// One row telling whether the user has accepted the licence agreement.
    /// </summary>
    public class EulaModel
    {
        public int Id { get; set; }
        public bool EulaAccepted { get; set; }
    }
}
