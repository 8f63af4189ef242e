using MelveVia.Grpc.Common.Interfaces;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain.Interfaces;
using ObbeNo.MasterService.EmailNotifications;
using ObbeNo.MasterService.Events;
using ObbeNo.MasterService.MigrationHistory;
using ObbeNo.MasterService.ScheduleMigration;
using ObbeNo.MasterService.Utils;
using ObbeNo.MigrationInterface;
using ObbeNo.MigrationService.Common;
using ObbeNo.MigrationService.Common.Dependencies;
using ObbeNo.MasterService.Report;
using ObbeNo.MasterService.RedisHeartbeat;

namespace ObbeNo.MasterService.Dependencies
{
    /// <summary>
    /// Bundle of the services the coordinating service needs, on top of the base and common
    /// dependencies, so they are handed over as one object.
    /// </summary>
    public interface IMasterServiceDependencies : IBaseServiceDependencies, ICommonDependencies
    {
        /// <summary>
        /// The running state of each overall migration kept by the coordinator.
        /// </summary>
        IOverallMigrationsState OverallMigrationsState { get; }
        IMigrationBalancer MigrationBalancer { get; }
        IMigrationProcessInternalRepository MigrationProcessInternalRepository { get; }
        INotificationManager NotificationManager { get; }
        IScheduleMigrationManager ScheduleMigrationManager { get; }
        IMasterEventsManager MasterEventsManager { get; }
        IEventsPublisher EventsPublisher { get; }
        IEmailNotificationsMonitor EmailNotificationsMonitor { get; }
        /// <summary>
        /// The same slaves manager is also exposed through the migration dependencies, so both
        /// sides can share one instance.
        /// </summary>
        IMigrationSlavesManager MigrationSlavesManager { get; }
        IMasterStateRepository MasterStateRepository { get; }
        IReportManager ReportManager { get; }
        IMigrationHistoryAllocator MigrationHistoryAllocator { get; }
        IEnvironmentScanService EnvironmentScanService { get; }
        IMigrationItemRepository MigrationItemRepository { get; }
        IMigrationReadinessRepository MigrationReadinessRepository { get; }
    }
}
