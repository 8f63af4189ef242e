/*
 * Issues bearer access tokens to automation clients and recovers the caller's identity on later
 * requests. A POST with login and password goes to the injected authentication provider. Only a
 * successful result whose user role is SystemAdmin reaches claims-based token generation. Other
 * outcomes become RFC 7807 Unauthorized exceptions, which the class-level filter renders. Every
 * exception in Token is logged and rethrown. The static UserIdentity helper is what
 * BaseApiController uses to get the caller.
 */
using NLog;
using PoweredBy.Common.User;
using PoweredBy.Web.ZenroVoApi;
using PoweredBy.Web.Controllers.ZenroVoApi;
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Web.Http;

using PoweredBy.Web.RFC7807;

using MelveVia.Grpc.Common.Models;
using PoweredBy.Web.Models.ZenroVoApi;

namespace PoweredBy.Web.Controllers.ZenroVoApi
{
    [RoutePrefix("api/v1/automation/token")]
    [RFC7807ExceptionFilter("AuthenticationApi/AuthenticationApi_")]
    public class AuthenticationApiController : ApiController
    {
        /// <summary>
        /// Set once by the constructor, which rejects null, so Token can call it without checking.
        /// </summary>
        private readonly IAuthenticationProvider _authenticationProvider;
        private static readonly NLog.Logger _logger = LogManager.GetLogger(typeof(AuthenticationApiController).FullName);

        public AuthenticationApiController(IAuthenticationProvider authenticationProvider)
        {
            _authenticationProvider = authenticationProvider ?? throw new ArgumentNullException(nameof(authenticationProvider));
        }

        [Route]
        [HttpPost]
        [AuthorizeAction(AccessLevel.EntireAccess)]
        [Marker]
        public TokenResponseModel Token(TokenRequestModel model)
        {
            try
            {
                // Status.Success decides the path; Value is read only after success has been
                // confirmed.
                ActionResult<UserInfo> actionResult = _authenticationProvider.Authenticate(model.Login, model.Password, string.Empty, string.Empty, false, 5, 60);

                // The provider's own message becomes the problem Detail, so the client sees why
                // authentication failed.
                if (!actionResult.Status.Success)
                {
                    _logger.Info("ERROR: Username or password incorrect '{0}' ... ", model.Login);
                    throw new RFC7807Exception()
                    {
                        ProblemDetails = new RFC7807.RFC7807ProblemDetails(System.Net.HttpStatusCode.Unauthorized)
                        {
                            Title = "User is not authorized",
                            Detail = actionResult.Status.Message
                        }
                    };
                }
                else if (actionResult.Value.Role != UserRole.SystemAdmin)
                {
                    // An authenticated user without the SystemAdmin role gets the same 401 status
                    // as a wrong password, but with no Title or Detail.
                    _logger.Info("ERROR: User {0} is '{1}' and not '{2}' for use this feature.", model.Login, actionResult.Value.Role.ToString(), UserRole.SystemAdmin.ToString());
                    throw new RFC7807Exception(System.Net.HttpStatusCode.Unauthorized);
                }

                _logger.Debug("Authorized user {0}, generating token ...", model.Login);

                // Passing ClaimTypes.Name and ClaimTypes.Role as the name and role claim types
                // makes the identity's Name and role checks resolve from these claims. The project
                // claim carries CustomerId and the user id claim carries UserId.
                string accessToken = AccessTokenUtil.GenerateToken(new ClaimsIdentity(new List<Claim> {
                    new Claim(ClaimTypes.Name, actionResult.Value.Login),
                    new Claim(ClaimTypes.NameIdentifier, actionResult.Value.Login), // read as the subject by AuthenticatorAccessToken
                    new Claim(ClaimTypes.Role, actionResult.Value.Role.ToString()),
                    new Claim(PrincipalData.CLAIM_TYPE_PROJECT, actionResult.Value.CustomerId.ToString()),
                    new Claim(PrincipalData.CLAIM_TYPE_USERID, actionResult.Value.UserId.ToString())
                },
                "Bearer", ClaimTypes.Name, ClaimTypes.Role));

                _logger.Debug("Generated token for user {0} ...", model.Login);

                // ExpireIn is a fixed value written here; it is not read back from the generated
                // token.
                return new TokenResponseModel()
                {
                    ExpireIn = 36000,
                    UserName = actionResult.Value.UserName,
                    AccessToken = accessToken
                };
            }
            catch (Exception ex)
            {
                // This also catches the RFC7807Exceptions thrown above, so those are logged at
                // Error level too. The bare throw keeps the original exception and stack for the
                // filter.
                _logger.Error(ex, "ERROR: Unexpected error in AuthenticationiApi (Token method)");
                throw;
            }
        }

        /// <summary>
        /// Both type checks must pass. An anonymous principal, a principal of another type, or an
        /// identity that is not a UserIdentity all yield a 401.
        /// </summary>
        public static UserIdentity UserIdentity(System.Web.Http.Controllers.HttpRequestContext requestContent)
        {
            if (!(requestContent.Principal is PrincipalData principal))
            {
                throw new RFC7807Exception(System.Net.HttpStatusCode.Unauthorized);
            }
            if (!(principal.Identity is UserIdentity identity))
            {
                throw new RFC7807Exception(System.Net.HttpStatusCode.Unauthorized);
            }
            return identity;
        }
    }
}
