using System;
using System.Collections.Generic;

using mireza.Migration.Core;
using mireza.Migration.ExchangeWS.ServiceResolver;

/// <summary>
/// Simple Exchange service endpoint resolver.
/// </summary>
internal sealed class ConfigurationCredentials : IEndpointResolver
{
    private static readonly NLog.Logger logger = NLog.LogManager.GetLogger(ResourceTextLookup.LookupString(-1681617162));

    private readonly Configuration configuration;
    /// <summary>
    /// URIs already tried persist for the life of this instance and are compared
    /// case-insensitively.
    /// </summary>
    private readonly HashSet<string> attemptedUris;

    /// <summary>
    /// Simple Exchange service endpoint resolver.
    /// </summary>
    /// <param name="configuration"></param>
    internal ConfigurationCredentials(Configuration configuration)
    {
        if (configuration == null)
        {
            throw new ArgumentNullException(ResourceTextLookup.LookupString(-1681617173));
        }

        this.configuration = configuration;
        attemptedUris = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Resolves Exchange EWS service endpoint for the specified user and resolver configuration.
    /// Each URI is tried only once.
    /// </summary>
    /// <param name="cookieUri">Cookies URI.</param>
    /// <param name="mode">Mode to use for endpoint resolution.</param>
    /// <param name="args">Contains data to construct and execute resolution request.</param>
    /// <returns>Exchange service endpoint.</returns>
    public string ResolveEndpoint(
        string cookieUri,
        ExchangeServiceResolverMode mode,
        ExchangeServiceResolverArgs args)
    {
        // This overload throws away the values that discovery would return through the ref
        // parameters.
        var authenticationUrl = (string)null;
        var leftPartMailAddress = (string)null;
        var maxRetries = (string)null;
        var retryDelayMs = (string)null;

        return ResolveEndpoint(cookieUri, mode, args, ref authenticationUrl, ref leftPartMailAddress, ref maxRetries, ref retryDelayMs);
    }

    public string ResolveEndpoint(
        string cookieUri,
        ExchangeServiceResolverMode mode,
        ExchangeServiceResolverArgs args,
        ref string authenticationUrl,
        ref string leftPartMailAddress,
        ref string maxRetries,
        ref string retryDelayMs)
    {
        // A repeated URI returns an empty string, while a failed attempt returns null, so the two
        // outcomes stay distinguishable.
        if (attemptedUris.Contains(cookieUri))
        {
            logger.Warn(ResourceTextLookup.LookupString(-1681617190), args.UserId, cookieUri);
            return string.Empty;
        }

        // The URI is recorded before the attempt, so a URI that throws is not retried either.
        attemptedUris.Add(cookieUri);

        try
        {
            logger.Debug(ResourceTextLookup.LookupString(-1681617305), args.UserId, cookieUri);

            // Only non-basic modes go through DiscoverUserSettings, which can fill the ref values.
            // Exchange 2007 knows only the plain (POX) autodiscover, not GetUserSettings.
            if (mode == ExchangeServiceResolverMode.Exchange2007)
            {
                return AutodiscoverHelper.DiscoverEwsUrl(args.UserEmail, args.AdminEmail, args.AdminPassword, cookieUri);
            }

            return AutodiscoverHelper.DiscoverUserSettings(configuration, args.UserEmail, args.AdminEmail, args.AdminPassword, configuration.ExchangeWsAuthenticationMethodExport.ToString(), cookieUri, false, ref authenticationUrl, ref leftPartMailAddress, ref maxRetries, ref retryDelayMs);
        }
        catch (Exception ex)
        {
            // Errors are logged at Debug level only, and null is returned.
            logger.Debug(ResourceTextLookup.LookupString(-1681617406), args.UserId, cookieUri, ex.Message);
            return null;
        }
    }
}
