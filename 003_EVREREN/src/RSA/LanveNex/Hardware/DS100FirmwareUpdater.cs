/*
 * Runs a DS100 firmware update on a background task and keeps its state and progress for callers
 * to read. StartFirmwareUpdate marks the state InProgress and starts a task that gives the image
 * to BootloaderAPI.Program together with a DS100BootloaderClient and a Progress reporter. The
 * client wraps each bootloader write as a CTAP HID message on the stored channel ID and writes its
 * packets to the HID device, and returns the payload of each message it reads back. Progress
 * reports land in _firmwareUpdateProgress, and the task sets the final state from Program's return
 * code. CancelFirmwareUpdate signals the token and blocks until the task ends, while
 * GetFirmwareUpdateStatus returns a snapshot of state and progress.
 */
using EVREREN.SecurID.HidNet;
using EVREREN.SecurID.Hardware.DS100.Bootloader;
using EVREREN.SecurID.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace EVREREN.SecurID.Hardware;

/// <summary>
///     DS100 firmware updater responsible for firmware update status state management and firmware update task coordination
/// </summary>
internal class DS100FirmwareUpdater : LoggableObject, IDisposable
{
    #region Private members
    /// <summary>
    /// Adapts the bootloader's communication interface to the updater's HID methods; each call
    /// catches every exception and returns CYRET_ERR_UNKNOWN, so Program sees only return codes.
    /// </summary>
    private class DS100BootloaderClient : EVREREN.SecurID.Hardware.DS100.Bootloader.ICommunicationData
    {
        private readonly DS100FirmwareUpdater _ds100FirmwareUpdater;
        private readonly byte[] _cid;

        public int MaxTransferSize => 512;

        internal DS100BootloaderClient(DS100FirmwareUpdater ds100FirmwareUpdater, Span<byte> cid)
        {
            _ds100FirmwareUpdater = ds100FirmwareUpdater;
            // A Span cannot be stored in a class field, so the channel ID is copied into a 4-byte
            // array; a longer span makes CopyTo throw, and a shorter one leaves trailing zero
            // bytes.
            _cid = new byte[4];
            cid.CopyTo(_cid);
        }

        public EVREREN.SecurID.Hardware.DS100.Bootloader.HostReturnCode OpenConnection()
        {
            try
            {
                // The updater's OpenConnection and CloseConnection have empty bodies, so these
                // always report success.
                _ds100FirmwareUpdater.OpenConnection();

                return EVREREN.SecurID.Hardware.DS100.Bootloader.HostReturnCode.CYRET_SUCCESS;
            }
            catch (Exception)
            {
                return EVREREN.SecurID.Hardware.DS100.Bootloader.HostReturnCode.CYRET_ERR_UNKNOWN;
            }
        }

        public EVREREN.SecurID.Hardware.DS100.Bootloader.HostReturnCode CloseConnection()
        {
            try
            {
                _ds100FirmwareUpdater.CloseConnection();

                return EVREREN.SecurID.Hardware.DS100.Bootloader.HostReturnCode.CYRET_SUCCESS;
            }
            catch (Exception)
            {
                return EVREREN.SecurID.Hardware.DS100.Bootloader.HostReturnCode.CYRET_ERR_UNKNOWN;
            }
        }

        public EVREREN.SecurID.Hardware.DS100.Bootloader.HostReturnCode ReadData(byte[] dataBuf, uint numBytes)
        {
            try
            {
                // ReadHidReport is passed as a delegate, so the message reader pulls reports from
                // the device itself.
                var ctapHidMessage = EVREREN.SecurID.Hardware.DS100.CtapHidMessage.ReadCtapHidMessage(_ds100FirmwareUpdater.ReadHidReport);
                var responseData = ctapHidMessage.GetPayloadData();

                // The payload length, not numBytes, decides how much is copied; if the payload is
                // longer than dataBuf, Array.Copy throws and the catch returns CYRET_ERR_UNKNOWN.
                Array.Copy(responseData, dataBuf, responseData.Length);

                return EVREREN.SecurID.Hardware.DS100.Bootloader.HostReturnCode.CYRET_SUCCESS;
            }
            catch (Exception)
            {
                return EVREREN.SecurID.Hardware.DS100.Bootloader.HostReturnCode.CYRET_ERR_UNKNOWN;
            }
        }

