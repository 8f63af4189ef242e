/*
 * Endpoint resolution contracts for Exchange Web Services. A resolver turns a URL into an endpoint
 * according to a mode, and a tester checks a connection through an authenticated service.
 */
using Independentsoft.Exchange;
using mireza.Migration.Core;
using mireza.Migration.ExchangeWS.ServiceResolver;

namespace mireza.Migration.ExchangeWS.ServiceResolver
{
    public enum ExchangeServiceResolverMode
    {
        Exchange2007,
        Exchange2010OrLater,
        /// <summary>Endpoint found by SOAP autodiscovery.</summary>
        DiscoverySoap,
        /// <summary>Endpoint built from the configured URL placeholders (Google Workspace imports).</summary>
        Placeholders,
    }

    public interface IEndpointTester
    {
        bool TestConnection(IAuthenticatedService service, ExchangeServiceResolverArgs args);
    }

    public interface IEndpointResolver
    {
        string ResolveEndpoint(string url, ExchangeServiceResolverMode mode, ExchangeServiceResolverArgs args);

        /// <summary>
        /// This overload also returns auth methods, legacy DN, display name and internal mailbox
        /// server through ref parameters, so the caller's variables may be overwritten.
        /// </summary>
        string ResolveEndpoint(string url, ExchangeServiceResolverMode mode, ExchangeServiceResolverArgs args,
          ref string authMethods,
          ref string userLegacyDn,
          ref string userDisplayName,
          ref string internalMailboxServer);
    }
}
