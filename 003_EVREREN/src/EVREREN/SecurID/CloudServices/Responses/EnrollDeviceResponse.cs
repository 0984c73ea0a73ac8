/*
 * Enrollment reply that returns, besides errcode and errmessage, the factors block, the user
 * identity and the PIN policy; each object stays null when its key is absent.
 */
using Newtonsoft.Json;
using EVREREN.SecurID.CloudServices.Models;

namespace EVREREN.SecurID.CloudServices.Responses;

internal class EnrollDeviceResponse : Response
{
    private const string JsonPropertyNameFactors = "factors"; 
    private const string JsonPropertyNameUserInfo = "user"; 
    private const string JsonPropertyNamePinPolicy = "pin_policy"; 

    [JsonProperty(JsonPropertyNameFactors)]
    public FactorsInfo Factors { get; set; }

    [JsonProperty(JsonPropertyNameUserInfo)]
    public UserInfo UserInfo { get; set; }

    [JsonProperty(JsonPropertyNamePinPolicy)]
    public PinPolicy PinPolicy { get; set; }
}
