/*
 * Wraps Dropbox team and member clients with OAuth token handling and a shared retry policy. The
 * constructor loads the cached token and PKCE record from the database, validates them, and
 * exchanges the configured authorisation code for a token when none is cached. That exchange runs
 * under a database row lock in multi-server mode, or under a local platform drive lock otherwise.
 * TeamClient prefers the token supplied by the caller over the cached one, and Client builds on it
 * to act as a team member. MainPolicy retries only exceptions that IsDropboxException accepts,
 * waits for Dropbox's RetryAfter value or a growing delay, and logs each retry through LogError.
 */
using Dropbox.Api;
using Newtonsoft.Json;
using Polly;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Net;
using System.Transactions;
using mireza.Common;
using mireza.Migration.Core;
using NLog;
using Dropbox.Api.Team;
using Dropbox.Api.Auth;

namespace mireza.Migration.Dropbox
{
    public abstract class DropboxService
    {
        private static readonly Logger _logger = LogManager.GetLogger("DropboxService");
        protected readonly Core.Configuration _configuration;
        private readonly string _clientId;
        private readonly string _adminEmail;
        private DropboxClientConfig _dropboxConfig;
        /// <summary>
        /// Token cache read from the database in the constructor; GetAccessToken replaces it with
        /// the newly exchanged token.
        /// </summary>
        private DropboxOAuthCache _cache;
        private PlatformDriveLockManager _driveLock;
        /// <summary>
        /// When non-empty, this token wins over the cached token in TeamClient, and it also turns
        /// off the invalid-token check in IsDropboxException.
        /// </summary>
        private string _fileAccessToken;

        /// <summary>
        /// Set once by InitMainPolicy during construction; derived services run their Dropbox calls
        /// through it.
        /// </summary>
        public Policy MainPolicy { get; private set; }

        public DropboxService(DropboxServiceInitArgs dropboxServiceInitArgs)
        {
            _driveLock = new PlatformDriveLockManager();
            ThrowIf.Argument.IsNull(dropboxServiceInitArgs, nameof(dropboxServiceInitArgs));

            _dropboxConfig = new DropboxClientConfig
            {
                UserAgent = VersionHelper.GetProductNameAppVersion()
            };

            _configuration = dropboxServiceInitArgs.Configuration;
            _clientId = dropboxServiceInitArgs.ClientId;
            _adminEmail = dropboxServiceInitArgs.AdminEmail;
            _fileAccessToken = dropboxServiceInitArgs.Tokens[DropboxTokenType.FileAccess];

            // The policy is built before the token checks, so MainPolicy is already set even if a
            // later check throws.
            InitMainPolicy(dropboxServiceInitArgs);

            _cache = Core.DropboxDatabaseHelper.GetToken(_configuration, dropboxServiceInitArgs.AdminEmail);

            var dropboxPKCE = Core.DropboxDatabaseHelper.GetDropboxPKCE(_configuration, _adminEmail);

            // Construction needs either a cached access token or an authorisation code to
            // exchange; with neither, no token could ever be obtained.
            if (String.IsNullOrEmpty(_cache?.AccessToken) && String.IsNullOrEmpty(_configuration.DropboxAuthorisationCode))
            {
                throw new Exception("Dropbox Authorisation Code is empty");
            }

            // The PKCE code verifier is required even when a cached token exists, because any
            // later exchange in RetrieveNewToken sends it.
            if (String.IsNullOrEmpty(dropboxPKCE?.CodeVerifier))
            {
                throw new Exception("Dropbox CodeVerifier is empty");
            }

            // The exchange runs only when no token is cached. In multi-server mode, a server that
            // loses the lock leaves _cache as loaded, so TeamClient may still throw until a token
            // is saved.
            if (String.IsNullOrEmpty(_cache?.AccessToken) && !String.IsNullOrEmpty(_configuration.DropboxAuthorisationCode))
            {
                GetAccessToken();
            }
        }

