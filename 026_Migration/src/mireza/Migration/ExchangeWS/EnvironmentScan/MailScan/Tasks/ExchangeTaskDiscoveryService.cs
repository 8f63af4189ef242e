using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan.MailScan;
using mireza.Migration.Core.EnvironmentScan.MailScan.Tasks;
using mireza.Migration.ExchangeWS.EnvironmentScan.MailScan.Folders;
using mireza.Migration.ExchangeWS.ServiceResolver;
using MelveVia.Grpc.Common.Models;
using Independentsoft.Exchange;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Task = Independentsoft.Exchange.Task;
using Importance = Independentsoft.Exchange.Importance;

namespace mireza.Migration.ExchangeWS.EnvironmentScan.MailScan.Tasks
{
    /// <summary>
    /// Exchange-specific implementation of task discovery service for discovering tasks from Exchange mailboxes
    /// </summary>
    public class ExchangeTaskDiscoveryService : ScanServiceBase, ITaskDiscoveryService
    {
        private static readonly Logger LOG = LogManager.GetLogger("ExchangeTaskDiscoveryService");
        private readonly ItemToScan user;
        private readonly Configuration configuration;
        private readonly IAuthenticatedService service;
        private readonly IList<ExchangeScanFolder> _folders;
        private readonly IUserErrorTracker errorTracker;

        /// <summary>
        /// Initializes a new instance of the ExchangeTaskDiscoveryService
        /// </summary>
        /// <param name="user">The user to scan</param>
        /// <param name="configuration">The configuration settings</param>
        /// <param name="service">The authenticated Exchange service</param>
        /// <param name="folders">The folders to scan</param>
        /// <param name="errorTracker">The error tracker</param>
        public ExchangeTaskDiscoveryService(ItemToScan user, Configuration configuration,
                                           IAuthenticatedService service, IList<ExchangeScanFolder> folders, IUserErrorTracker errorTracker)
        {
            this.user = user ?? throw new ArgumentNullException(nameof(user));
            this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            this.service = service ?? throw new ArgumentNullException(nameof(service));
            // Only folders whose Class is Task are kept, so the folder list may be empty even when
            // non-null input was given; a null list throws before the filter runs.
            this._folders = folders?.Where(v => v.Class == ExchangeFolderClass.Task)?.ToList() ?? throw new ArgumentNullException(nameof(folders));
            this.errorTracker = errorTracker ?? throw new ArgumentNullException(nameof(errorTracker));
        }

        /// <summary>
        /// Discovers tasks from Exchange mailbox based on the provided options.
        /// </summary>
        /// <returns>Collection of discovered tasks</returns>
        public IEnumerable<TaskScanItem> Find()
        {
            return this.Find(CancellationToken.None);
        }

        /// <summary>
        /// Discovers tasks from Exchange mailbox based on the provided options.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token to stop the scan process</param>
        /// <returns>Collection of discovered tasks</returns>
        public IEnumerable<TaskScanItem> Find(CancellationToken cancellationToken)
        {
            // Because this method is an iterator, this check and the argument checks below run on
            // the first MoveNext, not when Find is called.
            cancellationToken.ThrowIfCancellationRequested();

            // An empty folder list ends the sequence with no items and no error recorded.
            if (!this._folders.Any())
            {
                LOG.Debug("No task folders found for scanning in user {user}", this.user);
                yield break;
            }

            // Process each folders found in the folder
            foreach (var currentFolder in this._folders)
            {
                cancellationToken.ThrowIfCancellationRequested();

                bool allItemsEnumerated = false;
                // A fresh view per folder restarts paging at offset zero; reusing one would carry
                // the last offset into the next folder.
                IndexedPageView ipw = new IndexedPageView()
                {
                    MaxEntriesReturned = 200
                };

                // continue calls until IncludesLastItemInRange is true
                do
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    FindItemResponse findItemResponse;
                    try
                    {
                        LOG.Debug("ExchangeTaskDiscoveryService: using page view --> MaxEntriesReturned:{MaxEntriesReturned} Folder: {Folder}", ipw.MaxEntriesReturned, currentFolder.Name);
                        FolderId folderId = new FolderId(currentFolder.Id);
                        // Each call fetches at most 200 items starting at ipw.Offset, filtered by
                        // the configured task restriction.
                        findItemResponse = this.service.FindItem(folderId, TaskPropertyPath.AllPropertyPaths, this.configuration.ToTaskRestriction(), ipw);
                        LOG.Debug("ExchangeTaskDiscoveryService: found {ItemCount} items in folder {Folder} with offset {Offset}", findItemResponse.Items.Count, currentFolder.Name, ipw.Offset);
                    }
                    catch (Exception ex)
                    {
                        // A failed call records the error for the user and abandons only this
                        // folder; items already yielded stay yielded and the loop moves on to the
                        // next folder.
                        string message = $"Exchange Service call failed for folder {currentFolder} with offset {ipw.Offset} .";
                        LOG.Error(ex, message);
                        this.errorTracker.TrackError(this.user, message, true);
                        break;
                    }
                    
                    // Process items in the current batch
                    for (int i = 0; i < findItemResponse.Items.Count; i++)
                    {
                        // Items that are not Exchange tasks convert to null and are skipped, so a
                        // page may yield fewer items than it returned.
                        var taskItem = this.ConvertToTaskScanItem(findItemResponse.Items[i]);
                        if (taskItem != null)
                        {
                            yield return taskItem;
                        }
                    }

                    // An empty page also ends paging, so a server that never sets
                    // IncludesLastItemInRange cannot loop forever on an empty folder.
                    allItemsEnumerated = findItemResponse.IncludesLastItemInRange || findItemResponse.Items.Count == 0;

                    // Update offset for next batch
                    ipw.Offset = findItemResponse.IndexedPagingOffset;
                } while (!allItemsEnumerated);
            }
        }

        /// <summary>
        /// Converts an Exchange Task to a TaskScanItem.
        /// </summary>
        /// <param name="item">The Exchange item that should be a Task</param>
        /// <returns>TaskScanItem or null if conversion fails</returns>
        private TaskScanItem ConvertToTaskScanItem(Item item)
        {
            // Returns null for any item that is not a Task, which Find filters out.
            if (!(item is Task exchangeTask))
                return null;

            return new TaskScanItem()
            {
                Subject = exchangeTask.Subject,
                StartDate = exchangeTask.StartDate,
                DueDate = exchangeTask.DueDate,
                Owner = exchangeTask.Owner,
                HasAttachments = exchangeTask.HasAttachments,
                IsImportant = exchangeTask.Importance == Importance.High,
                IsComplete = exchangeTask.IsComplete,
                IsRecurring = exchangeTask.IsRecurring
            };
        }
    }
}
