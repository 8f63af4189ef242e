/*
 * Formats dates for Zimbra search queries as dd MMM yyyy with invariant English month
 * abbreviations, whatever the current culture.
 */
using System;
using System.Globalization;

namespace mireza.Migration.Zimbra
{
    public static class ZimbraDateTimeExtensions
    {
        public static string ToZimbraDateString(this DateTime date)
        {
            return date.ToString("dd MMM yyyy", CultureInfo.InvariantCulture);
        }
    }
}
