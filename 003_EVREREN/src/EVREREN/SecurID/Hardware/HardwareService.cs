using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using Convert = System.Convert;
using Microsoft.Win32;

using Windows.Devices.Enumeration;
using Windows.Devices.HumanInterfaceDevice;

using EVREREN.SecurID.Hardware.DS100;
using EVREREN.SecurID.Logging;

namespace EVREREN.SecurID.Hardware
{
    /// <summary>
    /// PrivoDor3.dll uses this to find out about authenticator devices and establish communication channels with them.
    /// </summary>
    internal class HardwareService : LoggableObject, IDisposable
    {
        internal event EventHandler<EventArgs> AuthDeviceChanged;

        private readonly object _lockObj = new object();
        private UsbMonitor _usbMonitor;

        // On Windows, this represents a named pipe exposed by the helper application
        // that hosting code of this library launches with administrator privileges when it needs
        // them. A fresh pipe name is assigned every time the helper is launched
        // successfully and the pipe name refers to the new instance of the helper.
        private string _privoDorHelperPipeName;
        private AuthDeviceInfo[] _authDevicesInfo = Array.Empty<AuthDeviceInfo>();

        protected const ushort FidoUsagePage = 0xF1D0;
        protected const ushort FidoUsageId = 0x0001;
        protected const ushort DS100Vid = 0x15E1;
        protected const ushort DS100Pid = 0x2019;
        private const string FidoManagementServiceRegKeyName = (@"SOFTWARE\EVREREN\FIDO Management Service");
        private const string AuthDevSimRegKeyName = (@"SOFTWARE\EVREREN\Auth Device Simulator");
        private const string PipeNameRegValueName = (@"PipeName");

        public HardwareService(ILoggerFactory loggerFactory, bool enableUsbMonitor) : base(loggerFactory)
        {
            using var logger = new LogContext(Logger, typeof(HardwareService));

            if (enableUsbMonitor)
            {
                StartAuthDeviceMonitor();
            }
        }


        /// <summary>
        /// Releases allocated resources.
        /// 
        /// Calls Dispose on AuthDevices.AuthDeviceMonitor.UsbMonitor.ManagementEventWatcher
        /// and deallocates the instance.
        /// </summary>
        public void Dispose()
        {
            StopAuthDeviceMonitor();
        }

        /// <summary>
        /// Obtains a collection of objects that describe authenticator devices that are
        /// available on the system right now.
        /// </summary>
        public AuthDeviceInfo[] GetAuthDevicesInfo()
        {
            using var logger = new LogContext(Logger, typeof(HardwareService));

            List<AuthDeviceInfo> authDevicesInfo = new List<AuthDeviceInfo>();

            // Blocks the caller until Windows finishes the enumeration. The selector matches every
            // HID device with the FIDO usage page and usage, whatever its vendor.
            var task = DeviceInformation.FindAllAsync(HidDevice.GetDeviceSelector(FidoUsagePage, FidoUsageId)).GetAwaiter();
            var fidoResults = task.GetResult();

            // Paths of devices matching the DS100 vendor and product IDs; any FIDO device whose Id
            // is among them is reported as DS100, every other one as a FIDO key.
            var dsResults = GetDS100AuthDevicesInfo().Select(x => x.DevicePath);

            foreach (var device in fidoResults)
            {
                var deviceType = dsResults.Contains(device.Id) ? AuthDeviceType.DS100AuthDevice : AuthDeviceType.FidoKeyAuthDevice;
                authDevicesInfo.Add(new AuthDeviceInfo { DevicePath = device.Id, DeviceType = deviceType });
            }

            // Simulated devices are appended only when the simulator pipe name is in the registry,
            // so the array can hold both real and simulated entries.
            if (TryReadAuthDevSimPipeNameFromRegistry(out string pipeName))
            {
                var fakeAuthDeviceCollectionProxy = new FakeAuthDeviceCollectionProxy(LoggerFactory, pipeName);
                AuthDeviceInfo[] fakeDeviceInfo = fakeAuthDeviceCollectionProxy.GetAuthDevicesInfo();
                authDevicesInfo.AddRange(fakeDeviceInfo);
            }


            return authDevicesInfo.ToArray();
        }

