/*
 * Tenant lookup reply read by Newtonsoft.Json. Its keys are lowercase without underscores, such as
 * aliasname and companyid, unlike the snake_case keys of the other responses.
 */
using Newtonsoft.Json;
using EVREREN.SecurID.CloudServices.Models;

namespace EVREREN.SecurID.CloudServices.Responses;

internal class GetCompanyTenantResponse : Response
{
    private const string JsonPropertyNameTtl = "ttl"; 
    private const string JsonPropertyNameUrl = "url"; 
    private const string JsonPropertyNameAliasName = "aliasname"; 
    private const string JsonPropertyNameCompanyId = "companyid";

    /// <summary>
    /// Ttl arrives as a string and is left unconverted here, so any numeric use needs parsing by
    /// the caller.
    /// </summary>
    [JsonProperty(JsonPropertyNameTtl)]
    public string Ttl { get; set; }

    [JsonProperty(JsonPropertyNameUrl)]
    public string Url { get; set; }

    [JsonProperty(JsonPropertyNameAliasName)]
    public string AliasName { get; set; }

    [JsonProperty(JsonPropertyNameCompanyId)]
    public string CompanyId { get; set; }
}
