/*
 * Turns an authorization parameter and the HTTP request into principal data.
 */
using System.Net.Http;

namespace PoweredBy.Web.ZenroVoApi
{
    public interface IAuthenticatorAccessToken
    {
        PrincipalData Authenticate(string authorizationParameter, HttpRequestMessage request);
    }
}
