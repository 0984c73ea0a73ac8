/*
 * Body of the DS100 OTP enrollment call, serialized by Newtonsoft.Json. Unlike the CloudServices
 * requests built on Request, it derives from no base, so no sdk_id or user_id key is written.
 */
namespace EVREREN.SecurID.CloudServices.Requests;
using Newtonsoft.Json;

internal class EnrollDS100OtpRequest
{
    private const string JsonPropertyNameUser = "user";
    private const string JsonPropertyNameCode = "code";
    private const string JsonPropertyNamePin = "pin";
    private const string JsonPropertyNameName = "name";
    private const string JsonPropertyLocaleName = "locale";
    private const string JsonPropertyNameSeedRequest = "seed_request";

    /// <summary>
    /// Written under "user" like UserRequest.User, but the two types are unrelated, so changing one
    /// does not affect the other.
    /// </summary>
    [JsonProperty(JsonPropertyNameUser)]
    public string User { get; set; }

    [JsonProperty(JsonPropertyNameCode)]
    public string Code { get; set; }

    [JsonProperty(JsonPropertyNamePin)]
    public string Pin { get; set; }

    [JsonProperty(JsonPropertyNameName)]
    public string Name { get; set; }

    [JsonProperty(JsonPropertyLocaleName)]
    public string Locale { get; set; }

    /// <summary>
    /// EnrollDS100OtpAsync returns EnrollDS100OtpResponse, whose SeedResponse string is the
    /// counterpart of this field.
    /// </summary>
    [JsonProperty(JsonPropertyNameSeedRequest)]
    public string SeedRequest { get; set; }
}
