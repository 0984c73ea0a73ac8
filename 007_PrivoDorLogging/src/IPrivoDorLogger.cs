namespace PrivoDor.Logging
{
    /// <summary>
    /// The sink that takes lines already formatted by PrivoDorLogContext.
    /// </summary>
    public interface IPrivoDorLogger
    {
        void LogDebug(string message);
        void LogInfo(string message);
        void LogInfo(string message, string tenant);
        void LogError(string message);
        string GetLogFilePath();
    }
}
