using DnsClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace EVREREN.SecurID.CloudServices
{
    internal class HomingServiceFinder
    {
        private readonly ILogger _logger;
        private readonly ILookupClient _dnsLookupClient;

        // config values
        // Cloud Authentication services are divided into three environments -- Gov, Production, and Dev
        // in order to be forward-compatible we iterate through a list of possible DNS TXT-record generators in prioritized order
        // below are hostnames for looking up TXT records

        // resolvable in Gov environment
        private const string GovDnsTxtRecordHost = "txt.gov-cloud.example";

        // resolvable in Production environment
        private const string ProdDnsTxtRecordHost = "txt.cloud.example";

        // resolvable in Dev environment
        private const string DevDnsTxtRecordHost = "txt-dev.cloud.example";

        // we will iterate over hostnames in prioritized order -- select Gov first then Production then Dev

        private static readonly List<string> DnsTxtRecordHosts = new List<string>
        {
            GovDnsTxtRecordHost,
            ProdDnsTxtRecordHost,
            DevDnsTxtRecordHost,
        };

        // hardcoded blob urls for public-cloud hosting urls

        // fallback urls in gov-cloud environment
        // if one hosted-service is down at any time, fallback to its sibling

        // primary (eastern-Virginia)
        private const string GovPrimaryHomingServiceUrl = @"https://gov-primary.storage.example/aliasmap";

        // secondary (western-Arizona)
        private const string GovSecondaryHomingServiceUrl = @"https://gov-secondary.storage.example/aliasmap";

        // fallback urls in production environment
        // we want multiple fall-back urls so that application can request from sibling hosted-services if one hosted-service is down

        // primary (eastern-US)
        private const string ProdPrimaryHomingServiceUrl = @"https://prod-primary.storage.example/aliasmap";

        // secondary (western-US)
        private const string ProdSecondaryHomingServiceUrl = @"https://prod-secondary.storage.example/aliasmap";

        // fallback urls in dev-cloud environment

        // primary (eastern-US)
        private const string DevPrimaryHomingServiceUrl = @"https://dev-primary.storage.example/aliasmap";

        // secondary (western-US)
        private const string DevSecondaryHomingServiceUrl = @"https://dev-secondary.storage.example/aliasmap";

        /// <summary>
        /// These duplicate the LogMessages constants; both must change together to keep log text
        /// the same.
        /// </summary>
        private const string HomeServiceDnsTxtRequestErrorRecordInvalid = "Response received: Requested DNS TXT record from {0} not received. DNS record is invalid.";
        private const string HomeServiceDnsTxtRequestErrorRecordNotFound = "Response received: Requested DNS TXT record from {0} not received. DNS record not found.";
        private const string HomeServiceDnsTxtRequestErrorRetrievalFailed = "Response received: Requested DNS TXT record from {0} not received.";
        private const string HomeServiceDnsTxtRequestErrorUnavailable = "Response received: Requested DNS TXT record from {0} not received. DNS unavailable.";
        private const string HomeServiceDnsTxtRequestRetrievalSuccess = "Response received: Requested DNS TXT record from {0} received.";
        private const string HomeServiceDnsTxtRequestRetrieve = "Request sent: Requested DNS TXT record from {0}.";
        private const string HomeServiceGetRequestRetrieveHomeServerUrl = "Request sent: Requested hosted service URL {0}.";
        private const string HomeServiceRetrievalErrorInformationRetrievalFailed = "Response received: Hosted service URL {0} not received.";
        private const string HomeServiceRetrievalInformationRetrievalSuccess = "Response received: Hosted service URL {0} received.";

        /// <summary>
        /// Each environment lists primary before secondary, and callers try them in that order.
        /// </summary>
        private static readonly string[] GovHomingServiceFallbackUrls = new[]
        {
            GovPrimaryHomingServiceUrl,
            GovSecondaryHomingServiceUrl
        };

        private static readonly string[] ProdHomingServiceFallbackUrls = new[]
        {
            ProdPrimaryHomingServiceUrl,
            ProdSecondaryHomingServiceUrl
        };

        private static readonly string[] DevHomingServiceFallbackUrls = new[]
        {
            DevPrimaryHomingServiceUrl,
            DevSecondaryHomingServiceUrl
        };

        /// <summary>
        /// Index order must match DnsTxtRecordHosts, because index 0, 1 and 2 pair a DNS host with
        /// its own fallbacks.
        /// </summary>
        private static readonly List<string[]> HomingServiceFallbackUrls = new List<string[]>
        {
            GovHomingServiceFallbackUrls,
            ProdHomingServiceFallbackUrls,
            DevHomingServiceFallbackUrls,
        };

        /// <summary>
        /// The logger may be null, since every log call here uses "?.", but the DNS client is
        /// required.
        /// </summary>
        public HomingServiceFinder(ILogger logger, ILookupClient dnsLookupClient)
        {
            _logger = logger;

            _dnsLookupClient = dnsLookupClient ?? throw new ArgumentNullException(nameof(dnsLookupClient));
        }


        // for first environment iteration try to find homing-service URLs
        public async Task<FindHomingServiceUrlsResult> FindFirstHomingServiceUrlsAsync(CancellationToken cancellationToken)
        {
            // Index 0 is the Gov host with the Gov fallbacks; the Second and Third methods use
            // Prod and Dev the same way.
            return await FindHomingServiceUrls(DnsTxtRecordHosts[0], HomingServiceFallbackUrls[0], cancellationToken);
        }


        // for second environment iteration try to find homing-service URLs
        public async Task<FindHomingServiceUrlsResult> FindSecondHomingServiceUrlsAsync(CancellationToken cancellationToken)
        {
            return await FindHomingServiceUrls(DnsTxtRecordHosts[1], HomingServiceFallbackUrls[1], cancellationToken);
        }

        // for third environment iteration try to find homing-service URLs
        public async Task<FindHomingServiceUrlsResult> FindThirdHomingServiceUrlsAsync(CancellationToken cancellationToken)
        {
            return await FindHomingServiceUrls(DnsTxtRecordHosts[2], HomingServiceFallbackUrls[2], cancellationToken);
        }

        // individual environment attempt to find a homing-service URL by querying DNS host for TXT-record-value
        // for a URL that is anticipated to be hosting a command-server + aliasmap resource
        private async Task<FindHomingServiceUrlsResult> FindHomingServiceUrls(string dnsTxtRecordHost,
            string[] homingServiceFallbackUrls, CancellationToken cancellationToken)
        {
            // every attempt queries a specific environment host name

            _logger?.LogInfo(string.Format(HomeServiceDnsTxtRequestRetrieve, dnsTxtRecordHost));

            // attempt to find DNS TXT-record-value for host-name
            var homingServiceUrl = await FindHomingServiceUrlFromDns(dnsTxtRecordHost, cancellationToken);

            // A null URL means any DNS failure, whether not found, invalid or an exception; the
            // reasons were logged already.
            if (homingServiceUrl != null)
            {
                _logger?.LogInfo(string.Format(HomeServiceDnsTxtRequestRetrievalSuccess, dnsTxtRecordHost));
            }
            else
            {
                // for this environment failed to find a homing-service URL
                _logger?.LogError(string.Format(HomeServiceDnsTxtRequestErrorRetrievalFailed, dnsTxtRecordHost));
            }

            // if homing-service-url was not found, organize fallback URLs
            var fallbackUrls = (homingServiceUrl == null) ? homingServiceFallbackUrls : null;

            // Exactly one of the two values is non-null: a DNS hit gives no fallbacks, a miss
            // gives this environment's fixed pair.
            return new FindHomingServiceUrlsResult(homingServiceUrl, fallbackUrls);
        }

        // query a specific host for a DNS TXT record value
        private async Task<string> FindHomingServiceUrlFromDns(string dnsTxtRecordHost, CancellationToken cancellationToken)
        {
            try
            {
                #region Validate the DNS response record
                // The query gets the caller's token, but a cancellation still lands in the catch
                // below and becomes a null result, not an exception.
                var txtRecords = (await _dnsLookupClient.QueryAsync(dnsTxtRecordHost, QueryType.TXT, cancellationToken: cancellationToken)).Answers.TxtRecords();

                // Only one TXT record holding one string is accepted; two records, or one record
                // split into several strings, counts as not found rather than being picked from.
                if (txtRecords.Count() != 1 || txtRecords.First().Text.Count != 1)
                {
                    _logger?.LogError(string.Format(HomeServiceDnsTxtRequestErrorRecordNotFound, dnsTxtRecordHost));
                    return null;
                }

                var homingserviceurl = txtRecords.First().Text.First();

                // Only an absolute, well-formed URI passes, so a relative path or plain text in
                // the record sends the caller to the fallback URLs.
                if (string.IsNullOrEmpty(homingserviceurl) ||
                    !Uri.IsWellFormedUriString(homingserviceurl, UriKind.Absolute))
                {
                    _logger?.LogError(string.Format(HomeServiceDnsTxtRequestErrorRecordInvalid, dnsTxtRecordHost));
                    return null;
                }
                #endregion

                return homingserviceurl;
            }
            catch (Exception)
            {
                // Every failure, including timeouts and cancellation, is folded into a null so the
                // caller moves on to fallbacks instead of stopping.
                _logger?.LogError(string.Format(HomeServiceDnsTxtRequestErrorUnavailable, dnsTxtRecordHost));
                return null;
            }
        }
    }
}
