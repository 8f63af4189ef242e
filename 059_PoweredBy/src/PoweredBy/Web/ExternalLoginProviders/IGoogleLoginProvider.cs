/*
 * Google sign-in: build the sign-in URL, then exchange the code sent back to redirectUrl for a
 * verified token; IsLoginEnable reports availability.
 */
using System.Threading.Tasks;
using PoweredBy.Web.Models;

namespace PoweredBy.Web.ExternalLoginProviders
{
    public interface IGoogleLoginProvider
    {
        string GetSignInUrl(string redirectUrl, string token);

        Task<GoogleAccessTokenVerify> AuthenticateAsync(string code, string redirectUrl);

        bool IsLoginEnable { get; }
    }
}
