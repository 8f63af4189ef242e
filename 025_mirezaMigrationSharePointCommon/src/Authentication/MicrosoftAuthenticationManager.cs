/*
 * Authenticates SharePoint and Microsoft Graph access. It builds CSOM ClientContext objects,
 * either with network credentials or with app-only certificate tokens, and it gets SharePoint and
 * Graph bearer tokens from the Azure AD authority of the configured cloud. Token requests go
 * through MicrosoftTokenManager, which receives one of this class's own token-producing methods
 * together with a parameter object. The client-secret and certificate flows use the ADAL
 * AuthenticationContext, and the delegated refresh-token flow uses a RestSharp POST. Application
 * token reads set the shared IsSiteSelected flag when the roles claim holds AllSites.Selected, and
 * the flag then stays set.
 */
#region

using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net;
using System.Security;
using System.Security.Claims;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.CustomExceptions;
using mireza.Migration.Core.OAuth.Microsoft;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.SharePoint.Common.Interfaces;
using mireza.Migration.SharePoint.Common.Models;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using RestSharp;

#endregion

namespace mireza.Migration.SharePoint.Common.Authentication
{
    public class MicrosoftAuthenticationManager : IMicrosoftAuthenticationManager
    {
        #region Constants

        /// <summary>
        /// Graph resource roots for each cloud. MicrosoftGraphScope appends "/.default" to one of
        /// these to form the token scope.
        /// </summary>
        public const string MICROSOFT_GRAPH_US_L4 = "https://graph.microsoft.us";
        public const string MICROSOFT_GRAPH_US_L5 = "https://dod-graph.microsoft.us";
        public const string MICROSOFT_GRAPH_GERMANY = "https://graph.microsoft.de";
        public const string MICROSOFT_GRAPH_CHINA = "https://microsoftgraph.chinacloudapi.cn";
        public const string MICROSOFT_GRAPH_GLOBAL = "https://graph.microsoft.com";

        /// <summary>
        /// Azure AD authority roots. GetAzureEnvironmentEndpoint maps an AzureEnvironment to one of
        /// them, and the tenant or "/organizations" is appended to form the authority URL.
        /// </summary>
        public const string PRODUCTION = "https://login.windows.net";
        public const string GERMANY = "https://login.microsoftonline.de";
        public const string CHINA = "https://login.chinacloudapi.cn";
        public const string US_GOVERNMENT = "https://login.microsoftonline.us";
        public const string PPE = "https://login.windows-ppe.net";
        public const string DEFAULT = PRODUCTION;

        #endregion

        #region Fields

        protected IConfigurationResolver _configurationResolver;
        private readonly AzureEnvironment _azureEnvironment;
        private readonly string _azureEnvironmentEndpoint;
        private readonly string _graphScope;
        /// <summary>
        /// Set to true by any token whose roles include AllSites.Selected.
        /// IsSiteSelectedAccessToken never clears it, so only the public setter can reset it.
        /// </summary>
        private bool _isSiteSelected;
        protected readonly IMicrosoftTokenManager MicrosoftTokenManager;
        private readonly IRestClient _restClient;
        /// <summary>
        /// Shared handler used only to read JWT payloads. ReadJwtToken parses a token without
        /// validating its signature.
        /// </summary>
        private readonly JwtSecurityTokenHandler _jwtSecurityTokenHandler = new JwtSecurityTokenHandler();

        #endregion

        #region Constructors



        public MicrosoftAuthenticationManager(IConfigurationResolver configurationResolver)
        {
            ThrowIf.Argument.IsNull(configurationResolver, nameof(configurationResolver));

            _configurationResolver = configurationResolver;

            // On-premise configurations return here, so the Azure fields, MicrosoftTokenManager
            // and the REST client keep their default null values. The network-credential context
            // path does not use them.
            if (configurationResolver.IsSharePointOnPremise)
            {
                return;
            }

            _azureEnvironment = configurationResolver.AzureEnvironment;
            _azureEnvironmentEndpoint = GetAzureEnvironmentEndpoint(AzureEnvironment);
            _graphScope = MicrosoftGraphScope(AzureEnvironment);

            MicrosoftTokenManager =
                MicrosoftTokenManagerResolver.ResolveMicrosoftTokenManager(_configurationResolver.Configuration);
            _restClient = new RestClient(AzureEnvironmentEndpoint + "/organizations")
            {
                UserAgent = VersionHelper.GetUserAgent()
            };

        }

