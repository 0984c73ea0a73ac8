/*
 * User identity from server replies; the "user_id" key fills UserUuid, the same key that
 * UserIdRequest writes from its own UserUuid.
 */
using Newtonsoft.Json;

namespace EVREREN.SecurID.CloudServices.Models;

internal class UserInfo
{
    private const string JsonPropertyNameEmail = "email";
    private const string JsonPropertyNameUserUuid = "user_id";

    [JsonProperty(JsonPropertyNameEmail)]
    public string Email { get; set; }

    [JsonProperty(JsonPropertyNameUserUuid)]
    public string UserUuid { get; set; }
}
