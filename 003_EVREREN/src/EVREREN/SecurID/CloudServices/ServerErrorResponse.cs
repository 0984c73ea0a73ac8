using Newtonsoft.Json;

namespace EVREREN.SecurID.CloudServices
{
    /// <summary>
    /// Shape of the body of a Bad Request reply, with both fields read from the lowercase JSON
    /// names.
    /// </summary>
    internal class ServerErrorResponse
    {
        /// <summary>
        /// Name of the JSON property containing the code.
        /// </summary>
        private const string JsonPropertyNameCode = "code";

        /// <summary>
        /// Name of the JSON property containing the message.
        /// </summary>
        private const string JsonPropertyNameMessage = "message";

        /// <summary>
        /// code of the error we recived from server
        /// </summary>
        [JsonProperty(JsonPropertyNameCode)]
        public string Code { get; set; }

        /// <summary>
        /// message is the detailed information about the error from server
        /// </summary>
        [JsonProperty(JsonPropertyNameMessage)]
        public string Message { get; set; }
    }
}
