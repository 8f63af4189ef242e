/*
 * Gathers the data-access repositories into one read-only set of properties: customers, audit,
 * projects, configurations and their files, migration processes, items, history, results and
 * scheduling, statistics, platform caches, notifications, reports, users and cloud configuration.
 */
using PoweredBy.DataAccess.Repositories.Interfaces;

namespace PoweredBy.Domain.Interfaces;

public interface IDataAccessDependencies
{
	/// <summary>
	/// Archived migration statistics have their own repository, apart from
	/// StatisticMigrationRepository below.
	/// </summary>
	IArchiveStatisticMigrationRepository ArchiveStatisticMigrationRepository { get; }
	ICustomerRepository CustomerRepository { get; }
	IAuditRepository AuditRepository { get; }
	IMigrationProcessRepository MigrationProcessRepository { get; }

	IMigrationProcessInternalRepository MigrationProcessInternalRepository { get; }
	IProjectRepository ProjectRepository { get; }
	IStatisticMigrationRepository StatisticMigrationRepository { get; }
	IConfigurationRepository ConfigurationRepository { get; }
	IConfigurationFileRepository ConfigurationFileRepository { get; }
	IMigrationItemRepository MigrationItemRepository { get; }
	IMigrationHistoryRepository MigrationHistoryRepository { get; }
	/// <summary>
	/// Per-platform caches have separate repositories for Google, Microsoft Graph and Dropbox data,
	/// plus a centralised object cache further down.
	/// </summary>
	IGoogleCacheRepository GoogleCacheRepository { get; }
	IMicrosoftGraphCacheRepository MicrosoftGraphCacheRepository { get; }
	IDropboxCacheRepository DropboxCacheRepository { get; }
	IMigrationResultRepository MigrationResultRepository { get; }
	IMigrationSchedulingRepository MigrationSchedulingRepository { get; }
	IEmailNotificationsRepository EmailNotificationsRepository { get; }
	IConfigurationReportRepository ConfigurationReportRepository { get; }
	IDomainStatisticsRepository DomainStatisticsRepository { get; }
	ICentralisedObjectCacheRepository CentralisedObjectCacheRepository { get; }
	IAvailableHostedPlatformRepository AvailableHostedPlatformRepository { get; }
	IUserRepository UserRepository { get; }
	/// <summary>
	/// The cloud configuration repositories are named by their full namespace,
	/// PoweredBy.DataAccess.Repositories, not the Interfaces namespace imported above.
	/// </summary>
	PoweredBy.DataAccess.Repositories.ICloudConfigAdministrationRepository CloudConfigAdministrationRepository { get; }
	PoweredBy.DataAccess.Repositories.ICloudConfigSettingsRepository CloudConfigSettingsRepository { get; }
	PoweredBy.DataAccess.Repositories.ICloudConfigLogsRepository CloudConfigLogsRepository { get; }
}
