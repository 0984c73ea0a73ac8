using System;
using System.Linq;
using Fido2Net;
using Newtonsoft.Json;
using EVREREN.SecurID.Logging;
using EVREREN.SecurID.Pipes;

namespace EVREREN.SecurID.Hardware
{
    /// <summary>
    /// Wrapper for underlying exception from FIDO library. In case of CTAP errors, this method returns the FIDO error code.
    /// </summary>
    public class FidoException : Exception
    {
        // Error code for CTAP exceptions. Exception message will be of type CtapStatus
        private readonly CtapException _ctapException;

        // Error code for Fido exceptions. Exception message will be of type FidoStatus
        private readonly Fido2Net.FidoException _fidoException;

        /// <summary>
        /// Error code of CTAP exception or FIDO exception.
        /// </summary>
        public int ErrorCode
        {
            // Exactly one of the two inner exceptions is set by each constructor.
            get
            {
                if (_ctapException != null)
                {
                    return (int)_ctapException.Code;
                }
                else
                {
                    return (int)_fidoException.Code;
                }
            }
        }

        /// <summary>
        /// Returns Code name (or value) of underlying FIDO exception.
        /// </summary>
        public override string Message
        {
            get
            {
                return _ctapException != null ? _ctapException.Code.ToString() : _fidoException.Code.ToString();
            }
        }

        internal FidoException(CtapException ex)
        {
            _ctapException = ex;
        }

        internal FidoException(Fido2Net.FidoException ex)
        {
            _fidoException = ex;
        }

        /// <summary>
        /// The sign of the code picks the exception kind: positive codes are CTAP statuses and
        /// negative codes are library FIDO statuses. For example, 49 gives a CTAP exception and -7
        /// gives a FIDO exception.
        /// </summary>
        internal static FidoException CreateException(int errorCode)
        {
            if (errorCode > 0)
            {
                return new FidoException(new CtapException((CtapStatus)errorCode));
            }
            else if (errorCode < 0)
            {
                return new FidoException(new Fido2Net.FidoException((FidoStatus)errorCode));
            }
            else
            {
                // An error code of 0 means success on the pipe, so it cannot be turned into an
                // exception.
                throw new ArgumentException("FidoException cannot have an error code of 0");
            }
        }
    }

    /// <summary>
    /// FidoKeyAuthDeviceImpl - FIDO key.
    /// </summary>
    internal class FidoKeyAuthDeviceImpl : AuthDeviceImpl, IFidoKeyAuthDevice
    {
        /// <summary>
        /// Upper limit on how many devices one enumeration lists.
        /// </summary>
        private const int MaxDevices = 64;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="loggerFactory"></param>
        /// <param name="authDeviceInfo">authDeviceInfo from device collection</param>
        public FidoKeyAuthDeviceImpl(ILoggerFactory loggerFactory, AuthDeviceInfo authDeviceInfo)
            : base(loggerFactory, authDeviceInfo)
        {
            using var logContext = new LogContext(Logger, typeof(FidoKeyAuthDeviceImpl));
        }

