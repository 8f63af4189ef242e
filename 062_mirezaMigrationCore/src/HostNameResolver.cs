/*
 * Resolves a host name through DNS and returns the first IPv4 address as text, or null when only
 * IPv6 addresses or none come back.
 */
using System.Net;

namespace mireza.Migration.Core
{
    public static class HostNameResolver
    {
        public static string GetIPAddressFromHostName(string hostName)
        {
            string ipAddress = null;
            foreach (IPAddress ip in Dns.GetHostEntry(hostName).AddressList)
            {
                if (ip.AddressFamily.Equals(System.Net.Sockets.AddressFamily.InterNetwork))
                {
                    ipAddress = ip.ToString();
                    break;
                }
            }
            return ipAddress;
        }
    }
}
