/*
 * Builds an authenticated EWS service for an exported mailbox from the migration configuration and
 * per-target arguments. ResolveService uses a configured direct EWS URL untested. Otherwise it
 * requires an autodiscovery URI, and it either runs MakeService or, when caching is allowed, reads
 * or writes the discovered URL in a cache keyed by that URI. MakeService walks a fixed list of
 * candidate URLs. It sends each one through TryCreateAndTestEndpoint, which builds credentials
 * with GetCredentials, creates the service with CreateAuthenticatedService and checks it with the
 * endpoint tester. The set of probed URLs is instance state that every call on the instance
 * shares.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using Independentsoft.Exchange;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace mireza.Migration.ExchangeWS.ServiceResolver
{
    /// <summary>
    /// Picks an EWS endpoint, tests it once per URL within one resolution, and builds
    /// credentials for it. A URL that failed is not tried again in the same resolution.
    /// </summary>
    public class ExchangeServiceResolver
    {
        /// <summary>
        /// This path is tested as-is when the discovery URI already ends in it. Without its leading
        /// slash, it is also resolved against the discovery URI to build a fallback endpoint.
        /// </summary>
        private const string ServicesPath = "/ews/exchange.asmx";

        private readonly Configuration _configuration;
        private readonly IEndpointResolver _endpointResolver;
        private readonly IEndpointTester _endpointTester;
        private readonly ExchangeServiceResolverMode _mode;
        /// <summary>
        /// Holds the URLs tried during the current MakeService call, compared ignoring case, so
        /// URLs that differ only in letter case count as one probe. MakeService clears it at its
        /// start, so a URL eliminated for one target can be tried again for the next.
        /// </summary>
        private readonly HashSet<string> _probedUrls;
        private static readonly Logger _logger = LogManager.GetLogger(nameof(ExchangeServiceResolver));

        /// <summary>
        /// Holds the paths probed on the discovery host. Each starts with a slash, so combining it
        /// with the host replaces the discovery URI's whole path.
        /// </summary>
        private readonly string[] _knownPaths = { "/ews/exchange.asmx", "/exchange.asmx" };

        /// <summary>
        /// Create an Exchange Service resolver
        /// </summary>
        /// <param name="configuration">The migration configuration parameters</param>
        /// <param name="endpointResolver">Endpoint resolver to be used (autodiscover)</param>
        /// <param name="endpointTester">Resolved endpoint tester</param>
        public ExchangeServiceResolver(Configuration configuration,
            IEndpointResolver endpointResolver,
            IEndpointTester endpointTester)
        {
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _endpointResolver = endpointResolver ?? throw new ArgumentNullException(nameof(endpointResolver));
            _endpointTester = endpointTester ?? throw new ArgumentNullException(nameof(endpointTester));
            _probedUrls = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // The mode handed to the endpoint resolver is fixed here from the export platform. A
            // platform that is not 2007, not newer than 2007 and not the Google migration throws,
            // so no resolver can be built for it.
            var platformExport = _configuration.MigrationPlatform;
            if (platformExport == MigrationPlatformExport.Exchange2007)
            {
                _mode = ExchangeServiceResolverMode.Exchange2007;
            }
            else if (PlatformVersionHelper.IsExchangeWSExportVersionNewerThan2007(platformExport) || platformExport == MigrationPlatformExport.GoogleAppsMigration)
            {
                _mode = ExchangeServiceResolverMode.Exchange2010OrLater;
            }
            else
            {
                throw new NotSupportedException("We can't work out what Exchange server we are connecting too!");
            }
        }

        #region service creation

        /// <summary>
        /// Resolves the exported user's service and wraps it for the export calls, with the retry
        /// count, timeout and wait of the configuration. The mailbox service is resolved whether or
        /// not sites are processed too.
        /// </summary>
        public ExchangeService Initialize(ExchangeServiceResolverArgs args, bool processSites)
        {
            _logger.Debug("Initialize export service for {0} (sites: {1})", args.UserId, processSites);
            return new ExchangeService(new ExchangeServiceConfiguration
            {
                Service = ResolveService(args),
                UserEmail = args.UserEmail,
                UserId = args.UserId,
                RetryCount = _configuration.ExchangeWsRetryCount,
                Timeout = _configuration.ExchangeWsTimeout,
                MaxWait = _configuration.ExchangeWsMaxWaitTime,
                Export = true
            });
        }

        /// <summary>
        /// Resolve an authenticated Exchange EWS service
        /// </summary>
        /// <param name="args">Resolver arguments</param>
        /// <returns>Authenticated Exchange Service</returns>
        public IAuthenticatedService ResolveService(ExchangeServiceResolverArgs args)
        {
            // ok, attempt 1, was there a defined EWS endpoint?
            string ewsDirectUrl = _configuration.ExchangeWsDirectEWSUrlExport;
            // A configured direct URL takes priority over autodiscovery. It bypasses the endpoint
            // tester and the probed set.
            if (!string.IsNullOrEmpty(ewsDirectUrl))
            {
                _logger.Debug("Creating authenticated service via directly defined EWSURL app setting for user {0}", args.UserId);
                ICredentials iCreds = GetCredentials(ewsDirectUrl, args);
                return CreateAuthenticatedService(ewsDirectUrl, iCreds, args);
            }

            // no point using autodiscover if EWS path is pre-configured
            string autoDiscoveryUri = _configuration.ExchangeWsAutoDiscoveryUrlExport;
            // Reached only when no direct URL is set, so at least one of the two settings must be
            // filled in.
            if (string.IsNullOrEmpty(autoDiscoveryUri))
            {
                throw new ExchangeServerException("Discovery URI was not defined, make sure at least ExchangeWS_AutoDiscoveryURLExport or ExchangeWS_DirectEWSURLExport is populated.");
            }

            // should we use a cached endpoint ?
            if (!args.UseServiceUrlCache)
            {
                // With caching off, every call probes afresh, and nothing is read from or written
                // to the cache.
                return MakeService(autoDiscoveryUri, args);
            }

            _logger.Debug("Using Autodiscover endpoint as no EWSDirectEWSUrlExport was defined for the user");
            // The load, the lookup, the probe and the save run as one delegate passed to
            // MutexLocker.LockAndExecute under the name ExchangeAutoDiscover.
            return MutexLocker.LockAndExecute(() =>
            {
                var internalDictionaryCache = new InternalDictionaryCache(_configuration, nameof(ExchangeServiceResolver));
                internalDictionaryCache.Load();
                // A cached URL, keyed by the autodiscovery URI, is used as-is: it is not passed to
                // the endpoint tester.
                if (internalDictionaryCache.Items.ContainsKey(autoDiscoveryUri))
                {
                    string cachedValue = internalDictionaryCache.Items[autoDiscoveryUri];
                    _logger.Debug("Constructing exchange ews service from cached url {0}", cachedValue);
                    ICredentials iCreds = GetCredentials(cachedValue, args);
                    return CreateAuthenticatedService(cachedValue, iCreds, args);
                }

                // look it up in autodiscover
                var service = MakeService(autoDiscoveryUri, args);

                // Items is replaced by a one-entry dictionary, so the data Save writes does not
                // keep entries loaded for other autodiscovery URIs. This line is reached only
                // after MakeService returns; a failed resolution throws first and saves nothing.
                internalDictionaryCache.Items = new Dictionary<string, string>
                    { {autoDiscoveryUri, service.Url}};
                internalDictionaryCache.Save();

                return service;
            }, "ExchangeAutoDiscover", - 1);

        }

        /// <summary>
        /// Returns the first candidate that passes TryCreateAndTestEndpoint, in this order. First,
        /// the discovery URI itself, if its path is ServicesPath. Next, the resolver's answer for
        /// the discovery URI, if it sits on a known path. Then the resolver's answer for each known
        /// path on the same host, followed by the resolver's answer for the discovery URI once
        /// more. After that, the discovery URI with ews/exchange.asmx resolved relative to it, and
        /// last a fixed hosted endpoint. Any URL that comes up twice is skipped, and if all of them
        /// fail the method throws.
        /// </summary>
        private IAuthenticatedService MakeService(string autoDiscoveryUri, ExchangeServiceResolverArgs args)
        {
            // Cleared first so that the probed set covers only this resolution.
            _probedUrls.Clear();
            var discoveryUri = new Uri(autoDiscoveryUri);
            _logger.Debug("MakeService: [{0}] discovery uri={1}", args.UserId, discoveryUri);

            // 1. Honor explicit path provided by admin
            IAuthenticatedService service;

            // The match is on LocalPath and ignores case, so a discovery URI that already points
            // at /ews/exchange.asmx is tested directly. A pass returns before the resolver is ever
            // called.
            if (IsPathMatch(discoveryUri, ServicesPath))
            {
                if (TryCreateAndTestEndpoint(discoveryUri.AbsoluteUri, args, out service))
                {
                    _logger.Debug("MakeService: [{0}] testing services uri (given in discovery uri) {1}", args.UserId, discoveryUri);
                    return service;
                }
            }

            // let's try discovery resolver (once)
            _logger.Debug("MakeService: [{0}] testing well known services paths for discovery uri {1}", args.UserId, discoveryUri);
            var host = discoveryUri;
            string known = null;
            // Discovery uri already points at a well-known path
            if (_knownPaths.Any(p => IsPathMatch(host, p)))
            {
                // The resolver is consulted here only when the discovery URI is on a known path. A
                // null or empty answer falls through to the next step.
                known = _endpointResolver.ResolveEndpoint(discoveryUri.AbsoluteUri, _mode, args);
                if (!string.IsNullOrEmpty(known) && TryCreateAndTestEndpoint(known, args, out service))
                {
                    _logger.Debug("MakeService: [{0}] testing resolved endpoint {1}", args.UserId, known);
                    return service;
                }
            }

            // Probe well-known paths directly on same host
            foreach (var p in _knownPaths)
            {
                var candidate = new Uri(host, p); // host + "/ews/exchange.asmx"
                _logger.Debug("MakeService: [{0}] testing well known services paths for discovery uri {1}", args.UserId, candidate.AbsoluteUri);
                known = _endpointResolver.ResolveEndpoint(candidate.AbsoluteUri, _mode, args);
                if (!string.IsNullOrEmpty(known) && TryCreateAndTestEndpoint(known, args, out service))
                {
                    _logger.Debug("MakeService: [{0}] testing resolved endpoint {1}", args.UserId, known);
                    return service; 
                }
            }

            // Give the provided discovery Uri ONE chance (it might be configured to trigger a service autodiscover)
            _logger.Debug("MakeService: [{0}] probed paths didn't work, testing user passed in discovery uri: {1}", args.UserId, discoveryUri.AbsoluteUri);
            // The resolver is asked again with the discovery URI. If its answer was already probed
            // above, TryCreateAndTestEndpoint rejects it without testing it again.
            known = _endpointResolver.ResolveEndpoint(discoveryUri.AbsoluteUri, _mode, args);
            if (!string.IsNullOrEmpty(known) && TryCreateAndTestEndpoint(known, args, out service))
            {
                _logger.Debug("MakeService: [{0}] testing resolved endpoint {1}", args.UserId, known);
                return service;
            }

            // Build the services endpoint if the given URI is just the host
            var serviceEndpointUri = new Uri(discoveryUri, ServicesPath.Substring(1));
            _logger.Debug("MakeService: [{0}] testing expected constructed service endpoint: {1}", args.UserId, serviceEndpointUri.AbsoluteUri);
            if (TryCreateAndTestEndpoint(serviceEndpointUri.AbsoluteUri, args, out service))
            {
                _logger.Debug("MakeService: [{0}] constructed service endpoint succeeded: {1}", args.UserId, serviceEndpointUri.AbsoluteUri);
                return service;
            }

            // as a last ditch effort, try the O365 endpoint
            const string forcedUri = "https://outlook.office365.com/ews/exchange.asmx";
            // This fixed final candidate is tried with credentials built for its own URI, like
            // every other candidate.
            var forcedEndpointUri = new Uri(forcedUri);
            if (TryCreateAndTestEndpoint(forcedEndpointUri.AbsoluteUri, args, out service))
            {
                _logger.Debug("MakeService: [{0}] hard coding last ditch effort at an O365 endpoint: {1}", args.UserId, forcedEndpointUri.AbsoluteUri);
                return service;
            }
            // Otherwise fail.
            _logger.Error("MakeService: Could not resolve/test an EWS endpoint after probing known paths.", args.UserId, discoveryUri);
            // A total failure surfaces as ExchangeServerException.
            throw new ExchangeServerException("Endpoint resolution/testing failed for EWS. Verify autodiscover URL, credentials, and required permissions.");
        }

        /// <summary>
        /// The URL is marked as probed before the test runs, so a URL that throws is also excluded
        /// from later attempts of this resolution. Returns false with a null service on any failure.
        /// </summary>
        private bool TryCreateAndTestEndpoint(string url, ExchangeServiceResolverArgs args, out IAuthenticatedService service)
        {
            // The lookup ignores letter case, following the set's comparer.
            if (_probedUrls.Contains(url))
            {
                _logger.Warn("TryCreateAndTestEndpoint: [{0}] URL was already previously probed and eliminated: {1}", args.UserId, url);
                service = null;
                return false;
            }

            _probedUrls.Add(url);
            // GetCredentials runs outside the try. If the Uri constructor rejects the URL, the
            // exception leaves this method and MakeService, but the URL has already been added to
            // the set.
            var iCreds = GetCredentials(url, args);
            try
            {
                var attemptedService = CreateAuthenticatedService(url, iCreds, args);
                // When the tester returns false, the code falls through to the shared false return
                // without logging a warning.
                if (_endpointTester.TestConnection(attemptedService, args))
                {
                    service = attemptedService;
                    return true;
                }
            }
            catch (Exception e)
            {
                _logger.Warn("TryCreateAndTestEndpoint: [{0}] URL was eliminated: \"{1}\": because of error {2}", args.UserId, url, e.Message);
                service = null;
            }
            service = null;
            return false;
        }

        /// <summary>
        /// Compares only the decoded path, ignoring case, host and query. A null Uri gives a null
        /// path, which matches only a null path argument.
        /// </summary>
        internal static bool IsPathMatch(Uri uri, string path) => string.Equals(uri?.LocalPath, path, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Group and User types are always impersonated. Other types are impersonated when the
        /// credential method is NotSet, except when delegation is on with non-modern
        /// authentication. UseModernAuthentication is read only when UseDelegation is true. For
        /// example, a public folder with delegation and non-modern authentication is not
        /// impersonated, while a null user type without delegation under NotSet is.
        /// </summary>
        private IAuthenticatedService CreateAuthenticatedService(string url, ICredentials iCredentials, ExchangeServiceResolverArgs args)
        {
            IAuthenticatedService exchService = new AuthenticatedService(_configuration, url, iCredentials, args.AuthenticationConfiguration);
            if (args.UserType == UserType.Group || args.UserType == UserType.User
                                                || (!(args.UseDelegation && !args.AuthenticationConfiguration.UseModernAuthentication)
                                                    && _configuration.ExchangeWsCredentialMethodExport == ExchangeCredentialMethod.NotSet))
                exchService.ApplyImpersonation(args.UserId, args.UserEmail, args.UserType);

            // The request version comes from the configuration for the export direction, not from
            // anything learned while probing.
            exchService.RequestServerVersion = ExchangeVersionMapper.Map(_configuration, Direction.Export);

            _logger.Debug("CreateExchangeService: using Exchange version {0} to create service", exchService.RequestServerVersion);

            exchService.PreAuthenticate = true;
            return exchService;
        }

        #endregion

        #region creds

        /// <summary>
        /// Each credential is registered in a CredentialCache for this URI and under the configured
        /// authentication method's name. It is therefore offered only to requests under that URI
        /// prefix that use that scheme, which is why credentials are rebuilt for every candidate
        /// URL. NotSet is handled like the administrative method, and any other method gets an
        /// empty cache.
        /// </summary>
        internal ICredentials GetCredentials(string ewsUrl, ExchangeServiceResolverArgs args)
        {
            _logger.Trace("BuildCredentialsFromWs: [{0}] credential method is {1}", args.UserId, _configuration.ExchangeWsCredentialMethodExport);

            var uri = new Uri(ewsUrl);

            switch (_configuration.ExchangeWsCredentialMethodExport)
            {
                case ExchangeCredentialMethod.ImpersonateUsingLoggedInUser:
                    return GetImpersonatingCredentialsForLoggedInUser(uri, args.UserEmail, args.UserPassword);
                case ExchangeCredentialMethod.ImpersonateUsingAdministrativeUser:
                case ExchangeCredentialMethod.NotSet:
                    return GetImpersonatingCredentialsForAdministrativeUser(uri, args.AdminEmail, args.AdminPassword);
                default:
                    return new CredentialCache();
            }
        }

        private ICredentials GetImpersonatingCredentialsForLoggedInUser(Uri uri, string userEmail, string userPassword)
        {
            var credentialCache = new CredentialCache();
            credentialCache.Add(uri, _configuration.ExchangeWsAuthenticationMethodExport.ToString(), AutodiscoverHelper.BuildCredential(userEmail, userPassword));
            return credentialCache;
        }

        private ICredentials GetImpersonatingCredentialsForAdministrativeUser(Uri uri, string adminEmail, string adminPassword)
        {
            var credentialCache = new CredentialCache();
            // When the logged-in-credentials setting is on, the process's default network
            // credentials replace the admin email and password.
            credentialCache.Add(uri, _configuration.ExchangeWsAuthenticationMethodExport.ToString(),
                _configuration.ExchangeWsUseLoggedInCredentialsExport
                    ? CredentialCache.DefaultNetworkCredentials
                    : AutodiscoverHelper.BuildCredential(adminEmail, adminPassword));
            return credentialCache;
        }

        #endregion creds
    }
}
