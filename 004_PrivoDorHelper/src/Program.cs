using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using EVREREN.SecurID;
using EVREREN.SecurID.Logging;
using EVREREN.SecurID.Pipes;


namespace PrivoDorHelper
{
    public enum HelperType
    {
        BackgroundTask = 0,
        FidoService = 1,
    }

    class Program
    {
        private const string BackgroundTaskHelper = "BackgroundTaskHelper";
        private const string FidoServiceHelper = "FidoServiceHelper";

        private const string LogFilename = "PrivoDorHelper.log";

        private const string FidoManagmentServiceRegKeyName = @"SOFTWARE\EVREREN\FIDO Management Service";
        private const string LogFileDirRegValueName = "LogFileDir";
        private const string EnableLoggingRegValueName = "EnableLogging";

        static HelperType HelperType { get; set; }

        static EVREREN.SecurID.ILogger Logger;
        static EVREREN.SecurID.ILoggerFactory LoggerFactory;

        static async Task Main(string[] args)
        {
            var logFilePath = GetLogFilePath();
            
            // Logger can be null if there was an error 
            if (logFilePath != null)
            {
                Logger = new DefaultLogger(logFilePath);
            }
            else
            {
                Logger = new EmptyLogger();
            }

            LoggerFactory = new LoggerFactory(() => { return Logger; });

            using (var log = new LogContext(Logger, typeof(Program), nameof(Main)))
            {
                try
                {
                    // Unless diagnostics are already disabled, relaunch this executable with diagnostics
                    // disabled and exit; the child process does the actual work.

                    string dotnetDebug = Environment.GetEnvironmentVariable("DOTNET_EnableDiagnostics");

                    // Only a missing variable or "1" causes a relaunch, so the child started with
                    // "0" does the work and does not relaunch again.
                    if (dotnetDebug == null || dotnetDebug == "1")
                    {
                        var exePath = Process.GetCurrentProcess().MainModule.FileName;

                        var processStartInfo = new ProcessStartInfo
                        {
                            FileName = exePath
                        };

                        foreach(var arg in args)
                        {
                            processStartInfo.ArgumentList.Add(arg);
                        }

                        // Add the environment variable to disable debugging in the child
                        if (dotnetDebug == null)
                        {
                            // Add throws if the key already exists, which is why the
                            // existing-value branch uses the indexer instead.
                            processStartInfo.EnvironmentVariables.Add("DOTNET_EnableDiagnostics", "0");
                        }
                        else
                        {
                            processStartInfo.EnvironmentVariables["DOTNET_EnableDiagnostics"] = "0";
                        }

                        var childProcess = Process.Start(processStartInfo);
                        // The parent does not wait for the child; disposing only releases the
                        // handle, and the child keeps running.
                        childProcess?.Dispose();
                        return;
                    }

                    // Two arguments are the FIDO service form (PID and pipe name); three are the
                    // background task form (helper name and two pipe handles).
                    if (args.Length != 2 && args.Length != 3)
                    {
                        var warningText = $"args must contain two or three values, but this was passed: {args}";
                        Console.WriteLine(warningText);
                        log.LogError(warningText);
                        return;
                    }

                    // Anything other than BackgroundTaskHelper in the first argument is treated as
                    // the FIDO service case.
                    HelperType = HelperType.FidoService;

                    if (string.Equals(args[0], BackgroundTaskHelper, StringComparison.OrdinalIgnoreCase))
                    {
                        var logText = "Helper type requested is BackgroundTaskHelper";
                        Console.WriteLine(logText);
                        log.LogInfo(logText);
                        HelperType = HelperType.BackgroundTask;
                    }
                    else
                    {
                        var logText = "Helper type requested is FidoServiceHelper, the default helper type.";
                        Console.WriteLine(logText);
                        log.LogInfo(logText);
                        HelperType = HelperType.FidoService;
                    }

                    switch (HelperType)
                    {
                        case HelperType.FidoService:
                            ProcessFidoHelperRequest(args);
                            break;

                        case HelperType.BackgroundTask:
                            await ProcessBackgroundTaskHelperRequest(args);
                            break;

                        default:
                            {
                                string warningText = "Unsupported HelperType";
                                Console.WriteLine(warningText);
                                log.LogError(warningText);
                                break;
                            }
                    }
                }
                catch (Exception ex)
                {
                    var exceptionText = $"Unexpected exception: {ex}";
                    Console.WriteLine(exceptionText);
                    log.LogError(exceptionText);
                }
            }
        }

