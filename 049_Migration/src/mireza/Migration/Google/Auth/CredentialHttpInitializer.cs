using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Google.Apis.Http;
using NLog;

namespace mireza.Migration.Google.Auth
{
    /// <summary>
    /// The access token a credential holds: value and the time it runs out.
    /// </summary>
    public class GDataTokenResponse
    {
        public string AccessToken { get; set; }

        public DateTime Expiry { get; set; }

        public bool IsValid => !string.IsNullOrEmpty(AccessToken) && Expiry > DateTime.UtcNow.AddMinutes(1);
    }

    /// <summary>
    /// Signs in as the service account (for the impersonated user when one is set) and holds the token.
    /// No Google sign-in server can be reached here, so the sign-in is a local stand-in: it issues a
    /// token naming the account, user and scopes, valid for an hour, and tells the arguments' notifier
    /// so the token cache sees it like a real one.
    /// </summary>
    public class AuthorizationServerCredential
    {
        private static readonly TimeSpan Lifetime = TimeSpan.FromHours(1);
        private readonly ServiceAccountCredentialArguments arguments;
        private readonly object sync = new object();

        public AuthorizationServerCredential(ServiceAccountCredentialArguments arguments)
        {
            this.arguments = arguments ?? throw new ArgumentNullException(nameof(arguments));
        }

        public GDataTokenResponse Token { get; set; }

        public string Scope => string.Join(" ", arguments.Scopes ?? Enumerable.Empty<string>());

        public string GetAccessToken(bool forceRefresh)
        {
            lock (sync)
            {
                if (forceRefresh || Token == null || !Token.IsValid)
                {
                    string subject = arguments.UserId ?? arguments.ServiceAccountEmail;
                    string value = "standin." + Convert.ToBase64String(Encoding.UTF8.GetBytes(
                        (arguments.ServiceAccountEmail ?? string.Empty) + "|" + (subject ?? string.Empty) + "|" + Scope + "|" + Guid.NewGuid().ToString("N")));
                    Token = new GDataTokenResponse { AccessToken = value, Expiry = DateTime.UtcNow.Add(Lifetime) };
                    arguments.Notifier?.Invoke(subject, Scope, Token.AccessToken, Token.Expiry);
                }
                return Token.AccessToken;
            }
        }
    }

    /// <summary>
    /// Puts the service account's bearer token on every request of a Google API client and signs in
    /// again once when a request comes back unauthorized.
    /// </summary>
    public class CredentialHttpInitializer : IDriveAuthInterceptor
    {
        private static readonly Logger Logger = LogManager.GetLogger(nameof(CredentialHttpInitializer));
        private readonly ServiceAccountCredentialArguments arguments;

        public CredentialHttpInitializer(ServiceAccountCredentialArguments arguments)
        {
            this.arguments = arguments ?? throw new ArgumentNullException(nameof(arguments));
            AuthorizationServerCredential = new AuthorizationServerCredential(arguments);
        }

        public AuthorizationServerCredential AuthorizationServerCredential { get; }

        public string User => arguments.UserId ?? arguments.ServiceAccountEmail;

        public string GetAccountName() => User;

        public void Initialize(ConfigurableHttpClient httpClient)
        {
            httpClient.MessageHandler.AddExecuteInterceptor(this);
            httpClient.MessageHandler.AddUnsuccessfulResponseHandler(this);
        }

        public Task InterceptAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", AuthorizationServerCredential.GetAccessToken(false));
            return Task.CompletedTask;
        }

        public Task<bool> HandleResponseAsync(HandleUnsuccessfulResponseArgs args)
        {
            if (args.Response.StatusCode == HttpStatusCode.Unauthorized && args.CurrentFailedTry == 1)
            {
                Logger.Debug("Unauthorized for {0}; signing in again.", User);
                AuthorizationServerCredential.GetAccessToken(true);
                return Task.FromResult(true);
            }
            return Task.FromResult(false);
        }
    }

    /// <summary>
    /// The authorizer that BaseClientServiceInitializer hands to Google API clients.
    /// </summary>
    public class ServiceAccountAuthorizer : CredentialHttpInitializer
    {
        public ServiceAccountAuthorizer(ServiceAccountCredentialArguments arguments) : base(arguments)
        {
        }
    }
}
