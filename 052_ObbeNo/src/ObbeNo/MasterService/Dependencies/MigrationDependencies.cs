/*
 * Gathers the eighteen services used by migration code into a single IMigrationDependencies
 * object. Most are data-access repositories for migration processes, statistics, results, logs,
 * configuration reports, times and readiness, alongside event subscription, slave management, user
 * information and aggregation. The constructor null-checks every argument in declaration order and
 * stores each reference unchanged in a get-only property. A constructed instance therefore has no
 * null members, and none can be swapped later. It creates, copies and disposes nothing, so
 * lifetime stays with the caller. Its shape matches MasterServiceDependencies, and several
 * dependency types appear in both.
 */
using System;

namespace PoweredBy.MasterService.Dependencies
{
    /// <summary>
    /// The default migration dependencies.
    /// </summary>
    public class MigrationDependencies : IMigrationDependencies
    {
        /// <inheritdoc/>
        public MelveVia.Grpc.Common.Interfaces.IStorageLocationManager StorageLocationManager { get; }

        /// <inheritdoc/>
        public DataAccess.Repositories.Interfaces.IMigrationProcessRepository MigrationProcessRepository { get; }

        /// <inheritdoc/>
        public DataAccess.IConnectionFactory ConnectionFactory { get; }

        /// <inheritdoc/>
        public DataAccess.Repositories.Interfaces.IStatisticMigrationRepository StatisticMigrationRepository { get; }

        /// <inheritdoc/>
        public DataAccess.Repositories.Interfaces.IArchiveStatisticMigrationRepository ArchiveStatisticMigrationRepository { get; }

        /// <inheritdoc/>
        public DataAccess.Repositories.Interfaces.IMigrationResultRepository MigrationResultRepository { get; }

        /// <inheritdoc/>
        public Domain.Results.IResultsManager ResultsManager { get; }

        /// <inheritdoc/>
        public DataAccess.Repositories.Interfaces.ILogRepository LogRepository { get; }

        /// <inheritdoc/>
        public MelveVia.Grpc.Common.Interfaces.IEventsSubscriber Events { get; }

        /// <inheritdoc/>
        public IMigrationSlavesManager MigrationSlavesManager { get; }

        /// <inheritdoc/>
        public DataAccess.Repositories.Interfaces.IConfigurationRepository ConfigurationRepository { get; }

        /// <inheritdoc/>
        public Domain.ConfigurationManagment.IConfigurationFilesManager ConfigurationFilesManager { get; }

        /// <inheritdoc/>
        public Common.User.IUserInfoProvider UserInfoProvider { get; }

        /// <inheritdoc/>
        public DataAccess.Repositories.Interfaces.IConfigurationReportRepository ConfigurationReportRepository { get; }

        /// <inheritdoc/>
        public MasterService.MigrationHistory.IMigrationHistoryAllocator MigrationHistoryAllocator { get; }

        /// <inheritdoc/>
        public IMigrationAggregationManager MigrationAggregationManager { get; }

        /// <inheritdoc/>
        public DataAccess.Repositories.Interfaces.IMigrationTimeRepository MigrationTimeRepository { get; }

