/*
 * Holds a single value, the token endpoint, exposed through the property token_endpoint.
 */
namespace mireza.Migration.ExchangeWS.Credentials
{
    public class AuthorityResponse
    {
        private string tokenEndpoint;
        public AuthorityResponse() { }
        public string token_endpoint { get => tokenEndpoint; set => tokenEndpoint = value; }
    }
}
