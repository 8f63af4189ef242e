/*
 * Keeps a thread-safe map from SignalR connection id to the UserInfo read from an authenticated
 * forms-authentication ticket, so callers can list connections or filter them by user. A
 * connection whose principal yields no UserInfo is never stored.
 */
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using Newtonsoft.Json;
using NLog;
using PoweredBy.Common.User;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Web.Security;

namespace PoweredBy.MigrationInterface.SignalR
{
	public class SignalRConnections : ISignalRConnections
	{
		private readonly ConcurrentDictionary<string, UserInfo> connections;

		public SignalRConnections()
		{
			connections = new ConcurrentDictionary<String, UserInfo>();
		}

		private static readonly NLog.Logger logger = NLog.LogManager.GetLogger("Connections");

		public void AddUser(String connectionId, IPrincipal user)
		{
			logger.Trace("Connection ID : {0}, User : {1} ", connectionId, user);

			UserInfo user_ = GetUserInfo(user);
			if (user_ != null)
			{
				logger.Trace("Add user profile : {0}", JsonConvert.SerializeObject(user_));
				// Indexer assignment overwrites, so adding an id again replaces its earlier user.
				connections[connectionId] = user_;
			}
			else
			{
				logger.Trace("User is null");
			}
		}

		public void RemoveUser(String connectionId)
		{
			logger.Trace("RemoveUser : {0}", connectionId);

			UserInfo user;
			// TryRemove does nothing for an unknown id, so a repeated removal has no effect.
			connections.TryRemove(connectionId, out user);
		}

		public bool Contains(String connectionId)
		{
			return connections.ContainsKey(connectionId);
		}

		public List<String> FilterConnections(Predicate<UserInfo> predicate)
		{
			// Returns a new list of ids; null entries are skipped before the predicate runs.
			return connections.Where((e) => e.Value != null && predicate(e.Value)).Select(e => e.Key).ToList();
		}

		public List<String> GetConnections()
		{
			return connections.Select((e) => e.Key).ToList();
		}

		private UserInfo GetUserInfo(IPrincipal user)
		{
			// Expects a non-null principal with a non-null Identity.
			if (!user.Identity.IsAuthenticated)
			{
				logger.Trace("User is not authenticated");
				return null;
			}

			FormsIdentity identity = user.Identity as FormsIdentity;
			if (identity == null)
			{
				return null;
			}

			// The user profile is the JSON held in the ticket's UserData; JSON null yields a null
			// UserInfo, which leaves the connection unrecorded.
			return JsonConvert.DeserializeObject<UserInfo>(identity.Ticket.UserData);
		}
	}
}
