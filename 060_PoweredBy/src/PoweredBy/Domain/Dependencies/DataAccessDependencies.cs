using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.Interfaces;

namespace PoweredBy.Domain.Dependencies
{
    /// <summary>
    /// The repositories of IDataAccessDependencies in one object, so a controller takes one
    /// dependency instead of many. Every repository is required (a missing one fails
    /// construction) except the portal-only ones at the end: the user and Cloud Config
    /// repositories, which the migration service does not register.
    /// </summary>
    public class DataAccessDependencies : IDataAccessDependencies
    {
        public DataAccessDependencies(
            IArchiveStatisticMigrationRepository archiveStatisticMigrationRepository,
            ICustomerRepository customerRepository,
            IAuditRepository auditRepository,
            IMigrationProcessRepository migrationProcessRepository,
            IMigrationProcessInternalRepository migrationProcessInternalRepository,
            IProjectRepository projectRepository,
            IStatisticMigrationRepository statisticMigrationRepository,
            IConfigurationRepository configurationRepository,
            IConfigurationFileRepository configurationFileRepository,
            IMigrationItemRepository migrationItemRepository,
            IMigrationHistoryRepository migrationHistoryRepository,
            IGoogleCacheRepository googleCacheRepository,
            IMicrosoftGraphCacheRepository microsoftGraphCacheRepository,
            IDropboxCacheRepository dropboxCacheRepository,
            IMigrationResultRepository migrationResultRepository,
            IMigrationSchedulingRepository migrationSchedulingRepository,
            IEmailNotificationsRepository emailNotificationsRepository,
            IConfigurationReportRepository configurationReportRepository,
            IDomainStatisticsRepository domainStatisticsRepository,
            ICentralisedObjectCacheRepository centralisedObjectCacheRepository,
            IAvailableHostedPlatformRepository availableHostedPlatformRepository,
            IUserRepository userRepository = null,
            PoweredBy.DataAccess.Repositories.ICloudConfigAdministrationRepository cloudConfigAdministrationRepository = null,
            PoweredBy.DataAccess.Repositories.ICloudConfigSettingsRepository cloudConfigSettingsRepository = null,
            PoweredBy.DataAccess.Repositories.ICloudConfigLogsRepository cloudConfigLogsRepository = null)
        {
            ArchiveStatisticMigrationRepository = archiveStatisticMigrationRepository ?? throw new ArgumentNullException(nameof(archiveStatisticMigrationRepository));
            CustomerRepository = customerRepository ?? throw new ArgumentNullException(nameof(customerRepository));
            AuditRepository = auditRepository ?? throw new ArgumentNullException(nameof(auditRepository));
            MigrationProcessRepository = migrationProcessRepository ?? throw new ArgumentNullException(nameof(migrationProcessRepository));
            MigrationProcessInternalRepository = migrationProcessInternalRepository ?? throw new ArgumentNullException(nameof(migrationProcessInternalRepository));
            ProjectRepository = projectRepository ?? throw new ArgumentNullException(nameof(projectRepository));
            StatisticMigrationRepository = statisticMigrationRepository ?? throw new ArgumentNullException(nameof(statisticMigrationRepository));
            ConfigurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
            ConfigurationFileRepository = configurationFileRepository ?? throw new ArgumentNullException(nameof(configurationFileRepository));
            MigrationItemRepository = migrationItemRepository ?? throw new ArgumentNullException(nameof(migrationItemRepository));
            MigrationHistoryRepository = migrationHistoryRepository ?? throw new ArgumentNullException(nameof(migrationHistoryRepository));
            GoogleCacheRepository = googleCacheRepository ?? throw new ArgumentNullException(nameof(googleCacheRepository));
            MicrosoftGraphCacheRepository = microsoftGraphCacheRepository ?? throw new ArgumentNullException(nameof(microsoftGraphCacheRepository));
            DropboxCacheRepository = dropboxCacheRepository ?? throw new ArgumentNullException(nameof(dropboxCacheRepository));
            MigrationResultRepository = migrationResultRepository ?? throw new ArgumentNullException(nameof(migrationResultRepository));
            MigrationSchedulingRepository = migrationSchedulingRepository ?? throw new ArgumentNullException(nameof(migrationSchedulingRepository));
            EmailNotificationsRepository = emailNotificationsRepository ?? throw new ArgumentNullException(nameof(emailNotificationsRepository));
            ConfigurationReportRepository = configurationReportRepository ?? throw new ArgumentNullException(nameof(configurationReportRepository));
            DomainStatisticsRepository = domainStatisticsRepository ?? throw new ArgumentNullException(nameof(domainStatisticsRepository));
            CentralisedObjectCacheRepository = centralisedObjectCacheRepository ?? throw new ArgumentNullException(nameof(centralisedObjectCacheRepository));
            AvailableHostedPlatformRepository = availableHostedPlatformRepository ?? throw new ArgumentNullException(nameof(availableHostedPlatformRepository));
            UserRepository = userRepository;
            CloudConfigAdministrationRepository = cloudConfigAdministrationRepository;
            CloudConfigSettingsRepository = cloudConfigSettingsRepository;
            CloudConfigLogsRepository = cloudConfigLogsRepository;
        }

        public IArchiveStatisticMigrationRepository ArchiveStatisticMigrationRepository { get; }
        public ICustomerRepository CustomerRepository { get; }
        public IAuditRepository AuditRepository { get; }
        public IMigrationProcessRepository MigrationProcessRepository { get; }
        public IMigrationProcessInternalRepository MigrationProcessInternalRepository { get; }
        public IProjectRepository ProjectRepository { get; }
        public IStatisticMigrationRepository StatisticMigrationRepository { get; }
        public IConfigurationRepository ConfigurationRepository { get; }
        public IConfigurationFileRepository ConfigurationFileRepository { get; }
        public IMigrationItemRepository MigrationItemRepository { get; }
        public IMigrationHistoryRepository MigrationHistoryRepository { get; }
        public IGoogleCacheRepository GoogleCacheRepository { get; }
        public IMicrosoftGraphCacheRepository MicrosoftGraphCacheRepository { get; }
        public IDropboxCacheRepository DropboxCacheRepository { get; }
        public IMigrationResultRepository MigrationResultRepository { get; }
        public IMigrationSchedulingRepository MigrationSchedulingRepository { get; }
        public IEmailNotificationsRepository EmailNotificationsRepository { get; }
        public IConfigurationReportRepository ConfigurationReportRepository { get; }
        public IDomainStatisticsRepository DomainStatisticsRepository { get; }
        public ICentralisedObjectCacheRepository CentralisedObjectCacheRepository { get; }
        public IAvailableHostedPlatformRepository AvailableHostedPlatformRepository { get; }
        public IUserRepository UserRepository { get; }
        public PoweredBy.DataAccess.Repositories.ICloudConfigAdministrationRepository CloudConfigAdministrationRepository { get; }
        public PoweredBy.DataAccess.Repositories.ICloudConfigSettingsRepository CloudConfigSettingsRepository { get; }
        public PoweredBy.DataAccess.Repositories.ICloudConfigLogsRepository CloudConfigLogsRepository { get; }
    }
}
