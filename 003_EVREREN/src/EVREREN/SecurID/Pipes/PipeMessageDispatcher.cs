using System;
using Newtonsoft.Json;
using EVREREN.SecurID.Hardware;
using EVREREN.SecurID.Logging;

namespace EVREREN.SecurID.Pipes
{
    /// <summary>
    /// Routes a serialized PipeRequest by its Type to the in-process device that handles it.
    /// </summary>
    internal static class PipeMessageDispatcher
    {
        /// <summary>
        /// Handles one serialized request and returns the serialized PipeResponse. A request that
        /// cannot be handled (unknown Type, unreadable message, failure outside the device
        /// handler) gets ErrorCode -999.
        /// </summary>
        internal static string DispatchMessage(ILoggerFactory loggerFactory, string message)
        {
            using var logContext = new LogContext(loggerFactory.GetLogger(), typeof(PipeMessageDispatcher));

            PipeRequest pipeRequest = null;

            try
            {
                pipeRequest = JsonConvert.DeserializeObject<PipeRequest>(message);

                switch (pipeRequest.Type)
                {
                    case "IFidoKeyAuthDevice":
                        return FidoKeyAuthDeviceImpl.ProcessFidoKeyAuthDevicePipeRequest(loggerFactory, pipeRequest);

                    case "IDS100AuthDevice":
                        return DS100AuthDeviceImpl.ProcessDS100AuthDevicePipeRequest(loggerFactory, pipeRequest);

                    default:
                        throw new Exception($"pipe request type \"{pipeRequest.Type}\" not supported");
                }
            }
            catch (Exception ex)
            {
                logContext.LogError($"Exception: {ex}");

                return JsonConvert.SerializeObject(new PipeResponse
                {
                    Type = pipeRequest?.Type,
                    Method = pipeRequest?.Method,
                    ErrorCode = PipeResponse.UnexpectedError
                });
            }
        }
    }
}
