using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models; // for ItemToScan

namespace mireza.Migration.Core.EnvironmentScan.MailScan.Calendar
{
    /// <summary>
    /// Collects the calendar statistics of the scanned users (the members CalendarStatsAggregator has).
    /// </summary>
    public interface ICalendarStatsAggregator
    {
        void Append(ItemToScan user, IEnumerable<CalendarScanItem> items);

        void TrackError(string errorMessage);

        void TrackError(ItemToScan user, string errorMessage);

        CalendarStats OverallStats { get; }

        ConcurrentDictionary<Guid, UserCalendarStats> UserStats { get; }
    }
}
