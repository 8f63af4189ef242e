/*
 * Wraps the HTTP calls the migration makes to the ACM and accounts hosts: reading the search key,
 * creating policies, uploading bytes, reading an organization public key and registering a public
 * key. Two HttpClient instances each sit on their own RetryDelegatingHandler with a five-minute
 * timeout, and only the authorized one adds the HMAC interceptor built from the config. The lookup
 * calls log failures and return null. Key registration turns every failure into a fatal exception,
 * and policy creation rethrows request errors apart from one owner fallback.
 */
namespace Torletra.MailMigration
{
    using Exceptions;
    using Log;
    using log4net;
    using Models;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using Torletra.Extensions;
    using TorletraAcm.v2.Data;

    public class TorletraHttpClient : ITorletraHttpClient
    {
        /// <summary>
        /// Signs requests via the HMAC interceptor; SendAsync uses it by default.
        /// </summary>
        internal readonly HttpClient HttpClientAuth;
        /// <summary>
        /// Has no interceptor; UploadDataAsync sends through it directly.
        /// </summary>
        internal readonly HttpClient HttpClientNoAuth;

        private readonly ILog _log;

        private readonly Uri _baseUri;
        private readonly Uri _accountsBaseUri;
        /// <summary>
        /// Leaves null properties out of request bodies, so unset fields are omitted instead of
        /// being sent as null.
        /// </summary>
        private JsonSerializerSettings _jsonIgnoreNullSerializerSetting = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

        /// <summary>
        /// Runs once before the type is first used and changes process-wide settings. It adds TLS
        /// 1.1 and 1.2 to whatever is already enabled, removes SSL3 and allows 40 connections per
        /// endpoint. It raises the minimum worker and IO threads to the same 40 so concurrent
        /// requests need not wait for the thread pool to grow.
        /// </summary>
        static TorletraHttpClient()
        {
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            ServicePointManager.SecurityProtocol &= ~SecurityProtocolType.Ssl3;
            ServicePointManager.DefaultConnectionLimit = 40;
            ThreadPool.SetMinThreads(ServicePointManager.DefaultConnectionLimit, ServicePointManager.DefaultConnectionLimit);
        }

        public TorletraHttpClient(Config config)
        {
            _log = LogManager.GetLogger(typeof(TorletraHttpClient)) ?? new NullLogger();
            _log.Debug("TorletraHttpClient initializing.");

            // Both hosts are forced to HTTPS, so the config must hold bare host names; a value
            // that already has a scheme makes the Uri constructor throw.
            _baseUri = new Uri($"https://{config.MigrationAcmHostName}");
            _accountsBaseUri = new Uri($"https://{config.MigrationAccountsHostName}");

            // Uses the application proxy when one is set, otherwise a plain handler; each client
            // gets its own handler chain.
            var handler = new RetryDelegatingHandler(ApplicationContext.Proxy?.ToHttpClientHandler() ?? new HttpClientHandler());
            handler.ExecuteInterceptors.Add(new AuthorizationInterceptorHmac(config));
            HttpClientAuth = new HttpClient(handler)
            {
                Timeout = TimeSpan.FromMinutes(5)
            };

            var retryHandler = new RetryDelegatingHandler(ApplicationContext.Proxy?.ToHttpClientHandler() ?? new HttpClientHandler());
            HttpClientNoAuth = new HttpClient(retryHandler)
            {
                Timeout = TimeSpan.FromMinutes(5)
            };

            _log.Debug("TorletraHttpClient initialized.");
        }

