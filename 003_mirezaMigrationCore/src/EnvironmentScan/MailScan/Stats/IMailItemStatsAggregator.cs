/*
 * Aggregates mail item statistics. Append takes one scanned item's discovered items, and the
 * results appear as overall stats and per-user stats keyed by Guid. The inherited TrackError
 * overloads record both general and per-item errors.
 */
using MelveVia.Grpc.Common.Models;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace mireza.Migration.Core.EnvironmentScan.MailScan.Stats
{
    public interface IMailItemStatsAggregator<in TItemType, out TStatsType, TUserStatsType> : IErrorTracker, IUserErrorTracker
    {
        void Append(ItemToScan item, IEnumerable<TItemType> items);
        TStatsType OverallStats { get; }
        ConcurrentDictionary<System.Guid, TUserStatsType> UserStats { get; }
    }
}
