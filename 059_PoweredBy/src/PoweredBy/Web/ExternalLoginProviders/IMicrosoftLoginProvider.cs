/*
 * Microsoft sign-in: build the sign-in URL, exchange the returned code for user information,
 * report whether enabled.
 */
using System.Threading.Tasks;

namespace PoweredBy.Web.ExternalLoginProviders
{
    public interface IMicrosoftLoginProvider
    {
        string GetSignInUrl(string redirectUrl, string token);

        Task<MicrosoftUserInfo> AuthenticateAsync(string code, string redirectUrl);

        bool IsLoginEnable { get; }
    }
}
