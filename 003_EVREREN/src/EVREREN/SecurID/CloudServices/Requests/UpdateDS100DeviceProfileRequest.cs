/*
 * Sends only a profile string under "profile"; it has no base class, so no sdk_id is written.
 */
namespace EVREREN.SecurID.CloudServices.Requests;
using Newtonsoft.Json;

internal class UpdateDS100DeviceProfileRequest
{
    private const string JsonPropertyNameProfile = "profile";
    [JsonProperty(JsonPropertyNameProfile)]
    public string DeviceProfile { get; set; }
}
