namespace mireza.Migration.Dropbox
{
    using mireza.Common;
    using mireza.Migration.Core;
    using global::Dropbox.Api;
    using global::Dropbox.Api.Async;
    using global::Dropbox.Api.Auth;
    using global::Dropbox.Api.Team;
    using Newtonsoft.Json;
    using NLog;
    using Polly;
    using RestSharp;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Net;
    using System.Net.Http;
    using System.Transactions;

    /// <summary>
    /// Contains methods for interacting with Dropbox
    /// </summary>
    public abstract class DropboxService
    {
        #region Constructor

        /// <summary>
        /// The max sleep time
        /// </summary>
        public const int MAX_SLEEP_TIME = 10000;
        /// <summary>
        /// The sleep time
        /// </summary>
        public const int SLEEP_TIME = 400;
        /// <summary>The API host that the token requests go to (GetRefreshToken posts to its oauth2/token): https://api.dropbox.com/,
        /// or the sign-in service that the appSettings entry "DropboxApiHost" (or the environment variable DROPBOX_API_HOST) names.</summary>
        public static string HostBusiness
        {
            get
            {
                var host = System.Configuration.ConfigurationManager.AppSettings["DropboxApiHost"];
                if (string.IsNullOrWhiteSpace(host))
                {
                    host = Environment.GetEnvironmentVariable("DROPBOX_API_HOST");
                }
                return string.IsNullOrWhiteSpace(host) ? "https://api.dropbox.com/" : host.Trim().TrimEnd('/') + "/";
            }
        }
        /// <summary>Dropbox's page where an admin authorises the app (PKCE code flow).</summary>
        public const string OAuth2AuthorisePath = "https://www.dropbox.com/oauth2/authorize";
        /// <summary>The app key of the Dropbox Business app, from the appSettings entry "DropboxClientIdBusiness" (empty when not set).</summary>
        public static string ClientIdBusiness => System.Configuration.ConfigurationManager.AppSettings["DropboxClientIdBusiness"] ?? string.Empty;
        protected readonly Configuration Configuration;
        private readonly GlobalLockManager globalLockManager = new GlobalLockManager();
        private readonly string _clientId;
        private readonly string _adminEmail = string.Empty;
        private readonly DropboxClientConfig _client = null;
        private static readonly HttpClient _sharedHttpClient = new HttpClient();
        private readonly IDropboxTokensWrapper _dropboxTokenWrapper;
        private DropboxOAuthCache _dropboxTeamCache;

        protected DropboxService(IDropboxServiceInitArgs dropboxServiceInitArgs)
        {
            ThrowIf.Argument.IsNull(dropboxServiceInitArgs, nameof(dropboxServiceInitArgs));

            this._client = new DropboxClientConfig
            {
                UserAgent = VersionHelper.GetUserAgent(),
                HttpClient = _sharedHttpClient
            };

            Configuration = dropboxServiceInitArgs.Configuration;
            this._clientId = dropboxServiceInitArgs.ClientId;
            this._adminEmail = dropboxServiceInitArgs.AdminEmail;
            InitPollyPolicy(dropboxServiceInitArgs);
            this._dropboxTokenWrapper = dropboxServiceInitArgs.DropboxTokenWrapper;

            //if we are using a member file access token, that means we should not have any token
            //these token are used later when we need to refresh the Dropbox cache token
            if (_dropboxTokenWrapper.IsTeamMemberFileAccessToken)
            {
                if (string.IsNullOrEmpty(_dropboxTokenWrapper.TeamMemberFileAccessToken))
                {
                    throw new DropboxExporterException("Dropbox member File Access Token is null or empty");
                }
                // Member file access tokens skip all PKCE and cache setup. _dropboxTeamCache stays
                // null on that path, and GetToken never reads it then.
                return;
            }

            IDropboxTokens tokensResult = this._dropboxTokenWrapper.GetTokens();

            this._dropboxTeamCache = tokensResult.DropboxOAuthCache;
            var pkce = tokensResult.DropboxPKCE;

            //we should always have the Dropbox authorisation code (provided by user)
            if (string.IsNullOrEmpty(Configuration.DropboxAuthorisationCodeExport))
            {
                throw new DropboxExporterException("Dropbox authorisation code is null or empty");
            }

            //we should always have the codeverifier
            if (string.IsNullOrEmpty(pkce?.CodeVerifier))
            {
                throw new DropboxExporterException("Dropbox authorisation code verifier is null or empty");
            }

            //if we don't have a token from the local cache, we should connect to Dropbox to get a token
            if (string.IsNullOrEmpty(_dropboxTeamCache?.AccessToken) &&
                !string.IsNullOrEmpty(Configuration.DropboxAuthorisationCodeExport))
            {
                RefreshOAuthToken(true);
            }
        }
        #endregion