        /// <summary>
        /// Creates a new team client on every access, so a token replaced in _cache takes effect on
        /// the next call.
        /// </summary>
        public DropboxTeamClient TeamClient
        {
            get
            {
                string token = null;

                if (String.IsNullOrEmpty(_fileAccessToken))
                {
                    token = _cache?.AccessToken;
                }
                else
                {
                    token = _fileAccessToken;
                }

                if (String.IsNullOrEmpty(token))
                {
                    throw new Exception("Dropbox access token is empty");
                }

                return new DropboxTeamClient(token, _dropboxConfig);
            }
        }

        /// <summary>
        /// Impersonates the given team member and scopes paths to PathRoot. A team client is built
        /// on each call.
        /// </summary>
        public DropboxClient Client(DropboxClientArgs dropboxServiceArgs)
        {
            ThrowIf.Argument.IsNull(dropboxServiceArgs, nameof(dropboxServiceArgs));
            ThrowIf.Argument.IsEmpty(dropboxServiceArgs.UserId, nameof(dropboxServiceArgs.UserId));
            ThrowIf.Argument.IsNull(dropboxServiceArgs.PathRoot, nameof(dropboxServiceArgs.PathRoot));

            var userClient = TeamClient.AsMember(dropboxServiceArgs.UserId);

            return userClient.WithPathRoot(dropboxServiceArgs.PathRoot);
        }

        public const int MAX_SLEEP_TIME = 10000; // 10 Seconds
        /// <summary>
        /// Base delay in milliseconds for the retry backoff in InitMainPolicy.
        /// </summary>
        public const int SLEEP_TIME = 400;

        /// <summary>
        /// Matches Polly's onRetry signature. A missing wait is logged as "none", and the call path
        /// comes from the "LogicalCallPath" entry in the Polly context.
        /// </summary>
        public static void LogError(Exception exception, TimeSpan? timespan, int retryCount, Context context)
        {
            var timespanText = timespan.HasValue ? timespan.Value.ToString() : "none";

            _logger.Error(exception, $"Request failed {context.CorrelationId} - " +
                $"{GetLogicalCallPath(context, "LogicalCallPath")} waiting {timespanText}, Retries {retryCount}, {context.OperationKey}, PolicyKey {context.PolicyKey}, {exception?.InnerException?.Message}");
        }

        /// <summary>
        /// Returns the context value stored under the given key, or null when the key is empty, the
        /// context is null or the entry is missing.
        /// </summary>
        private static object GetLogicalCallPath(Context context, string path = null)
        {
            object callPath;

            if (!string.IsNullOrEmpty(path) && context != null && context.TryGetValue(path, out callPath))
            {
                return callPath;
            }

            return null;
        }

        /// <summary>
        /// Retry predicate for MainPolicy: true means retry. It logs every exception it sees and
        /// unwraps one level of AggregateException, so a DropboxException nested deeper is treated
        /// as not retryable.
        /// </summary>
        private bool IsDropboxException(Exception exception)
        {
            if (exception == null) return false;

            _logger.Error(exception, $"Exception - {exception?.GetBaseException()}");

            if (exception is AggregateException aggregateEx)
            {
                exception = aggregateEx.InnerException;
            }

            if (exception is DropboxException)
            {
                var dropboxEx = exception as DropboxException;
                _logger.Error($"Exception Type - {dropboxEx}");

                // HTTP failures retry only for the status codes that ErrorShouldTriggerRetry
                // accepts.
                if (dropboxEx is HttpException)
                {
                    var httpEx = exception as HttpException;
                    _logger.Error(httpEx, $"HTTP Error returned by Dropbox, {httpEx.StatusCode}, {httpEx.RequestUri} - {httpEx.Message}");

                    if (!ErrorShouldTriggerRetry((HttpStatusCode)httpEx.StatusCode))
                    {
                        return false;
                    }

                    return true;
                }

                // Auth failures never retry. When no file token is in use and the token is
                // invalid, the predicate throws a new exception, which escapes the policy in place
                // of the original.
                if (dropboxEx is AuthException)
                {
                    if (string.IsNullOrEmpty(_fileAccessToken))
                    {
                        var httpEx = exception as AuthException;
                        _logger.Error(httpEx, $"HTTP Error returned by Dropbox, {httpEx.StatusCode}, {httpEx.RequestUri} - {httpEx.Message}, {httpEx.ErrorResponse}");


                        if (httpEx.ErrorResponse.IsInvalidAccessToken)
                        {
                            _logger.Debug($"Invalid access token");
                            throw new Exception("Dropbox Authorisation Code is empty");
                        }
                    }

                    return false;
                }

                if (dropboxEx is RateLimitException)
                {
                    return true;
                }

                if (dropboxEx is RetryException)
                {
                    return true;
                }

                // Async and group job polling errors retry only when Dropbox reports an internal
                // error.
                if (dropboxEx is ApiException<global::Dropbox.Api.Async.PollError>)
                {
                    return (dropboxEx as ApiException<global::Dropbox.Api.Async.PollError>).ErrorResponse.IsInternalError;
                }

                if (dropboxEx is ApiException<GroupsPollError>)
                {
                    return (dropboxEx as ApiException<GroupsPollError>).ErrorResponse.IsInternalError;
                }

                if (dropboxEx is ApiException<RateLimitError> rateLimitError)
                {
                    return true;
                }
            }

            // Any non-Dropbox exception, and any Dropbox type not matched above, is not retried.
            return false;
        }

