/*
 * Keeps at most one drive readiness scan executor per configuration id in a concurrent dictionary
 * and drives it through its lifecycle. Start resolves the full configuration and adds an executor
 * if none exists for that id. GetStatus combines per-domain results stored through RegistryHelper
 * with the live state of any executor still held. Stop either asks a running scan to cancel or
 * removes and disposes a finished one. A background loop started from the constructor polls every
 * five seconds and cleans up, removes and disposes completed executors, sharing a static lock with
 * Stop.
 */
using PoweredBy.DataAccess.Repositories.Interfaces;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using mireza.Migration.Core;
using mireza.Migration.Google.DriveReadiness;
using NLog;
using PoweredBy.DataAccess.Repositories;
using PoweredBy.Domain.ConfigurationManagment;
using PoweredBy.Domain.UsersExport;
using MelveVia.Grpc.Common.Interfaces;
using PoweredBy.MigrationInterface.NServiceBus.DriveReadiness;

namespace PoweredBy.MasterService.DriveReadiness
{
    public class DriveReadinessScanService : IDriveReadinessScanService
    {
        private readonly IConfigurationHelper _configurationHelper;
        private readonly IConfigurationRepository _configurationRepository;
        private readonly IMigrationItemRepository _migrationItemRepository;
        private readonly IEventsPublisher _publisher;
        /// <summary>
        /// Keyed by configuration id. Entries are added only by Start and removed either by Stop or
        /// by the background cleanup loop.
        /// </summary>
        private readonly ConcurrentDictionary<Guid,DriveReadinessScanExecutor> _activeExecutors = new ConcurrentDictionary<Guid, DriveReadinessScanExecutor>();
        private static readonly NLog.Logger _logger = NLog.LogManager.GetLogger("DriveReadinessScanService");
        /// <summary>
        /// Static, so it is shared by every instance of the service. It serialises Stop's
        /// check-then-remove with FindCompletedExecutor's scan of the dictionary.
        /// </summary>
        private static readonly object _lock = new object();

        public DriveReadinessScanService(
            IConfigurationHelper configurationHelper,
            IConfigurationRepository configurationRepository,
            IMigrationItemRepository migrationItemRepository,
            IEventsPublisher eventsPublisher)
        {
            this._configurationHelper = configurationHelper ?? throw new ArgumentNullException(nameof(configurationHelper));
            this._configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
            this._migrationItemRepository = migrationItemRepository ?? throw new ArgumentNullException(nameof(migrationItemRepository));
            this._publisher = eventsPublisher ?? throw new ArgumentNullException(nameof(eventsPublisher));
            Init();
        }