        /// <summary>
        /// A Fido helper request is when the helper is called from the FIDO Mgmt Svc with the parent
        /// process ID and a pipe name. We initialize a service host on a named pipe so the service
        /// can connect to us to request services like to display notifications, and we quit when the
        /// parent terminates.
        /// Fido helper requests must be called by someone with Admin privileges.
        /// </summary>
        /// <param name="args"></param>
        static void ProcessFidoHelperRequest(string[] args)
        {
            using (var log = new LogContext(Logger, typeof(Program), nameof(ProcessFidoHelperRequest)))
            {
                try
                {
                    string logText;

                    if (!IsProcessElevated())
                    {
                        // The FIDO service path refuses to start without Administrator membership.
                        logText = $"{nameof(PrivoDorHelper) + ".exe"} must be run as administrator when used to process a Fido helper request.";
                        Console.WriteLine(logText);
                        log.LogError(logText);
                        return;
                    }

                    // arg[0] is the exe path

                    // arg[1] is the Parent process ID
                    var isNum = int.TryParse(args[0], out var parentPid);

                    if (isNum)
                    {
                        logText = $"Parent PID = {parentPid}";
                        Console.WriteLine(logText);
                        log.LogInfo(logText);

                        if (!IsProcessRunning(parentPid))
                        {
                            logText = "A process with the specified parent PID is not running.";
                            Console.WriteLine(logText);
                            log.LogError(logText);
                            return;
                        }
                    }
                    else
                    {
                        logText = "arg[1] does not appear to be a PID: " + args[0];
                        Console.WriteLine(logText);
                        log.LogError(logText);
                        return;
                    }

                    // arg[2] is the name of the service pipe
                    var pipeName = args[1];
                    logText = "pipeName = " + pipeName;
                    Console.WriteLine(logText);
                    log.LogInfo(logText);

                    // Create the ServiceHost first so when the parent process as to swtich to the NamedPipe
                    // the service is ready.
                    using (var serviceHost = new PipeServer(LoggerFactory, pipeName, PipeMessageDispatcher.DispatchMessage))
                    {
                        // Anonymous pipes are one way so we don't need one to check parent exiting.
                        string processWaitEvent = @"Global\" + pipeName;
                        // The global event name comes from the pipe name, so the parent can wait
                        // on the same name until the server is up.
                        var connectedEvent = new EventWaitHandle(false, EventResetMode.ManualReset, processWaitEvent);
                        // Set only after the PipeServer exists, so a parent woken by the event
                        // finds the pipe ready.
                        connectedEvent.Set();

                        // park myself here until parent exits
                        using (var parentProcess = Process.GetProcessById(parentPid))
                        {
                            // The pipe server stays up for the whole life of the parent process.
                            parentProcess.WaitForExit();

                            // Dispose of the next so we can terminate our process
                            connectedEvent.Dispose();
                            log.LogInfo("Parent process has terminated.");
                        }
                    }

                }
                catch (Exception ex)
                {
                    var exceptionText = $"Unexpected exception: {ex}";
                    Console.WriteLine(exceptionText);
                    log.LogError(exceptionText);
                }
            }
        }

