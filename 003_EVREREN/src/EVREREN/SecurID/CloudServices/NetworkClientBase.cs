using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVREREN.SecurID.CloudServices.Exceptions;
using EVREREN.SecurID.CloudServices.Responses;
using EVREREN.SecurID.Cryptography;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace EVREREN.SecurID.CloudServices
{
    /// <summary>
    /// Base for cloud service clients: GET replies are read as plain JSON, while POST bodies are
    /// wrapped in an envelope by the MAS context and the reply is unwrapped before it is parsed.
    /// </summary>
    internal abstract class NetworkClientBase : LoggableObject
    {
        private const string JsonMediaType = "application/json";
        private const string OctetStreamMediaType = "application/octet-stream";
        private const string JwtMediaType = "application/jwt";
        /// <summary>
        /// The seconds field uses a single "s", so seconds below ten are written without a leading
        /// zero, for example 09:05:07 becomes "09:05:7".
        /// </summary>
        private const string DefaultDateFormat = "yyyy-MM-dd HH:mm:s";

        /// <summary>
        /// Http Client Factory to create instances of Http Clients
        /// </summary>
        private readonly IHttpClientFactory _httpClientFactory;

        /// <summary>
        /// This enumeration provides a collection of media types that are recognized by the <see cref="NetworkClientBase"/>.
        /// </summary>
        public enum MediaType:int
        {
            Json,
            OctetStream,
            Jwt
        }

        /// <summary>
        /// Creates an instance of the <see cref="NetworkClientBase"/>.
        /// </summary>
        /// <param name="loggerFactory">A logger factory for creating log instances.</param>
        /// <param name="httpClientFactory">Http client factory to create http client instances</param>
        protected NetworkClientBase(ILoggerFactory loggerFactory, IHttpClientFactory httpClientFactory) :
            base(loggerFactory)
        {
            // A null factory fails here rather than on the first request.
            _httpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
        }

        /// <summary>
        /// Submits an HTTP/REST GET request to the provided endpoint.
        /// </summary>
        /// <typeparam name="TResponse">The <see cref="Response"/> type that a consumer expects.</typeparam>
        /// <param name="endpoint">An endpoint for a Cloud Authentication Service REST service.</param>
        /// <param name="cancellationToken"></param>
        /// <returns>A <see cref="Task"/> that completes when the HTTP/REST operation completes. The <see cref="Task"/> result will
        /// contain the HTTP response content. This method will return <code>null</code> in the event the HTTP request returns a
        /// 'Not Found' status code.</returns>
        protected async Task<TResponse> GetAsync<TResponse>(Uri endpoint, CancellationToken cancellationToken)
            where TResponse : Response
        {
            if (endpoint is null)
            {
                throw new ArgumentNullException(nameof(endpoint));
            }

            Logger.LogVerbose(FormattableString.Invariant($"---- Begin GetAsync Trace----"));
            Logger.LogVerbose(FormattableString.Invariant($"endpoint: {endpoint}"));

            try
            {
                var timeStart = DateTime.UtcNow;
                // Elapsed time is taken from the wall clock around the whole await, so it includes
                // connection setup and header receipt but not the reading of the body.
                using (var responseMessage = await _httpClientFactory.CreateHttpClient().GetAsync(endpoint, cancellationToken))
                {
                    var timeEnd = DateTime.UtcNow;
                    // Truncated to whole milliseconds, for example 152.8 ms is logged as "152 ms".
                    string serverRoundTripTime = ((int) (timeEnd - timeStart).TotalMilliseconds).ToString() + " ms";

                    switch (responseMessage.StatusCode)
                    {
                        // Not Found is not treated as an error: the switch falls through to return
                        // default, which is null for a reference type.
                        case HttpStatusCode.NotFound:
                            Logger.LogVerbose(FormattableString.Invariant($"HttpResponseMessage StatusCode: HttpStatusCode.NotFound"));
                            break;
                        case HttpStatusCode.InternalServerError:
                            Logger.LogVerbose(FormattableString.Invariant($"HttpResponseMessage StatusCode: HttpStatusCode.InternalServerError"));
                            throw new InternalServerErrorException(endpoint);
                        default:
                            // Any other non-success status throws HttpRequestException here,
                            // before the body is read.
                            responseMessage.EnsureSuccessStatusCode();

                            //Assign the unencrypted content to a string for logging
                            var responseContent = await responseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);
                            Logger.LogVerbose(FormattableString.Invariant($"response: (time = {serverRoundTripTime}), {responseContent}"));

                            var responseObject = JsonConvert.DeserializeObject<TResponse>(responseContent);

                            // A body that deserializes to null, such as the JSON literal null, or
                            // one carrying a nonzero error code, becomes an exception instead of a
                            // return value.
                            ValidateResponse(responseObject, responseContent, endpoint);
                            return responseObject;
                    }
                }

                // Only the Not Found branch reaches this line, because every other branch either
                // returns or throws.
                return default;
            }
            finally
            {
                // Runs on success, on null return and on exceptions, so each Begin line in the log
                // gets a matching End line.
                Logger.LogVerbose(FormattableString.Invariant($"----- End Trace ----"));
            }
        }

        /// <summary>
        /// Obscure all of the items in the JToken that represent sensitive data.
        /// </summary>
        /// <param name="token">The token to obscure data in.</param>
        internal static void ObscureSensitiveData(JToken token)
        {
            // Only these three property names are masked, and new sensitive fields must be added
            // here.
            List<string> sensitiveDataList = new List<string>();

            // Collect the JSON fields with sensitive data
            sensitiveDataList.Add("code");
            sensitiveDataList.Add("seed");
            sensitiveDataList.Add("pin");

            foreach (var sensitiveData in sensitiveDataList)
            {
                // A plain name as a JSON path matches only a direct property of the root object,
                // so nested or array fields with these names are not masked.
                var sensitiveFields = token.SelectTokens(sensitiveData);
                foreach (var item in sensitiveFields)
                {
                    // This mutates the token passed in, so callers must hand over a parsed copy
                    // that is used only for logging, never the payload that is sent or
                    // deserialized.
                    item.Replace("<< sensitive information not shown >>");
                }
            }
        }

        /// <summary>
        /// Submits an HTTP/REST POST request to the provided endpoint.
        /// </summary>
        /// <typeparam name="TResponse">The <see cref="Response"/> type that a consumer expects.</typeparam>
        /// <param name="endpoint">An endpoint for a Cloud Authentication Service REST service.</param>
        /// <param name="content">A string consisting of a serialized JSON content.</param>
        /// <param name="masContext">The MAS context.</param>
        /// <param name="cancellationToken"></param>
        /// <param name="includeSigner">When true, Signer information is included in the header, otherwise not.</param>
        /// <returns>A <see cref="Task"/> that completes when the HTTP/REST operation completes. The <see cref="Task"/> result will
        /// contain the HTTP response content.</returns>
        protected async Task<TResponse> PostAsync<TResponse>(Uri endpoint, string content, MasContext masContext, CancellationToken cancellationToken, bool includeSigner)
            where TResponse : Response
        {
            if (endpoint is null)
            {
                throw new ArgumentNullException(nameof(endpoint));
            }

            if (content is null)
            {
                throw new ArgumentNullException(nameof(content));
            }

            if (masContext is null)
            {
                throw new ArgumentNullException(nameof(masContext));
            }

            Logger.LogVerbose(FormattableString.Invariant($"---- Begin PostAsync Trace----"));
            Logger.LogVerbose(FormattableString.Invariant($"endpoint: {endpoint}"));

            // An empty string skips parsing, and any non-empty content that is not valid JSON
            // throws here, before the request is sent.
            if (content.Length > 0)
            {
                var contentObject = JToken.Parse(content);
                ObscureSensitiveData(contentObject);
                Logger.LogVerbose(FormattableString.Invariant($"content: {contentObject}"));
            }
            else
            {
                Logger.LogVerbose(FormattableString.Invariant($"content: <EMPTY>"));
            }

            try
            {
                // The original unmasked content is wrapped and sent, and the masked copy above is
                // used only for the log.
                var envelope = masContext.CreateEnvelope(content, includeSigner);

                Logger.LogVerbose(FormattableString.Invariant($"MAS request: {envelope}"));
                using (Stream stringContent = new MemoryStream(Encoding.UTF8.GetBytes(envelope)))
                {
                    StreamContent content2 = new StreamContent(stringContent);
                    // The envelope goes as a JWT media type, not JSON, regardless of what the
                    // inner content is.
                    content2.Headers.ContentType = new MediaTypeWithQualityHeaderValue(JwtMediaType);

                    var timeStart = DateTime.UtcNow;

                    using (var responseEnvelope = await _httpClientFactory.CreateHttpClient().PostAsync(endpoint, content2, cancellationToken))
                    {
                        var timeEnd = DateTime.UtcNow;

                        string serverRoundTripTime = ((int) (timeEnd - timeStart).TotalMilliseconds).ToString() + " ms";

                        if (responseEnvelope.StatusCode == HttpStatusCode.InternalServerError)
                        {
                            Logger.LogVerbose(FormattableString.Invariant($"HttpResponseMessage StatusCode: HttpStatusCode.InternalServerError"));
                            throw new InternalServerErrorException(endpoint);
                        }

                        // A Bad Request is turned into a BadRequestException carrying the server's
                        // code and message when the body parses; otherwise those stay null.
                        if (responseEnvelope.StatusCode == HttpStatusCode.BadRequest)
                        {
                            ServerErrorResponse serverErrorResponse = new ServerErrorResponse();
                            try
                            {
                                var bodyRaw = await responseEnvelope.Content.ReadAsByteArrayAsync();
                                var errorContent = Encoding.UTF8.GetString(bodyRaw);
                                Logger.LogVerbose(FormattableString.Invariant($"HttpResponseMessage StatusCode: HttpStatusCode.BadRequest - Content:{Environment.NewLine}{errorContent}"));
                                // If the body is the JSON literal null, an empty response is kept
                                // so the throw below still carries a null code and message.
                                serverErrorResponse = JsonConvert.DeserializeObject<ServerErrorResponse>(errorContent) ?? new ServerErrorResponse();
                            }
                            catch
                            {
                                Logger.LogVerbose(FormattableString.Invariant($"HttpResponseMessage StatusCode: HttpStatusCode.BadRequest"));
                            }

                            // Must stay after the catch, so that a bad request always throws even
                            // when the body could not be read.
                            throw new BadRequestException(endpoint, serverErrorResponse.Code, serverErrorResponse.Message);
                        }

                        // Handles the remaining non-success statuses only after the two special
                        // cases above.
                        responseEnvelope.EnsureSuccessStatusCode();

                        //Assign the content to a string for logging
                        var responseContent = await responseEnvelope.Content.ReadAsStringAsync();
                        Logger.LogVerbose(FormattableString.Invariant($"MAS response: (time = {serverRoundTripTime}), {responseContent}"));

                        // The envelope must be opened before parsing, since the raw reply is not
                        // the response JSON itself.
                        var unwrappedContent = masContext.OpenEnvelope(responseContent);

                        // Masking works on a separate parse so that the string that gets
                        // deserialized below keeps its real values.
                        var unwrappedContentObject = JToken.Parse(unwrappedContent);
                        ObscureSensitiveData(unwrappedContentObject);
                        Logger.LogVerbose(FormattableString.Invariant($"response: {unwrappedContentObject}"));

                        var responseObject = JsonConvert.DeserializeObject<TResponse>(unwrappedContent);

                        ValidateResponse(responseObject, unwrappedContent, endpoint);

                        return responseObject;
                    }
                }
            }
            finally
            {
                Logger.LogVerbose(FormattableString.Invariant($"----- End Trace ----"));
            }
        }

        /// <summary>
        /// Shared by GET and POST, and turns a null object or a nonzero ErrorCode into an
        /// exception.
        /// </summary>
        private void ValidateResponse(Response response, string responseString, Uri endpoint)
        {
            if (response == null)
            {
                throw new DeserializeHttpResponseMessageException(responseString);
            }

            if (response.ErrorCode != 0)
            {
                throw new ErrorResponseException(response.ErrorCode, response.ErrorMessage, endpoint);
            }
        }

        /// <summary>
        /// Serializes the provided object to JSON string.
        /// </summary>
        /// <typeparam name="T">The type of the object.</typeparam>
        /// <param name="objectToSerialize">The object to serialize.</param>
        /// <returns>A JSON string representing the serialized provided object.</returns>
        protected string SerializeToJson<T>(T objectToSerialize)
        {
            // Fields holding null are left out entirely, and DateTime values use
            // DefaultDateFormat.
            return JsonConvert.SerializeObject(objectToSerialize, Formatting.None,
                new JsonSerializerSettings
                {
                    // null will be ignored while serializing
                    NullValueHandling = NullValueHandling.Ignore,
                    // all DateTime fields must be serialized in this specific format for server interoperability
                    DateFormatString = DefaultDateFormat
                });
        }
    }
}