        /// <summary>
        /// Defaults to the signed client; ConfigureAwait(false) avoids resuming on a captured
        /// context.
        /// </summary>
        private async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken token, bool withAuthorization = true)
        {
            return withAuthorization
                ? await HttpClientAuth.SendAsync(request, token).ConfigureAwait(false)
                : await HttpClientNoAuth.SendAsync(request, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Retrieves the search key from the server.
        /// </summary>
        public async Task<string> GetSearchKey(CancellationToken cancellationToken)
        {
            try
            {
                // Resolving against the base URI means a leading slash replaces any path the base
                // carries and keeps only scheme, host and port.
                var request = new HttpRequestMessage(HttpMethod.Get, new Uri(_baseUri, $"/api/search-key/"));
                var response = await SendAsync(request, cancellationToken, true);

                // A non-success status returns null without logging. Both catch blocks also
                // swallow everything, including cancellation, so callers get null for any failure.
                if (response != null && response.IsSuccessStatusCode)
                {
                    return (await DeserializeResponse<SearchKeyResponse>(response).ConfigureAwait(false)).Key;
                }
            }
            catch (TorletraHttpRequestException ex)
            {
                _log.DebugFormat("Unable to get search key from Torletra: {0} \n Response Body:\n{1}", ex.Message, ex.ResponseContentString ?? "<empty>");
            }
            catch (Exception ex)
            {
                _log.DebugFormat("Unable to get search key from Torletra: {0}", ex.Message);
            }

            return null;
        }

        public async Task<Policy> CreatePolicyAsync(Policy policy, CancellationToken cancelToken, string defaultPolicyOwner)
        {
            try
            {
                var request = new HttpRequestMessage(HttpMethod.Post, new Uri(_baseUri, "/api/policies"));
                SetRequestSerializedContentJson(request, policy);
                var response = await SendAsync(request, cancelToken).ConfigureAwait(false);
                if (response != null && response.IsSuccessStatusCode)
                {
                    var resp = await DeserializeResponse<CreatePolicyResponse>(response).ConfigureAwait(false);

                    // Only Uuid and StorageLinks are copied from the reply onto the caller's own
                    // policy object, which is then returned.
                    policy.Uuid = resp.Uuid;
                    policy.StorageLinks = resp.StorageLinks;

                    return policy;
                }
            }
            catch (TorletraHttpRequestException e)
            {
                _log.DebugFormat("Unable to register policy with Torletra: {0} \n Response Body:\n{1}", e.Message, e.ResponseContentString ?? "<empty>");

                // if the original policy owner user fails to create policy with default policy owner user 
                if (e.StatusCode == HttpStatusCode.Forbidden && 
                    !string.IsNullOrEmpty(defaultPolicyOwner) && defaultPolicyOwner != policy.Owner)
                {
                    // Falls back on a 403 when a different, non-empty default owner is given. The
                    // owner is swapped and the call recurses with a freshly built request, because
                    // a request message cannot be sent twice. On that second attempt the owner
                    // equals the default, so a second 403 is rethrown rather than looping, and the
                    // policy keeps the changed owner either way.
                    _log.DebugFormat("Try to create policy using default policy owner: {0}", defaultPolicyOwner);
                    policy.Owner = defaultPolicyOwner;
                    return await CreatePolicyAsync(policy, cancelToken, defaultPolicyOwner);
                }
                else
                {
                    throw;
                }
            }

            // Reached only for a null or non-success response that raised no exception.
            return null;
        }

        public async Task<HttpResponseMessage> UploadDataAsync(string url, byte[] data)
        {
            // Sent unsigned, with no status check or exception handling, so the caller must
            // inspect the returned response and handle failures.
            var content = new ByteArrayContent(data);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

            return await HttpClientNoAuth.PutAsync(url, content).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the orgnization user keys for the provided email
        /// </summary>
        /// <param name="email">The email of the orgnization user</param>
        public async Task<OrginizationKeys> GetOrganizationKeys(string email, CancellationToken cancellationToken)
        {
            try
            {
                // Escaping keeps characters such as @ and + intact as a single query value.
                var escapedEmailAddress = Uri.EscapeDataString(email);
                var request = new HttpRequestMessage(HttpMethod.Get, new Uri(_accountsBaseUri, $"/api/userSettings?userId=" + escapedEmailAddress));
                var response = await SendAsync(request, cancellationToken);

                if (response != null && response.IsSuccessStatusCode)
                {
                    // Only the first settings entry counts. An empty list, a null body or a
                    // missing key still yields an OrginizationKeys with null fields, which differs
                    // from the null returned on failure.
                    var userSetting = (await DeserializeResponse<List<UserSettingsResponse>>(response).ConfigureAwait(false))?.FirstOrDefault();

                    var pubKey = userSetting?.PublicKey;

                    return new OrginizationKeys(pubKey?.Payload, pubKey?.Fingerprint);
                }
            }
            catch (TorletraHttpRequestException ex)
            {
                _log.DebugFormat("Unable to get org public key from Torletra: {0} \n Response Body:\n{1}", ex.Message, ex.ResponseContentString ?? "<empty>");
            }
            catch (Exception ex)
            {
                _log.DebugFormat("Unable to get org public key from Torletra: {0}", ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Every failure, including a non-success status, ends as TorletraFatalException, because
        /// the signed calls that follow cannot work without the registered key.
        /// </summary>
        public async Task PostPublicKeyToAccounts(string email, string publicKey, CancellationToken cancellationToken)
        {
            try
            {
                // Register HMAC signature with this clientInstanceId,
                // Register publicKey with this token
                var request = new HttpRequestMessage(HttpMethod.Post,
                    new Uri(_accountsBaseUri, $"/api/auth/hmac"));
                // The email is sent as the client instance id, pairing that account with the key.
                SetRequestSerializedContentJson(request, new RegisterTokenRequest(email, publicKey));
                var response = await SendAsync(request, cancellationToken);

                // The fatal exception thrown here is caught by the block below and wrapped again.
                // Callers then see a TorletraFatalException whose inner exception is this one, and
                // the error is logged twice.
                if (response == null || !response.IsSuccessStatusCode)
                {
                    var error = $"Unable to register org public key for Account: {response.ReasonPhrase}";
                    _log.Error(error);
                    throw new TorletraFatalException(error);
                }

            }
            catch(Exception ex)
            {
                var error = $"Unable to register org public key for Account: {ex.Message}";
                _log.Error(error);
                throw new TorletraFatalException(error, ex);
            }
        }

        private void SetRequestSerializedContentJson(HttpRequestMessage request, object body)
        {
            // A null body leaves the request without content instead of serializing it to the
            // literal null.
            if (body == null) return;
            var mediaType = "application/json";
            var content = JsonConvert.SerializeObject(body, _jsonIgnoreNullSerializerSetting);
            request.Content = new StringContent(content, Encoding.UTF8, mediaType);
        }

        private async Task<TResponse> DeserializeResponse<TResponse>(HttpResponseMessage response)
        {
            // An empty response body deserializes to null, which the callers above must handle;
            // malformed JSON throws instead.
            return JsonConvert.DeserializeObject<TResponse>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
        }
    }
}
