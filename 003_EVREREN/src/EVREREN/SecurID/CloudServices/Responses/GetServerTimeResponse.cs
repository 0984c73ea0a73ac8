/*
 * Holds the server time as the raw string from the JSON reply.
 */
using System;
using Newtonsoft.Json;

namespace EVREREN.SecurID.CloudServices.Responses;

internal class GetServerTimeResponse : Response
{
    private const string JsonPropertyNameServerTime = "server_time";

    [JsonProperty(JsonPropertyNameServerTime)]
    public string ServerTime { get; set; }

    /// <summary>
    /// The string is parsed on each read with RoundtripKind: a value ending in Z gives Kind Utc,
    /// one with an offset gives Local, and null or malformed text throws.
    /// </summary>
    public DateTime ServerDateTime =>
        DateTime.Parse(
            ServerTime,
            null,
            System.Globalization.DateTimeStyles.RoundtripKind);
}
