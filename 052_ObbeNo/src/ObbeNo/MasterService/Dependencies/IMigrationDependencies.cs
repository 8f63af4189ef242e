/*
 * Exposes, as get-only properties, what migration-processing code reads: repositories for
 * processes, statistics and their archive, results, logs, configuration reports, times and
 * readiness, plus a results manager, an event subscriber, the secondary-service manager, user
 * info, history allocation and aggregation. It inherits the same two base contracts as
 * IMasterServiceDependencies.
 */
using MelveVia.Grpc.Common.Interfaces;
using PoweredBy.Common.User;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.Results;
using PoweredBy.MasterService.MigrationHistory;
using PoweredBy.MigrationService.Common;
using PoweredBy.MigrationService.Common.Dependencies;

namespace PoweredBy.MasterService.Dependencies
{
    public interface IMigrationDependencies : IBaseServiceDependencies, ICommonDependencies
    {
        IMigrationProcessRepository MigrationProcessRepository { get; }
        IStatisticMigrationRepository StatisticMigrationRepository { get; }
        IArchiveStatisticMigrationRepository ArchiveStatisticMigrationRepository { get; }
        IMigrationResultRepository MigrationResultRepository { get; }
        IResultsManager ResultsManager { get; }
        ILogRepository LogRepository { get; }
        /// <summary>
        /// Typed as a subscriber only, so code holding these dependencies can listen through this
        /// member but not publish.
        /// </summary>
        IEventsSubscriber Events { get; }
        IMigrationSlavesManager MigrationSlavesManager { get; }
        IUserInfoProvider UserInfoProvider { get; }
        IConfigurationReportRepository ConfigurationReportRepository { get; }
        IMigrationHistoryAllocator MigrationHistoryAllocator { get; }
        IMigrationAggregationManager MigrationAggregationManager { get; }
        IMigrationTimeRepository MigrationTimeRepository { get; }
        IMigrationReadinessRepository MigrationReadinessRepository { get; }
    }
}
