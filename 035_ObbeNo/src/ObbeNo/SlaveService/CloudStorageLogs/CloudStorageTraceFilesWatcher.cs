/*
 * Watches a project folder for migration trace CSV files and hands them to a dispatcher for
 * upload, grouped by the date in their names. StartWatch first builds Settings from the stored
 * configuration and derives file-name patterns from the configuration name and the last migration
 * start time. For Migration traces it then recreates the temp folder under a retry policy. A
 * background loop then calls ScanFiles every IntervalInSeconds until the token source is
 * cancelled. The loop, StopWatch and Dispose share _processing and _scanCancellationToken, and any
 * failure in setup or scanning is logged and stops the watch.
 */
using PoweredBy.MigrationService.Common.Utils;
using PoweredBy.DataAccess.Repositories.Interfaces;
using Newtonsoft.Json;

using NLog;

using PoweredBy.Common.Utils;
using PoweredBy.DataAccess.Repositories;
using PoweredBy.Domain.ConfigurationManagment;
using PoweredBy.MigrationInterface;
using PoweredBy.MigrationInterface.Models;
using Pri.LongPath;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using MelveVia.Grpc.Common.Interfaces;
using mireza.Common;

using Polly;

namespace PoweredBy.SlaveService.CloudStorageLogs
{
    public class CloudStorageTraceFilesWatcher : ICloudStorageTraceFilesWatcher, IDisposable
    {
        private static readonly Logger Logger = LogManager.GetLogger("CloudStorageTraceFilesWatcher");

        /// <summary>
        /// Set while a scan runs so that an overlapping ScanFiles call returns at once. It is
        /// cleared at the end of a successful scan or by StopWatch.
        /// </summary>
        private bool _processing;

        /// <summary>
        /// Created anew by each StartWatch call. Cancelling it ends the loop, including a pending
        /// delay.
        /// </summary>
        private CancellationTokenSource _scanCancellationToken;

        private readonly ICloudStorageFilesDispatcher _dispatcher;
        private readonly IStorageLocationManager _storageLocationManager;
        private readonly IConfigurationRepository _configurationRepository;
        private CloudStorageTraceFilesWatcherSettings _settings;

        /// <summary>
        /// Up to five retries after the first attempt, waiting 30 s × 1.3^attempt: 39 s, 50.7 s,
        /// about 65.9 s, 85.7 s and 111.4 s. Each failure is logged, and after the last retry the
        /// exception reaches the caller.
        /// </summary>
        public readonly Policy _folderSetupRetryPolicy = Policy.Handle<Exception>().WaitAndRetry(5,
            (retryAttempt, exception, context) => TimeSpan.FromMilliseconds(TimeSpan.FromSeconds(30).TotalMilliseconds * Math.Pow(1.3, retryAttempt)),
            (exception, sleepDuration, retryCount, context) => { Logger.Error(exception, "Trace file creation unsuccessful.  [{0}] retries", retryCount); }
        );

        public CloudStorageTraceFilesWatcher(ICloudStorageFilesDispatcher dispatcher, IStorageLocationManager storageLocationManager,
            IConfigurationRepository configurationRepository)
        {
            _dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
            _storageLocationManager = storageLocationManager ?? throw new ArgumentNullException(nameof(storageLocationManager));
            _configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
        }

        /// <summary>
        /// Replaced wholesale by TuneSettings and read again by ScanFiles on every pass.
        /// </summary>
        public CloudStorageTraceFilesWatcherSettings Settings
        {
            get => _settings;
            set => _settings = value;
        }
        /// <summary>
        /// Deletes the temp folder with everything in it and recreates it empty. Nothing happens
        /// when FileToWatch or its TempFolderPath is null or empty.
        /// </summary>
        private void WriteSettingFileIfMissing()
        {
            string tempDirPath = Settings?.FileToWatch?.TempFolderPath;
            if (!string.IsNullOrEmpty(tempDirPath))
            {
                if (Directory.Exists(tempDirPath))
                {
                    Directory.Delete(tempDirPath, true);
                }
                Directory.CreateDirectory(tempDirPath);

            }
        }

