/*
 * Converts between date strings, the People API Date type and DateTime. A missing or unparsable
 * date becomes null on the Date side and the DateTimeUtility epoch value on the DateTime side, and
 * FromDateTime reads that epoch value as "no date".
 */
using mireza.Common;
using Google.Apis.PeopleService.v1.Data;
using System;

namespace mireza.Migration.Google.PeopleApi
{
    public static class PersonDateConverter
    {
        public static Date FromString(string date)
        {
            Date result = null;
            // Parsing uses the current culture and drops any time of day, so "2021-03-15 10:00"
            // gives Day 15, Month 3, Year 2021.
            if (!String.IsNullOrEmpty(date) && DateTime.TryParse(date, out var jobStart))
            {
              result = new Date
                    { Day = jobStart.Day, Month = jobStart.Month, Year = jobStart.Year };
            }
            return result;
        }

        public static DateTime FromDate(Date date)
        {
            DateTime result = DateTimeUtility.EpochTime;
            try
            {
                if (date !=null && (date.Day != null || date.Month != null || date.Year != null))
                {
                    // Absent parts default to 1, so a Date holding only Year 1999 becomes 1
                    // January 1999; out-of-range parts throw, the catch swallows the error and the
                    // epoch value is returned.
                    result = new DateTime(date.Year ?? 1, date.Month ?? 1, date.Day ?? 1);

                };
            }
            catch
            {
                //silence error
            }

            return result;
        }
        public static Date FromDateTime(DateTime dateTime)
        {
            Date result = null;
            try
            {
                if (dateTime != DateTimeUtility.EpochTime)
                {
                    var day = dateTime.Day;
                    var month = dateTime.Month;
                    var year = dateTime.Year;
                    result =  new Date{ Day =  day, Month = month, Year = year   };
                };
            }
            catch 
            {
                //silence error
            }

            return result;
        }
    }
}
