/*
 * Forwards each IDS100AuthDevice call to another process over a named pipe. Every public method
 * opens a LogContext, checks its arguments, then calls the base class's SendPipeRequest with the
 * interface name, the method name, the JSON of AuthDeviceInfo and, where there is one, the JSON of
 * the argument. The result comes back typed by the generic argument. Each request runs inside
 * TryAction or TryFunc, which log any exception and rethrow it as a DS100.StatusException, so
 * callers see DS100 status errors no matter where the failure arose.
 */
using Newtonsoft.Json;
using EVREREN.SecurID.Logging;
using System;

namespace EVREREN.SecurID.Hardware;

/// <summary>
///     Implementation of <see cref="IDS100AuthDevice"/> proxy interface.
/// </summary>
internal class DS100AuthDeviceProxy : FidoKeyAuthDeviceProxy, IDS100AuthDevice
{
    /// <summary>
    ///     Constructor.
    /// </summary>
    /// <param name="loggerFactory"></param>
    /// <param name="authDeviceInfo"></param>
    /// <param name="pipeName"></param>
    public DS100AuthDeviceProxy(
        ILoggerFactory loggerFactory,
        AuthDeviceInfo authDeviceInfo,
        string pipeName) : base(loggerFactory, authDeviceInfo, pipeName)
    {
        // The base constructor takes the pipe name and device info; this body only opens and
        // disposes a log context.
        using var logContext = new LogContext(Logger, typeof(DS100AuthDeviceProxy));
    }

    /// <inheritdoc/>
    public DS100DeviceStatus GetDeviceStatus()
    {
        using var logContext = new LogContext(Logger, typeof(DS100AuthDeviceProxy));

        // Going through TryFunc turns any failure of the pipe call into a DS100.StatusException
        // instead of letting the original exception escape.
        return TryFunc(logContext, () =>
        {
            // The request is keyed by the strings "IDS100AuthDevice" and the method name from
            // nameof, so renaming this method changes the name sent over the pipe.
            var innerResult = SendPipeRequest<DS100DeviceStatus>(nameof(IDS100AuthDevice), nameof(GetDeviceStatus), JsonConvert.SerializeObject(AuthDeviceInfo));

            return innerResult;
        });
    }

    /// <inheritdoc/>
    public byte[] GetSeedRequestAttestationBytes()
    {
        using var logContext = new LogContext(Logger, typeof(DS100AuthDeviceProxy));

        return TryFunc(logContext, () =>
        {
            // Newtonsoft carries byte arrays as base64 JSON strings, and SendPipeRequest<byte[]>
            // hands back the decoded array.
            var innerResult = SendPipeRequest<byte[]>(nameof(IDS100AuthDevice), nameof(GetSeedRequestAttestationBytes), JsonConvert.SerializeObject(AuthDeviceInfo));

            return innerResult;
        });
    }

    /// <inheritdoc/>
    public byte[] GetDeviceProfileAttestationBytes()
    {
        using var logContext = new LogContext(Logger, typeof(DS100AuthDeviceProxy));

        return TryFunc(logContext, () =>
        {
            var innerResult = SendPipeRequest<byte[]>(nameof(IDS100AuthDevice), nameof(GetDeviceProfileAttestationBytes), JsonConvert.SerializeObject(AuthDeviceInfo));

            return innerResult;
        });
    }

    /// <inheritdoc/>
    public DS100OtpCredentialsInfo GetOtpCredentialsInfo()
    {
        using var logContext = new LogContext(Logger, typeof(DS100AuthDeviceProxy));

        return TryFunc(logContext, () =>
        {
            var innerResult = SendPipeRequest<DS100OtpCredentialsInfo>(nameof(IDS100AuthDevice), nameof(GetOtpCredentialsInfo), JsonConvert.SerializeObject(AuthDeviceInfo));

            return innerResult;
        });
    }

    /// <inheritdoc/>
    public void AddOtpCredential(byte[] ds100OtpSeedResponseBytes)
    {
        using var logContext = new LogContext(Logger, typeof(DS100AuthDeviceProxy));

        // The null check runs before TryAction, so the caller gets ArgumentNullException itself
        // rather than a StatusException with GeneralError.
        if (ds100OtpSeedResponseBytes is null)
        {
            throw new ArgumentNullException(nameof(ds100OtpSeedResponseBytes));
        }

        TryAction(logContext, () =>
        {
            // Device info and payload are serialized separately and sent as two arguments; the
            // seed response bytes go as one base64 JSON string.
            SendPipeRequest(nameof(IDS100AuthDevice), nameof(AddOtpCredential), JsonConvert.SerializeObject(AuthDeviceInfo), JsonConvert.SerializeObject(ds100OtpSeedResponseBytes));
        });
    }

    /// <inheritdoc/>
    public void DeleteOtpCredential(string credentialId)
    {
        using var logContext = new LogContext(Logger, typeof(DS100AuthDeviceProxy));

        // Only null is rejected here; an empty credential ID is still sent.
        if (credentialId is null)
        {
            throw new ArgumentNullException(nameof(credentialId));
        }

        TryAction(logContext, () =>
        {
            // The credential ID is sent as a JSON string, so quotes and control characters arrive
            // escaped.
            SendPipeRequest(nameof(IDS100AuthDevice), nameof(DeleteOtpCredential), JsonConvert.SerializeObject(AuthDeviceInfo), JsonConvert.SerializeObject(credentialId));
        });
    }

