/*
 * Scans a project trace folder at a fixed interval for migration log files and hands them to the
 * cloud storage dispatcher for upload and removal. StartWatch configures Settings and starts a
 * background loop, Watch, that calls ScanFiles and then waits IntervalInSeconds until StopWatch or
 * Dispose cancels the token. ScanFiles picks files that match the configured name pattern, except
 * the exact active file name. When an active trace file exists, it also adds other *.main.log
 * files, groups everything into jobs and dispatches them with removal enabled. Errors outside the
 * dispatch step stop the watch.
 */
using MelveVia.Grpc.Common.Interfaces;
using mireza.Common;
using PoweredBy.Common.Utils;
using NLog;
using PoweredBy.MigrationInterface;
using PoweredBy.MigrationInterface.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.Interfaces;
using Polly;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PoweredBy.Domain.ConfigurationManagment;

namespace PoweredBy.Domain.CloudStorageLogs
{
    public partial class CloudStorageTraceFilesWatcher : ICloudStorageTraceFilesWatcher, IDisposable
    {
        /// <summary>
        /// Guards ScanFiles against re-entry. It is set while a scan runs and cleared on a normal
        /// exit or by StopWatch.
        /// </summary>
        private bool _isScanning = false;
        /// <summary>
        /// Created by StartWatch; ScanFiles and Watch read it without null checks, so StartWatch
        /// must run before either of them.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        private readonly ICloudStorageFilesDispatcher _dispatcher;
        private readonly IStorageLocationManager _storageLocationManager;
        private readonly IConfigurationRepository _configurationRepository;
        private readonly IMigrationProcessInternalRepository _migrationProcessInternalRepository;
        private readonly IConfigurationHelper _configurationHelper;

        public CloudStorageTraceFilesWatcher(
            ICloudStorageFilesDispatcher dispatcher,
            IStorageLocationManager storageLocationManager,
            IConfigurationRepository configurationRepository,
            IMigrationProcessInternalRepository migrationProcessInternalRepository,
            IConfigurationHelper configurationHelper)
        {
            this._dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
            this._storageLocationManager = storageLocationManager ?? throw new ArgumentNullException(nameof(storageLocationManager));
            this._configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
            this._migrationProcessInternalRepository = migrationProcessInternalRepository ?? throw new ArgumentNullException(nameof(migrationProcessInternalRepository));
            this._configurationHelper = configurationHelper ?? throw new ArgumentNullException(nameof(configurationHelper));
        }

        private static readonly Logger s_log = LogManager.GetLogger(nameof(CloudStorageTraceFilesWatcher));

        /// <summary>
        /// Retries any exception up to 5 times after the first try, waiting 30 × 1.3^n seconds. The
        /// waits are about 39, 50.7, 65.9, 85.7 and 111.4 seconds, roughly six minutes in all
        /// before the last exception propagates.
        /// </summary>
        public readonly Policy _folderSetupRetryPolicy = Policy
            .Handle<Exception>()
            .WaitAndRetry(5,
                sleepDurationProvider: (retryCount, exception, ctx) => TimeSpan.FromSeconds(30 *
                                                                                             Math.Pow(1.3, retryCount)),
                onRetry: (exception, timeSpan, retryCount, ctx) =>
                {
                    s_log.Error(exception, "SetFolderPermission: retry attempt #{count}", retryCount);
                });

        /// <summary>
        /// Must be populated before scanning, because ScanFiles and CreateFileTraceOptions
        /// dereference it directly.
        /// </summary>
        public CloudStorageTraceFilesWatcherSettings Settings { get; set; }

        /// <summary>
        /// Deletes any existing temp folder with its contents and recreates it empty, so files left
        /// from earlier runs are discarded; a null or empty path does nothing.
        /// </summary>
        private void CreateTempFolder()
        {
            var tempFolderPath = this.Settings?.FileToWatch?.TempFolderPath;
            if (!string.IsNullOrEmpty(tempFolderPath))
            {
                if (Directory.Exists(tempFolderPath))
                {
                    // Clean up only on start
                    Directory.Delete(tempFolderPath, true);
                }

                Directory.CreateDirectory(tempFolderPath);
            }
        }

        private void SetFolderPermission()
        {
            // The whole delete-and-create step is retried under the policy above, and the final
            // failure propagates to the caller.
            this._folderSetupRetryPolicy.Execute(() =>
            {
                this.CreateTempFolder();
            });
        }

