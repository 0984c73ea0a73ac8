/*
 * The public key exponent "e" and modulus "n" arrive as nullable strings from the JSON reply.
 */
using Newtonsoft.Json;
using System.Security.Cryptography;

namespace EVREREN.SecurID.CloudServices.Responses;

internal class GetServerPublicKeyResponse : Response
{
    private const string JsonPropertyNameServerPublicKeyExponent = "e";
    private const string JsonPropertyNameServerPublicKeyModulus = "n";

    [JsonProperty(JsonPropertyNameServerPublicKeyExponent)]
    public string? ServerPublicKeyExponent { get; set; }

    [JsonProperty(JsonPropertyNameServerPublicKeyModulus)]
    public string? ServerPublicKeyModulus { get; set; }

    /// <summary>
    /// Unlike the two string fields, this property has no JSON key name; it is a settable slot for
    /// an RSACng object.
    /// </summary>
    public RSACng? ServerPublicKey { get; set; }
}
