/*
 * Hands out loggers for the app process or for the SDK process log.
 */
namespace PrivoDor.Logging
{
    public interface IPrivoDorLoggerFactory
    {
        IPrivoDorLogger GetLogger();
        IPrivoDorLogger GetLoggerForSdkProcess();
    }
}
