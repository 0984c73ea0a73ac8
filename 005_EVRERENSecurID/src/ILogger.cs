/*
 * Logging sink with one method per severity.
 */
namespace EVREREN.SecurID
{
    public interface ILogger
    {
        void LogError(string message);

        void LogWarn(string message);

        void LogInfo(string message);

        void LogVerbose(string message);
    }
}
