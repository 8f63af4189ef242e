/*
 * Platform connections keyed by int, listed per customer, with project counts, deletion for a
 * whole customer, and insertion under a unique name.
 */
using mireza.Migration.Core.Enums;
using PoweredBy.DataAccess.Models;

namespace PoweredBy.DataAccess.Repositories.Interfaces;

public interface IPlatformConnectionRepository : IRepository<PlatformConnectionEntry, int>
{
    IEnumerable<PlatformConnectionEntry> GetByCustomerId(Guid customerId);

    /// <summary>
    /// connectionType is an optional nullable filter and is null by default.
    /// </summary>
    IEnumerable<PlatformConnectionWithProjectCountEntry> GetSummaryWithProjectCountByCustomerId(Guid customerId,
        PlatformProjectConnectionType? connectionType = null);
    int GetNumberOfConnectedProjectsByConnectionId(int connectionId);
    void DeleteByCustomerId(Guid customerId);
    void InsertWithUniqueName(PlatformConnectionEntry entity);
}
