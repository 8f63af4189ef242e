/*
 * Tracks the lifecycle state of every migration in one static dictionary keyed by migration id,
 * shared by all instances. An entry is created only by SetAsPreparingDate; the other SetAs methods
 * and setters act only on an existing entry and do nothing for an unknown id. Each SetAs
 * transition takes the write lock, stamps LastDatetimeActivityUtc, publishes the new state through
 * the events publisher and logs it. SetAsRunning also persists the start time, and SetAsError also
 * fires a migration-failed event. Readers get the Clone result of one entry or a map of running
 * states, and GetState/RestoreState export and replace the whole dictionary as JSON.
 */
using PoweredBy.MasterService.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using Newtonsoft.Json;
using NLog;
using PoweredBy.Common.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.MasterService.Events;
using PoweredBy.MigrationService.Common.Utils;

namespace PoweredBy.MasterService;

/// <summary>
/// Implements IRestorable so that the state of all migrations can be saved to a string and restored
/// from it.
/// </summary>
public class OverallMigrationsState : IOverallMigrationsState, IRestorable
{
    private readonly IEventsPublisher eventsPublisher;
    private readonly IMasterEventsManager masterEventsManager;
    private readonly IMigrationProcessInternalRepository migrationProcessInternalRepository;

    /// <summary>
    /// All three dependencies are required; a null argument throws ArgumentNullException.
    /// </summary>
    public OverallMigrationsState(IEventsPublisher eventsPublisher, IMasterEventsManager masterEventsManager,
                                  IMigrationProcessInternalRepository migrationProcessInternalRepository)
    {
        this.eventsPublisher = eventsPublisher ?? throw new ArgumentNullException(nameof(eventsPublisher));
        this.masterEventsManager = masterEventsManager ?? throw new ArgumentNullException(nameof(masterEventsManager));
        this.migrationProcessInternalRepository = migrationProcessInternalRepository ??
                                                  throw new ArgumentNullException(
                                                      nameof(migrationProcessInternalRepository));
    }

    /// <summary>
    /// Static, so every instance reads and writes the same map; it is not readonly because
    /// RestoreState swaps it for a deserialized one.
    /// </summary>
    private static ConcurrentDictionary<string, StartMigrationState> migrations =
        new ConcurrentDictionary<string, StartMigrationState>();

    /// <summary>
    /// One static reader-writer lock for all instances; the SetAs methods and setters enter it
    /// through WriteLocker, so changes to different migrations are serialized against each other
    /// too.
    /// </summary>
    private static readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();

    /// <summary>
    /// States that GetRunningMigrations counts as running; Completed, Failed and Stopped entries,
    /// for example, are left out.
    /// </summary>
    private static readonly List<MigrationProcessState> runningStates = new List<MigrationProcessState>
    {
        MigrationProcessState.Queueing,
        MigrationProcessState.Running,
        MigrationProcessState.PreparingData,
        MigrationProcessState.Stopping
    };

    private static readonly Logger logger = LogManager.GetLogger("Migration");

    public MigrationProcessState GetState(string migrationId)
    {
        // An unknown id yields Uninitialized through GetStateInfo's fallback.
        return GetStateInfo(migrationId).State;
    }

    public Task<MigrationStateInfo> GetStateInfoAsync(string migrationId)
    {
        return Task.FromResult(GetStateInfo(migrationId));
    }

    /// <summary>
    /// Never returns null: a known id yields its entry's Clone result cast to MigrationStateInfo,
    /// and an unknown id yields a new info whose State is Uninitialized and whose other fields keep
    /// their defaults.
    /// </summary>
    public MigrationStateInfo GetStateInfo(string migrationId)
    {
        if (migrations.TryGetValue(migrationId, out var result))
        {
            return (MigrationStateInfo)result.Clone();
        }

        return new MigrationStateInfo()
        {
            State = MigrationProcessState.Uninitialized,
        };
    }

