/*
 * Collects calendar scan results per user and folds them into totals. Append and the user-specific
 * TrackError find or create a UserCalendarStats under the item's key in a concurrent dictionary,
 * then update it. The TrackError overload without a user only bumps a shared counter. OverallStats
 * sums everything again on each read.
 */
using MelveVia.Grpc.Common.Models;
using System;
using System.Collections.Concurrent;
using System.Linq;
using mireza.Migration.Core.EnvironmentScan.MailScan.Stats;

namespace mireza.Migration.Core.EnvironmentScan.MailScan.Calendar
{
    public class CalendarStatsAggregator:ICalendarStatsAggregator
    {

        /// <summary>
        /// Errors not tied to a user. Only the count is kept and the message is dropped.
        /// </summary>
        private readonly LongStat _errors = new LongStat();

        private readonly ConcurrentDictionary<Guid, UserCalendarStats> _userStats =
            new ConcurrentDictionary<Guid, UserCalendarStats>();
        
        public CalendarStatsAggregator()
        {
        }

        public void Append(ItemToScan user, System.Collections.Generic.IEnumerable<CalendarScanItem> items)
        {
            // A null batch returns before any user entry is made. An empty batch still creates an
            // entry with zero counts.
            if (items == null) return;

            // The new UserCalendarStats argument is built on every call but is discarded if the
            // key already exists. As a result, batches for one user add up: 3 items and then 2
            // items give TotalItems 5.
            var userStats = UserStats.GetOrAdd(user.ItemKey, new UserCalendarStats(user));

            foreach (var item in items)
            {
                userStats.TotalItems.Increment();
                userStats.Historical.IncrementIf(() => item.IsHistoric);
                // Oldest and newest are both measured by StartTime, so EndTime has no effect on
                // the range.
                userStats.OldestItem.ReplaceIfEarlier(item.StartTime);
                userStats.NewestItem.ReplaceIfLater(item.StartTime);
            }
        }
        
        public void TrackError(string errorMessage)
        {
            _errors.Increment();
        }

        public void TrackError(ItemToScan user, string errorMessage)
        {
            UserStats.GetOrAdd(user.ItemKey, new UserCalendarStats(user)).Errors.Add(errorMessage);
        }
        /// <summary>
        /// The sums are recomputed on each read. For example, user A has 10 items, 4 of them
        /// historic, and 1 error message, user B has 5 items, and there are 2 errors without a
        /// user. The result is TotalItems 15, TotalHistoric 4, TotalErrors 3.
        /// </summary>
        public CalendarStats OverallStats
        {
            get
            {

                var overallStats = new CalendarStats
                {
                    TotalItems = UserStats.Values.Sum(i => i.TotalItems.Value),
                    TotalHistoric = UserStats.Values.Sum(i => i.Historical.Value),
                    TotalErrors = _errors.Value + UserStats.Values.Sum(i => i.Errors.Count)
                };

                return overallStats;
            }
        }

        /// <summary>
        /// Returns the live dictionary, not a copy, so callers see and can change entries directly.
        /// </summary>
        public ConcurrentDictionary<Guid, UserCalendarStats> UserStats => _userStats;
        
    }
}
