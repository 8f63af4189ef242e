/*
 * Gathers the services the ZenroVoApi code relies on into one injectable interface. It covers
 * repositories for configurations, projects, files, connections, scheduling, statistics, results
 * and items, plus the migration gRPC client, tools and connection-test services, settings
 * resolution and preprocessing, licensing, localization and mapping. Besides the getters it has
 * two cache-clearing methods keyed by Guid, so callers can drop cached configuration or
 * migration-item data.
 */
namespace PoweredBy.Web.ZenroVoApi
{
    public interface IApiDependencies
    {
        PoweredBy.DataAccess.Repositories.Interfaces.IConfigurationRepository ConfigurationRepository { get; }

        MelveVia.Grpc.Clients.Interfaces.IPrimaryMigrationServiceClient MigrationService { get; }

        PoweredBy.DataAccess.Repositories.Interfaces.IArchiveStatisticMigrationRepository ArchiveMigrationRepository { get; }

        IConfigurationSettingsResolver SettingsResolver { get; }

        PoweredBy.DataAccess.Repositories.Interfaces.IProjectRepository ProjectRepository { get; }

        PoweredBy.DataAccess.Repositories.Interfaces.IConfigurationFileRepository ConfigurationFileRepository { get; }

        PoweredBy.DataAccess.IConnectionFactory ConnectionFactory { get; }

        PoweredBy.Domain.License.ILicenseManager LicenseManager { get; }

        PoweredBy.DataAccess.Repositories.Interfaces.IMigrationSchedulingRepository SchedulingRepository { get; }

        MelveVia.Grpc.Common.Interfaces.IToolsService ToolsService { get; }

        MelveVia.Grpc.Common.Interfaces.ITestConnectionService TestConnectionService { get; }

        PoweredBy.DataAccess.Repositories.Interfaces.IStatisticMigrationRepository StatisticRepository { get; }

        PoweredBy.Domain.ConfigurationManagment.IConfigurationPreprocessor ConfigurationPreprocessor { get; }

        PoweredBy.DataAccess.Repositories.Interfaces.IMigrationResultRepository MigrationResultRepository { get; }

        PoweredBy.DataAccess.Repositories.Interfaces.IMigrationItemRepository MigrationItemRepository { get; }

        PoweredBy.Localization.ILocalizationProvider LocalizationProvider { get; }

        IMigrationStatistics MigrationStatistics { get; }

        void ClearMigrationItemsCache(System.Guid id);

        void ClearConfigurationCache(System.Guid id);

        AutoMapper.IMapper Mapper { get; }

        /// <summary>
        /// The same wrapper contract ValidateConfiguration uses for migration-service calls, with
        /// optional timeout and call-count limits.
        /// </summary>
        PoweredBy.Web.Utils.IServiceCaller ServiceCaller { get; }

        PoweredBy.DataAccess.Repositories.Interfaces.IProjectConnectionRepository ProjectConnectionRepository { get; }
    }
}
