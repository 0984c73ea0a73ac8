using System;
using System.Text;
using Newtonsoft.Json;
using EVREREN.SecurID.Logging;
using EVREREN.SecurID.Pipes;

namespace EVREREN.SecurID.Hardware
{
    /// <summary>
    /// FakeAuthDeviceCollectionProxy
    /// Client side of pipe between FakeAuthDeviceCollectionProxy and FakeAuthDeviceCollectionImpl
    /// </summary>
    internal class FakeAuthDeviceCollectionProxy : LoggableObject, IFakeAuthDeviceCollection
    {
        /// <summary>
        /// Name of the pipe opened for each request; nothing checks it for null here.
        /// </summary>
        private readonly string _pipeName;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="loggerFactory"></param>
        /// <param name="pipeName"></param>
        internal FakeAuthDeviceCollectionProxy(ILoggerFactory loggerFactory, string pipeName) : base(loggerFactory)
        {
            using var logContext = new LogContext(Logger, typeof(FakeAuthDeviceCollectionProxy));
            _pipeName = pipeName;
        }


        /// <summary>
        /// Asks the pipe server for the list of devices. No context or arguments are sent.
        /// </summary>
        public AuthDeviceInfo[] GetAuthDevicesInfo()
        {
            using var logContext = new LogContext(Logger, typeof(FakeAuthDeviceCollectionProxy));
            try
            {
                // The type string must match the one the server dispatches on, so it is spelled
                // out instead of using nameof.
                FakeAuthDeviceCollectionProxy proxy = this;
                string type = "IFakeAuthDeviceCollection";
                string method = nameof(GetAuthDevicesInfo);
                string serializedContext = null, serializedArgs = null;
                return proxy.SendPipeRequest<AuthDeviceInfo[]>(type, method, serializedContext, serializedArgs);
            }
            catch (Exception ex)
            {
                // The exception is logged here and then rethrown unchanged to the caller.
                logContext.LogError($"Exception caught: {ex}");
                throw;
            }
        }

        /// <summary>
        /// Sends request over pipe as PipeRequest and deserializes response as a T
        /// </summary>
        /// <param name="type">full type name of request</param>
        /// <param name="method">method to be executed</param>
        /// <param name="serializedContext">Serialized context (if needed)</param>
        /// <param name="serializedArgs">Serialized arguments (if needed)</param>
        /// <returns>deserialized response as a T</returns>
        protected T SendPipeRequest<T>(string type, string method, string serializedContext = null, string serializedArgs = null)
        {
            // A new pipe client is created for every request, so no connection state is kept
            // between calls.
            var client = new PipeClient(LoggerFactory, _pipeName);

            string serializedRequest = PipeRequest.CreateSerializedPipeRequest(type, method, serializedContext, serializedArgs);
            byte[] requestBytes = Encoding.UTF8.GetBytes(serializedRequest);

            byte[] responseBytes = client.SendRequest(requestBytes);
            string response = Encoding.UTF8.GetString(responseBytes);

            PipeResponse pipeResponse = JsonConvert.DeserializeObject<PipeResponse>(response);
            // Any nonzero error code becomes an AuthDeviceException and the return value is
            // ignored.
            if (pipeResponse.ErrorCode != 0)
            {
                throw new AuthDeviceException(pipeResponse.ErrorCode);
            }

            // When ErrorCode is 0 the server is expected to have filled in ReturnValue.
            return JsonConvert.DeserializeObject<T>(pipeResponse.ReturnValue);
        }
    }
}
