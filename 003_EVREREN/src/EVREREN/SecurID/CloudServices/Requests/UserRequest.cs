/*
 * Abstract base adding a "user" string key on top of sdk_id.
 */
using Newtonsoft.Json;

namespace EVREREN.SecurID.CloudServices.Requests;

internal abstract class UserRequest : Request
{
    private const string JsonPropertyNameUser = "user";

    [JsonProperty(JsonPropertyNameUser)]
    public string User { get; set; }
}
