/*
 * Supplies service account JSON, sets environment credentials, and fetches identity tokens per
 * endpoint.
 */
using System.Threading.Tasks;

namespace mireza.Common.DI.MaaS
{
    public interface ISecretManager
    {
        string ServiceAccountJson { get; }

        void SetEnvironmentCredentials();

        Task<string> GetIdentityTokenAsync(string endpoint);
    }
}
