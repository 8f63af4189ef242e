/*
 * Splits a duration given in milliseconds into day, hour, minute and second parts. The formatted
 * text is not computed here and is left for callers to set.
 */
using System;

namespace PoweredBy.Web.Models.DomainStatistics
{
    public class MigrationTotalDuration
    {
        private string _totalDurationFormatted;
        private int _days;
        private int _hours;
        private int _minutes;
        private int _seconds;

        public MigrationTotalDuration()
        {

        }

        public MigrationTotalDuration(long duration)
        {
            // For example, 90061000 ms gives 1 day, 1 hour, 1 minute and 1 second. Leftover
            // milliseconds are dropped, days are not capped, and a negative input gives negative
            // parts.
            TimeSpan time = TimeSpan.FromMilliseconds(duration);

            Days = time.Days;
            Hours = time.Hours;
            Minutes = time.Minutes;
            Seconds = time.Seconds;
        }

        public string TotalDurationFormatted { get => _totalDurationFormatted; set => _totalDurationFormatted = value; }
        public int Days { get => _days; set => _days = value; }
        public int Hours { get => _hours; set => _hours = value; }
        public int Minutes { get => _minutes; set => _minutes = value; }
        public int Seconds { get => _seconds; set => _seconds = value; }
    }
}
