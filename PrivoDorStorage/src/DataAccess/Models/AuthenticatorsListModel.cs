namespace PrivoDor.Storage.DataAccess.Models
{
    /// <summary>
    /// The order of the credential tiles: one row holding the unique IDs of the authenticators as
    /// a comma-separated list, first tile first.
    /// </summary>
    public class AuthenticatorsListModel
    {
        public int Id { get; set; }
        public string ListOfAuthenticators { get; set; } = string.Empty;
    }
}
