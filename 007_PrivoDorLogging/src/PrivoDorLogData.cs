/*
 * Holds the fixed type and method names of one logging context, plus the level and message of the
 * line being written. ToString turns them into one log line with UTC time, process id, managed
 * thread id and the current transaction id.
 */
using System;

namespace PrivoDor.Logging
{
    internal class PrivoDorLogData
    {
        private readonly string _typeName;
        private readonly string _methodName;

        public Level Level { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// Both names are required; a null or empty one throws, including an explicitly passed null
        /// method name.
        /// </summary>
        public PrivoDorLogData(string typeName, string methodName)
        {
            if (string.IsNullOrEmpty(typeName))
            {
                throw new ArgumentException("Argument cannot be null or empty", nameof(typeName));
            }

            if (string.IsNullOrEmpty(methodName))
            {
                throw new ArgumentException("Argument cannot be null or empty", nameof(methodName));
            }

            this._typeName = typeName;
            this._methodName = methodName;
        }

        public override string ToString()
        {
            char level = 'I';

            switch (this.Level)
            {
                case Level.Error:
                    level = 'E';
                    break;

                case Level.Info:
                    level = 'I';
                    break;

                case Level.Debug:
                    level = 'D';
                    break;
            }

            var processId = Environment.ProcessId;
            var managedThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
            // Example: "2024-01-05 09:03:07.045 1234.5.2 [E] [Auth.Login] failed", where 2 is
            // the transaction id of PrivoDorLogContext.
            return $"{GetTimestamp()} {processId}.{managedThreadId}.{PrivoDorLogContext.TransactionId} [{level}] " +
                $"[{this._typeName}.{this._methodName}] {Message}";
        }

        private static string GetTimestamp()
        {
            var d = DateTime.UtcNow;

            // Zero-padded UTC time in yyyy-MM-dd HH:mm:ss.fff layout.
            return string.Format("{0:D4}-{1:D2}-{2:D2} {3:D2}:{4:D2}:{5:D2}.{6:D3}",
                d.Year, d.Month, d.Day,
                d.Hour, d.Minute, d.Second, d.Millisecond);
        }
    }
}
