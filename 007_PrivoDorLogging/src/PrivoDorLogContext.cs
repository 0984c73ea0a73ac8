using System;
using System.Runtime.CompilerServices;

namespace PrivoDor.Logging
{
    /// <summary>
    /// Logs "Enter" when created and "Return" when disposed, so a using block brackets a method in
    /// the log.
    /// </summary>
    public class PrivoDorLogContext : IDisposable
    {
        private readonly IPrivoDorLogger _logger;
        private readonly PrivoDorLogData _logData;

        private static long _transactionId;

        /// <summary>
        /// The id of the user action under way; every log line carries it, so the lines of one
        /// action (e.g. a token file dropped on the window) can be told from those of the next.
        /// </summary>
        internal static long TransactionId
        {
            get { return System.Threading.Interlocked.Read(ref _transactionId); }
        }

        /// <summary>
        /// Starts a new transaction: the log lines written from here on carry the next id.
        /// </summary>
        public static void BumpTransactionId()
        {
            System.Threading.Interlocked.Increment(ref _transactionId);
        }

        private bool Valid
        {
            // If construction failed, this stays false and every later log call does nothing.
            get { return ((_logger != null) && (_logData != null)); }
        }

        /// <summary>
        /// A null type throws here, in the constructor chain, before the try block can catch it.
        /// </summary>
        public PrivoDorLogContext(IPrivoDorLogger logger, Type type, [CallerMemberName] string methodName = null)
            : this(logger, type.Name, methodName)
        {
        }

        public PrivoDorLogContext(IPrivoDorLogger logger, string typeName, [CallerMemberName] string methodName = null)
        {
            try
            {
                if (string.IsNullOrEmpty(typeName))
                {
                    throw new ArgumentException("Argument cannot be null or empty", nameof(typeName));
                }

                this._logger = logger;
                this._logData = new PrivoDorLogData(typeName, methodName);

                // Entry is logged at Debug level, while exit in Dispose is logged at Info.
                LogDebug("Enter");
            }
            catch (Exception)
            {
                // ignored
            }
        }

        public void Dispose()
        {
            LogInfo("Return");
        }

        public void LogError(string message)
        {
            this.LogMessage(Level.Error, message);
        }

        public void LogError(string message, string tenant)
        {
            // Example: message "ok" with tenant "t1" becomes "[t1] : ok".
            message = AddTenantToMessage(message, tenant);
            this.LogError(message);
        }

        public void LogInfo(string message)
        {
            this.LogMessage(Level.Info, message);
        }

        public void LogInfo(string message, string tenant)
        {
            message = AddTenantToMessage(message, tenant);
            this.LogInfo(message);
        }

        public void LogDebug(string message)
        {
            this.LogMessage(Level.Debug, message);
        }

        private static string AddTenantToMessage(string message, string tenant)
        {
            return "[" + tenant + "] : " + message;
        }

        private void LogMessage(Level level, string messageFormat, params object[] objects)
        {
            if (!Valid)
            {
                return;
            }

            try
            {
                if (string.IsNullOrEmpty(messageFormat))
                {
                    throw new ArgumentException("Argument cannot be null or empty", nameof(messageFormat));
                }

                // The shared _logData is changed and then formatted, so one context used from
                // several threads can mix up level and message.
                this._logData.Level = level;
                // The message is used as a format string only when arguments are given,
                // so a plain message is logged as it is.
                this._logData.Message = (objects != null && objects.Length > 0) ? string.Format(messageFormat, objects) : messageFormat;
                this.WriteToLogger(level, _logData.ToString());
            }
            catch (Exception)
            {
                // ignored
            }
        }

        private void WriteToLogger(Level level, string message)
        {
            switch (level)
            {
                case Level.Error:
                    _logger.LogError(message);
                    break;

                case Level.Info:
                    _logger.LogInfo(message);
                    break;

                case Level.Debug:
                    _logger.LogDebug(message);
                    break;
            }
        }
    }
}
