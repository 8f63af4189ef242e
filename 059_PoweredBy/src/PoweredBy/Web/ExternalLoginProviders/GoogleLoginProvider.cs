/*
 * Implements Google sign-in with the OAuth 2.0 authorization-code flow. GetSignInUrl builds the
 * consent-page address, which carries the caller's redirect URL and a state token. After the user
 * returns, AuthenticateAsync trades the code for tokens, has Google's token-info endpoint validate
 * the ID token, and returns its decoded claims. The client ID and secret are read once from
 * application configuration at construction. Login counts as enabled only when a secret is
 * configured.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PoweredBy.Web.Models;

namespace PoweredBy.Web.ExternalLoginProviders
{
    public class GoogleLoginProvider : IGoogleLoginProvider
    {
        private readonly string _googleClientId;
        private readonly string _googleClientSecret;

        public GoogleLoginProvider()
        {
            _googleClientId = Common.ApplicationConfiguration.GetConfiguration().GoogleClientId;
            _googleClientSecret = Common.ApplicationConfiguration.GetConfiguration().GoogleClientSecret;
        }

        public string GetSignInUrl(string redirectUrl, string token)
        {
            // Arguments are inserted as given, without URL encoding, so a redirect URL or token
            // containing reserved characters must be encoded beforehand. The scope asks only for
            // openid and email.
            return string.Format("https://accounts.google.com/o/oauth2/v2/auth?client_id={0}&response_type=code&access_type=online&state={1}&scope=openid%20email&redirect_uri={2}", _googleClientId, token, redirectUrl);
        }

        private string GetVerifyTokenUrl(string idToken)
        {
            return string.Format("https://oauth2.googleapis.com/tokeninfo?id_token={0}", idToken);
        }

        public async Task<GoogleAccessTokenVerify> AuthenticateAsync(string code, string redirectUrl)
        {
            string idToken;
            using (var client = new HttpClient())
            {
                // The authorization-code grant requires that the redirect_uri sent here match the
                // one used in the sign-in URL.
                var responseMessage = await client.PostAsync(Common.Constants.Google.GooglePostTokenUrl, new FormUrlEncodedContent(new[]
                {
                    new System.Collections.Generic.KeyValuePair<string, string>("code", code),
                    new System.Collections.Generic.KeyValuePair<string, string>("client_id", _googleClientId),
                    new System.Collections.Generic.KeyValuePair<string, string>("client_secret", _googleClientSecret),
                    new System.Collections.Generic.KeyValuePair<string, string>("redirect_uri", redirectUrl),
                    new System.Collections.Generic.KeyValuePair<string, string>("grant_type", "authorization_code")
                }));

                using (responseMessage)
                {
                    var responseContent = await responseMessage.Content.ReadAsStringAsync();
                    var accessTokenInfo = JsonConvert.DeserializeObject<GoogleAccessTokenInfo>(responseContent);
                    // Only the ID token from the token response is carried into the verification
                    // request below.
                    idToken = accessTokenInfo.IdToken;
                }
            }

            string url = GetVerifyTokenUrl(idToken);
            using (var client = new HttpClient())
            {
                var responseMessage = await client.GetAsync(url);
                using (responseMessage)
                {
                    var responseContent = await responseMessage.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<GoogleAccessTokenVerify>(responseContent);
                }
            }
        }
        
        public bool IsLoginEnable => !string.IsNullOrEmpty(_googleClientSecret);
    }
}
