namespace Thor.Storage.Interfaces
{
    /// <summary>
    /// Facade over the local database, implemented by StorageService.
    /// </summary>
    public interface IStorageService
    {
        /// <summary>
        /// Creates the thor database; the caller owns and must dispose it.
        /// </summary>
        IThorDb CreateThorDb();
    }
}
