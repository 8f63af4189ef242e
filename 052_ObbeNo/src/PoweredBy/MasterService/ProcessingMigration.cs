/*
 * Hands out the items of one migration run one at a time, in a fixed order: failed items queued
 * for another attempt, then items queued for restart, then fresh items in configured order with
 * priority users first. Fresh items are tracked by an index into an ordered id array, and that
 * index is guarded by a lock. Retries and restarts sit in concurrent collections that callers
 * refill through TryPutFailedMigrationItemInQueue and RestartMigration. GetState serializes the
 * two queues and the stop reason, and RestoreState rebuilds them and recomputes the fresh-item
 * position from successful user statistics.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models;
using mireza.Migration.Core;
using PoweredBy.Domain.ConfigurationManagment;
using System.Linq;
using MelveVia.Grpc.Common.Models.Enums;
using Microsoft.Extensions.Options;
using PoweredBy.Common.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.MigrationInterface.Grpc;

namespace PoweredBy.MasterService;
public class ProcessingMigration
{
    /// <summary>
    /// Index of the last fresh item handed out from _userIds, where -1 means none yet; advanced
    /// only under _lockAllocateMigrationItem during allocation, and set directly by RestoreState.
    /// </summary>
    int _nextUserIndex;
    private readonly IOptions<ServiceConfig> _serviceConfig;
    /// <summary>
    /// Failed items waiting for another attempt, keyed by item id, so an id sits here at most once;
    /// TryAdd ignores a second add of the same id.
    /// </summary>
    private ConcurrentDictionary<string, MigrationItemState> _failedUsersQueue;
    private ConcurrentQueue<MigrationItemState> _restartMigrationQueue;
    /// <summary>
    /// Every distinct item of the run by id; RestartMigration and TryPutFailedMigrationItemInQueue
    /// queue these same instances, so attempt counts and restart flags set on them are seen through
    /// both.
    /// </summary>
    private readonly Dictionary<string, MigrationItemState> _itemsById;
    private readonly IConfigurationHelper _configurationHelper;
    /// <summary>
    /// Item ids in allocation order, priority users first; each fresh item is taken by advancing
    /// _nextUserIndex through this array.
    /// </summary>
    private string[] _userIds;
    private readonly object _lockAllocateMigrationItem = new();

    /// <summary>
    /// Stays DateTime.MinValue until the first item is handed out, then is updated on each
    /// allocation.
    /// </summary>
    public DateTime LatestAllocateMigrationItemTime { get; private set; }

    public DateTime StartTime { get; set; }
    public DateTime LatestActivityTime { get; set; }

    /// <summary>
    /// Counted from StartTime, which GetNextMigrationItemId resets until the first fresh item is
    /// claimed.
    /// </summary>
    public TimeSpan TotalElapsedTimeMigration => DateTime.UtcNow - this.StartTime;

    public Configuration Configuration { get; private set; }

    public StopReason StopReason { get; private set; }

    public StartMigrationData MigrationData { get; private set; }
    public bool Restored { get; set; }

    public bool IsWaitingToComplete { get; set; }

    /// <summary>
    /// Items still waiting to be handed out: the fresh users not yet allocated plus the queued
    /// retries and restarts.
    /// </summary>
    public int CountQueuedMigrationItems =>
        Math.Max(0, _itemsById.Count - (_nextUserIndex + 1)) + _failedUsersQueue.Count + _restartMigrationQueue.Count;

    private static readonly NLog.Logger _logger = NLog.LogManager.GetLogger("ProcessingMigration2");

    public ProcessingMigration(
        IConfigurationHelper configurationHelper,
        IOptions<ServiceConfig> serviceConfig
        )
    {
        _serviceConfig = serviceConfig ?? throw new ArgumentNullException(nameof(serviceConfig));
        _configurationHelper = configurationHelper ?? throw new ArgumentNullException(nameof(configurationHelper));

        _nextUserIndex = -1;
        _failedUsersQueue = new ConcurrentDictionary<string, MigrationItemState>();
        _restartMigrationQueue = new ConcurrentQueue<MigrationItemState>();
        _itemsById = new Dictionary<string, MigrationItemState>();

        this.StartTime = DateTime.UtcNow;
        this.LatestActivityTime = DateTime.UtcNow;
        LatestAllocateMigrationItemTime = DateTime.MinValue;
    }

    public ProcessingMigration(StartMigrationData migrationData,
            IConfigurationHelper configurationHelper,
            IOptions<ServiceConfig> serviceConfig
        ) : this(
            configurationHelper,
            serviceConfig
        )
    {


        this.MigrationData = migrationData;

        this.Configuration = _configurationHelper.PrepareConfigurationToMigrate(this.MigrationData, false, false);
        InitUserIds(Configuration.UserConfigurations);

    }

    private void InitUserIds(IEnumerable<UserConfiguration> e)
    {
        // Sorting by !IsPriority puts priority users first because false orders before true;
        // OrderBy is stable, so users keep their given order within each group.
        var userConfigurations = 
            e.OrderBy(x => !x.IsPriority).ToList();

        var count = userConfigurations.Count;
        _userIds = new string[count];
        int arrIndex = 0;
        foreach (var userConfiguration in userConfigurations)
        {
            MigrationItemState item = new MigrationItemState(userConfiguration.ImportName);
            // When multiple sources are allowed, a repeated import name is skipped; otherwise Add
            // below throws ArgumentException for a duplicate id.
            if (Configuration.IsMultipleSourceAllowed)
            {
                if (_itemsById.ContainsKey(item.Id))
                {
                    continue;
                }
            }
            _itemsById.Add(item.Id, item);
            _userIds[arrIndex++] = item.Id;
        }

        // Shrinks the id array to the items actually added. Example: 5 configurations with 2
        // repeated names leave arrIndex 3, so the array becomes length 3.
        if (arrIndex < count)
        {
            Array.Resize(ref _userIds, arrIndex);
        }

    }

    /// <summary>
    /// Only records the reason and sets the waiting flag; RestartMigration or a successful
    /// TryPutFailedMigrationItemInQueue clears the flag again.
    /// </summary>
    public void Stop(StopReason stopReason)
    {
        StopReason = stopReason;
        IsWaitingToComplete = true;
    }

    /// <summary>
    /// Serves queued retries and restarts first, and only then claims the next fresh id by
    /// advancing _nextUserIndex under the lock, so concurrent callers get distinct fresh indexes;
    /// returns null when nothing is left.
    /// </summary>
    public NextItemToMigrate GetNextMigrationItemId()
    {
        this.LatestActivityTime = DateTime.UtcNow;
        var nextItemToMigrate = GetNextMigartionItemId_private_GlobalMutex();
        if (nextItemToMigrate != null)
        {
            _logger.Debug("MigrationProcessId: {0} - ItemId {1}", nextItemToMigrate.MigrationProcessId, nextItemToMigrate.Id);
            LatestAllocateMigrationItemTime = DateTime.UtcNow;
            return nextItemToMigrate;
        }

        // Until the first fresh item is claimed, each call resets StartTime, so elapsed time
        // counts from the first allocation rather than from construction.
        if (_nextUserIndex == -1)
        {
            this.StartTime = DateTime.UtcNow;
        }

        int userIndex;
        lock (_lockAllocateMigrationItem)
        {
            //no next user found
            if (_itemsById.Count <= _nextUserIndex + 1)
            {
                // Reached once every fresh id has been claimed. Example: with 3 items and
                // _nextUserIndex 2, 3 <= 3, so null is returned and the index stays at 2.
                return null;
            }

            _nextUserIndex++;
            userIndex = _nextUserIndex;
        }

        // userIndex was claimed by this caller alone inside the lock, so it can be used after
        // leaving it.
        var currentUserId = _userIds[userIndex];
        var user = _itemsById[currentUserId];
        LatestAllocateMigrationItemTime = DateTime.UtcNow;
        return new NextItemToMigrate
        {
            Id = user.Id,
            MigrationProcessId = MigrationData.ApplicationName,
            RestartRequired = false,
            RetryFailedItemsMode = MigrationData.RetryFailedItems
        };
    }

    /// <summary>
    /// Stores the trace, parallel-mode and retry flags on the item so the allocation path can copy
    /// them into a result with RestartRequired set. The id must be in _itemsById, because the
    /// indexer throws KeyNotFoundException otherwise.
    /// </summary>
    public void RestartMigration(string id, bool enableTrace = false, ParallelMigrationType parallelMigrationType = ParallelMigrationType.None, bool retryFailedItemsMode = false)
    {
        _logger.Debug("{id}", id);
        var nextItem = _itemsById[id];
        if (nextItem != null)
        {
            nextItem.EnableTrace = enableTrace;
            nextItem.ParallelMigrationType = parallelMigrationType;
            nextItem.RetryFailedItemsMode = retryFailedItemsMode;

            _restartMigrationQueue.Enqueue(nextItem);
            IsWaitingToComplete = false;
        }
    }

    /// <summary>
    /// Returns false and queues the item while its failure count is below
    /// ReRunFailedMigrationItemAttempt, and returns true without queuing once the limit is reached.
    /// Example: with a limit of 3, counts 0, 1 and 2 queue the item, and count 3 returns true with
    /// attemptNumber 4. The count rises only when the item is taken back out.
    /// </summary>
    public bool TryPutFailedMigrationItemInQueue(string id, ref int attemptNumber)
    {
        var failedItem = _itemsById[id];
        var queueWasFull = true;
        attemptNumber = failedItem.FailedAttempts + 1;
        if (failedItem.FailedAttempts < _serviceConfig.Value.ReRunFailedMigrationItemAttempt)
        {
            queueWasFull = false;
            _failedUsersQueue.TryAdd(
                failedItem.Id,
                failedItem
            );
            IsWaitingToComplete = false;
        }

        return queueWasFull;
    }

    public string GetState()
    {
        // Only the two queues, the stop reason and the application name are saved; the position
        // among fresh items is rebuilt on restore.
        var reRunFailedQueue = _failedUsersQueue.Select(e => e.Value).ToList();
        var reStartMigrationQueue = _restartMigrationQueue.ToList();
        return Newtonsoft.Json.JsonConvert.SerializeObject(
                new ProcessingState(
                    this.MigrationData.ApplicationName,
                    reRunFailedQueue,
                    reStartMigrationQueue,
                    this.StopReason
                )
            );
    }

    /// <summary>
    /// Refills both queues from the saved items, reloads the migration data by the saved id, and
    /// prepares the configuration and id order again. It then sets the fresh-item position from the
    /// number of Success statistics. Restored queue entries are new deserialized objects, separate
    /// from those built by InitUserIds.
    /// </summary>
    public void RestoreState(string state, IMigrationProcessInternalRepository repository)
    {
        var stateModel = Newtonsoft.Json.JsonConvert.DeserializeObject<ProcessingState>(state);
        _failedUsersQueue = new ConcurrentDictionary<string, MigrationItemState>();
        foreach (var userToReprocess in stateModel.ReRunFailedQueue)
        { 
            _failedUsersQueue.TryAdd(userToReprocess.Id, userToReprocess);
        }

        _restartMigrationQueue = new ConcurrentQueue<MigrationItemState>();
        foreach (var userToRestart in stateModel.RestartMigationQueue)
        { 
            _restartMigrationQueue.Enqueue(userToRestart);
        }

        this.StopReason = stateModel.StopReason;
        var migrationProcessInDb = repository.Get(stateModel.Id);
        var migrationData = migrationProcessInDb.MigrationData;
        this.MigrationData = ConfigurationPreprocessor.TransformOut(migrationData, stateModel.Id);
        this.Configuration = _configurationHelper.PrepareConfigurationToMigrate(this.MigrationData, false, false);

        InitUserIds(Configuration.UserConfigurations);

        string stateFileName = nameof(UserStatistics);
        var dbAccess = DbAccessFactory.Create(
                                this.Configuration,
                                typeof(UserStatistics),
                                stateFileName,
                                true
                                );

        // Counts users whose statistics state is Success, read through a data access built from
        // the restored configuration.
        List<UserStatistics> foundStatistics = dbAccess.GetObjects<UserStatistics>(new Dictionary<string, object>()
        {
            { nameof(UserStatistics.State), MigrationState.Success.ToString() }
        });

        // Assumes completed users are the first ones handed out, from index 0. Example: 10 users
        // with 3 complete gives index 2, so the next fresh user is index 3.
        this._nextUserIndex = foundStatistics.Count - 1;
        _logger.Debug("{_nextUserIndex}", _nextUserIndex);
    }

    public bool HasItemsQueuedForMigration()
    {
        return GetQueuedItemsforMigration() > 0;
    }

    /// <summary>
    /// Sums both queues and the fresh ids not yet claimed. Example: 10 ids with _nextUserIndex 2
    /// leave 7 fresh ones, plus any queued entries.
    /// </summary>
    private int GetQueuedItemsforMigration()
    {
        int itemsMigrating = 0;
        itemsMigrating += _failedUsersQueue.Count;
        itemsMigrating += _restartMigrationQueue.Count;
        lock (_lockAllocateMigrationItem)
        {
            itemsMigrating += _userIds.Length - _nextUserIndex - 1;
        }

        return itemsMigrating;
    }

    /// <summary>
    /// Runs without the allocation lock. Enumerating the ConcurrentDictionary tolerates concurrent
    /// changes, and TryRemove lets only one caller take each entry; on a false result the loop
    /// moves to the next entry. The failure count is raised when a retry is handed out.
    /// </summary>
    private NextItemToMigrate GetNextMigartionItemId_private_GlobalMutex()
    {
        //re-run first 
        foreach (var userToReprocess in _failedUsersQueue)
        {
            if (_failedUsersQueue.TryRemove(userToReprocess.Key, out var user))
            {
                user.IncrementFailedAttempts();
                return new NextItemToMigrate
                {
                    MigrationProcessId = MigrationData.ApplicationName,
                    Id = user.Id,
                    RetryFailedItemsMode = MigrationData.RetryFailedItems
                };
            }
        }
        if (_restartMigrationQueue.TryDequeue(out var userToRestart))
        {
            return new NextItemToMigrate
            {
                MigrationProcessId = MigrationData.ApplicationName,
                Id = userToRestart.Id,
                RestartRequired = true,
                EnableTrace = userToRestart.EnableTrace,
                ParallelMigrationType = userToRestart.ParallelMigrationType,
                RetryFailedItemsMode = userToRestart.RetryFailedItemsMode
            };
        }

        return null;
    }

    /// <summary>
    /// Only Id and the private failure counter are serialized; the restart flags are JsonIgnore and
    /// return to defaults after a restore.
    /// </summary>
    internal sealed class MigrationItemState
    {

        [Newtonsoft.Json.JsonProperty]
        private int _migrationFailedAttempt;

        /// <summary>
        /// Identifier of item
        /// </summary>
        public string Id { get; private set; }

        [Newtonsoft.Json.JsonIgnore]
        public int FailedAttempts => _migrationFailedAttempt;

        [Newtonsoft.Json.JsonIgnore]
        public bool EnableTrace { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public ParallelMigrationType ParallelMigrationType { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public bool RetryFailedItemsMode { get; set; }
        public MigrationItemState(string id)
        {
            Id = id;
        }
        public void IncrementFailedAttempts()
        {
            // Interlocked keeps the increment atomic when several callers update the same item.
            Interlocked.Increment(ref _migrationFailedAttempt);
        }
    }

    /// <summary>
    /// The JsonConstructor parameter names match the property names, so deserialization passes the
    /// saved values through it.
    /// </summary>
    private struct ProcessingState
    {
        [Newtonsoft.Json.JsonConstructor]
        public ProcessingState(string id, List<MigrationItemState> reRunFailedQueue, List<MigrationItemState> restartMigationQueue,
            StopReason stopReason)
        {
            ReRunFailedQueue = reRunFailedQueue;
            RestartMigationQueue = restartMigationQueue;
            StopReason = stopReason;
            Id = id;
        }

        public string Id { get; set; }

        public List<MigrationItemState> ReRunFailedQueue { get; set; }
        public List<MigrationItemState> RestartMigationQueue { get; set; }

        public StopReason StopReason { get; set; }
    }
}
