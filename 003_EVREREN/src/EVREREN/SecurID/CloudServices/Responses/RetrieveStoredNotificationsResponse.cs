/*
 * Wraps the notifications array, which is nullable, so an absent key yields null rather than an
 * empty array.
 */
using Newtonsoft.Json;
using EVREREN.SecurID.CloudServices.Models;

namespace EVREREN.SecurID.CloudServices.Responses;

internal class RetrieveStoredNotificationsResponse : Response
{
    private const string JsonPropertyNameNotifications = "notifications";

    [JsonProperty(JsonPropertyNameNotifications)]
    public StoredNotification[]? StoredNotifications { get; set; }
}
