namespace Thor.Storage.Interfaces
{
    /// <summary>
    /// Creates IThorDb from database.
    /// </summary>
    public interface IThorDbFactory
    {
        /// <summary>
        /// Creates instance of IThorDb; the caller owns and must dispose it.
        /// </summary>
        IThorDb CreateThorDb();
    }
}
