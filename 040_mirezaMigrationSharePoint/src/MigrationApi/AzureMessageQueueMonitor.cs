/*
 * Runs a long-lived background task that watches a cloud queue for Migration API reporting
 * messages and routes each batch to the job manager and the results processor. Initialise cancels
 * any earlier monitor, asks the queue manager for a cloud queue, and starts a LongRunning task
 * that calls CreateMonitorMigrationQueue with ProcessMessages as the callback and the current
 * cancellation token. ProcessMessages loads a message for each id, sorts them by time, and acts on
 * each event. Callers use ThrowIfError to surface a faulted monitor task and
 * CancelMonitorMigrationQueue to signal it to stop. Initialise, the running task and the token
 * source share state guarded by one lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.SharePoint.MigrationApi.Interfaces;
using mireza.Migration.SharePoint.MigrationApi.Models;
using mireza.Migration.SharePoint.Common;
using mireza.Common.Exceptions;
using NLog;

namespace mireza.Migration.SharePoint.MigrationApi
{
    public class AzureMessageQueueMonitor : IAzureMessageQueueMonitor
    {
        private static readonly Logger Log = LogManager.GetLogger(nameof(AzureMessageQueueMonitor));
        /// <summary>
        /// The lock is static, so Initialise calls on every instance of this class run one at a
        /// time.
        /// </summary>
        private static readonly object Locker = new object();

        /// <summary>The log line with which an import starts monitoring its reporting queue.</summary>
        public const string ImportRootQueueName = "Initialise Migration API import queue";

        private readonly IAzureContainerQueueManager _azureContainerQueueManager;
        private readonly IConfigurationResolver _configurationResolver;
        private readonly IMigrationApiJobManager _migrationApiJobManager;
        private readonly IMigrationApiResultsProcessor _migrationApiResultsProcessor;
        /// <summary>
        /// A fresh source is created on each Initialise, so cancelling it affects only the task
        /// started with it.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Set to true on the first start and never reset here, so the real liveness test is
        /// _runningTask.IsCompleted.
        /// </summary>
        private bool _isRunning;
        private Task _runningTask;

        public AzureMessageQueueMonitor(IConfigurationResolver configurationResolver, IMigrationApiJobManager migrationApiJobManager, IMigrationApiResultsProcessor migrationApiResultsProcessor, IAzureContainerQueueManager azureContainerQueueManager)
        {
            _configurationResolver = configurationResolver;
            _migrationApiJobManager = migrationApiJobManager;
            _migrationApiResultsProcessor = migrationApiResultsProcessor;
            _azureContainerQueueManager = azureContainerQueueManager;
        }

        public void Initialise(string message = "Initialise Message Queue", bool force = false)
        {
            // Quick exit without taking the lock: when a task is running and not yet completed,
            // nothing happens unless force is true. For example, _isRunning true, IsCompleted
            // false and force false returns at once.
            if (_isRunning && _runningTask.IsCompleted == false && !force)
                return;            

            lock (Locker)
            {
                // Checked again inside the lock because another thread may have started a task
                // after the first check.
                if (_isRunning && _runningTask.IsCompleted == false && !force)
                    return;                

                Log.Debug(message);

                // cancel old _runningTask
                _cancellationTokenSource.Cancel();
                // The old source was cancelled just above. The new one gives the replacement task
                // an uncancelled token.
                _cancellationTokenSource = new CancellationTokenSource();

                // If this returns null, the exception is thrown after the old token was cancelled,
                // so no monitor runs until Initialise succeeds.
                var cloudqueue = _azureContainerQueueManager.CreateCloudQueue();

                if (cloudqueue == null)
                    throw new SharePointMigrationException("CloudQueue is null");

                // The lambda reads _cancellationTokenSource when the task body starts, not when
                // StartNew is called. An exception from the monitor faults _runningTask, and
                // ThrowIfError then reports it.
                _runningTask = Task.Factory.StartNew(()=>  _azureContainerQueueManager.CreateMonitorMigrationQueue(ProcessMessages, _cancellationTokenSource.Token, cloudqueue),TaskCreationOptions.LongRunning);

                _isRunning = true;
                
                Log.Debug($"{nameof(_runningTask)} {nameof(_isRunning)} ={{0}} {{1}}", nameof(_isRunning), nameof(AzureMessageQueueMonitor));
            }
        }

        /// <summary>
        /// Does nothing before the first Initialise, while the task runs, or if it ended by
        /// cancellation. Only a faulted task is turned into a FailMigrationException carrying the
        /// innermost exception's message.
        /// </summary>
        public void ThrowIfError()
        {
            if(_runningTask !=null && _runningTask.IsFaulted)
                throw new FailMigrationException(_runningTask?.Exception?.GetBaseException().Message ?? "_runningTask.Exception is null");
        }

        public void CancelMonitorMigrationQueue()
        {
            Log.Debug($"CancelMonitorMigrationQueue");
            // This only signals the token and does not wait. Until the task finishes, Initialise
            // without force still treats it as running.
            _cancellationTokenSource?.Cancel();
        }

        /// <summary>
        ///     Reads the queued messages, orders them by time and passes
        ///     job log files, errors, fatal errors and job ends on to the job manager and the results processor
        /// </summary>
        /// <param name="messageIds"></param>
        private void ProcessMessages(List<string> messageIds)
        {
            // Any failure is logged and rethrown, so it reaches the code that invoked this
            // callback.
            try
            {
                var messages = new List<MigrationApiMessage>();
                foreach (var messageId in messageIds)
                {
                    // The delegate turns an optional job id into a job key. A missing id gives an
                    // empty string. Otherwise it returns whatever TryGetJobKey writes to jobKey,
                    // and the success flag is ignored.
                    var message = AzureMessageFileHelper.GetMessage(_configurationResolver, messageId, id =>
                    {
                        if (!id.HasValue)
                            return string.Empty;
                        _migrationApiJobManager.TryGetJobKey(id.Value, out var jobKey);
                        return jobKey;
                    });

                    // Ids that yield no message are dropped, and the rest of the batch is still
                    // processed.
                    if (message != null)
                        messages.Add(message);
                }

                // Events are handled in time order across the batch. OrderBy is stable, so two
                // messages with the same Time keep the order of their ids.
                foreach (var msg in messages.OrderBy(x => x.Time))
                {
                    if (Log.IsTraceEnabled)
                        Log.Trace($"{nameof(MigrationApiMessage)} {{0}}:{{1}}", nameof(_isRunning), msg);

                    switch (msg.Event)
                    {
                        case MigrationStatus.JobLogFileCreate:
                            // Records the log file name against the job, so it can be found later.
                            _migrationApiJobManager.AddOrUpdateJobLogFile(msg.JobId, msg.FileName);
                            break;
                        case MigrationStatus.JobError:
                            Log.Error("{0}:{1}", msg.Event, msg);
                            // A job error becomes a batch result with status 500 and the message's
                            // error code.
                            _migrationApiResultsProcessor.Add(new ResultsJob
                            {
                                JobId = msg.JobId,
                                MigrationStatus = msg.Event,
                                Result = new MigrationApiBatchResult(msg.Id, 500, msg.Message, bTimeIsLogged: true)
                                {
                                    ErrorCode = msg.ErrorCode
                                }
                            });
                            break;
                        // Fatal errors and deletions share one path. They carry only a
                        // FatalErrorMessage and no batch result.
                        case MigrationStatus.JobFatalError:
                        case MigrationStatus.JobDeleted:
                            Log.Error("{0}:{1}", msg.Event, msg);
                            _migrationApiResultsProcessor.Add(new ResultsJob
                            {
                                JobId = msg.JobId,
                                MigrationStatus = msg.Event,
                                FatalErrorMessage = msg.Message
                            });
                            break;
                        case MigrationStatus.JobEnd:                            
                            // The saved job is removed before the end result is queued for the
                            // results processor.
                            _migrationApiJobManager.DeleteSavedJob(msg.JobId.ToString());
                            _migrationApiResultsProcessor.Add(new ResultsJob
                            {
                                JobId = msg.JobId,
                                MigrationStatus = msg.Event,                                
                            });
                            break;
                        // These events are only logged as warnings. Any event not listed here
                        // falls through the switch and is ignored.
                        case MigrationStatus.JobImportant:
                        case MigrationStatus.JobPostponed:
                        case MigrationStatus.JobWarning:
                        case MigrationStatus.JobRestart:
                        case MigrationStatus.JobCancelled:
                            Log.Warn("{0}:{1}", msg.Event, msg);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"{nameof(_runningTask)} {nameof(_isRunning)} Exception:{{0}};Message:{{1}}", nameof(_isRunning), ex.Message);
                throw;
            }
        }
    }
}
