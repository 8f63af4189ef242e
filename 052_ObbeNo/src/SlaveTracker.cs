/*
 * Keeps a snapshot list of known slave services, refreshed from the balancer in a background loop.
 * Each refresh merges the balancer's active slaves into a copy of the current list. It marks
 * vanished slaves as stopped, appends machines seen for the first time, publishes the copy and
 * raises the refreshed event. RefreshAsync runs until StopRefreshing is called, and readers use
 * GetSlaves.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using NLog;
using PoweredBy.Common.Extensions;
using PoweredBy.Common.Models;
using PoweredBy.Domain;
using PoweredBy.MasterService;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

internal sealed class SlaveTracker
{
    private readonly IMigrationBalancer _balancer;

    private bool _enabled;

    /// <summary>
    /// Holds every machine name ever appended and is never cleared, so a machine that returns after
    /// vanishing is updated in its old slot instead of being appended again.
    /// </summary>
    private readonly HashSet<string> _completedTasks = new();

    private static readonly Logger logger = LogManager.GetLogger("WebApi");
    /// <summary>
    /// Volatile so a reader on another thread sees the newest list. Each refresh publishes a new
    /// list instead of editing the published one.
    /// </summary>
    private volatile List<ActiveSecondaryServiceData> _slaves;

    public SlaveTracker(IMigrationBalancer balancer)
    {
        _balancer = balancer;

        SetSlaves(new List<ActiveSecondaryServiceData>());
    }

    public static class RefreshTimings
    {
        public static int longIntervalMs = 60_000;
        /// <summary>
        /// Delays are in milliseconds, and the refresh loop waits retryDelayMs between passes.
        /// </summary>
        public static int retryDelayMs = 15_000;
    }

    public List<ActiveSecondaryServiceData> GetSlaves() => _slaves;

    private void SetSlaves(List<ActiveSecondaryServiceData> slaves)
    {
        _slaves = slaves;
    }

    private EventHandler _updated;

    public void AddRefreshedHandler(EventHandler e)
    {
        EventHandler handler = _updated;

        EventHandler original;
        do
        {
            original = handler;
            EventHandler combined = (EventHandler)Delegate.Combine(original, e);
            // Retries until the field still holds the snapshot the new delegate was built from, so
            // concurrent subscriptions are not lost.
            handler = System.Threading.Interlocked.CompareExchange(ref _updated, combined, original);
        } while (handler != original);
    }

    public void RemoveRefreshedHandler(EventHandler e)
    {
        EventHandler handler = _updated;

        EventHandler original;
        do
        {
            original = handler;
            EventHandler remaining = (EventHandler)Delegate.Remove(original, e);
            handler = System.Threading.Interlocked.CompareExchange(ref _updated, remaining, original);
        } while (handler != original);
    }

    public async Task RefreshAsync()
    {
        _enabled = true;
        // Yields so the caller gets the task back before the first balancer call runs.
        await Task.Yield();

        // Stopping takes effect at the next check, so up to one delay can pass after
        // StopRefreshing.
        while (_enabled)
        {
            try
            {
                UpdateSlaves();
            }
            catch (Exception ex)
            {
                // Errors are logged and the loop keeps going, so a failed pass leaves the
                // published list unchanged.
                logger.Error(ex, "Failed to update slaves");
            }

            await Task.Delay(RefreshTimings.retryDelayMs);
        }
    }

    public void StopRefreshing()
    {
        _enabled = false;
    }

    protected void OnRefreshed() => EventsExtensions.Raise(new EventArgs(), this, ref _updated);

    private void UpdateSlaves()
    {
        List<ActiveSecondaryServiceData> slaves = _balancer.GetActiveSlaves();
        SetSlaveFlag(slaves);
    }

    private void SetSlaveFlag(List<ActiveSecondaryServiceData> newSlaves)
    {
        // ToDictionary throws on duplicate machine names, which aborts the refresh before anything
        // is published.
        Dictionary<string, ActiveSecondaryServiceData> upd =
            newSlaves.ToDictionary(x => x.MachineName);

        // Works on a copy so that readers of the published list never see it half updated.
        List<ActiveSecondaryServiceData> slaves = new List<ActiveSecondaryServiceData>(GetSlaves());
        for (int i = 0; i < slaves.Count; i++)
        {
            var slave = slaves[i];
            if (!upd.ContainsKey(slave.MachineName))
            {
                // Vanished slaves stay in the list flagged as stopped. This changes the object
                // that the current snapshot also holds.
                slave.Status = SecondaryServiceStatus.Stopped;
                continue;
            }

            // A still-active slave is replaced by the balancer's fresh object at the same
            // position, so list order stays stable.
            slaves[i] = upd[slave.MachineName];
        }

        foreach (ActiveSecondaryServiceData slave in newSlaves)
        {
            // Example: with list [A, B] and balancer result [B, C], A is marked Stopped, B is
            // replaced and C is appended, giving [A, B, C].
            if (!_completedTasks.Contains(slave.MachineName))
            {
                slaves.Add(slave);
                _completedTasks.Add(slave.MachineName);
            }
        }

        // Publishes before raising the event so that handlers calling GetSlaves see the new list.
        SetSlaves(slaves);
        OnRefreshed();
    }
}
