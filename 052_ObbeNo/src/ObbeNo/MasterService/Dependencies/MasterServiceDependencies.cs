/*
 * Gathers the twenty services the master side of the program uses into a single
 * IMasterServiceDependencies object, so code that depends on that interface reaches them all
 * through one reference. Values enter only through the constructor. It checks each argument for
 * null in parameter order and stores the reference unchanged in a get-only property. Once an
 * instance exists, no property is null and none can be reassigned. Nothing here creates, copies or
 * disposes the services, so their lifetime stays with whoever builds the bundle. Several of the
 * same service types are also constructor arguments of MigrationDependencies.
 */
using System;

namespace PoweredBy.MasterService.Dependencies
{
    /// <summary>
    /// The default master dependencies.
    /// </summary>
    public class MasterServiceDependencies : IMasterServiceDependencies
    {
        /// <inheritdoc />
        public MelveVia.Grpc.Common.Interfaces.IStorageLocationManager StorageLocationManager { get; }

        /// <inheritdoc />
        public DataAccess.IConnectionFactory ConnectionFactory { get; }

        /// <inheritdoc />
        public DataAccess.Repositories.Interfaces.IConfigurationRepository ConfigurationRepository { get; }

        /// <inheritdoc />
        public DataAccess.Repositories.Interfaces.IProjectRepository ProjectRepository { get; }

        /// <inheritdoc />
        public Domain.ConfigurationManagment.IConfigurationFilesManager ConfigurationFilesManager { get; }

        /// <inheritdoc />
        public MasterService.Utils.IOverallMigrationsState OverallMigrationsState { get; }

        /// <inheritdoc />
        public IMigrationBalancer MigrationBalancer { get; }

        /// <inheritdoc />
        public DataAccess.Repositories.Interfaces.IMigrationProcessInternalRepository MigrationProcessInternalRepository { get; }

        /// <inheritdoc />
        public Domain.Interfaces.INotificationManager NotificationManager { get; }

        /// <inheritdoc />
        public ScheduleMigration.IScheduleMigrationManager ScheduleMigrationManager { get; }

        /// <inheritdoc />
        public Events.IMasterEventsManager MasterEventsManager { get; }

        /// <inheritdoc />
        public MelveVia.Grpc.Common.Interfaces.IEventsPublisher EventsPublisher { get; }

        /// <inheritdoc />
        public EmailNotifications.IEmailNotificationsMonitor EmailNotificationsMonitor { get; }

        /// <inheritdoc />
        public IMigrationSlavesManager MigrationSlavesManager { get; }

        /// <inheritdoc />
        public DataAccess.Repositories.Interfaces.IMasterStateRepository MasterStateRepository { get; }

        /// <inheritdoc />
        public Report.IReportManager ReportManager { get; }

        /// <inheritdoc />
        public MigrationHistory.IMigrationHistoryAllocator MigrationHistoryAllocator { get; }

        /// <inheritdoc />
        public MigrationInterface.IEnvironmentScanService EnvironmentScanService { get; }

        /// <inheritdoc />
        public DataAccess.Repositories.Interfaces.IMigrationItemRepository MigrationItemRepository { get; }

