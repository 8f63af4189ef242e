/*
 * Common shape of a platform connection model: type, ids, domain, tags, test status, and how many
 * projects are connected to it.
 */
using mireza.Migration.Core;

namespace PoweredBy.Web.Models.Connections
{
	public interface IConnectionsBase
	{
		PlatformConnectionType ConnectionType { get; set; }

		int Id { get; set; }

		string Domain { get; set; }

		int NumberOfConnectedProjects { get; set; }

		PlatformConnectionStatus TestStatus { get; set; }

		System.Collections.Generic.IEnumerable<string> Tags { get; set; }

		int PlatformID { get; set; }
	}
}
