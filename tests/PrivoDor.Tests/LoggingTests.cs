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

        [Fact]
        public void PlainMessageWithABraceIsWrittenAsItIs()
        {
            IPrivoDorLogger logger = new PrivoDorLoggerFactory().GetLogger();
            string line = "reply {\"id\": " + Guid.NewGuid() + "}";

            using (PrivoDorLogContext context = new PrivoDorLogContext(logger, typeof(LoggingTests)))
            {
                context.LogError(line);
            }

            Assert.Contains(line, File.ReadAllText(logger.GetLogFilePath()));
        }
    }
}
