/*
 * Fetches backup items from a remote endpoint by POSTing a JSON request with a bearer token and
 * deserialising the JSON reply into BackupItemsResponse<T>. GetAsync validates its arguments and
 * runs InternalGetAsync inside a Polly wait-and-retry policy built once in the constructor. Only
 * BackupRestoreException triggers a retry. A missing token or a non-success status raises it,
 * while other failures, such as transport or JSON errors, propagate at once. Every failed attempt
 * logs its exception before rethrowing, and every wait is logged by the back-off calculation.
 */
using mireza.Common.DI.MaaS;
using mireza.Migration.Backup.Exceptions;
using mireza.Migration.Backup.Interfaces;
using mireza.Migration.Backup.Models;
using Newtonsoft.Json;
using Polly;
using Polly.Retry;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using mireza.Common;
using NLog;

namespace mireza.Migration.Backup.Services
{
    public sealed class BackupItemsProvider : IBackupItemsProvider
    {
        public BackupItemsProvider(IHttpClientFactory httpClientFactory, ISecretManager secretManager, int retryCount = 5)
        {
            this._httpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
            _secretManager = secretManager ?? throw new ArgumentNullException(nameof(secretManager));

            // WaitAndRetryAsync allows retryCount retries after the first attempt, so the default
            // of 5 means up to six calls, each retry delayed by CalculateRetryTimeSpan.
            _waitAndRetryPolicy =
            Policy.Handle<BackupRestoreException>()
                .WaitAndRetryAsync(retryCount
                    , retryAttempt => CalculateRetryTimeSpan(retryAttempt));
        }

        private static readonly NLog.Logger _logger = NLog.LogManager.GetLogger(typeof(BackupItemsProvider).FullName);

        /// <summary>
        /// The field is static, so all instances share one generator for back-off jitter.
        /// </summary>
        private static readonly System.Random _random = new System.Random();


        public async Task<BackupItemsResponse<T>> GetAsync<T>(BackupItemsRequest request, string endpoint) where T : class
        {
            ThrowIf.Argument.IsNull(request, nameof(request));
            ThrowIf.Argument.IsEmpty(endpoint, nameof(endpoint));


            return await GetRetryPolicy().ExecuteAsync(async () =>
                   await InternalGetAsync<T>(request, endpoint)
                       .ConfigureAwait(false)
       );

        }

        private async Task<BackupItemsResponse<T>> InternalGetAsync<T>(BackupItemsRequest request, string endpoint) where T : class
        {
            try
            {
                var client = _httpClientFactory.CreateClient();

                // The token is requested on every attempt and keyed by the endpoint, so a retry
                // fetches it again.
                string token = await _secretManager.GetIdentityTokenAsync(endpoint);

                if (string.IsNullOrEmpty(token))
                {
                    throw new BackupRestoreException("No token found");
                }

                client.DefaultRequestHeaders.Authorization
                     = new AuthenticationHeaderValue("Bearer", token);

                var serviceRequest = new HttpRequestMessage(HttpMethod.Post, endpoint);
                // The whole request object is serialised with Newtonsoft defaults and sent as
                // UTF-8 JSON.
                serviceRequest.Content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");

                var response = await client.SendAsync(serviceRequest);

                // Throwing BackupRestoreException here, rather than returning, is what makes
                // non-success replies retryable.
                if (!response.IsSuccessStatusCode)
                {
                    throw new BackupRestoreException($"Failed to get a successful result from the endpoint: {response.StatusCode}");
                }

                var semanticDataString = await response.Content.ReadAsStringAsync();


                var result = JsonConvert.DeserializeObject<BackupItemsResponse<T>>(semanticDataString);

                return result;
            }
            catch (Exception ex)
            {
                // A bare throw keeps the original stack trace, and the retry policy then decides
                // whether to try again.
                _logger.Error(ex, nameof(InternalGetAsync) + ": {0}", ex.Message);
                throw;
            }
        }

        private AsyncRetryPolicy _waitAndRetryPolicy = null;

        private AsyncRetryPolicy GetRetryPolicy()
        {
            return _waitAndRetryPolicy;
        }


        private IHttpClientFactory _httpClientFactory;
        private readonly ISecretManager _secretManager;

        private TimeSpan CalculateRetryTimeSpan(int retryAttempt)
        {
            // The delay is 50 × 2^attempt ms plus 1–99 ms of jitter, so attempt 1 waits 101–199 ms
            // and attempt 5 waits 1601–1699 ms.
            var timeSpan = TimeSpan.FromMilliseconds((50 * Math.Pow(2, retryAttempt)) + _random.Next(1, 100));

            _logger.Warn("Backing off for {0}.  Back off will be {1}", retryAttempt, timeSpan.TotalMilliseconds);

            return timeSpan;
        }
    }
}
