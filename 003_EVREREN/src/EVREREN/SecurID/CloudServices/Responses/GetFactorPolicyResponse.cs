/*
 * Factor-policy reply carrying the user identity and PIN policy; either is null when the server
 * omits its key.
 */
using Newtonsoft.Json;
using EVREREN.SecurID.CloudServices.Models;

namespace EVREREN.SecurID.CloudServices.Responses;

internal class GetFactorPolicyResponse : Response
{
    private const string JsonPropertyNameUser = "user";
    private const string JsonPropertyNamePinPolicy = "pin_policy"; 

    [JsonProperty(JsonPropertyNameUser)] 
    public UserInfo User { get; set; }

    [JsonProperty(JsonPropertyNamePinPolicy)]
    public PinPolicy PinPolicy { get; set; }
}
