/*
 * Obtains an OAuth2 access token for a Google service account by signing its own JWT assertion and
 * posting it to the credential's token server. The credential is built from a certificate or,
 * failing that, a private key. The assertion carries the requested scopes and may name a user to
 * impersonate.
 */
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Requests;
using Google.Apis.Auth.OAuth2.Responses;
using Microsoft.IdentityModel.Tokens;
using NLog;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;

namespace mireza.Migration.Google.Auth
{
    public class CertificateBasedGoogleAccessTokenRequester : IGoogleAccessTokenRequester
    {
        private static readonly Logger _logger = LogManager.GetLogger("CertificateBasedGoogleAccessTokenRequester");

        public async Task<TokenResponse> GetAccessToken(ServiceAccountCredentialArguments credentialArguments, CancellationToken taskCancellationToken)
        {
            _logger.Trace("ServiceAccountEmail:'{0}' UserId :'{1}' Scopes:'{2}' IsExport:'{3}'", credentialArguments.ServiceAccountEmail, credentialArguments.UserId, string.Join(",", credentialArguments.Scopes), credentialArguments.IsExport);

            var initializer = new ServiceAccountCredential.Initializer(credentialArguments.ServiceAccountEmail)
            {
                User = credentialArguments.UserId
            };

            // A certificate takes precedence over a private key; with neither set, the call throws
            // ArgumentException.
            if (credentialArguments.Certificate != null)
            {
                initializer.FromCertificate(credentialArguments.Certificate);                
            }
            else if (credentialArguments.PrivateKey != null)
            {
                initializer.FromPrivateKey(credentialArguments.PrivateKey);                
            }
            else
            {
                throw new System.ArgumentException("No authentication");
            }
            
            var credential = new ServiceAccountCredential(initializer);

            // The credential serves here only as the source of the key, ID, clock and token URL;
            // the signed assertion itself is built below.
            var assertion = GetTokenAssertion(credential, credentialArguments.UserId, credentialArguments.Scopes);

            var request = new GoogleAssertionTokenRequest()
            {
                Assertion = assertion
            };

            // Sends the assertion with the credential's HTTP client and clock; the token response
            // is returned as is and is not cached here.
            return await request.ExecuteAsync(credential.HttpClient, credential.TokenServerUrl, taskCancellationToken, credential.Clock).ConfigureAwait(false);
        }

        private static string GetTokenAssertion(ServiceAccountCredential credential, string subject, IEnumerable<string> scopes)
        {
            var utcNow = credential.Clock.UtcNow;
            var iat = DateTimeToUnixTimeSeconds(utcNow);
            // The assertion is valid for one hour from the current time on the credential's clock.
            var exp = DateTimeToUnixTimeSeconds(utcNow.AddHours(1));

            var claims = new List<Claim> {
            new Claim("iss", credential.Id),
            new Claim("iat", iat.ToString()),
            new Claim("exp", exp.ToString()),
            new Claim("aud", credential.TokenServerUrl),
            new Claim("scope", string.Join(" ",scopes))
        };

            // A null or empty subject leaves out the prn claim, so no user is impersonated and the
            // token is for the service account itself.
            if (!string.IsNullOrEmpty(subject))
            {
                claims.Add(new Claim("prn", subject));
            }

            // Signs with RS256 using the credential's RSA key.
            var signingCredentials = new SigningCredentials(new RsaSecurityKey(credential.Key), "RS256");

            var claimsCollection = claims;
            var signingCredentialsCollection = signingCredentials;
            var jwtSecurityToken = new JwtSecurityToken(claims: claimsCollection, signingCredentials: signingCredentialsCollection);

            return new JwtSecurityTokenHandler().WriteToken(jwtSecurityToken);
        }

        private static long DateTimeToUnixTimeSeconds(DateTime dt)
        {
            // Rounds to the nearest whole second since the Unix epoch; a time 1.6 seconds past the
            // epoch gives 2.
            return (long)Math.Round((dt.ToUniversalTime() - new DateTimeOffset(1970, 1, 1, 0, 0, 0, TimeSpan.Zero)).TotalSeconds);
        }
    }
}
