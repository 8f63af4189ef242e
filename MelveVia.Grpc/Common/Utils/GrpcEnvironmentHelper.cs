using System;

namespace MelveVia.Grpc.Common.Utils
{
    /// <summary>
    /// Process-wide settings for the gRPC runtime, applied once before any channel or server starts.
    /// </summary>
    public static class GrpcEnvironmentHelper
    {
        /// <summary>
        /// Uses the operating system resolver for host names (the c-ares resolver of Grpc.Core
        /// ignores the hosts file on some machines).
        /// </summary>
        public static void SetDnsResolver()
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GRPC_DNS_RESOLVER")))
            {
                Environment.SetEnvironmentVariable("GRPC_DNS_RESOLVER", "native");
            }
        }
    }
}