        #endregion

        #region Properties

        public AzureEnvironment AzureEnvironment => _azureEnvironment;

        public string AzureEnvironmentEndpoint => _azureEnvironmentEndpoint;

        public string GraphScope => _graphScope;

        public bool IsSiteSelected
        {
            get => _isSiteSelected;
            set => _isSiteSelected = value;
        }

        #endregion

        #region Public

        /// <summary>
        /// Builds a ClientContext that has not been executed and authenticates with the configured
        /// network credentials instead of a bearer token. siteUrl must not be empty.
        /// </summary>
        public ClientContext GetNetworkCredentialAuthenticatedContext(string siteUrl)
        {
            ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));

            var context = new ClientContext(siteUrl)
            {
                Credentials = _configurationResolver.Credentials
            };

            // The handler adds a keep-alive header to every outgoing request.
            context.ExecutingWebRequest += (sender, args) => { args.WebRequestExecutor.RequestHeaders.Add("keep-alive", "Keep-Alive"); };

            return context;
        }

        /// <summary>
        /// Gets an app-only SharePoint token through the token manager, passing the overload that
        /// takes a parameter object as the producer. ClientSecret is null, so that producer takes
        /// the certificate branch, or throws when no certificate path is configured.
        /// </summary>
        public MicrosoftAccessTokenData GetSharePointAccessToken(string siteUrl)
        {
            var parameters = new ObtainSharePointAccessTokenParameters
            {
                SiteUrl = siteUrl,
                ClientId = _configurationResolver.ClientId,
                ClientSecret = null,
                Tenant = _configurationResolver.Domain,
                Environment = AzureEnvironment,
                CertificatePassword = _configurationResolver.CertificatePassword,
                CertificatePath = _configurationResolver.CertificatePath
            };

            var token = MicrosoftTokenManager.GetSharePointAccessToken(GetSharePointAccessToken, parameters);

            // Reevaluated after each acquisition, so IsSiteSelected reflects any site-selected
            // token seen so far.
            IsSiteSelected = IsSiteSelectedAccessToken(token.AccessToken);

            return token;
        }

        /// <summary>
        /// Follows the same pattern for an app-only Graph token scoped to GraphScope, produced by
        /// GetGraphAccessTokenUsingCertificate.
        /// </summary>
        public MicrosoftAccessTokenData GetGraphAccessTokenApplication()
        {
            var parameters = new ObtainGraphAccessTokenParametersApplication
            {
                Scope = GraphScope,
                ClientId = _configurationResolver.ClientId,
                Tenant = _configurationResolver.Domain,
                Environment = AzureEnvironment,
                CertificatePassword = _configurationResolver.CertificatePassword,
                CertificatePath = _configurationResolver.CertificatePath
            };


            var token = MicrosoftTokenManager.GetGraphAccessTokenApplication(GetGraphAccessTokenUsingCertificate,
                parameters);

            IsSiteSelected = IsSiteSelectedAccessToken(token.AccessToken);

            return token;
        }

        /// <summary>
        /// Gets a delegated Graph token through a refresh-token grant, using the delegated client
        /// id and secret. Unlike the application paths, this one does not touch IsSiteSelected.
        /// </summary>
        public MicrosoftAccessTokenData GetGraphAccessTokenDelegated()
        {
            var parameters = new ObtainGraphAccessTokenParametersDelegated
            {
                Scope = GraphScope,
                ClientId = _configurationResolver.ClientIdDelegated,
                ClientSecret = _configurationResolver.ClientSecretDelegated,
                Tenant = _configurationResolver.Domain,
                Environment = AzureEnvironment
            };


            return MicrosoftTokenManager.GetGraphAccessTokenDelegated(GetGraphAccessTokenDelegated, parameters);
        }

        /// <summary>
        ///     Authenticates a ClientContext using Azure AD certificate
        ///     For app only access to SharePoint sites - with app permissions
        /// </summary>
        /// <param name="siteUrl">
        ///     URL of the SharePoint site we want to authenticate against
        /// </param>
        /// <returns>
        ///     An authenticated ClientContext
        /// </returns>
        public ClientContext GetAzureADAppOnlyAuthenticatedCertificateContext(string siteUrl,
            AzureEnvironment environment = AzureEnvironment.Production)
        {
            // Here the environment argument selects the authority, not the configured
            // AzureEnvironment, and the argument defaults to Production.
            var parameters = new ObtainSharePointAccessTokenParameters
            {
                SiteUrl = siteUrl,
                ClientId = _configurationResolver.ClientId,
                ClientSecret = null,
                Tenant = _configurationResolver.Domain,
                Environment = environment,
                CertificatePassword = _configurationResolver.CertificatePassword,
                CertificatePath = _configurationResolver.CertificatePath
            };

            return GetAzureAdAppOnlyAuthenticatedCertificateContext(parameters);
        }

        #endregion

        #region Private

        /// <summary>
        /// Loads the app certificate through CertificateHelper with a read-only SecureString
        /// password, which is empty when no password is set. The key is stored in the machine key
        /// set and marked exportable.
        /// </summary>
        private X509Certificate2 GetX509Certificate2(string certificatePath, string certificatePassword)
        {
            return CertificateHelper.X509Certificate2(
                _configurationResolver.Configuration,
                certificatePath,
                StringToSecurePassword(certificatePassword),
                X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable
            );
        }

        /// <summary>
        /// Creates a context in which each request fetches a token through MicrosoftTokenManager
        /// and sets it as the Bearer Authorization header. Each request therefore carries whatever
        /// token the manager returns at that moment.
        /// </summary>
        private ClientContext GetAzureAdAppOnlyAuthenticatedCertificateContext(
            ObtainSharePointAccessTokenParameters parameters)
        {
            var context = new ClientContext(parameters.SiteUrl)
            {
                DisableReturnValueCache = true
            };

            context.ExecutingWebRequest += (sender, args) =>
            {
                var token = MicrosoftTokenManager.GetSharePointAccessToken(GetSharePointAccessToken, parameters);
                IsSiteSelected = IsSiteSelectedAccessToken(token.AccessToken);
                args.WebRequestExecutor.RequestHeaders["Authorization"] = "Bearer " + token.AccessToken;
                // The user agent is replaced on every request with the value from OneDriveHelper.
                args.WebRequestExecutor.WebRequest.UserAgent = OneDriveHelper.SharePointThrottleUserAgent();
            };

            // ExecuteQueryUtility receives a reference to this manager along with the client id,
            // tenant and environment of the request.
            var executeQueryParameters = new ExecuteQueryParameters
            {
                AuthenticationType = AuthenticationType.AzureAdAppOnlyCertificate,
                SiteUrl = parameters.SiteUrl,
                AuthenticationManager = this,
                ClientId = parameters.ClientId,
                Tenant = parameters.Tenant,
                Environment = parameters.Environment
            };

            // The timeout is set before the context is executed once here, so that first execution
            // already uses it. The context is returned after that execution.
            context.RequestTimeout = _configurationResolver.Timeout;
            ExecuteQueryUtility.Execute(context, executeQueryParameters);

            return context;
        }

        public MicrosoftAccessTokenData GetSharePointAccessToken(
            ObtainSharePointAccessTokenParameters parameters)
        {
            var key = parameters.BuildKey();
            Task<AuthenticationResult> task;
            var authContext =
                new AuthenticationContext(
                    $"{GetAzureEnvironmentEndpoint(parameters.Environment)}/{parameters.Tenant}");

            var uri = new Uri(parameters.SiteUrl);

            // A client secret takes precedence. The certificate path is used only when the secret
            // is empty, and when neither is present a SharePointMigrationException is thrown.
            if (!string.IsNullOrEmpty(parameters.ClientSecret))
            {
                var clientCredential = new ClientCredential(parameters.ClientId, parameters.ClientSecret);
                task = authContext.AcquireTokenAsync(
                    uri.Scheme + "://" + uri.Host + "/.default",
                    clientCredential);
            }
            else if (!string.IsNullOrEmpty(parameters.CertificatePath))
            {
                var certificate = GetX509Certificate2(parameters.CertificatePath, parameters.CertificatePassword);

                var clientCertificate = new ClientAssertionCertificate(parameters.ClientId, certificate);

                task = authContext.AcquireTokenAsync(
                    uri.Scheme + "://" + uri.Host + "/.default", clientCertificate);
            }
            else
            {
                throw new SharePointMigrationException("Need ClientSecret or Certificate to obtain an Access Token!");
            }

            // task.Result blocks until the ADAL call completes, and a failure surfaces as an
            // AggregateException from the Task. ExpiresOn is converted to UTC, and the BuildKey
            // value of the parameters is stored as the token's Key.
            return new MicrosoftAccessTokenData
            {
                AccessToken = task.Result.AccessToken,
                ExpiredAtUtc = task.Result.ExpiresOn.UtcDateTime,
                Key = key
            };
        }

        private MicrosoftAccessTokenData GetGraphAccessTokenUsingCertificate(
            ObtainGraphAccessTokenParametersApplication parameters)
        {
            var createAuthorizationEndpoint =
                $"{GetAzureEnvironmentEndpoint(parameters.Environment)}/{parameters.Tenant}";

            var authenticationContext = new AuthenticationContext(createAuthorizationEndpoint);

            var certificate = GetX509Certificate2(parameters.CertificatePath, parameters.CertificatePassword);

            var clientCertificate = new ClientAssertionCertificate(parameters.ClientId, certificate);

            var result = TaskHelper.ExecuteSyncTask(() =>
            {
                return authenticationContext.AcquireTokenAsync(
                    parameters.Scope,
                    clientCertificate);
            });


            // A null result from the synchronous helper is turned into an
            // ObtainTokenAccessException.
            if (result == null)
            {
                throw new ObtainTokenAccessException("Could not obtain token for Azure environment.");
            }

            // IsSiteSelected is updated here as well as by the public callers.
            IsSiteSelected = IsSiteSelectedAccessToken(result.AccessToken);

            return new MicrosoftAccessTokenData
            {
                AccessToken = result.AccessToken,
                ExpiredAtUtc = result.ExpiresOn.UtcDateTime,
                Key = parameters.BuildKey()
            };
        }

        /// <summary>
        /// Both US Government variants share one authority. Any unlisted value falls back to
        /// PRODUCTION.
        /// </summary>
        private static string GetAzureEnvironmentEndpoint(AzureEnvironment environment)
        {
            switch (environment)
            {
                case AzureEnvironment.Production:
                    return PRODUCTION;
                case AzureEnvironment.AzureChina:
                    return CHINA;
                case AzureEnvironment.AzureUsGovernment:
                case AzureEnvironment.AzureUsGovernmentInternal:
                    return US_GOVERNMENT;
                case AzureEnvironment.AzurePPE:
                    return PPE;
                default:
                    return PRODUCTION;
            }
        }

        /// <summary>
        /// Null or empty input yields an empty SecureString. The result is made read-only, so
        /// nothing can be appended to it afterwards.
        /// </summary>
        public static SecureString StringToSecurePassword(string password)
        {
            if (string.IsNullOrEmpty(password))
            {
                password = string.Empty;
            }

            var securePassword = new SecureString();
            foreach (var c in password)
            {
                securePassword.AppendChar(c);
            }

            securePassword.MakeReadOnly();
            return securePassword;
        }

        public static string MicrosoftGraphScope(AzureEnvironment environment)
        {
            switch (environment)
            {
                case AzureEnvironment.Production:
                case AzureEnvironment.AzurePPE:
                    return MICROSOFT_GRAPH_GLOBAL + "/.default";
                case AzureEnvironment.AzureChina:
                    return MICROSOFT_GRAPH_CHINA + "/.default";
                case AzureEnvironment.AzureUsGovernment:
                    return MICROSOFT_GRAPH_US_L5 + "/.default";
                case AzureEnvironment.AzureUsGovernmentInternal:
                    return MICROSOFT_GRAPH_US_L4 + "/.default";
                default:
                    return MICROSOFT_GRAPH_GLOBAL + "/.default";
            }
        }

        /// <summary>
        /// Producer for the delegated flow. A refresh token is required up front, and on HTTP 200
        /// the token endpoint response is parsed as a MicrosoftGraphToken.
        /// </summary>
        private MicrosoftGraphToken GetGraphAccessTokenDelegated(ObtainGraphAccessTokenParametersDelegated parameters)
        {
            if (string.IsNullOrEmpty(parameters.RefreshToken))
            {
                throw new ObtainTokenAccessException("Could not obtain token for Azure environment. Please " +
                                                     "use the admin credentials request a new token in your " +
                                                     "config_accounts file.");
            }

            var response = RequestAuthCodeDelegated(out var request, parameters);

            if (response == null)
            {
                throw new ObtainTokenAccessException("Could not obtain converted token for Azure environment.");
            }

            // Any other status is logged, and the body is then read as a GraphTokenError. Its
            // error description becomes the exception message when present; otherwise a generic
            // message containing the key of the parameters is thrown.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return JsonConvert.DeserializeObject<MicrosoftGraphToken>(response.Content);
            }

            WebRequestHelper.LogRestError("GetGraphAccessTokenDelegated", request, response);
            var graphTokenError = JsonConvert.DeserializeObject<GraphTokenError>(response.Content);

            if (graphTokenError != null && !string.IsNullOrEmpty(graphTokenError.ErrorDescription))
            {
                throw new ObtainTokenAccessException(graphTokenError.ErrorDescription ?? string.Empty);
            }

            throw new ObtainTokenAccessException("Could not obtain converted token for Azure environment for " +
                                                 parameters.BuildKey() + "Please use tools/o365_token get");
        }

        /// <summary>
        /// Builds a form POST with grant_type refresh_token that carries the scope, client id,
        /// secret and refresh token. The request is also returned through the out parameter, so the
        /// caller can log it on failure.
        /// </summary>
        private IRestResponse RequestAuthCodeDelegated(out RestRequest request,
            ObtainGraphAccessTokenParametersDelegated parameters)
        {
            request = new RestRequest("/oauth2/v2.0/token", Method.POST);
            request.AddParameter("scope", parameters.Scope);
            request.AddParameter("client_id", parameters.ClientId);
            request.AddParameter("client_secret", parameters.ClientSecret);
            request.AddParameter("grant_type", "refresh_token");
            request.AddParameter("refresh_token", parameters.RefreshToken);

            return _restClient.Execute(request);
        }

        /// <summary>
        /// Returns true at once when the flag is already set, so a site-selected result persists.
        /// Otherwise it reads the token without validation and looks for a roles claim equal to
        /// AllSites.Selected, ignoring case. Empty tokens and tokens that fail to parse give false.
        /// </summary>
        public bool IsSiteSelectedAccessToken(string accessToken)
        {
            if (IsSiteSelected)
                return true;

            if (string.IsNullOrEmpty(accessToken))
                return false;

            try
            {
                var jwt = _jwtSecurityTokenHandler.ReadJwtToken(accessToken);
                return jwt?.Claims?.Where(x => x.Type != null && x.Type.Equals("roles"))
                    .Any(x => "AllSites.Selected".Equals(x.Value, StringComparison.OrdinalIgnoreCase)) == true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the configured Graph application permissions that the current application token
        /// lacks: the configured list minus the token's roles. For example, configured {A, B, C}
        /// with roles {A, C} gives [B]. Except also drops duplicates and keeps the configured
        /// order.
        /// </summary>
        public List<string> GetGraphApplicationPermissionsFromToken()
        {
            var parameters = new ObtainGraphAccessTokenParametersApplication
            {
                Scope = GraphScope,
                ClientId = _configurationResolver.ClientId,
                Tenant = _configurationResolver.Domain,
                Environment = AzureEnvironment,
                CertificatePassword = _configurationResolver.CertificatePassword,
                CertificatePath = _configurationResolver.CertificatePath
            };


            var token =
                MicrosoftTokenManager.GetGraphAccessTokenApplication(GetGraphAccessTokenUsingCertificate, parameters);


            // Despite its name, this variable holds the permissions the token grants.
            var missingPermissions = GetGraphApplicationPermissions(token);

            var missingPermissionsLists =
                Configuration.GraphApplicationPermissions.Except(missingPermissions).ToList();

            return missingPermissionsLists;
        }

        /// <summary>
        ///     Reads the roles claims of the given Microsoft Graph access token.
        /// </summary>
        /// <param name="token">
        ///     The Microsoft Graph access token whose roles claims are read.
        /// </param>
        /// <returns>The sorted permission values; an empty list when the token holds none.</returns>
        private List<string> GetGraphApplicationPermissions(
            MicrosoftAccessTokenData token)
        {
            if (string.IsNullOrEmpty(token?.AccessToken))
                return new List<string>(0);

            // Unlike in IsSiteSelectedAccessToken, a token that fails to parse is not caught here,
            // and the exception propagates to the caller.
            var accessToken = _jwtSecurityTokenHandler.ReadJwtToken(token.AccessToken);

            var permissions = accessToken?.Claims?.Where(x => x.Type != null && x.Type.Equals("roles"))
                .Select(x => x.Value)
                .OrderBy(x => x)
                .ToList();

            return permissions ?? new List<string>(0);
        }

        #endregion
    }
}
