using System.Text;
using Newtonsoft.Json;
using EVREREN.SecurID.Logging;
using EVREREN.SecurID.Pipes;

namespace EVREREN.SecurID.Hardware
{
    /// <summary>
    /// Base of the devices reached through a pipe: the elevated helper's or the simulator's.
    /// </summary>
    internal abstract class AuthDeviceProxy : LoggableObject, IAuthDevice
    {
        /// <summary>
        /// Pipe of the server; null when no helper is running.
        /// </summary>
        private readonly string _pipeName;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="loggerFactory"></param>
        /// <param name="authDeviceInfo">authDeviceInfo from device collection</param>
        /// <param name="pipeName">pipe of the server</param>
        protected AuthDeviceProxy(ILoggerFactory loggerFactory, AuthDeviceInfo authDeviceInfo, string pipeName) : base(loggerFactory)
        {
            using var logContext = new LogContext(Logger, typeof(AuthDeviceProxy));

            AuthDeviceInfo = authDeviceInfo;
            _pipeName = pipeName;
        }

        /// <inheritdoc/>
        public AuthDeviceInfo AuthDeviceInfo { get; }

        /// <summary>
        /// The device can be reached only when there is a pipe server to send the requests to.
        /// </summary>
        public bool CanAccessHardware => _pipeName != null;

        /// <inheritdoc/>
        public AuthDeviceProperties GetAuthDeviceProperties()
        {
            using var logContext = new LogContext(Logger, typeof(AuthDeviceProxy));

            return AuthDeviceProperties.Read(AuthDeviceInfo);
        }

        /// <summary>
        /// Sends request over pipe as PipeRequest and deserializes response as a T
        /// </summary>
        protected T SendPipeRequest<T>(string type, string method, string serializedContext = null, string serializedArgs = null)
        {
            return JsonConvert.DeserializeObject<T>(SendPipeRequest(LoggerFactory, _pipeName, type, method, serializedContext, serializedArgs));
        }

        /// <summary>
        /// Sends request over pipe as PipeRequest for a method without a return value
        /// </summary>
        protected void SendPipeRequest(string type, string method, string serializedContext = null, string serializedArgs = null)
        {
            SendPipeRequest(LoggerFactory, _pipeName, type, method, serializedContext, serializedArgs);
        }

        /// <summary>
        /// Sends request over pipe as PipeRequest and returns the serialized return value of the
        /// response
        /// </summary>
        /// <param name="loggerFactory"></param>
        /// <param name="pipeName">pipe of the server</param>
        /// <param name="type">full type name of request</param>
        /// <param name="method">method to be executed</param>
        /// <param name="serializedContext">Serialized context (if needed)</param>
        /// <param name="serializedArgs">Serialized arguments (if needed)</param>
        /// <returns>serialized return value</returns>
        internal static string SendPipeRequest(ILoggerFactory loggerFactory, string pipeName, string type, string method, string serializedContext, string serializedArgs)
        {
            // A new pipe client is created for every request, so no connection state is kept
            // between calls.
            var client = new PipeClient(loggerFactory, pipeName);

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
            return pipeResponse.ReturnValue;
        }
    }
}
