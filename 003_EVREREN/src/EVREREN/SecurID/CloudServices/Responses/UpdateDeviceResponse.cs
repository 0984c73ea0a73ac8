/*
 * Update reply that adds only the factors block to errcode and errmessage; the block is null when
 * absent.
 */
using Newtonsoft.Json;
using EVREREN.SecurID.CloudServices.Models;

namespace EVREREN.SecurID.CloudServices.Responses;

internal class UpdateDeviceResponse : Response
{
    private const string JsonPropertyNameFactors = "factors";

    [JsonProperty(JsonPropertyNameFactors)]
    public FactorsInfo Factors { get; set; }
}
