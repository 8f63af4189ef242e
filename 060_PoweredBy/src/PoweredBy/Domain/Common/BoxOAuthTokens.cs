/*
 * Extends OAuthTokens with one settable AuthorizationUrl value and no validation.
 */
namespace PoweredBy.Domain.Common
{
    public class BoxOAuthTokens : OAuthTokens
    {
        private string _authorizationUrl;

        public string AuthorizationUrl { get { return _authorizationUrl; } set { _authorizationUrl = value; } }
    }
}
