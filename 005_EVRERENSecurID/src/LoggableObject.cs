using EVREREN.SecurID.Logging;

namespace EVREREN.SecurID
{
    /// <summary>
    /// Logger that discards every message, so callers never have to null-check before logging.
    /// </summary>
    internal class EmptyLogger : ILogger
    {
        public void LogError(string message)
        {
        }

        public void LogInfo(string message)
        {
        }

        public void LogVerbose(string message)
        {
        }

        public void LogWarn(string message)
        {
        }
    }

    /// <summary>
    /// Base for SDK types that log; a missing factory or a factory returning null degrades to the
    /// no-op logger instead of throwing.
    /// </summary>
    public abstract class LoggableObject
    {
        private static readonly ILogger EmptyLogger = new EmptyLogger();

        internal ILoggerFactory LoggerFactory { get; }
        /// <summary>
        /// Gets the logger that should be used by inheriting classes.
        /// </summary>
        protected ILogger Logger
        {
            get
            {
                // The factory is asked again on every access, so a logger swapped in by the
                // factory delegate takes effect on the next call.
                ILogger logger = null;

                // Make a call to get the logger from the factory. Even if the factory is null - it shouldn't call the logger
                logger = LoggerFactory?.GetLogger();
                // Return the logger from the factory if it exists. If it does not exist return an empty logger
                logger = logger ?? EmptyLogger;

                return logger;
            }
        }

        // Constructor to base the logger factory on. 
        internal LoggableObject(ILoggerFactory loggerFactory)
        {
            LoggerFactory = loggerFactory;
        }
    }
}
