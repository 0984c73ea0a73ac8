/*
 * Full enrollment body: it adds code and factors to the sdk_id, user and device keys inherited
 * through DeviceRequest and UserRequest.
 */
using EVREREN.SecurID.CloudServices.Models;
using Newtonsoft.Json;

namespace EVREREN.SecurID.CloudServices.Requests;

internal class EnrollDeviceRequest : DeviceRequest
{
    private const string JsonPropertyNameCode = "code";
    private const string JsonPropertyNameFactors = "factors";

    [JsonProperty(JsonPropertyNameCode)]
    public string Code { get; set; }

    [JsonProperty(JsonPropertyNameFactors)]
    public FactorsInfo Factors { get; set; } 
}
