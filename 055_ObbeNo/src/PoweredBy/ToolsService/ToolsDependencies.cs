/*
 * Bundles twenty-eight service, repository and manager references into one object that implements
 * IToolsDependencies, so a consumer can receive a single parameter instead of each service
 * separately. Construction is the only step that does any work: every argument is checked for null
 * and stored in a readonly field. After that, the object only hands out those stored references
 * through get-only properties. The references cannot be swapped after construction, and any code
 * holding this object sees the same instances.
 */
using System;
using MelveVia.Grpc.Common.Interfaces;
using mireza.Common.Mappers;
using mireza.Migration.Core;
using mireza.Migration.Core.SqlDatabase.Interfaces;
using mireza.Migration.PowerShell;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.DbManager.Interfaces;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.ConfigurationManagment;
using PoweredBy.Domain.Interfaces;
using PoweredBy.MigrationService.Common;

namespace PoweredBy.ToolsService
{
    /// <summary>
    /// Holds no logic of its own beyond null checks, so all behaviour comes from the objects passed
    /// in. Adding a dependency means adding a field, a constructor parameter, an assignment and a
    /// property here, plus the matching member on IToolsDependencies.
    /// </summary>
    public class ToolsDependencies : IToolsDependencies
    {
        /// <summary>
        /// Every field is readonly and is assigned exactly once, in the constructor. Because of
        /// that, each property further down returns the same instance for the whole lifetime of
        /// this object.
        /// </summary>
        private readonly IStorageLocationManager _storageLocationManager;
        private readonly IMigrationHistoryRepository _migrationHistoryRepository;
        private readonly IGoogleCacheRepository _googleCacheRepository;
        private readonly IConfigurationRepository _configurationRepository;
        private readonly IConnectionFactory _connectionFactory;
        private readonly IProjectRepository _projectRepository;
        private readonly IConfigurationFilesManager _configurationFilesManager;
        private readonly IMigrationItemRepository _migrationItemRepository;
        private readonly IMigrationItemsProvider _migrationItemsProvider;
        private readonly INotificationManager _notificationManager;
        private readonly IEventsPublisher _eventsPublisher;
        private readonly IConfigurationHelper _configurationHelper;
        private readonly IPowerShellFunctionExecutor _powerShellFunctionExecutor;
        private readonly ICentralisedObjectCacheRepository _centralisedObjectCacheRepository;
        private readonly IMicrosoftGraphCacheRepository _microsoftGraphCacheRepository;
        private readonly IDropboxCacheRepository _dropboxCacheRepository;
        private readonly IBoxCacheRepository _boxCacheRepository;
        /// <summary>
        /// The field and its property are named for mapping while the type is IMappingService;
        /// consumers reach it as Mapper, not MappingService.
        /// </summary>
        private readonly IMappingService _mapper;
        private readonly IArchiveStatisticMigrationRepository _archiveStatisticMigrationRepository;
        private readonly IMigrationResultRepository _migrationResultRepository;
        private readonly IDomainStatisticsSqlDbManager _domainStatisticsSqlDbManager;
        private readonly IDomainSqlDbManager _domainSqlDbManager;
        private readonly IConnectionConfigurationHelper _connectionConfigurationHelper;
        private readonly IPlatformConnectionRepository _platformConnectionRepository;
        private readonly IProjectConnectionRepository _projectConnectionRepository;
        private readonly IRepositoryFactory _repositoryFactory;
        private readonly IStatisticsManager _statisticsManager;
        private readonly IPlatformConnectionFilesManager _platformConnectionFilesManager;