        /// <summary>
        /// Obtains a collection of objects that describe DS100 authenticator devices that are
        /// available on the system right now.
        /// </summary>
        public AuthDeviceInfo[] GetDS100AuthDevicesInfo()
        {
            using var logger = new LogContext(Logger, typeof(HardwareService));

            var task = DeviceInformation.FindAllAsync(HidDevice.GetDeviceSelector(FidoUsagePage, FidoUsageId, DS100Vid, DS100Pid)).GetAwaiter();
            var results = task.GetResult();

            List<AuthDeviceInfo> authDevicesInfo = new List<AuthDeviceInfo>();

            foreach (var device in results)
            {
                authDevicesInfo.Add(new AuthDeviceInfo { DevicePath = device.Id, DeviceType = AuthDeviceType.DS100AuthDevice });
            }

            if (TryReadAuthDevSimPipeNameFromRegistry(out string pipeName))
            {
                var fakeAuthDeviceCollectionProxy = new FakeAuthDeviceCollectionProxy(LoggerFactory, pipeName);
                // Only simulated DS100 entries are kept, which matches the vendor and product
                // filter used for real devices above.
                IEnumerable<AuthDeviceInfo> devices = fakeAuthDeviceCollectionProxy.GetAuthDevicesInfo().Where(x => x.DeviceType == AuthDeviceType.DS100AuthDevice);
                authDevicesInfo.AddRange(devices);
            }

            return authDevicesInfo.ToArray();
        }

        /// <summary>
        /// Obtains the product version of FIDO Management Service if it is installed.
        /// </summary>
        public bool TryGetFidoManagementServiceVersion(out string version)
        {
            try
            {
                var regKeyName = FidoManagementServiceRegKeyName;
                var regValName = "Version";

                using (var regKey = Registry.LocalMachine.OpenSubKey(regKeyName))
                {
                    if (regKey == null)
                    {
                        // The service is not installed
                        version = null;
                        return false;
                    }

                    var value = regKey.GetValue(regValName);

                    if (value == null)
                    {
                        // When the key exists but has no Version value, this fixed version string
                        // is reported and the method still returns true.
                        version = "1.0.0.173";
                        return true;
                    }

                    version = Convert.ToString(value);

                    return true;
                }
            }
            catch (Exception)
            {
                version = null;
                return false;
            }
        }

        /// <summary>
        /// Returns status indicating whether PrivoDor has access to the SecurID hardware.
        /// On Windows it indicates that the process of the library is elevated or that
        /// the elevated helper app is available.
        /// On Windows, because of the limited capabilities our authentication generic driver,
        /// this library needs to sometimes launch a separate app with elevated privileges
        /// so that its process gains and is able to communicate with authenticator devices.
        /// </summary>
        public HardwareAccessibility GetHardwareAccessibility()
        {
            using var logger = new LogContext(Logger, typeof(HardwareService));

            // A helper pipe name is set only after a launch succeeded, so from then on access is
            // reported as allowed without any further checks.
            if (_privoDorHelperPipeName != null)
            {
                logger.LogInfo(@"HardwareAccessibility is AccessAllowed because helper app named pipe exists");
                return HardwareAccessibility.AccessAllowed;
            }
            if (IsProcessElevated())
            {
                logger.LogInfo(@"HardwareAccessibility is AccessAllowed because process is elevated");
                return HardwareAccessibility.AccessAllowed;
            }
            if (FidoManagementServiceController.IsFidoManagementServiceRunning())
            {
                logger.LogInfo(@"FidoManagementService is running");
                // This call can start the helper as a side effect, so asking for the accessibility
                // state may launch a process.
                if (LaunchPrivoDorHelperFromFidoManagementService())
                {
                    logger.LogInfo(@"Helper app launched successfully. Access is allowed");
                    return HardwareAccessibility.AccessAllowed;
                }
                else
                {
                    logger.LogInfo("Helper app was not launched.");
                }
            }
            // AccessPossible means the user belongs to Administrators but the process is not
            // elevated, so a "runas" launch could succeed.
            return IsAdministrator() ? HardwareAccessibility.AccessPossible : HardwareAccessibility.AccessDenied;
        }

