namespace Thor.Storage
{
    using Thor.Storage.Interfaces;

    /// <summary>
    /// ThorDbFactory creates IThorDb from database.
    /// </summary>
    public class ThorDbFactory : IThorDbFactory
    {
        /// <summary>
        /// Creates instance of IThorDb.
        /// </summary>
        /// <returns>IThorDb instance.</returns>
        public IThorDb CreateThorDb()
        {
            // Each call opens a new context, and the caller owns and must dispose the result.
            return new ThorDb();
        }
    }
}
