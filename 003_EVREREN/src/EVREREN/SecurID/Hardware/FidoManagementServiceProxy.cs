using System;
using System.Text;
using Newtonsoft.Json;
using EVREREN.SecurID.Logging;
using EVREREN.SecurID.Pipes;

namespace EVREREN.SecurID.Hardware
{
    /// <summary>
    /// FidoManagementServiceProxy
    /// Client side of pipe between FidoManagementServiceProxy and FidoManagementServiceImpl
    /// </summary>
    internal class FidoManagementServiceProxy : LoggableObject, IFidoManagementService
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="loggerFactory"></param>
        /// <param name="pipeName"></param>
        /// <exception cref="ArgumentNullException"><paramref name="pipeName"/> is null</exception>
        public FidoManagementServiceProxy(ILoggerFactory loggerFactory, string pipeName) : base(loggerFactory)
        {
            using var logContext = new LogContext(Logger, typeof(FidoManagementServiceProxy));

            _pipeName = (pipeName ?? throw new ArgumentNullException(nameof(pipeName)));
        }

        /// <summary>
        /// Asks the service over the pipe to start a helper process. pipeName is the helper's own
        /// pipe, not this proxy's pipe.
        /// </summary>
        public bool LaunchPrivoDorHelper(string workingDirectory, int parentPid, string pipeName)
        {
            using var logContext = new LogContext(Logger, typeof(FidoManagementServiceProxy));
            
            if (workingDirectory == null)
            {
                throw new ArgumentNullException(nameof(workingDirectory));
            }

            if (pipeName == null)
            {
                throw new ArgumentNullException(nameof(pipeName));
            }

            var args = new LaunchPrivoDorHelperArgs
            {
                WorkingDirectory = workingDirectory,
                ParentPid = parentPid,
                PipeName = pipeName
            };

            return TryFunc(logContext, () =>
            {
                // No context is sent; everything the service needs is in the serialized args.
                return SendPipeRequest<bool>("IFidoManagementService", nameof(LaunchPrivoDorHelper), null, JsonConvert.SerializeObject(args));
            });
         
        }


        private readonly string _pipeName;

        // Try to execute a given func and catch any exceptions. Returns the value returned from func
        private T TryFunc<T>(LogContext logContext, Func<T> func)
        {
            try
            {
                return func();
            }

            catch (Exception exception)
            {
                logContext.LogError($"Exception caught: {exception}");
                throw;
            }
        }


        /// <summary>
        /// Sends request over pipe as PipeRequest and deserializes response
        /// </summary>
        /// <typeparam name="T">Response data type</typeparam>
        /// <param name="type">full type name of request</param>
        /// <param name="method">method to be executed</param>
        /// <param name="serializedContext">Serialized context (if needed)</param>
        /// <param name="serializedArgs">Serialized arguments (if needed)</param>
        /// <returns>deserialized response</returns>
        private T SendPipeRequest<T>(string type, string method, string serializedContext = null, string serializedArgs = null)
        {
            var client = new PipeClient(LoggerFactory, _pipeName);

            string serializedRequest = PipeRequest.CreateSerializedPipeRequest(type, method, serializedContext, serializedArgs);
            byte[] requestBytes = Encoding.UTF8.GetBytes(serializedRequest);

            byte[] responseBytes = client.SendRequest(requestBytes);
            string response = Encoding.UTF8.GetString(responseBytes);

            PipeResponse pipeResponse = JsonConvert.DeserializeObject<PipeResponse>(response);
            if (pipeResponse.ErrorCode != 0)
            {
                // Unlike the device proxies, any nonzero code becomes a plain Exception carrying
                // only the code.
                throw new Exception($"Pipe returned error code {pipeResponse.ErrorCode}");
            }

            return JsonConvert.DeserializeObject<T>(pipeResponse.ReturnValue);
        }
    }
}