        /// <summary>
        /// Launches SecureOneClientHelper app that ought to gain elevated privileges
        /// (on Windows) when executing operations involving authenticator devices.
        /// </summary>
        public bool ObtainHardwareAccess()
        {
            if (_privoDorHelperPipeName != null || IsProcessElevated())
            {
                return true;
            }
            return LaunchPrivoDorHelper();
        }

        /// <summary>
        /// Returns an authenticator device object configured to be communicating
        /// through a particular channel.
        /// </summary>
        /// <param name="authDeviceInfo"></param>
        public IAuthDevice GetAuthDevice(AuthDeviceInfo authDeviceInfo)
        {
            using var logger = new LogContext(Logger, typeof(HardwareService));

            if (authDeviceInfo == null)
            {
                throw new ArgumentNullException(nameof(authDeviceInfo));
            }

            IAuthDevice authDevice;

            // Only an elevated process opens real devices directly. Otherwise every device is
            // reached through a proxy over a named pipe.
            if (IsProcessElevated())
            {
                // If it so happens that this is an "in proc" execution code, the code reads
                // fake device proxy configuration values.
                if (authDeviceInfo.IsFakeDevice)
                {
                    TryReadAuthDevSimPipeNameFromRegistry(out string fakeAuthDevicePipeServerName);

                    authDevice = authDeviceInfo.DeviceType == AuthDeviceType.DS100AuthDevice ?
                        new DS100AuthDeviceProxy(LoggerFactory, authDeviceInfo, fakeAuthDevicePipeServerName) :
                        new FidoKeyAuthDeviceProxy(LoggerFactory, authDeviceInfo, fakeAuthDevicePipeServerName);
                }
                else
                {
                    authDevice = authDeviceInfo.DeviceType == AuthDeviceType.DS100AuthDevice ?
                        new DS100AuthDeviceImpl(LoggerFactory, authDeviceInfo) :
                        new FidoKeyAuthDeviceImpl(LoggerFactory, authDeviceInfo);

                }
            }
            else
            {
                // The service is asked to start the helper at most once per pipe name; if that
                // fails, the proxies below receive a null pipe name.
                if (_privoDorHelperPipeName == null && FidoManagementServiceController.IsFidoManagementServiceRunning())
                {
                    LaunchPrivoDorHelperFromFidoManagementService();
                }

                if (authDeviceInfo.IsFakeDevice)
                {
                    // Without a helper pipe, simulated devices also get a null pipe name, even
                    // when the simulator name is in the registry.
                    string? fakeAuthDevicePipeServerName = null;
                    if (_privoDorHelperPipeName != null)
                    {
                        TryReadAuthDevSimPipeNameFromRegistry(out fakeAuthDevicePipeServerName);
                    }

                    authDevice = authDeviceInfo.DeviceType == AuthDeviceType.DS100AuthDevice ?
                        new DS100AuthDeviceProxy(LoggerFactory, authDeviceInfo, fakeAuthDevicePipeServerName) :
                        new FidoKeyAuthDeviceProxy(LoggerFactory, authDeviceInfo, fakeAuthDevicePipeServerName);
                }
                else
                {
                    authDevice = authDeviceInfo.DeviceType == AuthDeviceType.DS100AuthDevice ?
                        new DS100AuthDeviceProxy(LoggerFactory, authDeviceInfo, _privoDorHelperPipeName) :
                        new FidoKeyAuthDeviceProxy(LoggerFactory, authDeviceInfo, _privoDorHelperPipeName);
                }
            }

            return authDevice;
        }

