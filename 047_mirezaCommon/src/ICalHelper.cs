/*
 * Reads and writes iCalendar property lines. Each line is split at ':' into the name with its
 * parameters and the value, and a VALUE or TZID parameter decides which of the three formats below
 * parses the value. GetExceptionDates strips VTIMEZONE blocks, sends every RDATE and EXDATE line
 * through GetDateTimes, and splits the dates into added and removed sets. TZID values are passed
 * to TimeZoneUtil along with the TimeZoneDetail, which is shared by reference.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace mireza.Common
{
	public class ICalHelper
	{
		public const string ICAL_DATETIME_UTC_FORMAT = "yyyyMMddTHHmmssZ";
		public const string ICAL_DATETIME_FORMAT = "yyyyMMddTHHmmss";
		public const string ICAL_DATE_FORMAT = "yyyyMMdd";

		/// <summary>
		/// Splits a rule such as FREQ=WEEKLY;INTERVAL=2 on the delimiter and keeps each piece that
		/// splits on '=' into exactly two parts, giving FREQ→WEEKLY and INTERVAL→2; a piece with no
		/// '=' or with more than one is dropped.
		/// </summary>
		public static SafeDictionary<string, string> GetRecurranceParts(string line, char delim)
		{
			SafeDictionary<string, string> result = new SafeDictionary<string, string>();
			string[] parts = line.Split(new []{delim}, StringSplitOptions.RemoveEmptyEntries);
			foreach (var part in parts)
			{
				var kvp = part.Split(new char[]{'='});
				if (kvp.Length == 2)
				{
					result[kvp[0]] = kvp[1];
				}
			}

			return result;
		}

		/// <summary>
		/// Parses the first line that starts with match, such as DTSTART, without passing a full
		/// calendar to GetDtDateTime; if no line matches, the current UTC time is returned.
		/// </summary>
		public static DateTime GetDateTime(string recurrenceRule, string match, ref TimeZoneDetail detail)
		{
			foreach (var line in recurrenceRule.Split(new char[] { '\n', '\r' }))
			{
				if (line.StartsWith(match))
				{
					return GetDtDateTime(null, line, ref detail);
				}
			}
			return DateTime.UtcNow;
		}

		/// <summary>
		/// Returns the value of the first item that starts with the prefix and contains a ':'; an
		/// item that matches the prefix but has no ':' is skipped, and no match gives an empty
		/// string.
		/// </summary>
		public static string GetICalItemValue(IList<string> items, string startsWith)
		{
			foreach (string item in items)
			{
				if (item.StartsWith(startsWith))
				{
					if (item.Contains(":"))
					{
						// Everything after the first ':' is returned, so a value that itself
						// contains ':' is kept whole.
						return item.Substring(item.IndexOf(':') + 1);
					}
				}
			}

			return string.Empty;
		}

        /// <summary>
        /// The piece before the first ':' holds the property name and parameters, and the last
        /// piece is the value; a line with no ':' returns the current local time.
        /// </summary>
        public static DateTime GetDtDateTime(string ics, string timeString, ref TimeZoneDetail detail)
		{
			string[] strTimeParts = timeString.Split(new char[]{':'});
            DateTime dateTime = DateTime.Now;

            if (strTimeParts.Length < 2)
            {
                return dateTime;
            }

			string dtComponent = strTimeParts[0];
			string sTime = strTimeParts[strTimeParts.Length - 1];

            // VALUE=DATE-TIME is tested before VALUE=DATE because the shorter text is contained in
            // the longer one and would otherwise catch date-time values.
            if (dtComponent.Contains("VALUE=DATE-TIME"))
            {
                // Tries the form ending in Z first and falls back to the bare form on any error; a
                // value that matches neither throws FormatException from the fallback.
                try
                {
                    dateTime = DateTime.ParseExact(sTime, ICAL_DATETIME_UTC_FORMAT, CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    dateTime = DateTime.ParseExact(sTime, ICAL_DATETIME_FORMAT, CultureInfo.InvariantCulture);
                }
            }
            else if (dtComponent.Contains("VALUE=DATE"))
            {
                dateTime = DateTime.ParseExact(sTime, ICAL_DATE_FORMAT, CultureInfo.InvariantCulture);
            }
            else if (dtComponent.Contains("TZID="))
            {
                // The zone name is the piece after the first '=', so DTSTART;TZID=Pacific Standard
                // Time gives Pacific Standard Time; the value is parsed as a time without Z before
                // it is handed to TimeZoneUtil.GetDateFromTzid.
                string[] tzidParts = dtComponent.Split('=');
				dateTime = TimeZoneUtil.GetDateFromTzid(ics, DateTime.ParseExact(sTime, ICAL_DATETIME_FORMAT, CultureInfo.InvariantCulture), tzidParts[1], ref detail);
			}
            else 
            {
                try
                {
                    dateTime = DateTime.ParseExact(sTime, ICAL_DATETIME_UTC_FORMAT, CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    dateTime = DateTime.ParseExact(sTime, ICAL_DATETIME_FORMAT, CultureInfo.InvariantCulture);
                }
            }

            return dateTime;
		}

        /// <summary>
        /// Works like GetDtDateTime but reads a comma-separated list from the piece after the first
        /// ':' and drops empty entries, so ;VALUE=DATE:d1,d2 yields two date-only values; with no
        /// ':' the list holds only the current local time.
        /// </summary>
        public static List<DateTime> GetDateTimes(string timeString, ref TimeZoneDetail detail)
		{
            DateTime dateTime;

			string[] strTimeParts = timeString.Split(new char[]{':'});
			List<DateTime> dateTimes = new List<DateTime>();
			dateTime = DateTime.Now;

			if (strTimeParts.Length < 2)
            {
                return new List<DateTime>(){ dateTime };
            }

			string[] splitDates = strTimeParts[1].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

			if (strTimeParts[0].Contains("VALUE=DATE-TIME"))
			{
				foreach (string splitDate in splitDates)
				{
					try
					{
						dateTime = DateTime.ParseExact(splitDate, ICAL_DATETIME_UTC_FORMAT, CultureInfo.InvariantCulture);
					}
					catch (Exception)
					{
						dateTime = DateTime.ParseExact(splitDate, ICAL_DATETIME_FORMAT, CultureInfo.InvariantCulture);
					}
					dateTimes.Add(dateTime);
				}
			}
            else if (strTimeParts[0].Contains("VALUE=DATE"))
			{
				foreach (string splitDate in splitDates)
				{
					dateTime = DateTime.ParseExact(splitDate, ICAL_DATE_FORMAT, CultureInfo.InvariantCulture);
					dateTimes.Add(dateTime);
				}
			}
            else if (strTimeParts[0].Contains("TZID="))
			{
				foreach (string splitDate in splitDates)
				{
					string[] tzidParts = strTimeParts[0].Split(new char[]{'='});
					dateTime = TimeZoneUtil.GetDateFromTzid(null, DateTime.ParseExact(splitDate, ICAL_DATETIME_FORMAT, CultureInfo.InvariantCulture), tzidParts[1], ref detail);
					dateTimes.Add(dateTime);
				}
			}
			else
			{
				foreach (string splitDate in splitDates)
				{
					try
					{
						dateTime = DateTime.ParseExact(splitDate, ICAL_DATETIME_UTC_FORMAT, CultureInfo.InvariantCulture);
					}
					catch (Exception)
					{
						dateTime = DateTime.ParseExact(splitDate, ICAL_DATETIME_FORMAT, CultureInfo.InvariantCulture);
					}
					dateTimes.Add(dateTime);
				}
			}

            return dateTimes;
		}

        /// <summary>
        /// In the TZID form the times are written as given, with no conversion, so they must
        /// already be wall-clock times in that zone; all-day values keep only the date, and the
        /// fallback writes UTC with a trailing Z.
        /// </summary>
        public static string BuildICalStartEnd(DateTime startTime, DateTime endTime, bool allDay, string windowsTzId)
        {
            StringBuilder builder = new StringBuilder();

            if (allDay)
            {
                builder.AppendWindowsEndOfLine(string.Format("DTSTART;VALUE=DATE:{0}", startTime.ToString(ICAL_DATE_FORMAT)));
                builder.AppendWindowsEndOfLine(string.Format("DTEND;VALUE=DATE:{0}", endTime.ToString(ICAL_DATE_FORMAT)));
            }
            else if (!string.IsNullOrEmpty(windowsTzId) && TimeZoneUtil.WindowsMap.ContainsKey(windowsTzId))
            {
                string tz = TimeZoneUtil.WindowsMap[windowsTzId];
                builder.AppendWindowsEndOfLine(string.Format("DTSTART;TZID={0}:{1}", tz, startTime.ToString(ICAL_DATETIME_FORMAT)));
                builder.AppendWindowsEndOfLine(string.Format("DTEND;TZID={0}:{1}", tz, endTime.ToString(ICAL_DATETIME_FORMAT)));
            }
            else
            {
                builder.AppendWindowsEndOfLine(string.Format("DTSTART;VALUE=DATE-TIME:{0}", GetZTime(startTime)));
                builder.AppendWindowsEndOfLine(string.Format("DTEND;VALUE=DATE-TIME:{0}", GetZTime(endTime)));
            }

            return builder.ToString();
        }

        public static string GetZTime(DateTime dt)
        {
            return dt.ToUniversalTime().ToString(ICalHelper.ICAL_DATETIME_UTC_FORMAT);
        }

		/// <summary>
		/// Drops every line from BEGIN:&lt;name&gt; through the END line, both included; the name
		/// is upper-cased, but lines are compared as written. The flag has no nesting count, so
		/// inner blocks such as BEGIN:STANDARD are hidden only because their names differ.
		/// </summary>
		public static string[] RemoveRange(string[] iCal, string startsWith)
		{
			bool bTimezone = false;

			startsWith = startsWith.ToUpperInvariant();

			List<string> lines = new List<string>();

			foreach (string line in iCal)
			{
				if (line.StartsWith("BEGIN:" + startsWith))
				{
					bTimezone = true;
				}
				else if (line.EndsWith("END:" + startsWith))
				{
					bTimezone = false;
				}
				else
				{
					if (!bTimezone)
					{
						lines.Add(line);
					}
				}
			}

			return lines.ToArray();
		}

        /// <summary>
        /// A line is added once for each prefix it starts with, so overlapping prefixes add it more
        /// than once; line order is kept.
        /// </summary>
        public static string[] GetItems(string[] iCal, string[] matches)
        {
            List<string> lines = new List<string>();

            foreach (string line in iCal)
            {
                foreach (string match in matches)
                {
                    if (line.StartsWith(match))
                    {
                        lines.Add(line);
                    }
                }
            }

            return lines.ToArray();
        }

		/// <summary>
		/// Time-zone blocks are removed first so that their own RDATE lines are not read as event
		/// dates; text with no RRULE line returns false and leaves the lists untouched.
		/// </summary>
		public static bool GetExceptionDates(string str, ref List<DateTime> modifiedDates, ref List<DateTime> deletedDates)
		{
			string[] iCal = str.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

			iCal = RemoveRange(iCal, "VTIMEZONE");

			if (iCal.FirstOrDefault(i => i.Contains("RRULE")) == null)
			{
				return false;
			}

            List<string> rdates = null;

			return GetExceptionDates(iCal, ref modifiedDates, ref deletedDates, ref rdates);
		}

        /// <summary>
        /// Each line is passed on without its property name, so RDATE:d1 becomes :d1, which splits
        /// into an empty parameter part and d1 and takes the plain-value branch; one TimeZoneDetail
        /// is shared across all calls.
        /// </summary>
        public static bool GetExceptionDates(IList<string> sa, ref List<DateTime> modifiedDates, ref List<DateTime> deletedDates, ref List<string> rdates)
        {
            string strDates = null;
			List<DateTime> recurrenceDates;
			List<DateTime> exceptionDates;
			TimeZoneDetail tz = null;

			recurrenceDates = new List<DateTime>();
			exceptionDates = new List<DateTime>();
            foreach (string line in sa)
			{
				if (line.StartsWith("RDATE:") || line.StartsWith("RDATE;"))
				{
					strDates = line.Substring("RDATE".Length);
					recurrenceDates.AddRange(GetDateTimes(strDates, ref tz));

                    if (rdates != null)
                    {
						rdates.Add(line);
                    }
				}
				if (line.StartsWith("EXDATE:") || line.StartsWith("EXDATE;"))
				{
					strDates = line.Substring("EXDATE".Length);
					exceptionDates.AddRange(GetDateTimes(strDates, ref tz));
				}
            }

            // Except is a set difference that also removes duplicates: with RDATE d1,d2 and EXDATE
            // d2,d3, d1 goes to modified and d3 to deleted, while d2 goes to neither. Results are
            // appended to the callers' lists, so the return value also counts items that were
            // already there.
            modifiedDates.AddRange(recurrenceDates.Except(exceptionDates));
            deletedDates.AddRange(exceptionDates.Except(recurrenceDates));
            modifiedDates.Sort();
            deletedDates.Sort();

            return modifiedDates.Count > 0 || deletedDates.Count > 0;
        }
	}
}