        /// <summary>
        /// This is a Background Task Helper request, i.e. launched by the UWP app for 
        /// FIDO Android ON, to perform an operation using anonymous pipes for communication.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        static async Task ProcessBackgroundTaskHelperRequest(string[] args)
        {
            using (var logContext = new LogContext(Logger, typeof(Program), nameof(ProcessBackgroundTaskHelperRequest)))
            {
                try
                {
                    // The handles come as strings in args[1] and args[2]; args[0] was used only to
                    // pick this path.
                    string PipeToWriteMsgLength = args[1];
                    string PipeToReadMessageHandle = args[2];

                    using (PipeStream ReceivePipe = new AnonymousPipeClientStream(PipeDirection.In, PipeToWriteMsgLength))
                    {
                        using (PipeStream SendPipe = new AnonymousPipeClientStream(PipeDirection.Out, PipeToReadMessageHandle))
                        {
                            try
                            {
                                // Framing is a 4-byte length in machine byte order, then the UTF-8
                                // JSON body, used in both directions.
                                var requestMessageLengthBytes = new byte[4];
                                await ReceivePipe.ReadExactlyAsync(requestMessageLengthBytes);

                                var requestMessageLength = BitConverter.ToInt32(requestMessageLengthBytes);

                                var requestMessageBytes = new byte[requestMessageLength];
                                // A single ReadAsync can return fewer bytes than requested, so
                                // reads repeat until the whole message has arrived.
                                var totalBytesRead = 0;
                                while (totalBytesRead < requestMessageLength)
                                {
                                    var bytesRead = await ReceivePipe.ReadAsync(requestMessageBytes, totalBytesRead, requestMessageLength - totalBytesRead);
                                    if (bytesRead == 0)
                                    {
                                        break;
                                    }
                                    totalBytesRead += bytesRead;
                                }

                                var requestMessage = PipeMessage.Deserialize(requestMessageBytes);

                                var responseMessage = PipeRequestProcessor.ProcessRequest(requestMessage);

                                var responseMessageBytes = responseMessage.GetSerializedBytes();

                                var responseMessageLengthBytes = BitConverter.GetBytes(responseMessageBytes.Length);

                                SendPipe.Write(responseMessageLengthBytes);
                                // Each write drains before the next, so the reader gets the length
                                // before the body.
                                SendPipe.WaitForPipeDrain();
                                SendPipe.Write(responseMessageBytes);
                                SendPipe.WaitForPipeDrain();
                            }
                            catch (Exception ex)
                            {
                                string exceptionText = $"[CHILD] Exception occurred: {ex}";
                                Console.WriteLine(exceptionText);
                                logContext.LogError(exceptionText);
                            }
                        }
                    }

                }

                catch (Exception ex)
                {
                    string exceptionText = $"Unexpected exception: {ex}";
                    Console.WriteLine(exceptionText);
                    logContext.LogError(exceptionText);
                }
            }
        }

        static bool IsProcessElevated()
        {
            using (var identity = WindowsIdentity.GetCurrent())
            {
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        static bool IsProcessOwnedBySystem()
        {
            using (var identity = WindowsIdentity.GetCurrent())
            {
                return identity.IsSystem;
            }
        }

        static bool IsProcessRunning(int pid)
        {
            try
            {
                // GetProcessById throws when no process has that PID, and that exception is what
                // gives false.
                using (var process = Process.GetProcessById(pid)) { }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// This method create a log file path, or returns a null string if we are not logging
        /// For FIDOMgmtSvc invocations (i.e. when we are running as admin) we get the log dir from the
        /// registry.
        /// For Background Task invocations we use the subdirectory of the current app package
        /// </summary>
        static string GetLogFilePath()
        {
            // Null means no file logging; Main then falls back to EmptyLogger.
            string result = null;

            try
            {
                // Only the SYSTEM account reads settings from the registry; an elevated non-SYSTEM
                // process takes the other branches.
                if (IsProcessOwnedBySystem())
                {
                    using (var regKey = Registry.LocalMachine.OpenSubKey(FidoManagmentServiceRegKeyName))
                    {
                        if (regKey != null)
                        {
                            var loggingEnabledValue = regKey.GetValue(EnableLoggingRegValueName);

                            if (loggingEnabledValue != null)
                            {
                                // The cast throws if EnableLogging is not a DWORD, and the empty
                                // catch below turns that into no logging.
                                if ((int)loggingEnabledValue != 0)
                                {
                                    var logDirValue = regKey.GetValue(LogFileDirRegValueName);

                                    if (logDirValue != null)
                                    {
                                        result = Path.Combine((string)logDirValue, LogFilename);
                                    }
                                }
                            }

                        }
                    }

                }
                else if (EVREREN.SecurID.Utils.DesktopBridgeHelper.IsRunningAsStoreApp())
                {
                    result = Path.Combine(Windows.Storage.ApplicationData.Current.LocalFolder.Path, LogFilename);
                }
                else
                {
                    // exe installed, or in development, put log file in current dir
                    result = Path.Combine(Directory.GetCurrentDirectory(), LogFilename);
                }

            }
            catch (Exception) { }

            return result;
        }
    }
}
