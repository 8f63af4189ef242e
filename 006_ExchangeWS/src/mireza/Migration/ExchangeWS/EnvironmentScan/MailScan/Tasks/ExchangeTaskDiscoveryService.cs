/*
 * Finds the task items in one user's Exchange mailbox and maps each one to a TaskScanItem for the
 * environment scan. The constructor keeps only the folders whose class is Task. Find then reads
 * each of those folders in pages of up to 200 items through the shared Service, filtered by the
 * configuration's task restriction. It yields results lazily, one for each returned item that is
 * really a Task. A failed page request is logged and reported to the error tracker, and the scan
 * moves on to the next folder.
 */
using MelveVia.Grpc.Common.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan;
using mireza.Migration.Core.EnvironmentScan.MailScan;
using mireza.Migration.Core.EnvironmentScan.MailScan.Tasks;
using mireza.Migration.ExchangeWS.EnvironmentScan.MailScan.Folders;
using Independentsoft.Exchange;
using item = Independentsoft.Exchange.Item;
using Task = Independentsoft.Exchange.Task;


namespace mireza.Migration.ExchangeWS.EnvironmentScan.MailScan.Tasks
{
    public class ExchangeTaskDiscoveryService : DiscoveryServiceBase, ITaskDiscoveryService
    {
        private static readonly NLog.Logger log = NLog.LogManager.GetLogger("mireza.Migration.ExchangeWS");
        readonly ItemToScan _user;
        readonly Configuration _configuration;
        readonly Service _service;
        readonly IList<ExchangeScanFolder> _folders;
        readonly IUserErrorTracker _errorTracker;

        public ExchangeTaskDiscoveryService(ItemToScan user, Configuration configuration, Service service, IList<ExchangeScanFolder> folders, IUserErrorTracker errorTracker)
        {
            _user = user ?? throw new ArgumentNullException(nameof(user));
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _service = service ?? throw new ArgumentNullException(nameof(service));
            // The filter runs before the null check, so a list with no task folders is accepted
            // and Find yields nothing, while a null list still throws.
            _folders = folders?.Where(d => d.Class == ExchangeFolderClass.Task).ToList() ??
                       throw new ArgumentNullException(nameof(folders));
            _errorTracker = errorTracker ?? throw new ArgumentNullException(nameof(errorTracker));
        }

        public IEnumerable<TaskScanItem> Find()
        {
            return Find(CancellationToken.None);
        }

        /// <summary>
        /// Because this is an iterator, none of its code runs until the caller starts enumerating,
        /// including the first cancellation check. A later cancellation throws
        /// OperationCanceledException in the middle of enumeration.
        /// </summary>
        public IEnumerable<TaskScanItem> Find(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (_folders.Any() == false)
            {
                log.Debug($"User {_user} has no task folders to scan");
                
                yield break;
            }

            foreach (ExchangeScanFolder? folder in _folders)
            {
                cancellationToken.ThrowIfCancellationRequested();

                var lastPage = false;
                // A new view is made for each folder, so paging restarts at offset zero in every
                // folder.
                var view = new IndexedPageView { MaxEntriesReturned = 200 };

                while (!lastPage)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    
                    FolderId f;
                    FindItemResponse? response;
                    try
                    {
                        log.Debug($"Getting page with max {view.MaxEntriesReturned} items from {folder.Name}");

                        f = new(folder.Id);
                        response =
                            _service.FindItem(f, TaskPropertyPath.AllPropertyPaths, _configuration.ToTaskRestriction(),
                                              view);

                        log.Debug($"Got {response.Items.Count} items from {folder.Name}; at offset {view.Offset}");
                    }
                    catch (Exception e)
                    {
                        var msg = $"Failed while retrieving page from {folder} at offset {view.Offset}";
                        log.Error(e, msg);
                        _errorTracker.TrackError(_user, msg);
                        
                        // This break leaves only the page loop. The rest of this folder is
                        // skipped, later folders are still scanned, and items already yielded stay
                        // with the caller.
                        break;
                    }

                    for (var i = 0; i < response.Items.Count; i++)
                    {
                        TaskScanItem? result = Process(response.Items[i]);

                        if (result == null)
                        {
                            continue;
                        }

                        yield return result;
                    }

                    // An empty page also ends the loop, so paging stops even when
                    // IncludesLastItemInRange is never set.
                    lastPage = response.IncludesLastItemInRange || response.Items.Count == 0;

                    // The next request starts at the offset the server returns, for example 200
                    // after one full page that started at 0.
                    view.Offset = response.IndexedPagingOffset;
                }
            }
        }

        TaskScanItem? Process(item d)
        {
            // Items in the folder that are not Task instances give null, and Find skips them.
            if (d is not Task task)
            {
                return null;
            }

            return new TaskScanItem
                   {
                       Subject = task.Subject,
                       StartDate = task.StartDate,
                       DueDate = task.DueDate,
                       Owner = task.Owner,
                       HasAttachments = task.HasAttachments,
                       IsImportant = task.Importance == Importance.High,
                       IsComplete = task.IsComplete,
                       IsRecurring = task.IsRecurring
                   };
        }
    }
}
