/*
 * SignalR hub that keeps the process-wide connection registry in step with the connection
 * lifecycle. Connecting registers the user, disconnecting removes the connection, and reconnecting
 * re-registers only when the id is missing. Each event writes a trace line with the identity and
 * request headers, with Cookie and Authorization values masked.
 */
using Microsoft.AspNet.SignalR;
using NLog;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace PoweredBy.Web.SignalR
{
    public class WebEventsHub : Hub
    {
        /// <summary>
        /// The registry is created once per AppDomain and held statically, because SignalR creates
        /// a new hub instance for each call.
        /// </summary>
        static WebEventsHub()
        {
            Log = LogManager.GetLogger("WebEventsHub");
            Connections = new SignalRConnections();
        }

        public WebEventsHub()
        {
        }

        private static readonly Logger Log;

        /// <summary>
        /// SignalR connections
        /// </summary>
        public static ISignalRConnections Connections { get; private set; }
        public override Task OnConnected()
        {
            this.TraceHubInfo("Web Events Hub connection has started.");
            Connections.AddUser(Context.ConnectionId, Context.User);
            return base.OnConnected();
        }

        public override Task OnDisconnected(bool stopCalled)
        {
            this.TraceHubInfo("Web Events Hub connection has ended.");
            Connections.RemoveUser(Context.ConnectionId);
            return base.OnDisconnected(stopCalled);
        }

        public override Task OnReconnected()
        {
            this.TraceHubInfo("Web Events Hub has reconnected.");

            // Add it again if it is not available.
            if (!Connections.Contains(Context.ConnectionId))
            {
                Connections.AddUser(Context.ConnectionId, Context.User);
            }

            return base.OnReconnected();
        }

        /// <summary>
        /// Without a Context only the message is logged. Without a user or identity the name shows
        /// as anonymous.
        /// </summary>
        private void TraceHubInfo(string msg)
        {
            // connection always available
            // Don't reference HubCallerContext, it is slow. See https://github.com/SignalR/SignalR/issues/2347

            if (Context != null)
            {
                var identityName = "anonymous";
                if (Context.User != null && Context.User.Identity != null)
                {
                    identityName = Context.User.Identity.Name;
                }

                var headers = "No headers";
                if (Context.Headers != null)
                {
                    // Each header becomes "Header: name, Value: value", joined by commas.
                    // Sensitive values are replaced by ***.
                    headers = String.Join(",", Context.Headers.Select(e => "Header: " + e.Key + ", Value: " + (IsSensitiveHeader(e.Key) ? "***" : e.Value)));
                }

                Log.Trace("{0} ConnectionId: {1}, UserName: {2}, Request: {3}", msg, Context.ConnectionId, identityName, headers);
            }
            else
            {
                Log.Trace("{0}", msg);
            }
        }

        /// <summary>
        /// Case-insensitive match on exactly two names: "authorization" is masked, but
        /// "X-Auth-Token" is not.
        /// </summary>
        private static bool IsSensitiveHeader(string name)
        {
            return string.Equals(name, "Cookie", StringComparison.OrdinalIgnoreCase)
                || string.Equals(name, "Authorization", StringComparison.OrdinalIgnoreCase);
        }
    }
}