        public EVREREN.SecurID.Hardware.DS100.Bootloader.HostReturnCode WriteData(byte[] dataBuf, uint numBytes)
        {
            try
            {
                // Keeps only the first numBytes bytes of dataBuf; for example numBytes 20 taken
                // from a 512-byte buffer gives a 20-byte request.
                var request = new byte[numBytes];
                Array.Copy(dataBuf, request, numBytes);

                // The request is framed on this client's channel ID with command byte 0x7D.
                var ctapHidMessage = new EVREREN.SecurID.Hardware.DS100.CtapHidMessage(_cid, 0x7D, request);

                // A message can span several packets, and each one is written in order as its own
                // HID report.
                foreach (var ctapHidMessagePacket in ctapHidMessage.Packets)
                {
                    _ds100FirmwareUpdater.WriteHidReport(ctapHidMessagePacket.GetBytes());
                }

                return EVREREN.SecurID.Hardware.DS100.Bootloader.HostReturnCode.CYRET_SUCCESS;
            }
            catch (Exception)
            {
                return EVREREN.SecurID.Hardware.DS100.Bootloader.HostReturnCode.CYRET_ERR_UNKNOWN;
            }
        }
    }

    /// <summary>
    /// Keeps only the last reported value; Report is called on the update task while
    /// GetFirmwareUpdateStatus reads the same field from the caller's thread, and nothing locks
    /// between them.
    /// </summary>
    private class Progress : IProgress<int>
    {
        private DS100FirmwareUpdater _ds100FirmwareUpdater;

        public Progress(DS100FirmwareUpdater dS100FirmwareUpdater)
        {
            _ds100FirmwareUpdater = dS100FirmwareUpdater;
        }

        public void Report(int value)
        {
            _ds100FirmwareUpdater._firmwareUpdateProgress = value;
        }
    }

    private readonly HidDevice _hidDevice;
    private readonly byte[] _cid;

    /// <summary>
    /// Any non-null value means an update was started on this instance; only Dispose clears it.
    /// </summary>
    private Task _firmwareUpdateTask;
    private DS100FirmwareUpdateState _firmwareUpdateState;
    private int _firmwareUpdateProgress;
    private CancellationTokenSource _cancellationTokenSource;
    #endregion

    /// <summary>
    ///     Constructor
    /// </summary>
    /// <param name="loggerFactory"></param>
    /// <param name="hidDevice"></param>
    /// <param name="cid">Assigned by the host communication client to channel ID of a CTAP HID communication session.</param>
    public DS100FirmwareUpdater(
        ILoggerFactory loggerFactory,
        HidDevice hidDevice,
        Span<byte> cid) : base(loggerFactory)
    {
        using var logContext = new LogContext(Logger, typeof(DS100FirmwareUpdater));

        _hidDevice = hidDevice;
        _cid = new byte[4];
        cid.CopyTo(_cid);

        // Progress starts at its default of zero.
        _firmwareUpdateState = DS100FirmwareUpdateState.Inactive;
    }

    #region IDisposable implementation
    /// <summary>
    ///     <see cref="IDisposable.Dispose"/>
    /// </summary>
    public void Dispose()
    {
        using var logContext = new LogContext(Logger, typeof(DS100FirmwareUpdater));

        // Dispose neither cancels nor waits for a running task; it releases the token source and
        // drops the task reference, which also lets StartFirmwareUpdate run again.
        _cancellationTokenSource?.Dispose();
        _cancellationTokenSource = null;
        _firmwareUpdateTask = null;
    }
    #endregion

