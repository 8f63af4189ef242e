using System.Globalization;

namespace mireza.Migration.Core
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// The time as yyyyMMdd_HHmmss, for folder and file names (no characters that paths
        /// forbid, and names sort in time order).
        /// </summary>
        public static string FormatAsFolderString(this DateTime dateTime)
        {
            return dateTime.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);
        }
    }
}
