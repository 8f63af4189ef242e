using System;
using System.Globalization;
using TimeZoneConverter;

namespace mireza.Common
{
    /// <summary>
    /// Date time utility
    /// </summary>
    public static class DateTimeUtility
    {
        static NLog.Logger Logger = NLog.LogManager.GetLogger("DateTimeUtility");

        /// <summary>
        /// Returns a given timespan as string without list of fractional digits
        /// </summary>
        public static string ToStringWithoutFractionalDigits(TimeSpan timeSpan)
        {
            string stringPattern;

            // Whole days get a day prefix; for example, 1 day 2 h 3 min 4 s gives "1.02:03:04",
            // and 2 h 3 min 4 s gives "02:03:04". Fractions of a second are dropped in both cases.
            if (timeSpan.Days >= 1)
            {
                stringPattern = @"d\.hh\:mm\:ss";
            }
            else
            {
                stringPattern = @"hh\:mm\:ss";
            }

            return timeSpan.ToString(stringPattern);
        }

        /// <summary>
        /// Converts a string to local date time
        /// if string is in different form than Utc or its empty
        /// returns origin 
        /// </summary>
        /// <param name="dateString"></param>
        /// <returns></returns>
        public static string ParseUtcDateToLocal(string dateString)
        {
            if (string.IsNullOrWhiteSpace(dateString))
            {
                return String.Empty;
            }

            // Parsing uses the current culture. Text that doesn't parse comes back unchanged, not
            // as an error.
            if (DateTime.TryParse(dateString, out var outDate))
            {
                return ParseUtcDateToLocalUsingCulture(outDate);
            }

            return dateString;
        }

        /// <summary>
        /// Converts a DateTime to local date time.
        /// </summary>
        public static string ParseUtcDateToLocal(DateTime dateTime)
        {
            // SpecifyKind only relabels the value as UTC and doesn't shift it, so the input must
            // already hold UTC clock time.
            dateTime = DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);

            return dateTime.ToLocalTime().ToString();
        }

        /// <summary>
        /// Converts a DateTime to local date time based on current culture.
        /// </summary>
        public static string ParseUtcDateToLocalUsingCulture(DateTime dateTime)
        {
            var dfi = CultureInfo.CurrentCulture.DateTimeFormat;

            // Only the short date pattern is used, so the time of day is dropped from the result.
            return dateTime.ToLocalTime().ToString(dfi.ShortDatePattern);
        }

