using System;
using Fido2Net;
using Newtonsoft.Json;
using EVREREN.SecurID.Logging;
using EVREREN.SecurID.Pipes;

namespace EVREREN.SecurID.Hardware
{
    /// <summary>
    /// FidoKeyAuthDeviceProxy - FIDO key.
    /// Client side of pipe between FidoKeyAuthDeviceProxy and FidoKeyAuthDeviceImpl.
    /// <seealso cref="FidoKeyAuthDeviceImpl"/>
    /// </summary>
    internal class FidoKeyAuthDeviceProxy : AuthDeviceProxy, IFidoKeyAuthDevice
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="loggerFactory"></param>
        /// <param name="authDeviceInfo">authDeviceInfo from device collection</param>
        public FidoKeyAuthDeviceProxy(ILoggerFactory loggerFactory, AuthDeviceInfo authDeviceInfo, string pipeName) : base(loggerFactory, authDeviceInfo, pipeName)
        {
            using var logContext = new LogContext(Logger, typeof(FidoKeyAuthDeviceProxy));

        }

        /// <summary>
        /// Get FIDO key info.
        /// </summary>
        /// <returns>FIDO key info</returns>
        public FidoKeyInfo GetFidoKeyInfo()
        {
            using var logContext = new LogContext(Logger, typeof(FidoKeyAuthDeviceProxy));
            // The Impl reads the device path from the AuthDeviceInfo sent as context.
            return TryFunc(logContext, () =>
            {
                FidoKeyAuthDeviceProxy proxy = this;
                string type = "IFidoKeyAuthDevice";
                string method = nameof(GetFidoKeyInfo);
                string serializedContext = JsonConvert.SerializeObject(AuthDeviceInfo), serializedArgs = null;
                return proxy.SendPipeRequest<FidoKeyInfo>(type, method, serializedContext, serializedArgs);
            });
        }

        /// <summary>
        /// Get PIN retries.
        /// </summary>
        /// <returns>Number of PIN retries left</returns>
        public int GetPinRetries()
        {
            using var logContext = new LogContext(Logger, typeof(FidoKeyAuthDeviceProxy));
            return TryFunc(logContext, () => 
            {
                FidoKeyAuthDeviceProxy proxy = this;
                string type = "IFidoKeyAuthDevice";
                string method = nameof(GetPinRetries);
                string serializedContext = JsonConvert.SerializeObject(AuthDeviceInfo), serializedArgs = null;
                return proxy.SendPipeRequest<int>(type, method, serializedContext, serializedArgs);
            });
        }

        /// <summary>
        /// Set PIN.
        /// </summary>
        /// <param name="pin">PIN to set</param>
        public void SetPin(string pin)
        {
            using var logContext = new LogContext(Logger, typeof(FidoKeyAuthDeviceProxy));
            TryAction(logContext, () => 
            {
                SendPipeRequest(
                    type: "IFidoKeyAuthDevice",
                    method: nameof(SetPin),
                    serializedContext: JsonConvert.SerializeObject(AuthDeviceInfo),
                    serializedArgs: JsonConvert.SerializeObject(pin)
                    );
            });
        }

        /// <summary>
        /// Verify PIN.
        /// </summary>
        /// <param name="pin">PIN to verify</param>
        public void VerifyPin(string pin)
        {
            using var logContext = new LogContext(Logger, typeof(FidoKeyAuthDeviceProxy));
            TryAction(logContext, () => 
            {
                SendPipeRequest(
                    type: "IFidoKeyAuthDevice",
                    method: nameof(VerifyPin),
                    serializedContext: JsonConvert.SerializeObject(AuthDeviceInfo),
                    serializedArgs: JsonConvert.SerializeObject(pin)
                    );
            });
        }

        /// <summary>
        /// Change PIN.
        /// </summary>
        /// <param name="oldPin">PIN to replace</param>
        /// <param name="newPin">Replacement PIN</param>
        public void ChangePin(string oldPin, string newPin)
        {
            using var logContext = new LogContext(Logger, typeof(FidoKeyAuthDeviceProxy));
            TryAction(logContext, () =>
            {
                // The order is old PIN then new PIN, which the Impl reads as elements 0 and 1.
                string[] oldNewPins = { oldPin, newPin };
                SendPipeRequest(
                    type: "IFidoKeyAuthDevice",
                    method: nameof(ChangePin),
                    serializedContext: JsonConvert.SerializeObject(AuthDeviceInfo),
                    serializedArgs: JsonConvert.SerializeObject(oldNewPins)
                    );
            });
        }

        /// <summary>
        /// Reset FIDO key.
        /// </summary>
        public void Reset()
        {
            using var logContext = new LogContext(Logger, typeof(FidoKeyAuthDeviceProxy));
            TryAction(logContext, () => 
            {
                SendPipeRequest(
                    type: "IFidoKeyAuthDevice", 
                    method: nameof(Reset),
                    serializedContext: JsonConvert.SerializeObject(AuthDeviceInfo),
                    serializedArgs: null
                    );
            });
        }

        // Try to execute a given function and catch any exceptions
        private void TryAction(LogContext logContext, Action action)
        {
            try
            {
                action.Invoke();
            }
            catch (AuthDeviceException exception)  // Exceptions from the Impl get translated into an AuthDeviceException by the PipeServer
            {
                logContext.LogError($"Exception caught: {exception}");
                // -999 is the Impl's marker for non-FIDO errors and cannot be mapped to a
                // FidoException.
                if (exception.ErrorCode == -999)
                {
                    // Unexpected error from Impl
                    throw new Exception("Unexpected error");
                }

                // CTAP exception or Fido exception
                throw FidoException.CreateException(exception.ErrorCode);
            }
            catch (Exception exception)
            {
                logContext.LogError($"Exception caught: {exception}");
                throw;
            }
        }

        // Try to execute a given func and catch any exceptions. Returns the value returned from func
        private T TryFunc<T>(LogContext logContext, Func<T> func)
        {
            try
            {
                return func();
            }
            catch (AuthDeviceException exception)  // Exceptions from the Impl get translated into an AuthDeviceException by the PipeServer
            {
                logContext.LogError($"Exception caught: {exception}");
                if (exception.ErrorCode == -999)
                {
                    // Unexpected error from Impl
                    throw new Exception("Unexpected error");
                }

                // CTAP exception or Fido exception
                throw FidoException.CreateException(exception.ErrorCode);
            }
            catch (Exception exception)
            {
                logContext.LogError($"Exception caught: {exception}");
                throw;
            }
        }
    }
}
