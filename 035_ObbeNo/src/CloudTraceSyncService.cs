/*
 * Runs a background loop that keeps synchronizing user and total statistics through a
 * StatisticsSynchronizer and, when centralised logging is configured, drives a cloud storage trace
 * files watcher. The constructor stores the controller, synchronizer and configuration, clears the
 * application's temp folder and starts the loop right away, so synchronization runs whether or not
 * StartCloudTrace is called. A shared cancellation token source links the loop to StopSync.
 * StopSync disposes the process controller, cancels the loop, may run a last synchronization,
 * disposes the synchronizer, stops the watcher and clears the temp folder again. A
 * SynchronizeException in the loop is reported to subscribers through a delegate field updated
 * without locks.
 */
using System.Threading;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.CustomExceptions;
using mireza.Migration.MigrationProcess.Interfaces;
using NLog;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.CloudStorageLogs;
using PoweredBy.Domain.ConfigurationManagment;
using PoweredBy.MigrationInterface;
using PoweredBy.MigrationInterface.Models;
using PoweredBy.SlaveService;

/// <summary>
/// Synchronizes the statistics and manages the cloud storage trace
/// </summary>
internal sealed class CloudTraceSyncService
{
    /// <summary>
    /// Created in StartSynchronizeProcess and cancelled only in StopSync; the loop checks it at the
    /// top of each pass and passes its token to the delay, so a stop cuts the wait short.
    /// </summary>
    private CancellationTokenSource _catalogTokenSource;

    // Centralized Storage logging
    private readonly ICloudStorageTraceFilesWatcher _cloudStorageTraceFilesWatcher;

    // Delay between two synchronizations
    private readonly int _delayTime;

    // For event SynchronizeFailed
    private EventHandler _eventHandler;

    /// <summary>
    /// The loop reads this through the getter on every pass, so a synchronizer set later through
    /// SetStatisticsSynchronizer is used from the next pass on.
    /// </summary>
    private StatisticsSynchronizer _statisticsSynchronizer;

    private IProcessController _processController;

    private Configuration _configuration;

    private static readonly Logger Logger = LogManager.GetLogger(nameof(CloudTraceSyncService));

    /// <summary>
    /// Initializes a new instance of the <see cref="CloudTraceSyncService"/> class.
    /// </summary>
    public CloudTraceSyncService(Configuration configuration,  IProcessController processController, StatisticsSynchronizer statisticsSynchronizer, IStorageLocationManager storageLocationManager,  ICloudStorageFilesDispatcher cloudStorageFilesDispatcher, IConfigurationRepository configurationRepository, IMigrationProcessInternalRepository migrationProcessInternalRepository, IConfigurationHelper configurationHelper,  int delayTime = 10000)
    {
        // These setters run before CleanLocationFolder and StartSynchronizeProcess because both
        // read the fields through the getters; a null argument throws before any background work
        // starts.
        SetProcessController(processController ?? throw new ArgumentNullException(nameof(processController)));
        SetStatisticsSynchronizer(statisticsSynchronizer ?? throw new ArgumentNullException(nameof(statisticsSynchronizer)));
        SetConfiguration(configuration ?? throw new ArgumentNullException(nameof(configuration)));
        // Milliseconds passed to Task.Delay between passes; the default of 10000 gives ten
        // seconds.
        _delayTime = delayTime;

        CleanLocationFolder();
        StartSynchronizeProcess();

        // The watcher's dependencies are required only when centralised logging is on; otherwise
        // the watcher field stays null, which is why StartCloudTrace and StopSync test the same
        // flag before using it.
        if (configuration.CentralisedLogging)
        {
            ThrowIf.Argument.IsNull(configurationRepository);
            ThrowIf.Argument.IsNull(storageLocationManager);
            ThrowIf.Argument.IsNull(cloudStorageFilesDispatcher);
            ThrowIf.Argument.IsNull(migrationProcessInternalRepository);
            ThrowIf.Argument.IsNull(configurationHelper);

            _cloudStorageTraceFilesWatcher = new CloudStorageTraceFilesWatcher(cloudStorageFilesDispatcher, storageLocationManager, configurationRepository, migrationProcessInternalRepository, configurationHelper);
        }
    }

