/*
 * Holds the four factor entries exchanged under "factors". Each is typed object, so any JSON shape
 * is accepted, and on reading, Newtonsoft turns a JSON object into a JObject rather than a typed
 * model.
 */
using Newtonsoft.Json;

namespace EVREREN.SecurID.CloudServices.Models;

internal class FactorsInfo
{
    private const string JsonPropertyNameApprove = "approve";
    private const string JsonPropertyNameBiometric = "biometric";
    private const string JsonPropertyNameQrCode = "qrcode";
    private const string JsonPropertyNameOtp = "otp";

    [JsonProperty(JsonPropertyNameApprove)]
    public object Approve { get; set; }

    [JsonProperty(JsonPropertyNameBiometric)]
    public object Biometric { get; set; }

    [JsonProperty(JsonPropertyNameQrCode)]
    public object QrCode { get; set; }

    [JsonProperty(JsonPropertyNameOtp)]
    public object Otp { get; set; }
}
