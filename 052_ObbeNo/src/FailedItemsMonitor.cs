/*
 * Finds migration items that no slave service confirms as running. LoadUsers fills a set for each
 * task id with the user ids whose statistics are marked in progress. Start opens a window of four
 * heartbeat intervals, and during it ReleaseItems strikes off every item that a slave service
 * reports as still running. When the window closes, the sets that remain are handed to the
 * failed-items subscribers. LoadUsers has to run before the window closes for its users to be
 * checked.
 */
#region

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using MelveVia.Grpc.Common.Models;
using mireza.Common;
using mireza.Migration.Core;

using Microsoft.Extensions.Options;

using NLog;

using PoweredBy.Common.Extensions;
using PoweredBy.MasterService;
using PoweredBy.MasterService.Models;
using PoweredBy.MigrationInterface.Grpc;

#endregion

/// <summary>
/// Tracks the running migration items of each task and, after a heartbeat timeout,
/// reports the items that no slave service still processes as failed.
/// </summary>
internal sealed class FailedItemsMonitor
{
    #region Private Fields

    /// <summary>
    /// Maps each task id to the user ids not yet confirmed. The collections are concurrent because
    /// LoadUsers, ReleaseItems and the delayed report can run on different threads.
    /// </summary>
    private readonly ConcurrentDictionary<string, ConcurrentHashSet<string>>
        _userMigrationItemsByJob;

    /// <summary>
    /// True only between Start and the delayed report, and ReleaseItems ignores heartbeats outside
    /// that window. It is read and written through Volatile so the pool thread running the report
    /// and the heartbeat threads see each other's writes.
    /// </summary>
    private bool _reschedulingStopped;

    private readonly IOptions<ServiceConfig> _serviceConfig;

    /// <summary>
    /// The subscriber list is changed only through the compare-exchange loops below, so concurrent
    /// add and remove calls do not lose each other's updates.
    /// </summary>
    private EventHandler<FailedItemsEventArgs> _failedItems;

    #endregion Private Fields

    public FailedItemsMonitor(IOptions<ServiceConfig> serviceConfig)
    {
        ThrowIf.Argument.IsNull(serviceConfig);

        _userMigrationItemsByJob =
            new ConcurrentDictionary<string, ConcurrentHashSet<string>>();

        _serviceConfig = serviceConfig;

        _reschedulingStopped = false;
    }

    #region Public Methods

    public void AddFailedItemsHandler(EventHandler<FailedItemsEventArgs> e)
    {
        EventHandler<FailedItemsEventArgs> handler = _failedItems;

        EventHandler<FailedItemsEventArgs> original;
        do
        {
            original = handler;
            // Combines with the snapshot and publishes only if the field still holds that
            // snapshot. Otherwise CompareExchange returns the newer value and the loop retries
            // with it.
            var combined = (EventHandler<FailedItemsEventArgs>)Delegate.Combine(original, e);
            handler = Interlocked.CompareExchange(ref _failedItems, combined, original);
        } while (handler != original);
    }

    public void RemoveFailedItemsHandler(EventHandler<FailedItemsEventArgs> e)
    {
        EventHandler<FailedItemsEventArgs> handler = _failedItems;

        EventHandler<FailedItemsEventArgs> original;
        do
        {
            original = handler;
            // Removing a handler that was never added leaves the list unchanged, and removing the
            // last one leaves the field null.
            var remaining = (EventHandler<FailedItemsEventArgs>)Delegate.Remove(original, e);
            handler = Interlocked.CompareExchange(ref _failedItems, remaining, original);
        } while (handler != original);
    }

    public void Start()
    {
        // The window opens first, so heartbeats that arrive during the delay are counted.
        Volatile.Write(ref _reschedulingStopped, true);

        // The report runs as a continuation after four heartbeat intervals. Start returns at once.
        Task.Delay(4 * _serviceConfig.Value.Heartbeat)
            .ContinueWith(_ => ReportFailedItems());
    }

    /// <summary>
    /// Loads the users of a task whose migration is running
    /// </summary>
    /// <param name="taskId"></param>
    /// <param name="configuration"></param>
    public void LoadUsers(string taskId, mireza.Migration.Core.Configuration configuration)
    {
        // Queries the UserStatistics store for rows whose MigrationState equals the InProgress
        // name. Every such user id becomes an item that needs confirming.
        var userStats = DbAccessFactory.Create(
                    configuration,
                    typeof(UserStatistics),
                    "UserStatistics",
                    true,
                    true,
                    false).GetObjects<UserStatistics>(
                new Dictionary<string, object>
                {
                    { "MigrationState", MigrationState.InProgress.ToString() }
                },
                null,
                false,
                -1);

        ConcurrentHashSet<string> items = new ConcurrentHashSet<string>();

        foreach (var user in userStats)
        {
            items.Add(user.UserId);
        }

        // Replaces any set loaded earlier for the same task id instead of merging with it.
        _userMigrationItemsByJob[taskId] = items;
    }

    /// <summary>
    /// Removes the items still processed by the slave service
    /// </summary>
    /// <param name="taskId"></param>
    public void ReleaseItems(SlaveService taskId)
    {
        // Outside the window heartbeats change nothing, so items are not struck off before Start
        // or after the report.
        if (!Volatile.Read(ref _reschedulingStopped))
        {
            return;
        }

        // Each State entry maps a task id to the items the slave runs for it. Task ids that were
        // never loaded are skipped.
        foreach (var pair in taskId.State)
        {
            if (!_userMigrationItemsByJob.TryGetValue(pair.Key,
                    out var allItems))
            {
                continue;
            }

            foreach (var item in pair.Value)
            {
                // An item reported by any slave is no longer a failure candidate for that task.
                allItems.Remove(item.Id);
            }
        }
    }

    #endregion Public Methods

    #region Protected Methods

    protected void OnFailedItems(FailedItemsEventArgs e)
    {
        EventsExtensions.Raise(e, this, ref _failedItems);
    }

    #endregion Protected Methods

    #region Private Methods

    private void ReportFailedItems()
    {
        // Closes the window first, so heartbeats reaching the check after this point no longer
        // remove items.
        Volatile.Write(ref _reschedulingStopped, false);
        // Every item not released during the window is reported as failed, grouped by task id.
        OnFailedItems(new FailedItemsEventArgs(_userMigrationItemsByJob));
    }

    #endregion Private Methods
}
