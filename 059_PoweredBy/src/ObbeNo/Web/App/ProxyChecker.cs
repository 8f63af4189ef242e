/*
 * Implements IProxyChecker so that IsProxyRequest reports every address, including null or empty
 * ones, as not a proxy request, and keeps no state.
 */
using System;
using PoweredBy.Common.Interfaces;

namespace PoweredBy.Web.App
{
    public class ProxyChecker : IProxyChecker, IDisposable
    {
        public ProxyChecker(ICacheProvider cache)
        {
        }

        public void Start()
        {
        }

        public bool IsProxyRequest(string ipAddress)
        {
            return false;
        }

        public void Dispose()
        {
        }
    }
}