        /// <summary>
        /// Wrapper to extract context and parameters and call the corresponding FIDO key method.
        /// </summary>
        /// <param name="loggerFactory"></param>
        /// <param name="pipeRequest">Request to handle</param>
        /// <returns>Serialized PipeResponse</returns>
        internal static string ProcessFidoKeyAuthDevicePipeRequest(ILoggerFactory loggerFactory, PipeRequest pipeRequest)
        {
            using var logContext = new LogContext(loggerFactory.GetLogger(), typeof(FidoKeyAuthDeviceImpl));

            // A wrong Type throws instead of producing an error response.
            if (pipeRequest.Type != "IFidoKeyAuthDevice")
            {
                throw new Exception($"Request Type must be IFidoKeyAuthDevice");
            }

            var authDeviceInfo = JsonConvert.DeserializeObject<AuthDeviceInfo>(pipeRequest.Context);
            var fidoKeyAuthDeviceImpl = new FidoKeyAuthDeviceImpl(loggerFactory, authDeviceInfo);

            var pipeResponse = new PipeResponse
            {
                Type = pipeRequest.Type,
                Method = pipeRequest.Method
            };

            try
            {

                switch (pipeRequest.Method)
                {
                    case "GetFidoKeyInfo":
                        FidoKeyInfo fidoKeyInfo = fidoKeyAuthDeviceImpl.GetFidoKeyInfo();
                        pipeResponse.ReturnValue = JsonConvert.SerializeObject(fidoKeyInfo);
                        break;

                    case "GetPinRetries":
                        int pinRetries = fidoKeyAuthDeviceImpl.GetPinRetries();
                        pipeResponse.ReturnValue = JsonConvert.SerializeObject(pinRetries);
                        break;

                    case "SetPin":
                        // Args carries the PIN serialized as a JSON string.
                        string pin = JsonConvert.DeserializeObject<string>(pipeRequest.Args);
                        fidoKeyAuthDeviceImpl.SetPin(pin);
                        break;

                    case "VerifyPin":
                        string getTokenPin = JsonConvert.DeserializeObject<string>(pipeRequest.Args);
                        fidoKeyAuthDeviceImpl.VerifyPin(getTokenPin);
                        break;

                    case "ChangePin":
                        // Args is a two-element array holding the old PIN and then the new PIN,
                        // matching the order the proxy sends.
                        string[] oldNewPin = JsonConvert.DeserializeObject<string[]>(pipeRequest.Args);
                        fidoKeyAuthDeviceImpl.ChangePin(oldNewPin[0], oldNewPin[1]);
                        break;

                    case "Reset":
                        fidoKeyAuthDeviceImpl.Reset();
                        break;

                    default:
                        throw new Exception($"pipe request method \"{pipeRequest.Method}\" not supported");
                }
            }
            catch (CtapException ex)
            {
                // CTAP codes are positive, so the proxy can tell them apart from library codes.
                pipeResponse.ErrorCode = (int)ex.Code;
            }
            catch (Fido2Net.FidoException ex)
            {
                // Library FIDO status codes are negative.
                pipeResponse.ErrorCode = (int)ex.Code;
            }
            catch (Exception ex)
            {
                logContext.LogError($"Exception: {ex}");
                // -999 is the shared marker for non-FIDO failures, and the proxy checks for this
                // exact value.
                pipeResponse.ErrorCode = -999; // Unexpected error
            }

            return JsonConvert.SerializeObject(pipeResponse);
        }

        /// <summary>
        /// Get FIDO key info.
        /// </summary>
        /// <returns>FIDO key info</returns>
        public FidoKeyInfo GetFidoKeyInfo()
        {
            using var logContext = new LogContext(Logger, typeof(FidoKeyAuthDeviceImpl));

            using var devInfoList = new FidoDeviceInfoList(MaxDevices);
            // foundDev is null if the path is not in the list, which makes the property reads
            // below throw.
            FidoDeviceInfo foundDev = FindFidoDevice(devInfoList, AuthDeviceInfo.DevicePath);
            using var fidoDevice = new FidoDevice();
            fidoDevice.Open(AuthDeviceInfo.DevicePath);

            // CBOR info is only available on FIDO2 devices, so other devices report null for the
            // protocol fields.
            if (fidoDevice.IsFido2)
            {

                using (FidoCborInfo cborInfo = fidoDevice.GetCborInfo())
                {
                    var fidoKeyInfo = new FidoKeyInfo
                    {
                        Path = foundDev.Path,
                        Product = foundDev.Product,
                        Vendor = foundDev.Vendor,
                        Manufacturer = foundDev.Manufacturer,
                        ProductString = foundDev.ProductString,
                        IsFido2 = fidoDevice.IsFido2,
                        FirmwareVersion = fidoDevice.Version?.ToString(),
                        Capabilities = (byte)fidoDevice.Flags,
                        ProtocolVersions = cborInfo?.Versions,
                        Extensions = cborInfo?.Extensions,
                        AAGuid = cborInfo?.AaGuid,
                        PinProtocols = cborInfo?.PinProtocols.ToArray(),
                        SupportsPin = fidoDevice.SupportsPin
                    };

                    return fidoKeyInfo;
                }
                
            }
            else
            {
                return new FidoKeyInfo
                {
                    Path = foundDev.Path,
                    Product = foundDev.Product,
                    Vendor = foundDev.Vendor,
                    Manufacturer = foundDev.Manufacturer,
                    ProductString = foundDev.ProductString,
                    IsFido2 = fidoDevice.IsFido2,
                    FirmwareVersion = fidoDevice.Version?.ToString(),
                    Capabilities = (byte)fidoDevice.Flags,
                    ProtocolVersions = null,
                    Extensions = null,
                    AAGuid = null,
                    PinProtocols = null,
                    SupportsPin = fidoDevice.SupportsPin
                };
            }
        }

