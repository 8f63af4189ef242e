/*
 * Turns a bearer token into a PrincipalData for the request. The signing key is chosen by request
 * path, and the token is validated through AccessTokenUtil. The name-identifier, name, sid and
 * SessionId claims are then read, the last two as GUIDs. Every failure becomes a 401
 * RFC7807Exception, and an expired token gets its own message apart from the generic one.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using Microsoft.IdentityModel.Tokens;
using NLog;
using PoweredBy.Web.RFC7807;

namespace PoweredBy.Web.ZenroVoApi
{
    public class AuthenticatorAccessToken : IAuthenticatorAccessToken
    {
        private static readonly Logger Logger = LogManager.GetLogger(nameof(AuthenticatorAccessToken));

        /// <summary>
        /// Validates a given encrypted authorization parameter.
        /// </summary>
        /// <param name="authorizationParameter">
        /// The authorization Parameter.
        /// </param>
        /// <param name="request">
        ///     Current Request
        /// </param>
        /// <exception cref="RFC7807Exception">
        ///  throws 401 (missing or invalid authentication parameter) 
        /// </exception>
        /// <returns>
        /// Returns <see cref="PrincipalData" /> if authentication is successful
        /// </returns>
        public PrincipalData Authenticate(string authorizationParameter, HttpRequestMessage request)
        {
            PrincipalData principal;
            try
            {
                // Paths under /api/commands, in any letter case, are checked against the command
                // key, and all others against the API key. The test is a plain prefix, so
                // /api/commandsx also matches.
                var isCommandKey = request.RequestUri.AbsolutePath.StartsWith("/api/commands", StringComparison.InvariantCultureIgnoreCase);
                var claimsPrincipal = AccessTokenUtil.ValidateToken(authorizationParameter, isCommandKey);
                // First throws InvalidOperationException when a claim is missing, and the general
                // catch turns that into a 401.
                var subject = claimsPrincipal.Claims.First(e => e.Type == ClaimTypes.NameIdentifier).Value;
                var name = claimsPrincipal.Claims.First(e => e.Type == ClaimTypes.Name).Value;

                // Sid and SessionId must parse as GUIDs. The two 401s thrown here are caught by
                // the general catch below and rethrown as a new 401 with the same message.
                if (!Guid.TryParse(claimsPrincipal.Claims.First(e => e.Type == ClaimTypes.Sid).Value, out var id))
                {
                    throw new RFC7807Exception(HttpStatusCode.Unauthorized, request.RequestUri, "missing or invalid authentication parameter");
                }
                if (!Guid.TryParse(claimsPrincipal.Claims.First(e => e.Type == "SessionId").Value, out var sessionId))
                {
                    throw new RFC7807Exception(HttpStatusCode.Unauthorized, request.RequestUri, "missing or invalid authentication parameter");
                }
                Logger.Debug("user authenticated as {User}, customer {Customer}",
                    subject, name);

                principal = new PrincipalData(new UserIdentity(id, sessionId, subject));
            }
            catch (SecurityTokenInvalidLifetimeException e)
            {
                Logger.Error(e, "The authorization token has expired.");
                throw new RFC7807Exception(HttpStatusCode.Unauthorized, request.RequestUri, "The authorization token has expired.");
            }
            catch (Exception e)
            {
                Logger.Error(e, "Error on access token");
                throw new RFC7807Exception(HttpStatusCode.Unauthorized, request.RequestUri, "missing or invalid authentication parameter");
            }

            return principal;
        }
    }
}