        /// <summary>
        /// Converts a string (which is presumed to be encoded by the ToString for a DateTime) back into a DateTime instance.
        /// </summary>
        public static DateTime ConvertFolderStringToDate(string dateString)
        {
            ThrowIf.Argument.IsEmpty(dateString, "dateString");
            // The format uses hyphens in the time part, so "2020-01-02 03-04-05" parses but
            // "03:04:05" does not.
            return DateTime.ParseExact(dateString, "yyyy-MM-dd HH-mm-ss", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Converts a DateTime to a string that represents the DateTime with timezone using the RFC3339 format.
        /// </summary>
        /// <param name="dateTime"></param>
        public static string GetRFC3339String(DateTime dateTime)
        {
            // An Unspecified value is treated as local time by ToUniversalTime and shifted to UTC
            // before formatting.
            if (dateTime.Kind == DateTimeKind.Unspecified)
            {
                dateTime = dateTime.ToUniversalTime();
            }

            // K writes "Z" for UTC values and an offset such as "+02:00" for local values.
            return dateTime.ToString("yyyy-MM-dd'T'HH:mm:ss.fffK", DateTimeFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Converts a DateTime to a string that represents the DateTime in utc using the RFC3339 format
        /// required by Google Tasks when creating a new task with DueDate.
        /// </summary>
        public static string GetRFC3339StringForGoogleTasks(DateTime dateTime)
        {
            // For an Unspecified value K writes nothing, so the appended "Z" is the only zone
            // marker in that case.
            string rfcDate = dateTime.ToString("yyyy-MM-dd'T'HH:mm:ss.fffK", DateTimeFormatInfo.InvariantInfo);
            return rfcDate + "Z";

        }

        /// <summary>
        /// Converts a string that represents a DateTime encoded as a RFC3339 to a DateTime.
        /// </summary>
        public static DateTime GetDateTimeFromRFC3339String(string rfc3339Date)
        {
            return DateTime.Parse(rfc3339Date);
        }

        /// <summary>
        /// Static epoch datetime.
        /// </summary>
        public static DateTime EpochTime
        {
            get
            {
                // The epoch is created with Unspecified kind, and the arithmetic below ignores the
                // kind of both values.
                return new DateTime(1970, 1, 1);
            }
        }

        /// <summary>
        /// This is the UTC DateTime returned by the lotuscalendar.GetNextTime method and represents a "no due date"
        /// specified on a GroupWise Tasks.
        /// </summary>
        public static DateTime GroupWiseNoDueDateTime
        {
            get
            {
                return new DateTime(1899, 12, 30);
            }
        }

        /// <summary>
        /// Converts a DateTime to the equivalent millisecond formated time.
        /// </summary>
        public static long MillisecondsSinceEpoch (DateTime time)
        {
            // One second after the epoch gives (10,000,000 ticks) / 10,000 = 1000 ms. Values
            // before 1970 give negative results.
            return (time.Ticks - EpochTime.Ticks) / TimeSpan.TicksPerMillisecond;
        }

        /// <summary>
        /// Converts milliseconds since epoch to utc datetime.
        /// </summary>
        public static DateTime FromEpochMilliseconds(long epochMs)
        {
            // This is the inverse of MillisecondsSinceEpoch; 1000 gives 1970-01-01 00:00:01 with
            // Unspecified kind.
            return EpochTime.Add(new TimeSpan(epochMs * TimeSpan.TicksPerMillisecond));
        }

        /// <summary>
        /// Converts datetime from one timezone to another.
        /// </summary>
        public static DateTime ConvertTime(DateTime time, string destinationTimeZoneId)
        {
            try
            {
                Logger.Trace("Attempting timezone lookup ({DestinationTimeZoneId})", destinationTimeZoneId);
                // TZConvert accepts both IANA and Windows time zone ids.
                var destinationTimeZone = TZConvert.GetTimeZoneInfo(destinationTimeZoneId);
                Logger.Trace("Attempting to convert date time ({Time}) to timezone ({TimeZoneDisplayName})", time, destinationTimeZone?.DisplayName);
                var retVal = TimeZoneInfo.ConvertTime(time, destinationTimeZone);
                Logger.Trace("Date time convert success ({Result})", retVal);
                return retVal;
            }
            catch (TimeZoneNotFoundException ex)
            {
                Logger.Trace(ex, "Could not parse timezone Destination:{DestinationTimeZoneId}, using universal time instead.", destinationTimeZoneId);
                // When the zone can't be resolved or the conversion fails, the caller gets UTC,
                // not an exception.
                return time.ToUniversalTime();
            }
            catch (InvalidTimeZoneException ex)
            {
                Logger.Trace(ex, "Could not parse timezone Destination:{DestinationTimeZoneId}, using universal time instead.", destinationTimeZoneId);
                return time.ToUniversalTime();
            }
            catch (Exception ex)
            {
                Logger.Trace(ex, "Could not parse timezones Destination:" + destinationTimeZoneId + ", using universal time instead.");
                return time.ToUniversalTime();
            }
        }

        /// <summary>
        /// Converts datetime from utc to a timezone.
        /// </summary>
        public static DateTime ConvertTimeFromUtc(DateTime time, string destinationTimeZoneId)
        {
            try
            {
                Logger.Trace("Attempting timezone lookup ({DestinationTimeZoneId})", destinationTimeZoneId);
                var destinationTimeZone = TZConvert.GetTimeZoneInfo(destinationTimeZoneId);
                Logger.Trace("Attempting to convert date time from utc ({Time}) to timezone ({TimeZoneDisplayName})", time, destinationTimeZone?.DisplayName);
                // ConvertTimeFromUtc throws for a Local-kind input, and that falls into the catch
                // blocks, which return UTC.
                var retVal = TimeZoneInfo.ConvertTimeFromUtc(time, destinationTimeZone);
                Logger.Trace("Date time convert success ({Result})", retVal);
                return retVal;
            }
            catch (TimeZoneNotFoundException ex)
            {
                Logger.Trace(ex, "Could not parse timezone Destination:{DestinationTimeZoneId}, using universal time instead.", destinationTimeZoneId);
                return time.ToUniversalTime();
            }
            catch (InvalidTimeZoneException ex)
            {
                Logger.Trace(ex, "Could not parse timezone Destination:{DestinationTimeZoneId}, using universal time instead.", destinationTimeZoneId);
                return time.ToUniversalTime();
            }
            catch (Exception ex)
            {
                Logger.Trace(ex, "Could not parse timezones Destination:" + destinationTimeZoneId + ", using universal time instead.");
                return time.ToUniversalTime();
            }
        }

        /// <summary>
        /// Converts datetime from one timezone to another.
        /// </summary>
        public static DateTime ConvertTime(DateTime time, string sourceTimeZoneId, string destinationTimeZoneId)
        {
            try
            {
                Logger.Trace("Attempting timezones lookup (source:{SourceTimeZoneId}) and (destination:{DestinationTimeZoneId})", sourceTimeZoneId, destinationTimeZoneId);
                var sourceTimeZone = TZConvert.GetTimeZoneInfo(sourceTimeZoneId);
                var destinationTimeZone = TZConvert.GetTimeZoneInfo(destinationTimeZoneId);

                Logger.Trace("Attempting to convert date time ({Time}) from timezone ({SourceZoneDisplayName}) to timezone ({DestinationZoneDisplayName})", time, sourceTimeZone?.DisplayName, destinationTimeZone?.DisplayName);
                // The source zone decides how an Unspecified input is read before it is converted
                // to the destination zone.
                var retVal = TimeZoneInfo.ConvertTime(time, sourceTimeZone, destinationTimeZone);
                Logger.Trace("Date time convert success ({Result})", retVal);
                return retVal;
            }
            catch (TimeZoneNotFoundException ex)
            {
                Logger.Trace(ex, "Could not parse timezones Source:{SourceTimeZoneId} Destination:{DestinationTimeZoneId}, using universal time instead.", sourceTimeZoneId, destinationTimeZoneId);
                return time.ToUniversalTime();
            }
            catch (InvalidTimeZoneException ex)
            {
                Logger.Trace(ex, "Could not parse timezones Source:{SourceTimeZoneId} Destination:{DestinationTimeZoneId}, using universal time instead.", sourceTimeZoneId, destinationTimeZoneId);
                return time.ToUniversalTime();
            }
            catch (Exception ex)
            {
                Logger.Trace(ex, "Could not parse timezones Source:" + sourceTimeZoneId + " Destination:" + destinationTimeZoneId + ", using universal time instead.");
                return time.ToUniversalTime();
            }
        }

        /// <summary>
        /// Converts given date time offset to a modified string with Microsoft Drive Time Stamp Format.
        /// example: 2014-6-20T10:55:40.00000Z
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static string ConvertDateTimeOffsetToTimestamp(DateTimeOffset dateTime)
        {
            var convertedUtcDateTime = dateTime.UtcDateTime;

            // Parts are not zero-padded and milliseconds are followed by "000"; for example,
            // 2014-06-20 10:55:40.000 UTC gives "2014-6-20T10:55:40.0000Z".
            return string.Format("{0}-{1}-{2}T{3}:{4}:{5}.{6}000Z",
                convertedUtcDateTime.Year.ToString(),
                convertedUtcDateTime.Month.ToString(),
                convertedUtcDateTime.Day.ToString(),
                convertedUtcDateTime.Hour.ToString(),
                convertedUtcDateTime.Minute.ToString(),
                convertedUtcDateTime.Second.ToString(),
                convertedUtcDateTime.Millisecond.ToString());
        }
    }
}