        /// <summary>
        /// The parameter order differs from the field order; for example, eventsPublisher comes
        /// after domainSqlDbManager here but is declared as a field right after
        /// notificationManager. Any caller passing arguments by position must follow this parameter
        /// list, not the field list.
        /// </summary>
        public ToolsDependencies(IStorageLocationManager storageLocationManager, IMigrationHistoryRepository migrationHistoryRepository, IGoogleCacheRepository googleCacheRepository, IConfigurationRepository configurationRepository, IConnectionFactory connectionFactory, IProjectRepository projectRepository, IConfigurationFilesManager configurationFilesManager, IMigrationItemRepository migrationItemRepository, IMigrationItemsProvider migrationItemsProvider, INotificationManager notificationManager, IConfigurationHelper configurationHelper, IPowerShellFunctionExecutor powerShellFunctionExecutor, ICentralisedObjectCacheRepository centralisedObjectCacheRepository, IMicrosoftGraphCacheRepository microsoftGraphCacheRepository, IDropboxCacheRepository dropboxCacheRepository, IBoxCacheRepository boxCacheRepository, IMappingService mapper, IArchiveStatisticMigrationRepository archiveStatisticMigrationRepository, IMigrationResultRepository migrationResultRepository, IDomainStatisticsSqlDbManager domainStatisticsSqlDbManager, IDomainSqlDbManager domainSqlDbManager, IEventsPublisher eventsPublisher, IConnectionConfigurationHelper connectionConfigurationHelper, IPlatformConnectionRepository platformConnectionRepository, IProjectConnectionRepository projectConnectionRepository, IRepositoryFactory repositoryFactory, IStatisticsManager statisticsManager, IPlatformConnectionFilesManager platformConnectionFilesManager)
        {
            // Each assignment uses a throw expression, so a null argument raises
            // ArgumentNullException with the parameter name, and the object is never created
            // half-filled. The checks run in the order written here, which differs from the
            // parameter order. The first null met in this sequence is the one reported.
            _storageLocationManager = storageLocationManager ?? throw new ArgumentNullException(nameof(storageLocationManager));
            _migrationHistoryRepository = migrationHistoryRepository ?? throw new ArgumentNullException(nameof(migrationHistoryRepository));
            _googleCacheRepository = googleCacheRepository ?? throw new ArgumentNullException(nameof(googleCacheRepository));
            // These four cache repositories are checked before configurationRepository even though
            // they come later in the parameter list. If both microsoftGraphCacheRepository and
            // configurationRepository were null, the exception would name
            // microsoftGraphCacheRepository, because it is assigned first.
            _microsoftGraphCacheRepository = microsoftGraphCacheRepository ?? throw new ArgumentNullException(nameof(microsoftGraphCacheRepository));
            _dropboxCacheRepository = dropboxCacheRepository ?? throw new ArgumentNullException(nameof(dropboxCacheRepository));
            _boxCacheRepository = boxCacheRepository ?? throw new ArgumentNullException(nameof(boxCacheRepository));
            // The mapper is also checked out of parameter order, ahead of configurationRepository
            // and the connection factory. A null mapper together with a null connectionFactory
            // therefore reports mapper.
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            _configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
            _connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
            _projectRepository = projectRepository ?? throw new ArgumentNullException(nameof(projectRepository));
            _configurationFilesManager = configurationFilesManager ?? throw new ArgumentNullException(nameof(configurationFilesManager));
            _migrationItemRepository = migrationItemRepository ?? throw new ArgumentNullException(nameof(migrationItemRepository));
            _migrationItemsProvider = migrationItemsProvider ?? throw new ArgumentNullException(nameof(migrationItemsProvider));
            _notificationManager = notificationManager ?? throw new ArgumentNullException(nameof(notificationManager));
            _configurationHelper = configurationHelper ?? throw new ArgumentNullException(nameof(configurationHelper));
            _powerShellFunctionExecutor = powerShellFunctionExecutor ?? throw new ArgumentNullException(nameof(powerShellFunctionExecutor));
            _centralisedObjectCacheRepository = centralisedObjectCacheRepository ?? throw new ArgumentNullException(nameof(centralisedObjectCacheRepository));
            _archiveStatisticMigrationRepository = archiveStatisticMigrationRepository ?? throw new ArgumentNullException(nameof(archiveStatisticMigrationRepository));
            _migrationResultRepository = migrationResultRepository ?? throw new ArgumentNullException(nameof(migrationResultRepository));
            _domainStatisticsSqlDbManager = domainStatisticsSqlDbManager ?? throw new ArgumentNullException(nameof(domainStatisticsSqlDbManager));
            _domainSqlDbManager = domainSqlDbManager ?? throw new ArgumentNullException(nameof(domainSqlDbManager));
            // eventsPublisher is assigned near the end, matching its late position among the
            // parameters rather than its early field position. A null eventsPublisher is reported
            // only if every argument assigned above it is non-null.
            _eventsPublisher = eventsPublisher ?? throw new ArgumentNullException(nameof(eventsPublisher));
            _connectionConfigurationHelper = connectionConfigurationHelper ?? throw new ArgumentNullException(nameof(connectionConfigurationHelper));
            _platformConnectionRepository = platformConnectionRepository ?? throw new ArgumentNullException(nameof(platformConnectionRepository));
            _projectConnectionRepository = projectConnectionRepository ?? throw new ArgumentNullException(nameof(projectConnectionRepository));
            _repositoryFactory = repositoryFactory ?? throw new ArgumentNullException(nameof(repositoryFactory));
            _statisticsManager = statisticsManager ?? throw new ArgumentNullException(nameof(statisticsManager));
            // This is the last check, so a null platformConnectionFilesManager surfaces only when
            // all twenty-seven other arguments are present.
            _platformConnectionFilesManager = platformConnectionFilesManager ?? throw new ArgumentNullException(nameof(platformConnectionFilesManager));
        }