        /// <summary>
        /// Logger
        /// </summary>
        private static readonly Logger _logger = LogManager.GetLogger("Dropbox");
        /// <summary>
        /// Gets the main retry policy.
        /// </summary>
        /// <value>
        /// The main retry policy.
        /// </value>
        public Policy MainPolicy { get; private set; }

        /// <summary>
        /// Gets the client.
        /// </summary>
        /// <value>
        /// The client.
        /// </value>
        /// <exception cref="mireza.Migration.Dropbox.DropboxExporterException"></exception>
        public DropboxTeamClient TeamClient
        {
            get
            {
                // The token is read on every access, so a client built after a refresh always
                // carries the current token. Each access also builds a new client.
                string token = GetToken();

                if (string.IsNullOrEmpty(token))
                {
                    throw new DropboxExporterException("Trying to connect to dropbox API with no token");
                }

                return new DropboxTeamClient(token, _client);
            }
        }

        /// <summary>
        /// Gets the client.
        /// </summary>
        /// <param name="dropboxServiceArgs">The dropbox service arguments.</param>
        /// <returns></returns>
        /// <exception cref="mireza.Migration.Dropbox.DropboxExporterException"></exception>
        public DropboxClient Client(DropboxClientArgs dropboxServiceArgs)
        {
            ThrowIf.Argument.IsNull(dropboxServiceArgs, nameof(dropboxServiceArgs));
            // The user id must be non-empty and the path root non-null before a scoped client is
            // built.
            ThrowIf.Argument.IsEmpty(dropboxServiceArgs.UserId, nameof(dropboxServiceArgs.UserId));
            ThrowIf.Argument.IsNull(dropboxServiceArgs.PathRoot, nameof(dropboxServiceArgs.PathRoot));

            // Clients act as the member by default. Admin mode applies the same user id with admin
            // rights.
            if (!dropboxServiceArgs.AsAdmin)
            {
                return TeamClient.AsMember(dropboxServiceArgs.UserId).WithPathRoot(dropboxServiceArgs.PathRoot);
            }

            return TeamClient.AsAdmin(dropboxServiceArgs.UserId).WithPathRoot(dropboxServiceArgs.PathRoot);
        }

        #region Fault tolerance

        /// <summary>
        /// Logs the error.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="timespan">The timespan.</param>
        /// <param name="retryCount">The retry count.</param>
        /// <param name="context">The context.</param>
        public static void LogError(Exception exception, TimeSpan? timespan, int retryCount, Context context)
        {
            // Null timespans are logged as "[n/a]" so the log line still formats.
            string delay = timespan.HasValue ? timespan.Value.ToString() : "[n/a]";

            _logger.Error(exception, $"{context.CorrelationId} | Error during call to dropbox error: {GetFromContext(context, "OperationName")}. Delay {delay}. Retry = {retryCount}, execution key = {context.OperationKey}, policy ={context.PolicyKey}, error:{exception?.InnerException?.Message}");
        }

        /// <summary>
        /// Gets from context.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        private static object GetFromContext(Context context, string key)
        {
            // A missing context or key yields null, which is logged as an empty operation name.
            if (!string.IsNullOrEmpty(key))
            {
                if (context != null && context.TryGetValue(key, out var value))
                {
                    return value;
                }
            }
            return null;
        }

