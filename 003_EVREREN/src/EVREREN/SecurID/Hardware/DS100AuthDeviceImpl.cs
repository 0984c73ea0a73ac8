using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json;
using EVREREN.SecurID.Hardware.DS100;
using EVREREN.SecurID.HidNet;
using EVREREN.SecurID.Logging;
using EVREREN.SecurID.Pipes;

namespace EVREREN.SecurID.Hardware
{
    /// <summary>
    /// DS100AuthDeviceImpl - DS100 key, driven in process. Its FIDO functions are those of a FIDO
    /// key; its own functions are DS100 token messages carried in CTAPHID_MSG messages on a
    /// channel opened with CTAPHID_INIT. A device status other than Ok comes as StatusException.
    /// </summary>
    internal class DS100AuthDeviceImpl : FidoKeyAuthDeviceImpl, IDS100AuthDevice
    {
        /// <summary>
        /// Channel ID on which CTAPHID_INIT asks for a channel.
        /// </summary>
        private static readonly byte[] BroadcastCid = { 0xFF, 0xFF, 0xFF, 0xFF };

        /// <summary>
        /// Firmware updates by device path. A pipe request makes a new instance each time, so an
        /// update outlives the instance that started it, until CloseFirmwareUpdate.
        /// </summary>
        private static readonly ConcurrentDictionary<string, (HidDevice HidDevice, DS100FirmwareUpdater Updater)> FirmwareUpdates =
            new ConcurrentDictionary<string, (HidDevice, DS100FirmwareUpdater)>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="loggerFactory"></param>
        /// <param name="authDeviceInfo">authDeviceInfo from device collection</param>
        public DS100AuthDeviceImpl(ILoggerFactory loggerFactory, AuthDeviceInfo authDeviceInfo)
            : base(loggerFactory, authDeviceInfo)
        {
            using var logContext = new LogContext(Logger, typeof(DS100AuthDeviceImpl));
        }

        /// <summary>
        /// Wrapper to extract context and parameters and call the corresponding DS100 method.
        /// </summary>
        /// <param name="loggerFactory"></param>
        /// <param name="pipeRequest">Request to handle</param>
        /// <returns>Serialized PipeResponse; its ErrorCode is the DS100 status of a failure</returns>
        internal static string ProcessDS100AuthDevicePipeRequest(ILoggerFactory loggerFactory, PipeRequest pipeRequest)
        {
            using var logContext = new LogContext(loggerFactory.GetLogger(), typeof(DS100AuthDeviceImpl));

            if (pipeRequest.Type != "IDS100AuthDevice")
            {
                throw new Exception($"Request Type must be IDS100AuthDevice");
            }

            var authDeviceInfo = JsonConvert.DeserializeObject<AuthDeviceInfo>(pipeRequest.Context);
            var ds100AuthDeviceImpl = new DS100AuthDeviceImpl(loggerFactory, authDeviceInfo);

            var pipeResponse = new PipeResponse
            {
                Type = pipeRequest.Type,
                Method = pipeRequest.Method
            };

            try
            {
                switch (pipeRequest.Method)
                {
                    case nameof(GetDeviceStatus):
                        pipeResponse.ReturnValue = JsonConvert.SerializeObject(ds100AuthDeviceImpl.GetDeviceStatus());
                        break;

                    case nameof(GetSeedRequestAttestationBytes):
                        pipeResponse.ReturnValue = JsonConvert.SerializeObject(ds100AuthDeviceImpl.GetSeedRequestAttestationBytes());
                        break;

                    case nameof(GetDeviceProfileAttestationBytes):
                        pipeResponse.ReturnValue = JsonConvert.SerializeObject(ds100AuthDeviceImpl.GetDeviceProfileAttestationBytes());
                        break;

                    case nameof(GetOtpCredentialsInfo):
                        pipeResponse.ReturnValue = JsonConvert.SerializeObject(ds100AuthDeviceImpl.GetOtpCredentialsInfo());
                        break;

                    case nameof(AddOtpCredential):
                        ds100AuthDeviceImpl.AddOtpCredential(JsonConvert.DeserializeObject<byte[]>(pipeRequest.Args));
                        break;

                    case nameof(DeleteOtpCredential):
                        ds100AuthDeviceImpl.DeleteOtpCredential(JsonConvert.DeserializeObject<string>(pipeRequest.Args));
                        break;

                    case nameof(GetOtp):
                        pipeResponse.ReturnValue = JsonConvert.SerializeObject(ds100AuthDeviceImpl.GetOtp(JsonConvert.DeserializeObject<string>(pipeRequest.Args)));
                        break;

                    case nameof(StartFirmwareUpdate):
                        pipeResponse.ReturnValue = JsonConvert.SerializeObject(ds100AuthDeviceImpl.StartFirmwareUpdate(JsonConvert.DeserializeObject<byte[]>(pipeRequest.Args)));
                        break;

                    case nameof(CancelFirmwareUpdate):
                        ds100AuthDeviceImpl.CancelFirmwareUpdate();
                        break;

                    case nameof(GetFirmwareUpdateStatus):
                        pipeResponse.ReturnValue = JsonConvert.SerializeObject(ds100AuthDeviceImpl.GetFirmwareUpdateStatus());
                        break;

                    case nameof(CloseFirmwareUpdate):
                        ds100AuthDeviceImpl.CloseFirmwareUpdate();
                        break;

                    case nameof(SetCurrentTime):
                        ds100AuthDeviceImpl.SetCurrentTime();
                        break;

                    default:
                        throw new Exception($"pipe request method \"{pipeRequest.Method}\" not supported");
                }
            }
            catch (StatusException ex)
            {
                // The proxy casts the code back to a Status.
                pipeResponse.ErrorCode = (int)ex.Status;
            }
            catch (Exception ex)
            {
                logContext.LogError($"Exception: {ex}");
                pipeResponse.ErrorCode = (int)Status.GeneralError;
            }

            return JsonConvert.SerializeObject(pipeResponse);
        }

