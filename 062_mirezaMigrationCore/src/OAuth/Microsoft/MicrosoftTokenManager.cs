/*
 * Returns cached or freshly obtained Microsoft access tokens for Exchange Web Services, SharePoint
 * and Graph (application and delegated). Each public method builds a cache key from its parameters
 * and loads a MicrosoftAccessTokenCache record for it. It reuses the cached token if it has more
 * than 60 seconds left; otherwise it obtains a new one and saves it under the same key. The
 * constructor fixes the mode for the instance's lifetime: the PowerShell-based requester resolved
 * from DI, or the generator and caller-supplied callbacks. The delegated Graph path runs under a
 * Redis lock when multi-server migration is on, and under MutexLocker otherwise.
 */
namespace mireza.Migration.Core.OAuth.Microsoft
{
    using mireza.Migration.Core.CustomExceptions;
    using mireza.Common;
    using mireza.Common.DI;
    using NLog;
    using System;

    public class MicrosoftTokenManager : IMicrosoftTokenManager
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(MicrosoftTokenManager).FullName);

        private readonly Configuration configuration;

        private readonly IOAuthTokenGenerator oAuthTokenGenerator;

        private readonly bool IsPowershellBased;

        private readonly IMicrosoftAccessTokenRequester microsoftAccessTokenReqeuster;

        /// <summary>
        /// Set only when not PowerShell-based and MultiServerMigration is true; the delegated Graph
        /// path uses it whenever MultiServerMigration is true and it is set.
        /// </summary>
        private readonly IGlobalLockManager globalLockManager;

        public MicrosoftTokenManager(Configuration configuration, IOAuthTokenGenerator oAuthTokenGenerator)
        {
            this.oAuthTokenGenerator = oAuthTokenGenerator ?? throw new ArgumentNullException(nameof(oAuthTokenGenerator));
            this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));

            // True only in deprovisioning mode without certificate auth; a null MaasSettings
            // counts as no certificate auth, so deprovisioning with no MaasSettings is
            // PowerShell-based.
            IsPowershellBased = this.configuration.IsDeprovisioningMode && !(this.configuration.MaasSettings?.AuthBasedOnCertificate ?? false);

            if (IsPowershellBased == true)
            {
                logger.Trace("Microsoft Access Token Requester");

                // Throws at construction if DI yields null, so the PowerShell branches below can
                // use the requester without a null check; the return skips the "Endpoint" trace.
                microsoftAccessTokenReqeuster = DIProvider.Resolve<IMicrosoftAccessTokenRequester>() ?? throw new ObtainTokenAccessException("Microsoft Access Token Requester is required for deprovisioning when PowerShell is used");
                return;
            }
            else
            {
                if (this.configuration.MultiServerMigration == true)
                {
                    // A new RedisLockManager is built per manager instance, so each factory call
                    // in multi-server mode creates its own.
                    globalLockManager = new RedisLockManager(this.configuration);
                }
            }

            logger.Trace("Endpoint");
        }

        /// <summary>
        /// Gibt AccessToken für EWS zurück.
        /// </summary>
        /// <returns>AccessToken for EWS.</returns>
        public string GetExchangeWebServicesAccessToken(AuthenticatedServiceConfiguration serviceConfig)
        {
            try
            {
                logger.Trace("GetExchangeWebServicesAccessToken: {0}", MicrosoftAccessTokenType.ExchangeWebServices);

                // The key comes from the generator for this service configuration and names both
                // the cache record and the MutexLocker call.
                string key = oAuthTokenGenerator.TokenKey(serviceConfig);
                string accessToken = string.Empty;

                // The load, expiry check, fetch and save all run in the delegate passed to
                // MutexLocker.LockAndExecute with the key; accessToken is captured and assigned
                // inside it.
                MutexLocker.LockAndExecute(() =>
                {
                    // A fresh cache object is created per call; Load fills it, and on a miss the
                    // same object is reused to save the new token.
                    MicrosoftAccessTokenCache oauthCache = new MicrosoftAccessTokenCache(configuration);

                    // Load must succeed and CheckExpiration must pass; a missing, empty or nearly
                    // expired token falls through to a new request.
                    if (oauthCache.Load(key) && this.CheckExpiration(oauthCache))
                    {
                        logger.Trace("Get EWS Access Token from cache: {0} {1}", key, oauthCache.ExpiredAtUtc);

                        accessToken = oauthCache.AccessToken;
                    }
                    else
                    {
                        logger.Trace("EWS Access token is null or empty or expired for key {0}...get new one", key);

                        MicrosoftAccessTokenData data;
                        if (this.IsPowershellBased == true)
                        {
                            // The requester's result goes through TaskHelper.ExecuteSyncTask so
                            // this synchronous method can return the data.
                            data = TaskHelper.ExecuteSyncTask(() => this.microsoftAccessTokenReqeuster.GetAccessToken(this.configuration.MaasSettings, MicrosoftAccessTokenType.ExchangeWebServices));
                        }
                        else
                        {
                            data = TaskHelper.ExecuteSyncTask(() => this.oAuthTokenGenerator.GetExchangeTokenAsync(serviceConfig));
                        }

                        // A null result or an empty token throws here; the catch below wraps it
                        // again in a second ObtainTokenAccessException.
                        if (data == null || string.IsNullOrEmpty(data.AccessToken))
                        {
                            throw new ObtainTokenAccessException("Unable to get Microsoft Graph Api access token");
                        }

                        logger.Trace("Get EWS AccessToken  {0} {1}", MicrosoftAccessTokenType.ExchangeWebServices, data.ExpiredAtUtc);
                        accessToken = data.AccessToken;

                        // Save in database cache
                        oauthCache.Id = key;
                        oauthCache.AccessToken = data.AccessToken;
                        oauthCache.ExpiredAtUtc = data.ExpiredAtUtc;
                        // The record is saved with the key as Id, so the next call with the same
                        // service configuration hits the cache.
                        oauthCache.Save(true);
                    }
                },
                key);

                return accessToken;
            }
            catch (Exception ex)
            {
                // Every failure, including the inner ObtainTokenAccessException, is re-wrapped
                // with only the outer exception message appended.
                throw new ObtainTokenAccessException("Unable to get Microsoft Graph Api access token, error: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Gibt AccessToken für SharePoint zurück.
        /// </summary>
        /// <param name="parameters">Parameter für SharePoint Seite</param>
        /// <returns>AccessToken for SharePoint</returns>
        public MicrosoftAccessTokenData GetSharePointAccessToken(Func<ObtainSharePointAccessTokenParameters, MicrosoftAccessTokenData> obtainAccessTokenFunc,
           ObtainSharePointAccessTokenParameters parameters)
        {
            try
            {
                logger.Trace("GetSharePointAccessToken: {0}", MicrosoftAccessTokenType.Sharepoint);

                // BuildKey rewrites parameters.SiteUrl to its scheme, host and "/_api", so the
                // requester call and trace below see the normalized URL, not the caller's
                // original.
                string key = parameters.BuildKey();
                MicrosoftAccessTokenData accessToken = new MicrosoftAccessTokenData();

                MutexLocker.LockAndExecute(() =>
                {
                    MicrosoftAccessTokenCache oauthCache = new MicrosoftAccessTokenCache(configuration);

                    if (oauthCache.Load(key) && this.CheckExpiration(oauthCache))
                    {
                        logger.Trace("Get SharePoint Access Token from cache: {0} {1} {2}", key, oauthCache.ExpiredAtUtc, parameters.SiteUrl);

                        accessToken.AccessToken = oauthCache.AccessToken;
                        // GetValueOrDefault is safe here because CheckExpiration already rejected
                        // a null expiry.
                        accessToken.ExpiredAtUtc = oauthCache.ExpiredAtUtc.GetValueOrDefault();
                        accessToken.Key = oauthCache.Id;
                    }
                    else
                    {
                        logger.Trace("EWS Access token is null or empty or expired for key {0}...get new one", key);

                        MicrosoftAccessTokenData data;
                        if (this.IsPowershellBased == true)
                        {
                            data = TaskHelper.ExecuteSyncTask(() => this.microsoftAccessTokenReqeuster.GetAccessToken(this.configuration.MaasSettings, MicrosoftAccessTokenType.Sharepoint, parameters.SiteUrl));
                        }
                        else
                        {
                            // In non-PowerShell mode the caller's callback does the actual token
                            // request, receiving the parameters with the normalized SiteUrl.
                            data = obtainAccessTokenFunc(parameters);
                        }

                        if (data == null || string.IsNullOrEmpty(data.AccessToken))
                        {
                            throw new ObtainTokenAccessException("Unable to get Microsoft Graph Api access token");
                        }

                        logger.Trace("Get SharePoint AccessToken  {0} {1} {2}", MicrosoftAccessTokenType.Sharepoint, data.ExpiredAtUtc, parameters.SiteUrl);
                        accessToken.AccessToken = data.AccessToken;
                        accessToken.ExpiredAtUtc = data.ExpiredAtUtc;
                        accessToken.Key = key;

                        // Save in database cache
                        oauthCache.Id = key;
                        oauthCache.AccessToken = data.AccessToken;
                        oauthCache.ExpiredAtUtc = data.ExpiredAtUtc;
                        oauthCache.Save(true);
                    }
                },
                key);

                return accessToken;
            }
            catch (Exception ex)
            {
                // Unlike the other methods, the message uses the innermost exception's message via
                // GetBaseException.
                throw new ObtainTokenAccessException("Unable to get Microsoft Graph Api access token, error: " + ex.GetBaseException().Message, ex);
            }
        }

        public MicrosoftAccessTokenData GetGraphAccessTokenApplication(Func<ObtainGraphAccessTokenParametersApplication, MicrosoftAccessTokenData> obtainAccessTokenFunc,
            ObtainGraphAccessTokenParametersApplication parameters)
        {
            try
            {
                string key = parameters.BuildKey();
                MicrosoftAccessTokenData accessToken = new MicrosoftAccessTokenData();
                MicrosoftAccessTokenData data = null;

                MutexLocker.LockAndExecute(() =>
                {
                    MicrosoftAccessTokenCache oauthCache = new MicrosoftAccessTokenCache(configuration);

                    // A test connection deletes the cached record first, so the Load below misses
                    // and a new token is always requested.
                    if (parameters.IsTestConnection)
                    {
                        oauthCache.Delete(key);
                    }

                    if (oauthCache.Load(key) && this.CheckExpiration(oauthCache))
                    {
                        logger.Trace("Get Graph Access Token from cache: {0} {1} {2}", key, oauthCache.ExpiredAtUtc, AzureApplicationPermissionType.Application);

                        accessToken.AccessToken = oauthCache.AccessToken;
                        accessToken.ExpiredAtUtc = oauthCache.ExpiredAtUtc.GetValueOrDefault();
                        accessToken.Key = oauthCache.Id;

                        // This return leaves only the delegate; the outer method still returns the
                        // filled accessToken.
                        return;
                    }

                    if (this.IsPowershellBased == true)
                    {
                        data = TaskHelper.ExecuteSyncTask(() => this.microsoftAccessTokenReqeuster.GetAccessToken(this.configuration.MaasSettings, MicrosoftAccessTokenType.Graph, parameters.Scope));
                    }
                    else
                    {
                        data = obtainAccessTokenFunc(parameters);
                    }

                    if (data == null || string.IsNullOrEmpty(data.AccessToken))
                    {
                        throw new ObtainTokenAccessException("Unable to get Microsoft Graph Api access token");
                    }

                    logger.Trace("Get Graph AccessToken  {0} {1} {2}", MicrosoftAccessTokenType.Graph, data.ExpiredAtUtc, AzureApplicationPermissionType.Application);
                    accessToken.AccessToken = data.AccessToken;
                    accessToken.ExpiredAtUtc = data.ExpiredAtUtc;
                    accessToken.Key = key;

                    // Save in database cache
                    oauthCache.Id = key;
                    oauthCache.AccessToken = data.AccessToken;
                    oauthCache.ExpiredAtUtc = data.ExpiredAtUtc;
                    oauthCache.Save(true);
                },
                key);

                return accessToken;
            }
            catch (Exception ex)
            {
                // Logs the exception before wrapping it, which the EWS and SharePoint methods do
                // not do.
                logger.Error(ex);
                throw new ObtainTokenAccessException("Unable to get Microsoft Graph Api access token, error: " + ex.Message, ex);
            }
        }

        public MicrosoftAccessTokenData GetGraphAccessTokenDelegated(Func<ObtainGraphAccessTokenParametersDelegated, MicrosoftGraphToken> obtainAccessTokenFunc,
            ObtainGraphAccessTokenParametersDelegated parameters)
        {
            try
            {
                string key = parameters.BuildKey();
                MicrosoftAccessTokenData accessToken = new MicrosoftAccessTokenData();

                // Both conditions are needed: globalLockManager is null in PowerShell mode even
                // when MultiServerMigration is true, and then the local MutexLocker is used.
                if (this.configuration.MultiServerMigration == true && this.globalLockManager != null)
                {
                    // The lock is released when the using block disposes it, after the token is
                    // fetched or an exception is thrown.
                    using (this.globalLockManager.AquireLock(new InternalDocument(), null, this.configuration.MigrationPlatform, key, true))
                    {
                        // The internal method fills and returns the same object it is given, so
                        // the reassignment keeps the same instance.
                        accessToken = this.GetGraphAccessTokenDelegatedInternal(key, accessToken, parameters, obtainAccessTokenFunc);
                    }
                }
                else
                {
                    MutexLocker.LockAndExecute(() =>
                    {
                        accessToken = this.GetGraphAccessTokenDelegatedInternal(key, accessToken, parameters, obtainAccessTokenFunc);
                    },
                    key);
                }

                return accessToken;
            }
            catch (Exception ex)
            {
                logger.Error(ex);

                throw new ObtainTokenAccessException("Unable to get Microsoft Graph Api access token, error: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Accepts a token only if it is non-empty and expires more than 60 seconds from now; one
        /// expiring in 45 seconds is refreshed, one in 90 seconds is reused, and a null expiry
        /// becomes DateTime.MinValue and is always rejected.
        /// </summary>
        private bool CheckExpiration(MicrosoftAccessTokenCache tokenData)
        {
            return tokenData != null
                   && !string.IsNullOrEmpty(tokenData.AccessToken)
                   && DateTime.UtcNow.AddSeconds(60) < tokenData.ExpiredAtUtc.GetValueOrDefault();
        }

        /// <summary>
        /// The delegated refresh: a cache hit returns at once; otherwise it reads the stored
        /// refresh token, puts it on the parameters and calls the callback. It saves the returned
        /// MicrosoftGraphToken, then copies the access token into the result and the cache.
        /// </summary>
        private MicrosoftAccessTokenData GetGraphAccessTokenDelegatedInternal(
            string key,
            MicrosoftAccessTokenData accessToken,
            ObtainGraphAccessTokenParametersDelegated parameters,
            Func<ObtainGraphAccessTokenParametersDelegated, MicrosoftGraphToken> obtainAccessTokenFunc)
        {
            MicrosoftAccessTokenCache oauthCache = new MicrosoftAccessTokenCache(configuration);

            if (oauthCache.Load(key) && this.CheckExpiration(oauthCache))
            {
                logger.Trace("Get Graph Access Token from cache: {0} {1} {2}", key, oauthCache.ExpiredAtUtc, AzureApplicationPermissionType.Application);

                accessToken.AccessToken = oauthCache.AccessToken;
                accessToken.ExpiredAtUtc = oauthCache.ExpiredAtUtc.GetValueOrDefault();
                accessToken.Key = oauthCache.Id;

                return accessToken;
            }

            if (this.IsPowershellBased == true)
            {
                // PowerShell mode has no delegated flow; a cache miss here throws
                // NotImplementedException, which the caller wraps.
                throw new NotImplementedException("This feature doesn't support yet");
            }

            MicrosoftAccessTokenData data = null;

            // A stored refresh token for the key must exist; with none recorded the call fails
            // before the callback runs.
            MicrosoftGraphOAuthCache oauth2Data = MicrosoftGraphTokenHelper.GetToken(this.configuration, key) ?? throw new ObtainTokenAccessException("Unable to get Microsoft Graph Api access token");

            // The caller's parameters object is changed here, so after the call it carries the
            // refresh token read from storage.
            parameters.RefreshToken = oauth2Data.RefreshToken;
            MicrosoftGraphToken token = obtainAccessTokenFunc(parameters);

            // The full returned token is persisted before its access token is checked, so an empty
            // access token still overwrites the stored token data.
            MicrosoftGraphTokenHelper.OAuth2TokenSave(this.configuration, key, token);

            data = new MicrosoftAccessTokenData
            {
                AccessToken = token.AccessToken,
                ExpiredAtUtc = DateTime.UtcNow.AddSeconds(token.ExpiresIn),
            };

            if (data == null || string.IsNullOrEmpty(data.AccessToken))
            {
                throw new ObtainTokenAccessException("Unable to get Microsoft Graph Api access token");
            }

            this.FillLocalVariables(accessToken, data, key, oauthCache);

            logger.Trace("Get Graph AccessToken  {0} {1} {2}", MicrosoftAccessTokenType.Graph, data.ExpiredAtUtc, AzureApplicationPermissionType.Delegated);

            return accessToken;
        }

        /// <summary>
        /// Copies the new token into the caller's result with the key, and writes the same values
        /// to the cache record under that key.
        /// </summary>
        private void FillLocalVariables(
            MicrosoftAccessTokenData accessToken,
            MicrosoftAccessTokenData data,
            string key,
            MicrosoftAccessTokenCache oauthCache)
        {
            accessToken.AccessToken = data.AccessToken;
            accessToken.ExpiredAtUtc = data.ExpiredAtUtc;
            accessToken.Key = key;

            // Save in database cache
            oauthCache.Id = key;
            oauthCache.AccessToken = data.AccessToken;
            oauthCache.ExpiredAtUtc = data.ExpiredAtUtc;
            oauthCache.Save(true);
        }
    }
}
