/*
 * Concrete request carrying sdk_id and user_id, passed directly to the unenroll, factor-policy and
 * stored-notification calls.
 */
using Newtonsoft.Json;

namespace EVREREN.SecurID.CloudServices.Requests;

internal class UserIdRequest : Request
{
    private const string JsonPropertyNameUserUuid = "user_id";

    [JsonProperty(JsonPropertyNameUserUuid)]
    public string UserUuid { get; set; }
}
