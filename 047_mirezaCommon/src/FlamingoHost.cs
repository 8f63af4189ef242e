/*
 * Reads and writes machine-scope environment variables, one holding a primary host name and one
 * selecting the native gRPC DNS resolver.
 */
using System;

namespace mireza.Common
{
    public class FlamingoHost
    {
        public FlamingoHost()
        {
        }

        /// <summary>
        /// Returns null when the variable is not set.
        /// </summary>
        public static string GetPrimary()
        {
            string variableValue = Environment.GetEnvironmentVariable("FlamingoHostname", EnvironmentVariableTarget.Machine);
            return variableValue;
        }

        /// <summary>
        /// Machine scope is kept in the Windows registry. Writing it needs rights to change machine
        /// settings, and it does not change this process's own environment block.
        /// </summary>
        public static void SetPrimary(string currentHostName)
        {
            Environment.SetEnvironmentVariable("FlamingoHostname", currentHostName, EnvironmentVariableTarget.Machine);
        }

        public static void SetGrpcDnsResolver()
        {
            Environment.SetEnvironmentVariable("GRPC_DNS_RESOLVER", "native", EnvironmentVariableTarget.Machine);
        }
    }
}
