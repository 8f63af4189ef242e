using MelveVia.Grpc.Common.Interfaces;
using ObbeNo.Common.User;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain.Results;
using ObbeNo.MasterService.MigrationHistory;
using ObbeNo.MigrationService.Common;
using ObbeNo.MigrationService.Common.Dependencies;

namespace ObbeNo.MasterService.Dependencies
{
    /// <summary>
    /// Bundle of the services a migration run needs: process, statistic, result and log
    /// repositories, events, and the shared slaves manager.
    /// </summary>
    public interface IMigrationDependencies : IBaseServiceDependencies, ICommonDependencies
    {
        IMigrationProcessRepository MigrationProcessRepository { get; }
        IStatisticMigrationRepository StatisticMigrationRepository { get; }
        IArchiveStatisticMigrationRepository ArchiveStatisticMigrationRepository { get; }
        IMigrationResultRepository MigrationResultRepository { get; }
        IResultsManager ResultsManager { get; }
        ILogRepository LogRepository { get; }
        /// <summary>
        /// Subscriber side of the events, for the migration to listen on.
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
