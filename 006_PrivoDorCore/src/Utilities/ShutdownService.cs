/*
 * Handles closing of the app: it publishes a CancelNotificationMessage, then ends the process with
 * Environment.Exit, either at once or after a delay when SingletonDs100FirmwareUpdateInfo says a
 * firmware upgrade is running. A single static timer provides both delays.
 */
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using PrivoDor.Core.Events;
using PrivoDor.Core.Singleton_Instances;
using System;
using System.ComponentModel;
using System.Timers;

namespace PrivoDor.Core.Utilities
{
    internal class ShutdownService
    {
        /// <summary>
        /// Static, so every ShutdownService instance shares this one timer and its handler list.
        /// </summary>
        private static Timer _ds100RebootTimer = new Timer();

        public void MainWindowClosing(CancelEventArgs e)
        {
            // The window close is cancelled so the process ends only through the Environment.Exit
            // calls below.
            e.Cancel = true;
            RequestShutdown();
        }

        public void RequestShutdown()
        {
            var messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            var message = new CancelNotificationMessage(this);
            messenger.Publish(message);

            if (SingletonDs100FirmwareUpdateInfo.Instance.IsFirmwareUpgradeInProgress == true)
            {
                if (SingletonDs100FirmwareUpdateInfo.Instance.IsFirmwareRebootInProgress != true)
                {
                    SingletonDs100FirmwareUpdateInfo.Instance.IsUserClosedAppDuringUpgrade = true;
                    // Without a reboot under way, the user-closed flag is set first, the upgrade
                    // is cancelled on the device, and the app exits 60 seconds later.
                    SingletonDs100FirmwareUpdateInfo.Instance.Ds100DeviceUnderFirmwareUpgrade.CancelUpdatingOfFirmware();
                    StartTimerForRebootOfDs100();
                }
                else
                {
                    WaitForRebootToComplete();
                }
            }
            else
            {
                // Application exit in all the conditions  until we get the better alternate.
                Environment.Exit(0);
            }
        }

        private void StartTimerForRebootOfDs100()
        {
            // Each call adds another Elapsed handler with +=; System.Timers raises Elapsed on a
            // thread-pool thread, and the handler exits the process.
            _ds100RebootTimer.Interval = 60000; // in milli sec.
            _ds100RebootTimer.Elapsed += new ElapsedEventHandler(_timer_Elapsed);
            _ds100RebootTimer.Enabled = true;
            _ds100RebootTimer.Start();
        }

        private void WaitForRebootToComplete()
        {
            // A reboot already under way gets 30 seconds before exit, half the delay used after
            // cancelling.
            _ds100RebootTimer.Interval = 30000; // in milli sec.
            _ds100RebootTimer.Elapsed += new ElapsedEventHandler(_timer_Elapsed2);
            _ds100RebootTimer.Enabled = true;
            _ds100RebootTimer.Start();
        }

        private void _timer_Elapsed2(object sender, ElapsedEventArgs e)
        {
            _ds100RebootTimer.Enabled = false;
            _ds100RebootTimer.Stop();
            Environment.Exit(0);
        }

        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _ds100RebootTimer.Enabled = false;
            _ds100RebootTimer.Stop();
            Environment.Exit(0);
        }
    }
}