    public Dictionary<string, MigrationProcessState> GetRunningMigrations()
    {
        // Reads without taking the lock and returns a new dictionary from id to state; for
        // example, a Stopping migration is included and a Completed one is not.
        return migrations.Where(e => runningStates.Contains(e.Value.State))
            .ToDictionary(e => e.Key, e => e.Value.State);
    }

    public void SetStartMigrationData(StartMigrationData migrationData)
    {
    }

    public void SetAsQueueing(string migrationId)
    {
        // Holds the shared write lock until the method returns and the WriteLocker is disposed.
        using var writer = new WriteLocker(_lock);

        // An unknown id is ignored: no event is published and nothing is logged.
        if (migrations.TryGetValue(migrationId, out var migration))
        {
            migration.State = MigrationProcessState.Queueing;
            migration.LastDatetimeActivityUtc = DateTime.UtcNow;
            eventsPublisher.PublishOverallStateChanged(migrationId, migration.State);
            logger.Info("{0}: {1}", migrationId, migration.State.ToString());
        }
    }

    /// <summary>
    /// Starts a migration's record from scratch: any entry with the same id is replaced, so its
    /// Source, Destination, times, message, customer and configuration values are dropped.
    /// </summary>
    public void SetAsPreparingDate(string migrationId)
    {
        using var writer = new WriteLocker(_lock);
        var migration = new StartMigrationState
        {
            State = MigrationProcessState.PreparingData,
            LastDatetimeActivityUtc = DateTime.UtcNow
        };

        // Removing first lets TryAdd succeed, and the write lock keeps the setters in this class
        // from running between the two calls.
        migrations.TryRemove(migrationId, out _);
        migrations.TryAdd(migrationId, migration);
        eventsPublisher.PublishOverallStateChanged(migrationId, migration.State);
        logger.Info("{0}: {1}", migrationId, migration.State.ToString());
    }

    /// <summary>
    /// Needs an entry created earlier by SetAsPreparingDate; it records the source, the destination
    /// and the start time supplied by the caller.
    /// </summary>
    public void SetAsRunning(string migrationId, string source, string destination, DateTime startTime)
    {
        using var writer = new WriteLocker(_lock);

        if (migrations.TryGetValue(migrationId, out var migration))
        {
            migration.State = MigrationProcessState.Running;
            migration.LastDatetimeActivityUtc = DateTime.UtcNow;
            migration.Source = source;
            migration.Destination = destination;
            migration.StartTime = startTime;
            // Runs before the event is published and inside the lock; if the repository throws,
            // the in-memory state has already changed, but no event is published and nothing is
            // logged.
            migrationProcessInternalRepository.UpdateMigrationStartDate(migrationId, migration.StartTime);
            eventsPublisher.PublishOverallStateChanged(migrationId, migration.State);
            logger.Info("{0}: {1}", migrationId, migration.State.ToString());
        }
    }

    /// <summary>
    /// Marks the migration Failed, stamps both activity and completion times with UtcNow, and keeps
    /// the message and the stop reason, which is StopReasonNone unless the caller gives one.
    /// </summary>
    public void SetAsError(string migrationId, string errorMessage,
                           StopReason stopReason = StopReason.StopReasonNone)
    {
        using var writer = new WriteLocker(_lock);

        if (migrations.TryGetValue(migrationId, out var migration))
        {
            migration.State = MigrationProcessState.Failed;
            migration.LastDatetimeActivityUtc = DateTime.UtcNow;
            migration.CompletedTime = DateTime.UtcNow;
            migration.Message = errorMessage;
            migration.StopReason = stopReason;
            eventsPublisher.PublishOverallStateChanged(migrationId, migration.State);
            logger.Info("{0}: {1}", migrationId, migration.State.ToString());
            // Called after the state event while the write lock is still held.
            masterEventsManager.MigrationFailedFire(new MigrationFailedEventArgs()
            {
                MigrationId = migrationId,
                ErrorMessage = errorMessage
            });
        }
    }

