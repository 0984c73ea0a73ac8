/*
 * Log severities from Error to Debug, with implicit values 0 through 4.
 */
namespace EVREREN.SecurID.Logging
{
    public enum Level
    {
        Error,
        Warn,
        Info,
        Verbose,
        Debug
    }
}
