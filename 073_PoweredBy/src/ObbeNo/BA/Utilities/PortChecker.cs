/*
 * Verifies that the given TCP ports are unused on the local machine and throws a
 * PortCheckException for the first busy one. A port counts as busy when it is the local or remote
 * port of any active TCP connection, or the port of any active listener. Both snapshots are taken
 * once, before the loop.
 */
using System.Linq;
using System.Net.NetworkInformation;
using System;
using System.Runtime.Serialization;

namespace PoweredBy.BA.Utilities
{
    internal class PortChecker
    {
        internal static void CheckPortsAreFree(params int[] ports)
        {
            try
            {
                IPGlobalProperties ipGlobal = IPGlobalProperties.GetIPGlobalProperties();
                TcpConnectionInformation[] tcpEntries = ipGlobal.GetActiveTcpConnections();
                System.Net.IPEndPoint[] connectionInfo = ipGlobal.GetActiveTcpListeners();

                // Ports are checked in the order given: with 5000 and 5001 both busy, the message
                // names 5000 only. An empty array passes.
                foreach (int port in ports)
                {
                    bool portOpened = false;
                    if (tcpEntries.Any(e => e.LocalEndPoint.Port == port))
                    {
                        portOpened = true;
                    }
                    if (tcpEntries.Any(e => e.RemoteEndPoint.Port == port))
                    {
                        portOpened = true;
                    }
                    if (connectionInfo.Any(e => e.Port == port))
                    {
                        portOpened = true;
                    }
                    if (portOpened)
                    {
                        throw new PortCheckException($"Port {port} is already in Use");
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }

    /// <summary>
    /// A dedicated type lets callers tell a busy port apart from other failures.
    /// </summary>
    [Serializable]
    internal class PortCheckException : Exception
    {
        public PortCheckException() : base()
        {

        }

        public PortCheckException(string message) : base(message)
        {

        }

        public PortCheckException(string message, Exception innerException) : base(message, innerException)
        {

        }

        protected PortCheckException(SerializationInfo info, StreamingContext context) : base(info, context)
        {

        }
    }
}
