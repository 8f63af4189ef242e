namespace mireza.Migration.MigrationProcess.Service
{
    using System.Collections.Generic;
    using MelveVia.Grpc.Clients.Interfaces;
    using MelveVia.Grpc.Common.Models;
    using MelveVia.Grpc.Common.Models.Enums;

    /// <summary>
    /// The calls of the primary migration service, each guarded against re-entrance and bounded in
    /// time (maxTimeout, or the given timeout).
    /// </summary>
    public partial class SafeServiceCaller
    {
        public ServiceCallResult<MigrationStateInfo> GetMigrationStateInfo(IPrimaryMigrationServiceClient service, string applicationName)
        {
            return this.CallServiceWithReentranceFilter(nameof(this.GetMigrationStateInfo),
                () => CheckAndGetResultAfterWaiting(service.GetMigrationProcessStateInfo(applicationName), this.maxTimeout));
        }

        public ServiceCallResult<MigrationStateInfoExtended> GetMigrationStateInfoExtended(IPrimaryMigrationServiceClient service, string applicationName)
        {
            return this.CallServiceWithReentranceFilter(nameof(this.GetMigrationStateInfoExtended),
                () => CheckAndGetResultAfterWaiting(service.GetMigrationProcessStateInfoExtended(applicationName), this.maxTimeout));
        }

        public ServiceCallResult<MigrationProcessState> GetMigrationState(IPrimaryMigrationServiceClient service, string applicationName)
        {
            return this.CallServiceWithReentranceFilter(nameof(this.GetMigrationState),
                () => CheckAndGetResultAfterWaiting(service.GetMigrationProcessState(applicationName), this.maxTimeout));
        }

        public ServiceCallResult<List<ActiveSecondaryServiceData>> GetConnectedServers(IPrimaryMigrationServiceClient service, int timeout = 1000 * 60)
        {
            return this.CallServiceWithReentranceFilter(nameof(this.GetConnectedServers),
                () => CheckAndGetResultAfterWaiting(service.GetConnectedServers(), timeout));
        }

        public bool CheckIsMigrationServiceAvailable(IPrimaryMigrationServiceClient service, int timeout = 1000 * 60)
        {
            // Any answer within the time counts: the list of secondaries may well be empty.
            return CheckAndGetResultAfterWaiting(service.GetConnectedServers(), timeout).State == ServiceCallState.Success;
        }
    }
}