    /// <summary>
    ///     Start a new firmware update.
    /// </summary>
    /// <param name="firmwareBytes"></param>
    /// <exception cref="ArgumentNullException"></exception>
    /// <exception cref="Exception"></exception>
    public void StartFirmwareUpdate(byte[] firmwareBytes)
    {
        using var logContext = new LogContext(Logger, typeof(DS100FirmwareUpdater));

        if (firmwareBytes is null)
        {
            throw new ArgumentNullException(nameof(firmwareBytes));
        }

        // Even a finished, canceled or failed update still blocks a new one here, because the task
        // field stays set.
        if (_firmwareUpdateTask is not null)
        {
            throw new Exception("Firmware update already started.");
        }

        var progress = new Progress(this);

        // The state is set before the task starts, so a status read right after this call reports
        // InProgress, not Inactive; progress is not reset.
        _firmwareUpdateState = DS100FirmwareUpdateState.InProgress;

        _cancellationTokenSource = new CancellationTokenSource();

        logContext.LogInfo("Starting firmware update task.");

        // Passing CancellationToken.None means Task.Run always starts the delegate; cancellation
        // reaches the work only through the token given to Program.
        _firmwareUpdateTask = Task.Run(() =>
        {
            using var logContext = new LogContext(Logger, typeof(DS100FirmwareUpdater));

            var client = new DS100BootloaderClient(this, _cid);
            // Program blocks for the whole update and reports progress through the Progress
            // instance.
            var retCode = BootloaderAPI.Program(firmwareBytes, client, progress, _cancellationTokenSource.Token);

            switch (retCode)
            {
                // Success forces progress to 100, whatever value was reported last.
                case HostReturnCode.CYRET_SUCCESS:
                    _firmwareUpdateState = DS100FirmwareUpdateState.Succeeded;
                    _firmwareUpdateProgress = 100;
                    logContext.LogInfo(Logging.IxbeTraLogMessages.UpdateDS100FirmwareSuccess);
                    break;
                // On abort the state becomes Canceled and progress stays at the last reported
                // value.
                case HostReturnCode.CYRET_ABORT:
                    _firmwareUpdateState = DS100FirmwareUpdateState.Canceled;
                    logContext.LogInfo(Logging.IxbeTraLogMessages.UpdateDS100FirmwareCanceled);
                    break;
                // Every other return code counts as failure, and the code is put into the error
                // log message.
                default:
                    _firmwareUpdateState = DS100FirmwareUpdateState.Failed;
                    logContext.LogError(string.Format(Logging.IxbeTraLogMessages.UpdateDS100FirmwareFailure, retCode));
                    break;
            }
        }, CancellationToken.None);
    }

    /// <summary>
    ///     Cancel firmware update.
    /// </summary>
    public void CancelFirmwareUpdate()
    {
        using var logContext = new LogContext(Logger, typeof(DS100FirmwareUpdater));

        // The guard makes cancelling before any start, or a second time, return at once without
        // waiting.
        if (_cancellationTokenSource != null && !_cancellationTokenSource.IsCancellationRequested)
        {
            // If the task ended by throwing, the Wait below rethrows that exception inside an
            // AggregateException.
            _cancellationTokenSource.Cancel();

            // Wait for firmware upgrade task to finish up before completing cancel, otherwise HID device
            // could be closed before cancel is complete.
            _firmwareUpdateTask.Wait();
        }
    }

    /// <summary>
    ///     Get firmware update status.
    /// </summary>
    /// <returns></returns>
    public DS100FirmwareUpdateStatus GetFirmwareUpdateStatus()
    {
        // State and progress are read one after the other without a lock, so the snapshot may pair
        // values from slightly different moments.
        return new DS100FirmwareUpdateStatus()
        {
            State = _firmwareUpdateState,
            Progress = _firmwareUpdateProgress
        };
    }
    #region Private methods

    private void OpenConnection()
    {
    }

    private void CloseConnection()
    {
    }

    /// <summary>
    /// Read and write go straight to the HidDevice passed to the constructor, so the bootloader
    /// client uses this updater's device.
    /// </summary>
    private void WriteHidReport(byte[] reportBytes)
    {
        _hidDevice.WriteHidReport(reportBytes);
    }

    private byte[] ReadHidReport()
    {
        return _hidDevice.ReadHidReport();
    }
    #endregion
}