    public void SetAsStopping(string migrationId)
    {
        using var writer = new WriteLocker(_lock);

        if (migrations.TryGetValue(migrationId, out var migration))
        {
            migration.State = MigrationProcessState.Stopping;
            migration.LastDatetimeActivityUtc = DateTime.UtcNow;
            eventsPublisher.PublishOverallStateChanged(migrationId, migration.State);
            logger.Info("{0}: {1}", migrationId, migration.State.ToString());
        }
    }

    /// <summary>
    /// Always records StopReasonManuallyStopped, unlike SetAsError, which takes its reason from the
    /// caller.
    /// </summary>
    public void SetAsStopped(string migrationId)
    {
        using var writer = new WriteLocker(_lock);

        if (migrations.TryGetValue(migrationId, out var migration))
        {
            migration.State = MigrationProcessState.Stopped;
            migration.LastDatetimeActivityUtc = DateTime.UtcNow;
            migration.CompletedTime = DateTime.UtcNow;
            migration.StopReason = StopReason.StopReasonManuallyStopped;
            eventsPublisher.PublishOverallStateChanged(migrationId, migration.State);
            logger.Info("{0}: {1}", migrationId, migration.State.ToString());
        }
    }

    /// <summary>
    /// Sets CompletedTime but leaves StopReason and Message as they were.
    /// </summary>
    public void SetAsCompleted(string migrationId)
    {
        using var writer = new WriteLocker(_lock);

        if (migrations.TryGetValue(migrationId, out var migration))
        {
            migration.State = MigrationProcessState.Completed;
            migration.LastDatetimeActivityUtc = DateTime.UtcNow;
            migration.CompletedTime = DateTime.UtcNow;
            eventsPublisher.PublishOverallStateChanged(migrationId, migration.State);
            logger.Info("{0}: {1}", migrationId, migration.State.ToString());
        }
    }

    /// <summary>
    /// This setter and the ones after it change one field under the lock; they neither publish an
    /// event nor update LastDatetimeActivityUtc.
    /// </summary>
    public void SetInProgressNotification(string migrationId, long notificationId)
    {
        using var writer = new WriteLocker(_lock);

        if (migrations.TryGetValue(migrationId, out var migration))
        {
            migration.InProgressNotificationId = notificationId;
        }
    }

    public void SetConfigurationName(string migrationId, string configurationId)
    {
        using var writer = new WriteLocker(_lock);
        if (migrations.TryGetValue(migrationId, out var migration))
        {
            migration.ConfigurationName = configurationId;
        }
    }

    public void SetCustomerId(string migrationId, Guid customerId)
    {
        using var writer = new WriteLocker(_lock);
        if (migrations.TryGetValue(migrationId, out var migration))
        {
            migration.CustomerId = customerId;
        }
    }

    /// <summary>
    /// Exports the current state to a string
    /// </summary>
    public string GetState()
    {
        // Serializes the whole dictionary, keyed by migration id, with Json.NET; RestoreState
        // accepts this string back.
        return JsonConvert.SerializeObject(migrations);
    }

    /// <summary>
    /// Restore the internal state from the specified the previously saved string
    /// </summary>
    public void RestoreState(string state)
    {
        // Replaces the shared dictionary for every instance rather than merging into it, so
        // entries that are absent from the string are lost.
        migrations = JsonConvert.DeserializeObject<ConcurrentDictionary<string, StartMigrationState>>(state);
    }

    /// <summary>
    /// Clear migration statuses that are older than 30 days
    /// </summary>
    private void ClearOldEntries()
    {
        using var writer = new WriteLocker(_lock);

        var failedKeys = migrations
            .Where(e => (DateTime.UtcNow - e.Value.LastDatetimeActivityUtc).TotalDays > 30)
            .Select(e => e.Key)
            .ToList();
        foreach (var key in failedKeys)
        {
            migrations.TryRemove(key, out _);
        }
    }

    /// <summary>
    /// Set is migration in throttling state.
    /// </summary>
    public void SetThrottlingState(string migrationId, bool isThrottling)
    {
        using var writer = new WriteLocker(_lock);

        if (migrations.TryGetValue(migrationId, out var migration))
        {
            migration.IsThrottling = isThrottling;
        }
    }
}
