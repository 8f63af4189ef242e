/*
 * Resolves an Exchange Web Services endpoint for a user from a candidate URL, and tries each
 * distinct URL at most once per resolver instance. In AutoDiscover mode it asks AutodiscoverHelper
 * for the EWS URL from autodiscover. In other modes it resolves the user's service URL with the
 * configured export authentication method and passes the caller's ref status strings through.
 * Callers can tell the results apart: an empty string means the URL was already tried, and null
 * means the attempt threw.
 */
using mireza.Migration.Core;
using mireza.Migration.ExchangeWS.ServiceResolver;
using Independentsoft.Exchange;
using NLog;
using System;
using System.Collections.Generic;

internal sealed class ExchangeEndpointResolver : IEndpointResolver
{
    private readonly Configuration configuration;
    /// <summary>
    /// Case-insensitive, so two URLs that differ only in letter case count as the same URL.
    /// </summary>
    private readonly HashSet<string> endpointChache;

    internal ExchangeEndpointResolver(Configuration config)
    {
        this.configuration = config ?? throw new ArgumentNullException(nameof(config));
        this.endpointChache = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    }

    private static readonly Logger logger = LogManager.GetLogger(nameof(ExchangeEndpointResolver));

    public string ResolveEndpoint(string url, ExchangeServiceResolverMode resolverMode, ExchangeServiceResolverArgs args)
    {
        // These are throwaway ref targets for callers that don't need the error or status details
        // the full overload reports.
        string dummy1 = null;
        string dummy2 = null;
        string dummy3 = null;
        string dummy4 = null;

        return this.ResolveEndpoint(url, resolverMode, args, ref dummy1, ref dummy2, ref dummy3, ref dummy4);
    }

    public string ResolveEndpoint(string url, ExchangeServiceResolverMode resolverMode, ExchangeServiceResolverArgs args, ref string errorMessage, ref string file, ref string statusTile, ref string statusDetail)
    {
        if (endpointChache.Contains(url))
        {
            logger.Warn($"[{args.UserId}] Ignore {url} since we already tested it before.");
            // The empty string, not null, tells the caller this URL was skipped as a repeat rather
            // than failed.
            return string.Empty;
        }

        // mark url as alreay tested
        this.endpointChache.Add(url);

        // The URL is recorded before this attempt, so a URL that throws here is also skipped on
        // later calls.
        try
        {
            logger.Debug($"[{args.UserId}] Try to resolve endpoint for {url}");
            if (resolverMode == ExchangeServiceResolverMode.AutoDiscover)
            {

                return AutodiscoverHelper.GetEwsUrlFromAutodiscover(args.UserEmail, args.AdminEmail, args.AdminPassword, url);
            }
            else
            {
                return AutodiscoverHelper.ResolveUserServiceUrl(
                   this.configuration,
                   args.UserEmail,
                   args.AdminEmail,
                   args.AdminPassword,
                   this.configuration.ExchangeWsAuthenticationMethodExport.ToString(),
                   url,
                   false,
                   ref errorMessage,
                   ref file,
                   ref statusTile,
                   ref statusDetail);
            }

        }
        catch (Exception ex)
        {
            // The exception is logged only at Debug level and is not rethrown.
            logger.Debug($"[{args.UserId}] Resolver mode {resolverMode} threw exception for {url}: {ex.Message}");
            return null;
        }
    }
}
