/*
 * A notification as it arrives in the notifications array of RetrieveStoredNotificationsResponse,
 * read with Newtonsoft.Json. It is public, while the other models here are internal.
 */
using Newtonsoft.Json;

namespace EVREREN.SecurID.CloudServices.Models;

public class StoredNotification
{
    private const string JsonPropertyNameTenantId = "tenant_id";
    private const string JsonPropertyNameSdkId = "sdk_id";
    private const string JsonPropertyNameUserId = "user_id";
    private const string JsonPropertyNameRefId = "ref_id";
    private const string JsonPropertyNameToken = "token";
    private const string JsonPropertyNameFactor = "factor";
    private const string JsonPropertyNameAppName = "app_name";
    private const string JsonPropertyNameConfirmCode = "confirm_code";
    private const string JsonPropertyNameConfirmMethod = "confirm_method";
    private const string JsonPropertyNameConfirmCodes = "confirm_codes";

    [JsonProperty(JsonPropertyNameTenantId)]
    public string TenantId { get; set; }

    [JsonProperty(JsonPropertyNameSdkId)]
    public string SdkId { get; set; }

    /// <summary>
    /// The same "user_id" key fills UserUuid in UserInfo and WnsNotification, so code moving values
    /// between them must map UserId to UserUuid by hand.
    /// </summary>
    [JsonProperty(JsonPropertyNameUserId)]
    public string UserId { get; set; }

    [JsonProperty(JsonPropertyNameRefId)]
    public string RefId { get; set; }

    [JsonProperty(JsonPropertyNameToken)]
    public string Token { get; set; }

    [JsonProperty(JsonPropertyNameFactor)]
    public string Factor { get; set; }

    [JsonProperty(JsonPropertyNameAppName)]
    public string AppName { get; set; }

    [JsonProperty(JsonPropertyNameConfirmCode)]
    public string ConfirmCode { get; set; }

    /// <summary>
    /// Newtonsoft maps the confirm_method value onto AuthChallengeConfirmationMethod by default. A
    /// name such as "Input" or the integer 2 both give Input, an unknown name throws during
    /// deserialization, and a missing key leaves None (0).
    /// </summary>
    [JsonProperty(JsonPropertyNameConfirmMethod)]
    public EVREREN.SecurID.AuthChallengeConfirmationMethod ConfirmCodeMethod { get; set; }

    /// <summary>
    /// Stays null when the key is absent, so check it before iterating even when the method is
    /// Choice.
    /// </summary>
    [JsonProperty(JsonPropertyNameConfirmCodes)]
    public string[] ConfirmCodes { get; set; }
}