        /// <summary>
        /// Enumerates all authenticators visible on the system currently and
        /// returns an array of objects that represent them.
        /// </summary>
        public IAuthDevice[] GetAuthDevices()
        {
            using var logger = new LogContext(Logger, typeof(HardwareService));

            AuthDeviceInfo[] authDevicesInfo = GetAuthDevicesInfo();

            // Read device simulator infos if necessary
            string fakeAuthDevicePipeServerName = null;
            if (authDevicesInfo.Any(x => x.IsFakeDevice))
            {
                TryReadAuthDevSimPipeNameFromRegistry(out fakeAuthDevicePipeServerName);
            }

            var authDevices = new List<IAuthDevice>();

            if (authDevicesInfo.Length > 0)
            {
                if (IsProcessElevated())
                {
                    // Create the types appropriately
                    foreach (AuthDeviceInfo authDeviceInfo in authDevicesInfo)
                    {
                        IAuthDevice authDevice;

                        if (authDeviceInfo.IsFakeDevice)
                        {
                            authDevice = authDeviceInfo.DeviceType == AuthDeviceType.DS100AuthDevice ?
                                new DS100AuthDeviceProxy(LoggerFactory, authDeviceInfo, fakeAuthDevicePipeServerName) :
                                new FidoKeyAuthDeviceProxy(LoggerFactory, authDeviceInfo, fakeAuthDevicePipeServerName);
                        }
                        else
                        {
                            authDevice = authDeviceInfo.DeviceType == AuthDeviceType.DS100AuthDevice ?
                                new DS100AuthDeviceImpl(LoggerFactory, authDeviceInfo) :
                                new FidoKeyAuthDeviceImpl(LoggerFactory, authDeviceInfo);
                        }

                        authDevices.Add(authDevice);
                    }
                }
                else
                {
                    if (_privoDorHelperPipeName == null && FidoManagementServiceController.IsFidoManagementServiceRunning())
                    {
                        LaunchPrivoDorHelperFromFidoManagementService();
                    }

                    // Mirrors GetAuthDevice: when no helper is running, the simulator pipe name is
                    // dropped as well.
                    if (_privoDorHelperPipeName == null)
                    {
                        fakeAuthDevicePipeServerName = null;
                    }

                    foreach (AuthDeviceInfo authDeviceInfo in authDevicesInfo)
                    {
                        string pipeName = authDeviceInfo.IsFakeDevice ? fakeAuthDevicePipeServerName : _privoDorHelperPipeName;
                        IAuthDevice authDevice = authDeviceInfo.DeviceType == AuthDeviceType.DS100AuthDevice ?
                            new DS100AuthDeviceProxy(LoggerFactory, authDeviceInfo, pipeName) :
                            new FidoKeyAuthDeviceProxy(LoggerFactory, authDeviceInfo, pipeName);

                        authDevices.Add(authDevice);
                    }
                }
            }

            return authDevices.ToArray();
        }

        //
        // Monitor
        //
        private void StartAuthDeviceMonitor()
        {
            using var logger = new LogContext(Logger, typeof(HardwareService));

            try
            {
                _usbMonitor = new UsbMonitor(LoggerFactory);

                _usbMonitor.StartMonitor();
                _usbMonitor.UsbDeviceChanged += OnUsbDeviceChanged;

                // The initial snapshot is taken after subscribing, so a change during enumeration
                // still raises an event. The snapshot is later compared against it.
                lock (_lockObj)
                {
                    _authDevicesInfo = GetAuthDevicesInfo();
                }
            }
            catch (Exception e)
            {
                // On failure the service goes on without a monitor and AuthDeviceChanged is never
                // raised.
                logger.LogError($"Exception thrown while trying to start AuthDevice monitor. {e}");
            }
        }

        private void StopAuthDeviceMonitor()
        {
            using var logger = new LogContext(Logger, typeof(HardwareService));

            if (_usbMonitor != null)
            {
                _usbMonitor.UsbDeviceChanged -= OnUsbDeviceChanged;
                _usbMonitor.StopMonitor();

                _usbMonitor.Dispose();
                _usbMonitor = null;

                lock (_lockObj)
                {
                    // After this, _authDevicesInfo is null, and OnUsbDeviceChanged would throw on
                    // .Length if it ran later.
                    _authDevicesInfo = null;
                }
            }
        }

