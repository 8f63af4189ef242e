/*
 * One calendar entry read during a scan. CalendarStatsAggregator counts it, tallies IsHistoric,
 * and tracks the oldest and newest entries by StartTime.
 */
using System;

namespace mireza.Migration.Core.EnvironmentScan.MailScan.Calendar
{
    public class CalendarScanItem
    {
        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public bool IsOccurrence { get; set; }

        public bool IsHistoric { get; set; }

        public bool IsRecurring { get; set; }

        public bool IsMeeting { get; set; }

        public bool IsPrivate { get; set; }
    }
}