    /// <summary>
    /// Adds a handler without a lock: it reads the current delegate, builds a combined one and
    /// stores it only if the field still holds the value read; if another thread changed it
    /// meanwhile, CompareExchange returns the newer value and the loop retries with it.
    /// </summary>
    public void AddSynchronizeFailed(EventHandler handler)
    {
        var updates = _eventHandler;
        EventHandler comparand;

        do
        {
            comparand = updates;
            EventHandler value = (EventHandler)Delegate.Combine(comparand, handler);
            updates = Interlocked.CompareExchange(ref _eventHandler, value, comparand);
        }
        while (updates != comparand);
    }

    /// <summary>
    /// Same compare-and-swap retry as AddSynchronizeFailed, using Delegate.Remove; removing the
    /// only handler leaves the field null.
    /// </summary>
    public void RemoveSynchronizeFailed(EventHandler handler)
    {
        var updates = _eventHandler;
        EventHandler comparand;

        do
        {
            comparand = updates;
            EventHandler value = (EventHandler)Delegate.Remove(comparand, handler);
            updates = Interlocked.CompareExchange(ref _eventHandler, value, comparand);
        }
        while(updates != comparand);
    }

    /// <summary>
    /// Start trace watching file to Storage
    /// </summary>
    /// <returns><see cref="CloudStorageTraceFilesWatcherSettings"/>. Null if not enabled</returns>
    public CloudStorageTraceFilesWatcherSettings StartCloudTrace()
    {
        try
        {
            // No watcher exists when centralised logging is off, so null is returned.
            if (!GetConfiguration().CentralisedLogging)
            {
                return null;
            }

            Logger.Trace("Starting cloudstorage trace");
            // Any exception while starting the watch is logged and turned into a null result
            // instead of reaching the caller.
            _cloudStorageTraceFilesWatcher.StartWatch(GetConfiguration().ApplicationName, GetProcessController().CustomerId, CloudStorageTraceType.Migration, GetProcessController().MigrationStartDate);

            return _cloudStorageTraceFilesWatcher.Settings;
        }
        catch (Exception e)
        {
            Logger.Error(e, "Unexpected error when trying to start the cloudstorage trace watcher");
            return null;
        }
    }

    /// <summary>
    /// Get the statistics synchronizer that will be used to synchronize every "delayTime" time.
    /// <see cref="StatisticsSynchronizer"/>.
    /// </summary>
    public StatisticsSynchronizer GetStatisticsSynchronizer() => _statisticsSynchronizer;

    /// <summary>
    /// Set the statistics synchronizer <see cref="StatisticsSynchronizer"/>.
    /// </summary>
    public void SetStatisticsSynchronizer(StatisticsSynchronizer value) => _statisticsSynchronizer = value;

    /// <summary>
    /// Get the Process controller <see cref="IProcessController"/>.
    /// </summary>
    public IProcessController GetProcessController() => _processController;

    /// <summary>
    /// Set the Process controller <see cref="IProcessController"/>.
    /// </summary>
    public void SetProcessController(IProcessController value) => _processController = value;

    /// <summary>
    /// Get the configuration <see cref="Configuration"/>.
    /// </summary>
    public Configuration GetConfiguration() => _configuration;

    /// <summary>
    /// Set the configuration <see cref="Configuration"/>.
    /// </summary>
    public void SetConfiguration(Configuration value) => _configuration = value;

    /// <summary>
    /// Dispose the task and the related sessions
    /// </summary>
    /// <param name="kill">True to kill the migration process.</param>
    public void StopSync(bool kill, string message, StopReason stopReason)
    {
        // The controller is disposed first, then the loop is cancelled, then a final
        // synchronization runs on the calling thread before the synchronizer is disposed. The
        // message argument fills the reason placeholder in both log entries.
        Logger.Info("Dispose process manager {reason}.", message);

        // Dispose the migration process
        GetProcessController().Dispose(kill);

        // Set the Stop catalogTask
        Logger.Trace("Stopping the catalog task");
        // This makes the loop's while check fail and interrupts its pending delay; a pass already
        // in progress is not waited for here.
        _catalogTokenSource.Cancel();

        // For StopReason.Hallu the final synchronization is skipped; for any other reason user
        // statistics and then total statistics are pushed once more.
        if (stopReason != StopReason.Hallu)
        {
            // Final Synchronization
            GetStatisticsSynchronizer().TryRunSynchronizeUserStatistics();
            GetStatisticsSynchronizer().TryRunSynchronizeTotalStatistics();
        }

        // Disposed whatever the stop reason, after any final synchronization.
        GetStatisticsSynchronizer().Dispose();

        if(GetConfiguration().CentralisedLogging)
        {
            _cloudStorageTraceFilesWatcher.StopWatch();
        }

        // The temp folder is cleared at construction and again here, so both ends of the run start
        // from an empty folder.
        CleanLocationFolder();

        Logger.Info("Process manager disposed {reason}.", message);
    }

