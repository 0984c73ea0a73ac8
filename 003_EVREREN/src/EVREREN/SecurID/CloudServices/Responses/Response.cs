/*
 * Base reply type that every response inherits, giving all of them errcode and errmessage; a
 * missing errcode leaves ErrorCode 0.
 */
using Newtonsoft.Json;

namespace EVREREN.SecurID.CloudServices.Responses;

internal class Response
{
    private const string JsonPropertyNameErrorCode = "errcode";
    private const string JsonPropertyNameErrorMessage = "errmessage";

    [JsonProperty(JsonPropertyNameErrorCode)]
    public int ErrorCode { get; set; }

    [JsonProperty(JsonPropertyNameErrorMessage)] 
    public string ErrorMessage { get; set; }
}