    /// <inheritdoc/>
    public string GetOtp(string credentialId)
    {
        using var logContext = new LogContext(Logger, typeof(DS100AuthDeviceProxy));

        if (credentialId is null)
        {
            throw new ArgumentNullException(nameof(credentialId));
        }

        return TryFunc(logContext, () =>
        {
            var innerResult = SendPipeRequest<string>(nameof(IDS100AuthDevice), nameof(GetOtp), JsonConvert.SerializeObject(AuthDeviceInfo), JsonConvert.SerializeObject(credentialId));

            return innerResult;
        });
    }

    /// <inheritdoc/>
    public DS100FirmwareUpdateError StartFirmwareUpdate(byte[] firmwareBytes)
    {
        using var logContext = new LogContext(Logger, typeof(DS100AuthDeviceProxy));

        // A null image fails here before anything is sent; an empty array is not rejected on this
        // side.
        if (firmwareBytes is null)
        {
            throw new ArgumentNullException(nameof(firmwareBytes));
        }

        return TryFunc(logContext, () =>
        {
            // The whole image goes in a single request, and the call returns a
            // DS100FirmwareUpdateError; progress is read separately through
            // GetFirmwareUpdateStatus.
            var innerResult = SendPipeRequest<DS100FirmwareUpdateError>(nameof(IDS100AuthDevice), nameof(StartFirmwareUpdate), JsonConvert.SerializeObject(AuthDeviceInfo), JsonConvert.SerializeObject(firmwareBytes));

            return innerResult;
        });
    }

    /// <inheritdoc/>
    public void CancelFirmwareUpdate()
    {
        using var logContext = new LogContext(Logger, typeof(DS100AuthDeviceProxy));

        // Cancel, close and status calls send only the device info and carry no payload.
        TryAction(logContext, () =>
        {
            SendPipeRequest(nameof(IDS100AuthDevice), nameof(CancelFirmwareUpdate), JsonConvert.SerializeObject(AuthDeviceInfo));
        });
    }

    /// <inheritdoc/>
    public DS100FirmwareUpdateStatus GetFirmwareUpdateStatus()
    {
        using var logContext = new LogContext(Logger, typeof(DS100AuthDeviceProxy));

        return TryFunc(logContext, () =>
        {
            var innerResult = SendPipeRequest<DS100FirmwareUpdateStatus>(nameof(IDS100AuthDevice), nameof(GetFirmwareUpdateStatus), JsonConvert.SerializeObject(AuthDeviceInfo));

            return innerResult;
        });
    }

    /// <inheritdoc/>
    public void CloseFirmwareUpdate()
    {
        using var logContext = new LogContext(Logger, typeof(DS100AuthDeviceProxy));

        TryAction(logContext, () =>
        {
            SendPipeRequest(nameof(IDS100AuthDevice), nameof(CloseFirmwareUpdate), JsonConvert.SerializeObject(AuthDeviceInfo));
        });
    }

    /// <inheritdoc/>
    public void SetCurrentTime()
    {
        using var logContext = new LogContext(Logger, typeof(DS100AuthDeviceProxy));

        TryAction(logContext, () =>
        {
            // No time value is sent from this process; the request holds only the device info.
            SendPipeRequest(nameof(IDS100AuthDevice), nameof(SetCurrentTime), JsonConvert.SerializeObject(AuthDeviceInfo));
        });
    }
    #region Private members

    /// <summary>
    /// Runs an action with no result and maps its exceptions; the AuthDeviceException clause comes
    /// first so device errors keep their own code and don't fall into the general clause.
    /// </summary>
    private void TryAction(LogContext logContext, Action action)
    {
        try
        {
            action();
        }
        catch (AuthDeviceException ex)
        {
            logContext.LogError($"Exception caught: {ex}");

            // The device error code is cast numerically to DS100.Status, so the code number
            // reaches the caller unchanged.
            throw new DS100.StatusException((DS100.Status)ex.ErrorCode);
        }
        catch (Exception ex)
        {
            logContext.LogError($"Exception caught: {ex}");

            // Any other exception becomes GeneralError; the original is only logged and is not
            // attached as an inner exception.
            throw new DS100.StatusException(DS100.Status.GeneralError);
        }
    }

    /// <summary>
    /// Same exception mapping as TryAction for calls that return a value; on success the value is
    /// returned as is, null included.
    /// </summary>
    private T TryFunc<T>(LogContext logContext, Func<T> func)
    {
        try
        {
            return func();
        }
        catch (AuthDeviceException ex)
        {
            logContext.LogError($"Exception caught: {ex}");

            throw new DS100.StatusException((DS100.Status)ex.ErrorCode);
        }
        catch (Exception ex)
        {
            logContext.LogError($"Exception caught: {ex}");

            throw new DS100.StatusException(DS100.Status.GeneralError);
        }
    }
    #endregion
}
