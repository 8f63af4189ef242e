/*
 * Collects per-user task counts from many threads and adds them up on request. Append and the
 * user-level TrackError look up or create a UserTaskStats by the user's ItemKey, so entries with
 * the same key share counters. OverallStats then sums all entries plus a separate general error
 * count.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using mireza.Migration.Core.EnvironmentScan.MailScan.Stats; // for LongStat
using MelveVia.Grpc.Common.Models; // for ItemToScan

namespace mireza.Migration.Core.EnvironmentScan.MailScan.Tasks
{
    public class TaskStatsAggregator : ITaskStatsAggregator
    {
        private readonly LongStat generalErrors = new LongStat();
        private readonly ConcurrentDictionary<Guid, UserTaskStats> userStats = new ConcurrentDictionary<Guid, UserTaskStats>();

        public TaskStatsAggregator()
        {
        }

        public void Append(ItemToScan user, IEnumerable<TaskScanItem> items)
        {
            // A null sequence returns before any entry is created, so the user gets no stats
            // entry.
            if (items == null)
            {
                return;
            }

            // A new UserTaskStats is built on every call and thrown away when the key already
            // exists.
            UserTaskStats stats = UserStats.GetOrAdd(user.ItemKey, new UserTaskStats(user));
            foreach (TaskScanItem item in items)
            {
                stats.TotalTasks.Increment();
                stats.Complete.IncrementIf(() => item.IsComplete);
                stats.Recurring.IncrementIf(() => item.IsRecurring);
                stats.WithAttachments.IncrementIf(() => item.HasAttachments);
            }
        }

        public void TrackError(string errorMessage)
        {
            // The error is only counted, and its message is not kept.
            generalErrors.Increment();
        }

        public void TrackError(ItemToScan user, string errorMessage, bool userLevelError)
        {
            UserTaskStats stats = UserStats.GetOrAdd(user.ItemKey, new UserTaskStats(user));
            stats.Errors.Add(errorMessage);
        }

        public TaskStats OverallStats
        {
            get
            {
                // Each sum walks the dictionary on its own, so appends running at the same time
                // can leave the totals out of step with each other. Example: 2 general errors plus
                // users with 1 and 3 messages give TotalErrors 6.
                return new TaskStats
                {
                    TotalTasks = UserStats.Values.Sum(s => s.TotalTasks.Value),
                    TotalComplete = UserStats.Values.Sum(s => s.Complete.Value),
                    TotalRecurring = UserStats.Values.Sum(s => s.Recurring.Value),
                    TotalWithAttachment = UserStats.Values.Sum(s => s.WithAttachments.Value),
                    TotalErrors = generalErrors.Value + UserStats.Values.Sum(s => s.Errors.Count)
                };
            }
        }

        public ConcurrentDictionary<Guid, UserTaskStats> UserStats => userStats;
    }
}
