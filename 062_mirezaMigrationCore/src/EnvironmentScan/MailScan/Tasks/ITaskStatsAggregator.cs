using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models; // for ItemToScan

namespace mireza.Migration.Core.EnvironmentScan.MailScan.Tasks
{
    /// <summary>
    /// Collects the task statistics of the scanned users.
    /// </summary>
    public interface ITaskStatsAggregator
    {
        void Append(ItemToScan user, IEnumerable<TaskScanItem> items);

        void TrackError(string errorMessage);

        void TrackError(ItemToScan user, string errorMessage, bool userLevelError);

        ConcurrentDictionary<Guid, UserTaskStats> UserStats { get; }
    }
}
