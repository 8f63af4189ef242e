/*
 * Builds authenticated SharePoint client contexts and gets access tokens for SharePoint and
 * Microsoft Graph. The sign-in authority and the Graph host are chosen from the configured Azure
 * cloud. The constructor reads the configuration resolver once. For on-premise setups it stops
 * after storing the resolver, so only the network-credential context is prepared there. Online
 * contexts either carry tenant admin credentials, or hook every request to attach a bearer token
 * from the token manager, which calls back into GetAccessTokenFunc or GetAzureAccessToken when it
 * needs a token. Both token methods use a client secret when one is set, else a certificate loaded
 * from a path.
 */
using System;
using System.Globalization;
using System.Net;
using System.Security;
using System.Threading.Tasks;
using System.Xml.Linq;

using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.OAuth.Microsoft;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;

using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Microsoft.SharePoint.Client;

using NLog;

using static mireza.Migration.Core.CertificateHelper;

namespace mireza.Migration.SharePoint.Common.Authentication
{
    /// <summary>
    /// Abstract base: derived classes supply the configuration resolver through the protected
    /// constructor and can use the protected GetTenantId helper.
    /// </summary>
    public abstract class AuthenticationManager
    {
        /// <summary>
        /// Static, so one logger named "SharePointAuth" is shared by every instance; only
        /// GetTenantId writes to it.
        /// </summary>
        private static readonly NLog.Logger _logger = NLog.LogManager.GetLogger("SharePointAuth");

        /// <summary>
        /// Stored right after the null guard, so methods below can read it without checking;
        /// protected so derived classes reach the same settings.
        /// </summary>
        protected IConfigurationResolver _configurationResolver;

        /// <summary>
        /// This field and the two string fields below are only assigned for online setups;
        /// on-premise they keep their defaults (the enum's default value and null).
        /// </summary>
        private readonly AzureEnvironment _azureEnvironment;
        public AzureEnvironment AzureEnvironment { get { return _azureEnvironment; } }

        private readonly string azureEnvironmentEndpoint;
        public string AzureEnvironmentEndpoint { get { return azureEnvironmentEndpoint; } }

        private readonly string graphScope;
        public string GraphScope { get { return graphScope; } }

        /// <summary>
        /// Filled lazily by the tenant-context method from the admin user name and password on
        /// first use, then reused for every later context from this instance, so later changes to
        /// those settings are not picked up.
        /// </summary>
        private SharePointOnlineCredentials _credentials;
        /// <summary>
        /// Only resolved for online setups; on-premise it stays null, so the token-based methods
        /// need an online configuration.
        /// </summary>
        private readonly IMicrosoftTokenManager _tokenManager;

        /// <summary>
        /// Graph host roots per national cloud, chosen by MicrosoftGraphScope from the environment.
        /// </summary>
        public const string MICROSOFT_GRAPH_US_L4 = "https://graph.microsoft.us";
        public const string MICROSOFT_GRAPH_US_L5 = "https://dod-graph.microsoft.us";
        public const string MICROSOFT_GRAPH_GERMANY = "https://graph.microsoft.de";
        public const string MICROSOFT_GRAPH_CHINA = "https://microsoftgraph.chinacloudapi.cn";
        public const string MICROSOFT_GRAPH_GLOBAL = "https://graph.microsoft.com";
        /// <summary>
        /// Authority hosts; GetAzureEnvironmentEndpoint picks one and GetAccessTokenFunc and
        /// GetAzureAccessToken append "/" and the tenant to form the authority.
        /// </summary>
        public const string PRODUCTION = "https://login.windows.net";
        public const string GERMANY = "https://login.microsoftonline.de";
        public const string CHINA = "https://login.chinacloudapi.cn";
        public const string US_GOVERNMENT = "https://login.microsoftonline.us";
        public const string PPE = "https://login.windows-ppe.net";
        public const string DEFAULT = "https://login.windows.net";