        /// <summary>
        /// Compares the new device list with the cached one and raises AuthDeviceChanged only when
        /// the set of devices actually differs.
        /// </summary>
        private void OnUsbDeviceChanged(object sender, EventArgs e)
        {
            bool changeHasOccurred = false;

            lock (_lockObj)
            {
                // Enumeration runs inside the lock, so changes arriving at the same time are
                // handled one after another.
                AuthDeviceInfo[] authDevicesInfo = GetAuthDevicesInfo();

                // The same length with every new entry found in the cache counts as unchanged; the
                // order of entries is ignored.
                if (authDevicesInfo.Length != _authDevicesInfo.Length)
                {
                    changeHasOccurred = true;
                }
                else
                {
                    foreach (var device in authDevicesInfo)
                    {
                        if (!_authDevicesInfo.Contains(device, new AuthDeviceInfoEqualityComparer()))
                        {
                            changeHasOccurred = true;
                            break;
                        }
                    }
                }

                if (changeHasOccurred)
                {
                    _authDevicesInfo = authDevicesInfo;
                }
            }

            if (changeHasOccurred)
            {
                // Raised outside the lock so that handlers can call back into this service without
                // a deadlock. The sender is null.
                AuthDeviceChanged?.Invoke(null, e);
            }
        }

        //
        // 'Privately' Shared
        //
        private static bool IsProcessElevated()
        {
            var windowsPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            return windowsPrincipal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        private static bool IsAdministrator()
        {
            var identity = WindowsIdentity.GetCurrent();
            if (identity != null)
            {
                var security = new WindowsPrincipal(identity);

                var admins = new List<System.Security.Claims.Claim>(security.UserClaims);
                // S-1-5-32-544 is the well-known SID of the built-in Administrators group. A
                // filtered token still lists it as a claim, so this holds even when the process is
                // not elevated.
                return admins.Any(p => p.Value == "S-1-5-32-544");
            }

            return false;
        }

        // Launch the "PrivoDorHelper" program
        private bool LaunchPrivoDorHelper()
        {
            using var logger = new LogContext(Logger, typeof(HardwareService));

            using (var process = new System.Diagnostics.Process())
            {
                // The helper receives this process ID and the pipe name as its two command-line
                // arguments.
                int pid = Environment.ProcessId;

                // PrivoDor calls LaunchPrivoDorHelper today (Nov 26, 2019) when it needs to authenticate or register
                // with "security key" data it fetches from the FIDO Management Service (FMS) and if the helper app is not already
                // running. FIDO2Client creates a client that helps make CTAPHID messages and exchange them with FMS. Because HID does
                // not permit concurrent use, FIDO2Client locks (with a synchronization object) the entire sequence of CTAPHID messages
                // involved in successful attestation or assertion. FIDO2Client runs in-proc with PrivoDor.

                // Therefore, when LaunchPrivoDorHelper is called, -- one could argue -- quite obviously nothing else should be
                // sending HID messages via CTAPHID using fido2-hid library. Were that to happen, then, another client would return an
                // error saying that access to the device cannot be given. If that's right, then during the helper app execution there
                // will not be any interaction across its boundary with the FMS service. Therefore, an arbitrary name for the pipe should
                // be alright.

                string pipeName = Guid.NewGuid().ToString();

                const string executableFileName = "PrivoDorHelper.exe";
                var workingDirectory = GetPrivoDorHelperWorkingDirectory();

                logger.LogDebug(@"fileName: " + executableFileName);
                logger.LogDebug(@"workingDirectory: " + workingDirectory);

                process.StartInfo = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = executableFileName,
                    WorkingDirectory = workingDirectory,
                    Arguments = $"{pid} {pipeName}",
                    UseShellExecute = true,
                    WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden,
                    Verb = "runas"
                };

                try
                {

                    bool launched = process.Start();

                    if (launched)
                    {
                        _privoDorHelperPipeName = pipeName;
                    }

                    // Runs even when the launch failed, in which case the event name has no GUID
                    // and the wait can simply time out.
                    WaitForHelperApp();

                    return launched;

                }
                catch (Exception e)
                {
                    logger.LogError($"Exception occurred: {e}");
                    return false;
                }
            }
        }

