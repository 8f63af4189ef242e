/*
 * Talks to the migration ACM host over HTTPS through two HttpClients built the same way. Each
 * wraps a proxy-aware handler in a RetryDelegatingHandler, but only the first also gets an HMAC
 * authorization interceptor. GetSearchKey and CreatePolicyAsync go through the private SendAsync,
 * which picks the client, and read JSON replies with DeserializeResponse. Both return null when
 * the status is not a success and catch TorletraHttpRequestException. UploadDataAsync PUTs raw
 * bytes with the client that has no interceptor.
 */
using System;
using System.Linq;
using System.Net; 
using System.Net.Http; 
using System.Net.Http.Headers; 
using System.Threading; 
using System.Threading.Tasks; 
using Microsoft.Practices.EnterpriseLibrary.TransientFaultHandling; 
using Newtonsoft.Json; 
using Newtonsoft.Json.Linq;
using Torletra;
using Torletra.Json.Outlook;
using log4net;
using Torletra.APIs.Master;
using TorletraApis.Functions;
using TorletraAcm.v2.Data;
using Torletra.Extensions;

 
namespace Torletra.MailMigration
{
    public class TorletraHttpClient
    {
        internal HttpClient HttpClientAuth;
        internal HttpClient HttpClientNoAuth;
        private readonly ILog _log;
        private readonly Uri _baseUri;
        private readonly JsonSerializerSettings _jsonIgnoreNullSerializerSetting = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

        public TorletraHttpClient(Config config)
        {
            // Falls back to NullLogger if LogManager gives null, so later _log calls need no null
            // check.
            _log = LogManager.GetLogger(typeof(TorletraHttpClient)) ?? new NullLogger();
            _log.Debug("TorletraHttpClient initializing.");

            // Request paths such as "/api/policies" start with '/', so they replace any path in
            // this root and keep only its scheme and host.
            _baseUri = new Uri(String.Format("https://{0}", config.MigrationAcmHostName));

            // Each client gets its own inner handler, using the application proxy when one is set.
            var authInnerHandler = ApplicationContext.Proxy?.ToHttpClientHandler() ?? new HttpClientHandler();
            var authHandler = new RetryDelegatingHandler(authInnerHandler);
            // Only the authenticated client carries the HMAC interceptor, which is built from
            // config.
            authHandler.ExecuteInterceptors.Add(new AuthorizationInterceptorHmac(config));
            // HttpClient.Timeout bounds the whole handler pipeline for one call, so five minutes
            // covers any retries the delegating handler makes.
            HttpClientAuth = new HttpClient(authHandler) { Timeout = TimeSpan.FromMinutes(5) };

            var noAuthInnerHandler = ApplicationContext.Proxy?.ToHttpClientHandler() ?? new HttpClientHandler();
            var noAuthHandler = new RetryDelegatingHandler(noAuthInnerHandler);
            HttpClientNoAuth = new HttpClient(noAuthHandler) { Timeout = TimeSpan.FromMinutes(5) };

            _log.Debug("TorletraHttpClient initialized.");
        }

        /// <summary>
        /// Routes the request to the client with or without the HMAC interceptor; the default is
        /// with.
        /// </summary>
        private async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken token, bool withAuthorization = true)
        {
            if (withAuthorization)
            {
                return await HttpClientAuth.SendAsync(request, token).ConfigureAwait(false);
            }
            else
            {
                return await HttpClientNoAuth.SendAsync(request, token).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Returns null on a non-success status or a logged TorletraHttpRequestException; other
        /// exceptions propagate.
        /// </summary>
        public async Task<string> GetSearchKey(CancellationToken cancellationToken)
        {
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, new Uri(_baseUri, "/api/search-key/"));
                var response = await SendAsync(request, cancellationToken);

                // Non-success statuses fall through to the null return without the body being
                // read.
                if (response != null && response.IsSuccessStatusCode)
                {
                    var responseEntity = await DeserializeResponse<Models.SearchKeyResponse>(response).ConfigureAwait(false);
                    // A reply with no "key" field deserializes with a null Key, so the caller also
                    // gets null in that case.
                    return responseEntity.Key;
                }
            }
            catch (TorletraHttpRequestException httpReq)
            {
                _log.DebugFormat("Unable to get search key from Torletra: {0} \n Response Body:\n{1}", httpReq.Message, httpReq.ResponseContentString ?? "<empty>");
            }

            // returning null indicates we could't get a successful response from Torletra
            return null;
        }