        /// <summary>
        /// Retries 403, 429, 499, 500, 502, 503, 504 and 505. A 413 is logged as too large and not
        /// retried, and every other status, such as 404, returns false.
        /// </summary>
        private bool ErrorShouldTriggerRetry(HttpStatusCode statusCode)
        {
            switch (statusCode)
            {
                case HttpStatusCode.Forbidden:
                    return true;

                case (HttpStatusCode)429: // Too many requests
                    return true;

                case (HttpStatusCode)499: // Client Closed Request - We need to back off or we'll get blocked completely
                    return true;

                case HttpStatusCode.InternalServerError:
                    return true;

                case HttpStatusCode.BadGateway:
                    return true;

                case HttpStatusCode.ServiceUnavailable:
                    return true;

                case HttpStatusCode.GatewayTimeout:
                    return true;

                case HttpStatusCode.RequestEntityTooLarge:
                    _logger.Error($"File too large");
                    return false;

                case HttpStatusCode.HttpVersionNotSupported:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Exchanges the authorisation code for a token and saves it, making sure only one holder
        /// of the lock performs the exchange.
        /// </summary>
        private void GetAccessToken()
        {
            _logger.Debug("Getting access token from Dropbox authorisation code");

            if (_configuration.MultiServerMigration == true)
            {
                // A new transaction at ReadCommitted isolation holds the lock update, the exchange
                // and the token save together. If Complete is not reached, the scope is disposed
                // without committing.
                using (var transactionScope = new TransactionScope(TransactionScopeOption.RequiresNew, new TransactionOptions { IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted }))
                {
                    var dropboxPKCE = Core.DropboxDatabaseHelper.GetDropboxPKCE(_configuration, _adminEmail);

                    // The update matches this admin's PKCE row by its Locker value, and only while
                    // AcquireLock is still empty, so the first server to set it wins.
                    string whereConditions = "WHERE ([Uid] = @AcquireLockId OR [Locker] = @DbLocker) AND ([AcquireLock] IS NULL OR [AcquireLock] = '')";
                    var parameters = new Dictionary<string, object>
                            {
                                { "AcquireLockId", Guid.NewGuid().ToString() },
                                { "DbLocker", dropboxPKCE.Locker}
                            };

                    var dbAccess = DbAccessFactory.Create(_configuration, typeof(DropboxPKCE), true);

                    string sql = $"UPDATE DropboxPKCEs SET AcquireLock = @AcquireLockId {whereConditions};";

                    // The query result tells whether this server claimed the lock. Only the winner
                    // calls RetrieveNewToken.
                    if (dbAccess.ExecuteSingleCustomQuery<bool>(sql, parameters))
                    {
                        _cache = RetrieveNewToken(true);
                        Core.DropboxDatabaseHelper.SaveToken(_configuration, _adminEmail, _cache);

                        // Complete runs only after the token has been saved, so an exception in
                        // the exchange or the save leaves the scope uncommitted.
                        transactionScope.Complete();

                        _logger.Debug($"Access token from Dropbox authorisation code gotten");
                    }
                    else
                    {
                        // this machine doesn't have the lock, another will
                        _logger.Debug($"This machine didn't get the lock so will not request OAuth");
                    }
                }
            }
            else
            {
                // In single-server mode, a lock on the migration platform and admin email guards
                // the exchange and save.
                using (var driveLock = _driveLock.AquireLock(null, null, _configuration.MigrationPlatform, _adminEmail))
                {
                    _cache = RetrieveNewToken(true);
                    Core.DropboxDatabaseHelper.SaveToken(_configuration, _adminEmail, _cache);
                }
            }
        }

        /// <summary>
        /// Posts an authorization_code grant with the client id and the stored PKCE code verifier
        /// to Dropbox's token endpoint.
        /// </summary>
        private DropboxOAuthCache RetrieveNewToken(bool isAuthCode)
        {
            var restClient = new RestClient("https://www.dropbox.com/");

            IRestRequest restRequest = new RestRequest("oauth2/token", Method.POST);

            var dropboxPKCE = DropboxDatabaseHelper.GetDropboxPKCE(_configuration, _adminEmail);

            restRequest.AddParameter("code", _configuration.DropboxAuthorisationCode);

            restRequest.AddParameter("grant_type", "authorization_code");

            restRequest.AddParameter("client_id", _clientId);
            restRequest.AddParameter("code_verifier", dropboxPKCE.CodeVerifier);

            var restResponse = restClient.Execute(restRequest);

            if (restResponse == null)
            {
                throw new Exception("Dropbox OAuth response is null");
            }

            // Only HTTP 200 is parsed as a token. Any other status is logged, and the
            // error_description from the response body becomes the exception message.
            if (restResponse.StatusCode == HttpStatusCode.OK)
            {
                return JsonConvert.DeserializeObject<DropboxOAuthCache>(restResponse.Content);
            }

            WebRequestHelper.LogRestError(nameof(DropboxService), restRequest, restResponse);

            throw new Exception(JsonConvert.DeserializeObject<TokenRequestError>(restResponse.Content).ErrorDescription);
        }

        /// <summary>
        /// Retries up to MaxRetryCount times. The delay comes from Dropbox's RetryAfter seconds
        /// when present, and otherwise grows geometrically from SLEEP_TIME.
        /// </summary>
        private void InitMainPolicy(DropboxServiceInitArgs dropboxServiceInitArgs)
        {
            MainPolicy = Policy
                .Handle<Exception>(IsDropboxException)
                .WaitAndRetry(
                dropboxServiceInitArgs.MaxRetryCount,
                (retryAttempt, exception, context) =>
                {
                    if (exception is AggregateException)
                    {
                        exception = exception as AggregateException;
                    }

                    // A rate-limit exception with a parseable RetryAfter value sets the delay
                    // directly in seconds, so a value of 5 waits 5 seconds.
                    if (exception?.InnerException is RateLimitException rateLimitException)
                    {
                        // API limit reached.
                        if (rateLimitException?.ErrorResponse != null)
                        {
                            // Drop box returns a value for backoff
                            if (double.TryParse(rateLimitException?.ErrorResponse?.RetryAfter.ToString(), out var backoff))
                            {
                                _logger.Debug($"Exponential backoff {backoff} seconds");
                                return TimeSpan.FromSeconds(backoff);
                            }
                        }
                    }

                    // Delay in milliseconds is 400 × 1.3^attempt: attempt 1 waits 520 ms, attempt
                    // 3 waits about 879 ms, and attempt 10 waits about 5514 ms.
                    var newMs = SLEEP_TIME * Math.Pow(1.3, retryAttempt);

                    return TimeSpan.FromMilliseconds(newMs);
                },
                (exception, timespan, retryCount, context) =>
                {
                    // Runs before each wait, logging the exception, the chosen delay and the retry
                    // count.
                    LogError(exception, timespan, retryCount, context);
                });
        }
    }
}
