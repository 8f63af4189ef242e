/*
 * Chooses and builds the EWS client for one export user: a configured direct URL is used as is,
 * otherwise a cached or freshly discovered endpoint is used. ResolveService checks configuration
 * and a mutex-guarded file cache. On a cache miss it calls ResolveServiceUncached, which runs up
 * to five probe steps. Each step funnels into EnsureValidEndpoint, which records the URL in
 * _processedUrls, builds a Service through CreateService and GetCredentials, and asks
 * IEndpointTester whether the connection works. That set is shared by all probes of one
 * resolution, so the same URL is never tested twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using Independentsoft.Exchange;
using NLog;

namespace mireza.Migration.ExchangeWS.ServiceResolver
{
    /// <summary>
    /// Picks an EWS endpoint in this order: the configured direct URL, then a cached autodiscovery
    /// result, then a sequence of autodiscovery and well-known path probes. Each probed URL is
    /// tested at most once per resolution.
    /// </summary>
    public class ExchangeServiceResolver
    {
        private static readonly Logger Logger = LogManager.GetLogger(nameof(ExchangeServiceResolver));

        private readonly Configuration _configuration;

        /// <summary>
        /// Turns a probe URL into a candidate EWS URL through autodiscovery; an empty result means
        /// the probe found nothing.
        /// </summary>
        private readonly IEndpointResolver _endpointResolver;
        /// <summary>
        /// Decides whether a built Service really answers; returning false or throwing both count
        /// as a failed candidate.
        /// </summary>
        private readonly IEndpointTester _endpointTester;
        /// <summary>
        /// Fixed by the constructor from the migration platform and passed to every autodiscovery
        /// call.
        /// </summary>
        private readonly ExchangeServiceResolverMode _mode;
        /// <summary>
        /// This set is cleared at the start of each uncached resolution, so a URL is skipped only
        /// when it was already tried within the same resolution. Comparison ignores case.
        /// </summary>
        private readonly HashSet<string> _processedUrls;
        /// <summary>
        /// Index 0 is the default path for the first and last probe steps; both entries are tried
        /// in the root probe step.
        /// </summary>
        private readonly string[] _wellKnownServiceUrlPaths = { "/ews/exchange.asmx", "/api/ews/exchange.asmx" };

        public ExchangeServiceResolver(Configuration configuration, IEndpointResolver endpointResolver,
            IEndpointTester endpointTester)
        {
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _endpointResolver = endpointResolver ?? throw new ArgumentNullException(nameof(endpointResolver));
            _endpointTester = endpointTester ?? throw new ArgumentNullException(nameof(endpointTester));
            _processedUrls = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // Any platform other than the 2007 export, newer Exchange export versions or
            // SharePoint on premises throws here, so an instance always has a valid mode.
            switch (_configuration.MigrationPlatform)
            {
                case MigrationPlatformExport.ExchangeWS2007:
                    _mode = ExchangeServiceResolverMode.Exchange2007;
                    break;
                case MigrationPlatformExport modern
                    when modern.IsExchangeWSExportVersionNewerThan2007()
                         || modern == MigrationPlatformExport.SharePointOnPremises:
                    _mode = ExchangeServiceResolverMode.Exchange2010OrLater;
                    break;
                default:
                    throw new NotSupportedException("Unsupported Migration Platform.");
            }
        }

        public Service ResolveService(ExchangeServiceResolverArgs args)
        {
            // A direct URL skips autodiscovery, the cache and the connection test; the service is
            // built for it without being checked.
            var directEwsUrl = _configuration.ExchangeWsDirectEWSUrlExport;
            if (!string.IsNullOrEmpty(directEwsUrl))
            {
                Logger.Debug("Getting EWS Url via DirectEWS endpoint for user '" + args.UserId +
                             "' from configuration.");
                var credentials =
                    GetCredentials(directEwsUrl, args);
                return CreateService(directEwsUrl, credentials, args);
            }

            var autoDiscoveryUrl = _configuration.ExchangeWsAutoDiscoveryUrlExport;
            if (string.IsNullOrEmpty(autoDiscoveryUrl))
            {
                throw new ExchangeServerException(
                    "AutoDiscoveryUrl is not configured. Please makre sure that ExchangeWsAutoDiscoveryUrl was set.");
            }

            // With the cache off, every call runs the full probe sequence again and stores
            // nothing.
            if (!args.UseServiceUrlCache)
            {
                // Skip cache if not requested to use
                return ResolveServiceUncached(autoDiscoveryUrl, args);
            }

            Logger.Debug("Checking in cache for a mapped service url");
            // The mutex covers loading, resolving and saving, so concurrent callers cannot both
            // miss the cache and overwrite each other's entry halfway.
            return MutexLocker.LockAndExecute(() =>
            {
                var internaldictionaryCache = new InternalDictionaryCache(_configuration, nameof(ExchangeServiceResolver));
                internaldictionaryCache.Load();
                // The cache is keyed by autodiscovery URL, not by user, so every user under the
                // same configuration reuses the first resolved endpoint. A cached URL is used
                // without a connection test.
                if (internaldictionaryCache.Items.ContainsKey(autoDiscoveryUrl))
                {
                    var url = internaldictionaryCache.Items[autoDiscoveryUrl];
                    Logger.Debug($"Using {url} from cache");
                    var credentials = GetCredentials(url, args);
                    return CreateService(url, credentials, args);
                }

                var service = ResolveServiceUncached(autoDiscoveryUrl, args);
                // The saved dictionary holds only this single entry, so any other keys loaded from
                // the cache are dropped on save.
                internaldictionaryCache.Items =
                    new Dictionary<string, string>
                    {
                        { autoDiscoveryUrl, service.Url }
                    };
                internaldictionaryCache.Save();
                return service;
            });
        }

        private Service ResolveServiceUncached(string autoDiscoveryUrl,
            ExchangeServiceResolverArgs args)
        {
            // Clearing the set first means that URLs failed in an earlier resolution are tried
            // again.
            _processedUrls.Clear();
            var serviceUrl = new Uri(autoDiscoveryUrl);
            Logger.Debug(
                $"User '{args.UserId}' - resolving Url from AutoDiscoveryUrl: {serviceUrl}");

            // already a well-known URL?
            if (MatchesPath(serviceUrl, _wellKnownServiceUrlPaths[0])
                && EnsureValidEndpoint(serviceUrl.AbsoluteUri, args, out var service))
            {
                Logger.Debug(
                    $"User '{args.UserId}' - AutoDiscoveryUrl is a well-known EWS Url ({serviceUrl}). Using it a service Url.");
                return service;
            }

            Logger.Debug(
                $"User '{args.UserId}' - AutoDiscovery Url ({serviceUrl}) is not a direct EWS endpoint. Resolving via AutoDiscover process...");

            // Check well-known EWS endpoints
            if (_wellKnownServiceUrlPaths.Any(
                    // ReSharper disable once AccessToModifiedClosure
                    ws => MatchesPath(serviceUrl, ws))
                && EnsureEndpointViaAutodiscovery(serviceUrl, args, out service))
            {
                return service;
            }

            // Check root
            foreach (var ws in _wellKnownServiceUrlPaths)
            {
                var url = new Uri(serviceUrl,
                    ws); // keep initial "/" so the path is combined with the host root of the base Uri
                Logger.Debug($"User '{args.UserId}' - trying root + well-known Url: {url.AbsoluteUri}");

                if (EnsureEndpointViaAutodiscovery(url, args, out service))
                {
                    return service;
                }
            }

            // Check original URL that was returned from the Search-Recipient cmdlet
            // https://docs.microsoft.com/en-us/powershell/exchange/exchange-server/search-recipient?view=exchange-ps
            // This may actually BE the autodiscover of the Admin and not the real user.
            Logger.Debug($"User '{args.UserId}' - Checking regular discovery Url: {serviceUrl.AbsoluteUri}");
            // Step 4: the configured URL itself is passed to autodiscovery.
            if (EnsureEndpointViaAutodiscovery(serviceUrl, args, out service))
            {
                return service;
            }

            // Check last: Try constructing a well known url from original url
            var wsPath =
                _wellKnownServiceUrlPaths[0]; // Always take ... at index [0] for /ews/exchange.asmx as default first
            var wellKnownUrl =
                new Uri(serviceUrl, wsPath.Substring(1));
            Logger.Debug($"User '{args.UserId}' - checking constructed Url: {wellKnownUrl.AbsoluteUri}");
            if (EnsureValidEndpoint(wellKnownUrl.AbsoluteUri, args, out service))
            {
                Logger.Debug(
                    $"User '{args.UserId}' - using constructed well-known Url as EWS endpoint: {wellKnownUrl.AbsoluteUri}");
                return service;
            }

            Logger.Error(
                $"User '{args.UserId}' - Asking AutoDiscover service for Url provided by AutoDiscoveryUrl '{serviceUrl}' did not yield any result. Please review the configuration (MAPI endpoint, admin credentials).");
            // Reached only when all five steps failed or were skipped as already tested.
            throw new ExchangeServerException(
                "Unable to resolve the Exchange Web services end point. Please review the configuration (MAPI endpoint, admin credentials).");
        }

        private bool EnsureValidEndpoint(string url, ExchangeServiceResolverArgs args,
            out Service service)
        {
            // Comparison uses the exact string given, with case ignored. A URL from autodiscovery
            // that differs from an earlier one only by case is treated as already tested.
            if (_processedUrls.Contains(url))
            {
                Logger.Warn(
                    $"User '{args.UserId}' - Url {url} has been tested already, skipping to prevent endless loop."
                );
                service = null;
                return false;
            }

            // remember tested Urls
            _processedUrls.Add(url);
            var credentials = GetCredentials(url, args);
            try
            {
                var candidateService = CreateService(url, credentials, args);
                if (_endpointTester.TestConnection(candidateService, args))
                {
                    service = candidateService;
                    return true;
                }
            }
            catch (Exception e)
            {
                Logger.Warn(
                    $"User '{args.UserId}' - Testing Url '{url}' did not yield a valid endpoint with the provided credentials. Exception: {e.Message}"
                );
                service = null;
            }

            service = null;
            return false;
        }

        /// <summary>
        /// Builds the client without any network call. Credentials come from GetCredentials for the
        /// same URL.
        /// </summary>
        private Service CreateService(string ewsUrl, ICredentials credentials, ExchangeServiceResolverArgs args)
        {
            var service = new Service(ewsUrl, credentials);

            // Impersonation is set only when the args do not ask for delegation and the configured
            // method is Impersonation. Public folder and archive args ask for delegation, so they
            // run under the admin identity without impersonating the mailbox.
            if (!args.UseDelegation && _configuration.ExchangeWsCredentialMethodExport ==
                ExchangeCredentialMethod.Impersonation)
            {
                Logger.Trace("Creating service for '{0}' with '{1}' email address", args.UserId,
                    args.UserEmail);
                service.ExchangeImpersonation = new Identity(args.UserEmail);
                if (_configuration.ExchangeWsAnchorMailboxExport)
                {
                    service.Headers.Add("X-AnchorMailbox", args.UserEmail);
                }
            }

            // The requested server version follows the configured export target, not the mode
            // found from the platform.
            service.RequestServerVersion =
                ExchangeVersionMapper.Map(_configuration, Direction.Export);
            Logger.Debug($"Using server version {service.RequestServerVersion}");

            // https://stackoverflow.com/questions/21558353/noncontenturi-error-when-adding-note-update-to-issue-in-tfs
            service.PreAuthenticate = true; // For WebCredentials
            return service;
        }

        /// <summary>
        /// Admin credentials serve both Impersonation and Delegation; only PrimaryEmailPassword
        /// uses the user's own password. Parsing the URL throws for a string that is not an
        /// absolute URI.
        /// </summary>
        internal ICredentials GetCredentials(string ewsUrl, ExchangeServiceResolverArgs args)
        {
            Logger.Trace("Getting credentials for user '{0}' with credential method '{1}'.", args.UserId,
                _configuration.ExchangeWsCredentialMethodExport);
            var url = new Uri(ewsUrl);

            switch (_configuration.ExchangeWsCredentialMethodExport)
            {
                case ExchangeCredentialMethod.PrimaryEmailPassword:
                    return GetCredentialsForUser(url, args.UserEmail, args.UserPassword);
                case ExchangeCredentialMethod.Impersonation:
                case ExchangeCredentialMethod.Delegation:
                    return GetCredentialsForAdmin(url, args.AdminEmail, args.AdminPassword);
                default:
                    // default and invalid values get an empty credential cache return
                    return new CredentialCache();
            }
        }

        private ICredentials GetCredentialsForUser(Uri url, string email, string password)
        {
            // The credential is registered for this URL as prefix and for the configured
            // authentication scheme name. Requests to other hosts or schemes therefore get no
            // match from this cache.
            var credentialCache = new CredentialCache
            {
                {
                    url,
                    _configuration.ExchangeWsAuthenticationMethodExport.ToString(),
                    AutodiscoverHelper.BuildCredential(email, password)
                }
            };
            return credentialCache;
        }

        private ICredentials GetCredentialsForAdmin(Uri url, string email, string password)
        {
            var credentialCache = new CredentialCache
            {
                {
                    url,
                    _configuration.ExchangeWsAuthenticationMethodExport.ToString(),
                    _configuration.ExchangeWsUseLoggedInCredentialsExport
                        ? CredentialCache.DefaultNetworkCredentials
                        : AutodiscoverHelper.BuildCredential(email, password)
                }
            };
            return credentialCache;
        }

        internal static bool MatchesPath(Uri uri, string wellKnownName)
        {
            // A null uri yields a null path, which never equals a non-null name, so the result is
            // false.
            return string.Equals(uri?.LocalPath, wellKnownName, StringComparison.OrdinalIgnoreCase);
        }

        private bool EnsureEndpointViaAutodiscovery(Uri uri, ExchangeServiceResolverArgs args,
            out Service service)
        {
            var candidateServiceUrl = _endpointResolver.ResolveEndpoint(uri.AbsoluteUri, _mode, args);
            // An empty resolver result returns false without touching _processedUrls.
            if (!string.IsNullOrEmpty(candidateServiceUrl) &&
                EnsureValidEndpoint(candidateServiceUrl, args, out service))
            {
                Logger.Debug(
                    $"User '{args.UserId}' - using resolved service Url: {candidateServiceUrl}.");
                return true;
            }

            service = null;
            return false;
        }
    }
}
