using MelveVia.Grpc.Common.Interfaces;
using mireza.Common.Mappers;
using mireza.Migration.Core.SqlDatabase.Interfaces;
using mireza.Migration.Core;
using mireza.Migration.PowerShell;
using PoweredBy.DataAccess.DbManager.Interfaces;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.ConfigurationManagment;
using PoweredBy.Domain.Interfaces;
using PoweredBy.MigrationService.Common;
using PoweredBy.MigrationService.Common.Dependencies;

namespace PoweredBy.ToolsService;

/// <summary>
/// Single bundle of everything the tools service needs, so a service takes one injected object
/// instead of a long constructor. It extends the base service and common dependency contracts, so
/// members declared there are reachable through it too. Adding a member here means every
/// implementation has to supply it.
/// </summary>
public interface IToolsDependencies : IBaseServiceDependencies, PoweredBy.MigrationService.Common.Dependencies.ICommonDependencies
{
    /// <summary>
    /// <see cref="IMigrationHistoryRepository"/>
    /// </summary>
    IMigrationHistoryRepository MigrationHistoryRepository { get; }
    
    /// <summary>
    /// <see cref="IGoogleCacheRepository"/>
    /// </summary>
    IGoogleCacheRepository GoogleCacheRepository { get; }

    /// <summary>
    /// <see cref="IMicrosoftGraphCacheRepository"/>
    /// </summary>
    IMicrosoftGraphCacheRepository MicrosoftGraphCacheRepository { get; }

    /// <summary>
    /// <see cref="IDropboxCacheRepository"/>
    /// </summary>
    IDropboxCacheRepository DropboxCacheRepository { get; }
    
    /// <summary>
    /// <see cref="IBoxCacheRepository"/>
    /// </summary>
    IBoxCacheRepository BoxCacheRepository { get; }
    
    /// <summary>
    /// <see cref="ICentralisedObjectCacheRepository"/>
    /// </summary>
    ICentralisedObjectCacheRepository CentralisedObjectCacheRepository { get; }

    /// <summary>
    /// <see cref="IProjectRepository"/>
    /// </summary>
    public IProjectRepository ProjectRepository { get; }
    
    /// <summary>
    /// <see cref="IProjectConnectionRepository"/>
    /// </summary>
    public IProjectConnectionRepository ProjectConnectionRepository { get; }

    /// <summary>
    /// <see cref="IPlatformConnectionRepository"/>
    /// </summary>
    public IPlatformConnectionRepository PlatformConnectionRepository { get; }

    /// <summary>
    /// <see cref="IMigrationItemRepository"/>
    /// </summary>
    public IMigrationItemRepository MigrationItemRepository { get; }

    /// <summary>
    /// <see cref="IMigrationItemsProvider"/>
    /// </summary>
    IMigrationItemsProvider MigrationItemsProvider { get; }

    /// <summary>
    /// <see cref="INotificationManager"/>
    /// </summary>
    INotificationManager NotificationManager { get; }
    
    /// <summary>
    /// Unlike most members here it has no cross-reference comment, yet it is just as required of
    /// every implementation.
    /// </summary>
    IEventsPublisher EventsPublisher { get; }
    
    /// <summary>
    /// <see cref="IConfigurationHelper"/>
    /// </summary>
    IConfigurationHelper ConfigurationHelper { get; }
    
    /// <summary>
    /// <see cref="IConnectionConfigurationHelper"/>
    /// </summary>
    IConnectionConfigurationHelper ConnectionConfigurationHelper { get; }

    /// <summary>
    /// <see cref="IPowerShellFunctionExecutor"/>
    /// </summary>
    IPowerShellFunctionExecutor PowerShellFunctionExecutor { get; }
    
    /// <summary>
    /// Exposed under the short name Mapper rather than after its type, so callers write Mapper and
    /// not MappingService. Renaming it breaks every call site.
    /// </summary>
    public IMappingService Mapper { get; }

    /// <summary>
    /// <see cref="IArchiveStatisticMigrationRepository"/>
    /// </summary>
    IArchiveStatisticMigrationRepository ArchiveStatisticMigrationRepository { get; }

    /// <summary>
    /// <see cref="IMigrationResultRepository"/>
    /// </summary>
    IMigrationResultRepository MigrationResultRepository { get; }

    /// <summary>
    /// <see cref="IDomainStatisticsSqlDbManager"/>
    /// </summary>
    IDomainStatisticsSqlDbManager DomainStatisticsSqlDbManager { get; }
    
    /// <summary>
    /// <see cref="IDomainSqlDbManager"/>
    /// </summary>
    IDomainSqlDbManager DomainSqlDbManager { get; }

    /// <summary>
    /// <see cref="IRepositoryFactory"/>
    /// </summary>
    IRepositoryFactory RepositoryFactory { get; }

    /// <summary>
    /// <see cref="IStatisticsManager"/>
    /// </summary>
    IStatisticsManager StatisticsManager { get; }

    /// <summary>
    /// <see cref="IPlatformConnectionFilesManager"/>
    /// </summary>
    IPlatformConnectionFilesManager PlatformConnectionFilesManager { get; }
}
