/*
 * Creates an HttpClient; the untrusted-certificate flag defaults to false when it is omitted.
 */
namespace EVREREN.SecurID;
using System.Net.Http;

interface IHttpClientFactory
{
    HttpClient CreateHttpClient(bool allowUntrustedServerCertificate = false);
}
