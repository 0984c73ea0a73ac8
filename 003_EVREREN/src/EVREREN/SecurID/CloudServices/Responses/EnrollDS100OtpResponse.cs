/*
 * Adds a seed_response string to the errcode and errmessage fields inherited from Response.
 */
namespace EVREREN.SecurID.CloudServices.Responses;
using Newtonsoft.Json;

internal class EnrollDS100OtpResponse : Response
{
    private const string JsonPropertyNameSeedResponse = "seed_response";

    [JsonProperty(JsonPropertyNameSeedResponse)]
    public string SeedResponse { get; set; }
}
