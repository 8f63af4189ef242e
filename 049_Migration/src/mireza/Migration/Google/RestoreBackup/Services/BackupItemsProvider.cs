/*
 * Fetches typed item lists from a backup API by POSTing the request as JSON with an identity
 * bearer token, then deserialising the reply. Calls go through a Polly policy that retries only on
 * BackupRestoreException. A missing token, a null response or a non-success status are raised as
 * that exception and are therefore retried with exponential backoff plus jitter. Other exceptions,
 * such as transport or JSON errors, are logged and propagate without a retry. When retries run
 * out, the last exception reaches the caller.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using mireza.Common;
using mireza.Common.DI.MaaS;
using mireza.Migration.Google.RestoreBackup.Exceptions;
using mireza.Migration.Google.RestoreBackup.Interfaces;
using mireza.Migration.Google.RestoreBackup.Models;
using Newtonsoft.Json;
using NLog;
using Polly;

namespace mireza.Migration.Google.RestoreBackup.Services
{
    public class BackupItemsProvider : IBackupItemsProvider
    {
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly ISecretManager _secretManager;
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// A single jitter source shared by every instance.
        /// </summary>
        private static readonly Random _jitterer = new Random();
        private readonly AsyncPolicy _retryPolicy;

        public BackupItemsProvider(
            IHttpClientFactory httpClientFactory,
            ISecretManager secretManager,
            int retryCount = 5)
        {
            _httpClientFactory = httpClientFactory
                                 ?? throw new ArgumentNullException(nameof(httpClientFactory));
            _secretManager = secretManager
                             ?? throw new ArgumentNullException(nameof(secretManager));

            // Waits are 2^attempt × 50 ms plus 1–99 ms: attempt 1 waits 100–199 ms, and attempt 3
            // waits 400–499 ms. The total number of tries is retryCount + 1.
            _retryPolicy = Policy
                .Handle<BackupRestoreException>()
                .WaitAndRetryAsync(
                    retryCount: retryCount,
                    sleepDurationProvider: (retryAttempt) =>
                    {
                        var sleepDuration = TimeSpan.FromMilliseconds(Math.Pow(2, retryAttempt) * 50.0) +
                                            TimeSpan.FromMilliseconds(_jitterer.Next(1, 100));
                        _logger.Warn("{retryAttempt} waiting {sec} ms", retryAttempt, sleepDuration.TotalMilliseconds);
                        return sleepDuration;
                    });
        }

        public async Task<BackupItemsResponse<T>>
            GetAsync<T>(BackupItemsRequest request, string endpoint) where T : class
        {
            ThrowIf.Argument.IsNull(request, nameof(request));
            ThrowIf.Argument.IsEmpty(endpoint, nameof(endpoint));

            // Each retry reruns the whole request, including a new client and a new token lookup.
            var response = await _retryPolicy.ExecuteAsync(() => InternalGetItemsAsync<T>(request, endpoint));
            return response;
        }

        private async Task<BackupItemsResponse<T>>
            InternalGetItemsAsync<T>(BackupItemsRequest request, string endpoint) where T : class
        {
            try
            {
                var client = _httpClientFactory.CreateClient();

                var token = await _secretManager.GetIdentityTokenAsync(endpoint);
                if (string.IsNullOrEmpty(token))
                {
                    throw new BackupRestoreException("Identity token for API could not be obtained");
                }

                // The token is set on the client's default headers. A new client is created for
                // each attempt, so each attempt carries its own token.
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
                var content = new HttpRequestMessage(HttpMethod.Post, endpoint);
                content.Content = new StringContent(JsonConvert.SerializeObject(request), System.Text.Encoding.UTF8, "application/json");

                var response = await client.SendAsync(content);
                // A null response makes the expression true, so it is treated as a failure just
                // like a non-success status.
                if (!response?.IsSuccessStatusCode ?? true)
                {
                    throw new BackupRestoreException($"API Call  failed with: {response?.StatusCode}");
                }
                var responseContent = await response.Content.ReadAsStringAsync();

                var items = JsonConvert.DeserializeObject<BackupItemsResponse<T>>(responseContent);

                return items;
            }
            catch (Exception ex)
            {
                // Every failed attempt is logged, including ones that will be retried, and then
                // rethrown so the policy can decide whether to retry.
                _logger.Error(ex, "Error at InternalGetItemsAsync, {message}", ex.Message);
                throw;
            }
        }
    }
}
