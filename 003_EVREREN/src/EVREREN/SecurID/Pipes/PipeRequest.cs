using Newtonsoft.Json;

namespace EVREREN.SecurID.Pipes
{
    /// <summary>
    /// A request sent over a pipe as JSON: the interface (Type) and method to run, the serialized
    /// context (the AuthDeviceInfo of the device) and the serialized arguments.
    /// </summary>
    internal class PipeRequest
    {
        public string Type { get; set; }

        public string Method { get; set; }

        public string Context { get; set; }

        public string Args { get; set; }

        /// <summary>
        /// Serializes a request to the JSON the pipe server reads.
        /// </summary>
        internal static string CreateSerializedPipeRequest(string type, string method, string serializedContext, string serializedArgs)
        {
            return JsonConvert.SerializeObject(new PipeRequest
            {
                Type = type,
                Method = method,
                Context = serializedContext,
                Args = serializedArgs
            });
        }
    }
}
