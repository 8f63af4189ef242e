using mireza.Common;

namespace PoweredBy.MasterService
{
    public partial class MigrationAggregationManager
    {
        /// <summary>
        /// Name of the statistics processor (045) executable in its installation folder.
        /// </summary>
        private const string StatsProcessorExecutable = "MigrationStatsProcessor.exe";

        /// <summary>
        /// Runs while this process holds the domain's aggregation mutex: records the migration as
        /// running for the domain (creating the domain entry), then starts the statistics
        /// processor for the domain with the migration's customer, id, licence and trace level.
        /// The processor takes its own per-domain mutex, so a second launch for a domain whose
        /// processor still runs ends at once.
        /// </summary>
        private void AddLaunchAggregator(ProcessingMigrationInfo processMigrationInfo, string migrationId)
        {
            var domain = processMigrationInfo.Configuration.ImportDomain;
            AddMigrationRun(domain, migrationId, true);

            var installationFolder = mireza.Migration.Core.Windows.RegistryHelper.GetStatsProcessorInstallationPath();
            if (string.IsNullOrEmpty(installationFolder))
            {
                _logger.Warn("The statistics processor is not installed (no StatsProcessorPath); no aggregation runs for the domain: {0}. migrationId: {1}", domain, migrationId);
                return;
            }

            var process = ProcessUtils.CreateProcessWithPath(installationFolder, StatsProcessorExecutable, GetFolderData(processMigrationInfo, migrationId));
            process.Start();
            _logger.Debug("Statistics processor started (pid {0}) for the domain: {1}. migrationId: {2}", process.Id, domain, migrationId);
        }

        /// <summary>
        /// Drops this manager's reference to the Redis connection on dispose. The connection itself
        /// belongs to RedisConnectionHelper's cache, which other components share, so it stays open.
        /// </summary>
        private void SignalConnectionMultiplexerDisposing()
        {
            lock (_pipeLock)
            {
                _connection = null;
            }
        }
    }
}
