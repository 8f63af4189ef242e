/*
 * Gathers, as get-only properties, the collaborators the master service works with: migration
 * state and balancing, repositories for processes, items, readiness and master state, the
 * schedule, event, email and report managers, an event publisher, the secondary-service manager,
 * history allocation and environment scanning. It also extends two base dependency contracts, so
 * an implementer must supply their members too. Consumers can read these instances but cannot
 * assign them through this interface.
 */
using MelveVia.Grpc.Common.Interfaces;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.Interfaces;
using PoweredBy.MasterService.EmailNotifications;
using PoweredBy.MasterService.Events;
using PoweredBy.MasterService.MigrationHistory;
using PoweredBy.MasterService.ScheduleMigration;
using PoweredBy.MasterService.Utils;
using PoweredBy.MigrationInterface;
using PoweredBy.MigrationService.Common;
using PoweredBy.MigrationService.Common.Dependencies;
using PoweredBy.MasterService.Report;
using PoweredBy.MasterService.RedisHeartbeat;

namespace PoweredBy.MasterService.Dependencies
{
    public interface IMasterServiceDependencies : IBaseServiceDependencies, PoweredBy.MigrationService.Common.Dependencies.ICommonDependencies
    {
        IOverallMigrationsState OverallMigrationsState { get; }
        IMigrationBalancer MigrationBalancer { get; }
        IMigrationProcessInternalRepository MigrationProcessInternalRepository { get; }
        INotificationManager NotificationManager { get; }
        IScheduleMigrationManager ScheduleMigrationManager { get; }
        IMasterEventsManager MasterEventsManager { get; }
        IEventsPublisher EventsPublisher { get; }
        IEmailNotificationsMonitor EmailNotificationsMonitor { get; }
        /// <summary>
        /// The secondary-service manager, history allocator and readiness repository are also
        /// declared in IMigrationDependencies, so one object can satisfy both contracts for these.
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