    /// <summary>
    /// Clean the location folder for the current application
    /// </summary>
    private void CleanLocationFolder()
    {
        // Failures are logged and swallowed, so neither the constructor nor StopSync is stopped by
        // them.
        try
        {
            // Clear Temp Folder
            GetConfiguration().StorageContext.ClearTempFolder(GetConfiguration().ApplicationName);
        }
        catch (Exception e)
        {
            Logger.Error(e, "WERGFVEZRGRREGV EZ {message}", e.Message);
        }
    }

    private void DispatchTruncateProcess()
    {
        // The field is read once by the null-conditional call, so a concurrent Add or Remove
        // cannot null it between the check and the invoke; with no subscribers nothing happens.
        _eventHandler?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Launch a task to synchronize statistics according to the delay time
    /// </summary>
    private void StartSynchronizeProcess()
    {
        _catalogTokenSource = new CancellationTokenSource();

        try
        {
            // LongRunning suits a loop that blocks on Wait for the whole service lifetime; the
            // returned task is discarded, so this catch covers only a failure to start it.
            _ = Task.Factory.StartNew(SynchronizeProcess, TaskCreationOptions.LongRunning);
        }
        catch (Exception e)
        {
            Logger.Error("SACRBGREASCASRV {error}", e.Message);
        }
    }

    /// <summary>
    /// Synchronize process that called on every "delayTime" time
    /// </summary>
    private void SynchronizeProcess()
    {
        // Cancellation is checked only here, so a pass that started before StopSync still runs to
        // its end.
        while (!_catalogTokenSource.IsCancellationRequested)
        {
            try
            {
                GetStatisticsSynchronizer().TryRunSynchronizeUserStatistics();
                GetStatisticsSynchronizer().TryRunSynchronizeTotalStatistics();
            }
            catch (SynchronizeException e)
            {
                // Subscribers are notified first, then the error is logged; the loop goes on after
                // the normal delay.
                DispatchTruncateProcess();
                Logger.Error(e, "SynchronizeException");
            }
            catch (TaskCanceledException e)
            {
                // A cancellation is logged only when no stop was requested, so a normal StopSync
                // writes no error.
                if (!_catalogTokenSource.IsCancellationRequested)
                {
                    Logger.Error(e, "WERWERfefE");
                }
            }
            catch (Exception e)
            {
                // A cancellation wrapped as an inner exception is treated like the direct catch
                // above.
                if (e.InnerException is TaskCanceledException innerException)
                {
                    if (!_catalogTokenSource.IsCancellationRequested)
                    {
                        Logger.Error(innerException, "WERWERfefE");
                    }
                }
                else
                {
                    Logger.Error(e, "Unexpected error to synchronize");
                }
            }

            try
            {
                // Waits _delayTime milliseconds, 10000 by default, or less if StopSync cancels the
                // token; the next while check then ends the loop.
                Task.Delay(_delayTime, _catalogTokenSource.Token).Wait();
            }
            catch (TaskCanceledException e)
            {
                if (!_catalogTokenSource.IsCancellationRequested)
                {
                    Logger.Error(e, "WERWERfefE");
                }
            }
            catch (Exception e)
            {
                // Wait reports a cancelled delay as an AggregateException wrapping
                // TaskCanceledException, so a StopSync during the delay comes here and is logged
                // only if no stop was requested.
                if (e.InnerException is TaskCanceledException innerException)
                {
                    if (!_catalogTokenSource.IsCancellationRequested)
                    {
                        Logger.Error(innerException, "WERWERfefE");
                    }
                }
                else
                {
                    Logger.Error(e, "WERWERfefE");
                }
            }
        }

        // Reached only once the token has been cancelled.
        Logger.Info("The synchronization process was stopped");
    }
}
