/*
 * Each GetLogger or GetLoggerForSdkProcess call builds a new logger, which redoes the folder, file
 * and rotation work.
 */
namespace PrivoDor.Logging
{
    public class PrivoDorLoggerFactory : IPrivoDorLoggerFactory
    {
        private static readonly IPrivoDorLogger defaultlogger = new PrivoDorLogger();

        /// <summary>
        /// Each read builds a new config, which also creates the folder and log file.
        /// </summary>
        public static string LogFolderPath { get { return new PrivoDorLogConfig().AppLocalLogFolderPath; } }

        public IPrivoDorLogger GetLogger()
        {
            IPrivoDorLogger logger = null;

            if (logger == null)
            {
                logger = new PrivoDorLogger();
            }

            return logger;
        }

        public IPrivoDorLogger GetLoggerForSdkProcess()
        {
            return new PrivoDorLogger(true);
        }
    }
}
