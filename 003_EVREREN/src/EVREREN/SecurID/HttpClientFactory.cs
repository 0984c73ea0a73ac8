/*
 * Holds two long-lived HttpClient instances, both sending an Accept header for JSON, and returns
 * one of them on each call. The default client uses the platform's standard server certificate
 * validation. The other client routes validation through a callback that logs the certificate
 * details and applies its own acceptance rule. Both clients are created once, in the constructor,
 * and the same instances are handed out every time, so all callers share them.
 */
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Net.Http.Headers;
using EVREREN.SecurID.Logging;

namespace EVREREN.SecurID
{
    internal class HttpClientFactory : LoggableObject, IHttpClientFactory
    {
        // JSON media type
        private const string JsonMediaType = "application/json";

        private readonly HttpClient _httpClient;
        private readonly HttpClient _httpClientThatAllowsUntrustedServerCertificates;

        public HttpClientFactory(ILoggerFactory loggerFactory) : base(loggerFactory)
        {
            _httpClient = new HttpClient();
            _httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(JsonMediaType));

            // Its handler is built here with the callback attached, so the acceptance rule applies
            // to every request sent through this client.
            _httpClientThatAllowsUntrustedServerCertificates = new HttpClient(new HttpClientHandler()
            {
                ServerCertificateCustomValidationCallback = ServerCertificateCustomValidation
            });
            _httpClientThatAllowsUntrustedServerCertificates.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(JsonMediaType));
        }

        /// <summary>
        /// With the argument false or omitted, the standard client is returned.
        /// </summary>
        public HttpClient CreateHttpClient(bool allowUntrustedServerCertificate = false)
        {
            if (!allowUntrustedServerCertificate)
            {
                return _httpClient;
            }

            return _httpClientThatAllowsUntrustedServerCertificates;
        }

        private bool ServerCertificateCustomValidation(HttpRequestMessage requestMessage, X509Certificate2 certificate, X509Chain chain, SslPolicyErrors sslErrors)
        {
            // Certificate details are written at debug level for every connection the second
            // client makes.
            using var logContext = new LogContext(Logger, typeof(MfaSecurID));

            logContext.LogDebug($"Requested URI: {requestMessage.RequestUri}");
            logContext.LogDebug("Effective date: " + certificate.GetEffectiveDateString());
            logContext.LogDebug("Exp date: " + certificate.GetExpirationDateString());
            logContext.LogDebug("Issuer: " + certificate.Issuer);
            logContext.LogDebug("Subject: " + certificate.Subject);
            logContext.LogDebug($"Errors: {sslErrors}");

            // SslPolicyErrors is a flags value, so the result is true only for exactly None or
            // exactly RemoteCertificateChainErrors; a name mismatch, a missing certificate or
            // chain errors combined with either gives false.
            return sslErrors == SslPolicyErrors.None || sslErrors == SslPolicyErrors.RemoteCertificateChainErrors;
        }
    }
}
