using System;

namespace mireza.Common
{
    /// <summary>
    /// Utility functions for manipulating dates and times.
    /// </summary>
    public static class DateTimeUtility
    {
        /// <summary>
        /// Converts the date as a string in UTC assuming it to local time and returns the local date timestamp.
        /// </summary>
        /// <param name="dateString"></param>
        /// <returns></returns>
        public static string ParseUtcDateToLocal(string dateString)
        {
            // Null, empty and whitespace input all yield an empty string.
            if(string.IsNullOrWhiteSpace(dateString))
            {
                return string.Empty;
            }

            DateTime current;

            // Parsing follows the current culture, and a string that will not parse is handed back
            // unchanged.
            if(DateTime.TryParse(dateString, out current))
            {
                return ParseUtcDateToLocal(current);
            }

            return dateString;
        }

        public static string ParseUtcDateToLocal(DateTime dateTime)
        {
            // A value of unspecified kind is treated as UTC by ToLocalTime, while one already of
            // local kind stays as it is; the output uses the current culture's default format.
            return dateTime.ToLocalTime().ToString();
        }

        /// <summary>
        /// Returns a date-time string suitable for sending to Google from a .NET DateTime instance.
        /// </summary>
        /// <param name="dateTime">The date and time</param>
        /// <returns>A string in the format yyyy-MM-ddTHH:mm:ss.fffK, formatted with the invariant culture.</returns>
        public static string GetRFC3339String(DateTime dateTime)
        {
            // A date of unspecified kind is converted to UTC; local and UTC dates are kept as they are.
            if (dateTime.Kind == DateTimeKind.Unspecified)
            {
                // ToUniversalTime treats an unspecified value as local time, so the K specifier
                // then writes "Z".
                dateTime = dateTime.ToUniversalTime();
            }
            return dateTime.ToString("yyyy-MM-dd'T'HH:mm:ss.fffK", System.Globalization.DateTimeFormatInfo.InvariantInfo);

        }

        /// <summary>
        /// Gets the date that represents January 1st 1970 at 00:00 UTC.
        /// </summary>
        public static DateTime EpochTime => new DateTime(1970, 1, 1);

        /// <summary>
        /// Gets the date that represents 30th December 1899 at 00:00 UTC. 
        /// We use this date for GroupwiseNoDueDate.
        /// </summary>
        public static DateTime GroupWiseNoDueDateTime => new DateTime(1899, 12, 30);

        /// <summary>
        /// A tick is 100 ns, so 10,000 ticks make 1 ms; for example 1970-01-01 00:00:01 gives
        /// 10,000,000 ticks and 1000 ms. The Kind is ignored, and times before the epoch give
        /// negative values.
        /// </summary>
        public static long MillisecondsSinceEpoch(DateTime time)
        {
            // Number of 100 nanosecond ticks since epoch is recorded.
            // Divide this by 10,000 to get the ticks in ms
            return (time.Ticks - EpochTime.Ticks) / 10000;
        }

        /// <summary>
        /// The result has unspecified kind; an epochMs value large enough to overflow long when
        /// multiplied by 10,000 gives a wrong span.
        /// </summary>
        public static DateTime FromEpochMilliseconds(long epochMs)
        {
            return EpochTime.Add(new TimeSpan(epochMs * 10000));
        }

        public static DateTime ConvertTimeBySystem(DateTime time, string timeZoneName)
        {
            try
            {
                // An unknown or corrupt zone id falls back to UTC instead of throwing, so the
                // caller cannot tell the conversion failed.
                return TimeZoneInfo.ConvertTimeBySystemTimeZoneId(time, timeZoneName);
            }
            catch (TimeZoneNotFoundException)
            {
                return time.ToUniversalTime();
            }
            catch (InvalidTimeZoneException)
            {
                return time.ToUniversalTime();
            }
        }

        public static DateTime ConvertTimeBySystem(DateTime time, string sourceZone, string destinationZone)
        {
            try
            {
                // Both zone ids go through the same fallback, so a bad source or bad destination
                // alike yields the time in UTC.
                return TimeZoneInfo.ConvertTimeBySystemTimeZoneId(time, sourceZone, destinationZone);
            }
            catch (TimeZoneNotFoundException)
            {
                return time.ToUniversalTime();
            }
            catch (InvalidTimeZoneException)
            {
                return time.ToUniversalTime();
            }
        }
    }
}
