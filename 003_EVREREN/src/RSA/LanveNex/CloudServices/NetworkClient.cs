using DnsClient;
using Jose;
using Newtonsoft.Json;
using EVREREN.SecurID.CloudServices.Interfaces;
using EVREREN.SecurID.CloudServices.Requests;
using EVREREN.SecurID.CloudServices.Responses;
using EVREREN.SecurID.Cryptography;
using System;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace EVREREN.SecurID.CloudServices
{
    // network client used in sdk.factory
    internal class NetworkClient : NetworkClientBase, INetworkClient
    {
        #region for testability in sdk.factory.unittest

        public NetworkClient(ILoggerFactory loggerFactory, IHttpClientFactory httpClientFactory)
            : base(loggerFactory, httpClientFactory)
        {
        }
        #endregion

        // command-server API calls ----------------------------------------------------
        // - GetServerPublicKey(), GetServerTime()
        // - EnrollDevice(), UpdateDevice(), UnenrollDevice(), GetFactorPolicy(), RetrieveStoredNotifications(), VerifyApprove(), VerifyBiometric(), EnrollDs100Otp(), UpdateDs100DeviceProfile()

        #region relative-URIs for LogOn and Token Acquisition

        private readonly Uri _relativeUriServerPublicKey = new Uri("mas/4/server/key", UriKind.Relative);
        private readonly Uri _relativeUriServerTime = new Uri("mas/4/server/time", UriKind.Relative);

        #endregion

        #region relative-URIs for Device

        private readonly Uri _relativeUriDeviceEnrollment = new Uri("mas/4/enrollment/enroll", UriKind.Relative);
        private readonly Uri _relativeUriDeviceUpdate = new Uri("mas/4/enrollment/update", UriKind.Relative);
        private readonly Uri _relativeUriDeviceUnenrollment = new Uri("mas/4/enrollment/unenroll", UriKind.Relative);
        private readonly Uri _relativeUriFactorPolicy = new Uri("mas/4/factorpolicy", UriKind.Relative);
        private readonly Uri _relativeUriRetrieveStoredNotifications = new Uri("mas/4/notification/notifications", UriKind.Relative);
        private readonly Uri _relativeUriVerifyApprove = new Uri("mas/4/verification/approve", UriKind.Relative);
        private readonly Uri _relativeUriVerifyBiometric = new Uri("mas/4/verification/biometric", UriKind.Relative);

        #endregion

        #region relative-URIs for DS100

        private readonly Uri _relativeUriDS100OtpEnrollment = new Uri("mas/4/onyx/token", UriKind.Relative);
        private readonly Uri _relativeUriDS100DeviceProfileUpdate = new Uri("mas/4/onyx/update", UriKind.Relative);

        #endregion

        // homing-service API call -------------------------------------------------------
        // - GetCompanyTenant()

        #region for getting the tenant specific command-server URI using aliasname AKA Company ID

        public async Task<GetCompanyTenantResponse> GetCompanyTenantAsync(string aliasName, CancellationToken cancellationToken)
        {
            // The alias is put straight into the URL path, so blank input is rejected before any
            // DNS or HTTP call.
            if (string.IsNullOrWhiteSpace(aliasName))
            {
                throw new ArgumentException(@"Argument cannot be null or white space", nameof(aliasName));
            }

            // this search will be performed in three iterations through an environment hierarchy: Gov, Prod, Dev
            // we will attempt from the first environment to the last
            // within each environment, we will attempt in priority-order through the list of URLs retrieved from the environment DNS zone
            // if non are found, we will try the list of hard-coded fallback-urls
            // if one service within an environment responds with a server error, we will try the next urls -- if available -- in the list

            // a specified environment failing to return a resource will result in a delay

            Logger.LogInfo("Get hosted service URL for user using production urls. Company ID: " + aliasName);

            #region initialize -- connect to first environment and find the primary-region homing-service and fallbacks
            // initialize iteration state for homing-service URLs
            // each search attempt through an environment follows the priority list: primary-region-url, secondary-region-url
            bool alreadyTriedFirstHomingServiceUrls = false;
            // Three flags drive the while loop: each pass tries one environment's URLs, then sets
            // a flag and loads the next environment, so the loop runs exactly three times unless a
            // response returns early.
            bool alreadyTriedSecondHomingServiceUrls = false;
            bool alreadyTriedThirdHomingServiceUrls = false;

            // initialize instance that searches for best URLs from DNS or fallback
            var homingServiceFinder = new HomingServiceFinder(Logger, new LookupClient());

            // attempt to find primary-region and secondary-region URLs in an environment using DNS query (or fallback to hard-coded URLs)
            // for first environment use Gov-cloud hosts
            var findHomingServiceUrlsResult = await homingServiceFinder.FindFirstHomingServiceUrlsAsync(cancellationToken);

            // as structured, result has either URL found by DNS query or an array of fallbacks
            var homingServiceUrls = (findHomingServiceUrlsResult.HomingServiceUrl != null)
                ? new[] { findHomingServiceUrlsResult.HomingServiceUrl }
                : findHomingServiceUrlsResult.FallbackUrls;
            #endregion

            // resolve an aliasname from one service, the aliasname resolves to an aliasmap URL on another service to inform the client where to find the command-server
            while (!alreadyTriedFirstHomingServiceUrls || !alreadyTriedSecondHomingServiceUrls || !alreadyTriedThirdHomingServiceUrls)
            {
                #region validate aliasmap resource using Gov environment first then prod then dev
                // using environment-1 (e.g. Gov) or environment-2 (e.g. Prod) or environment-3 (e.g. Dev) with a primary-first-fallback-to-secondary strategy
                // attempt to get the aliasmap resource from a cloud environment: Gov or Prod or Dev

                // iterate over all the urls for primary and then secondary service
                foreach (string homingServiceUrl in homingServiceUrls)
                {
                    #region compose endpoint for aliasmap resource using aliasname to discover command-server URI

                    // format requested url endpoint
                    string homingServiceValidUrl = homingServiceUrl;

                    // ensure trailing '/' in url
                    if (!homingServiceValidUrl.EndsWith("/"))
                    {
                        // Without the slash, "…/aliasmap" plus "acme.json" would become
                        // "…/aliasmapacme.json".
                        homingServiceValidUrl += "/";
                    }

                    // populate absolute uri of the aliasing homing service from the URL part of hosting service, followed by the alias
                    var endPoint = new Uri(homingServiceValidUrl + aliasName + ".json");
                    #endregion

                    // The company ID is written to the info log on every attempt.
                    Logger.LogInfo(string.Format(LogMessages.HomeServiceGetRequestRetrieveHomeServerUrl, endPoint) + " Company ID: " + aliasName);

                    #region attempt to get an aliasmap resource with the aliasname from the current hosting service, break out if success
                    try
                    {
                        // attempt to retrieve aliasing resource
                        var homingServiceResponse = await GetAsync<GetCompanyTenantResponse>(endPoint, cancellationToken);
                        // A null response means nothing was found here, so the next URL is tried
                        // without throwing.
                        if (homingServiceResponse != null)
                        {
                            Logger.LogInfo(string.Format(LogMessages.HomeServiceRetrievalInformationRetrievalSuccess, endPoint) + " Company ID: " + aliasName);

                            return homingServiceResponse;
                        }
                    }
                    catch (HttpRequestException)
                    {
                        // for any network exceptions -- like Name could not be resolved -- exit entire function
                        Logger.LogError(string.Format(LogMessages.HomeServiceRetrievalErrorInformationRetrievalFailed, endPoint) + " Company ID: " + aliasName);

                        // A network-level failure ends the whole search at once, even if later
                        // environments are untried, and the caller gets the exception, not null.
                        throw;
                    }
                    catch (Exception)
                    {
                        // for any other exception try next URL
                    }
                    #endregion

                    // tried a specific environment homing-service and did not find a command-server URI

                    Logger.LogError(string.Format(LogMessages.HomeServiceRetrievalErrorInformationRetrievalFailed, endPoint) + " Company ID: " + aliasName);
                }
                #endregion
                #region advance iteration of hosting-service-environments: primary Gov then secondary Prod then tertiary Dev) or null
                // advance state of iteration to point to secondary environment
                if (!alreadyTriedFirstHomingServiceUrls)
                {
                    // The first pass has finished the Gov URLs; Prod is looked up now so the next
                    // pass uses its DNS URL or its fallback pair.
                    alreadyTriedFirstHomingServiceUrls = true;

                    // find primary-region and secondary-region URLs in an environment using DNS query (or fallback to hard-coded URLs)
                    findHomingServiceUrlsResult = await homingServiceFinder.FindSecondHomingServiceUrlsAsync(cancellationToken);

                    // as structured, result has either URL found by DNS query or an array of fallbacks
                    homingServiceUrls = (findHomingServiceUrlsResult.HomingServiceUrl != null)
                        ? new[] { findHomingServiceUrlsResult.HomingServiceUrl }
                        : findHomingServiceUrlsResult.FallbackUrls;
                }
                else if (!alreadyTriedSecondHomingServiceUrls)
                {
                    alreadyTriedSecondHomingServiceUrls = true;

                    // find primary-region and secondary-region URLs in an environment using DNS query (or fallback to hard-coded URLs)
                    findHomingServiceUrlsResult = await homingServiceFinder.FindThirdHomingServiceUrlsAsync(cancellationToken);

                    // as structured, result has either URL found by DNS query or an array of fallbacks
                    homingServiceUrls = (findHomingServiceUrlsResult.HomingServiceUrl != null)
                        ? new[] { findHomingServiceUrlsResult.HomingServiceUrl }
                        : findHomingServiceUrlsResult.FallbackUrls;
                }
                else
                {
                    // Dev has been tried with no new list loaded; this flag ends the loop and the
                    // method returns null.
                    alreadyTriedThirdHomingServiceUrls = true;
                }
                #endregion
            }

            // finished iterating through primary and secondary hosting-services for each environment to find homing-service URL

            // did not get an aliasmap resource, was not able to discover a command-server
            return null;
        }
        #endregion

        #region GET requests

        public async Task<GetServerPublicKeyResponse> GetServerPublicKeyAsync(Uri commandServerUri, CancellationToken cancellationToken)
        {
            var endPoint = BuildEndpoint(commandServerUri, _relativeUriServerPublicKey);

            // obtain RSA-parameters
            var serverPublicKeyResponse = await GetAsync<GetServerPublicKeyResponse>(endPoint, cancellationToken);

            // populate SDK RSA-key instance
            var rsaParameters = new RSAParameters
            {
                Exponent = Base64Url.Decode(serverPublicKeyResponse.ServerPublicKeyExponent),
                Modulus = Base64Url.Decode(serverPublicKeyResponse.ServerPublicKeyModulus)
            };
            // The modulus and exponent come base64url-encoded; RSACng needs Windows CNG, so on
            // other platforms this line throws.
            serverPublicKeyResponse.ServerPublicKey = new RSACng();
            serverPublicKeyResponse.ServerPublicKey.ImportParameters(rsaParameters);

            return serverPublicKeyResponse;
        }

        public async Task<GetServerTimeResponse> GetServerTimeAsync(Uri commandServerUri, CancellationToken cancellationToken)
        {
            var endPoint = BuildEndpoint(commandServerUri, _relativeUriServerTime);

            return await GetAsync<GetServerTimeResponse>(endPoint, cancellationToken);
        }
        #endregion

        #region POST requests

        public async Task<EnrollDeviceResponse> EnrollDeviceAsync(Uri commandServerUri, EnrollDeviceRequest request, MasContext masContext, CancellationToken cancellationToken)
        {
            // The true here, which is also passed for factor policy and both DS100 calls, asks
            // PostAsync to add a signer; the other POSTs use the false default.
            return await PerformPostAsync<EnrollDeviceRequest, EnrollDeviceResponse>(commandServerUri, _relativeUriDeviceEnrollment, request, masContext, cancellationToken, true);
        }

        public async Task<UpdateDeviceResponse> UpdateDeviceAsync(Uri commandServerUri, UpdateDeviceRequest request, MasContext masContext, CancellationToken cancellationToken)
        {
            return await PerformPostAsync<UpdateDeviceRequest, UpdateDeviceResponse>(commandServerUri, _relativeUriDeviceUpdate, request, masContext, cancellationToken);
        }

        public async Task<Response> UnenrollDeviceAsync(Uri commandServerUri, UserIdRequest request, MasContext masContext, CancellationToken cancellationToken)
        {
            return await PerformPostAsync<UserIdRequest, Response>(commandServerUri, _relativeUriDeviceUnenrollment, request, masContext, cancellationToken);
        }

        public async Task<GetFactorPolicyResponse> GetFactorPolicyAsync(Uri commandServerUri, UserIdRequest request, MasContext masContext, CancellationToken cancellationToken)
        {
            return await PerformPostAsync<UserIdRequest, GetFactorPolicyResponse>(commandServerUri, _relativeUriFactorPolicy, request, masContext, cancellationToken, true);
        }

        public async Task<RetrieveStoredNotificationsResponse> RetrieveStoredNotificationsAsync(Uri commandServerUri, UserIdRequest request, MasContext masContext, CancellationToken cancellationToken)
        {
            return await PerformPostAsync<UserIdRequest, RetrieveStoredNotificationsResponse>(commandServerUri, _relativeUriRetrieveStoredNotifications, request, masContext, cancellationToken);
        }

        public async Task<Response> VerifyApproveAsync(Uri commandServerUri, VerifyRequest request, MasContext masContext, CancellationToken cancellationToken)
        {
            return await PerformPostAsync<VerifyRequest, Response>(commandServerUri, _relativeUriVerifyApprove, request, masContext, cancellationToken);
        }

        public async Task<Response> VerifyBiometricAsync(Uri commandServerUri, VerifyRequest request, MasContext masContext, CancellationToken cancellationToken)
        {
            return await PerformPostAsync<VerifyRequest, Response>(commandServerUri, _relativeUriVerifyBiometric, request, masContext, cancellationToken);
        }

        public async Task<EnrollDS100OtpResponse> EnrollDS100OtpAsync(Uri commandServerUri, EnrollDS100OtpRequest request, MasContext masContext, CancellationToken cancellationToken)
        {
            return await PerformPostAsync<EnrollDS100OtpRequest, EnrollDS100OtpResponse>(commandServerUri, _relativeUriDS100OtpEnrollment, request, masContext, cancellationToken, true);
        }

        public async Task<Response> UpdateDS100DeviceProfileAsync(Uri commandServerUri, UpdateDS100DeviceProfileRequest request, MasContext masContext, CancellationToken cancellationToken)
        {
            return await PerformPostAsync<UpdateDS100DeviceProfileRequest, Response>(commandServerUri, _relativeUriDS100DeviceProfileUpdate, request, masContext, cancellationToken, true);
        }
        #endregion

        #region perform a POST to a command-server

        /// <summary>
        /// Only TResponse is constrained; TRequest may be any type that the JSON serializer can
        /// handle.
        /// </summary>
        private async Task<TResponse> PerformPostAsync<TRequest, TResponse>(Uri baseUri, Uri relativeUri, TRequest request, MasContext masContext, CancellationToken cancellationToken, bool includeSigner = false) where TResponse : Response
        {
            // create endpoint for POST
            var endPoint = BuildEndpoint(baseUri, relativeUri);

            // default for ping is empty body, others object
            string requestBody = "{}";

            // serialize request into the body of the POST
            if (request != null)
            {
                requestBody = SerializeToJson(request);
            }

            // masContext and its MasClientInfo must be non-null, or this line throws before any
            // request is made.
            Logger.LogVerbose("MasClientId: " + masContext.MasClientInfo.ClientId);

            // make request
            return await PostAsync<TResponse>(endPoint, requestBody, masContext, cancellationToken, includeSigner);
        }

        private Uri BuildEndpoint(Uri baseUri, Uri relativeUri)
        {
            if (baseUri == null)
            {
                throw new ArgumentNullException(nameof(baseUri));
            }

            if (relativeUri == null)
            {
                throw new ArgumentNullException(nameof(relativeUri));
            }

            // A relative URI here throws NullReferenceException and an absolute one throws
            // ArgumentException, so the null checks above are the only clear argument errors.
            return new Uri(baseUri, relativeUri);
        }
        #endregion
    }
}
