/*
 * A notification payload read with Newtonsoft.Json. It shares tenant_id, user_id, ref_id, factor,
 * app_name and confirm_code with StoredNotification, but adds category and lacks sdk_id, token,
 * confirm_method and confirm_codes.
 */
using Newtonsoft.Json;

namespace EVREREN.SecurID.CloudServices.Models;

internal class WnsNotification
{
    private const string JsonPropertyNameTenantId = "tenant_id";
    private const string JsonPropertyNameUserUuid = "user_id";
    private const string JsonPropertyNameRefId = "ref_id";
    private const string JsonPropertyNameFactor = "factor";
    private const string JsonPropertyNameAppName = "app_name";
    private const string JsonPropertyNameConfirmCode = "confirm_code";
    private const string JsonPropertyNameCategory = "category";

    [JsonProperty(JsonPropertyNameTenantId)]
    public string TenantId { get; set; }

    /// <summary>
    /// Named UserUuid here but UserId in StoredNotification; both are bound to "user_id".
    /// </summary>
    [JsonProperty(JsonPropertyNameUserUuid)]
    public string UserUuid { get; set; }

    [JsonProperty(JsonPropertyNameRefId)]
    public string RefId { get; set; }

    [JsonProperty(JsonPropertyNameFactor)]
    public string Factor { get; set; }

    [JsonProperty(JsonPropertyNameAppName)]
    public string AppName { get; set; }

    [JsonProperty(JsonPropertyNameConfirmCode)]
    public string ConfirmCode { get; set; }

    [JsonProperty(JsonPropertyNameCategory)]
    public string Category { get; set; }
}
