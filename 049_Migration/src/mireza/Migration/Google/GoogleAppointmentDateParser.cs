/*
 * Turns the start or end of a Google Calendar event into a DateTime. An all-day date string wins;
 * otherwise the timed value is converted to UTC; if neither is present, a GoogleExporterException
 * is thrown.
 */
using System;
using System.Globalization;
using Google.Apis.Calendar.v3.Data;

namespace mireza.Migration.Google
{
	public static class GoogleAppointmentDateParser
	{
		public static DateTime ParseStartDate(Event entry)
		{
			return ParseDate(entry, true);
		}

		public static DateTime ParseEndDate(Event entry)
		{
			return ParseDate(entry, false);
		}

		private static DateTime ParseDate(Event entry, bool startDate)
		{
			string dateString = null;
			DateTime? dateTime = null;
			if (startDate)
			{
				dateString = entry?.Start?.Date;
				if ((entry?.Start?.DateTimeDateTimeOffset) !=
				    null)
				{
					dateTime = entry.Start.DateTimeDateTimeOffset.Value.UtcDateTime;
				}
			}
			else
			{
				dateString = entry?.End?.Date;
				if ((entry?.End?.DateTimeDateTimeOffset) !=
				    null)
				{
					dateTime = entry.End.DateTimeDateTimeOffset.Value.UtcDateTime;
				}
			}

			// The date-only value is checked first, so it wins when both are set. A yyyy-MM-dd
			// string parses to midnight of that day with DateTimeKind Unspecified, unlike the UTC
			// timed value.
			if (!string.IsNullOrEmpty(dateString))
			{
				return DateTime.ParseExact(dateString, "yyyy-MM-dd", CultureInfo.InvariantCulture);
			}

			var message = $"Could not parse appointment entity {(startDate ? "StartDate" : "EndDate")}.";

			if (dateTime.HasValue)
			{
				return dateTime.Value;
			}

			// This is reached when both fields are null, including when the event itself or its
			// Start or End is null.
			message += " No values found in the appointment data structure.";
			throw new GoogleExporterException(message);
		}
	}
}
