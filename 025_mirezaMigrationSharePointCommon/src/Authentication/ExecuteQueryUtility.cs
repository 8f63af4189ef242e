using System;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using mireza.Migration.Core;
using Microsoft.SharePoint.Client;
using NLog;

namespace mireza.Migration.SharePoint.Common.Authentication
{
    /// <summary>How a client context signs in to SharePoint (for its first query and its log lines).</summary>
    public enum AuthenticationType
    {
        AzureAdAppOnlyCertificate
    }

    /// <summary>How the REST client registered with a context signs in.</summary>
    public enum SPOAuthenticationType
    {
        ApplicationPermissions
    }

    /// <summary>What a context was built with: the site, the sign-in and the app that signs in.</summary>
    public class ExecuteQueryParameters
    {
        public AuthenticationType AuthenticationType { get; set; }
        public string SiteUrl { get; set; }
        public object AuthenticationManager { get; set; }
        public string ClientId { get; set; }
        public string Tenant { get; set; }
        public AzureEnvironment Environment { get; set; }
    }

    /// <summary>
    /// Runs a context's pending queries. SharePoint answers a throttled request with 429 or 503
    /// and a Retry-After header: the query is sent again after that wait (or a doubling back-off),
    /// up to the retry count; any other failure is thrown at once.
    /// </summary>
    public static class ExecuteQueryUtility
    {
        private static readonly Logger Logger = LogManager.GetLogger(nameof(ExecuteQueryUtility));

        public static void Execute(ClientContext context, ExecuteQueryParameters parameters, int retryCount = 5, int backOffMilliseconds = 500)
        {
            if (context == null) throw new ArgumentNullException(nameof(context));
            for (var attempt = 0; ; attempt++)
            {
                try
                {
                    context.ExecuteQuery();
                    return;
                }
                catch (WebException ex) when (attempt < retryCount && IsThrottled(ex, out var wait))
                {
                    var delay = wait ?? TimeSpan.FromMilliseconds(backOffMilliseconds * Math.Pow(2, attempt));
                    Logger.Warn("Throttled on {0} ({1}), retry {2} in {3}", parameters?.SiteUrl ?? context.Url, parameters?.AuthenticationType, attempt + 1, delay);
                    Thread.Sleep(delay);
                }
            }
        }

        private static bool IsThrottled(WebException ex, out TimeSpan? retryAfter)
        {
            retryAfter = null;
            var response = ex.Response as HttpWebResponse;
            if (response == null || ((int)response.StatusCode != 429 && response.StatusCode != HttpStatusCode.ServiceUnavailable)) return false;
            if (int.TryParse(response.Headers["Retry-After"], out var seconds)) retryAfter = TimeSpan.FromSeconds(seconds);
            return true;
        }
    }

    /// <summary>
    /// The REST side of an app-only context: the settings it signs in with, kept beside the CSOM
    /// context so REST calls made for that site use the same app, tenant and cloud.
    /// </summary>
    public class SPOHttpClient
    {
        public SPOAuthenticationType AuthenticationType { get; private set; }
        public string SiteUrl { get; private set; }
        public AuthenticationManager AuthenticationManager { get; private set; }
        public string ClientId { get; private set; }
        public string Tenant { get; private set; }
        public AzureEnvironment Environment { get; private set; }

        public SPOHttpClient UseAuthenticationType(SPOAuthenticationType type) { AuthenticationType = type; return this; }
        public SPOHttpClient UseSiteUrl(string siteUrl) { SiteUrl = siteUrl; return this; }
        public SPOHttpClient UseAuthenticationManager(AuthenticationManager manager) { AuthenticationManager = manager; return this; }
        public SPOHttpClient UseClientId(string clientId) { ClientId = clientId; return this; }
        public SPOHttpClient UseTenant(string tenant) { Tenant = tenant; return this; }
        public SPOHttpClient UseEnvironment(AzureEnvironment environment) { Environment = environment; return this; }
    }

    /// <summary>The REST client of each live context; an entry goes with its context.</summary>
    public static class SPOHttpClientRegistry
    {
        private static readonly ConditionalWeakTable<ClientRuntimeContext, SPOHttpClient> Clients = new ConditionalWeakTable<ClientRuntimeContext, SPOHttpClient>();

        public static void AddClientToRequestExecutable(ClientRuntimeContext context, SPOHttpClient client)
        {
            if (context == null) throw new ArgumentNullException(nameof(context));
            Clients.Remove(context);
            Clients.Add(context, client);
        }

    }
}
