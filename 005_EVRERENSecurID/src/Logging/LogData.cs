/*
 * Carries the type, method, level and message for one log line. It renders them with a UTC
 * timestamp, process id and managed thread id, in the form "yyyy-MM-dd HH:mm:ss.fff pid.tid [L]
 * [Type.Method] message".
 */
using System;
using System.Threading;

namespace EVREREN.SecurID.Logging
{
    internal class LogData
    {
        private readonly string _typeName;
        private readonly string _methodName;

        #region Constructor

        public LogData(string typeName, string methodName)
        {
            if (string.IsNullOrEmpty(typeName))
            {
                throw new ArgumentException("Argument cannot be null or empty", "typeName");
            }

            if (string.IsNullOrEmpty(methodName))
            {
                throw new ArgumentException("Argument cannot be null or empty", "methodName");
            }

            _typeName = typeName;
            _methodName = methodName;
        }

        #endregion

        #region Public Properties

        public Level Level { get; set; }
        public string Message { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Only Error, Warn, Info and Verbose have a case, so Debug keeps the default 'I'. For a
        /// Warn message "x" from type "A.B" and method "Run", the tail is "[W] [A.B.Run] x".
        /// </summary>
        public override string ToString()
        {
            var cLevel = 'I';

            switch (Level)
            {
                case Level.Error:
                    cLevel = 'E';
                    break;
                case Level.Warn:
                    cLevel = 'W';
                    break;
                case Level.Info:
                    cLevel = 'I';
                    break;
                case Level.Verbose:
                    cLevel = 'V';
                    break;
            }

            var processId = Environment.ProcessId;
            var threadId = Thread.CurrentThread.ManagedThreadId;

            return $"{GetTimestamp()} {processId}.{threadId} [{cLevel}] [{_typeName}.{_methodName}] {Message}";
        }

        #endregion

        #region Static Methods

        private static string GetTimestamp()
        {
            // Uses UTC rather than local time. Milliseconds are padded to three digits, so 5 ms
            // prints as ".005".
            var now = DateTime.UtcNow;

            return $"{now.Year:D4}-{now.Month:D2}-{now.Day:D2} {now.Hour:D2}:{now.Minute:D2}:{now.Second:D2}.{now.Millisecond:D3}";
        }

        #endregion
    }
}