        /// <summary>
        /// Each property is an expression-bodied getter with no setter that returns its backing
        /// field directly. Reading one never creates or wraps an object and can never yield null,
        /// since the constructor already rejected nulls.
        /// </summary>
        public IStorageLocationManager StorageLocationManager => _storageLocationManager;

        public IMigrationHistoryRepository MigrationHistoryRepository => _migrationHistoryRepository;

        public IGoogleCacheRepository GoogleCacheRepository => _googleCacheRepository;

        public IConfigurationRepository ConfigurationRepository => _configurationRepository;

        public IConnectionFactory ConnectionFactory => _connectionFactory;

        public IProjectRepository ProjectRepository => _projectRepository;

        public IConfigurationFilesManager ConfigurationFilesManager => _configurationFilesManager;

        public IMigrationItemRepository MigrationItemRepository => _migrationItemRepository;

        public IMigrationItemsProvider MigrationItemsProvider => _migrationItemsProvider;

        public INotificationManager NotificationManager => _notificationManager;

        /// <summary>
        /// EventsPublisher and ConfigurationHelper sit next to each other without a blank line but
        /// behave like every other property here: a plain read of the stored reference.
        /// </summary>
        public IEventsPublisher EventsPublisher => _eventsPublisher;
        public IConfigurationHelper ConfigurationHelper => _configurationHelper;

        public IPowerShellFunctionExecutor PowerShellFunctionExecutor => _powerShellFunctionExecutor;

        public ICentralisedObjectCacheRepository CentralisedObjectCacheRepository => _centralisedObjectCacheRepository;

        public IMicrosoftGraphCacheRepository MicrosoftGraphCacheRepository => _microsoftGraphCacheRepository;

        public IDropboxCacheRepository DropboxCacheRepository => _dropboxCacheRepository;

        public IBoxCacheRepository BoxCacheRepository => _boxCacheRepository;

        /// <summary>
        /// Exposes the IMappingService under the shorter name Mapper, so the name a consumer uses
        /// differs from both the type name and the constructor parameter name mapper.
        /// </summary>
        public IMappingService Mapper => _mapper;

        public IArchiveStatisticMigrationRepository ArchiveStatisticMigrationRepository => _archiveStatisticMigrationRepository;

        public IMigrationResultRepository MigrationResultRepository => _migrationResultRepository;

        public IDomainStatisticsSqlDbManager DomainStatisticsSqlDbManager => _domainStatisticsSqlDbManager;

        public IDomainSqlDbManager DomainSqlDbManager => _domainSqlDbManager;

        public IConnectionConfigurationHelper ConnectionConfigurationHelper => _connectionConfigurationHelper;

        public IPlatformConnectionRepository PlatformConnectionRepository => _platformConnectionRepository;

        public IProjectConnectionRepository ProjectConnectionRepository => _projectConnectionRepository;

        /// <summary>
        /// Returns the stored repository factory unchanged; any repositories a consumer builds
        /// through it come from that factory, not from this class.
        /// </summary>
        public IRepositoryFactory RepositoryFactory => _repositoryFactory;

        public IStatisticsManager StatisticsManager => _statisticsManager;
        /// <summary>
        /// This is the last of the twenty-eight pass-through properties, one per constructor
        /// argument, completing the set that IToolsDependencies requires.
        /// </summary>
        public IPlatformConnectionFilesManager PlatformConnectionFilesManager => _platformConnectionFilesManager;
    }
}