        private void Init()
        {
            // The returned task is not awaited, and InitFactory never exits, so the cleanup loop
            // keeps running for as long as the process does.
            Task.Factory.StartNew(InitFactory, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// The registry-backed fields are always filled. Tests, HasResults and Status are set only
        /// while an executor for this configuration is still in the dictionary; otherwise they keep
        /// their default values.
        /// </summary>
        public DriveReadinessScanStatus GetStatus(DriveReadinessScanStatusRequest request)
        {
            _logger.Trace($"{nameof(GetStatus)}: {request.ConfigurationId}");
            // Each status request reloads and prepares the whole configuration from the
            // repositories, because only the import domain and the required-for-config check are
            // taken from it.
            var configuration = ResolveConfigurationToRun(request.ConfigurationId, request.CustomerId);
            string domain = configuration.ImportDomain;
            var response = new DriveReadinessScanStatus
            {
                ConfigurationId = request.ConfigurationId,
                Domain = domain,
                RequiredForConfig = DriveReadinessHelper.IsRequiredForConfig(configuration),
                HasPreviouslyRun = RegistryHelper.GetDriveScanRan(domain),
                HadWarnings = RegistryHelper.GetDriveScanWarnings(domain) != mireza.Common.DriveReadinessWarning.None,
                ResultsPath = RegistryHelper.GetDriveScanResultsPath(domain),
                LastRunDate = RegistryHelper.GetDriveScanCompleteDate(domain)
            };
            if (_activeExecutors.TryGetValue(request.ConfigurationId, out var executor))
            {
                if (request.IncludeTests)
                {
                    // The per-test status is copied only when the request asks for it.
                    response.Tests = executor.GetTestsStatus().Values.ToList();
                }

                response.HasResults = executor.HasComplete();
                response.Status = executor.GetStatus();
            }

            return response;
        }

        public void Start(StartDriveReadinessScan options)
        {
            _logger.Trace($"{nameof(Start)}");
            var config = ResolveConfigurationToRun(options.ConfigurationId, options.CustomerId);
            // GetOrAdd keeps an executor that is already registered, so a repeated Start for the
            // same configuration does not replace a running scan. The configuration is still
            // resolved before the dictionary is checked.
            _activeExecutors.GetOrAdd(options.ConfigurationId,
                id => new DriveReadinessScanExecutor(id, config, new DriveReadinessScanner(config), _publisher));
        }

        public void Stop(StopDriveReadinessScan options)
        {
            _logger.Trace($"{nameof(Stop)}: {options.ConfigurationId}");
            lock (_lock)
            {
                if (_activeExecutors.TryGetValue(options.ConfigurationId, out var executor))
                {

                    // A running scan is only asked to cancel and stays in the dictionary. A later
                    // Stop, once its status is no longer InProgress, removes and disposes it; the
                    // cleanup loop also removes it once it reports Completed.
                    if (executor.GetStatus() == DriveReadinessScanExecutionStatus.InProgress)
                    {
                        executor.CancelScan();
                        _logger.Trace($"{nameof(Stop)} - Attempting to cancel: {options.ConfigurationId}");
                    }
                    else if (_activeExecutors.TryRemove(options.ConfigurationId, out var existing))
                    {
                        _logger.Debug($"{nameof(Stop)} - Removing: {options.ConfigurationId}");
                        existing.Dispose();
                    }
                }
            }
        }

        #region Helpers

        private Configuration ResolveConfigurationToRun(Guid configurationId, Guid customerId)
        {
            var configurationEntry = _configurationRepository.GetById(configurationId);
            // Prepares the stored configuration, passing false as the last argument.
            // UserConfigurations is then replaced with one mapped entry for each migration item
            // whose Migrate flag is set. For example, three items of which two have Migrate set
            // give two user configurations.
            var configuration = _configurationHelper.PrepareConfigurationToMigrate(configurationEntry.Configuration, configurationId, customerId, false);
            configuration.UserConfigurations = _migrationItemRepository.GetByConfigurationId(configurationId).Where(i => i.Migrate).Select(
                id => UserManager.MapUserConfiguration(configuration, id)).ToList();
            return configuration;
        }

        /// <summary>
        /// Background task responsible for removing completed executors
        /// </summary>
        private async Task InitFactory()
        {
            // Each pass removes at most one completed executor, so three completed scans take
            // about three passes, or roughly fifteen seconds, to clear.
            while (true)
            {
                try
                {
                    if (_activeExecutors.Count > 0)
                    {
                        var finished = FindCompletedExecutor();
                        // Guid.Empty signals that nothing has completed, because FirstOrDefault on
                        // key/value pairs yields a default pair whose key is Guid.Empty.
                        if (finished != Guid.Empty && _activeExecutors.TryGetValue(finished, out var finishedExecutor))
                        {
                            _logger.Trace($"{nameof(InitFactory)} - Cleaning up: {finished}");
                            try
                            {
                                try
                                {
                                    // Errors from Cleanup are logged and swallowed. The finally
                                    // block still removes and disposes the executor, so a failing
                                    // executor is not picked up again on every pass.
                                    finishedExecutor.Cleanup();
                                }
                                catch (Exception ex)
                                {
                                    _logger.Error(ex, "Error occurred while cleaning up drive readiness scan");
                                }
                            }
                            finally
                            {
                                if (_activeExecutors.TryRemove(finished, out var removedExecutor))
                                {
                                    removedExecutor.Dispose();
                                }
                            }
                        }
                    }
                }
                catch(Exception ex)
                {
                    _logger.Error(ex, "Error occurred in cleanup background task");
                }
                finally
                {
                    // The delay sits in finally so that the loop pauses even after an error
                    // instead of spinning.
                    await Task.Delay(5000);
                }
            }
        }


        
        private Guid FindCompletedExecutor()
        {
            lock (_lock)
            {
                // Ordering by start time makes the oldest completed executor the one cleaned up
                // first.
                return _activeExecutors
                    .OrderBy(e => e.Value.GetStartTime())
                    .FirstOrDefault(e => e.Value.GetStatus() == DriveReadinessScanExecutionStatus.Completed)
                    .Key;
            }
        }

        #endregion

    }
}
