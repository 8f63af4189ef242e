/*
 * Obtains an access token asynchronously from service-account JSON and an API URL.
 */
using mireza.Common;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace mireza.Common
{
    public interface IServiceAccountOAuth
    {
        Task<string> GetAccessToken(string serviceAccountJSon, string apiUrl);
    }
}
