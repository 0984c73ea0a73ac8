/*
 * Supplies the ILogger instance used by internal code.
 */
namespace EVREREN.SecurID
{
    internal interface ILoggerFactory
    {
        public ILogger GetLogger();
    }
}
