/*
 * Gets an app-only access token for the configured Exchange domain. GetExchangeTokenAsync passes
 * the Exchange domain as the resource to GetTokenAsync, which calls GetM365Token; that method
 * calls GetAuthority, which in turn calls GetTokenEndpoint to read the tenant's OpenID
 * configuration. The discovered endpoint becomes the authority for an ADAL token request signed
 * with the app's certificate. The token is returned with its UTC expiry and a SHA1 key built from
 * the configuration. No state is kept between calls, so every token request repeats the discovery
 * step.
 */
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.CustomExceptions;
using mireza.Migration.Core.OAuth.Microsoft;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using RestSharp;

namespace mireza.Migration.ExchangeWS.Credentials
{
    public class OAuthTokenGenerator : IOAuthTokenGenerator
    {
        public OAuthTokenGenerator()
        {
        }

        public async Task<MicrosoftAccessTokenData> GetExchangeTokenAsync(AuthenticatedServiceConfiguration configuration)
        {
            return await GetTokenAsync(configuration, configuration.ExchangeDomain);
        }

        private async Task<MicrosoftAccessTokenData> GetTokenAsync(AuthenticatedServiceConfiguration configuration, string resource)
        {
            // The key depends only on configuration and resource, so it is computed before any
            // network call.
            var tokenKey = TokenKey(configuration, resource);

            var result = await GetM365Token(configuration, resource);

            // A null result and a missing token both surface as ObtainTokenAccessException.
            if (result is null || string.IsNullOrEmpty(result.AccessToken))
            {
                throw new ObtainTokenAccessException(Resources.Api_ExchangeToken_Exception);
            }

            var accessToken = new MicrosoftAccessTokenData
            {
                AccessToken = result.AccessToken,
                ExpiredAtUtc = result.ExpiresOn.UtcDateTime,
                Key = tokenKey
            };

            return accessToken;
        }

        public string TokenKey(AuthenticatedServiceConfiguration configuration, string resource = null)
        {
            // A null or empty resource falls back to ExchangeDomain, so TokenKey(c) and
            // TokenKey(c, c.ExchangeDomain) hash to the same key.
            if (string.IsNullOrEmpty(resource))
            {
                resource = configuration.ExchangeDomain;
            }

            // For resource R, domain D, app A and Exchange domain E, the hashed text is
            // "R:D:A:E:Application".
            return StringUtil.SHA1(string.Format("{0}:{1}:{2}:{3}:{4}", resource, configuration.Domain, configuration.AppId, configuration.ExchangeDomain, "Application"));
        }

        public async Task<Uri> GetTokenEndpoint(string domain)
        {
            var client = new RestClient(new UriBuilder(Uri.UriSchemeHttps, "login.windows.net").Uri);
            var request = new RestRequest(domain + "/.well-known/openid-configuration", Method.GET);

            request.AddHeader("User-Agent", VersionHelper.GetUserAgent());

            var response = await client.ExecuteAsync<AuthorityResponse>(request);

            // response.Data is read only after a 200 status, and any other status throws with the
            // code, description and domain.
            if (response.StatusCode != HttpStatusCode.OK)
                throw new ExchangeWSExporterException(string.Format("There was a problem detecting the token_endpoint.  [Code: {0}][Description: {1}][Domain: {2}]", response.StatusCode, response.StatusDescription, domain));

            return new Uri(response.Data.token_endpoint);
        }

        private async Task<AuthenticationResult> GetM365Token(AuthenticatedServiceConfiguration configuration, string resource)
        {
            var authority = await GetAuthority(configuration.Domain);

            // The false argument turns off ADAL authority validation for the discovered authority.
            var authenticationContext = new AuthenticationContext(authority, false);
            var certificate = CertificateHelper.X509Certificate2(configuration.Configuration, configuration.CertificatePath, configuration.CertificatePassword);
            var certAssertion = new ClientAssertionCertificate(configuration.AppId, certificate);

            return await authenticationContext.AcquireTokenAsync(resource, certAssertion);
        }

        private async Task<string> GetAuthority(string domain)
        {
            var tokenEndpoint = await GetTokenEndpoint(domain);

            var tenant = tokenEndpoint.Segments.Length > 1 ? tokenEndpoint.Segments[1] : string.Empty;

            return string.Concat(tokenEndpoint.Scheme, Uri.SchemeDelimiter, tokenEndpoint.Host, "/", tenant);
        }
    }
}
