using PoweredBy.DataAccess.Models;
using MelveVia.Grpc.Common.Models.Enums;

namespace PoweredBy.DataAccess.Repositories.Interfaces;

public interface IMigrationServicesRepository
{
    /// <summary>
    /// Inserts the service, or updates it when it already exists.
    /// </summary>
    void InsertOrUpdate(string serviceId, MigrationServiceState state, string version, DateTime updatedOn);

    /// <summary>
    /// Returns services that have been Updated in the last ten minutes by default.
    /// </summary>
    IEnumerable<MigrationServiceEntry> GetActive(int minutesThreshold = 10);

    /// <summary>
    /// Returns all services regardless their last Updated On
    /// </summary>
    IEnumerable<MigrationServiceEntry> GetAll();

    /// <summary>
    /// Delete all services that have not been updated in the last 10 days by default.
    /// </summary>
    int DeleteOutdated(int daysThreshold = 10);

    MigrationServiceEntry GetByServiceId(string serviceId);
}
