using System;
using EVREREN.SecurID.Logging;

namespace EVREREN.SecurID
{
    /// <summary>
    /// Simple factory that takes in Func delegate that returns a Ilogger which gets invoked whenever we need a logger.
    /// </summary>
    internal class LoggerFactory : ILoggerFactory
    {
        private readonly Func<ILogger> _factoryFunc;
        /// <summary>
        /// Shared no-op fallback returned when the delegate is null or yields null, so GetLogger
        /// never returns null.
        /// </summary>
        private static readonly ILogger EmptyLogger = new EmptyLogger();

        public LoggerFactory(Func<ILogger> factoryFunc)
        {
            _factoryFunc = factoryFunc;
        }

        public ILogger GetLogger()
        {
            ILogger logger = null;

            if (_factoryFunc != null)
            {
                // Invoked on every GetLogger call; the delegate decides whether loggers are cached
                // or recreated.
                logger = _factoryFunc.Invoke();
            }

            return logger ?? EmptyLogger;
        }
    }
}