        /// <inheritdoc/>
        public DS100DeviceStatus GetDeviceStatus()
        {
            using var logContext = new LogContext(Logger, typeof(DS100AuthDeviceImpl));

            var response = new GetDeviceStatusResponse(SendTokenMessage(TokenMessage.CreateGetDeviceStatusMessage()));

            return new DS100DeviceStatus
            {
                ProtocolVersion = response.ProtocolVersion,
                HwVersion = response.HwVersion,
                ChipId = response.ChipId,
                BtldrDrVersion = response.BtldrDrVersion,
                FwVersion = response.FwVersion,
                FwHash = response.FwHash,
                TokenTime = response.TokenTime,
                TokenSerialNumber = response.TokenSerialNumber,
                TokenState = response.TokenState
            };
        }

        /// <inheritdoc/>
        public byte[] GetSeedRequestAttestationBytes()
        {
            using var logContext = new LogContext(Logger, typeof(DS100AuthDeviceImpl));

            return new GetSeedRequestResponse(SendTokenMessage(TokenMessage.CreateGetSeedRequestMessage())).SeedRequestAttestationBytes;
        }

        /// <inheritdoc/>
        public byte[] GetDeviceProfileAttestationBytes()
        {
            using var logContext = new LogContext(Logger, typeof(DS100AuthDeviceImpl));

            return new GetDeviceProfileResponse(SendTokenMessage(TokenMessage.CreateGetDeviceProfileMessage())).DeviceProfileAttestationBytes;
        }

        /// <summary>
        /// Reads the credential count (first byte: credentials stored, second byte: the most the
        /// device holds), then each credential, a CBOR map with the keys of the seed object.
        /// </summary>
        public DS100OtpCredentialsInfo GetOtpCredentialsInfo()
        {
            using var logContext = new LogContext(Logger, typeof(DS100AuthDeviceImpl));

            using var hidDevice = new HidDevice(AuthDeviceInfo.DevicePath);
            var cid = OpenChannel(hidDevice);

            var countBytes = new GetOtpCredCountResponse(SendTokenMessage(hidDevice, cid, TokenMessage.CreateGetOtpCredCountMessage())).OtpCredCountBytes;

            var otpCredentials = Enumerable.Range(0, countBytes[0]).Select(index =>
            {
                var otpCredBytes = new GetOtpCredResponse(SendTokenMessage(hidDevice, cid, TokenMessage.CreateGetOtpCredMessage((byte)index))).OtpCredBytes;
                var otpCred = new DS100OtpSeedObject(otpCredBytes);

                return new DS100OtpCredentialInfo
                {
                    CredentialName = otpCred.CredentialName,
                    CredentialId = otpCred.CredentialId,
                    Tenant = otpCred.Tenant
                };
            }).ToArray();

            return new DS100OtpCredentialsInfo
            {
                MaxOtpCredentialCount = countBytes[1],
                OtpCredentials = otpCredentials
            };
        }

        /// <inheritdoc/>
        public void AddOtpCredential(byte[] ds100OtpSeedResponseBytes)
        {
            using var logContext = new LogContext(Logger, typeof(DS100AuthDeviceImpl));

            SendTokenMessage(TokenMessage.CreateSetSeedMessage(ds100OtpSeedResponseBytes));
        }

        /// <inheritdoc/>
        public void DeleteOtpCredential(string credentialId)
        {
            using var logContext = new LogContext(Logger, typeof(DS100AuthDeviceImpl));

            SendTokenMessage(TokenMessage.CreateDeleteOtpCredMessage(credentialId));
        }

        /// <inheritdoc/>
        public string GetOtp(string credentialId)
        {
            using var logContext = new LogContext(Logger, typeof(DS100AuthDeviceImpl));

            return new GetOtpResponse(SendTokenMessage(TokenMessage.CreateGetOtpMessage(credentialId))).Otp;
        }