        /// <summary>
        /// Get PIN retries.
        /// </summary>
        /// <returns>Number of PIN retries left</returns>
        public int GetPinRetries()
        {
            using var logContext = new LogContext(Logger, typeof(FidoKeyAuthDeviceImpl));
            using var devInfoList = new FidoDeviceInfoList(MaxDevices);
            using var fidoDevice = FindAndOpenFidoDevice(devInfoList, AuthDeviceInfo.DevicePath);
            return fidoDevice.RetryCount;
        }

        /// <summary>
        /// Set PIN.
        /// </summary>
        /// <param name="pin">PIN to set</param>
        public void SetPin(string pin)
        {
            using var logContext = new LogContext(Logger, typeof(FidoKeyAuthDeviceImpl));
            using var devInfoList = new FidoDeviceInfoList(MaxDevices);
            using var fidoDevice = FindAndOpenFidoDevice(devInfoList, AuthDeviceInfo.DevicePath);
            // A null old PIN means a PIN is set for the first time instead of changed.
            fidoDevice.SetPin(null, pin);
        }

        /// <summary>
        /// Verify PIN.
        /// </summary>
        /// <param name="pin">PIN to verify</param>
        public void VerifyPin(string pin)
        {
            using var logContext = new LogContext(Logger, typeof(FidoKeyAuthDeviceImpl));
            using var devInfoList = new FidoDeviceInfoList(MaxDevices);
            using var fidoDevice = FindAndOpenFidoDevice(devInfoList, AuthDeviceInfo.DevicePath);
            // Changing the PIN to the same value verifies it: a wrong PIN fails and a correct one
            // leaves the PIN as it was.
            fidoDevice.SetPin(pin, pin); // Old pin = new pin
        }

        /// <summary>
        /// Change PIN.
        /// </summary>
        /// <param name="oldPin">PIN to replace</param>
        /// <param name="newPin">Replacement PIN</param>
        public void ChangePin(string oldPin, string newPin)
        {
            using var logContext = new LogContext(Logger, typeof(FidoKeyAuthDeviceImpl));
            using var devInfoList = new FidoDeviceInfoList(MaxDevices);
            using var fidoDevice = FindAndOpenFidoDevice(devInfoList, AuthDeviceInfo.DevicePath);
            fidoDevice.SetPin(oldPin, newPin);
        }

        /// <summary>
        /// Reset FIDO key.
        /// </summary>
        public void Reset()
        {
            using var logContext = new LogContext(Logger, typeof(FidoKeyAuthDeviceImpl));
            using var devInfoList = new FidoDeviceInfoList(MaxDevices);
            using var fidoDevice = FindAndOpenFidoDevice(devInfoList, AuthDeviceInfo.DevicePath);
            // Wipes the credentials on the key.
            fidoDevice.Reset();
        }

        /// <summary>
        /// Find FIDO device
        /// </summary>
        /// <param name="devInfoList">list of FIDO device infos</param>
        /// <param name="devicePath">device path</param>
        /// <returns>FIDO device info of found FIDO device to find, or null if not found</returns>
        private FidoDeviceInfo FindFidoDevice(FidoDeviceInfoList devInfoList, string devicePath)
        {

            // Paths are compared without regard to case.
            return devInfoList.FirstOrDefault(
                d => string.Equals(d.Path, devicePath, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// FindAndOpenFidoDevice
        /// </summary>
        /// <param name="devInfoList">list of FIDO device infos</param>
        /// <param name="devicePath">device path</param>
        /// <returns>FidoDevice with opened device</returns>
        private FidoDevice FindAndOpenFidoDevice(FidoDeviceInfoList devInfoList, string devicePath)
        {
            FidoDeviceInfo foundDev = FindFidoDevice(devInfoList, devicePath);
            // Returns null when the device is missing, so callers using the result must be able to
            // handle null.
            if (foundDev == null)
            {
                return null;
            }

            var fidoDevice = new FidoDevice();
            fidoDevice.Open(devicePath);
            return fidoDevice;
        }
    }
}
