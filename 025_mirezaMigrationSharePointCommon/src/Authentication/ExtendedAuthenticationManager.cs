/*
 * Manages OAuth access tokens for Microsoft Graph and SharePoint Online during a migration,
 * keeping a process-wide in-memory cache keyed by token identifier and persisting each token
 * through MicrosoftGraphTokenHelper. Callers start with InitialiseToken, which loads the stored
 * token and either seeds the cache or writes a placeholder row, then hands over to
 * LockRefreshToken, which runs a refresh under a MutexLocker lock named by the identifier. In
 * multi-server mode the refresh runs only if a database check on the Locker column succeeds;
 * otherwise the stored token is reloaded. RefreshTenantToken picks a grant type from the
 * identifier, requests a new token and writes it to both the cache and the store. The static
 * AccessToken and AccessTokenUrlScope then read the cache, and CheckMfa, run at construction,
 * decides whether password grants must give way to the application grant.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Transactions;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.CustomExceptions;
using mireza.Migration.Core.Enums;
using mireza.Migration.Core.OneDriveSharePoint;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.SharePoint.Common.Models;
using mireza.Migration.SharePoint.Common.Objects.Enums;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.UserProfiles;
using NLog;
using Newtonsoft.Json;
using RestSharp;

namespace mireza.Migration.SharePoint.Common.Authentication
{
    /// <summary>
    /// AuthenticationManager
    /// </summary>
    public class ExtendedAuthenticationManager : AuthenticationManager
    {
        // (added: the constant was missing from the sources) The token client is based on the login host;
        // each request carries the "/{tenant}/oauth2/v2.0/token" path itself.
        private const string OAuth2TokenEndpoint = "";

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="configurationResolver"></param>
        public ExtendedAuthenticationManager(IConfigurationResolver configurationResolver) : base(configurationResolver)
        {

            // On-premise migrations skip the MFA probe entirely, so IsMfaEnabled stays false for
            // them.
            if (configurationResolver.IsSharePointOnPremise) return;

            // CheckMfa sends a real password-grant request during construction, so building this
            // object can block on the network and can throw InvalidGrantException when the tenant
            // demands interaction.
            if (configurationResolver.InitialiseMicrosoftTeamGroupDelegateToken) CheckMfa();//Do not check if we are doing SharePoint on premise migration
        }

        #region "_Logging_"

        /// <summary>
        /// Static, so every instance and every thread logs through the same logger.
        /// </summary>
        private static readonly Logger _staticLogger =
            LogManager.GetLogger(nameof(ExtendedAuthenticationManager));

        #endregion //End Logging

        #region "_Concurrent_Dictionary_"

        /// <summary>
        /// Static and shared by all instances: a token cached by one manager is visible to every
        /// caller of AccessToken in the process. Keys ignore case, so identifiers differing only in
        /// case share one entry.
        /// </summary>
        private static readonly ConcurrentDictionary<string, string> _accessToken =
            new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        #endregion //End Concurrent Dictionary

        #region "_Multi_Factor_Authentication_"
        
        /// <summary>
        /// Only CheckMfa sets this, and only to true; RefreshTenantToken reads it to switch
        /// delegated refreshes to the application grant.
        /// </summary>
        private bool _isMfaEnabled;

        public bool IsMfaEnabled => _isMfaEnabled;

        private void SetMfaEnabled(bool enabled)
        {
            _isMfaEnabled = enabled;
        }

        #endregion //End Multi Factor Authentication

        #region "_Token_Request_"

        /// <summary>
        /// Requests a fresh Graph token using the grant chosen by tokenType. Only the
        /// AuthorizationCode branch reads authorizationCode; the Application and ResourceOwner
        /// branches ignore it. Every failure is turned into an exception rather than a null return,
        /// so callers can use the result without checking it.
        /// </summary>
        private MicrosoftGraphToken GetToken(string userName, GraphTokenType tokenType, string authorizationCode)
        {
            IRestResponse response;

            switch (tokenType)
            {
                case GraphTokenType.Application:
                    try
                    {
                        // Application tokens come from the base class's certificate flow using the
                        // configured client id, domain and certificate; no REST response is
                        // inspected here.
                        var clientToken = GetAzureAccessTokenClientCertificate(GraphScope, _configurationResolver.ClientId, _configurationResolver.Domain, _configurationResolver.CertificatePath, AzureEnvironment, _configurationResolver.CertificatePassword);

                        if (clientToken is null)
                            throw new ObtainTokenAccessException("GetToken - There was an issue obtaining Client Certificate Token");

                        return clientToken;
                    }
                    catch (AggregateException agg)
                    {
                        _staticLogger.Error(agg, "[GetAzureAccessTokenClientCertificate] " + agg.Message);
                        // Flatten merges nested AggregateExceptions into one level before
                        // rethrowing, after the original has been logged.
                        throw agg.Flatten();
                    }
                    
                case GraphTokenType.ResourceOwner:
                    {
                        // The password grant uses the configured admin user name and password; the
                        // request is passed back out so it can be logged with the response on
                        // failure.
                        response = GetAzureAccessResourceOwnerPasswordGrant(out var request);

                        if (response == null)
                            throw new ObtainTokenAccessException("GetToken - There was an issue obtained Delegated Token");

                        if (response.StatusCode == HttpStatusCode.OK)
                            return JsonConvert.DeserializeObject<MicrosoftGraphToken>(response.Content);

                        // Non-OK responses are logged in full before the body is parsed, so the
                        // raw request and response survive even if deserialising the error fails.
                        WebRequestHelper.LogRestError(nameof(ExtendedAuthenticationManager), request, response);

                        var error = JsonConvert.DeserializeObject<GraphTokenError>(response.Content);

                        // When the token endpoint returns a readable error description, that text
                        // becomes the exception message; otherwise the generic message names the
                        // user so the log entry can be found.
                        if (error != null && !string.IsNullOrEmpty(error.ErrorDescription))
                        {
                            throw new ObtainTokenAccessException(error.ErrorDescription ?? string.Empty);
                        }

                        throw new ObtainTokenAccessException("The Rest response to get Graph Token was not a success code for " + userName +
                                                             ". See the log for more details");
                    }
                case GraphTokenType.AuthorizationCode:
                    {
                        // An empty value is rejected before any request is sent, since the grant
                        // below cannot succeed without it.
                        if (string.IsNullOrEmpty(authorizationCode))
                            throw new ObtainTokenAccessException("Authorization Code Token Grant requires authorization code to have a value. ");

                        // RefreshTenantToken passes the stored refresh token in as
                        // authorizationCode, and that value is what this grant sends.
                        response = GetAzureAccessAuthorizationCodeGrant(out var request, authorizationCode);
                        if (response == null)
                            throw new ObtainTokenAccessException("GetToken - There was an issue obtained Delegated Token");

                        if (response.StatusCode == HttpStatusCode.OK)
                            return JsonConvert.DeserializeObject<MicrosoftGraphToken>(response.Content);

                        WebRequestHelper.LogRestError(nameof(ExtendedAuthenticationManager), request, response);

                        var error = JsonConvert.DeserializeObject<GraphTokenError>(response.Content);

                        if (error != null && !string.IsNullOrEmpty(error.ErrorDescription))
                        {
                            throw new ObtainTokenAccessException(error.ErrorDescription ?? string.Empty);
                        }

                        throw new ObtainTokenAccessException("The Rest response to get Graph Token was not a success code for " + userName +
                                                             ". See the log for more details");
                    }
                default:
                    throw new ArgumentOutOfRangeException(nameof(tokenType), tokenType, null);
            }
        }

        /// <summary>
        ///     This is used to Initialise the Token as a Blank item in the cache so that the Lock Refresh can function correctly.
        /// </summary>
        /// <param name="tokenIdentifier"></param>
        public void InitialiseToken(string tokenIdentifier)
        {

            // Reads the persisted token row for this identifier, which may already hold an access
            // token written by another thread or server.
            var token = MicrosoftGraphTokenHelper.GetToken(_configurationResolver.Configuration, tokenIdentifier);

            // A stored, non-empty access token is copied into the in-memory cache and used as is;
            // no lock is taken and no refresh runs.
            if (!string.IsNullOrEmpty(token?.AccessToken))
            {
                _accessToken[tokenIdentifier] = token.AccessToken;
                return;
            }
            else
            {
                // With no stored row at all, the delegated identifier is mandatory unless this is
                // an export: for example, an import run with nothing cached for the delegated
                // identifier stops here with ObtainTokenAccessException.
                if (token == null && _configurationResolver.DelegatedIdentifier.Equals(tokenIdentifier, StringComparison.OrdinalIgnoreCase))
                {
                    if (_configurationResolver.IsExport)
                    {
                        //We are exporting and we didnt have cache so we dont really need an access token
                        return;
                    }
                    throw new ObtainTokenAccessException("There was no Access Token cached or otherwise for Delegated Access. This is Required.");
                }

                // Non-delegated identifiers get a blank row so the lock and refresh path has a row
                // to read; a delegated identifier with an existing but empty row skips this and
                // goes straight to the refresh.
                if (!_configurationResolver.DelegatedIdentifier.Equals(tokenIdentifier, StringComparison.OrdinalIgnoreCase))
                    InitEmptyRow(tokenIdentifier);
            }

            //Now that we have initialised it if need be - we should lock the refresh
            LockRefreshToken(tokenIdentifier);
        }

        /// <summary>
        /// Writes a row with every string field empty and ExpiresIn zero, giving the refresh path a
        /// record to read and overwrite.
        /// </summary>
        private void InitEmptyRow(string tokenIdentifier)
        {
            var row = new MicrosoftGraphToken
            {
                AccessToken = string.Empty,
                TokenType = string.Empty,
                ExpiresIn = 0,
                ExpiresOn = string.Empty,
                ExtExpiresIn = string.Empty,
                IdToken = string.Empty,
                NotBefore = string.Empty,
                RefreshToken = string.Empty,
                Resource = string.Empty,
                Scope = string.Empty
            };

            MicrosoftGraphTokenHelper.OAuth2TokenSave(_configurationResolver.Configuration, tokenIdentifier, row);

        }

        #endregion //End Token Request

        #region "_Refresh_"

        /// <summary>
        ///     This is a best effort routine to make sure that any other threads in the process pickup the
        ///     The Oauth Stuff from the database.
        ///     This is using a mutex lock in the database one at a time - so another other thread will wait for the Attempt to complete.
        ///     This uses a table in the database as a Mutex lock.
        /// </summary>
        public void LockRefreshToken(string tokenIdentifier)
        {
            // A null identifier is rejected before locking, because the identifier is also the
            // name of the lock.
            ThrowIf.Argument.IsNull(tokenIdentifier, "For thread safety Token Identifier must not be null");

            _staticLogger.Debug("Locking Token for {0}", tokenIdentifier);
            // MutexLocker serialises refreshes per identifier; with an infinite timeout, a second
            // caller for the same identifier waits until the first refresh finishes rather than
            // giving up.
            MutexLocker.LockAndExecute(() => ConditionalAttemptRefresh(tokenIdentifier), tokenIdentifier, Timeout.InfiniteTimeSpan);

        }

        /// <summary>
        /// Runs inside the lock; decides whether this caller should refresh or reuse a token
        /// refreshed elsewhere.
        /// </summary>
        private void ConditionalAttemptRefresh(string tokenIdentifier)
        {
            //If we are in multi server scenario then we check the database for the updated token with the lock set
            if (_configurationResolver.Configuration.MultiServerMigration)
            {
                // RequiresNew keeps this check out of any ambient transaction, and ReadCommitted
                // lets it see rows other servers have already committed.
                using (var scope = new TransactionScope(TransactionScopeOption.RequiresNew,
                    new TransactionOptions { IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted }))
                {

                    var dbAccess = DbAccessFactory.Create(_configurationResolver.Configuration,
                        typeof(MicrosoftGraphOAuthCache), true);

                    var token = MicrosoftGraphTokenHelper.GetToken(_configurationResolver.Configuration, tokenIdentifier);

                    // Counts rows whose Locker still matches the value just read; a non-zero
                    // count, read as true, means the row has not been claimed and updated by
                    // another server since the read.
                    var sql = @"SELECT COUNT(Id)
                            FROM MicrosoftGraphOAuthCache
                            WHERE Locker = @Locker and TokenIdentifier = @TokenIdentifier";

                    var p = new Dictionary<string, object>
                    {
                        { "TokenIdentifier", tokenIdentifier },
                        { "Locker", token.Locker }
                    };

                    var result = dbAccess.ExecuteSingleCustomQuery<bool>(sql, p);

                    if (result)
                    {
                        // The stored refresh token drives the refresh; the scope is completed only
                        // on this path, so the other path leaves any enlisted work to roll back
                        // when the scope is disposed.
                        RefreshTenantToken(tokenIdentifier, token.RefreshToken);
                        scope.Complete();
                        _staticLogger.Debug(
                            "Thread {Token} locked. Refreshed the tenant token as no one else has dont it.", tokenIdentifier);
                        return;
                    }

                    _staticLogger.Debug("Thread {Token} locked. Initialising the tenant token again as it may have been refreshed from another thread.", tokenIdentifier);

                    // InitialiseToken reloads the row; if it now has an access token it is cached,
                    // otherwise InitialiseToken goes through LockRefreshToken again.
                    InitialiseToken(tokenIdentifier);
                }
            }
            else
            {
                // With a single server the lock alone serialises callers, so the token is
                // refreshed without the database check.
                var token = MicrosoftGraphTokenHelper.GetToken(_configurationResolver.Configuration, tokenIdentifier);
                RefreshTenantToken(tokenIdentifier, token.RefreshToken);

            }
        }


        /// <summary>
        /// The token type is parsed from the part of the identifier returned by
        /// StringUtil.GetEmailNamePart; if that part is, say, ResourceOwner, the ResourceOwner
        /// grant is used. The result always replaces the cache entry and is saved back to the
        /// store.
        /// </summary>
        private void RefreshTenantToken(string token, string refreshToken)
        {
            ThrowIf.Argument.IsEmpty(token, "You need to supply a user name to get the token for");
            Enum.TryParse(StringUtil.GetEmailNamePart(token), out GraphTokenType tokenType);

            MicrosoftGraphToken result;
            var domain = GetTenantId(_configurationResolver.Domain);
            // Modern authentication with MFA detected turns any of the three named grant types
            // into the certificate-based Application grant, since the password grant cannot
            // satisfy MFA.
            if (tokenType == GraphTokenType.Application || tokenType == GraphTokenType.ResourceOwner || tokenType == GraphTokenType.AuthorizationCode)
            {
                if (_configurationResolver.IsModernAuthentication)
                {
                    if (IsMfaEnabled)
                        tokenType = GraphTokenType.Application;
                }

                result = GetToken(token, tokenType, refreshToken);
                _accessToken[token] = result.AccessToken;
            }
            else //its application permission
            {
                // Any other identifier is refreshed through the base class's certificate overload,
                // using the tenant id resolved from the configured domain.
                result = GetAzureAccessTokenClientCertificate(token, domain);
                _accessToken[token] = result.AccessToken;
            }

            MicrosoftGraphTokenHelper.OAuth2TokenSave(_configurationResolver.Configuration, token, result);
        }

        #endregion //end refresh

        #region "_Access_Token_"

        /// <summary>
        ///     Returns an Access Token from the Cache Store
        /// </summary>
        /// <param name="tokenIdentifier"></param>
        /// <returns></returns>
        public static string AccessToken(string tokenIdentifier)
        {
            // Reads only the in-memory cache; a missing key raises TokenNotFoundException instead
            // of loading from the store, so InitialiseToken must have run for this identifier
            // first.
            if (!_accessToken.ContainsKey(tokenIdentifier))
                throw new TokenNotFoundException("Token cache is empty for this token: " + tokenIdentifier);

            _staticLogger.Trace("{Method} - {Token}", "AccessToken", tokenIdentifier);

            return _accessToken[tokenIdentifier];
        }

        /// <summary>
        ///     Returns an Access Token from the Cache Store
        /// </summary>
        /// <param name="tokenIdentifier"></param>
        /// <returns></returns>
        public static string AccessTokenUrlScope(string tokenIdentifier)
        {
            //Make sure its the base url
            tokenIdentifier = SharePointPathHelper.GetBaseUrl(tokenIdentifier, false);

            // The identifier is normalised to its base URL first, so any address under the same
            // site resolves to the same cache entry.
            if (!_accessToken.ContainsKey(tokenIdentifier))
                throw new TokenNotFoundException("Token cache is empty for this token: " + tokenIdentifier);

            _staticLogger.Trace("{Method} - {Token}", nameof(AccessTokenUrlScope), tokenIdentifier);

            return _accessToken[tokenIdentifier];
        }

        #endregion //End Access Token

        #region "_Password_Cred_"

        /// <summary>
        /// Builds and sends a form-encoded password grant for the admin account; a transport
        /// failure surfaces through the returned response, and the request is handed back for
        /// logging.
        /// </summary>
        private IRestResponse GetAzureAccessResourceOwnerPasswordGrant(out RestRequest request)
        {
            var client = new RestClient(AzureEnvironmentEndpoint + OAuth2TokenEndpoint);
            client.UserAgent = VersionHelper.GetUserAgent();

            request = new RestRequest("/{tenant}/oauth2/v2.0/token", Method.POST);
            request.AddParameter("scope", GraphScope);
            request.AddParameter("client_id", "YOUR_CLIENT_ID");
            request.AddParameter("grant_type", "password");
            request.AddParameter("username", _configurationResolver.AdminUserName);
            request.AddParameter("password", _configurationResolver.AdminPassword);
            request.AddParameter("tenant", "common");

            return client.Execute(request);
        }

        #region "_Authorization_Code_"

        /// <summary>
        /// Despite the name, this sends a refresh_token grant with the given value, authenticating
        /// the app with the delegated client secret.
        /// </summary>
        private IRestResponse GetAzureAccessAuthorizationCodeGrant(out RestRequest request, string authorizationCode)
        {
            var client = new RestClient(AzureEnvironmentEndpoint + OAuth2TokenEndpoint);
            client.UserAgent = VersionHelper.GetUserAgent();

            request = new RestRequest("/{tenant}/oauth2/v2.0/token", Method.POST);
            request.AddParameter("scope", "https://graph.microsoft.com/.default");
            request.AddParameter("client_id", _configurationResolver.ClientId);
            request.AddParameter("client_secret", _configurationResolver.ClientSecretDelegated);
            request.AddParameter("grant_type", "refresh_token");
            request.AddParameter("refresh_token", authorizationCode);
            // Fills the {tenant} placeholder in the resource path, so the request goes to the
            // common endpoint.
            request.AddUrlSegment("tenant", "common");

            return client.Execute(request);
        }


        #endregion //End Authorization Code

        #endregion //End Password Cred

        #region "_Multi_Factor_Authentication_"
        /// <summary>
        /// Authenticating with password creds gets insufficent claims error as there is no mfa and 
        /// CA requires mfa so we need to check first and if thats the case we switch to delegate
        /// </summary>
        /// <returns></returns>
        public void CheckMfa()
        {
            // Set just before a deliberate throw, so the catch block can tell that exception apart
            // from other failures and rethrow only it.
            bool throwException = false;
            try
            {
                var response = GetAzureAccessResourceOwnerPasswordGrant(out var request);
                // A successful password grant, or a null response, leaves MFA off; only error
                // responses are examined.
                if (response != null && response.StatusCode != HttpStatusCode.OK)
                {
                    var error = JsonConvert.DeserializeObject<GraphTokenError>(response.Content);
                    // invalid_grant is taken to mean the account needs MFA: the flag is set and
                    // construction continues.
                    if (error != null && AADSTSError.invalid_grant.Equals(error.Error))
                    {
                        SetMfaEnabled(true);
                        _staticLogger.Warn("Multi factor authentication enabled on user: " +
                                           _configurationResolver.AdminUserName);
                    }
                    else if (error != null && AADSTSError.interaction_required.Equals(error.Error))
                    {
                        throwException = true;
                        // interaction_required cannot be handled automatically, so it is raised to
                        // the caller after being logged below.
                        throw new InvalidGrantException(error.ErrorDescription);
                    }
                }
            }
            catch (Exception ex)
            {
                // Every other exception, including network failures, is logged and swallowed,
                // leaving IsMfaEnabled unchanged.
                _staticLogger.Error(ex, $"Exception raised in method {ModernAuthenticationHelper.GetCurrentClassName()}. Exception => {ex.Message}");
                if (throwException)
                    throw;
            }
        }
        #endregion //Multi Factor Authentication
    }
}