        /// <summary>
        /// Determines whether [is transient error] [the specified ex].
        /// </summary>
        /// <param name="ex">The ex.</param>
        /// <returns>
        ///   <c>true</c> if [is transient error] [the specified ex]; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="mireza.Migration.Dropbox.DropboxExporterException"></exception>
        private bool IsTransientError(Exception ex)
        {
            if (ex != null)
            {
                _logger.Error(ex, "Dropbox call failed: {0}", ex.GetBaseException());

                // Only the first inner exception of an AggregateException is examined. Any others
                // do not affect the decision.
                if (ex is AggregateException aggregateException)
                {
                    ex = aggregateException.InnerException;
                }

                if (ex is DropboxException)
                {
                    var exception = ex as DropboxException;

                    _logger.Error("Dropbox error: {0}", exception);

                    if (exception is HttpException)
                    {
                        var httpException = ex as HttpException;
                        if (httpException != null)
                        {
                            _logger.Error(httpException, $"{httpException.StatusCode} | RequestUri= {httpException.RequestUri} | Message= {httpException.Message}");


                            if (!IsTransientHttpStatusCode((HttpStatusCode)httpException.StatusCode))
                            {
                                return false;
                            }
                        }

                        // An HttpException is retried when its status is transient.
                        return true;
                    }

                    if (exception is AuthException)
                    {


                        // if we are using a member file access token, that means that
                        // retrying the request won't help
                        if (_dropboxTokenWrapper.IsTeamMemberFileAccessToken)
                        {
                            return false;
                        }

                        var authException = ex as AuthException;
                        if (authException == null) return false;
                        _logger.Error(authException, $"Auth error: {authException.Message}. Result value: {authException.ErrorResponse}");

                        //auth token has expired
                        if (authException.ErrorResponse.IsExpiredAccessToken)
                        {
                            // The expired token is refreshed here, inside the retry filter, so the
                            // next attempt picks up the new token through TeamClient. Returning
                            // true is what triggers that retry.
                            RefreshOAuthToken(false);

                            return true;
                        }

                        if (authException.ErrorResponse.IsInvalidAccessToken)
                        {
                            _logger.Debug("Invalid access token");

                            // An invalid access token stops the whole retry loop, because this
                            // exception is thrown from inside the filter instead of returning
                            // false.
                            throw new DropboxExporterException("Dropbox authorisation code is null or empty");
                        }
                        return false;
                    }
                    if (exception is RateLimitException)
                    {
                        return true;
                    }
                    if (exception is RetryException)
                    {
                        return true;
                    }
                    if (exception is ApiException<PollError> exception1)
                    {
                        // Poll errors are retried only when the server reports an internal error.
                        // Any other poll failure is final.
                        return exception1.ErrorResponse.IsInternalError;
                    }

                    if (exception is ApiException<GroupsPollError> error)
                    {
                        return error.ErrorResponse.IsInternalError;
                    }

                    if (exception is ApiException<RateLimitError>)
                    {
                        return true;
                    }
                }
            }
            // Null and unrecognised exceptions are not retried.
            return false;
        }

