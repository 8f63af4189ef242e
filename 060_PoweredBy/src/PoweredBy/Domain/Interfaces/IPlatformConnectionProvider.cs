/*
 * Reads, saves and drops cached platform connections by integer id, and exposes the id of the
 * current connection.
 */
using PoweredBy.DataAccess.Models;
using PoweredBy.Domain.ConfigurationManagment;

namespace PoweredBy.Domain.Interfaces
{
    public interface IPlatformConnectionProvider
    {
        PlatformConnectionEntry GetPlatformConnection(int id);
        PlatformConnectionsProvider.ConnectionData GetPlatformConnectionData(int id);

        int CurrentConnectionId { get; }
        void SaveConnection(PlatformConnectionEntry connectionEntry);
        void DeleteConnectionCache(int id);
    }
}
