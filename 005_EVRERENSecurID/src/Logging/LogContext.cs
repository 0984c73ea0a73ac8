/*
 * Logs on behalf of one method. The constructor records the type and method name and writes
 * "Enter", and Dispose writes "Return", so wrapping a method body in a using block brackets its
 * output. Every message gets its prefix from LogData and then goes to the matching ILogger method.
 * Errors from bad arguments or formatting are caught and dropped, so logging never throws into the
 * caller.
 */
using System;
using System.Runtime.CompilerServices;

namespace EVREREN.SecurID.Logging
{
    internal class LogContext : IDisposable
    {
        private readonly ILogger _logger;

        private readonly LogData _logData;

        #region Constructors

        /// <summary>
        /// CallerMemberName fills methodName with the calling member's name when the argument is
        /// left out. A null type or empty name is caught below and leaves both fields null, so
        /// every later call, Dispose included, writes nothing.
        /// </summary>
        public LogContext(ILogger logger, Type type, [CallerMemberName] string methodName = null)
        {
            try
            {
                if (type == null)
                {
                    throw new ArgumentNullException("type");
                }

                if (string.IsNullOrEmpty(methodName))
                {
                    throw new ArgumentException("Argument cannot be null or empty", "methodName");
                }

                _logger = logger;

                _logData = new LogData(type.FullName, methodName);

                // Written only after both fields are set, so if LogData throws, the "Enter" line
                // is skipped as well.
                this.LogVerbose("Enter");
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Works like the Type overload, but takes the type name as given instead of a type's full
        /// name.
        /// </summary>
        public LogContext(ILogger logger, string typeName, [CallerMemberName] string methodName = null)
        {
            try
            {
                if (string.IsNullOrEmpty(typeName))
                {
                    throw new ArgumentException("Argument cannot be null or empty", "typeName");
                }

                if (string.IsNullOrEmpty(methodName))
                {
                    throw new ArgumentException("Argument cannot be null or empty", "methodName");
                }

                _logger = logger;

                _logData = new LogData(typeName, methodName);

                this.LogVerbose("Enter");
            }
            catch (Exception)
            { }
        }

        #endregion


        #region Public Methods

        public void Dispose()
        {
            this.LogVerbose("Return");
        }

        #endregion

        /// <summary>
        /// A null logger alone is enough to turn off all output.
        /// </summary>
        private bool Valid => _logger != null && _logData != null;

        #region Instance Methods

        public void LogError(string message)
        {
            this.LogMessage(Level.Error, message);
        }

        /// <summary>
        /// A call with exactly two strings binds to this overload rather than the params one, so
        /// the second string becomes a tenant prefix instead of a format argument.
        /// </summary>
        public void LogError(string message, string tenant)
        {
            message = AddTenantToMessage(message, tenant);

            this.LogError(message);
        }

        public void LogError(string messageFormat, params object[] objects)
        {
            this.LogMessage(Level.Error, messageFormat, objects);
        }

        public void LogWarn(string message)
        {
            this.LogMessage(Level.Warn, message);
        }

        public void LogWarn(string messageFormat, params object[] objects)
        {
            this.LogMessage(Level.Warn, messageFormat, objects);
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

        public void LogInfo(string messageFormat, params object[] objects)
        {
            this.LogMessage(Level.Info, messageFormat, objects);
        }

        public void LogVerbose(string message)
        {
            this.LogMessage(Level.Verbose, message);
        }

        public void LogVerbose(string messageFormat, params object[] objects)
        {
            this.LogMessage(Level.Verbose, messageFormat, objects);
        }

        public void LogDebug(string message)
        {
            this.LogMessage(Level.Debug, message);
        }

        public void LogDebug(string format, params object[] args)
        {
            this.LogMessage(Level.Debug, format, args);
        }

        #endregion

        private static string AddTenantToMessage(string message, string tenant)
        {
            // For tenant "t1" and message "done" this yields "[t1] : done"; a null tenant gives
            // "[] : done".
            return "[" + tenant + "] : " + message;
        }

        #region Log

        private void LogMessage(Level level, string message)
        {
            if (!Valid)
            {
                return;
            }

            // The same LogData instance is reused, so its level and message are overwritten on
            // every call before being rendered.
            _logData.Level = level;
            _logData.Message = string.IsNullOrEmpty(message) ? "" : message;

            this.WriteToLogger(level, _logData.ToString());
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
                    throw new ArgumentException("Argument cannot be null or empty", "messageFormat");
                }

                _logData.Level = level;
                // A format with more placeholders than arguments throws FormatException. The catch
                // below swallows it, so that message is lost.
                _logData.Message = string.Format(messageFormat, objects);

                this.WriteToLogger(level, _logData.ToString());
            }
            catch (Exception)
            {
            }
        }

        private void WriteToLogger(Level level, string message)
        {
            switch (level)
            {
                case Level.Error:
                    _logger.LogError(message);
                    break;

                case Level.Warn:
                    _logger.LogWarn(message);
                    break;

                case Level.Info:
                    _logger.LogInfo(message);
                    break;

                case Level.Verbose:
                // Debug has no ILogger method of its own and is written at verbose level, while
                // LogData still renders it with the 'I' tag.
                case Level.Debug:
                    _logger.LogVerbose(message);
                    break;
            }
        }

        #endregion
    }
}
