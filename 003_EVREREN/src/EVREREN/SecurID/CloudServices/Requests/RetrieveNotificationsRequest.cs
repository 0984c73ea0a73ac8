/*
 * Adds a ref_id to the sdk_id and user_id keys inherited from UserIdRequest.
 */
using Newtonsoft.Json;

namespace EVREREN.SecurID.CloudServices.Requests;

internal class RetrieveNotificationsRequest : UserIdRequest
{
    private const string JsonPropertyNameRefId = "ref_id";

    [JsonProperty(JsonPropertyNameRefId)]
    public string RefId { get; set; }
}