        protected AuthenticationManager(IConfigurationResolver configurationResolver)
        {
            mireza.Common.ThrowIf.Argument.IsNull(configurationResolver, nameof(configurationResolver));

            _configurationResolver = configurationResolver;

            // On-premise uses network credentials only, so no Azure environment, Graph scope or
            // token manager is set up.
            if (configurationResolver.IsSharePointOnPremise)
            {
                return;
            }

            // Set first because the endpoint and the Graph scope on the next two lines are both
            // derived from it.
            this._azureEnvironment = configurationResolver.AzureEnvironment;
            this.azureEnvironmentEndpoint = GetAzureEnvironmentEndpoint(AzureEnvironment);
            this.graphScope = MicrosoftGraphScope(AzureEnvironment);

            _tokenManager = MicrosoftTokenManagerResolver.ResolveMicrosoftTokenManager(_configurationResolver.Configuration);
        }

        /// <summary>
        /// Get a SharePoint context that uses the Tenant Credentials
        /// </summary>
        /// <param name="siteUrl"></param>
        /// <returns></returns>
        public ClientContext GetSharePointOnlineAuthenticatedContextTenant(string siteUrl)
        {
            mireza.Common.ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));

            // The credentials are built once per instance and shared by every tenant context it
            // hands out.
            if (_credentials == null)
            {
                _credentials = GetO365Credentials(_configurationResolver.AdminUserName, _configurationResolver.AdminPassword);
            }

            var ctx = new ClientContext(siteUrl);
            ctx.Credentials = _credentials;

            // The handler is attached per context, so every request made through this context
            // carries the throttling user agent.
            ctx.ExecutingWebRequest +=
                new EventHandler<WebRequestEventArgs>(HandleTenantCredentialRequest);

            ctx.DisableReturnValueCache = true;

