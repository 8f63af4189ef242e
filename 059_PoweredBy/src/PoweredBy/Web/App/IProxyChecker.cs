/*
 * Contract for a startable check of whether an IP address is a proxy.
 */
namespace PoweredBy.Web.App
{
    public interface IProxyChecker
    {
        void Start();

        bool IsProxyRequest(string ipAddress);
    }
}
