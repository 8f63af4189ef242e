/*
 * Decides which migration processes record history, keeps for each one a map from item id to an
 * index, and pushes those indexes to Redis. MigrationStarted and MigrationCompleted maintain the
 * list of tracked process ids, and every load, clear and remove call first checks that list.
 * LoadMigrationHistoryToRedisAsync fills the per-process maps, with at most 20 loads running at
 * once. A background loop started by the constructor re-sends every stored index to Redis every 15
 * seconds. Each StateChanged event removes a finished item, and GetState and RestoreState persist
 * the tracked process list as JSON.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models.Events;
using mireza.Common;
using mireza.Migration.Core;
using Newtonsoft.Json;
using NLog;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using StackExchange.Redis;

namespace PoweredBy.MasterService.MigrationHistory;

public partial class MigrationHistoryAllocator : IMigrationHistoryAllocator, IRestorable
{
    #region properties

    private static readonly ILogger Logger = LogManager.GetLogger(nameof(MigrationHistoryAllocator));

    /// <summary>
    /// Taken only by MigrationStarted and MigrationCompleted when they change _processIds; the
    /// Contains checks elsewhere read the list without it. Being static, it is shared by every
    /// instance.
    /// </summary>
    private static readonly object LockerProcessList = new();
    /// <summary>
    /// Guards compound steps on _dicMigrationHistory, such as check-then-add and remove-when-empty,
    /// so a load cannot add an item to a process entry that InternalRemove is dropping at the same
    /// moment.
    /// </summary>
    private static readonly object LockerLocalhHistory = new();

    private readonly IRetryExecuter _retryExecuter;
    /// <summary>
    /// Keyed by process or application name; each value maps item ids to the index last stored for
    /// them.
    /// </summary>
    private readonly ConcurrentDictionary<string, MigrationHistoryState> _dicMigrationHistory = new();
    /// <summary>
    /// Entries are keyed by domain and item id, as built by GetKeyForLocker, and are dropped in
    /// InternalRemove once an item finishes.
    /// </summary>
    private readonly StringLocker _stringLocker;
    private readonly IStorageLocationManager _storageLocationManager;
    private readonly IConnectionFactory _connectionFactory;
    private readonly IProjectRepository _projectRepository;
    private readonly IMigrationItemRepository _migrationItemRepository;

    /// <summary>
    /// Created in Initialize; cancelling it ends the WriteInRedisWithSemaphore loop.
    /// </summary>
    private CancellationTokenSource _cts;
    /// <summary>
    /// Ids of processes whose history is tracked; any id missing here makes load, clear and remove
    /// calls return early. RestoreState replaces the whole list.
    /// </summary>
    private List<string> _processIds = new();
    /// <summary>
    /// Static with 20 slots, so at most 20 loads run at once across all instances.
    /// </summary>
    private static readonly SemaphoreSlim Semaphore = new(20, 20);
    #endregion

    #region constructor

    public MigrationHistoryAllocator(IEventsSubscriber eventsSubscriber, IRetryExecuter retryExecuter,
        IStorageLocationManager storageLocationManager, IConnectionFactory connectionFactory, IProjectRepository projectRepository,
        IMigrationItemRepository migrationItemRepository)
    {
        _storageLocationManager = storageLocationManager ?? throw new ArgumentNullException(nameof(storageLocationManager));
        _connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
        _projectRepository = projectRepository ?? throw new ArgumentNullException(nameof(projectRepository));
        _migrationItemRepository = migrationItemRepository ?? throw new ArgumentNullException(nameof(migrationItemRepository));

        _retryExecuter = retryExecuter ?? throw new ArgumentNullException(nameof(retryExecuter));
        // From here on, every state change of an item removes that item from the tracked history.
        eventsSubscriber.StateChanged += SateChangedHandler;
        _stringLocker = new StringLocker();

        //Task for writing in redis
        Initialize();
    }

    private void Initialize()
    {
        _cts = new CancellationTokenSource();
        Task.Run(WriteInRedisWithSemaphore, _cts.Token);
    }

    private void SateChangedHandler(object? e, StateChangedEventArgs args)
    {
        // The event's MigrationId is used as the process key of _dicMigrationHistory.
        InternalRemove(args.MigrationId, args.ItemId);
    }

    #endregion

    #region public methods

    /// <summary>
    /// Waits for a semaphore slot and then runs the load on the thread pool. Cancellation while
    /// waiting is only traced, and other errors are logged and swallowed, so the returned task
    /// never faults. The semaphoreAcquired flag limits Release to a successful wait, because
    /// releasing a slot that was never taken would push the count above 20 and throw.
    /// </summary>
    public async Task LoadMigrationHistoryToRedisAsync(Configuration configuration, string id, CancellationTokenSource cancelationToken)
    {
        var semaphoreAcquired = false;
        try
        {
            Logger.Trace("Waiting for semaphore with id={id}, currentCount={Semaphore}", id, Semaphore.CurrentCount);
            await Semaphore.WaitAsync(cancelationToken.Token);
            semaphoreAcquired = true;
            
            await Task.Run(() => LoadSingleMigrationHistory(configuration, id, cancelationToken));
        }
        catch (OperationCanceledException)
        {
            Logger.Trace("Task with id={id} cancelled", id);
        }
        catch (Exception e)
        {
            Logger.Error(e);
        }
        finally
        {
            if (semaphoreAcquired)
            {
                Semaphore.Release();
            }
        }
    }

    /// <summary>
    /// Skips processes that are not tracked. LoadHistory runs outside the lock, so a slow load does
    /// not block other ids. Its result is then stored as the index for this id, unless cancellation
    /// was requested, in which case the Redis list for the id is deleted instead of being
    /// registered.
    /// </summary>
    private void LoadSingleMigrationHistory(Configuration configuration, string id, CancellationTokenSource cancelationToken)
    {
        try
        {
            //check if process is generating historu otherwise ignore
            if (!_processIds.Contains(configuration.ApplicationName))
            {
                Logger.Trace("we are ignoring: {processId} because is not generating history", configuration.ApplicationName);
                return;
            }

            var redisSaveCount = LoadHistory(configuration, id, cancelationToken);
            lock (LockerLocalhHistory)
            {
                // Checked inside the lock, so a cancelled load never leaves an entry behind for
                // the background loop to keep re-sending.
                if (cancelationToken.IsCancellationRequested)
                {
                    Logger.Trace("Canceling infinite loop");
                    ClearMigrationHistoryInRedis(configuration, id);
                    return;
                }

                // The state for a process is created lazily on its first item. The following
                // TryGetValue picks up whichever instance is stored.
                if (!_dicMigrationHistory.ContainsKey(configuration.ApplicationName))
                {
                    _dicMigrationHistory.TryAdd(configuration.ApplicationName, new MigrationHistoryState(configuration));
                }

                if (_dicMigrationHistory.TryGetValue(configuration.ApplicationName, out var migrationState))
                {
                    migrationState.Add(id, redisSaveCount);
                }
            }

            Logger.Trace("Leaving while(0) for {id}", id);
        }
        catch (OperationCanceledException)
        {
            Logger.Trace("Loading task cancelled {id}", id);
        }
        catch (Exception e)
        {
            Logger.Error(e, "Error Loading migration history for {id}", id);
        }
    }

    /// <summary>
    /// Reads the item's index before removing it, so the final Redis update carries the last known
    /// value, or -1 if the item was never loaded. When the last item goes, the process entry is
    /// dropped and the background loop stops visiting it. The Redis write and the locker cleanup
    /// run outside the lock.
    /// </summary>
    private void InternalRemove(string processId, string idItem)
    {
        Logger.Trace("Item {idItem} finished", idItem);

        try
        {
            if (!_processIds.Contains(processId))
            {
                Logger.Trace("we are ignoring: {processId} because is not generating history", processId);
                return;
            }

            MigrationHistoryState migrationHistoryState;
            var index = -1;

            lock (LockerLocalhHistory)
            {
                if (_dicMigrationHistory.TryGetValue(processId, out migrationHistoryState))
                {
                    index = migrationHistoryState.GetIndex(idItem);
                    migrationHistoryState.Remove(idItem);
                    if (migrationHistoryState.Count() == 0)
                    {
                        Logger.Trace("SC. Removing process {processId} from cache, because It has finalized", processId);
                        _dicMigrationHistory.TryRemove(processId, out migrationHistoryState);
                    }
                }
            }

            // Non-null only when the process had an entry; this also covers the case where that
            // entry was just removed for being empty.
            if (migrationHistoryState != null)
            {
                UpdateRedisMigrationItemIndex(migrationHistoryState.Configuration, idItem, index, true);
                _stringLocker.TryRemove(GetKeyForLocker(migrationHistoryState.Configuration.ImportDomain, idItem));
            }
        }
        catch (Exception e)
        {
            Logger.Error(e, "Error updating migration history index");
        }
    }

    /// <summary>
    /// Runs until _cts is cancelled. Each pass pushes all indexes and then waits 15 seconds, and
    /// errors are logged so a single failure does not end the loop.
    /// </summary>
    private void WriteInRedisWithSemaphore()
    {
        while (!_cts.IsCancellationRequested)
        {
            try
            {
                ProcessMigrationHistory();
            }
            catch (Exception e)
            {
                Logger.Error(e, "Error Processing migration history");
            }

            try
            {
                // Blocks this pool thread during the delay.
                Task.Delay(TimeSpan.FromSeconds(15), _cts.Token).Wait();
            }
            catch (OperationCanceledException)
            {
                Logger.Trace("Loop WriteInRedis cancelled");
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        Logger.Trace("End WriteInRedis");
    }

    /// <summary>
    /// Copies the keys under the lock, then handles the processes one after another. Within a
    /// process, up to 20 items are sent in parallel. For example, with process A holding 3 items
    /// and process B holding 50, A's 3 updates run together first, then B's 50 run at most 20 at a
    /// time.
    /// </summary>
    private void ProcessMigrationHistory()
    {
        if (_dicMigrationHistory.Count == 0)
        {
            return;
        }

        try
        {
            Logger.Trace("Starting ProcessMigrationHistory");
            List<string> keys;
            // 1) Tomamos LOCK solo para obtener snapshot de claves
            lock (LockerLocalhHistory)
            {
                keys = _dicMigrationHistory.Select(e => e.Key).ToList();
            }

            // 2) Procesamos cada key usando Parallel.ForEach
            foreach (var key in keys)
            {
                // The process may have been removed by InternalRemove after the keys were copied.
                if (!_dicMigrationHistory.TryGetValue(key, out var migrationHistoryState))
                {
                    continue;
                }

                // Snapshot de items para evitar locks durante el Parallel
                var items = migrationHistoryState.GetItems();

                Parallel.ForEach(
                    items,
                    new ParallelOptions { MaxDegreeOfParallelism = 20 },
                    item =>
                    {
                        UpdateRedisMigrationItemIndex(_connectionFactory.ConnectionString,migrationHistoryState.Configuration.ImportDomain, item.Key, item.Value, true);
                    });
            }
            Logger.Trace("Ending ProcessMigrationHistory");
        }
        catch (Exception e)
        {
            Logger.Error(e, "Error Processing migration history");
        }
    }

    #endregion

    #region helper

    /// <summary>
    /// For example, domain "D" with item "42" gives "D_42".
    /// </summary>
    private string GetKeyForLocker(string domainName, string idItem)
    {
        return domainName + "_" + idItem;
    }

    /// <summary>
    /// Builds 20 bytes for the id, plus 20 more for the hash when the hash is non-empty. With an
    /// empty hash the result is 20 bytes, and with a hash it is 40. If an id or hash converts to
    /// more than 20 bytes, CopyTo throws.
    /// </summary>
    private static byte[] CreateMigrationCacheArray(IMigrationHistory migrationHistory)
    {
        var byteArray = new byte[20 + (migrationHistory.Hash.Length > 0 ? 20 : 0)];

        StringUtil.StringToByteArray(migrationHistory.Id).CopyTo(byteArray, 0);
        if (migrationHistory.Hash.Length > 0)
        {
            StringUtil.StringToByteArray(migrationHistory.Hash).CopyTo(byteArray, 20);
        }
        return byteArray;
    }

    /// <summary>
    /// Filters rows on ImportDomain equal to domainName. Rows are read lazily as the result is
    /// enumerated, and OfType keeps only IMigrationHistory instances.
    /// </summary>
    private static IEnumerable<IMigrationHistory> GetItems<T>(Configuration configuration, string domainName) where T : IMigrationHistory, new()
    {
        var dicParams = new Dictionary<string, object> { { "ImportDomain", domainName } };
        return DbAccessFactory.CreateNonCached(configuration, typeof(T), domainName, true).GetObjectsDeferred<T>(dicParams)
            .OfType<IMigrationHistory>();
    }

    #endregion

    /// <summary>
    /// Deletes the Redis history list for this id in the configuration's import domain, and only
    /// for tracked processes.
    /// </summary>
    public void ClearMigrationHistoryInRedis(Configuration configuration, string id)
    {
        //check if process is generating historu otherwise ignore
        if (!_processIds.Contains(configuration.ApplicationName))
        {
            Logger.Trace("we are ignoring: {processId} because is not generating history", configuration.ApplicationName);
            return;
        }

        var redis = RedisConnectionHelper.GetCachedConnection(configuration, id, null).GetDatabase();
        ClearMigrationHistoryListFromRedis(configuration.ImportDomain, id, redis);
    }

    /// <summary>
    /// With no domain, exports every item of the project. With a domain, exports only the listed
    /// items, and a null or empty list does nothing.
    /// </summary>
    public void ExportMigrationHistoryFromRedisToSqlite(Guid? projectId, string importDomain = null, List<string> idItems = null)
    {
        var stopwatch = new Stopwatch();
        stopwatch.Start();
        Logger.Trace("ExportMigrationHistoryFromRedisToSqlite");

        if (string.IsNullOrEmpty(importDomain))
        {
            // export all the items that hasnt been exported in the selected project
            ExportAllMigrationHistoryFromRedis(projectId);
        }
        else
        {
            if (idItems != null && idItems.Count > 0)
            {
                //export selected items for selected migration
                ExportSelectedMigrationHistoryFromRedis(importDomain, idItems);
            }
        }

        stopwatch.Stop();
        Logger.Trace("ExportMigrationHistoryFromRedisToSqlite for {importDomain} in {0}ms", importDomain, stopwatch.ElapsedMilliseconds);
    }

    /// <summary>
    /// Sends each listed item with index -1, then flags the project as storing history in SQLite if
    /// it is not flagged already.
    /// </summary>
    private void ExportSelectedMigrationHistoryFromRedis(string domainName, List<string> idItems)
    {
        Parallel.ForEach(
            idItems,
            new ParallelOptions { MaxDegreeOfParallelism = 20 },
            item =>
            {
                UpdateRedisMigrationItemIndex(_connectionFactory.ConnectionString,domainName, item, -1, true);
            });

        var project = _projectRepository.GetProjectByDomainName(domainName);
        if (project != null && !project.StoreHistoryInSqlite)
        {
            project.StoreHistoryInSqlite = true;
            _projectRepository.Update(project);
        }
    }

    /// <summary>
    /// A null projectId becomes Guid.Empty. The work runs only for a found project that is not yet
    /// flagged, and the flag is set even when it has no items, so a repeated call does nothing.
    /// </summary>
    private void ExportAllMigrationHistoryFromRedis(Guid? projectId)
    {
        var project = _projectRepository.GetById(projectId.GetValueOrDefault());

        if (project != null && !project.StoreHistoryInSqlite)
        {
            Logger.Trace("Starting ExportMigrationHistoryFromRedisToSqlite for {domain}", project.Domain);
            var items = _migrationItemRepository.GetIdItemsByProjectId(project.Id);

            if (items.Count > 0)
            {
                Parallel.ForEach(items, new ParallelOptions { MaxDegreeOfParallelism = 20 },
                    item => { UpdateRedisMigrationItemIndex(_connectionFactory.ConnectionString,project.Domain, item, -1, true); });
            }

            project.StoreHistoryInSqlite = true;
            _projectRepository.Update(project);
        }
    }

    /// <summary>
    /// The delete is run through _retryExecuter, so it is retried on error. Deleting a key that
    /// does not exist simply returns false.
    /// </summary>
    private void ClearMigrationHistoryListFromRedis(string domainName, string id, IDatabase redis)
    {
        Logger.Trace("Write list in redis {id}", id);

        _retryExecuter.Execute(() =>
        {
            var key = MigrationHistoryHelper.GetKey(domainName, id);
            return redis.KeyDelete(key);
        },
        "Error Writing Redis");
    }

    /// <summary>
    /// Tracks migrationId when the project is unknown or stores history in SQLite. The repository
    /// lookup runs inside the lock, duplicate ids are not added again, and errors are logged, never
    /// thrown.
    /// </summary>
    public void MigrationStarted(string domainName, string migrationId)
    {
        try
        {
            lock (LockerProcessList)
            {
                var project = _projectRepository.GetProjectByDomainName(domainName);
                if ((project == null || project.StoreHistoryInSqlite) && !_processIds.Contains(migrationId))
                {
                    _processIds.Add(migrationId);
                }
            }
        }
        catch (Exception e)
        {
            Logger.Error(e, "Error Processing migration history");
        }
    }

    public void MigrationCompleted(string migrationId)
    {
        lock (LockerProcessList)
        {
            // Removes the id in any letter case, including several copies that differ only in
            // case. The Contains checks elsewhere are case-sensitive.
            _processIds.RemoveAll(e => string.Compare(e, migrationId, StringComparison.CurrentCultureIgnoreCase) == 0);
        }
    }

    public string GetState()
    {
        // For example, tracking "a" and "b" serializes to ["a","b"], which RestoreState reads back
        // into a new list.
        return JsonConvert.SerializeObject(_processIds);
    }

    public void RestoreState(string state)
    {
        _processIds = JsonConvert.DeserializeObject<List<string>>(state);
    }
}
