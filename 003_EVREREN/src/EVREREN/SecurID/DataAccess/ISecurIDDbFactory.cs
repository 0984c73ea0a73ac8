namespace EVREREN.SecurID.DataAccess
{
    /// <summary>
    /// Provides the database object (a singleton), implemented by SecurIDDbFactory.
    /// </summary>
    internal interface ISecurIDDbFactory
    {
        /// <summary>
        /// Returns the singleton instance of the SecurIDDb object.
        /// </summary>
        ISecurIDDb GetSecurIDDbInstance();
    }
}
