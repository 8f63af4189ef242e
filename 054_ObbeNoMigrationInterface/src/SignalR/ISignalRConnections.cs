/*
 * Contract for tracking SignalR connection ids against their users and listing or filtering those
 * ids by user.
 */
using System;
using System.Collections.Generic;

namespace PoweredBy.MigrationInterface.SignalR
{
	public interface ISignalRConnections
	{
		void AddUser(String connectionId, System.Security.Principal.IPrincipal user);

		void RemoveUser(String connectionId);

		List<String> FilterConnections(Predicate<PoweredBy.Common.User.UserInfo> predicate);

		List<String> GetConnections();

		bool Contains(String connectionId);
	}
}
