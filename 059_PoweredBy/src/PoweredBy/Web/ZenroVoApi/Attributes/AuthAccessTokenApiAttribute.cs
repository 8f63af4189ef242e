/*
 * Rejects an API action with 401 unless the request carries a bearer token, and otherwise sets the
 * request principal through AuthenticatorAccessToken, which must be assigned before the filter
 * runs. Any exception is logged and rethrown unchanged, including a 401 raised here or by the
 * authenticator.
 */
namespace PoweredBy.Web.ZenroVoApi.Attributes
{
    using System;
    using System.Net;
    using System.Web.Http.Filters;
    using NLog;
    using PoweredBy.Web.RFC7807;

    /// <inheritdoc />
    /// <summary>
    /// The authorization access.
    /// </summary>
    public class AuthAccessTokenApiAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// The _logger.
        /// </summary>
        private static readonly Logger _logger = LogManager.GetLogger(nameof(AuthAccessTokenApiAttribute));

        /// <summary>
        /// The _authenticator access token.
        /// </summary>
        private IAuthenticatorAccessToken authenticatorAccessToken;

        /// <summary>
        /// Gets or sets the authenticator access token.
        /// </summary>
        public IAuthenticatorAccessToken AuthenticatorAccessToken
        {
            get => this.authenticatorAccessToken;
            set => this.authenticatorAccessToken = value;
        }

        /// <inheritdoc />
        /// <summary>
        /// The on action executing.
        /// </summary>
        /// <param name="context">
        /// The context.
        /// </param>
        public override void OnActionExecuting(System.Web.Http.Controllers.HttpActionContext context)
        {
            try
            {
                var request = context.Request;
                var authorizationHeader = request.Headers.Authorization;
                // The scheme check ignores case, so Bearer and BEARER both pass. A missing
                // Authorization header also gets 401.
                if ((authorizationHeader == null) ||
                    (string.Compare(authorizationHeader.Scheme, "bearer",
                        StringComparison.InvariantCultureIgnoreCase) != 0))
                {
                    throw new RFC7807Exception(HttpStatusCode.Unauthorized, request.RequestUri, "action requires an authentication token"); 
                }

                var authorizationParameter = authorizationHeader.Parameter;
                // A bearer header with no token after the scheme is refused the same way.
                if (string.IsNullOrEmpty(authorizationParameter))
                {
                    throw new RFC7807Exception(HttpStatusCode.Unauthorized, request.RequestUri, "action requires an authentication token");
                }

                // The action then runs under this principal. If the authenticator property was
                // never set, this line throws NullReferenceException.
                context.RequestContext.Principal =
                    this.AuthenticatorAccessToken.Authenticate(authorizationParameter, request);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Error on access token");
                // A bare throw keeps the original exception and its stack trace, so an
                // RFC7807Exception still reaches the caller with its status code.
                throw;
            }
        }
    }
}
