/*
 * Starts the WPF app under MvvmCross and keeps one running instance. A second launch forwards its
 * accepted command-line arguments over a named pipe to the first instance, brings that window
 * forward and exits. A first launch that still has .NET diagnostics enabled restarts itself with
 * them turned off. The instance that stays registers background tasks, loads group-policy settings
 * into the shared SingletonGPOSettingData instance, watches those registry values through WMI and
 * refreshes factor policies at startup and then daily. Session unlocks and registry changes reload
 * the settings and publish messenger messages so listeners re-read them.
 */
using Microsoft.Toolkit.Uwp.Notifications;
using MvvmCross;
using MvvmCross.Core;
using MvvmCross.Platforms.Wpf.Views;
using MvvmCross.Plugin.Messenger;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PrivoDor.Core;
using PrivoDor.Core.Events;
using PrivoDor.Core.Services;
using PrivoDor.Core.Singleton_Instances;
using PrivoDor.Logging;
using PrivoDor.Policies;
using System;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.Win32;
using Windows.ApplicationModel.Background;
using System.IO.Pipes;
using System.IO;
using static System.Environment;

namespace PrivoDor
{
    /// <summary>
    /// Interaction logic for MvxApplication Handler
    /// </summary>
    public partial class App : MvxApplication
    {
        /// <summary>
        /// Read only in OnStartup: the first non-toast startup forces the factor-policy update and
        /// sets this flag, so any later call passes false instead.
        /// </summary>
        bool isAppLaunched = false;
        [DllImport("user32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        private IClientUserService _clientUserService;
        /// <summary>
        /// Name of the mutex whose ownership marks the running instance; every launch must use the
        /// same string, or the single-instance check in the constructor never finds the other
        /// process.
        /// </summary>
        readonly string _appSingletonGuid = @"C5723B43-2B9C-5837-87A2-17C20342CFBF";
        IPrivoDorLogger _logger = new PrivoDorLoggerFactory().GetLogger();
        /// <summary>
        /// Set only in the process that keeps running, so the owned mutex stays referenced for the
        /// app's lifetime and later launches see isnewInstance as false.
        /// </summary>
        private Mutex _appSingletonMutex;
        /// <summary>
        /// Startup arguments joined without separators in OnStartup, then handed to MvvmCross as
        /// the start hint by GetAppStartHint and returned by getHint.
        /// </summary>
        private string args;
        public readonly DispatcherTimer dispatcherTimer;
        private readonly TimeSpan RefreshPoliyTimerTimeSpan = TimeSpan.FromHours(24);
        /// <summary>
        /// TimeTrigger takes its interval in minutes, so 1440 makes the timer background task
        /// eligible to run about once a day.
        /// </summary>
        private const uint BackgroundTaskTimerIntervalInMinutes = 24 * 60;  // 24*60(24 hours in a day and 60 minutes in an hour)
        /// <summary>
        /// Construction ends early in two cases, a second instance and a diagnostics relaunch, and
        /// both call Shutdown and return before any policy loading, watcher or timer setup runs.
        /// </summary>
        public App()
        {
            using (var ctx = new PrivoDorLogContext(_logger, GetType()))
            {
                //Logic to run single instance Logic!
                var appSingletonMutex = new Mutex(true, _appSingletonGuid, out bool isnewInstance);
                // False means another process already owns the named mutex, so this process only
                // hands over its arguments and leaves.
                if (!isnewInstance)
                {
                    // Element 0 is the executable path, which is forwarded only if it happens to
                    // pass the same checks as the real arguments.
                    var arguments = GetCommandLineArgs();
                    foreach (var arg in arguments)
                    {
                        if (ValidatedCommandlineArguments(arg))
                        {
                            try
                            {
                                // Each accepted argument goes to the running instance as its own
                                // message; a failed send is caught and the loop moves on to the
                                // next one.
                                SingleInstanceNamedPipe<string>.Send(SingleInstanceNamedPipe<string>.NameTypes.PipeType1, arg);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }

                    var currentProcess = Process.GetCurrentProcess();

                    // The running instance is taken to be the first other process with the same
                    // process name.
                    var processToRestore = Process.GetProcessesByName(currentProcess.ProcessName).First(p => p.Id != currentProcess.Id);

                    SetForegroundWindow(processToRestore.MainWindowHandle);
                    // Command value 9 restores the window if it is minimized and shows it.
                    ShowWindowAsync(processToRestore.MainWindowHandle, 9);

                    // Returning right after Shutdown keeps this short-lived process from
                    // registering tasks, watchers or timers.
                    Shutdown();
                    return;
                }
                else
                {
                    // Null (unset) and "1" both mean diagnostics are on and lead to the relaunch
                    // below; any other value lets this process continue.
                    var diagState = System.Environment.GetEnvironmentVariable("DOTNET_EnableDiagnostics");
                    //Relaunch this applicationwith DOTNET_EnableDiagnostics disabled
                    if (diagState == null || diagState == "1")
                    {
                        // Releases this process's handle before the child starts, so the child
                        // creates the mutex as new and does not treat itself as a second instance.
                        appSingletonMutex.Dispose();
                        var exeProcess = Process.GetCurrentProcess().MainModule.FileName;
                        ProcessStartInfo processStartInfo = new()
                        {
                            FileName = exeProcess
                        };
                        // The start info's environment is copied from this process, so the key is
                        // absent when diagState is null (Add works) and present when it is "1"
                        // (Add would throw, so the indexer overwrites it).
                        if (diagState is null)
                        {
                            processStartInfo.EnvironmentVariables.Add("DOTNET_EnableDiagnostics", "0");
                        }
                        else
                        {
                            processStartInfo.EnvironmentVariables["DOTNET_EnableDiagnostics"] = "0";
                        }

                        // Only arguments that pass validation are passed to the relaunched child;
                        // everything else is dropped.
                        foreach (var arg in System.Environment.GetCommandLineArgs())
                        {
                            if (ValidatedCommandlineArguments(arg))
                            {
                                processStartInfo.ArgumentList.Add(arg);
                            }
                        }
                        // Disposing the Process object only frees this process's handle to the
                        // child; the child keeps running and becomes the real instance.
                        var app = Process.Start(processStartInfo);
                        app?.Dispose();
                        Shutdown();
                        return;
                    }
                    // Reached only when no relaunch is needed, so this process keeps the mutex it
                    // owns.
                    _appSingletonMutex = appSingletonMutex;
                }

                var version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
                if (!string.IsNullOrEmpty(version))
                {
                    ctx.LogInfo("Version: " + version);
                }
                // Runs before the settings read and the watcher setup; it does its own exception
                // handling, so a registration failure does not stop construction.
                RegisterBackgroundTasks();
                // Settings are read off the UI thread and ReadGPOConfigurations starts more tasks
                // itself, so construction does not wait for any setting to be loaded.
                _ = Task.Run(async () =>
                {
                    ReadGPOConfigurations();
                });

                // Start monitoring for configuration changes
                StartMonitoringConfigurationChanges();

                //subscribe to the SessionSwitch event to handle user logins
                Microsoft.Win32.SystemEvents.SessionSwitch += new Microsoft.Win32.SessionSwitchEventHandler(SystemEvents_SessionSwitch);

                //To refresh the Policy on every Restart
                dispatcherTimer = new DispatcherTimer();
                // A DispatcherTimer first ticks one full interval after Start, so the first
                // refresh from this timer comes 24 hours after launch; the startup refresh is
                // triggered from OnStartup instead.
                dispatcherTimer.Interval = RefreshPoliyTimerTimeSpan; // Set the interval to 24 hour

                dispatcherTimer.Tick += OnRefreshPolicyTimerTick;
                dispatcherTimer.Start();

            }
        }

        /// <summary>
        /// Validating the arguments to avoid remote code execution
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        private bool ValidatedCommandlineArguments(string arg)
        {
            // Accepts three kinds of argument and rejects all others. First, any text containing
            // the token file extension, as long as Path.Combine on it does not throw. Second, an
            // argument with one of the two app scheme prefixes whose JSON payload or URI form is
            // valid. Third, any argument containing "ToastActivated". For example, "C:\x\a.sdtid"
            // returns true, while an unknown "--flag" falls through every branch and returns
            // false.
            using var ctx = new PrivoDorLogContext(_logger, GetType());
            bool isValidated = false;
            // Contains rather than an extension check, so the extension may appear anywhere in the
            // argument.
            if (arg.Contains(".sdtid"))
            {
                try
                {
                    Path.Combine(arg);
                    isValidated = true;
                }
                catch (Exception ex)
                {
                    ctx.LogError("Exception " + ex.StackTrace);
                }
            }
            else if (arg.StartsWith("securidauthenticator") || arg.StartsWith("rsaauthenticator"))
            {
                try
                {
                    if (arg.Contains("://json"))
                    {
                        try
                        {
                            // Only the text between the first and second '?' is decoded. A missing
                            // '?', invalid base64 or JSON that is not an object throws here, is
                            // logged, and leaves the result false.
                            byte[] data = Convert.FromBase64String(arg.Split('?')[1]);
                            JObject jo = JObject.Parse(Encoding.UTF8.GetString(data));
                            isValidated = true;
                        }
                        catch (Exception ex)
                        {
                            ctx.LogError(ex.StackTrace);
                        }
                    }
                    else if (arg.Contains("://ctkip") || arg.Contains("://ctf"))
                    {
                        // Covers the other two payload types, which must form a well-formed
                        // absolute URI; a scheme argument matching none of the three markers stays
                        // false.
                        isValidated = Uri.IsWellFormedUriString(arg, UriKind.Absolute);

                    }
                }
                catch (Exception ex)
                {
                    ctx.LogError("Exception " + ex.StackTrace);
                }
            }
            else if (arg.Contains("ToastActivated"))
            {
                // Toast-launch arguments are accepted without further checks.
                isValidated = true;
            }
            return isValidated;
        }


        //occurs when session is switched
        private void SystemEvents_SessionSwitch(object sender, Microsoft.Win32.SessionSwitchEventArgs e)
        {
            // Only an unlock does anything. Settings are reloaded synchronously, and
            // GPOConfigurationChangedMessage is published, before LoadingAuthCompletedMessage goes
            // out, so its handlers see current settings.
            switch (e.Reason)
            {
                case SessionSwitchReason.SessionUnlock:
                    ReadandupdateGPoConfigValuesInTheApplication();
                    var messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
                    var returnsoftwaretokenmsg = new LoadingAuthCompletedMessage(this);
                    messenger.Publish(returnsoftwaretokenmsg);
                    break;
            }
        }

        /// <summary>
        /// Timer handler on the UI thread; passing false asks for a non-forced update, unlike the
        /// forced one on first startup.
        /// </summary>
        private async void OnRefreshPolicyTimerTick(object sender, EventArgs e)
        {
            await UpdateFactorPoliciesAsync(false);
        }
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // Removing a new delegate instance works because delegates with the same target and
            // method compare equal, so it detaches the handler added in the constructor.
            Microsoft.Win32.SystemEvents.SessionSwitch -= new Microsoft.Win32.SessionSwitchEventHandler(SystemEvents_SessionSwitch);
        }
        /// <summary>
        /// The read must finish before the publish, which is why the synchronous reader is used
        /// here rather than ReadGPOConfigurations.
        /// </summary>
        private void ReadandupdateGPoConfigValuesInTheApplication()
        {
            var messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            ReadGPOConfigurationssynchronously();
            //Publish the GPO configuration changed
            var configurationChangeMessage = new GPOConfigurationChangedMessage(this);
            messenger.Publish(configurationChangeMessage);
        }
        /// <summary>
        /// The exclude-DST policy is read first and on this thread, because the second settings
        /// object is built from it. The other nine values are then fetched in separate thread-pool
        /// tasks with no ordering between them. Each task writes a different property on the shared
        /// singleton. The method returns before those tasks finish.
        /// </summary>
        public void ReadGPOConfigurations()
        {
            //Get GPO configuration along with Factory policies for Software-token
            var stSettings = new SoftwareTokenSettings();
            SingletonGPOSettingData.Instance.IsExcludeDSTSettingsPolicy = stSettings.GetExcludeDSTSettingsPolicy();
            stSettings = null;
            // The first settings object is used only for the exclude-DST read; every later getter
            // goes through this one.
            var stSettings1 = new SoftwareTokenSettings(SingletonGPOSettingData.Instance.IsExcludeDSTSettingsPolicy);
            _ = Task.Run(async () =>
            {
                SingletonGPOSettingData.Instance.CtKipURL = stSettings1.GetCtKipURL();
            });
            _ = Task.Run(async () =>
            {
                SingletonGPOSettingData.Instance.IsUserSIDAsActivationCodeEnabled = stSettings1.IsUserSIDAsActivationCodeEnabled();
            });
            _ = Task.Run(async () =>
            {
                SingletonGPOSettingData.Instance.GetConfiguredDaysToShowExpiredNotificationForSC = stSettings1.GetConfiguredDaysToShowExpiredNotificationForSC();
            });
            _ = Task.Run(async () =>
            {
                SingletonGPOSettingData.Instance.IsAllowOnlyOneSoftwareCredentialGPOEnabled = stSettings1.IsAllowOnlyOneSoftwareCredentialGPOEnabled();
            });
            _ = Task.Run(async () =>
            {
                SingletonGPOSettingData.Instance.IsDisableDeleteTokensEnabled = stSettings1.IsDisableDeleteTokensEnabled();
            });
            _ = Task.Run(async () =>
            {
                SingletonGPOSettingData.Instance.IsDisableDevicePasswordSettingsEnabled = stSettings1.IsDisableDevicePasswordSettingsEnabled();
            });
            _ = Task.Run(async () =>
            {
                SingletonGPOSettingData.Instance.IsSoftwareCredentialChangeFriendlyName = stSettings1.IsSoftwareCredentialChangeFriendlyName();
            });
            _ = Task.Run(async () =>
            {
                SingletonGPOSettingData.Instance.IsSoftwareCredentialExpirationNotificationEnabled = stSettings1.IsSoftwareCredentialExpirationNotificationEnabled();
            });
            _ = Task.Run(async () =>
            {
                SingletonGPOSettingData.Instance.RenewalURL = stSettings1.GetSoftwareCredentialRenewalURL();
            });

        }
        protected override void RegisterSetup()
        {
            // Tells MvvmCross to use the Setup class to configure plugins, the core app and
            // logging.
            this.RegisterSetupType<Setup>();
        }

        /// <summary>
        /// Joins the arguments with no separator, so ["a", "b"] becomes "ab" in the args field used
        /// as the start hint.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            using (var ctx = new PrivoDorLogContext(_logger, GetType()))
            {
                args = string.Concat(e.Args);
                base.OnStartup(e);
                // Checked before the handler is attached and captured by it; it is cleared after
                // the first activation, so only the toast that launched the process can make it
                // shut down.
                var toastActivated = ToastNotificationManagerCompat.WasCurrentProcessToastActivated();
                // The handler runs on a notification thread. Window and shutdown work is
                // marshalled to the dispatcher, while Continue and the challenge actions (Approve,
                // Deny and the Prompt ones) are processed on the calling thread after that.
                ToastNotificationManagerCompat.OnActivated += toastArgs =>
                {
                    // This local args holds the toast payload and hides the field of the same name
                    // inside the handler.
                    var args = JsonConvert.DeserializeObject<NotificationActionArgs>(toastArgs.Argument);
                    var currentProcess = Process.GetCurrentProcess();
                    // Invoke blocks the notification thread until this UI work finishes, so the
                    // processing after it always runs second.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // Continue, Success and both Prompt actions restore the main window;
                        // Approve and Deny leave it as it is.
                        if (args.Action is ToastAction.Continue or ToastAction.Success or ToastAction.PromptApprove or ToastAction.PromptBiometric)
                        {
                            ShowWindowAsync(currentProcess.MainWindowHandle, 9);
                        }

                        // These actions are processed on the UI thread. Success appears in both
                        // lists above, so it restores the window and is processed here, but not
                        // below.
                        if (args.Action == ToastAction.Exit || args.Action == ToastAction.Done || args.Action == ToastAction.Success)
                        {
                            Mvx.IoCProvider.Resolve<INotificationService>()
                                .ProcessToastActivation(toastArgs.Argument);
                        }

                        // Exit or Done closes the app only when the process was started by the
                        // toast, so a toast clicked while the app was already open does not close
                        // it.
                        if (toastActivated)
                        {
                            if (args.Action == ToastAction.Exit || args.Action == ToastAction.Done)
                            {
                                Shutdown();
                            }
                        }
                        toastActivated = false;
                    });

                    // These actions are processed on the notification thread after the dispatcher
                    // work. Continue and the Prompt actions both restore the window above and get
                    // processed here.
                    if (args.Action is ToastAction.Continue or ToastAction.Approve or ToastAction.Deny or ToastAction.PromptApprove or ToastAction.PromptBiometric)
                    {
                        Mvx.IoCProvider.Resolve<INotificationService>().ProcessToastActivation(toastArgs.Argument);
                    }
                };
                // A toast launch skips the startup factor-policy update. Otherwise the first call
                // forces it and any later call does not.
                if (!toastActivated)
                {
                    if (!isAppLaunched)
                    {
                        _ = Task.Run(async () => {
                            await UpdateFactorPoliciesOnStartupAsync(true);
                        });
                        isAppLaunched = true;
                    }
                    else
                    {
                        _ = Task.Run(async () => {
                            await UpdateFactorPoliciesOnStartupAsync(false);
                        });
                    }
                }

                // Add handler for handling all unhandled exceptions.
                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            }
            
            
        }
        /// <summary>
        /// Only logs the stack trace; it does not mark the exception handled, and the runtime
        /// carries on with its normal handling.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            using var ctx = new PrivoDorLogContext(_logger, GetType());
            Exception exceptionObject = e.ExceptionObject as Exception;
            ctx.LogError($"Exception Occured: {exceptionObject.StackTrace}.");
        }
        /// <summary>
        /// Publishes PinManagementMessage only when the first window in the app's window list is
        /// minimized at the moment the app loses focus.
        /// </summary>
        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            // UI thread
            if (Application.Current.Windows[0].WindowState == WindowState.Minimized)
            {
                var messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
                var returnsoftwaretokenmsg = new PinManagementMessage(this);
                messenger.Publish(returnsoftwaretokenmsg);
            }
        }
        /// <summary>
        /// A new ClientUserService is created for every update and kept in the field until the next
        /// call replaces it.
        /// </summary>
        private async Task UpdateFactorPoliciesAsync(bool force)
        {
            _clientUserService = new ClientUserService();
            await _clientUserService.UpdateFactorPoliciesAsync(force);
        }
        /// <summary>
        /// Registers a push-notification task with no condition and a daily timer task that needs
        /// internet access. Any exception from registration is caught so startup continues.
        /// </summary>
        void RegisterBackgroundTasks()
        {
            try
            {
                // Notification Handler BackgroundTask
                RegisterBackgroundTask("RawNotificationBackgroundTask",
                    "BackgroundTasks.RawNotificationBackgroundTask",
                    new PushNotificationTrigger(), null);
                RegisterBackgroundTask("TimerBackgroundTask",
                    "BackgroundTasks.TimerBackgroundTask",
                    new TimeTrigger(BackgroundTaskTimerIntervalInMinutes, false), new SystemCondition(SystemConditionType.InternetAvailable));
                foreach (var task in BackgroundTaskRegistration.AllTasks)
                {
                    _ = task.Key;
                    _ = task.Value.Name;
                }
            }
            catch (Exception _)
            {
            }
        }
        /// <summary>
        /// Registration is skipped when a task with the same name already exists, so calling this
        /// on every launch creates no duplicates.
        /// </summary>
        private void RegisterBackgroundTask(string taskName, string taskEntryPoint,
            IBackgroundTrigger backgroundTrigger, IBackgroundCondition backgroundCondition)
        {
            // A name match is enough to skip, so a changed trigger or condition is not applied to
            // a task that is already registered under that name.
            if (BackgroundTaskRegistration.AllTasks.Any(i => i.Value.Name.Equals(taskName)))
                return;
            var builder = new BackgroundTaskBuilder
            {
                Name = taskName,
                TaskEntryPoint = taskEntryPoint
            };
            builder.SetTrigger(backgroundTrigger);
            if (backgroundCondition != null)
                builder.AddCondition(backgroundCondition);

            builder.Register();
        }

        /// <summary>
        /// Ignores the hint it is given and passes the startup arguments saved in OnStartup
        /// instead.
        /// </summary>
        protected override object GetAppStartHint(object hint = null)
        {
            return base.GetAppStartHint(args);
        }

        /// <summary>
        /// Listens for changes to twelve named values under one HKEY_LOCAL_MACHINE policy key. The
        /// doubled backslashes are WQL escapes for single ones in the key path. If the query or the
        /// start fails, the exception is caught and no watcher runs.
        /// </summary>
        private void StartMonitoringConfigurationChanges()
        {
            try
            {
                // Query to listen for changes of the software token policies under the key RegistryConfig reads
                var query = new WqlEventQuery(@"SELECT * FROM RegistryValueChangeEvent WHERE Hive = 'HKEY_LOCAL_MACHINE'" +
                                              @"AND ((KeyPath = 'SOFTWARE\\Policies\\SecurID\\SecurID Authenticator\\Software Token Settings' AND ValueName = 'CTKIPURL')" +
                                              @"OR   (KeyPath = 'SOFTWARE\\Policies\\SecurID\\SecurID Authenticator\\Software Token Settings' AND ValueName = 'IsCTKIPURLConfigured')" +
                                              @"OR   (KeyPath = 'SOFTWARE\\Policies\\SecurID\\SecurID Authenticator\\Software Token Settings' AND ValueName = 'ActivationCode')" +
                                              @"OR   (KeyPath = 'SOFTWARE\\Policies\\SecurID\\SecurID Authenticator\\Software Token Settings' AND ValueName = 'DisableDeleteToken')" +
                                              @"OR   (KeyPath = 'SOFTWARE\\Policies\\SecurID\\SecurID Authenticator\\Software Token Settings' AND ValueName = 'OnlyOneToken')" +
                                              @"OR   (KeyPath = 'SOFTWARE\\Policies\\SecurID\\SecurID Authenticator\\Software Token Settings' AND ValueName = 'DisableChangeTokenName')" +
                                              @"OR   (KeyPath = 'SOFTWARE\\Policies\\SecurID\\SecurID Authenticator\\Software Token Settings' AND ValueName = 'DisableSetDevicePassword')" +
                                              @"OR   (KeyPath = 'SOFTWARE\\Policies\\SecurID\\SecurID Authenticator\\Software Token Settings' AND ValueName = 'IsTokenExpirationNotification')" +
                                              @"OR   (KeyPath = 'SOFTWARE\\Policies\\SecurID\\SecurID Authenticator\\Software Token Settings' AND ValueName = 'TokenExpirationNotification')" +
                                              @"OR   (KeyPath = 'SOFTWARE\\Policies\\SecurID\\SecurID Authenticator\\Software Token Settings' AND ValueName = 'IsTokenRenewalURLConfigured')" +
                                              @"OR   (KeyPath = 'SOFTWARE\\Policies\\SecurID\\SecurID Authenticator\\Software Token Settings' AND ValueName = 'ExcludeDSTSettings')" +
                                              @"OR   (KeyPath = 'SOFTWARE\\Policies\\SecurID\\SecurID Authenticator\\Software Token Settings' AND ValueName = 'TokenRenewalURL'))");

                // Kept in a field so RestartMonitoringConfigurationChanges can detach and stop it.
                _configurationChangeEventWatcher = new ManagementEventWatcher(query);
                _configurationChangeEventWatcher.EventArrived += HandleConfigurationChangeEvent;
                _configurationChangeEventWatcher.Start();

            }
            catch (Exception)
            {
            }
        }

        private ManagementEventWatcher _configurationChangeEventWatcher;

        /// <summary>
        /// Runs on a WMI event thread. Settings are reloaded and published synchronously before the
        /// watcher is replaced.
        /// </summary>
        private void HandleConfigurationChangeEvent(object sender, EventArrivedEventArgs e)
        {
            // Update the UI or perform any necessary actions
            ReadandupdateGPoConfigValuesInTheApplication();

            // Restart monitoring configuration changes
            RestartMonitoringConfigurationChanges();
        }

        /// <summary>
        /// The handler is detached before Stop so the old watcher raises no more events. Then a new
        /// watcher replaces it in the field.
        /// </summary>
        private void RestartMonitoringConfigurationChanges()
        {
            // Unregister the event handler and stop monitoring
            _configurationChangeEventWatcher.EventArrived -= HandleConfigurationChangeEvent;
            _configurationChangeEventWatcher.Stop();

            // Start monitoring for configuration changes again
            StartMonitoringConfigurationChanges();
        }
        /// <summary>
        /// Same reads as ReadGPOConfigurations, done one after another on the calling thread, so
        /// every value is set when this returns.
        /// </summary>
        public void ReadGPOConfigurationssynchronously()
        {
            //Get GPO configuration along with Factory policies for Software-token
            var stSettings = new SoftwareTokenSettings();
            SingletonGPOSettingData.Instance.IsExcludeDSTSettingsPolicy = stSettings.GetExcludeDSTSettingsPolicy();
            stSettings = null;
            var stSettings1 = new SoftwareTokenSettings(SingletonGPOSettingData.Instance.IsExcludeDSTSettingsPolicy);

            SingletonGPOSettingData.Instance.CtKipURL = stSettings1.GetCtKipURL();
        
            SingletonGPOSettingData.Instance.IsUserSIDAsActivationCodeEnabled = stSettings1.IsUserSIDAsActivationCodeEnabled();
          
            SingletonGPOSettingData.Instance.GetConfiguredDaysToShowExpiredNotificationForSC = stSettings1.GetConfiguredDaysToShowExpiredNotificationForSC();
           
            SingletonGPOSettingData.Instance.IsAllowOnlyOneSoftwareCredentialGPOEnabled = stSettings1.IsAllowOnlyOneSoftwareCredentialGPOEnabled();
           
            SingletonGPOSettingData.Instance.IsDisableDeleteTokensEnabled = stSettings1.IsDisableDeleteTokensEnabled();
           
            SingletonGPOSettingData.Instance.IsDisableDevicePasswordSettingsEnabled = stSettings1.IsDisableDevicePasswordSettingsEnabled();
         
            SingletonGPOSettingData.Instance.IsSoftwareCredentialChangeFriendlyName = stSettings1.IsSoftwareCredentialChangeFriendlyName();
           
            SingletonGPOSettingData.Instance.IsSoftwareCredentialExpirationNotificationEnabled = stSettings1.IsSoftwareCredentialExpirationNotificationEnabled();
           
            SingletonGPOSettingData.Instance.RenewalURL = stSettings1.GetSoftwareCredentialRenewalURL();
            

        }

        public string getHint()
        {
            return args;
        }
        private void MvxApplication_Startup(object sender, StartupEventArgs e)
        {
            // Lowers the default animation frame rate to 10 for every Timeline that does not set
            // its own. OverrideMetadata may only be called once per type, so this must run once
            // per process.
            Timeline.DesiredFrameRateProperty.OverrideMetadata(
                    typeof(Timeline),
                    new FrameworkPropertyMetadata { DefaultValue = 10 });
        }
        private async Task UpdateFactorPoliciesOnStartupAsync(bool forceFactorPolicyUpdate)
        {
            // The flag is passed straight through: true forces the update on first launch.
            await UpdateFactorPoliciesAsync(forceFactorPolicyUpdate);
        }
    }
}
