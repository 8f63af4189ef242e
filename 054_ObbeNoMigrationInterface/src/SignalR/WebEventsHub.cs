/*
 * SignalR hub that keeps a process-wide connection registry in step with client lifecycle events
 * and traces each event. The static constructor creates one SignalRConnections shared by every hub
 * instance. Connections exposes it so other code can find or filter connected users. OnConnected
 * registers, OnDisconnected removes, and OnReconnected re-registers only ids the registry lacks.
 */
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using Newtonsoft.Json;
using NLog;
using PoweredBy.Common.User;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace PoweredBy.MigrationInterface.SignalR
{
	public class WebEventsHub : Hub
	{
		private static readonly NLog.Logger logger;
		/// <summary>
		/// Static, so the registry outlives the individual hub instances that handle each call.
		/// </summary>
		private static ISignalRConnections connections;

		static WebEventsHub()
		{
			logger = NLog.LogManager.GetLogger("WebEvents");
			SetConnections(new SignalRConnections());
		}

		public WebEventsHub()
			: base()
		{
		}

		public static ISignalRConnections Connections
		{
			get { return connections; }
		}

		private static void SetConnections(ISignalRConnections value)
		{
			connections = value;
		}

		public override Task OnConnected()
		{
			LogEvent("OnConnected");
			Connections.AddUser(Context.ConnectionId, Context.User);
			return base.OnConnected();
		}

		public override Task OnDisconnected(bool stopCalled)
		{
			LogEvent("OnDisconnected");
			Connections.RemoveUser(Context.ConnectionId);
			return base.OnDisconnected(stopCalled);
		}

		public override Task OnReconnected()
		{
			LogEvent("OnReconnected");
			// Adds the id only if it is absent, for example when it was never stored because the
			// user was not authenticated.
			if (!Connections.Contains(Context.ConnectionId))
			{
				Connections.AddUser(Context.ConnectionId, Context.User);
			}
			return base.OnReconnected();
		}

		private void LogEvent(string eventName)
		{
			// A null Context is logged as an unknown user instead of reading connection details.
			if (base.Context != null)
			{
				String userName = "NA";

				if (base.Context.User != null && base.Context.User.Identity != null)
					userName = base.Context.User.Identity.Name;

				String headers = "Missing headers";

				if (base.Context.Headers != null)
				{
					// Cookie and Authorization headers are dropped, ignoring case, so their values
					// stay out of the trace; the remaining headers are joined as key:value pairs.
					headers = String.Join(",", Context.Headers.Where(a => !String.Equals(a.Key, "Cookie", StringComparison.OrdinalIgnoreCase) && !String.Equals(a.Key, "Authorization", StringComparison.OrdinalIgnoreCase)).Select(a => $"{a.Key}:{a.Value}"));
				}
				logger.Trace("{0}, ConId:{1}, User:{2}, Header:{3}", eventName, base.Context.ConnectionId, userName, headers);
			}
			else
			{
				logger.Trace("{0} requested by unknow user", eventName);
			}
		}
	}
}
