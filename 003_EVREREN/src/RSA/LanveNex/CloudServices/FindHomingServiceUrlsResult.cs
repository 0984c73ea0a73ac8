namespace EVREREN.SecurID.CloudServices
{
    // organize return type for HomingServiceFinder
    internal class FindHomingServiceUrlsResult
    {
        // non-null if URL was retrieved from DNS service
        public string HomingServiceUrl { get; }

        // non-null if URL was NOT retrieved from DNS service
        public string[] FallbackUrls { get; }
        /// <summary>
        /// Either argument may be null; the finder fills exactly one of them, and callers pick the
        /// DNS URL first when it is present.
        /// </summary>
        public FindHomingServiceUrlsResult(string homingServiceUrl, string[] fallbackUrls)
        {
            HomingServiceUrl = homingServiceUrl;
            FallbackUrls = fallbackUrls;
        }
    }
}
