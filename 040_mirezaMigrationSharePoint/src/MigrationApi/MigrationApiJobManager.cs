/*
 * Runs a background worker that turns provisioned migration containers into SharePoint migration
 * jobs, and keeps track of the jobs it has created. Initialise starts one worker that reads from a
 * blocking collection filled by Add. For each container, the worker uploads the metadata files to
 * Azure storage, creates an encrypted or unencrypted migration job, saves the job record and
 * registers the container under the new job id. Close stops intake, waits until the queue is
 * drained and then waits for the worker's exit signal. ProcessExistingJobs separately moves saved
 * jobs from the remote database into a local one and drains their Azure queues, deleting each
 * saved job once its queue has nothing left for it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using mireza.Common;
using mireza.Common.Database;
using mireza.Common.Exceptions;
using mireza.Migration.Core;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.SharePoint.MigrationApi.AzureServiceWrapper;
using mireza.Migration.SharePoint.MigrationApi.Interfaces;
using mireza.Migration.SharePoint.MigrationApi.Models;
using Microsoft.Azure.Storage.Queue;
using NLog;

namespace mireza.Migration.SharePoint.MigrationApi
{
    public class MigrationApiJobManager : IMigrationApiJobManager
    {
        /// <summary>
        /// Static, so every instance shares this lock, and only one Initialise across all instances
        /// can reset and start a worker at a time.
        /// </summary>
        private static readonly object MyLock = new object();
        private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger("mireza.Migration");
        private readonly IAzureContainerQueueManager _azureContainerQueueManager;
        private readonly IConfigurationResolver _configurationResolver;
        private readonly IOneDriveCsom _oneDriveCsom;
        private readonly IDbAccess _remoteDbAccess;
        private readonly IRetryExecuter _retryExecuter;
        private readonly string _userId;
        /// <summary>
        /// Jobs the worker has created and that are still in flight, keyed by migration job id.
        /// IsEmpty counts these entries rather than the pending queue, so the folder and
        /// queue-renewal waits in Stage2Run last until other code calls RemoveJob for each job.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, IProvisionedMigrationContainersInfo> _jobContainerInfo = new ConcurrentDictionary<Guid, IProvisionedMigrationContainersInfo>();
        /// <summary>
        /// Filled only for jobs created with an encryption key, so a lookup for an unencrypted job
        /// misses and logs a warning.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, string> _jobKeys = new ConcurrentDictionary<Guid, string>();
        /// <summary>
        /// Each list is changed in place by AddOrUpdateJobLogFile, so callers of TryGetJobLogFile
        /// hold the same list that later additions extend.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, List<string>> _jobLogFiles = new ConcurrentDictionary<Guid, List<string>>();
        private readonly IUserStatistics _userStatistics;
        /// <summary>
        /// Containers waiting for a job to be created. Initialise replaces this collection, so
        /// items added through Add before Initialise never reach the worker.
        /// </summary>
        private BlockingCollection<IProvisionedMigrationContainersInfo> _blockingCollection = new BlockingCollection<IProvisionedMigrationContainersInfo>();
        /// <summary>
        /// Created inside Stage2Run, so CancelQueueJobCreator does nothing through its null check
        /// until the worker has actually begun running.
        /// </summary>
        private CancellationTokenSource _cancelQueueJobCreator;
        private bool _hasStarted;
        /// <summary>
        /// Set by the worker in its finally block; Close waits on it, and because it is auto-reset
        /// a single WaitOne uses up the signal.
        /// </summary>
        private AutoResetEvent _mre;
        private Task _task;

        /// <summary>
        /// Every dependency except userStatistics is checked for null, and userId must not be
        /// empty. ProcessSavedJobs calls userStatistics through a null-conditional, so null is
        /// accepted there.
        /// </summary>
        public MigrationApiJobManager(IConfigurationResolver configurationResolver, IUserStatistics userStatistics, IAzureContainerQueueManager azureContainerQueueManager, IDbAccess remoteDbAccess, IOneDriveCsom oneDriveCsom, IRetryExecuter retryExecuter, string userId)
        {
            ThrowIf.Argument.IsNull(configurationResolver, nameof(configurationResolver));
            ThrowIf.Argument.IsNull(azureContainerQueueManager, nameof(azureContainerQueueManager));
            ThrowIf.Argument.IsNull(remoteDbAccess, nameof(remoteDbAccess));
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));
            ThrowIf.Argument.IsNull(oneDriveCsom, nameof(oneDriveCsom));
            ThrowIf.Argument.IsNull(retryExecuter, nameof(retryExecuter));

            _configurationResolver = configurationResolver;
            _userStatistics = userStatistics;
            _azureContainerQueueManager = azureContainerQueueManager;
            _remoteDbAccess = remoteDbAccess;
            _userId = userId;
            _oneDriveCsom = oneDriveCsom;
            _retryExecuter = retryExecuter;
        }

        public void Add(IProvisionedMigrationContainersInfo containersInfo)
        {
            // Blocks only if the collection is bounded, which it is not here. After Close has
            // called CompleteAdding this throws, until Initialise installs a fresh collection.
            _blockingCollection.Add(containersInfo);
        }

        public void AddOrUpdateJobLogFile(Guid id, string fileName)
        {
            // A new id starts a one-item list, and a known id has the name appended to its
            // existing list. For example, "a.log" then "b.log" for the same id logs "a.log,
            // b.log".
            var logFiles = _jobLogFiles.AddOrUpdate(id, new List<string> {fileName}, (arg1, list) =>
            {
                list.Add(fileName);
                return list;
            });
            Logger.Debug(Constants.ModuleName + ":{0}: {1}", nameof(AddOrUpdateJobLogFile), string.Join(", ", logFiles.Select(x => x)));
        }

        public void CancelQueueJobCreator()
        {
            Logger.Debug($"{Constants.ModuleName}:{nameof(CancelQueueJobCreator)}");
            // Sets only a flag. Stage2Run checks it once per dequeued container, after any folder
            // wait, so a container that is already uploading still gets its job created.
            _cancelQueueJobCreator?.Cancel();
        }

        public void ClearJobContainerInfo()
        {
            _jobContainerInfo.Clear();
        }

        public void ClearJobKeys()
        {
            _jobKeys.Clear();
        }

        public void ClearJobLogs()
        {
            _jobLogFiles.Clear();
        }

        public void Close(Action checkExceptions)
        {
            // Logs how many containers are pending and the worker's status, or an empty value if
            // no worker exists.
            Logger.Debug(Constants.ModuleName + ":" + nameof(Close) + " {0}, {1}", _blockingCollection.Count, _task?.Status);
            if (_task == null)
            {
                Logger.Warn($"{Constants.ModuleName}:{nameof(Close)} Job not started");
                return;
            }

            if (_blockingCollection == null)
            {
                Logger.Warn($"{Constants.ModuleName}:{nameof(Close)} No collection");
                return;
            }

            // If the worker has already stopped, whether faulted, cancelled or finished, nothing
            // is consuming the collection. Calling CompleteAdding and waiting for IsCompleted
            // could then spin until the collection was empty, so the method returns early instead.
            // A worker that is scheduled but not yet running is waited for like a running one.
            if (_task.IsCompleted)
            {
                Logger.Debug(Constants.ModuleName + ":" + nameof(Close) + " Job is: {0}", _task.Status);
                _blockingCollection.CompleteAdding();
                _hasStarted = false;
                return;
            }

            Logger.Debug(Constants.ModuleName + ":" + nameof(Close) + " Count: {0}", _blockingCollection.Count);

            // Marks the collection as finished for adding, so GetConsumingEnumerable in the worker
            // ends once the remaining items are taken.
            _blockingCollection.CompleteAdding();

            // IsCompleted turns true only when adding is complete and the collection is empty.
            // checkExceptions runs every 100 ms, which lets the caller surface a worker fault
            // instead of waiting forever.
            while (!_blockingCollection.IsCompleted)
            {
                Logger.Trace(Constants.ModuleName + ":" + nameof(Close) + " Count: {0}", _blockingCollection.Count);
                checkExceptions();
                Thread.CurrentThread.Join(100);
            }

            Logger.Debug(Constants.ModuleName + ":" + nameof(Close) + " Completed adding - {0}", Logger.Name);

            // IsCompleted can turn true while the worker is still creating the job for the last
            // item it took. Waiting for the event set in Stage2Run's finally block makes sure that
            // work and cleanup have finished.
            _mre?.WaitOne();
            _mre?.Close();

            _hasStarted = false;

            Logger.Debug($"{Constants.ModuleName}:{nameof(Close)} Exit");
        }

        public void DeleteSavedJob(string jobId)
        {
            DeleteSavedJobByJobId(jobId);
        }

        public void Initialise(
            IMigrationApiManifestBuilder migrationApiConfiguration, IAzureMessageQueueMonitor azureMessageQueueMonitor, IMigrationApiConfiguration manifestBuilder, bool isFolder, UserType userType, string userId)
        {
            // Fast path outside the lock: a running worker with an open collection is reused. A
            // worker whose collection has completed after Close may be replaced.
            if (_hasStarted && !_blockingCollection.IsCompleted)
            {
                return;
            }

            lock (MyLock)
            {
                // Checked again under the lock, because another thread may have started a worker
                // between the first check and taking the lock.
                if (_hasStarted && !_blockingCollection.IsCompleted)
                {
                    return;
                }

                // reset
                _blockingCollection = new BlockingCollection<IProvisionedMigrationContainersInfo>();
                _mre = new AutoResetEvent(false);

                // The arguments are passed on with their names in a different order: Stage2Run's
                // first parameter receives manifestBuilder and its third receives
                // migrationApiConfiguration, matching the types each one is declared with.
                _task = Task.Run(() => { Stage2Run(manifestBuilder, azureMessageQueueMonitor, migrationApiConfiguration, isFolder, userType, userId); });

                _hasStarted = true;
                Logger.Debug(Constants.ModuleName + ":{0} Success - {1}", nameof(Initialise), Logger.Name);
            }
        }

        public bool IsEmpty(out int count)
        {
            // Counts in-flight jobs in _jobContainerInfo, not containers still waiting in the
            // blocking collection.
            count = _jobContainerInfo.Count;
            return count == 0;
        }

        public void ProcessExistingJobs()
        {
            ProcessSavedJobs();
        }

        public void RemoveJob(Guid jobId)
        {
            Logger.Debug(_jobContainerInfo.TryRemove(jobId, out _)
                ? $"Removed {jobId} from collection"
                : $"Failed to remove {jobId} from collection");
        }

        public void RemoveJobKey(Guid jobId)
        {
            // The early return for a missing key skips the failure log that TryRemove would
            // otherwise produce.
            if (!_jobKeys.ContainsKey(jobId))
            {
                return;
            }

            Logger.Debug(_jobKeys.TryRemove(jobId, out _)
                ? $"Removed {jobId} key from collection"
                : $"Failed to remove {jobId} key from collection");
        }

        public void ThrowIfError()
        {
            // The task faults only through the rethrow in Stage2Run's general catch. Cancellation
            // is swallowed there, so a cancelled run never raises here.
            if (_task != null && _task.IsFaulted)
            {
                throw new FailMigrationException(_task?.Exception?.GetBaseException().Message ?? "Unknown error");
            }
        }

        public void TryAdd(Guid jobId, IProvisionedMigrationContainersInfo provisionedMigrationContainersInfo)
        {
            // A duplicate job id keeps the first container and only logs a warning.
            if (!_jobContainerInfo.TryAdd(jobId, provisionedMigrationContainersInfo))
            {
                Logger.Warn(Constants.ModuleName + ":" + nameof(TryAdd) + " Failed to add {0}", jobId);
            }
        }

        public bool TryGetJobContainerInfo(Guid jobId, out IProvisionedMigrationContainersInfo provisionedMigrationContainersInfo)
        {
            if (!_jobContainerInfo.TryGetValue(jobId, out provisionedMigrationContainersInfo))
            {
                Logger.Warn(Constants.ModuleName + ":" + nameof(TryGetJobContainerInfo) + " Failed to get {0}", jobId);
                return false;
            }

            return true;
        }

        public void TryGetJobKey(Guid jobId, out string encryptionKey)
        {
            // On a miss, encryptionKey is left at its default of null, and callers get no return
            // value telling them so.
            if (!_jobKeys.TryGetValue(jobId, out encryptionKey))
            {
                Logger.Warn(Constants.ModuleName + ":" + nameof(TryGetJobKey) + " Failed to get key for {0}", jobId);
            }
        }

        public bool TryGetJobLogFile(Guid jobId, out List<string> logFilesFromQueue)
        {
            return _jobLogFiles.TryGetValue(jobId, out logFilesFromQueue);
        }

        public bool TryRemoveJobLogFile(Guid jobId, out List<string> logFilesFromQueue)
        {
            return _jobLogFiles.TryRemove(jobId, out logFilesFromQueue);
        }

        private void DeleteSavedJobByJobId(string jobId)
        {
            // Builds a job object from the current configuration and user just so it can delete
            // the saved record with the given id.
            var migrationApiImportJob = new InternalSharePointMigrationApiImportJob(_configurationResolver.Configuration, _userId);
            migrationApiImportJob.Delete(jobId);
        }

        private void Stage2Run(IMigrationApiConfiguration manifestBuilder, IAzureMessageQueueMonitor azureMessageQueueMonitor, IMigrationApiManifestBuilder migrationApiConfiguration, bool isFolder, UserType userType, string userId)
        {
            try
            {
                Logger.Debug(Constants.ModuleName + ":{0}", nameof(Stage2Run));

                // A new source is made each time the worker starts, so a cancellation requested on
                // an earlier run does not carry over to this one.
                _cancelQueueJobCreator = new CancellationTokenSource();

                // Blocks while the collection is empty, and ends after Close calls CompleteAdding
                // and the remaining items have been taken.
                foreach (var containersInfo in _blockingCollection.GetConsumingEnumerable())
                {
                    Logger.Debug(Constants.ModuleName + ":{0} Start - Count: {1}", nameof(Stage2Run), _blockingCollection.Count);

                    // In folder mode, jobs run one at a time. A new job is created only once
                    // _jobContainerInfo is empty, polling every 10 seconds.
                    if (isFolder)
                    {
                        while (true)
                        {
                            if (IsEmpty(out var count))
                            {
                                break;
                            }

                            Logger.Debug("Waiting while {0} job/s are processing", count);
                            // Schedule a sleep and retry.
                            Task.Delay(10000).Wait();
                        }
                    }

                    if (_cancelQueueJobCreator.IsCancellationRequested)
                    {
                        // Thrown on purpose so the catch below can drain the remaining containers
                        // without marking the task faulted.
                        throw new OperationCanceledException("Task was cancelled");
                    }

                    // Sending log messages could take a while (standard is 2K msg/sec) so to prevent actions in the Azure Queue expiring (7d I believe), we need to check if its required to renew the queues
                    while (true)
                    {
                        // check
                        if (_azureContainerQueueManager.ShouldRenewCreateQueue())
                        {
                            // Once the queue is due for renewal, it waits for every in-flight job
                            // to be removed, polling every 10 seconds, before it reinitialises the
                            // log queue monitor. If no renewal is due, the loop exits straight
                            // away.
                            Logger.Warn("Queue expired on {0}. Waiting for job to finish then refreshing queue", _azureContainerQueueManager.QueueExpiryDateTime);
                            if (IsEmpty(out var count))
                            {
                                azureMessageQueueMonitor.Initialise("OneDriveSharePoint.Log", true);
                                Logger.Debug($"{Constants.ModuleName}:{nameof(Stage2Run)} setup logging azure queue");
                                break;
                            }

                            Logger.Warn("Waiting while {0} job/s are processing", count);

                            // Schedule a sleep and retry.
                            Task.Delay(10000).Wait();
                        }
                        else
                        {
                            break;
                        }
                    }

                    // upload files to azure storage
                    UploadToAzureStorage(containersInfo, migrationApiConfiguration, userType, userId);

                    // Read after any renewal above, so the new job is tied to the current queue.
                    var azureContainerQueue = _azureContainerQueueManager.GetCurrentQueueUri();

                    Guid id;

                    if (string.IsNullOrEmpty(containersInfo.EncryptionKey))
                    {
                        // Job creation runs under a named lock keyed by the tenant domain. Calls
                        // for the same domain therefore run one at a time. A null or empty key
                        // chooses the unencrypted call.
                        id = MutexLocker.LockAndExecute(
                            () => _oneDriveCsom.CreateMigrationJob(
                                manifestBuilder.SiteUrl
                                , manifestBuilder.WebId
                                , containersInfo.DataContainerUri
                                , containersInfo.MetadataContainerUri
                                , azureContainerQueue
                                , 0), "Job_Create_" + _configurationResolver.Domain);
                    }
                    else
                    {
                        id = MutexLocker.LockAndExecute(
                            () => _oneDriveCsom.CreateMigrationJobEncrypted(
                                manifestBuilder.SiteUrl
                                , manifestBuilder.WebId
                                , containersInfo.DataContainerUri
                                , containersInfo.MetadataContainerUri
                                , azureContainerQueue
                                , containersInfo.EncryptionKey
                                , 0), "Job_Create_" + _configurationResolver.Domain);
                        // Stored only after the encrypted call returns the id, and under that id.
                        // TryAdd ignores a duplicate id.
                        _jobKeys.TryAdd(id, containersInfo.EncryptionKey);
                    }
                    
                    // save job
                    RecordCreatedJobs(id, azureContainerQueue, containersInfo.EncryptionKey);

                    // associate metadata to job
                    TryAdd(id, containersInfo);

                    Logger.Debug(Constants.ModuleName + ":" + nameof(Stage2Run) + " Updated Job: {0}, " +
                        "ContainerId: {1}, " +
                        "ParentId: {2}, " +
                        "PackageCount: {3}, " +
                        "PackageSize: {4}, " +
                        "MetadataContainer: {5}, " +
                        "DataContainer: {6}, " +
                        "DocumentIdsResults: {7}",
                        id,
                        containersInfo.ContainerId,
                        containersInfo.ParentContainerId,
                        containersInfo.PackageCount,
                        containersInfo.PackageSize,
                        containersInfo.MetadataContainer.Name,
                        containersInfo.DataContainer.Name,
                        string.Join(",", containersInfo.DocumentIdsResults));
                }
            }
            catch (OperationCanceledException)
            {
                // clean up job
                while (_blockingCollection.TryTake(out var job))
                {
                    Logger.Debug("Removed Job: {0} from queue", job.ContainerId);
                }

                // Supress expected exception
            }
            catch (Exception x)
            {
                // Rethrown after logging, which faults the task. ThrowIfError and the
                // checkExceptions callback in Close can then report it.
                ExceptionHelper.LogThrowException(x, nameof(Stage2Run));
                throw;
            }
            finally
            {
                Logger.Debug(Constants.ModuleName + ":{0} Complete potential jobs is creating - " + Constants.ModuleName, nameof(Stage2Run));
                // queue processing completed, clean up
                while (_blockingCollection.TryTake(out var container))
                {
                    Logger.Warn("Stopped processing Job: {0} with {1} remaining", container.ContainerId, _blockingCollection.Count);
                }

                // Releases Close, which waits on this event after the collection has completed.
                _mre?.Set();
                Logger.Debug(Constants.ModuleName + ":{0} Exit - " + Constants.ModuleName, nameof(Stage2Run));
            }
        }

        private void CheckAndCleanupSharePointAgentProcessed(IEnumerable<InternalSharePointMigrationApiImportJob> jobs, ICloudQueueWrapper cloudQueueWrapper, List<string> jobStartedEvents)
        {
            // Each job polls the queue until a fetch of attributes reports no count or zero, or no
            // messages are returned, and then deletes that job's saved record. Messages taken
            // while handling one job are removed from the queue, so in a group of two jobs on one
            // queue the first drains it and the second is deleted on its first check.
            var jobsToDelete = jobs.ToList();
            foreach (var job in jobsToDelete)
            {
                var jobId = job.Id;
                while (true)
                {
                    cloudQueueWrapper.FetchAttributes();
                    if (cloudQueueWrapper.ApproximateMessageCount == null)
                    {
                        DeleteSavedJobByJobId(jobId);
                        break;
                    }

                    if (cloudQueueWrapper.ApproximateMessageCount == 0)
                    {
                        DeleteSavedJobByJobId(jobId);
                        break;
                    }

                    var messages = cloudQueueWrapper.GetMessages().ToList();
                    if (messages.Count == 0)
                    {
                        DeleteSavedJobByJobId(jobId);
                        break;
                    }

                    foreach (var message in messages)
                    {
                        var msg = AzureMessageFileHelper.GetMessage(_configurationResolver, message.AsString);
                        if (msg == null)
                        {
                            // A message that cannot be parsed is removed from the queue so it is
                            // not read again.
                            _azureContainerQueueManager.DeleteMessage(new Uri(job.QueueUri), message);
                            continue;
                        }

                        // jobStartedEvents holds every saved job id. A JobEnd message for any of
                        // them deletes the saved record of the job currently being processed, not
                        // of the message's job.
                        if (jobStartedEvents.Any(x => x == msg.JobId.ToString() && msg.Event == MigrationStatus.JobEnd))
                        {
                            Logger.Debug(Constants.ModuleName + ":{0} Job: {1} Deleting Cloud Queue", nameof(ProcessSavedJobs), msg);
                            DeleteSavedJobByJobId(jobId);
                        }

                        _azureContainerQueueManager.DeleteMessage(new Uri(job.QueueUri), message);
                    }
                }
            }
        }

        private void ProcessSavedJobs()
        {
            // Saved jobs are filtered by user id and by the configuration's application name.
            var constraints = new List<DbConstraint>
            {
                new DbConstraint
                {
                    Name = "UserId",
                    Value = _userId
                },
                new DbConstraint
                {
                    Name = "ConfigurationId",
                    Value = _configurationResolver.Configuration.ApplicationName
                }
            };

            // get jobs
            var jobs = _remoteDbAccess.GetObjects<InternalSharePointMigrationApiImportJob>(constraints);
            var jobCount = jobs.Count;
            if (jobCount == 0)
            {
                Logger.Debug($"{Constants.ModuleName}:{nameof(ProcessSavedJobs)} No saved jobs found");
                return;
            }

            // transfer to local DB
            var tableValues = new List<Dictionary<string, object>>(jobs.Count);
            // Before the remote rows are deleted, each job is copied into a local database with
            // its UserId set to this user.
            var localDbAccess = DbAccessFactory.Create(_configurationResolver.Configuration, typeof(InternalSharePointMigrationApiImportJob), _userId, true, false, false);

            foreach (var job in jobs)
            {
                job.UserId = _userId;
                tableValues.Add(job.AsDictionary());
            }
            localDbAccess.BulkInsert(tableValues);

            // remove from remote DB
            _remoteDbAccess.Delete(constraints);
            // Every saved job id, used to decide which JobEnd messages count during cleanup.
            var jobStartedEvents = jobs.Select(x => x.Id).ToList();

            _userStatistics?.UpdateStatus(string.Format("Processing {0} jobs", jobCount), MigrationState.InProgress);

            // process Azure Storage Queue for each job type
            foreach (var group in jobs.GroupBy(x => new {x.QueueType, x.QueueUri}))
            {
                try
                {
                    // An unrecognised queue type skips the group, and its jobs stay in the local
                    // database.
                    if (!Enum.TryParse(group.Key.QueueType, out SharePointMigrationApiStorage jobQueueType))
                    {
                        Logger.Debug(Constants.ModuleName + ":" + nameof(ProcessSavedJobs) + " Failed to parse {0} to " + nameof(SharePointMigrationApiStorage), group.Key.QueueType);
                        continue;
                    }

                    ICloudQueueWrapper jobsCloudQueueWrapper;

                    // Uses the manager's own queue reference when the type matches the configured
                    // storage or is AzureHosted. Any other type goes through an Office 365 queue
                    // manager built for the call.
                    if (jobQueueType == _configurationResolver.MigrationApiAzureStorage)
                    {
                        jobsCloudQueueWrapper = _azureContainerQueueManager.GetQueueReference(new Uri(group.Key.QueueUri));
                        jobsCloudQueueWrapper.FetchAttributes();
                        CheckAndCleanupSharePointAgentProcessed(group.ToList(), jobsCloudQueueWrapper, jobStartedEvents);
                    }
                    else
                    {
                        if (jobQueueType == SharePointMigrationApiStorage.AzureHosted)
                        {
                            jobsCloudQueueWrapper = _azureContainerQueueManager.GetQueueReference(new Uri(group.Key.QueueUri));
                            jobsCloudQueueWrapper.FetchAttributes();
                            CheckAndCleanupSharePointAgentProcessed(group.ToList(), jobsCloudQueueWrapper, jobStartedEvents);
                        }
                        else
                        {
                            jobsCloudQueueWrapper = new AzureContainerQueueOffice365Manager(
                                    _configurationResolver.Configuration, _oneDriveCsom, new AzureServiceWrapperO365(null, null, null), _retryExecuter)
                                .GetQueueReference(new Uri(group.Key.QueueUri));
                            jobsCloudQueueWrapper.FetchAttributes();
                        }

                        CheckAndCleanupSharePointAgentProcessed(group.ToList(), jobsCloudQueueWrapper, jobStartedEvents);
                    }
                }
                catch (Exception x)
                {
                    // An error in one group is logged and the loop moves on to the next group.
                    Logger.Error(x, Constants.ModuleName + ":" + nameof(ProcessSavedJobs) + " {0}", x.Message);
                    // This can happen if the job is still processing by another machine, so we want to just skip it, but don't want to stop it all together
                }
            }
        }

        private void RecordCreatedJobs(Guid jobId, string containerQueueUri, string encryptionKey)
        {
            // The queue type recorded is the configured storage type at save time.
            // ProcessSavedJobs later parses it back to choose how to reach the queue.
            var azureImportJob = new InternalSharePointMigrationApiImportJob(_configurationResolver.Configuration, _userId)
            {
                Id = jobId.ToString(),
                QueueType = _configurationResolver.MigrationApiAzureStorage.ToString(),
                QueueUri = containerQueueUri,
                ConfigurationId = _configurationResolver.Configuration.ApplicationName,
                EncryptionKey = string.IsNullOrEmpty(encryptionKey) ? string.Empty : encryptionKey
            };
            azureImportJob.Save();
        }

        private void UploadToAzureStorage(IProvisionedMigrationContainersInfo containersInfo, IMigrationApiManifestBuilder migrationApiConfiguration, UserType userType, string userId)
        {
            Logger.Debug(Constants.ModuleName + ":" + nameof(UploadToAzureStorage) + " Uploading Container: {0}", containersInfo.ContainerId);

            // upload data and metadata
            using (var stream = migrationApiConfiguration.Requirements())
            {
                _azureContainerQueueManager.UploadObject(containersInfo
                    .MetadataContainer.GetBlockBlobReference("Requirements.xml"), stream, containersInfo.EncryptionKey, "Requirements.xml");
            }

            using (var stream = migrationApiConfiguration.ExportSettings(MigrationApiExportSettingsHelper.GetMigrationApiExportSettings(_configurationResolver.Configuration, userType, userId)))
            {

                _azureContainerQueueManager.UploadObject(containersInfo
                    .MetadataContainer.GetBlockBlobReference("ExportSettings.xml"), stream, containersInfo.EncryptionKey, "ExportSettings.xml");
            }

            using (var stream = migrationApiConfiguration.UserGroupMap(containersInfo.UserGroupMapTempFile))
            {
                _azureContainerQueueManager.UploadObject(containersInfo
                    .MetadataContainer.GetBlockBlobReference("UserGroupMapping.txt"), stream, containersInfo.EncryptionKey, "UserGroupMapping.txt");
            }

            // The user-group temp file is removed only after its stream has been disposed, and the
            // manifest temp file is handled the same way below. If an upload fails before these
            // calls, the temp files are left in place.
            SafeFileUtils.RemoveFileSafe(containersInfo.UserGroupMapTempFile);

            using (var stream = migrationApiConfiguration.SystemData())
            {
                _azureContainerQueueManager.UploadObject(containersInfo
                    .MetadataContainer.GetBlockBlobReference("SystemData.xml"), stream, containersInfo.EncryptionKey, "SystemData.xml");
            }

            using (var stream = migrationApiConfiguration.Manifest(containersInfo.ManifestTempFile))
            {
                _azureContainerQueueManager.UploadObject(containersInfo
                    .MetadataContainer.GetBlockBlobReference("Manifest.xml"), stream, containersInfo.EncryptionKey, "Manifest.xml");
            }

            SafeFileUtils.RemoveFileSafe(containersInfo.ManifestTempFile);
        }
    }
}
