/*
 * Fetches a Google-signed ID token for calling a given API URL with a service account JSON key,
 * and caches it per URL. A cached token is returned while it has more than a minute left.
 * Otherwise a self-signed JWT with target_audience set to the URL is exchanged at the key's token
 * server, and the returned IdToken is stored for 55 minutes.
 */
using mireza.Common;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Requests;
using NLog;
using System.Collections.Concurrent;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Security.Claims;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace mireza.Migration.Google.Auth
{
    public class ServiceAccountOAuth : IServiceAccountOAuth
    {
        /// <summary>
        /// Keys are hashes of the trimmed, lowercased URL, so an entry depends on the URL alone and
        /// is shared by every service account JSON passed to this instance.
        /// </summary>
        private readonly ConcurrentDictionary<string, NamedTimestamp> tokenCache = new ConcurrentDictionary<string, NamedTimestamp>();

        private static Logger _logger = LogManager.GetLogger("ServiceAccountOAuth");

        /// <summary>
        /// Funktion für OAuth Authentication von Service Account
        /// </summary>
        /// <param name="serviceAccountJSon"></param>
        /// <param name="apiUrl"></param>
        /// <returns>Bearer Token</returns>
        public async Task<string> GetAccessToken(string serviceAccountJSon, string apiUrl)
        {
            ThrowIf.Argument.IsEmpty(serviceAccountJSon, nameof(serviceAccountJSon));
            ThrowIf.Argument.IsEmpty(apiUrl, nameof(apiUrl));

            _logger.Trace("apiUrl:'{0}'", apiUrl);

            var hashedApiUrlContent = GetHashedApiUrlContent(apiUrl);

            // A token fetched at minute 0 is stored with an expiry at minute 55 and reused while
            // the current time is before minute 54, when fewer than 60 seconds would remain.
            if (this.tokenCache.TryGetValue(hashedApiUrlContent, out NamedTimestamp cached))
            {
                // Value valid for 60 seconds extra
                if (System.DateTime.UtcNow.AddSeconds(60) < cached.GetTimestamp())
                {
                    _logger.Trace("Existing access token");

                    // Token in diesem Durchlauf zuvor schon erhalten
                    return cached.GetName();
                }
            }
        
            // The JSON text is wrapped in a UTF-8 stream because FromServiceAccountData reads from
            // a stream.
            using (var sourceStream = new MemoryStream(Encoding.UTF8.GetBytes(serviceAccountJSon)))
            {
                var cred = ServiceAccountCredential.FromServiceAccountData(sourceStream);

                if (cred != null)
                {
                    var jwtEncodedAssertion = GetTokenAssertion(cred, apiUrl);

                    var request = new GoogleAssertionTokenRequest()
                    {
                        Assertion = jwtEncodedAssertion
                    };

                    var response = await request.ExecuteAsync(cred.HttpClient, cred.TokenServerUrl, CancellationToken.None, cred.Clock).ConfigureAwait(false);

                    if (response != null)
                    {
                        // The IdToken of the response, not its access token field, is what gets
                        // cached and returned.
                        var accessToken = response.IdToken;

                        // Cache it for (almost) the entire valid time.
                        this.tokenCache[hashedApiUrlContent] = new NamedTimestamp(accessToken, System.DateTime.UtcNow.AddMinutes(55));

                        _logger.Trace("Fetch new access token");
                        return accessToken;
                    }
                }
            }

            // Reached when the credential or the response is null; callers then receive null and
            // nothing is cached.
            return null;
        }

        /// <summary>
        /// Here the service account is its own principal, and the API URL goes into the
        /// target_audience claim.
        /// </summary>
        private string GetTokenAssertion(ServiceAccountCredential credential, string subject)
        {
            // The credential's clock supplies iat and exp, so the assertion's one-hour window
            // follows the same clock the token request uses.
            var utcNow = credential.Clock.UtcNow;

            long now = DateTimeToUnixTimeSeconds(utcNow);
            long expiry = DateTimeToUnixTimeSeconds(utcNow.AddMinutes(60));

            // prn names the service account itself, so no other user is impersonated.
            var claims = new Claim[] {
                new Claim("iss", credential.Id),
                new Claim("prn",credential.Id),
                new Claim("iat", now.ToString()),
                new Claim("exp", expiry.ToString()),
                new Claim("aud",credential.TokenServerUrl),
                new Claim("target_audience",subject)
            };

            var signingCredentials = new Microsoft.IdentityModel.Tokens.SigningCredentials(new Microsoft.IdentityModel.Tokens.RsaSecurityKey(credential.Key), "RS256");

            var claimsCollection = claims;
            var signingCredentialsCollection = signingCredentials;

            var jwtSecurityToken = new JwtSecurityToken(claims: claimsCollection, signingCredentials: signingCredentialsCollection);

            return new JwtSecurityTokenHandler().WriteToken(jwtSecurityToken);
        }

        private static long DateTimeToUnixTimeSeconds(System.DateTime dt)
        {
            return (long)System.Math.Round((dt.ToUniversalTime() - new System.DateTimeOffset(1970, 1, 1, 0, 0, 0, System.TimeSpan.Zero)).TotalSeconds);
        }

        /// <summary>
        /// Lowercase + SHA1 hash
        /// </summary>
        /// <param name="apiUrl"></param>
        /// <returns></returns>
        private static string GetHashedApiUrlContent(string apiUrl)
        {
            return StringUtil.SHA1(apiUrl.Trim().ToLower());
        }
    }
}