        private bool LaunchPrivoDorHelperFromFidoManagementService()
        {
            using var logger = new LogContext(Logger, typeof(HardwareService));

            try
            {
                if (!FidoManagementServiceController.IsFidoManagementServiceRunning())
                {
                    logger.LogInfo("FidoManagementService is not installed or is not running");
                    return false;
                }

                if (!TryReadFidoManagementServicePipeNameFromRegistry(out string serverName))
                {
                    return false;
                }

                FidoManagementServiceProxy fidoManagementServiceProxy = new FidoManagementServiceProxy(LoggerFactory, serverName);

                string workingDirectory = GetPrivoDorHelperWorkingDirectory();
                int parentPid = Environment.ProcessId;
                // A fresh GUID for each launch, so each helper instance gets its own pipe name and
                // readiness event name.
                string privoDorHelperPipeName = Guid.NewGuid().ToString();

                bool launched = fidoManagementServiceProxy.LaunchPrivoDorHelper(workingDirectory, parentPid, privoDorHelperPipeName);

                logger.LogInfo($"fidoManagementServiceProxy.LaunchPrivoDorHelper() returned {launched}");
                if (launched)
                {
                    _privoDorHelperPipeName = privoDorHelperPipeName;
                    logger.LogInfo("PrivoDorHelper pipe name = " + _privoDorHelperPipeName);
                }

                WaitForHelperApp();

                return launched;
            }
            catch (Exception e)
            {
                logger.LogError($"Unexpected exception occurred: {e}");
                return false;
            }
        }

        /// <summary>
        /// Waits up to 10 seconds for the helper to signal the Global\ event named after its pipe;
        /// the event is created here if it doesn't exist yet. A timeout is ignored. A process
        /// without the right to create or open that event doesn't wait here; its pipe connect
        /// waits for the helper instead.
        /// </summary>
        private void WaitForHelperApp()
        {
            const string eventNamePrefix = @"Global\";
            string eventName = eventNamePrefix + _privoDorHelperPipeName;

            EventWaitHandle resetEvent = null;
            try
            {
                resetEvent = new EventWaitHandle(false, EventResetMode.ManualReset, eventName);
            }
            catch (UnauthorizedAccessException)
            {
                // No wait: PipeClient's connect timeout covers the helper's start.
            }

            using (resetEvent)
            {
                resetEvent?.WaitOne(10000);
            }
        }

        /// <summary>
        /// Example: for C:\App\bin\Client.exe the result is C:\App\PrivoDorHelper, a
        /// sibling of the entry assembly's folder.
        /// </summary>
        internal static string GetPrivoDorHelperWorkingDirectory()
        {
            const string dirName = @"PrivoDorHelper";

            var entryAssemblyDir = Assembly.GetEntryAssembly().Location;

            // Cut off the file name of the entry assembly, leaving its directory
            int index = entryAssemblyDir.LastIndexOf("\\");
            var baseDir = entryAssemblyDir.Substring(0, index);

            // cut off that directory, leaving its parent
            index = baseDir.LastIndexOf("\\");
            baseDir = baseDir.Substring(0, index);

            // append the "PrivoDorHelper" directory
            var workingDirectory = baseDir + "\\" + dirName;

            return workingDirectory;
        }


        private bool TryReadFidoManagementServicePipeNameFromRegistry(out string pipeName)
        {
            return TryReadPipeNameFromRegistry(FidoManagementServiceRegKeyName, PipeNameRegValueName, out pipeName);
        }

        private bool TryReadAuthDevSimPipeNameFromRegistry(out string pipeName)
        {
            return TryReadPipeNameFromRegistry(AuthDevSimRegKeyName, PipeNameRegValueName, out pipeName);
        }

        /// <summary>
        /// Returns false with pipeName null when the key is missing or the value is absent or not a
        /// string. Registry exceptions are not caught here.
        /// </summary>
        private bool TryReadPipeNameFromRegistry(string regKeyName, string regValName, out string pipeName)
        {
            using var logger = new LogContext(Logger, typeof(HardwareService));

            using (var regKey = Registry.LocalMachine.OpenSubKey(regKeyName))
            {
                pipeName = null;

                if (regKey == null)
                {
                    logger.LogVerbose(@"Unable to open registry key """ + regKeyName + @"""");
                    return false;
                }

                pipeName = regKey.GetValue(regValName) as string;

                if (pipeName == null)
                {
                    logger.LogVerbose(regValName + @" value was not found in registry key """ + regKeyName + @"""");
                    return false;
                }

                return true;
            }
        }
    }
}
