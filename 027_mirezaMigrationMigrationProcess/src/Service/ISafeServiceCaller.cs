/*
 * Contract for querying the primary migration service, where each call returns a ServiceCallResult
 * state alongside any value.
 */
namespace mireza.Migration.MigrationProcess.Service
{
    using System.Collections.Generic;
    using MelveVia.Grpc.Clients.Interfaces;
    using MelveVia.Grpc.Common.Models;
    using MelveVia.Grpc.Common.Models.Enums;

    public interface ISafeServiceCaller
    {
        ServiceCallResult<MigrationStateInfo> GetMigrationStateInfo(IPrimaryMigrationServiceClient service, string applicationName);

        ServiceCallResult<MigrationStateInfoExtended> GetMigrationStateInfoExtended(IPrimaryMigrationServiceClient service, string applicationName);

        ServiceCallResult<MigrationProcessState> GetMigrationState(IPrimaryMigrationServiceClient service, string applicationName);

        /// <summary>
        /// The timeout defaults to 1000 * 60 = 60000.
        /// </summary>
        ServiceCallResult<List<ActiveSecondaryServiceData>> GetConnectedServers(IPrimaryMigrationServiceClient service, int timeout = 1000 * 60);

        /// <summary>
        /// Returns a plain bool, so this check carries no InProgress state.
        /// </summary>
        bool CheckIsMigrationServiceAvailable(IPrimaryMigrationServiceClient service, int timeout = 1000 * 60);
    }
}
