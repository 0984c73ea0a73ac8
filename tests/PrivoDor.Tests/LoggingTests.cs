using System;
using System.IO;
using PrivoDor.Logging;
using Xunit;

namespace PrivoDor.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void LoggerFromTheFactoryWritesItsLineToTheLogFile()
        {
            IPrivoDorLogger logger = new PrivoDorLoggerFactory().GetLogger();
            string line = "log line " + Guid.NewGuid();

            logger.LogInfo(line);

            string path = logger.GetLogFilePath();
            Assert.StartsWith(PrivoDorLoggerFactory.LogFolderPath, path);
            Assert.Contains(line, File.ReadAllText(path));
        }
    }
}
