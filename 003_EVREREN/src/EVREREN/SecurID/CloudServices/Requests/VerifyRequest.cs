/*
 * Body sent by VerifyApproveAsync and VerifyBiometricAsync: sdk_id and user_id from the base, plus
 * ref_id, token and a free-text status string.
 */
using Newtonsoft.Json;

namespace EVREREN.SecurID.CloudServices.Requests;

internal class VerifyRequest : UserIdRequest
{
    private const string JsonPropertyNameRefId = "ref_id";
    private const string JsonPropertyNameToken = "token";
    private const string JsonPropertyNameStatus = "status";

    [JsonProperty(JsonPropertyNameRefId)]
    public string RefId { get; set; }

    [JsonProperty(JsonPropertyNameToken)]
    public string Token { get; set; }

    [JsonProperty(JsonPropertyNameStatus)]
    public string Status { get; set; }
}
