/*
 * Abstract base that adds a device block to the sdk_id and user keys; EnrollDeviceRequest derives
 * from it.
 */
using EVREREN.SecurID.CloudServices.Models;
using Newtonsoft.Json;

namespace EVREREN.SecurID.CloudServices.Requests;

internal abstract class DeviceRequest : UserRequest
{
    private const string JsonPropertyNameDevice = "device";

    [JsonProperty(JsonPropertyNameDevice)]
    public DeviceInfo Device { get; set; }
}
