/*
 * Builds RetryFailedItemsGuard instances for a configuration id. Shared dependencies are injected
 * once and passed through unchanged to every guard. On each call, the factory loads the
 * configuration through the provider and asks the primary migration service, via a gRPC client,
 * for the current live process state, so each guard holds the state as it stood at creation. The
 * guard's constructor then parses the id and loads the failed-type map, so creating a guard
 * already queries the database.
 */
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common;
using mireza.Common.Configs;
using mireza.Migration.Core;
using mireza.Migration.Core.SqlDatabase.Interfaces;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.BatchConfigSettingsHashing;
using PoweredBy.Domain.Interfaces;

namespace PoweredBy.Domain.RetryFailedItems;

public class RetryFailedItemsGuardFactory : IRetryFailedItemsGuardFactory
{
    private readonly IConfigurationProvider configurationProvider;
    private readonly IPrimaryMigrationServiceClient primaryMigrationServiceClient;
    private readonly IArchiveStatisticMigrationRepository archiveStatisticMigrationRepository;
    private readonly IRepositoryFactory repositoryFactory;
    private readonly IConnectionFactory connectionFactory;
    private readonly IRetryFailedItemsSupportService supportService;
    private readonly IFeaturesConfiguration featuresConfiguration;
    private readonly IMigrationItemRepository migrationItemRepository;
    private readonly IBatchConfigSettingsHasher batchConfigSettingsHasher;

    public RetryFailedItemsGuardFactory(
        IConfigurationProvider configurationProvider,
        IGrpcClientsFactory grpcClientsFactory,
        IArchiveStatisticMigrationRepository archiveStatisticMigrationRepository,
        IRepositoryFactory repositoryFactory,
        IConnectionFactory connectionFactory,
        IRetryFailedItemsSupportService supportService,
        IFeaturesConfiguration featuresConfiguration,
        IMigrationItemRepository migrationItemRepository,
        IBatchConfigSettingsHasher batchConfigSettingsHasher)
    {
        this.configurationProvider = configurationProvider ?? throw new ArgumentNullException(nameof(configurationProvider));
        this.archiveStatisticMigrationRepository = archiveStatisticMigrationRepository ?? throw new ArgumentNullException(nameof(archiveStatisticMigrationRepository));
        this.repositoryFactory = repositoryFactory ?? throw new ArgumentNullException(nameof(repositoryFactory));
        this.connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
        this.supportService = supportService ?? throw new ArgumentNullException(nameof(supportService));
        this.featuresConfiguration = featuresConfiguration ?? throw new ArgumentNullException(nameof(featuresConfiguration));
        this.migrationItemRepository = migrationItemRepository ?? throw new ArgumentNullException(nameof(migrationItemRepository));
        this.batchConfigSettingsHasher = batchConfigSettingsHasher ?? throw new ArgumentNullException(nameof(batchConfigSettingsHasher));
        // The gRPC factory is used only to build the client below, so it is checked here rather
        // than stored.
        ThrowIf.Argument.IsNull(grpcClientsFactory, nameof(grpcClientsFactory));
        // Built once per factory instance and reused by every CreateAsync call.
        primaryMigrationServiceClient = grpcClientsFactory.BuildPrimaryMigrationServiceClient(false);
    }

    public async Task<IRetryFailedItemsGuard> CreateAsync(Guid configurationId)
    {
        var configuration = configurationProvider.GetConfiguration(configurationId, false);
        // Awaited before construction, because the guard takes a fixed state value, not a client.
        var migrationLiveState = await primaryMigrationServiceClient.GetMigrationProcessState(configurationId.ToString());
        // Can throw ArgumentException when the configuration's ApplicationName is not a GUID, and
        // it loads failed items through a repository before returning.
        return new RetryFailedItemsGuard(configuration, migrationLiveState, archiveStatisticMigrationRepository, supportService, featuresConfiguration, repositoryFactory, connectionFactory, migrationItemRepository, batchConfigSettingsHasher);
    }
}
