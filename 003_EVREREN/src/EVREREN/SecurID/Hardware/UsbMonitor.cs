/*
 * Raises UsbDeviceChanged when Windows reports a device arrival or removal through a WMI event
 * watcher. It also raises it when a named wait handle, taken from the device simulator's registry
 * settings, is signalled. The WMI watcher is created in the constructor but delivers events only
 * after StartMonitor, while the simulator polling task starts in the constructor itself. Dispose
 * sets _watcher to null first, which ends the polling loop, then waits for that task before
 * releasing it and the handle.
 */
using System;
using System.Threading.Tasks;
using System.Management;
using Microsoft.Win32;

using EVREREN.SecurID.Logging;

namespace EVREREN.SecurID.Hardware
{
    internal class UsbMonitor : LoggableObject, IDisposable
    {
        /// <summary>
        /// These values match the Win32_DeviceChangeEvent EventType codes filtered in the query: 2
        /// for arrival, 3 for removal.
        /// </summary>
        public enum EventType : int
        {
            Inserted = 2,
            Removed = 3
        }

        public event EventHandler<EventArgs> UsbDeviceChanged;

        ManagementEventWatcher _watcher;
        FakeUsbEventWaitHandle _fakeUsbEventWaitHandle;
        Task _fakeUsbEventTask;

        public UsbMonitor(ILoggerFactory loggerFactory) : base(loggerFactory)
        {
            using var logger = new LogContext(Logger, typeof(UsbMonitor));

            _watcher = new ManagementEventWatcher();
            _watcher.EventArrived += (s, e) =>
            {
                using var logger = new LogContext(Logger, typeof(UsbMonitor));

                try
                {
                    // With GROUP WITHIN, the delivered event is a grouping wrapper whose
                    // Representative property holds one of the grouped events. A missing or
                    // unconvertible property throws before the raise, so the catch logs it and no
                    // event is raised.
                    EventType currentEventType = (EventType)Convert.ToInt16(
                        ((System.Management.ManagementBaseObject)e.NewEvent.Properties["Representative"].Value).Properties["EventType"].Value
                    );

                    UsbDeviceChanged?.Invoke(this, EventArgs.Empty);
                }
                catch (Exception ex)
                {
                    logger.LogError($"Exception caught: {ex}");
                }
            };
            // GROUP WITHIN 1 folds matching events inside a one-second window into a single
            // notification, so several changes within that window raise UsbDeviceChanged once.
            _watcher.Query = new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 2 or EventType = 3 GROUP WITHIN 1");

            if (TryReadFakeUsbEventName(out string fakeUsbEventName))
            {
                _fakeUsbEventWaitHandle = FakeUsbEventWaitHandle.OpenExisting(fakeUsbEventName);

                if (_fakeUsbEventWaitHandle != null)
                {
                    // Polls with a 500 ms timeout rather than waiting forever, so the loop notices
                    // _watcher becoming null within about half a second of Dispose.
                    _fakeUsbEventTask = Task.Run(() =>
                    {
                        while (_watcher != null)
                        {
                            if (_fakeUsbEventWaitHandle.WaitOne(500))
                            {
                                UsbDeviceChanged?.Invoke(this, EventArgs.Empty);
                            }
                        }
                    });
                }
            }
        }

        // Dispose() calls must be idempotent.  I.e. be safe to call multiple times.
        public void Dispose()
        {
            using var logger = new LogContext(Logger, typeof(UsbMonitor));

            _watcher?.Dispose();
            _watcher = null;
            // Disposing a Task that has not completed throws, so wait for the loop above to
            // notice _watcher is null and finish before disposing it.
            try
            {
                // Wait rethrows a faulted task's exception wrapped in AggregateException. It is
                // logged here so that disposal of the task and the handle still goes ahead.
                _fakeUsbEventTask?.Wait();
            }
            catch (AggregateException ex)
            {
                logger.LogError($"Exception caught: {ex}");
            }
            _fakeUsbEventTask?.Dispose();
            _fakeUsbEventTask = null;

            _fakeUsbEventWaitHandle?.Dispose();
            _fakeUsbEventWaitHandle = null;
        }

        public void StartMonitor()
        {
            using var logger = new LogContext(Logger, typeof(UsbMonitor));

            // Throws if called after Dispose, because _watcher is then null; StopMonitor behaves
            // the same way.
            _watcher.Start();
        }

        public void StopMonitor()
        {
            using var logger = new LogContext(Logger, typeof(UsbMonitor));

            _watcher.Stop();
        }

        private bool TryReadFakeUsbEventName(out string eventName)
        {
            using var logger = new LogContext(Logger, typeof(UsbMonitor));

            const string regKeyName = @"SOFTWARE\EVREREN\Auth Device Simulator";
            const string regValueName = @"EventName";

            eventName = null;

            try
            {
                using (var regKey = Registry.LocalMachine.OpenSubKey(regKeyName))
                {
                    if (regKey == null)
                    {
                        logger.LogVerbose("Device simulator reg key not found");
                        return false;
                    }

                    eventName = regKey.GetValue(regValueName) as string;
                    // An empty value counts as absent, the same as a missing key. Any registry
                    // error is logged and also reported as false.
                    if (String.IsNullOrEmpty(eventName))
                    {
                        logger.LogVerbose("Device simulator event name not found");
                        return false;
                    }

                    return true;
                }
            }
            catch (Exception e)
            {
                logger.LogError($"Exception occurred: {e}");

                return false;
            }
        }
    }
}
