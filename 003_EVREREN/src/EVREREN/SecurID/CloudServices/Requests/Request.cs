/*
 * Root of the request hierarchy; every subclass writes its SdkId under "sdk_id".
 */
using Newtonsoft.Json;

namespace EVREREN.SecurID.CloudServices.Requests;

internal abstract class Request
{
    private const string JsonPropertyNameSdkId = "sdk_id";

    [JsonProperty(JsonPropertyNameSdkId)]
    public string SdkId { get; set; }
}
