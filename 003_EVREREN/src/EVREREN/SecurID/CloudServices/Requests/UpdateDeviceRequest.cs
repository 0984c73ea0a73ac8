/*
 * Device update body. It derives from UserIdRequest and so names the user by user_id, whereas
 * enrollment uses the "user" string, and it then adds device and factors.
 */
using EVREREN.SecurID.CloudServices.Models;
using Newtonsoft.Json;

namespace EVREREN.SecurID.CloudServices.Requests;

internal class UpdateDeviceRequest : UserIdRequest
{
    private const string JsonPropertyNameDevice = "device";
    private const string JsonPropertyNameFactors = "factors";

    [JsonProperty(JsonPropertyNameDevice)]
    public DeviceInfo Device { get; set; }

    [JsonProperty(JsonPropertyNameFactors)]
    public FactorsInfo Factors { get; set; }
}