        /// <summary>
        /// Starts the update on a channel of its own, which stays open until CloseFirmwareUpdate.
        /// </summary>
        public DS100FirmwareUpdateError StartFirmwareUpdate(byte[] firmwareBytes)
        {
            using var logContext = new LogContext(Logger, typeof(DS100AuthDeviceImpl));

            if (FirmwareUpdates.ContainsKey(AuthDeviceInfo.DevicePath))
            {
                return DS100FirmwareUpdateError.FirmwareUpdateAlreadyStarted;
            }

            var hidDevice = new HidDevice(AuthDeviceInfo.DevicePath);
            var updater = new DS100FirmwareUpdater(LoggerFactory, hidDevice, OpenChannel(hidDevice));
            FirmwareUpdates[AuthDeviceInfo.DevicePath] = (hidDevice, updater);

            updater.StartFirmwareUpdate(firmwareBytes);

            return DS100FirmwareUpdateError.None;
        }

        /// <inheritdoc/>
        public void CancelFirmwareUpdate()
        {
            using var logContext = new LogContext(Logger, typeof(DS100AuthDeviceImpl));

            if (FirmwareUpdates.TryGetValue(AuthDeviceInfo.DevicePath, out var firmwareUpdate))
            {
                firmwareUpdate.Updater.CancelFirmwareUpdate();
            }
        }

        /// <summary>
        /// Status of the device's update; Inactive when none was started.
        /// </summary>
        public DS100FirmwareUpdateStatus GetFirmwareUpdateStatus()
        {
            using var logContext = new LogContext(Logger, typeof(DS100AuthDeviceImpl));

            return FirmwareUpdates.TryGetValue(AuthDeviceInfo.DevicePath, out var firmwareUpdate)
                ? firmwareUpdate.Updater.GetFirmwareUpdateStatus()
                : new DS100FirmwareUpdateStatus { State = DS100FirmwareUpdateState.Inactive };
        }

        /// <summary>
        /// Releases the update and the channel it used.
        /// </summary>
        public void CloseFirmwareUpdate()
        {
            using var logContext = new LogContext(Logger, typeof(DS100AuthDeviceImpl));

            if (FirmwareUpdates.TryRemove(AuthDeviceInfo.DevicePath, out var firmwareUpdate))
            {
                firmwareUpdate.Updater.Dispose();
                firmwareUpdate.HidDevice.Dispose();
            }
        }

        /// <summary>
        /// Sets the token time to the current UTC time in Unix seconds.
        /// </summary>
        public void SetCurrentTime()
        {
            using var logContext = new LogContext(Logger, typeof(DS100AuthDeviceImpl));

            SendTokenMessage(TokenMessage.CreateSetTimeMessage(DateTimeOffset.UtcNow.ToUnixTimeSeconds()));
        }

        /// <summary>
        /// Reads one CTAPHID message holding a token message; a status other than Ok throws
        /// StatusException.
        /// </summary>
        internal static TokenMessage ReadTokenMessage(Func<byte[]> readHidReportFunc)
        {
            var tokenMessage = CtapHidMessage.ReadCtapHidMessage(readHidReportFunc).GetTokenMessage();

            if (tokenMessage.Status != Status.Ok)
            {
                throw new StatusException(tokenMessage.Status);
            }

            return tokenMessage;
        }

        /// <summary>
        /// Sends one token message on a channel of its own and returns the reply.
        /// </summary>
        private TokenMessage SendTokenMessage(TokenMessage request)
        {
            using var hidDevice = new HidDevice(AuthDeviceInfo.DevicePath);

            return SendTokenMessage(hidDevice, OpenChannel(hidDevice), request);
        }

        private static TokenMessage SendTokenMessage(HidDevice hidDevice, byte[] cid, TokenMessage request)
        {
            WriteCtapHidMessage(hidDevice, new CtapHidMessage(cid, (byte)CtapHidCommand.CTAPHID_MSG, request.GetBytes()));

            return ReadTokenMessage(hidDevice.ReadHidReport);
        }

        /// <summary>
        /// CTAPHID_INIT with a random nonce on the broadcast channel; replies to other nonces are
        /// skipped. Returns the channel ID the device assigned.
        /// </summary>
        private static byte[] OpenChannel(HidDevice hidDevice)
        {
            var nonce = RandomNumberGenerator.GetBytes(8);

            WriteCtapHidMessage(hidDevice, new CtapHidMessage(BroadcastCid, (byte)CtapHidCommand.CTAPHID_INIT, nonce));

            CtapHidInitResponse initResponse;
            do
            {
                initResponse = new CtapHidInitResponse(CtapHidMessage.ReadCtapHidMessage(hidDevice.ReadHidReport));
            }
            while (!initResponse.Nonce.SequenceEqual(nonce));

            return initResponse.Cid;
        }

        private static void WriteCtapHidMessage(HidDevice hidDevice, CtapHidMessage ctapHidMessage)
        {
            foreach (var packet in ctapHidMessage.Packets)
            {
                hidDevice.WriteHidReport(packet.GetBytes());
            }
        }
    }
}
