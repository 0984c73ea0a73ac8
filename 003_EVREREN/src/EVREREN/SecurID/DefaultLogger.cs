using System.IO;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Threading;

namespace EVREREN.SecurID
{
    /// <summary>
    /// Every level is appended to the same file with no level prefix. The named system mutex
    /// serialises writes across threads and across processes that use the same name.
    /// </summary>
    public class DefaultLogger : ILogger
    {
        private static readonly string _mutexName = "D95E6036-1C76-49DF-BEC7-7FC8DA7E898D";
        /// <summary>
        /// Created when the type loads, without initial ownership. Each write waits on it with no
        /// timeout.
        /// </summary>
        private static readonly Mutex _mutex = new Mutex(false, _mutexName);

        private readonly string _filePath;

        public DefaultLogger(string filePath)
        {
            _filePath = filePath;
        }

        /// <summary>
        /// Write failures are swallowed so logging never throws, and the finally block releases the
        /// mutex even then. The other three levels follow the same pattern.
        /// </summary>
        public void LogError(string message)
        {
            _mutex.WaitOne();
            try
            {
                File.AppendAllText(_filePath, message + System.Environment.NewLine);
            }
            catch
            {
                //Intentionally ignoring exception (just prevents a null-pointer exception when the file can't be written to. Primary use cases of file not found and no write access.);
            }
            finally
            {
                _mutex.ReleaseMutex();
            }
        }

        public void LogWarn(string message)
        {
            _mutex.WaitOne();
            try
            {
                File.AppendAllText(_filePath, message + System.Environment.NewLine);
            }
            catch
            {
                //Intentionally ignoring exception (just prevents a null-pointer exception when the file can't be written to. Primary use cases of file not found and no write access.);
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
                File.AppendAllText(_filePath, message + System.Environment.NewLine);
            }
            catch
            {
                //Intentionally ignoring exception (just prevents a null-pointer exception when the file can't be written to. Primary use cases of file not found and no write access.);
            }
            finally
            {
                _mutex.ReleaseMutex();
            }
        }

        public void LogVerbose(string message)
        {
            _mutex.WaitOne();
            try
            {
                File.AppendAllText(_filePath, message + System.Environment.NewLine);
            }
            catch
            {
                //Intentionally ignoring exception (just prevents a null-pointer exception when the file can't be written to. Primary use cases of file not found and no write access.);
            }
            finally
            {
                _mutex.ReleaseMutex();
            }
        }
    }
}