            return ctx;
        }

        /// <summary>
        /// Handler for tenant credential requests
        /// </summary>
        /// <param name="sender">ClientContext executing the request.</param>
        /// <param name="e">WebRequestEventArgs whose user agent is set.</param>
        private void HandleTenantCredentialRequest(object sender, WebRequestEventArgs e)
        {
            // Runs before each request of a tenant context; the same user agent is set on app-only
            // contexts, so both kinds of context identify themselves alike.
            e.WebRequestExecutor.WebRequest.UserAgent = OneDriveHelper.SharePointThrottleUserAgent();
        }

        /// <summary>
        /// Get a SharePoint context that uses the Network Credentials
        /// </summary>
        /// <param name="siteUrl"></param>
        /// <returns></returns>
        public ClientContext GetNetworkCredentialAuthenticatedContext(string siteUrl)
        {
            mireza.Common.ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));

            var ctx = new ClientContext(siteUrl);
            // Uses the resolver's own credentials as they are; unlike the other two context kinds,
            // no user agent is set and the return-value cache is left as it is.
            ctx.Credentials = _configurationResolver.Credentials;

            ctx.ExecutingWebRequest +=
                new EventHandler<WebRequestEventArgs>(HandleNetworkCredentialRequests);

            return ctx;
        }

        /// <summary>
        /// Handle SharePoint network credential requests
        /// </summary>
        /// <param name="sender">ClientContext executing the request.</param>
        /// <param name="e">WebRequestEventArgs to add the header to.</param>
        private void HandleNetworkCredentialRequests(object sender, WebRequestEventArgs e)
        {
            // A value of "f" for this header is the usual way to ask SharePoint with mixed
            // authentication to use Windows authentication instead of a forms sign-in.
            e.WebRequestExecutor.RequestHeaders.Add("X-FORMS_BASED_AUTH_ACCEPTED", "f");
        }

        /// <summary>
        /// SharePoint online app only 
        /// </summary>
        /// <param name="siteUrl"></param>
        /// <returns></returns>
        public ClientContext GetAzureADAppOnlyAuthenticatedCertificateContext(string siteUrl, AzureEnvironment environment = AzureEnvironment.Production)
        {
            // ClientSecret is null on purpose, so GetAccessTokenFunc takes the certificate branch;
            // if the configured certificate path is empty too, that method throws. The environment
            // comes from the argument (Production unless given), not from the configured
            // AzureEnvironment.
            var parameters = new ObtainSharePointAccessTokenParameters()
            {
                SiteUrl = siteUrl,
                ClientId = _configurationResolver.ClientId,
                ClientSecret = null,
                Tenant = _configurationResolver.Domain,
                Environment = environment,
                CertificatePassword = _configurationResolver.CertificatePassword,
                CertificatePath = _configurationResolver.CertificatePath
            };

            return GetAzureADAppOnlyAuthenticatedContext(parameters);
        }


        /// <summary>
        /// Loads the certificate from the given path
        /// </summary>
        private System.Security.Cryptography.X509Certificates.X509Certificate2 LoadCertificate(string certificatePath, string certificatePassword)
        {
            // Calls the statically imported CertificateHelper; the password becomes a SecureString
            // (null turns into empty) and the key is loaded into the machine store and kept
            // exportable.
            return X509Certificate2(_configurationResolver.Configuration, certificatePath, StringToSecurePassword(certificatePassword), System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.MachineKeySet | System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.Exportable);
        }

        /// <summary>
        /// The same parameters object is captured by the request handler below, so every request
        /// asks for a token with identical settings.
        /// </summary>
        private ClientContext GetAzureADAppOnlyAuthenticatedContext(ObtainSharePointAccessTokenParameters parameters)
        {
            var siteUrl = parameters.SiteUrl;

            var ctx = new ClientContext(siteUrl);
            ctx.DisableReturnValueCache = true;
            // Runs before every request; GetAccessTokenFunc is passed as the factory, and the
            // token manager decides when to call it.
            ctx.ExecutingWebRequest += (sender, args) =>
            {
                var accessToken = this._tokenManager.GetSharePointAccessToken(GetAccessTokenFunc, parameters);
                // The indexer overwrites any Authorization header already present instead of
                // adding a second one.
                args.WebRequestExecutor.RequestHeaders["Authorization"] = "Bearer " + accessToken.AccessToken;

                args.WebRequestExecutor.WebRequest.UserAgent = OneDriveHelper.SharePointThrottleUserAgent();
            };

            // An SPOHttpClient is configured with the same site, client id, tenant and
            // environment, given this manager, and registered against the context.
            SPOHttpClient client = new SPOHttpClient();
            client.UseAuthenticationType(SPOAuthenticationType.ApplicationPermissions);
            client.UseSiteUrl(siteUrl);
            client.UseAuthenticationManager(this);
            client.UseClientId(parameters.ClientId);
            client.UseTenant(parameters.Tenant);
            client.UseEnvironment(parameters.Environment);

            ctx.RequestTimeout = _configurationResolver.Timeout;
            SPOHttpClientRegistry.AddClientToRequestExecutable(ctx, client);

            return ctx;
        }


        /// <summary>
        /// Returns an Access Token
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public MicrosoftAccessTokenData GetAccessTokenFunc(ObtainSharePointAccessTokenParameters parameters)
        {
            // The key from BuildKey is stored in the returned data so the token manager can tie
            // the token to these parameters.
            string key = parameters.BuildKey();
            string environment = GetAzureEnvironmentEndpoint(parameters.Environment);

            // The authority is the endpoint, a slash and the tenant: for tenant "tenantA" in
            // Germany it is the GERMANY constant followed by "/tenantA".
            AuthenticationContext authContext = new AuthenticationContext(string.Format(CultureInfo.InvariantCulture, "{0}/{1}", environment, parameters.Tenant));
            Uri siteUri = new Uri(parameters.SiteUrl);

            Task<AuthenticationResult> result;
            // if secret given
            if (!string.IsNullOrEmpty(parameters.ClientSecret))
            {
                var credentials = new ClientCredential(parameters.ClientId, parameters.ClientSecret);
                // The resource is the site's scheme, "://", host and a trailing slash, so the path
                // and any port of the site URL are dropped.
                result = authContext.AcquireTokenAsync(siteUri.Scheme + "://" + siteUri.Host + "/", credentials);
            }
            // if certificate given
            else if (!string.IsNullOrEmpty(parameters.CertificatePath))
            {
                var certificate = LoadCertificate(parameters.CertificatePath, parameters.CertificatePassword);
                var clientAssert = new ClientAssertionCertificate(parameters.ClientId, certificate);

                result = authContext.AcquireTokenAsync(siteUri.Scheme + "://" + siteUri.Host + "/", clientAssert);
            }
            else
            {
                // Reached when both the secret and the certificate path are null or empty.
                throw new SharePointMigrationException($"Unable to get AccessToken either ClientSecret or CertificatePath must be specified");
            }

            // Blocks until the token arrives; reading Task.Result wraps a failure in an
            // AggregateException.
            var authenticationResult = result.Result;

            return new MicrosoftAccessTokenData()
            {
                AccessToken = authenticationResult.AccessToken,
                ExpiredAtUtc = authenticationResult.ExpiresOn.UtcDateTime,
                Key = key
            };
        }

        /// <summary>
        /// Get the Microsoft Azure Graph Token Object for a given clientId and Client Certificate, using a specified TenantId
        /// </summary>
        /// <param name="scope">Scope to request. Commonly 'https://graph.microsoft.com/.default'</param>
        /// <param name="clientId">Client Id of App for authentication</param>
        /// <param name="tenant">Tenant of App for authentication</param>
        /// <param name="certificatePath">Path to Certificate</param>
        /// <param name="environment">Azure Environment Endpoint to make request against</param>
        /// <param name="certificatePassword">Certificate Password</param>
        /// <returns></returns>
        public MicrosoftGraphToken GetAzureAccessTokenClientCertificate(string scope, string clientId, string tenant, string certificatePath, AzureEnvironment environment, string certificatePassword)
        {
            // No ClientSecret is set, so GetAzureAccessToken always goes down the certificate
            // branch for these parameters.
            var parameters = new ObtainGraphAccessTokenParameters()
            {
                Scope = scope,
                ClientId = clientId,
                Tenant = tenant,
                Environment = environment,
                CertificatePath = certificatePath,
                CertificatePassword = certificatePassword
            };

            return GetCachedGraphAccessToken(parameters);
        }



        /// <summary>
        /// Get the Microsoft Azure Graph Token Object for the configured clientId and Client Certificate, using the given TenantId
        /// </summary>
        /// <param name="scope">Scope to request. Commonly 'https://graph.microsoft.com/.default'</param>
        /// <param name="tenantId">Tenant Id to request the token for</param>
        /// <returns></returns>
        public MicrosoftGraphToken GetAzureAccessTokenClientCertificate(string scope, string tenantId)
        {

            // Client id and certificate come from configuration, and the environment from the one
            // resolved in the constructor; only the scope and tenant vary per call.
            var parameters = new ObtainGraphAccessTokenParameters()
            {
                Scope = scope,
                ClientId = _configurationResolver.ClientId,
                Tenant = tenantId,
                Environment = this.AzureEnvironment,
                CertificatePath = _configurationResolver.CertificatePath,
                CertificatePassword = _configurationResolver.CertificatePassword
            };

            return GetCachedGraphAccessToken(parameters);
        }

        /// <summary>
        /// The app-only Graph token through the token manager, which keeps it in its cache until it
        /// expires and fetches a new one with GetAzureAccessToken.
        /// </summary>
        private MicrosoftGraphToken GetCachedGraphAccessToken(ObtainGraphAccessTokenParameters parameters)
        {
            // The token manager takes the application parameter type, so the fields are copied
            // over one by one; no client secret is copied.
            var applicationParameters = new ObtainGraphAccessTokenParametersApplication
            {
                Scope = parameters.Scope,
                ClientId = parameters.ClientId,
                Tenant = parameters.Tenant,
                Environment = parameters.Environment,
                CertificatePath = parameters.CertificatePath,
                CertificatePassword = parameters.CertificatePassword
            };
            // The factory uses the outer parameters to fetch the token and uses its own argument
            // only to build the cache key.
            var data = _tokenManager.GetGraphAccessTokenApplication(p =>
            {
                var token = GetAzureAccessToken(parameters);
                return new MicrosoftAccessTokenData
                {
                    AccessToken = token.AccessToken,
                    ExpiredAtUtc = DateTimeOffset.Parse(token.ExpiresOn, CultureInfo.CurrentCulture).UtcDateTime,
                    Key = p.BuildKey()
                };
            }, applicationParameters);
            // The expiry is turned back into a round-trip ("o") string, and TokenType is always
            // "Bearer" here, whereas GetAzureAccessToken passes through ADAL's token type.
            return new MicrosoftGraphToken { AccessToken = data.AccessToken, ExpiresOn = data.ExpiredAtUtc.ToString("o"), TokenType = "Bearer" };
        }

        /// <summary>
        /// Returns an Access Token object using the ADAL nuget package.
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public MicrosoftGraphToken GetAzureAccessToken(ObtainGraphAccessTokenParameters parameters)
        {
            string environment = GetAzureEnvironmentEndpoint(parameters.Environment);

            AuthenticationContext authContext = new AuthenticationContext(string.Format(CultureInfo.InvariantCulture, "{0}/{1}", environment, parameters.Tenant));
            Task<AuthenticationResult> result;
            // if secret given
            if (!string.IsNullOrEmpty(parameters.ClientSecret))
            {
                var credentials = new ClientCredential(parameters.ClientId, parameters.ClientSecret);
                // The scope string is passed as ADAL's resource argument.
                result = authContext.AcquireTokenAsync(parameters.Scope, credentials);
            }
            // if certificate given
            else if (!string.IsNullOrEmpty(parameters.CertificatePath))
            {
                var certificate = LoadCertificate(parameters.CertificatePath, parameters.CertificatePassword);
                var clientAssert = new ClientAssertionCertificate(parameters.ClientId, certificate);

                result = authContext.AcquireTokenAsync(parameters.Scope, clientAssert);
            }
            else
            {
                throw new SharePointMigrationException($"Unable to get AccessToken either ClientSecret or CertificatePath must be specified");
            }

            // GetAwaiter().GetResult() blocks like Result but rethrows the original exception
            // instead of an AggregateException.
            var authenticationResult = result.GetAwaiter().GetResult();

            return new MicrosoftGraphToken()
            {
                AccessToken = authenticationResult.AccessToken,
                ExpiresOn = authenticationResult.ExpiresOn.ToString(),
                TokenType = authenticationResult.AccessTokenType,
            };
        }

        /// <summary>
        /// Production, values not listed and all three US government values share two endpoints:
        /// the first two map to PRODUCTION, the US ones to US_GOVERNMENT; only Germany gets
        /// GERMANY.
        /// </summary>
        private string GetAzureEnvironmentEndpoint(AzureEnvironment environment)
        {
            switch (environment)
            {
                case AzureEnvironment.Production:
                    return PRODUCTION;

                case AzureEnvironment.USGovernment:
                    return US_GOVERNMENT;

                case AzureEnvironment.USGovernmentHigh:
                case AzureEnvironment.USGovernmentDOD:
                    return US_GOVERNMENT;

                case AzureEnvironment.Germany:
                    return GERMANY;

                default:
                    return PRODUCTION;
            }
        }

        /// <summary>
        /// The national cloud of a tenant from its SharePoint admin address: sharepoint.us is US
        /// Government (sharepoint-mil.us its DoD part), sharepoint.de Germany; any other host is
        /// the global cloud.
        /// </summary>
        public static AzureEnvironment GetAzureEnvironment(string sharePointAdminUrl)
        {
            if (string.IsNullOrEmpty(sharePointAdminUrl)
                || !Uri.TryCreate(sharePointAdminUrl.Contains("://") ? sharePointAdminUrl : "https://" + sharePointAdminUrl, UriKind.Absolute, out var uri))
            {
                return AzureEnvironment.Production;
            }

            // The host is lowercased first, so the suffix checks work for any casing of the input.
            // The leading dot in each suffix means the bare domain on its own, with no subdomain,
            // is treated as Production.
            var host = uri.Host.ToLowerInvariant();
            if (host.EndsWith(".sharepoint-mil.us")) return AzureEnvironment.USGovernmentDOD;
            if (host.EndsWith(".sharepoint.us")) return AzureEnvironment.USGovernmentHigh;
            if (host.EndsWith(".sharepoint.de")) return AzureEnvironment.Germany;
            return AzureEnvironment.Production;
        }

        /// <summary>
        /// The password goes through StringToSecurePassword, so a null password gives credentials
        /// with an empty password instead of failing here.
        /// </summary>
        public static SharePointOnlineCredentials GetO365Credentials(string username, string password)
        {
            var securePassword = AuthenticationManager.StringToSecurePassword(password);
            return new SharePointOnlineCredentials(username, securePassword);
        }

        public static SecureString StringToSecurePassword(string password)
        {
            // Null is turned into empty so the loop below does not throw; the result is then an
            // empty SecureString.
            if (string.IsNullOrEmpty(password))
            {
                password = string.Empty;
            }

            SecureString sPassword = new SecureString();
            foreach (char c in password)
            {
                sPassword.AppendChar(c);
            }
            // Made read-only so callers that get the SecureString cannot append to it or change
            // it.
            sPassword.MakeReadOnly();
            return sPassword;
        }

        /// <summary>
        /// Returns the graph scope for a given environment.
        /// Defaults to Production.
        /// </summary>
        /// <param name="environment"></param>
        /// <returns></returns>
        public static string MicrosoftGraphScope(AzureEnvironment environment)
        {
            // USGovernment, Production and values not listed all get the global Graph host;
            // USGovernmentHigh gets the L4 host, USGovernmentDOD the L5 host and Germany its own.
            switch (environment)
            {
                case AzureEnvironment.USGovernment:
                case AzureEnvironment.Production:
                    return MICROSOFT_GRAPH_GLOBAL;

                case AzureEnvironment.USGovernmentHigh:
                    return MICROSOFT_GRAPH_US_L4;

                case AzureEnvironment.USGovernmentDOD:
                    return MICROSOFT_GRAPH_US_L5;

                case AzureEnvironment.Germany:
                    return MICROSOFT_GRAPH_GERMANY;

                default:
                    return MICROSOFT_GRAPH_GLOBAL;
            }
        }

        /// <summary>
        /// Returns the Microsoft Graph Scope of the given environment with the specified version
        /// </summary>
        /// <param name="environment"></param>
        /// <param name="beta"></param>
        /// <returns></returns>
        public static string MicrosoftGraphScopeVersion(AzureEnvironment environment, bool beta = false)
        {
            // Appends a slash and the API version to the host: Germany with beta false gives
            // MICROSOFT_GRAPH_GERMANY followed by "/v1.0", and with beta true "/beta".
            return MicrosoftGraphScope(environment) + '/' + (beta ? "beta" : "v1.0");
        }

        /// <summary>
        /// Resolves a domain to its tenant id from the OpenID configuration document that
        /// O365GroupHelper downloads. It throws SharePointMigrationException when no configuration
        /// comes back or its TenantId is empty.
        /// </summary>
        protected static string GetTenantId(string domain)
        {
            _logger.Debug("GetTenantId");

            var config = O365GroupHelper.DownloadOpenId(domain);

            if (string.IsNullOrEmpty(config?.TenantId))
            {
                throw new SharePointMigrationException("Unable to resolve tenant id.");
            }

            _logger.Debug("Tenant Id is {0}", config.TenantId);
            return config.TenantId;
        }
    }
}