        private void SetupMigrationFolder()
        {
            // A failing delete or create is retried by the policy before the exception escapes to
            // TuneSettings.
            _folderSetupRetryPolicy.Execute(Setup);
        }

        private void Setup()
        {
            WriteSettingFileIfMissing();
        }

        /// <summary>
        /// With safe name Cfg, start time T and suffix S, this gives FileName Cfg_TS.csv and
        /// FileNamePattern Cfg_*_TS.csv. ActiveTraceFilesPattern *_TS.csv covers every
        /// configuration's files for T, and the orphan pattern *S.csv covers any trace file.
        /// </summary>
        private CloudStorageTraceFileOptions BuildFileOptions()
        {
            var folder = _storageLocationManager.GetProjectRootFolder(Settings.CustomerId, Settings.ApplicationName);
            string safeConfigName = SafeFileUtils.EnsureSafeFileName(Settings.ConfigurationName);
            var traceFileOptions = new CloudStorageTraceFileOptions
            {
                FileName = $"{safeConfigName}_{Settings.LastMigrationStartTime}{MigrationTraceFilesGroupingUtil.TraceFileSuffix}.csv",
                FileNamePattern = $"{safeConfigName}_*_{Settings.LastMigrationStartTime}{MigrationTraceFilesGroupingUtil.TraceFileSuffix}.csv",
                OrphanedFileNamePattern = $"*{MigrationTraceFilesGroupingUtil.TraceFileSuffix}.csv",
                ActiveTraceFilesPattern = $"*_{Settings.LastMigrationStartTime}{MigrationTraceFilesGroupingUtil.TraceFileSuffix}.csv",
                Folder = folder
            };

            return traceFileOptions;
        }

        /// <summary>
        /// applicationName must be a GUID string: it is the key for the configuration lookup, while
        /// customerId only picks the project folder. Any error is logged and rethrown so StartWatch
        /// can stop the watch.
        /// </summary>
        private void TuneSettings(string applicationName, Guid customerId, CloudStorageTraceType traceType, DateTime? migrationStartDate)
        {
            try
            {
                Logger.Trace("Tuning settings...");
                // Throws FormatException when applicationName is not a GUID.
                var customerGuid = new Guid(applicationName);
                var configEntry = _configurationRepository.GetById(customerGuid);

                string configurationName = configEntry.Name;

                var config = ConfigurationUtils.DeserializeConfiguration(configEntry.Configuration, customerGuid, true);
                string domain = config.ImportDomain;
                string parentConfigName = _configurationRepository.GetParentConfigurationName(customerGuid);
                // LastMigrationStartTime is formatted as yyyyMMdd_HHmmss with the invariant
                // culture, so every file-name pattern built from it is the same on any machine
                // culture.
                Settings = new CloudStorageTraceFilesWatcherSettings
                {
                    SlaveId = Environment.MachineName,
                    ConfigurationName = configurationName,
                    LastMigrationStartTime = config.LastMigrationStartTime.ToString("yyyyMMdd_HHmmss", System.Globalization.CultureInfo.InvariantCulture),
                    ApplicationName = applicationName,
                    DomainName = domain,
                    ParentConfigurationName = parentConfigName,
                    CustomerId = customerId,
                    MigrationStartDate = migrationStartDate,
                    TraceType = traceType
                };

                // Serialization is skipped unless trace logging is on.
                if (Logger.IsTraceEnabled)
                {
                    Logger.Trace("Created settings: {0}", JsonConvert.SerializeObject(Settings));
                }

                // Only Migration traces get FileToWatch. For any other type it stays null, and the
                // first ScanFiles call stops the watch.
                if (Settings.TraceType == CloudStorageTraceType.Migration)
                {
                    Settings.FileToWatch = BuildFileOptions();
                    SetupMigrationFolder();
                }
                else
                {
                    Logger.Warn("Trying to start an unsupported trace type [{0}]", Settings.TraceType);
                }

            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error tuning settings.");
                throw;
            }
        }