        /// <summary>
        /// Determines whether [is transient HTTP status code] [the specified status code].
        /// </summary>
        /// <param name="statusCode">The status code.</param>
        /// <returns>
        ///   <c>true</c> if [is transient HTTP status code] [the specified status code]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsTransientHttpStatusCode(HttpStatusCode statusCode)
        {
            switch (statusCode)
            {
                case HttpStatusCode.InternalServerError:
                case HttpStatusCode.BadGateway:
                case HttpStatusCode.ServiceUnavailable:
                case HttpStatusCode.GatewayTimeout:
                case HttpStatusCode.HttpVersionNotSupported:
                // Forbidden and the non-standard 429 and 499 codes are treated as retryable here
                // alongside the 5xx gateway errors.
                case HttpStatusCode.Forbidden:
                case (HttpStatusCode)429:
                case (HttpStatusCode)499:
                    return true;
                // An oversized upload will fail the same way every time, so it is logged and not
                // retried.
                case HttpStatusCode.RequestEntityTooLarge:
                    _logger.Error("The file seems to be too large to upload");
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Refreshes the token.
        /// </summary>
        /// <param name="useAuthorizationCode">if set to <c>true</c> [use authorization code].</param>
        /// <exception cref="DropboxExporterException">Error generating Dropbox access token. Please get an authorisation code</exception>
        internal void RefreshOAuthToken(bool useAuthorizationCode)
        {
            _logger.Debug("Refreshing Dropbox access token");

            // When several servers run the migration, the refresh is serialised through a database
            // row update inside its own ReadCommitted transaction. The new token is saved only if
            // that transaction completes.
            if (Configuration.MultiServerMigration)
            {
                //force using database always
                using (TransactionScope txServerScope = new TransactionScope(TransactionScopeOption.RequiresNew,
                           new TransactionOptions { IsolationLevel = IsolationLevel.ReadCommitted }))
                {
                    // read the latest lock token
                    var lockToken = DropboxDatabaseHelper.GetDropboxPKCE(Configuration, _adminEmail);

                    IDbAccess connection = DbAccessFactory.Create(Configuration, typeof(DropboxPKCE), true);

                    string query = @"UPDATE [Historique].[dbo].[DocHisto]
                                                SET
	                                                Action = 'Migration V2',
	                                                UserMSIP = @LockId
                                                Where Envoi IN (@Envoi, 1)";

                    // A fresh GUID is written on each attempt, so every refresh changes the row
                    // even when the locker value has not changed.
                    var parameters = new Dictionary<string, object> {
                        {"@LockId", Guid.NewGuid().ToString() },
                        {"@Envoi",lockToken.Locker}
                    };

                    // Only the server whose update succeeds fetches and stores a new token. The
                    // others log and reload the saved token, and the caller still returns true,
                    // so the retry uses the token saved by the winning server.
                    if (connection.ExecuteSingleCustomQuery<bool>(query, parameters))
                    {
                        //now get the OAuth2 token
                        _dropboxTeamCache = GetRefreshToken(useAuthorizationCode);

                        DropboxDatabaseHelper.SaveToken(Configuration, _adminEmail, _dropboxTeamCache);
                        // Complete is called only after SaveToken, so a failed fetch or save rolls
                        // back the lock update.
                        txServerScope.Complete();
                        _logger.Debug("Refreshed Dropbox access token: Done");
                    }
                    else
                    {
                        _logger.Debug("Could not get the lock to refresh Dropbox tokens");
                        _dropboxTeamCache = this._dropboxTokenWrapper.GetTokens().DropboxOAuthCache ?? _dropboxTeamCache;
                    }
                }
            }
            else
            {
                //Only 1 instance can connect:
                using (var locker = globalLockManager.AquireLock(new InternalDocument(Configuration, _adminEmail, null), null, Configuration.MigrationPlatform, _adminEmail, false))
                {
                    _dropboxTeamCache = GetRefreshToken(useAuthorizationCode);
                    DropboxDatabaseHelper.SaveToken(Configuration, _adminEmail, _dropboxTeamCache);
                }
            }
        }

        /// <summary>
        /// Gets the refresh token.
        /// </summary>
        /// <param name="useAuthorisationCode">if set to <c>true</c> [use authorisation code].</param>
        /// <returns></returns>
        /// <exception cref="DropboxExporterException">
        /// No response from the OAuth server
        /// or
        /// Error generating Dropbox access token. Please get an authorisation code
        /// </exception>
        private DropboxOAuthCache GetRefreshToken(bool useAuthorisationCode)
        {
            RestSharp.RestClient restService = new RestSharp.RestClient(HostBusiness + "oauth2/");
            restService.UserAgent = VersionHelper.GetUserAgent();

            RestSharp.RestRequest request = new RestSharp.RestRequest("token", Method.POST);

            // The PKCE verifier is read from the database at refresh time rather than taken from
            // the constructor's token result.
            DropboxPKCE pkce = DropboxDatabaseHelper.GetDropboxPKCE(Configuration, _adminEmail);

            if (!useAuthorisationCode)
            {
                // http://stackoverflow.com/questions/37164097/how-does-one-refresh-a-dropbox-access-token-with-the-new-api-sharepoint-vs-ap/37187707#37187707
                request.AddParameter("grant_type", "refresh_token");
                // Refreshing requires a cache that already holds a refresh token. The first
                // exchange must use the authorisation code.
                request.AddParameter("refresh_token", _dropboxTeamCache.RefreshToken);
            }
            else
            {
                request.AddParameter("code", Configuration.DropboxAuthorisationCodeExport);
                request.AddParameter("grant_type", "authorization_code");
                request.AddParameter("code_verifier", pkce.CodeVerifier);
            }

            request.AddParameter("client_id", _clientId);

            IRestResponse response = restService.Execute(request);

            if (response == null)
            {
                throw new DropboxExporterException("No response from the OAuth server");
            }

            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                var cacheItem = JsonConvert.DeserializeObject<DropboxOAuthCache>(response.Content);

                // On the first exchange there is no cache yet, so the full response becomes the
                // cache, refresh token included.
                if (_dropboxTeamCache == null)
                {
                    return cacheItem;
                }


                //we just return the new access token
                if (cacheItem != null)
                {
                    // A refresh response is not relied on to carry the refresh token or team id,
                    // so both are copied over from the existing cache.
                    cacheItem.RefreshToken = _dropboxTeamCache.RefreshToken;
                    cacheItem.TeamId = _dropboxTeamCache.TeamId;
                    return cacheItem;
                }
            }

            //log error
            WebRequestHelper.LogRestError("Dropbox", request, response);

            // A 200 response with an empty or unparsable body also ends up here and is reported as
            // a token error.
            var error = JsonConvert.DeserializeObject<TokenRequestError>(response.Content);
            throw new DropboxExporterException(error != null ? error.ErrorDescription : "Error generating Dropbox access token. Please get an authorisation code");
        }

        /// <summary>
        /// Initializes the Polly policy.
        /// </summary>
        /// <param name="dropboxServiceInitArgs">The dropbox service initialize arguments.</param>
        private void InitPollyPolicy(IDropboxServiceInitArgs dropboxServiceInitArgs)
        {
            // Transient failures are retried up to MaxRetryCount times. The exception filter runs
            // before each retry, so IsTransientError can also refresh the token before the next
            // attempt.
            this.MainPolicy = Policy
               .Handle<Exception>(IsTransientError)
               .WaitAndRetry(dropboxServiceInitArgs.MaxRetryCount, (retryAttempt, exception, context) =>
               {
                   if (exception != null)
                   {
                       if (exception is AggregateException ex)
                       {
                           exception = ex;
                       }

                       // Only a RateLimitException wrapped as an inner exception is checked for a
                       // hint. A RateLimitException thrown directly gets the plain backoff.
                       if (exception?.InnerException != null && exception.InnerException is RateLimitException)
                       {
                           var rateLimit = exception.InnerException as RateLimitException;
                           if (rateLimit?.ErrorResponse == null)
                           {
                               // A rate-limit error with no response body falls back to
                               // exponential backoff. With SLEEP_TIME 400, attempt 1 waits 520 ms,
                               // attempt 2 waits 676 ms, and attempt 5 waits about 1485 ms.
                               return TimeSpan.FromMilliseconds(SLEEP_TIME * Math.Pow(1.3, retryAttempt));
                           }

                           var r = rateLimit.ErrorResponse;
                           // When the server gives a retry-after hint it replaces the computed
                           // backoff, and the value is read as seconds. If it cannot be parsed,
                           // the shared exponential delay below is used.
                           if (double.TryParse(r?.RetryAfter.ToString(), out var retryAfterSeconds))
                           {
                               _logger.Debug("Getting RetryAfter from dropbox api = {0}", retryAfterSeconds);
                               return TimeSpan.FromSeconds(retryAfterSeconds);
                           }
                       }

                       return TimeSpan.FromMilliseconds(SLEEP_TIME * Math.Pow(1.3, retryAttempt));
                   }

                   return TimeSpan.FromMilliseconds(SLEEP_TIME * Math.Pow(1.3, retryAttempt));
               }, (exception, timeSpan, retryCount, context) =>
               {
                   LogError(exception, timeSpan, retryCount, context);
               });
        }

        #endregion

        /// <summary>
        /// Gets the token.
        /// </summary>
        /// <returns></returns>
        protected string GetToken()
        {
            if (!_dropboxTokenWrapper.IsTeamMemberFileAccessToken)
            {
                // In PKCE mode this relies on the cache set by the constructor or by the last
                // refresh.
                return _dropboxTeamCache.AccessToken;
            }

            _logger.Trace("GetToken()", Resource.USING_MEMBER_FILE_ACCESS_TOKEN);

            return _dropboxTokenWrapper.TeamMemberFileAccessToken;
        }
    }
}
