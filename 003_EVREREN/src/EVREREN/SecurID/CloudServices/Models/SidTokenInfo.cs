/*
 * Token data keyed seed, sn, length and interval. Seed and Sn stay strings, while Length and
 * Interval are integers that stay 0 when their keys are absent.
 */
namespace EVREREN.SecurID.CloudServices.Models;
using Newtonsoft.Json;

internal class SidTokenInfo
{
    private const string JsonPropertyNameSeed = "seed";
    private const string JsonPropertyNameSn = "sn";
    private const string JsonPropertyNameLength = "length";
    private const string JsonPropertyNameInterval = "interval";

    [JsonProperty(JsonPropertyNameSeed)]
    public string Seed { get; set; }

    [JsonProperty(JsonPropertyNameSn)]
    public string Sn { get; set; }

    [JsonProperty(JsonPropertyNameLength)]
    public int Length { get; set; }

    [JsonProperty(JsonPropertyNameInterval)]
    public int Interval { get; set; }
}
