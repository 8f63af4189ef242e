/*
 * Formats a date as yyyy/MM/dd with the invariant culture, the form used in the mail search query.
 */
using System.Globalization;

namespace mireza.Migration.Zimbra
{
    public static class ZimbraDateTimeExtensions
    {
        public static string ToZimbraDateString(this System.DateTime date) =>
            date.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
    }
}
