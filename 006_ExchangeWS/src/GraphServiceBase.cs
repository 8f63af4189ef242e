/*
 * Base for Microsoft Graph callers. It keeps access tokens in a process-wide cache, acquires and
 * renews them, and runs REST or Graph SDK calls under a retry executer. The constructor picks
 * export or import settings and resolves the tenant id, which is cached in InternalO365GroupCache
 * under a named mutex. Only then does it load the app and admin tokens, because RequestToken
 * builds the app token URL from that tenant id. Failed responses are sorted by Process_StatusCode
 * into a retryable plain Exception or a NonRetryableException, and a 401 renews the affected token
 * before the exception is thrown.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.ExchangeWS.O365Group;
using Microsoft.Graph;
using Newtonsoft.Json;
using NLog;
using RestSharp;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Transactions;

internal abstract class GraphServiceBase : IGraphService
{
    /// <summary>
    /// Static, so every instance shares tokens; keys combine the token type and domain, so
    /// instances for the same domain read and renew the same entries.
    /// </summary>
    private static ConcurrentDictionary<string, string> _keys = new ConcurrentDictionary<string, string>();
    protected readonly string AppTokenKey;
    protected readonly string UserTokenKey;
    protected string ClientId;
    protected Configuration MigrationConfig;
    protected string DomainName;
    /// <summary>
    /// Not read in this class; it is set from configuration for derived classes.
    /// </summary>
    protected readonly int PageSize;
    private readonly RestClient client;
    private static Logger logger = LogManager.GetLogger(nameof(GraphServiceBase));
    private readonly IRetryExecuter _retryExecuter;
    private string ReqAccessAdmin;
    private string ReqAccessPassword;
    private string strMigratorTenantId;
    private string strMSGraphClientSecret;
    /// <summary>
    /// Used only when renewing tokens on a single server.
    /// </summary>
    private MutexDriveLockManager2 synclock;

    /// <summary>
    /// Returns whatever token is cached, with no expiry check. A key that PopulateToken or
    /// RenewToken never stored throws.
    /// </summary>
    public static string GetAccessToken(string key)
    {
        if (_keys.ContainsKey(key))
        {
            return _keys[key];
        }
        else
        {
            throw new Exception("Microsoft Graph Token Invalid " + key);
        }
    }

    /// <summary>
    /// Each attempt of the retry executer runs InternalExecute in full, so it rebuilds the request
    /// and rereads the cached token.
    /// </summary>
    public T ExecuteWithRetry<T>(string requestUrl, string methodName, string tokenKey, T body,
        Method method,
        List<HttpStatusCode> safeStatusCodes, List<HttpStatusCode> retryStatusCodes)
    {
        return _retryExecuter
            .Execute(() => InternalExecute<T>(requestUrl, tokenKey, body, method, safeStatusCodes,
                    retryStatusCodes),
                methodName);
    }

    /// <summary>
    /// func is invoked inside the retried lambda, so each attempt builds a new client.
    /// </summary>
    public T ExecuteWithRetry<T>(Func<IGraphServiceClient<T>> func, string methodName)
    {
        ThrowIf.Argument.IsNull(func, nameof(func));
        if (func != null)
        {
            return _retryExecuter.Execute(() => IntegraphServiceClientProcess<T>(func), methodName);
        }
        else
        {
            throw new Exception("Graph client factory is missing");
        }
    }

    /// <summary>
    /// Void counterpart of the method above, for Graph calls with no result.
    /// </summary>
    public void ExecuteWithRetry(Func<IGraphServiceClient> func, string methodName)
    {
        ThrowIf.Argument.IsNull(func, nameof(func));
        if (func != null)
        {
            _retryExecuter.Execute(() => IntegraphServiceClientProcess(func), methodName);
        }
        else
        {
            throw new Exception("Graph client factory is missing");
        }
    }

    public GraphServiceBase(Configuration config,
        GraphServiceInitArgs initArgs)
    {
        ThrowIf.Argument.IsNull(config, nameof(config));
        ThrowIf.Argument.IsNull(initArgs, nameof(initArgs));
        MigrationConfig = config;
        // Export and import runs read separate configuration settings, and the same five values
        // must be non-empty in either case.
        if (initArgs.IsExport)
        {
            ClientId = MigrationConfig.MicrosoftGraphClientIdExport;
            strMSGraphClientSecret = MigrationConfig.MicrosoftGraphClientSecretExport;
            ReqAccessAdmin = MigrationConfig.ExchangeWsAdminNameExport;
            DomainName = MigrationConfig.ExchangeWsDomainNameExport;
            ReqAccessPassword = MigrationConfig.ExchangeWsAdminPasswordExport;

            ThrowIf.Argument.IsEmpty(ReqAccessAdmin, "ExchangeWsAdminName");
            ThrowIf.Argument.IsEmpty(ClientId, "MicrosoftGraphClientId");
            ThrowIf.Argument.IsEmpty(strMSGraphClientSecret, "MicrosoftGraphClientSecret");
            ThrowIf.Argument.IsEmpty(DomainName, "ExchangeWsDomainName");
            ThrowIf.Argument.IsEmpty(ReqAccessPassword, "ExchangeWsAdminPassword");
        }
        else
        {
            ClientId = MigrationConfig.MicrosoftGraphClientId;
            strMSGraphClientSecret = MigrationConfig.MicrosoftGraphClientSecret;
            ReqAccessAdmin = MigrationConfig.ExchangeWsAdminName;
            DomainName = MigrationConfig.ExchangeWsDomainName;
            ReqAccessPassword = MigrationConfig.ExchangeWsAdminPassword;

            ThrowIf.Argument.IsEmpty(ReqAccessAdmin, "ExchangeWsAdminName");
            ThrowIf.Argument.IsEmpty(ClientId, "MicrosoftGraphClientId");
            ThrowIf.Argument.IsEmpty(strMSGraphClientSecret, "MicrosoftGraphClientSecret");
            ThrowIf.Argument.IsEmpty(DomainName, "ExchangeWsDomainName");
            ThrowIf.Argument.IsEmpty(ReqAccessPassword, "ExchangeWsAdminPassword");
        }

        synclock = new MutexDriveLockManager2();
        client = new RestClient("https://login.microsoftonline.com");
        // The timeout, page size and retry count follow the same export/import choice.
        client.Timeout = (initArgs.IsExport ? config.MicrosoftGraphTimeoutExport : config.MicrosoftGraphTimeout);
        PageSize = (initArgs.IsExport
            ? config.MicrosoftGraphPageSizeExport
            : config.MicrosoftGraphPageSize);
        var retries = (initArgs.IsExport
            ? config.MicrosoftGraphRetryCountExport
            : config.MicrosoftGraphRetryCount);
        _retryExecuter = new RetryExecuterBase(new RetryExecuterManualConfiguration(retries, 180000, 10000));
        // RenewToken later recovers the token type from the email name part of these keys, so the
        // format must put the GraphTokenType name there.
        UserTokenKey = string.Format(Constants.MicrosoftGraphScope, GraphTokenType.Admin, DomainName);
        AppTokenKey = string.Format(Constants.MicrosoftGraphScope, GraphTokenType.Normal, DomainName);
        // Must run before PopulateToken, since the app (Normal) token request uses
        // strMigratorTenantId in its URL.
        strMigratorTenantId = InitializeTenantId();
        PopulateToken(AppTokenKey);
        PopulateToken(UserTokenKey);
    }

    /// <summary>
    /// When statusCodes is null, only 200 OK counts as success. The same T is used for the request
    /// body and the response, so a null body sends no payload while the response is still
    /// deserialized into T.
    /// </summary>
    private T InternalExecute<T>(string requestUrl, string tokenKey, T t, Method method,
        List<HttpStatusCode> statusCodes, List<HttpStatusCode> retries)
    {
        if (statusCodes == null)
        {
            statusCodes = new List<HttpStatusCode>();
            statusCodes.Add(HttpStatusCode.OK);
        }

        var request = new RestRequest(requestUrl, method);
        request.AddHeader("User-Agent",
            VersionHelper.GetProductNameAppVersion());
        // The token is read from the cache on every attempt, so a token renewed after a 401 is
        // used on the next retry.
        request.AddHeader(HttpRequestHeader.Authorization.ToString(), "Bearer " + GetAccessToken(tokenKey));
        // Null properties are omitted from the JSON body.
        if (t != null)
        {
            request.AddParameter("application/json",
                JsonConvert.SerializeObject(t,
                    new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore
                    }), ParameterType.RequestBody);
        }

        var task = client.ExecuteTaskAsync(request);
        // Blocks on the asynchronous call.
        var r = task.Result;
        // tokenKey is passed as the method name argument, and Process_StatusCode uses that
        // argument as the key to renew on a 401.
        Process_Response_Error(r, request, statusCodes, retries, tokenKey);

        // A response that passed as a safe status code other than OK is still deserialized into T.
        return JsonConvert.DeserializeObject<T>(r.Content);
    }

    private string InitializeTenantId()
    {
        logger.Debug("Acquiring Migrator TenantId");

        string migratortenentid = null;

        // The named mutex per domain serializes lookup and save, so concurrent workers for one
        // domain download the tenant id at most once and then reuse the cached value.
        MutexLocker.LockAndExecute(() =>
        {
            var item = new InternalO365GroupCache(MigrationConfig, DomainName);

            item.Load();

            if (string.IsNullOrEmpty(item.TenantId))
            {
                var openId = _retryExecuter.Execute(() => O365GroupHelper.DownloadOpenId(DomainName),
                    "Unable to acquire Migrator TenantId");

                // A missing or empty tenant id aborts construction.
                if (openId == null || string.IsNullOrEmpty(openId.TenantId))
                {
                    throw new Exception("Unable to acquire Migrator TenantId");
                }

                logger.Debug("Migrator TenantId " + openId.TenantId);

                item.TenantId = openId.TenantId;

                item.Save();
            }

            logger.Debug("InternalO365GroupCache TenantId [" + item.TenantId + "]");

            migratortenentid = item.TenantId;
        }, "MigratorTenantId_" + DomainName, -1);

        return migratortenentid;
    }

    /// <summary>
    /// Only a ServiceException wrapped as the InnerException is handled; any other exception
    /// returns from here without a throw. strMethodName comes from GetTokenIdentifier, so a 401
    /// renews that client's token.
    /// </summary>
    private void IntegraphServiceClient_ServiceException(Exception ex, string strMethodName, List<HttpStatusCode> safePreauthenticationFailedHttpStatusCodes, List<HttpStatusCode> retryHttpStatusCodes)
    {
        if (ex != null && ex.InnerException != null)
        {
            if (ex.InnerException is ServiceException serviceException)
            {
                if (!Process_StatusCode(serviceException.StatusCode, retryHttpStatusCodes, strMethodName))
                {
                    logger.Error(ex, $"{nameof(IntegraphServiceClient_ServiceException)} [{serviceException.StatusCode}] {serviceException.Error.Message}");

                    // For a non-retryable status, NonRetryableException is thrown only when the
                    // error details are present.
                    if (serviceException.Error != null)
                        throw new NonRetryableException(serviceException.Error.Message);
                }
                else
                {
                    logger.Error(ex, $"{nameof(IntegraphServiceClient_ServiceException)} {serviceException.Error.Message}");

                    throw new Exception($"[{serviceException.StatusCode}] {serviceException.Error.Message}");
                }
            }
        }
    }

    /// <summary>
    /// A null response is non-retryable. A status in the safe list returns normally, and anything
    /// else is logged and then thrown as a retryable or non-retryable exception.
    /// </summary>
    private void Process_Response_Error(IRestResponse r, IRestRequest request, List<HttpStatusCode> safeStatusCodes,
        List<HttpStatusCode> retryHttpStatusCodes, string strMethodName)
    {
        if (r == null)
        {
            throw new NonRetryableException("Invalid Response");
        }

        if (safeStatusCodes != null)
        {
            if (safeStatusCodes.Contains(r.StatusCode))
            {
                return;
            }
        }

        WebRequestHelper.LogRestError(nameof(GraphServiceBase), request, r);

        if (!Process_StatusCode(r.StatusCode, retryHttpStatusCodes, strMethodName))
        {
            throw new NonRetryableException($"[{r.StatusCode}] {r.StatusDescription}");
        }
        else
        {
            throw new Exception($"[{r.StatusCode}] {r.StatusDescription}");
        }
    }

    /// <summary>
    /// Prefers the token stored through MicrosoftGraphTokenHelper and requests a new one only when
    /// none is stored; the stored token is not checked for expiry here.
    /// </summary>
    private void PopulateToken(string key)
    {
        var msgraphtoken = MicrosoftGraphTokenHelper.GetToken(MigrationConfig, key);

        if (msgraphtoken != null)
        {
            _keys[key] = msgraphtoken.AccessToken;
        }
        else
        {
            RenewToken(key);
        }
    }

    /// <summary>
    /// Admin tokens use the password grant against the common endpoint, with
    /// Constants.ExchangeClientId and the Graph resource. Other types use the tenant endpoint with
    /// the configured client id and secret, and only Normal adds grant_type client_credentials.
    /// </summary>
    private MicrosoftGraphToken RequestToken(string key, GraphTokenType type)
    {
        RestClient o365GroupRequestTokenClient = null;
        var request = new RestRequest("token", Method.POST);

        request.AddParameter("Content-Type", "application/x-www-form-urlencoded;charset=utf-8");

        if (type != GraphTokenType.Admin)
        {
            o365GroupRequestTokenClient =
                new RestClient($"https://login.microsoftonline.com/{strMigratorTenantId}");
            request.AddParameter("client_id", ClientId);
            request.AddParameter("client_secret", strMSGraphClientSecret);

            if (type == GraphTokenType.Normal)
            {
                request.AddParameter("grant_type", "client_credentials");
            }
        }
        else
        {
            o365GroupRequestTokenClient = new RestClient("https://login.microsoftonline.com/common");
            request.AddParameter("client_id", Constants.ExchangeClientId);
            request.AddParameter("grant_type", "password");
            request.AddParameter("username", ReqAccessAdmin);
            request.AddParameter("password", ReqAccessPassword);
            request.AddParameter("resource", "https://graph.microsoft.com/");
        }

        var response = o365GroupRequestTokenClient.Execute(request);

        if (response == null)
        {
            throw new Exception("Token response is empty");
        }

        // Only 200 OK is parsed as a token; any other status is logged and turned into an
        // exception.
        if (response.StatusCode == HttpStatusCode.OK)
        {
            var tk = JsonConvert.DeserializeObject<MicrosoftGraphToken>(response.Content);

            return tk;
        }

        WebRequestHelper.LogRestError(nameof(GraphServiceBase), request, response);

        var error = JsonConvert.DeserializeObject<GraphTokenError>(response.Content);
        if (error != null)
        {
            // The server's error description is the exception text when one is present; otherwise
            // the generic message below is used.
            if (!string.IsNullOrEmpty(error.ErrorDescription))
            {
                throw new Exception(error.ErrorDescription ?? string.Empty);
            }
        }

        throw new Exception("Unable to request token for key " + key + " contact support@vendor.example");
    }

    /// <summary>
    /// The caller's retry list is checked first, so it can mark any status retryable. For example,
    /// 404 outside that list returns false and becomes a NonRetryableException, while 401 first
    /// renews the token named by methodName and then returns true.
    /// </summary>
    private bool Process_StatusCode(HttpStatusCode statusCode, List<HttpStatusCode> retryHttpStatusCodes, string methodName)
    {
        if (retryHttpStatusCodes != null && retryHttpStatusCodes.Contains(statusCode))
        {
            return true;
        }

        switch (statusCode)
        {
            case HttpStatusCode.Unauthorized:
                AcquireToken(methodName);
                return true;
            case HttpStatusCode.InternalServerError: // 500
            case HttpStatusCode.Forbidden: // 403
            case (HttpStatusCode)429:
            case HttpStatusCode.BadGateway:
            case HttpStatusCode.ServiceUnavailable:
            case HttpStatusCode.GatewayTimeout:
            case HttpStatusCode.HttpVersionNotSupported:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// An AggregateException from blocking on Execute is flattened and classified. If the handler
    /// returns without throwing, the generic exception below is thrown; other exception types
    /// propagate unchanged.
    /// </summary>
    private T IntegraphServiceClientProcess<T>(Func<IGraphServiceClient<T>> func)
    {
        IGraphServiceClient<T> integraphServiceClient = null;
        try
        {
            integraphServiceClient = func.Invoke();

            return integraphServiceClient.Execute.Result;
        }
        catch (AggregateException ae)
        {
            IntegraphServiceClient_ServiceException(ae.Flatten(), integraphServiceClient.GetTokenIdentifier(),
                integraphServiceClient.SafeStatusCodes, integraphServiceClient.RetryStatusCodes);
        }

        throw new Exception("Graph request failed");
    }

    /// <summary>
    /// Unlike the generic overload, this one also routes non-aggregate exceptions through the
    /// handler. If the handler does not throw in that case, the method returns as if the call
    /// succeeded.
    /// </summary>
    private void IntegraphServiceClientProcess(Func<IGraphServiceClient> func)
    {
        IGraphServiceClient integraphServiceClient = null;
        try
        {
            integraphServiceClient = func.Invoke();
            integraphServiceClient.Execute.Wait();
        }
        catch (AggregateException ae)
        {
            IntegraphServiceClient_ServiceException(ae.Flatten(), integraphServiceClient.GetTokenIdentifier(),
                integraphServiceClient.SafeStatusCodes, integraphServiceClient.RetryStatusCodes);

            throw new Exception("Graph request failed");
        }
        catch (Exception e)
        {
            IntegraphServiceClient_ServiceException(e, integraphServiceClient.GetTokenIdentifier(),
                integraphServiceClient.SafeStatusCodes, integraphServiceClient.RetryStatusCodes);
        }
    }

    private void AcquireToken(string key)
    {
        logger.Debug("Acquiring token " + key);

        // With several servers, the database update keyed on the stored token's Locker and a new
        // GUID decides the outcome. When it reports true, this server renews the token and commits
        // the transaction. When it reports false, the stored token is loaded instead and the
        // transaction is not completed.
        if (MigrationConfig.MultiServerMigration)
        {
            using (var transactionScope = new TransactionScope(TransactionScopeOption.RequiresNew,
                new TransactionOptions() { IsolationLevel = IsolationLevel.ReadCommitted }))
            {
                var item = MicrosoftGraphTokenHelper.GetToken(MigrationConfig, key);

                var databaseAccess = DbAccessFactory.Create(MigrationConfig, typeof(MicrosoftGraphOAuthCache), true, false);

                var param = new Dictionary<string, object>()
                {
                    {"@newResource", Guid.NewGuid().ToString()},
                    {"@locker", item.Locker}
                };

                var success = databaseAccess.ExecuteSingleCustomQuery<bool>(Constants.O365GroupUpdateToken, param);

                if (success)
                {
                    RenewToken(key);
                    transactionScope.Complete();
                    logger.Debug(key + " PASSED");
                }
                else
                {
                    logger.Debug(key + " FAILED");
                    PopulateToken(key);
                }
            }
        }
        else
        {
            // On a single server, renewal runs under a lock keyed by the admin name, platform and
            // token key.
            using (synclock.AquireLock(new InternalDocument(MigrationConfig, ReqAccessAdmin), null,
                MigrationConfig.MigrationPlatform, key))
            {
                RenewToken(key);
            }
        }
    }

    /// <summary>
    /// Requests a token, saves it together with the tenant id, and caches it. The type comes from
    /// the key's name part, and the TryParse result is ignored, so an unparsable name leaves the
    /// enum's default value.
    /// </summary>
    private void RenewToken(string key)
    {
        ThrowIf.Argument.IsEmpty(key, nameof(key));

        GraphTokenType tokenType;
        Enum.TryParse(StringUtil.GetEmailNamePart(key), out tokenType);

        var token = RequestToken(key, tokenType);

        MicrosoftGraphTokenHelper.OAuth2TokenSave(MigrationConfig, key, strMigratorTenantId, token);

        // Only Normal and Admin tokens are cached; any other parsed type throws after the request
        // and save have already run.
        if (tokenType == GraphTokenType.Normal)
        {
            _keys[key] = token.AccessToken;
            return;
        }

        if (tokenType == GraphTokenType.Admin)
        {
            _keys[key] = token.AccessToken;
            return;
        }

        throw new ArgumentOutOfRangeException(nameof(tokenType), string.Format("Unsupported token type {0}", tokenType));
    }
}
