using System.Globalization;

namespace mireza.Migration.Core
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// The time as "yyyy-MM-dd HH-mm-ss", for folder and file names (no characters that paths
        /// forbid, and names sort in time order); 047 DateTimeUtility.ConvertFolderStringToDate reads it back.
        /// </summary>
        public static string FormatAsFolderString(this DateTime dateTime)
        {
            return dateTime.ToString("yyyy-MM-dd HH-mm-ss", CultureInfo.InvariantCulture);
        }
    }
}