        /// <inheritdoc/>
        public DataAccess.Repositories.Interfaces.IMigrationReadinessRepository MigrationReadinessRepository { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MigrationDependencies"/> class.
        /// </summary>
        /// <param name="storageLocationManager">The storage location manager.</param>
        /// <param name="migrationProcessRepository">The migration process repository.</param>
        /// <param name="connectionFactory">The connection factory.</param>
        /// <param name="statisticMigrationRepository">The statistic migration repository.</param>
        /// <param name="archiveStatisticMigrationRepository">The archive statistic migration repository.</param>
        /// <param name="migrationResultRepository">The migration result repository.</param>
        /// <param name="resultsManager">The results manager.</param>
        /// <param name="logRepository">The log repository.</param>
        /// <param name="events">The events.</param>
        /// <param name="migrationSlavesManager">The migration slaves manager.</param>
        /// <param name="configurationRepository">The config settings repository.</param>
        /// <param name="configurationFilesManager">The configuration files manager.</param>
        /// <param name="userInfoProvider">The user info provider.</param>
        /// <param name="configurationReportRepository">The configuration report repository.</param>
        /// <param name="migrationHistoryAllocator">The migration history allocator.</param>
        /// <param name="migrationAggregationManager">The migration aggregation manager.</param>
        /// <param name="migrationTimeRepository">The migration time repository.</param>
        /// <param name="migrationReadinessRepository">The migration readiness repository.</param>
        /// <exception cref="ArgumentNullException">If any of the parameters is null will trigger the ex.</exception>
        public MigrationDependencies(MelveVia.Grpc.Common.Interfaces.IStorageLocationManager storageLocationManager, DataAccess.Repositories.Interfaces.IMigrationProcessRepository migrationProcessRepository, DataAccess.IConnectionFactory connectionFactory, DataAccess.Repositories.Interfaces.IStatisticMigrationRepository statisticMigrationRepository, DataAccess.Repositories.Interfaces.IArchiveStatisticMigrationRepository archiveStatisticMigrationRepository, DataAccess.Repositories.Interfaces.IMigrationResultRepository migrationResultRepository, Domain.Results.IResultsManager resultsManager, DataAccess.Repositories.Interfaces.ILogRepository logRepository, MelveVia.Grpc.Common.Interfaces.IEventsSubscriber events, IMigrationSlavesManager migrationSlavesManager, DataAccess.Repositories.Interfaces.IConfigurationRepository configurationRepository, Domain.ConfigurationManagment.IConfigurationFilesManager configurationFilesManager, Common.User.IUserInfoProvider userInfoProvider, DataAccess.Repositories.Interfaces.IConfigurationReportRepository configurationReportRepository, MasterService.MigrationHistory.IMigrationHistoryAllocator migrationHistoryAllocator, IMigrationAggregationManager migrationAggregationManager, DataAccess.Repositories.Interfaces.IMigrationTimeRepository migrationTimeRepository, DataAccess.Repositories.Interfaces.IMigrationReadinessRepository migrationReadinessRepository)
        {
            // The right side of ?? is evaluated only when the argument is null. The
            // ArgumentNullException then carries the parameter name from nameof, which follows the
            // parameter if it is renamed.
            StorageLocationManager = storageLocationManager ?? throw new ArgumentNullException(nameof(storageLocationManager));
            // Each line runs in turn, so a call passing null for both migrationProcessRepository
            // and logRepository fails here and reports migrationProcessRepository. The
            // LogRepository check is never reached.
            MigrationProcessRepository = migrationProcessRepository ?? throw new ArgumentNullException(nameof(migrationProcessRepository));
            ConnectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
            StatisticMigrationRepository = statisticMigrationRepository ?? throw new ArgumentNullException(nameof(statisticMigrationRepository));
            // Archived statistics have their own repository, separate from
            // StatisticMigrationRepository. Both must be supplied, because a null in either
            // rejects the whole bundle.
            ArchiveStatisticMigrationRepository = archiveStatisticMigrationRepository ?? throw new ArgumentNullException(nameof(archiveStatisticMigrationRepository));
            MigrationResultRepository = migrationResultRepository ?? throw new ArgumentNullException(nameof(migrationResultRepository));
            // ResultsManager comes from the Domain namespace, while most of its neighbours are
            // DataAccess repositories. The bundle treats them alike and checks only for null.
            ResultsManager = resultsManager ?? throw new ArgumentNullException(nameof(resultsManager));
            LogRepository = logRepository ?? throw new ArgumentNullException(nameof(logRepository));
            // The property is named Events, though its type is IEventsSubscriber.
            // MasterServiceDependencies holds an IEventsPublisher instead, so this is the only
            // event interface in this bundle.
            Events = events ?? throw new ArgumentNullException(nameof(events));
            MigrationSlavesManager = migrationSlavesManager ?? throw new ArgumentNullException(nameof(migrationSlavesManager));
            ConfigurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
            ConfigurationFilesManager = configurationFilesManager ?? throw new ArgumentNullException(nameof(configurationFilesManager));
            // UserInfoProvider, MigrationAggregationManager and the statistic, log and time
            // repositories belong to this bundle alone. MasterServiceDependencies has no property
            // of these types.
            UserInfoProvider = userInfoProvider ?? throw new ArgumentNullException(nameof(userInfoProvider));
            ConfigurationReportRepository = configurationReportRepository ?? throw new ArgumentNullException(nameof(configurationReportRepository));
            MigrationHistoryAllocator = migrationHistoryAllocator ?? throw new ArgumentNullException(nameof(migrationHistoryAllocator));
            // IMigrationAggregationManager is written without a namespace prefix, as
            // IMigrationSlavesManager is. The file has only a using for System, so the name
            // resolves from this namespace or an enclosing one.
            MigrationAggregationManager = migrationAggregationManager ?? throw new ArgumentNullException(nameof(migrationAggregationManager));
            MigrationTimeRepository = migrationTimeRepository ?? throw new ArgumentNullException(nameof(migrationTimeRepository));
            // Adding a dependency means a property, a constructor parameter and a matching line
            // here. If the assignment is forgotten, the get-only property stays null, breaking the
            // guarantee the other lines give.
            MigrationReadinessRepository = migrationReadinessRepository ?? throw new ArgumentNullException(nameof(migrationReadinessRepository));
        }
    }
}
