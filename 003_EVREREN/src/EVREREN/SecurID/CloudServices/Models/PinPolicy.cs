/*
 * PIN rules read from enrollment and factor-policy replies; a missing key leaves PinRequired false
 * and PinMinimumLength 0.
 */
using Newtonsoft.Json;

namespace EVREREN.SecurID.CloudServices.Models;

internal class PinPolicy
{
    private const string JsonPropertyNamePinRequired = "pin_required";
    private const string JsonPropertyNamePinMinimumLength = "pin_minimum_length";

    [JsonProperty(JsonPropertyNamePinRequired)]
    public bool PinRequired { get; set; }

    [JsonProperty(JsonPropertyNamePinMinimumLength)]
    public int PinMinimumLength { get; set; }
}