        /// <summary>
        /// If TuneSettings throws, the exception is caught here, StopWatch runs and no loop is
        /// started.
        /// </summary>
        public void StartWatch(string applicationName, Guid customerId, CloudStorageTraceType traceType, DateTime? migrationStartDate)
        {

            try
            {
                TuneSettings(applicationName, customerId, traceType, migrationStartDate);

                Logger.Trace("Start watching traces. [{0}]", Settings.TraceType);

                _scanCancellationToken = new CancellationTokenSource();
                // Because the token is also passed to Task.Run, a cancellation before the task
                // starts means the loop never runs.
                Task.Run(() =>
                {
                    try
                    {
                        while (!_scanCancellationToken.IsCancellationRequested)
                        {
                            ScanFiles();
                            // An interval of 10 gives a 10000 ms wait. Cancelling during the wait
                            // makes Wait throw an AggregateException wrapping a
                            // TaskCanceledException.
                            Task.Delay(Settings.IntervalInSeconds * 1000, _scanCancellationToken.Token).Wait();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Handle returns true for every inner exception, so nothing is rethrown. A
                        // cancellation is logged as a normal stop, and any other error stops the
                        // watch; either way the loop has ended.
                        if (ex is AggregateException aggregateException)
                        {
                            aggregateException.Handle(Handle);
                        }
                        else
                        {
                            Logger.Error(ex, "Error while watching trace folder");
                            StopWatch();
                        }
                    }
                }, _scanCancellationToken.Token);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error trying to start watching trace folder");
                StopWatch();
            }
        }

        /// <summary>
        /// Clears _processing and signals cancellation without disposing the token source. The loop
        /// exits at its next check or at the pending delay.
        /// </summary>
        public void StopWatch()
        {
            Logger.Trace("Stop watching traces.");

            _processing = false;

            _scanCancellationToken?.Cancel();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Cancels before disposing, so a loop blocked in the delay wakes and exits.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            Logger.Trace("Disposing...");
            _scanCancellationToken?.Cancel();
            _scanCancellationToken?.Dispose();
        }

        public void ScanFiles()
        {
            // Reads the token source outside the try, so StartWatch must have run first.
            if (_processing || _scanCancellationToken.IsCancellationRequested)
            {
                return;
            }

            try
            {
                // Only Migration traces get FileToWatch, so any other type ends the watch here.
                if (Settings.FileToWatch == null)
                {
                    Logger.Trace("No tracing files are defined for this service, leaving...");
                    StopWatch();
                    return;
                }

                _processing = true;

                Logger.Trace("Walking the calk...");

                if (_scanCancellationToken.IsCancellationRequested) { return; }

                CloudStorageTraceFileOptions fileToWatch = Settings.FileToWatch;
                Logger.Trace("Looking for files to add to [{0}] in [{1}]", fileToWatch.FileName, fileToWatch.Folder);

                if (!Directory.Exists(fileToWatch.Folder))
                {
                    Logger.Trace("Folder [{0}] doesn't exist", fileToWatch.Folder);
                    StopWatch();
                    return;
                }

                Logger.Trace("Locating files by pattern [{0}]", fileToWatch.FileNamePattern);
                var tempDirInfo = new DirectoryInfo(fileToWatch.Folder);

                // These are this configuration's part files for the current start time. The main
                // file FileName is excluded.
                List<FileInfo> fileWatcherLogFiles =
                    tempDirInfo.GetFiles(fileToWatch.FileNamePattern).Where(f => !string.Equals(f.Name, fileToWatch.FileName)).ToList();

                // This holds every configuration's files for the current start time.
                // FileNamePattern matches a subset of these, so when this list is empty nothing is
                // uploaded.
                List<FileInfo> activeTraceFiles = tempDirInfo.GetFiles(fileToWatch.ActiveTraceFilesPattern).ToList();

                // Example with config A and time T1: files A_x_T1S.csv, B_T1S.csv and C_T0S.csv.
                // Upload gets A_x_T1S.csv plus the orphan C_T0S.csv, and B_T1S.csv is left out
                // because it is active for another configuration.
                if (activeTraceFiles.Any())
                {
                    Logger.Trace("Found [{0}] active trace files to use when searching by pattern [{1}]",
                        activeTraceFiles.Count, fileToWatch.ActiveTraceFilesPattern);

                    if (fileWatcherLogFiles.Any())
                    {
                        activeTraceFiles.AddRange(fileWatcherLogFiles);
                    }

                    // Orphans are trace files of any start time that are neither active nor
                    // already queued.
                    IEnumerable<FileInfo> orphanedFiles = tempDirInfo.GetFiles(fileToWatch.OrphanedFileNamePattern)
                        .Where(f => activeTraceFiles.All(d => d.Name != f.Name));

                    if (orphanedFiles.Any())
                    {
                        fileWatcherLogFiles.AddRange(orphanedFiles);
                    }
                }
                else
                {
                    Logger.Trace("Did not find any active trace files when searching by pattern [{0}]", fileToWatch.ActiveTraceFilesPattern);
                }

                if (fileWatcherLogFiles != null)
                {
                    // true asks the dispatcher to remove each file from disk once it has been
                    // sent.
                    IEnumerable<TraceFileCloudStorageJob> traceFileJobs = GetTraceFileStorageJob(fileWatcherLogFiles, Settings, true);

                    // Dispatch errors are logged at Trace level only and do not stop the watch, so
                    // any files still on disk are found again on the next scan.
                    try
                    {
                        if (traceFileJobs.Any())
                        {
                            _dispatcher.DispatchMigrationTraceFilesJobs(traceFileJobs);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Trace(ex, "Error dispatching File Watcher Log Files for upload to S3 bucket.");
                    }
                }

                Logger.Trace("Done watching.");

                // Reached only on success. On an exception, StopWatch clears the flag instead.
                _processing = false;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error scanning trace files");
                StopWatch();
            }
        }

        /// <summary>
        /// Builds one job per date group returned by the grouping utility, all sharing the same
        /// settings instance. Empty input, or a null result from the grouping, gives an empty list.
        /// </summary>
        private IEnumerable<TraceFileCloudStorageJob> GetTraceFileStorageJob(IEnumerable<FileInfo> fileWatcherLogFiles, CloudStorageTraceFilesWatcherSettings settings, bool removeSentFilesFromDisk)
        {
            if (!fileWatcherLogFiles.Any())
            {
                return new List<TraceFileCloudStorageJob>();
            }

            var traceFileCloudStorageJobs = new List<TraceFileCloudStorageJob>();
            IEnumerable<GroupedFileInfo> filesOrganizedByDate =
                MigrationTraceFilesGroupingUtil.GroupFileInfosByFileNameDate(fileWatcherLogFiles, MigrationTraceFilesGroupingUtil.TraceFileSuffix, true);
            if (filesOrganizedByDate != null)
            {
                foreach (GroupedFileInfo fileInfoGroup in filesOrganizedByDate)
                {
                    var traceFileCloudJob =
                        new TraceFileCloudStorageJob
                        {
                            FilesToTransfer = fileInfoGroup.FileInfos,
                            RemoveSentFilesFromDisk = removeSentFilesFromDisk,
                            Settings = settings
                        };
                    traceFileCloudStorageJobs.Add(traceFileCloudJob);
                }
            }

            return traceFileCloudStorageJobs;
        }

        /// <summary>
        /// The watcher's main file FileName is never deleted. Delete errors are logged and
        /// swallowed.
        /// </summary>
        private void DeleteTempFile(FileInfo file)
        {
            try
            {
                string fileName = file.Name;
                if (string.Equals(Settings.FileToWatch.FileName, fileName))
                {
                    Logger.Trace("Not deleting file watcher log file.");
                    return;
                }

                Logger.Debug("Deleting orphaned file [{0}].", fileName);
                file.Delete();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error while trying to delete a log file ");
            }
        }

        /// <summary>
        /// Returning true marks each inner exception as handled, so AggregateException.Handle does
        /// not rethrow.
        /// </summary>
        private bool Handle(Exception ex)
        {
            if (ex is TaskCanceledException)
            {
                Logger.Debug("Cancelling trace file monitors.");
            }
            else
            {
                Logger.Error(ex, "Error while watching trace folder");
                StopWatch();
            }
            return true;
        }
    }
}
