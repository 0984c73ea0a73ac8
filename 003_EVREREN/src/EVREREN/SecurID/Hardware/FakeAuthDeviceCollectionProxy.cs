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
            return JsonConvert.DeserializeObject<T>(AuthDeviceProxy.SendPipeRequest(LoggerFactory, _pipeName, type, method, serializedContext, serializedArgs));
        }
    }
}
