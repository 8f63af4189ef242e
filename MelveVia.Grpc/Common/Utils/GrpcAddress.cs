using System;
using System.Net;

namespace MelveVia.Grpc.Common.Utils
{
    /// <summary>
    /// Host names of the channel's ends. Servers listen on the loopback interface only; a client
    /// that is given this machine's own name talks to the loopback interface too.
    /// </summary>
    public static class GrpcAddress
    {
        public static readonly string LoopbackHost = IPAddress.Loopback.ToString();

        /// <summary>
        /// "host:port" for a client. The address may already carry a port, which then wins.
        /// </summary>
        public static string Target(string address, int defaultPort)
        {
            string host = address;
            int port = defaultPort;
            if (!string.IsNullOrWhiteSpace(address))
            {
                string trimmed = address.Trim();
                if (Uri.TryCreate(trimmed, UriKind.Absolute, out var uri) && !string.IsNullOrEmpty(uri.Host) && trimmed.Contains("://"))
                {
                    host = uri.Host;
                }
                else
                {
                    int colon = trimmed.LastIndexOf(':');
                    if (colon > 0 && int.TryParse(trimmed.Substring(colon + 1), out var explicitPort))
                    {
                        host = trimmed.Substring(0, colon);
                        port = explicitPort;
                    }
                    else
                    {
                        host = trimmed;
                    }
                }
            }

            if (IsLocal(host))
            {
                host = LoopbackHost;
            }

            return host + ":" + port;
        }

        public static bool IsLocal(string host)
        {
            return string.IsNullOrWhiteSpace(host)
                || string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase)
                || string.Equals(host, Environment.MachineName, StringComparison.OrdinalIgnoreCase)
                || string.Equals(host, Dns.GetHostName(), StringComparison.OrdinalIgnoreCase)
                || (IPAddress.TryParse(host, out var ip) && IPAddress.IsLoopback(ip));
        }
    }
}
