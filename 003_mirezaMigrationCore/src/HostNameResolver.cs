using System.Net;
using System.Net.Sockets;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Simple utility class to retrieve IP addresses for a given host name
    /// </summary>
    public static class HostNameResolver
    {
        /// <summary>
        /// Converts a host name into an IP address.
        /// </summary>
        /// <param name="hostName">Hostname</param>
        /// <returns>IP address of the host</returns>
        public static string GetIPAddressFromHostName(string hostName)
        {
            // get IP host entry
            IPHostEntry hostEntry = Dns.GetHostEntry(hostName);
            
            // get the correct IP address
            string ipAdress = null;
            // Only the first IPv4 address is returned; null comes back when the host has only IPv6
            // addresses.
            foreach (IPAddress address in hostEntry.AddressList)
            {
                // check if the type is IPv4 else continue with next iteration
                if (address.AddressFamily.Equals(AddressFamily.InterNetwork)){
                    
                    ipAdress = address.ToString();
                    break;
                }
            }
            
            // return back the ip address
            return ipAdress;
        }
    }

}
