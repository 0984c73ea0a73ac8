/*
 * Builds the app's services at startup, registers them as singletons in the MvvmCross IoC
 * container, and installs a custom start that opens MainNavigationViewModel.
 */
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

using PrivoDor.Core.Services;
using PrivoDor.Core.ViewModels;
using PrivoDor.Logging;

namespace PrivoDor.Core
{
    public class App : MvxApplication
    {
        public override void Initialize()
        {
            // Implement the Logger
            IPrivoDorLogger logger = new PrivoDorLoggerFactory().GetLoggerForSdkProcess();
            // The SDK-process logger is created first because its log file path is passed to the
            // SecurID and storage services.
            string logFilePath = logger.GetLogFilePath();

            // Initialize Services
            IMfaSecurIDService mfaSecurIDService = new MfaSecurIDService(logFilePath);
            var navigationService = Mvx.IoCProvider.Resolve<IMvxNavigationService>();
            IStorageService storageService = new StorageService(logFilePath);

            Mvx.IoCProvider.RegisterSingleton(mfaSecurIDService);
            Mvx.IoCProvider.RegisterSingleton(navigationService);
            Mvx.IoCProvider.RegisterSingleton(storageService);
            Mvx.IoCProvider.RegisterSingleton(logger);

            // Created after the other registrations and given its dependencies directly; the push
            // channel may be opened before this service is registered.
            INotificationService notificationService = new NotificationService(mfaSecurIDService, navigationService, logger);
            notificationService.OpenPushNotificationChannelIfNecessary();
            Mvx.IoCProvider.RegisterSingleton(notificationService);

            // AppStart passes the start hint to MainNavigationViewModel as a string.
            RegisterCustomAppStart<AppStart<MainNavigationViewModel>>();
        }
    }
}
