// Stand-in for DDay.iCal: date-times with a time zone and the VTIMEZONE observances that give
// their offset from UTC.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace DDay.iCal
{
    /// <summary>An offset from UTC such as +0530 or -0800.</summary>
    public class UTCOffset
    {
        public UTCOffset(TimeSpan offset)
        {
            Offset = offset;
        }

        public TimeSpan Offset { get; }

        public bool Positive => Offset >= TimeSpan.Zero;

        public int Hours => Math.Abs(Offset.Hours);

        public int Minutes => Math.Abs(Offset.Minutes);

        public static UTCOffset Parse(string text)
        {
            text = (text ?? string.Empty).Trim();
            if (text.Length < 5) throw new FormatException("Bad UTC offset: " + text);
            int sign = text[0] == '-' ? -1 : 1;
            int hours = int.Parse(text.Substring(1, 2), CultureInfo.InvariantCulture);
            int minutes = int.Parse(text.Substring(3, 2), CultureInfo.InvariantCulture);
            return new UTCOffset(TimeSpan.FromMinutes(sign * (hours * 60 + minutes)));
        }

        public override string ToString() => (Positive ? "+" : "-") + Hours.ToString("00") + Minutes.ToString("00");
    }

    /// <summary>One STANDARD or DAYLIGHT part of a VTIMEZONE.</summary>
    public class iCalTimeZoneInfo
    {
        public bool IsDaylight { get; set; }

        public string TimeZoneName { get; set; }

        public UTCOffset OffsetFrom { get; set; }

        public UTCOffset OffsetTo { get; set; }

        public DateTime Start { get; set; }

        public string RecurrenceRule { get; set; }

        /// <summary>The latest onset of this observance at or before the given local time, if any.</summary>
        internal DateTime? LatestOnset(DateTime local)
        {
            if (string.IsNullOrEmpty(RecurrenceRule))
            {
                return Start <= local ? Start : (DateTime?)null;
            }

            var parts = RecurrenceRule.Split(';').Select(p => p.Split('=')).Where(p => p.Length == 2)
                .ToDictionary(p => p[0].Trim().ToUpperInvariant(), p => p[1].Trim().ToUpperInvariant());
            if (!parts.TryGetValue("BYMONTH", out var monthText) || !int.TryParse(monthText, out var month))
            {
                return Start <= local ? Start : (DateTime?)null;
            }

            parts.TryGetValue("BYDAY", out var byDay);
            for (int year = local.Year; year >= Math.Max(Start.Year, local.Year - 1); year--)
            {
                var onset = OnsetIn(year, month, byDay) + Start.TimeOfDay;
                if (onset <= local && onset >= Start) return onset;
            }
            return null;
        }

        private static DateTime OnsetIn(int year, int month, string byDay)
        {
            if (string.IsNullOrEmpty(byDay) || byDay.Length < 2)
            {
                return new DateTime(year, month, 1);
            }

            var dayCode = byDay.Substring(byDay.Length - 2);
            var nthText = byDay.Substring(0, byDay.Length - 2);
            int nth = string.IsNullOrEmpty(nthText) ? 1 : int.Parse(nthText, CultureInfo.InvariantCulture);
            var codes = new[] { "SU", "MO", "TU", "WE", "TH", "FR", "SA" };
            var dayOfWeek = (DayOfWeek)Array.IndexOf(codes, dayCode);

            if (nth > 0)
            {
                var first = new DateTime(year, month, 1);
                var shift = ((int)dayOfWeek - (int)first.DayOfWeek + 7) % 7;
                return first.AddDays(shift + 7 * (nth - 1));
            }

            var last = new DateTime(year, month, DateTime.DaysInMonth(year, month));
            var back = ((int)last.DayOfWeek - (int)dayOfWeek + 7) % 7;
            return last.AddDays(-back - 7 * (-nth - 1));
        }
    }

    /// <summary>The observance in effect at a given time.</summary>
    public struct TimeZoneObservance
    {
        public TimeZoneObservance(iCalTimeZoneInfo info)
        {
            TimeZoneInfo = info;
        }

        public iCalTimeZoneInfo TimeZoneInfo { get; }
    }

    public class iCalTimeZone : ICalendarObject
    {
        public string TZID { get; set; }

        public string Location { get; set; }

        public IList<iCalTimeZoneInfo> TimeZoneInfos { get; } = new List<iCalTimeZoneInfo>();

        /// <summary>The observance with the most recent onset at or before the local time.</summary>
        public TimeZoneObservance? GetTimeZoneObservance(DateTime local)
        {
            var best = TimeZoneInfos
                .Select(i => new { Info = i, Onset = i.LatestOnset(local) })
                .Where(x => x.Onset.HasValue)
                .OrderByDescending(x => x.Onset.Value)
                .FirstOrDefault();
            return best == null ? (TimeZoneObservance?)null : new TimeZoneObservance(best.Info);
        }
    }

    /// <summary>A date-time, floating, in UTC, or local to a TZID.</summary>
    public class iCalDateTime
    {
        public iCalDateTime(DateTime value)
        {
            Value = value;
            IsUniversalTime = value.Kind == DateTimeKind.Utc;
        }

        public iCalDateTime(DateTime value, string tzid) : this(value)
        {
            TZID = string.IsNullOrEmpty(tzid) ? null : tzid;
            if (TZID != null) IsUniversalTime = false;
        }

        public DateTime Value { get; set; }

        public string TZID { get; set; }

        public bool IsUniversalTime { get; set; }

        public bool HasTime { get; set; } = true;

        /// <summary>The calendar whose VTIMEZONE definitions resolve TZID.</summary>
        public object AssociatedObject { get; set; }

        public TimeZoneObservance? TimeZoneObservance
        {
            get
            {
                if (TZID == null) return null;
                var zone = (AssociatedObject as IICalendar)?.TimeZones
                    .FirstOrDefault(z => string.Equals(z.TZID, TZID, StringComparison.OrdinalIgnoreCase));
                return zone?.GetTimeZoneObservance(Value);
            }
        }

        /// <summary>The time in UTC: a known observance gives the offset; otherwise the value is taken
        /// as already in UTC (universal) or as local time of this machine (floating).</summary>
        public DateTime UTC
        {
            get
            {
                if (IsUniversalTime) return DateTime.SpecifyKind(Value, DateTimeKind.Utc);
                var observance = TimeZoneObservance;
                if (observance?.TimeZoneInfo?.OffsetTo != null)
                {
                    return DateTime.SpecifyKind(Value - observance.Value.TimeZoneInfo.OffsetTo.Offset, DateTimeKind.Utc);
                }
                return DateTime.SpecifyKind(Value, DateTimeKind.Local).ToUniversalTime();
            }
        }
    }
}
