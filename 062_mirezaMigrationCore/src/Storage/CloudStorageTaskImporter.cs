/*
 * Exports one user's tasks to cloud storage. Every task record of the user is loaded, the flat
 * list is turned into a parent-child tree, and the tree is walked depth-first to upload each task
 * as iCalendar content plus JSON metadata. Load and upload failures are reported per item through
 * ItemResultsHelper with status 500, and the run goes on. A cancel request, or any other error
 * outside the per-item steps, ends the run with a CoreImportException.
 */
using System;
using System.IO;
using System.Linq;
using NLog;
using mireza.Common;

namespace mireza.Migration.Core.Storage
{
    using InternalTasks = System.Collections.Generic.List<InternalTask>;

    public class CloudStorageTaskImporter : CloudStorageImporter
    {
        private static readonly Logger _logger = LogManager.GetLogger("CloudStorageTaskImporter");

        public CloudStorageTaskImporter(Configuration configuration, UserConfiguration userConfiguration, IUserStatistics userStatistics,
            CloudStorageService storageService)
            : base(configuration, userConfiguration, userStatistics, storageService, StorageObjectType.Tasks, typeof(InternalTask))
        {
        }

        /// <summary>
        /// Marks the Tasks backup step as in progress before doing any work, then runs the whole
        /// export synchronously on the calling thread.
        /// </summary>
        public void ProcessTasks()
        {
            _userStatistics.UpdateStatus("Storage | Tasks Backup", MigrationState.InProgress);
            _logger.Info("Storage | Tasks Backup");
            doExportInternal();
        }

        private void doExportInternal()
        {
            try
            {
                _logger.Debug("Getting Tasks...");

                var internalTasks = new InternalTasks();

                var entries = _dbAccess.GetEntries(nameof(InternalTask.UserId), _userId);
                foreach (var tableEntry in entries)
                {
                    // A task that fails to load is reported on its own and left out of the tree,
                    // so one bad record does not stop the others.
                    try
                    {
                        var contact = new InternalTask(_configuration, _userId);
                        contact.Load(tableEntry.Id);
                        internalTasks.Add(contact);
                    }
                    catch (Exception ex)
                    {
                        var message = $@"Error on Verification of item '{tableEntry.Id}': {ex.Message}";
                        _logger.Warn(ex, message);
                        var errorResult = new BatchResult(tableEntry.Id, 500,
                            $@"{message}");
                        ItemResultsHelper.ProcessResults(_configuration, _dbAccess, _userStatistics,
                            new BatchResult[] { errorResult }, MessageType.Task, _userId);
                    }
                }

                _logger.Debug("Preparing Transformation (parent - child)...");
                // An empty string selects the top level, so only tasks whose ParentId is exactly
                // empty start a branch.
                internalTasks = prepareTransformation(internalTasks, string.Empty);

                _logger.Debug("Migration Items: {TasksCount}", entries.Length);

                // Cancellation is checked only here, after loading and before the first upload.
                if (Controller.Stop)
                {
                    throw new CoreImportException("Migration Canceled!");
                }

                processTasksRecursive(internalTasks);
            }
            catch (Exception x)
            {
                _logger.Error(x, "Error getting Calendar Items for User: {UserId}: {Message}", _userId, x.Message);
                // Every exception is wrapped here, the cancel one included, so callers see a
                // CoreImportException whose message begins with "Error getting Tasks:".
                throw new CoreImportException($@"Error getting Tasks: {x.Message}", x);
            }
        }

        /// <summary>
        /// Builds one level of the tree. It picks the tasks whose ParentId equals parentId, sorts
        /// them by Position from highest to lowest, and fills each one's Children by a recursive
        /// call with that task's Id. Positions 1, 5 and 3 under one parent come out as 5, 3, 1.
        /// Every call scans the whole flat list.
        /// </summary>
        private InternalTasks prepareTransformation(InternalTasks internalTasks, string parentId)
        {
            var parentTaskId = parentId;
            var preparedTasks =
                internalTasks.Where(task => parentTaskId.Equals(task.ParentId))
                    .OrderByDescending(task => task.Position)
                    .ToList();
            foreach (var internalTask in preparedTasks)
            {
                internalTask.Children = prepareTransformation(internalTasks, internalTask.Id);
            }
            return preparedTasks;
        }

        /// <summary>
        /// Visits a parent before its children, and siblings in the order prepareTransformation
        /// gave them. Children are processed even when their parent's export failed, since the
        /// recursion sits outside the try block.
        /// </summary>
        private void processTasksRecursive(InternalTasks internalTasks)
        {
            var referencesForBatch = string.Empty;
            foreach (var internalTask in internalTasks)
            {
                try
                {
                    _logger.Debug("ItemId: {ItemId}", internalTask.Id);

                    // Set before exportTask so that a failure report also carries the task's
                    // Title.
                    referencesForBatch = $@"{internalTask.Title}";

                    exportTask(internalTask);

                    var successItemResult = new BatchResult(internalTask.Id, 200,
                        $@"Task successfully exported.",
                        referencesForBatch);
                    var successImportMessage = new ImportMessageBase(internalTask.Id, 0);
                    ItemResultsHelper.ProcessResults(_configuration, _dbAccess, _userStatistics,
                        new BatchResult[] { successItemResult }, MessageType.Task, new IImportMessage[] { successImportMessage }, _userId, false, false, true);
                }
                catch (Exception x)
                {
                    _logger.Warn(x, "Task export failed: {Message}", x.Message);
                    var errorResult = new BatchResult(internalTask.Id, 500, x.Message, referencesForBatch);
                    ItemResultsHelper.ProcessResults(_configuration, _dbAccess, _userStatistics,
                            new BatchResult[] { errorResult }, MessageType.Task, _userId);
                }
                if (internalTask.Children != null && internalTask.Children.Count > 0)
                {
                    processTasksRecursive(internalTask.Children);
                }
            }
        }

        /// <summary>
        /// Uploads the iCalendar content to the File reference first. It then uploads the task as
        /// indented JSON, through ExcludeContentContractResolver, to the Json reference. Errors are
        /// logged with the task id and rethrown unchanged for processTasksRecursive to report.
        /// </summary>
        private void exportTask(InternalTask task)
        {
            try
            {
                _logger.Debug("ItemId: {ItemId}", task.Id);

                var dataReference = BuildContentReferences(true, task.Id, StorageObjectType.Tasks);

                var iCalProcessor = new ICalProcessor();
                var iCalTask = iCalProcessor.CreateICalTask(task);

                // When no iCal task is produced, nothing is uploaded and an exception is thrown,
                // so the caller reports a failure.
                if (iCalTask != null)
                {
                    _storageService.UploadObject(dataReference.File, iCalTask, true);

                    using (var jsonStream = _storageService.GenerateJsonMetaDataStream(task, Newtonsoft.Json.Formatting.Indented, new ExcludeContentContractResolver()))
                    {
                        _storageService.UploadObject(dataReference.Json, jsonStream, false, null);
                    }
                }
                else
                {
                    throw new InvalidOperationException("Unable to create the ics content for task: " + task.Id);
                }
            }
            catch (Exception x)
            {
                _logger.Error(x, "exportTask(): ItemId: {ItemId}", task.Id);
                throw;
            }
        }
    }
}
