/*
 * Defines the login and password sent to obtain an access token, and the token, user name and
 * expiry returned.
 */
using System.Security.Cryptography.X509Certificates;

namespace PoweredBy.Web.Models.ZenroVoApi
{
    public class TokenRequestModel
    {
        public string Login { get; set; }

        public string Password { get; set; }
    }

    public class TokenResponseModel
    {
        public string AccessToken { get; set; }

        public string UserName { get; set; }

        public int ExpireIn { get; set; }
    }
}
