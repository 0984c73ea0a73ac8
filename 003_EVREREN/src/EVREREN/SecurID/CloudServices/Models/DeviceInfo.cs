/*
 * Describes the device inside DeviceRequest and UpdateDeviceRequest bodies and is serialized by
 * Newtonsoft.Json under the snake_case names held in the constants.
 */
using Newtonsoft.Json;

namespace EVREREN.SecurID.CloudServices.Models;

internal class DeviceInfo
{
    private const string JsonPropertyNameAppId = "app_id";
    private const string JsonPropertyNameName = "name";
    private const string JsonPropertyNameOsType = "os_type";
    private const string JsonPropertyNameLocale = "locale";
    private const string JsonPropertyNameRegToken = "reg_token";
    private const string JsonPropertyNameAppVersion = "app_version";
    private const string JsonPropertyNameSdkVersion = "sdk_version";
    private const string JsonPropertyNameEnvironment = "environment";

    /// <summary>
    /// Every property is a non-nullable string, yet with default settings Newtonsoft writes an
    /// unset one as a JSON null.
    /// </summary>
    [JsonProperty(JsonPropertyNameAppId)]
    public string AppId { get; set; }

    [JsonProperty(JsonPropertyNameName)]
    public string Name { get; set; }

    [JsonProperty(JsonPropertyNameOsType)]
    public string OsType { get; set; }

    /// <summary>
    /// The property name differs from its JSON key: PushNotificationChannelUri is written as
    /// "reg_token", so renaming the constant changes the wire format.
    /// </summary>
    [JsonProperty(JsonPropertyNameRegToken)]
    public string PushNotificationChannelUri { get; set; }

    [JsonProperty(JsonPropertyNameLocale)]
    public string Locale { get; set; }

    [JsonProperty(JsonPropertyNameAppVersion)]
    public string AppVersion { get; set; }

    [JsonProperty(JsonPropertyNameSdkVersion)]
    public string SdkVersion { get; set; }

    [JsonProperty(JsonPropertyNameEnvironment)]
    public string Environment { get; set; }
}
