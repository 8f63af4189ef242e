/*
 * Implements Microsoft sign-in with the OAuth 2.0 authorization-code flow against the common
 * endpoint, which accepts both work or school and personal accounts. GetSignInUrl builds the
 * authorize address. AuthenticateAsync exchanges the returned code for an access token, then calls
 * the profile address held in a shared constant with that token as a bearer credential. It returns
 * the user's mail and principal name. The client ID and secret are read once from application
 * configuration, and login is enabled only when a secret is present.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PoweredBy.Web.Models;

namespace PoweredBy.Web.ExternalLoginProviders
{
    public class MicrosoftLoginProvider : IMicrosoftLoginProvider
    {
        private readonly string _microsoftClientId;
        private readonly string _microsoftClientSecret;

        public MicrosoftLoginProvider()
        {
            _microsoftClientId = Common.ApplicationConfiguration.GetConfiguration().MicrosoftClientId;
            _microsoftClientSecret = Common.ApplicationConfiguration.GetConfiguration().MicrosoftClientSecret;
        }

        public string GetSignInUrl(string redirectUrl, string token)
        {
            // The scope requests the Graph User.Read permission that the profile call below needs,
            // plus offline_access. response_mode=query returns the code in the redirect's query
            // string. Arguments are inserted without URL encoding.
            return string.Format("https://login.microsoftonline.com/common/oauth2/v2.0/authorize?client_id={0}&response_type=code&redirect_uri={1}&response_mode=query&state={2}&scope=openid%20email%20https://graph.microsoft.com/User.Read%20offline_access", _microsoftClientId, redirectUrl, token);
        }

        public async Task<MicrosoftUserInfo> AuthenticateAsync(string code, string redirectUrl)
        {
            string accessToken;
            using (var client = new HttpClient())
            {
                var responseMessage = await client.PostAsync(Common.Constants.Microsoft.MicrosoftPostTokenUrl, new FormUrlEncodedContent(new[]
                {
                    new System.Collections.Generic.KeyValuePair<string, string>("client_id", _microsoftClientId),
                    new System.Collections.Generic.KeyValuePair<string, string>("code", code),
                    new System.Collections.Generic.KeyValuePair<string, string>("client_secret", _microsoftClientSecret),
                    new System.Collections.Generic.KeyValuePair<string, string>("grant_type", "authorization_code"),
                    new System.Collections.Generic.KeyValuePair<string, string>("redirect_uri", redirectUrl)
                }));

                using (responseMessage)
                {
                    var responseContent = await responseMessage.Content.ReadAsStringAsync();
                    var accessTokenInfo = JsonConvert.DeserializeObject<TokenResponse>(responseContent);
                    // This flow keeps the access token rather than an ID token, because the user
                    // details come from an API call instead of token verification.
                    accessToken = accessTokenInfo.AccessToken;
                }
            }

            using (var client = new HttpClient())
            {
                using (var request = new HttpRequestMessage(HttpMethod.Get, Common.Constants.Microsoft.MicrosoftUrl))
                {
                    // JSON is requested so the body can be deserialized into MicrosoftUserInfo,
                    // and the access token travels in a Bearer Authorization header.
                    request.Headers.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                    request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accessToken);

                    var responseMessage = await client.SendAsync(request);
                    using (responseMessage)
                    {
                        var responseContent = await responseMessage.Content.ReadAsStringAsync();
                        return JsonConvert.DeserializeObject<MicrosoftUserInfo>(responseContent);
                    }
                }
            }
        }

        public bool IsLoginEnable => !string.IsNullOrEmpty(_microsoftClientSecret);
    }
}