        /// <inheritdoc />
        public DataAccess.Repositories.Interfaces.IMigrationReadinessRepository MigrationReadinessRepository { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MasterServiceDependencies"/> class.
        /// </summary>
        /// <param name="storageLocationManager">The storage location manager.</param>
        /// <param name="connectionFactory">The connection factory.</param>
        /// <param name="configurationRepository">The config setting repository.</param>
        /// <param name="projectRepository">The project repository.</param>
        /// <param name="configurationFilesManager">The configuration files manager.</param>
        /// <param name="overallMigrationsState">The <see cref="Utils.IOverallMigrationsState"/> instance.</param>
        /// <param name="migrationBalancer">The migration balancer.</param>
        /// <param name="migrationProcessInternalRepository">The migration repository.</param>
        /// <param name="notificationManager">The notification manager.</param>
        /// <param name="scheduleMigrationManager">The <see cref="ScheduleMigration.ScheduleMigrationManager"/> instance.</param>
        /// <param name="masterEventsManager">The <see cref="Events.MasterEventsManager"/> instance.</param>
        /// <param name="eventsPublisher">The events publisher.</param>
        /// <param name="emailNotificationsMonitor">The email monitoring provider.</param>
        /// <param name="migrationSlavesManager">The migration slaves manager.</param>
        /// <param name="masterStateRepository">The master state repository.</param>
        /// <param name="reportManager">The report manager.</param>
        /// <param name="migrationHistoryAllocator">The migration history allocator.</param>
        /// <param name="environmentScanService">The environment scan service.</param>
        /// <param name="migrationItemRepository">The migration item repository.</param>
        /// <param name="migrationReadinessRepository">The migration readiness repository.</param>
        /// <exception cref="ArgumentNullException">If any of the parameters is null will trigger the ex.</exception>
        public MasterServiceDependencies(MelveVia.Grpc.Common.Interfaces.IStorageLocationManager storageLocationManager, DataAccess.IConnectionFactory connectionFactory, DataAccess.Repositories.Interfaces.IConfigurationRepository configurationRepository, DataAccess.Repositories.Interfaces.IProjectRepository projectRepository, Domain.ConfigurationManagment.IConfigurationFilesManager configurationFilesManager, MasterService.Utils.IOverallMigrationsState overallMigrationsState, IMigrationBalancer migrationBalancer, DataAccess.Repositories.Interfaces.IMigrationProcessInternalRepository migrationProcessInternalRepository, Domain.Interfaces.INotificationManager notificationManager, ScheduleMigration.IScheduleMigrationManager scheduleMigrationManager, Events.IMasterEventsManager masterEventsManager, MelveVia.Grpc.Common.Interfaces.IEventsPublisher eventsPublisher, EmailNotifications.IEmailNotificationsMonitor emailNotificationsMonitor, IMigrationSlavesManager migrationSlavesManager, DataAccess.Repositories.Interfaces.IMasterStateRepository masterStateRepository, Report.IReportManager reportManager, MigrationHistory.IMigrationHistoryAllocator migrationHistoryAllocator, MigrationInterface.IEnvironmentScanService environmentScanService, DataAccess.Repositories.Interfaces.IMigrationItemRepository migrationItemRepository, DataAccess.Repositories.Interfaces.IMigrationReadinessRepository migrationReadinessRepository)
        {
            // The throw expression to the right of ?? runs only when the argument is null. A
            // non-null reference is stored as it is, and a null one aborts construction before any
            // caller can hold the object.
            StorageLocationManager = storageLocationManager ?? throw new ArgumentNullException(nameof(storageLocationManager));
            // The checks run in parameter order, so when several arguments are null the exception
            // names the first one. For example, with connectionFactory and projectRepository both
            // null, ParamName is connectionFactory, because this line runs before the
            // ProjectRepository assignment.
            ConnectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
            ConfigurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
            // If this check fails, StorageLocationManager, ConnectionFactory and
            // ConfigurationRepository are already set on the partly built instance. The
            // constructor throws, so that instance is never returned to a caller.
            ProjectRepository = projectRepository ?? throw new ArgumentNullException(nameof(projectRepository));
            ConfigurationFilesManager = configurationFilesManager ?? throw new ArgumentNullException(nameof(configurationFilesManager));
            // Only null is rejected here. The state of a non-null object is not inspected, so any
            // non-null implementation is accepted and stored.
            OverallMigrationsState = overallMigrationsState ?? throw new ArgumentNullException(nameof(overallMigrationsState));
            MigrationBalancer = migrationBalancer ?? throw new ArgumentNullException(nameof(migrationBalancer));
            // The master bundle holds the internal migration process repository.
            // MigrationDependencies takes IMigrationProcessRepository instead, so the two bundles
            // do not share this dependency type.
            MigrationProcessInternalRepository = migrationProcessInternalRepository ?? throw new ArgumentNullException(nameof(migrationProcessInternalRepository));
            NotificationManager = notificationManager ?? throw new ArgumentNullException(nameof(notificationManager));
            ScheduleMigrationManager = scheduleMigrationManager ?? throw new ArgumentNullException(nameof(scheduleMigrationManager));
            MasterEventsManager = masterEventsManager ?? throw new ArgumentNullException(nameof(masterEventsManager));
            // The publishing side of events is stored here, while MigrationDependencies carries an
            // IEventsSubscriber. Code given only this bundle has no subscriber, and code given
            // only the migration bundle has no publisher.
            EventsPublisher = eventsPublisher ?? throw new ArgumentNullException(nameof(eventsPublisher));
            EmailNotificationsMonitor = emailNotificationsMonitor ?? throw new ArgumentNullException(nameof(emailNotificationsMonitor));
            // IMigrationSlavesManager is also a constructor argument of MigrationDependencies.
            // Whether both bundles receive the same instance is up to the caller, because neither
            // class creates or compares it.
            MigrationSlavesManager = migrationSlavesManager ?? throw new ArgumentNullException(nameof(migrationSlavesManager));
            MasterStateRepository = masterStateRepository ?? throw new ArgumentNullException(nameof(masterStateRepository));
            ReportManager = reportManager ?? throw new ArgumentNullException(nameof(reportManager));
            // MigrationHistoryAllocator and MigrationReadinessRepository are required by both
            // bundles. Each class checks them separately, so passing null to either constructor
            // fails on its own.
            MigrationHistoryAllocator = migrationHistoryAllocator ?? throw new ArgumentNullException(nameof(migrationHistoryAllocator));
            EnvironmentScanService = environmentScanService ?? throw new ArgumentNullException(nameof(environmentScanService));
            MigrationItemRepository = migrationItemRepository ?? throw new ArgumentNullException(nameof(migrationItemRepository));
            // A new dependency needs a property, a constructor parameter and one more line in this
            // list. If the assignment is left out, the get-only property stays null and breaks the
            // non-null guarantee every other line gives.
            MigrationReadinessRepository = migrationReadinessRepository ?? throw new ArgumentNullException(nameof(migrationReadinessRepository));
        }
    }
}
