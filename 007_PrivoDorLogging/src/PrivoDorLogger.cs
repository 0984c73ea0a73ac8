/*
 * Appends preformatted lines to one log file whose path is fixed when the instance is built;
 * PrivoDorLogConfig creates or rotates that file first. Every write holds a named system mutex, so
 * writers in all processes using that name take turns.
 */
using System;
using System.IO;
using System.Threading;
using System.Runtime.CompilerServices;

namespace PrivoDor.Logging
{
    public class PrivoDorLogger : IPrivoDorLogger
    {
        private readonly string _filePath;
        static readonly string _mutexName = "C0050F62-454F-497E-A933-4DBA2B783880";
        /// <summary>
        /// Not owned at creation; because it is named, processes on the machine share it.
        /// </summary>
        static readonly Mutex _mutex = new Mutex(false, _mutexName);
        /// <summary>
        /// Static, so each new instance replaces it, while each instance still writes to its own
        /// _filePath.
        /// </summary>
        private static PrivoDorLogConfig _oneClientLogConfig;

        public PrivoDorLogger(bool IsSdkProcess = false)
        {
            _oneClientLogConfig = new PrivoDorLogConfig(IsSdkProcess);
            _filePath = _oneClientLogConfig.CreateAppLogFile();            
        }

        public void LogDebug(string message)
        {
            // Waits with no timeout; the release in finally runs even when the append fails, and
            // append errors are dropped.
            _mutex.WaitOne();
            try
            {
                File.AppendAllText(_filePath, message + Environment.NewLine);
            }
            catch (Exception)
            {
                // ignored
            }
            finally
            {
                _mutex.ReleaseMutex();
            }
        }

        public void LogError(string message)
        {
            _mutex.WaitOne();
            try
            {
                File.AppendAllText(_filePath, message + Environment.NewLine);
            }
            catch (Exception)
            {
                // ignored
            }
            finally
            {
                _mutex.ReleaseMutex();
            }
        }

        public void LogInfo(string message)
        {
            _mutex.WaitOne();
            try
            {
                File.AppendAllText(_filePath, message + Environment.NewLine);
            }
            catch (Exception)
            {
                // ignored
            }
            finally
            {
                _mutex.ReleaseMutex();
            }
        }

        public void LogInfo(string message, string tenant)
        {
            _mutex.WaitOne();
            try
            {
                File.AppendAllText(_filePath, message + Environment.NewLine);
            }
            catch (Exception)
            {
                // ignored
            }
            finally
            {
                _mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Returns the path chosen at construction.
        /// </summary>
        public string GetLogFilePath() => this._filePath;
    }
}