        /// <summary>
        /// Posts the policy as JSON with null properties omitted. On success, the server's Uuid and
        /// StorageLinks are copied into the same policy object, which is returned, so the caller's
        /// instance is changed in place.
        /// </summary>
        public async Task<TorletraAcm.v2.Data.Policy> CreatePolicyAsync(TorletraAcm.v2.Data.Policy policy, CancellationToken cancelToken, string defaultPolicyOwner)
        {
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, new Uri(_baseUri, "/api/policies"));
                SetRequestSerializedContentJson(request, policy);
                var response = await SendAsync(request, cancelToken, true).ConfigureAwait(false);

                if (response != null && response.IsSuccessStatusCode)
                {
                    var responseDto = await DeserializeResponse<TorletraAcm.v2.Data.CreatePolicyResponse>(response).ConfigureAwait(false);

                    // update return object with Auth and StorageLink information
                    policy.Uuid = responseDto.Uuid;
                    policy.StorageLinks = responseDto.StorageLinks;
                    return policy;
                }
            }
            catch (TorletraHttpRequestException httpReq)
            {
                // The log keeps the response body, or "<empty>", before the exception is either
                // retried or rethrown.
                _log.DebugFormat("Unable to register policy with Torletra: {0} \n Response Body:\n{1}", httpReq.Message, httpReq.ResponseContentString ?? "<empty>");

                // attempt to re-try with default owner
                if (httpReq.StatusCode == HttpStatusCode.Forbidden && !String.IsNullOrEmpty(defaultPolicyOwner) && defaultPolicyOwner != policy.Owner)
                {
                    // Reached only for Forbidden with a non-empty default owner that differs from
                    // the current one. Example: Owner "a", default "b" sets Owner to "b" and
                    // repeats the call. If that call is also Forbidden, the owners now match, so
                    // it rethrows; at most one extra attempt is made.
                    _log.DebugFormat("Try to create policy using default policy owner: {0}", defaultPolicyOwner);
                    policy.Owner = defaultPolicyOwner;

                    // The nested call handles its own failures, and policy.Owner stays changed
                    // even if it fails.
                    return await CreatePolicyAsync(policy, cancelToken, defaultPolicyOwner); //create new policy
                }
                else
                {
                    // other failures are thrown
                    throw;
                }
            }

            // returning null indicates we could't get a successful response from Torletra
            return null;
        }

        /// <summary>
        /// Bypasses SendAsync and the base URI: url is used as given, no cancellation token is
        /// passed, and only the client timeout bounds the call. The caller owns the returned
        /// response.
        /// </summary>
        public async Task<HttpResponseMessage> UploadDataAsync(string url, byte[] data)
        {
            // The whole array is sent as the body.
            var content = new ByteArrayContent(data);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

            // Note - uploads are sent without authentication
            return await HttpClientNoAuth.PutAsync(url, content).ConfigureAwait(false);
        }


        /// <summary>
        /// Serializes a request's content using the application/json content type and UTF8 encoding. If the object is null, no content is serialized.
        /// </summary>
        /// <param name="request">Request message</param>
        /// <param name="body">Object to serialize for request body</param>
        private void SetRequestSerializedContentJson(HttpRequestMessage request, object body)
        {
            if (body == null)
            {
                return;
            }

            var mediaType = "application/json";
            // The ignore-null setting leaves null properties out of the JSON rather than sending
            // them as null.
            var bodyAsString = JsonConvert.SerializeObject(body, this._jsonIgnoreNullSerializerSetting);

            request.Content = new StringContent(bodyAsString, System.Text.Encoding.UTF8, mediaType);
        }

        private async Task<TResponse> DeserializeResponse<TResponse>(HttpResponseMessage response)
        {
            // Reads the full body as a string; a body that is the JSON literal null yields
            // default(TResponse).
            var responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return JsonConvert.DeserializeObject<TResponse>(responseString);
        }
    }
}