        private CloudStorageTraceFileOptions CreateFileTraceOptions()
        {
            // Trace files are searched for in the project root folder of this customer and
            // application.
            string customTraceFolder = this._storageLocationManager.GetProjectRootFolder(this.Settings.CustomerId, this.Settings.ApplicationName);

            // With safe configuration name C and start time T, the active file is C.T.main.log,
            // other files of the run match C.T.*.main.log, and any *.main.log can count as
            // orphaned.
            var verySafeConfigurationName = SafeFileUtils.EnsureSafeFileName(this.Settings.ConfigurationName);

            //file-name.last-migration-id.01.log
            CloudStorageTraceFileOptions fileOptions = new()
            {
                FileName = verySafeConfigurationName + "." + this.Settings.LastMigrationStartTime + ".main.log",
                FileNamePattern = verySafeConfigurationName + "." + this.Settings.LastMigrationStartTime + ".*.main.log", // regex * matches any thing prior to the file name
                OrphanedFileNamePattern = "*.main.log",
                ActiveTraceFilesPattern = "." + this.Settings.LastMigrationStartTime + ".main.log",
                Folder = customTraceFolder,
            };
            return fileOptions;
        }

        /// <summary>
        /// Errors while configuring or starting the loop are logged and stop the watch instead of
        /// propagating.
        /// </summary>
        public void StartWatch(string applicationName, Guid customerId, CloudStorageTraceType traceType, DateTime? migrationStartDate)
        {
            try
            {
                this.SetFolderTraceSettings(applicationName, customerId, traceType, migrationStartDate);
                s_log.Trace("StartWatch: watchForFilesInFolder {TraceType}", this.Settings.TraceType);

                // create cancellation token source to use it to stop task when is need.
                this._cancellationTokenSource = new CancellationTokenSource();

                // The loop runs on the thread pool, so StartWatch returns immediately.
                Task.Run(this.Watch, this._cancellationTokenSource.Token);
            }
            catch (Exception e)
            {
                s_log.Error(e, "StartWatch fail");

                this.StopWatch();
            }
        }

        public void StopWatch()
        {
            s_log.Trace("StopWatch");

            // Cancelling interrupts the delay in Watch and ends the loop. Resetting the flag keeps
            // a scan that failed midway from blocking later scans.
            this._isScanning = false;
            this._cancellationTokenSource?.Cancel();
        }

        public void Dispose()
        {
            this.Dispose(true);

            // Use SupressFinalize in case a subclass
            // of this type implements a finalizer (future).
            GC.SuppressFinalize(this);
        }

        // Protected implementation of Dispose pattern.
        protected virtual void Dispose(bool disposing)
        {
            s_log.Trace("enter Dispose CloudStorageTraceFilesWatcher. Stop watching.");

            // Cancel runs before Dispose so that the running loop sees the request and stops.
            this._cancellationTokenSource?.Cancel();
            this._cancellationTokenSource?.Dispose();
        }

        public void ScanFiles()
        {
            // Skips when a scan is already running or the watch was stopped; it throws
            // NullReferenceException if StartWatch has not created the token source.
            if (this._isScanning || this._cancellationTokenSource.IsCancellationRequested)
            {
                return;
            }

            try
            {

                if (this.Settings.FileToWatch == null)
                {
                    s_log.Trace("ScanFiles: FileToWatch is null");
                    this.StopWatch();
                    return;
                }

                this._isScanning = true;

                s_log.Trace("ScanFiles: scanning");
                if (this._cancellationTokenSource.IsCancellationRequested)
                    return;

                var fileSettings = this.Settings.FileToWatch;

                s_log.Trace("ScanFiles: path to scan {FileName} {Foleder}", fileSettings.FileName, fileSettings.Folder);
                // A missing folder ends the watch for good rather than waiting for the folder to
                // appear.
                if (!Directory.Exists(fileSettings.Folder))
                {
                    s_log.Trace("ScanFiles: directory does not exist {Folder}", fileSettings.Folder);

                    this.StopWatch();
                    return;
                }

                s_log.Trace("ScanFiles: watching fot files name pattern {FileNamePattern}", fileSettings.FileNamePattern);
                var dir = new DirectoryInfo(fileSettings.Folder);

                // Files of this run other than the one whose name equals FileName exactly.
                var filesToSave = dir.GetFiles(fileSettings.FileNamePattern).Where(x => !string.Equals(x.Name, fileSettings.FileName)).ToList();

                // Active trace files of the last migration run; whether any exist decides whether
                // orphans are collected.
                var currentTraceFiles = dir.GetFiles(fileSettings.ActiveTraceFilesPattern).ToList();
                if (currentTraceFiles.Any())
                {
                    s_log.Trace("ScanFiles: found {FileCounts} files with pattern {FileNamePattern} to send", currentTraceFiles.Count(), fileSettings.ActiveTraceFilesPattern);

                    //append current NLog trace files
                    if (filesToSave.Any())
                    {
						// currentTraceFiles is used afterwards only to exclude names from the
						// orphan list, so adding filesToSave here keeps those files from being
						// added twice.
						currentTraceFiles.AddRange(filesToSave);
                    }

                    // add orphaned trace files extra trace files are only handled in the main node.
                    var orphanedFiles = dir.GetFiles(fileSettings.OrphanedFileNamePattern).Where(x=> { return currentTraceFiles.All(f=> f.Name != x.Name); });
                    // Orphans are any *.main.log files not already listed, e.g. files of other
                    // configurations or runs; they are collected only while an active trace file
                    // exists.
                    if (orphanedFiles.Any())
                    {
                        filesToSave.AddRange(orphanedFiles);
                    }

                }
                else
                {
                    s_log.Trace("ScanFiles: no active trace files found on {ActiveTraceFilesPattern}. The last migration should have finished. check folder for older logs", fileSettings.ActiveTraceFilesPattern);
                }

                if (filesToSave != null)
                {

                    //try to group the files and handle a couple of different files each time to work better with what the job would be sent.
                    var jobList = this.GetFileTransferjobsHandlers(filesToSave, this.Settings, true);

                    // Every job is created with deletion enabled, so uploaded files are removed
                    // locally once their combined upload succeeds.
                    try
                    {
                        if (jobList.Any())
                        {
                            this._dispatcher.DispatchMigrationTraceFilesJobs(jobList);
                        }
                    }
                    catch (Exception e)
                    {
                        // Dispatch errors are logged at trace level and, unlike other scan errors,
                        // do not stop the watch.
                        s_log.Trace(e, "ScanFiles: failed to detect and post files");
                    }

                }

                s_log.Trace("ScanFiles: exit");

                // Reset only on the normal path; after an exception, StopWatch clears the flag
                // instead.
                this._isScanning = false;
            }
            catch (Exception e)
            {
                s_log.Error(e, "ScanFiles: error");
                this.StopWatch();
            }
        }

