using System;
using System.Collections.Generic;

namespace ObbeNo.MigrationInterface.SignalR
{
	public interface ISignalRConnections
	{
		void AddUser(String connectionId, System.Security.Principal.IPrincipal user);

		void RemoveUser(String connectionId);

		List<String> FilterConnections(Predicate<ObbeNo.Common.User.UserInfo> predicate);

		List<String> GetConnections();

		bool Contains(String connectionId);
	}
}
