/*
 * Coordinates migration readiness scans per configuration. Start registers an executor in a shared
 * map keyed by ConfigurationId and begins publishing polling events. A background checker, started
 * by the constructor, picks waiting scans and runs them, while Stop cancels or discards them. The
 * map is the shared state: while a key is present its polling loop keeps running, and once the
 * checker or Stop removes it, that loop publishes a completion event. The checker and Stop share a
 * lock, so picking the next scan never interleaves with Stop's status check and removal.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using NLog;
using PoweredBy.DataAccess.Models.MigrationReadiness;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.ConfigurationManagment;
using PoweredBy.Domain.MigrationReadiness;
using PoweredBy.Domain.UsersExport;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Migration.Core;

namespace PoweredBy.MasterService.MigrationReadiness
{
    public class MigrationReadinessScanService : IMigrationReadinessScanService
    {
        private static readonly Logger _logger = LogManager.GetLogger("LOG");
        /// <summary>
        /// Holds one executor per ConfigurationId, from Start until the checker finishes it or Stop
        /// removes it; the key's presence alone keeps the polling loop started in Start alive.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, MigrationReadinessScanExecutor> _runningScans = new ConcurrentDictionary<Guid, MigrationReadinessScanExecutor>();
        private readonly IConfigurationHelper _configurationHelper;
        private readonly IConfigurationRepository _configurationRepository;
        private readonly IMigrationItemRepository _migrationItemRepository;
        private readonly IReadinessScannerFactory _readinessScannerFactory;
        private readonly IMigrationReadinessRepository _readinessRepository;
        private readonly IEventsPublisher _eventsPublisher;
        /// <summary>
        /// Static, so it is shared by every instance of this service, not only by this instance's
        /// map.
        /// </summary>
        private static object _lockObj = new object();


        public MigrationReadinessScanService(IConfigurationHelper configurationHelper, 
            IConfigurationRepository configurationRepository, 
            IMigrationItemRepository migrationItemRepository, 
            IReadinessScannerFactory readinessScannerFactory, 
            IMigrationReadinessRepository readinessRepository,
            IEventsPublisher eventsPublisher)
        {
            _configurationHelper = configurationHelper ?? throw new ArgumentNullException(nameof(configurationHelper));
            _configurationRepository = configurationRepository?? throw new ArgumentNullException(nameof(configurationRepository));
            _migrationItemRepository = migrationItemRepository ?? throw new ArgumentNullException(nameof(migrationItemRepository));
            _readinessScannerFactory = readinessScannerFactory ?? throw new ArgumentNullException(nameof(readinessScannerFactory));
            _readinessRepository = readinessRepository ?? throw new ArgumentNullException(nameof(readinessRepository));
            _eventsPublisher = eventsPublisher ?? throw new ArgumentNullException(nameof(eventsPublisher));
            // The checker loop begins as soon as the service is constructed and has no exit
            // condition, so it runs for as long as the process does.
            StartChecker();
        }

        private void StartChecker()
        {
            _ = Task.Factory.StartNew(ImplementChecker, TaskCreationOptions.LongRunning);
        }

        public async Task Start(MigrationReadinessScanRequest request)
        {
            try
            {
                _logger.Trace("MigrationReadinessScanService.Start invoked. Request: {0}", request);
                // GetOrAdd keeps an existing executor, so a repeated Start for the same
                // ConfigurationId does not replace it, though it still starts another polling loop
                // below.
                _runningScans.GetOrAdd(request.ConfigurationId, id =>
                {
                    var scanner = new MigrationReadinessScanExecutor(id, request.CustomerId);
                    return scanner;
                });

                // start polling in the background. We don't wait for results.
                _ = Task.Run(async () =>
                {
                    try
                    {
                        // Polls at once and then every 5 seconds; for example, a scan removed 12
                        // seconds after Start gets polling events at about 0, 5 and 10 seconds,
                        // and the completion event once the check at about 15 seconds finds the
                        // key gone.
                        while (_runningScans.ContainsKey(request.ConfigurationId))
                        {
                            PublishPollingMigrationReadinessScan(request);
                            await Task.Delay(5000);
                        }
                        PublishCompleteMigrationReadinessScan(request);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, "Error in polling loop.");
                        // A completion event follows polling on the failing path as well as on the
                        // normal one.
                        PublishCompleteMigrationReadinessScan(request);
                    }
                });
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                PublishCompleteMigrationReadinessScan(request);
            }
        }

        public void Stop(MigrationReadinessScanRequest request)
        {
            try
            {
                _logger.Trace("MigrationReadinessScanService.Stop invoked. Request: {0}", request.ConfigurationId);
                lock (_lockObj)
                {
                    if (_runningScans.TryGetValue(request.ConfigurationId, out var scanner))
                    {
                        
                        // A scan the checker is running is only cancelled here; the checker's
                        // finally block removes and disposes it once ExecuteScan returns.
                        if (scanner.GetStatus() == MigrationReadinessStatus.Running)
                        {
                            scanner.Cancel();
                            _logger.Trace("Scanner stopped for configurationId: {0}", request.ConfigurationId);
                        }
                        else if (_runningScans.TryRemove(request.ConfigurationId, out var removedScanner))
                        {
                            _logger.Debug("Scanner removed from running stats list for configurationId: {0}", request.ConfigurationId);
                            removedScanner.Dispose();
                            // A scan that is not Running, such as one still Gathering, is dropped
                            // without being run and recorded as Completed with no results path;
                            // removing it also ends its polling loop, which then publishes
                            // completion.
                            _readinessRepository.Update(new MigrationReadinessEntry
                            {
                                ConfigurationId = request.ConfigurationId,
                                Status = MigrationReadinessStatus.Completed,
                                CompletedDate = DateTime.UtcNow,
                                ResultsPath = null, 
                            });
                        }
                    }
                }
                
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error stopping scanner.");

                // A failure while stopping still publishes completion for the request.
                PublishCompleteMigrationReadinessScan(request);
            }
        }
        
        /// <summary>
        /// Builds the configuration the scanner runs against: the stored entry is prepared for
        /// migration, and its user configurations are replaced by the mapped migration items whose
        /// Migrate equals true. Any exception here is caught by the checker, which still removes
        /// the scan.
        /// </summary>
        private Configuration GetConfiguration(Guid configId, Guid customerId)
        {
            var configEntry = _configurationRepository.GetById(configId);
            var config = _configurationHelper.PrepareConfigurationToMigrate(configEntry.Configuration, configId, customerId, false);
            config.UserConfigurations = _migrationItemRepository.GetByConfigurationId(configId, null)
                .Where(u => u.Migrate == true)
                .Select(m => UserManager.MapUserConfiguration(config, m))
                .ToList();
            return config;
        }

        private void PublishCompleteMigrationReadinessScan(MigrationReadinessScanRequest request)
        {
            _eventsPublisher.PublishCompleteMigrationReadinessScan(new PublishCompleteMigrationReadinessScanRequest
            {
                Id = request.Id,                
                ConfigurationId = request.ConfigurationId,
                CustomerId = request.CustomerId,                
                UserId = request.UserId
            });
        }

        private void PublishPollingMigrationReadinessScan(MigrationReadinessScanRequest request)
        {
            _eventsPublisher.PublishPollingMigrationReadinessScan(new PublishPollingMigrationReadinessScanRequest
            {
                Id = request.Id,
                UserId = request.UserId,
                ConfigurationId = request.ConfigurationId,
                CustomerId = request.CustomerId
            });
        }

        /// <summary>
        /// Loops forever, waking every 5 seconds and running at most one scan per pass; failures
        /// are logged and never end the loop.
        /// </summary>
        private async Task ImplementChecker()
        {
            while (true)
            {
                try
                {
                    if (_runningScans.Count > 0)
                    {
                        Guid key;
                        lock (_lockObj)
                        {                            
                            // Picks the earliest-started executor in Gathering status; when none
                            // matches, FirstOrDefault yields a default pair whose Key is
                            // Guid.Empty, which the check below treats as nothing to do.
                            key = _runningScans.OrderBy(s => s.Value.GetStartedDate()).FirstOrDefault(s => s.Value.GetStatus() == MigrationReadinessStatus.Gathering).Key;
                        }
                        // TryGetValue covers the case where Stop removed the entry between
                        // selection and this point.
                        if (key != Guid.Empty && _runningScans.TryGetValue(key, out var scanner))
                        {
                            _logger.Trace("Checker invoked. Scan: {0}", key);
                            try
                            {
                                var config = GetConfiguration(scanner.GetConfigurationId(), scanner.GetCustomerId());
                                // ExecuteScan is called without await, so the finally block runs
                                // as soon as the call returns.
                                scanner.ExecuteScan(_readinessScannerFactory.BuildReadinessScanner(scanner.GetConfigurationId(), config));
                            }
                            catch (Exception ex)
                            {
                                _logger.Error(ex, $"Unhandled exception");
                            }
                            finally
                            {
                                // Removal happens on success and failure alike, which ends the
                                // scan's polling loop and lets the next Gathering scan be picked
                                // on a later pass.
                                if (_runningScans.TryRemove(key, out var removedScanner))
                                {
                                    removedScanner.Dispose();
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Error in checker.");
                }

                await Task.Delay(5000);
            }
        }
    }
}
