using Microsoft.Extensions.Options;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common.Configs;
using mireza.Migration.Core;
using PoweredBy.DataAccess.Repositories.Interfaces;
using ServiceConfig = PoweredBy.MigrationInterface.Grpc.ServiceConfig;

namespace mireza.Migration.MigrationProcess.Controllers
{
    /// <summary>
    /// The form the secondary service (035) runs its items with: never a desktop run, progress stats
    /// as the configuration sets them, and per item the parallel migration type and the failed-item
    /// retry mode, which are logged with the item (the worker reads the retry feature from its
    /// options and the run type from the configuration).
    /// </summary>
    public sealed partial class ProcessController
    {
        private readonly IStatisticsManager _statisticsManager;
        private readonly IArchiveStatisticMigrationRepository _archiveRepository;
        private readonly IOptions<ServiceConfig> _serviceConfig;

        public ProcessController(IFeaturesConfiguration featuresConfiguration, Configuration configuration, IStatisticsManager statisticsManager,
            bool checkUsersOnly, bool systemAddressBook, string configLocation, IOptions<ServiceConfig> serviceConfig, UpdateUserDelegate callback,
            IArchiveStatisticMigrationRepository archiveRepository)
            : this(featuresConfiguration, configuration, checkUsersOnly, systemAddressBook, configLocation, false, configuration?.ProgressStatsEnabled ?? false, callback)
        {
            _statisticsManager = statisticsManager;
            _serviceConfig = serviceConfig;
            _archiveRepository = archiveRepository;
        }

        public void StartMigrateItem(string id, bool preMigrationStepFail, ParallelMigrationType parallelMigrationType, bool retryFailedItemsMode)
        {
            Logger.Debug("Start item {0} (parallel type {1}, failed items retry {2})", id, parallelMigrationType, retryFailedItemsMode);
            StartMigrateItem(id, preMigrationStepFail);
        }

        public void StopMigrateItem(string id, ParallelMigrationType parallelMigrationType)
        {
            Logger.Debug("Stop item {0} (parallel type {1})", id, parallelMigrationType);
            StopMigrateItem(id);
        }

        public void RestartMigrateItem(string id, string slaveId, bool enableTrace, ParallelMigrationType parallelMigrationType, bool retryFailedItemsMode)
        {
            Logger.Debug("Restart item {0} on {1} (parallel type {2}, failed items retry {3})", id, slaveId, parallelMigrationType, retryFailedItemsMode);
            RestartMigrateItem(id, slaveId, enableTrace);
        }
    }
}