        /// <summary>
        /// Groups the files by the name/date template into one job per group, each sharing the same
        /// settings and deletion flag. Empty input or a null grouping gives an empty list.
        /// </summary>
        private IEnumerable<TraceFileCloudStorageJob> GetFileTransferjobsHandlers(IEnumerable<FileInfo> filesToSave, CloudStorageTraceFilesWatcherSettings settings, bool removeFileAfterTransfer)
        {
            if (!filesToSave.Any())
            {
                return new List<TraceFileCloudStorageJob>();
            }

            List<TraceFileCloudStorageJob> result = new List<TraceFileCloudStorageJob>();
            var groupedFilesInfo = PoweredBy.MigrationService.Common.Utils.MigrationTraceFilesGroupingUtil.GroupFileInfosByFileNameDate(filesToSave, "{name}.{skipTo}.{executionguid}.{hash}.{filestart}.{date}.{id}.{fileend}.{procesid}.main.log,{date}.{id}.{procesid}.queue.main.log", true);
            if (groupedFilesInfo != null)
            {
                foreach (var set in groupedFilesInfo)
                {
                    // Each job carries the files of its own group.
                    TraceFileCloudStorageJob job = new TraceFileCloudStorageJob()
                    {
                        FilesToTransfer = set.FileInfos,
                        RemoveSentFilesFromDisk = removeFileAfterTransfer,
                        Settings = settings,
                    };
                    result.Add(job);
                }
            }
            return result;
        }

        private void Watch()
        {
            try
            {
                while (!this._cancellationTokenSource.IsCancellationRequested)
                {
                    this.ScanFiles();
                    // When the delay is cancelled, Wait wraps the cancellation in an
                    // AggregateException, which leaves the loop and is handled in the catch below.
                    Task.Delay(this.Settings.IntervalInSeconds * 1000, this._cancellationTokenSource.Token).Wait();
                }
            }
            catch (Exception e)
            {
                if (e is AggregateException aggregateException)
                {
                    // Handle calls HandleWatchException for each inner exception; since that
                    // method always returns true, nothing is rethrown.
                    aggregateException.Handle(this.HandleWatchException);
                }
                else
                {
                    s_log.Error(e, "Watch: error");
                    this.StopWatch();
                }
            }
        }

        /// <summary>
        /// Cancellation is the normal way the loop ends and is logged only at debug level; any
        /// other inner error stops the watch.
        /// </summary>
        private bool HandleWatchException(Exception e)
        {
            if (e is TaskCanceledException)
            {
                s_log.Debug("Watch: cancelled");
            }
            else
            {
                s_log.Error(e, "Watch: error");
                this.StopWatch();
            }

            return true;
        }
    }
}
