using System;
using System.Globalization;

namespace mireza.Migration.SharePoint.MigrationApi
{
    /// <summary>Reads the expiry of an Azure SAS URI (the "se" query parameter), e.g. of the job
    /// queue SharePoint's migration API hands out. The source file was missing; written from the
    /// caller (AzureContainerQueueOffice365Manager).</summary>
    public static class SasToken
    {
        /// <summary>The "se" (signed expiry) time of the URI as UTC, or null when the URI has none
        /// or it does not parse.</summary>
        public static DateTime? GetExpiryFromWrapTokenUri(string uri)
        {
            if (string.IsNullOrEmpty(uri))
                return null;
            var q = uri.IndexOf('?');
            if (q < 0)
                return null;
            foreach (var part in uri.Substring(q + 1).Split('&'))
            {
                var eq = part.IndexOf('=');
                if (eq <= 0 || !string.Equals(part.Substring(0, eq), "se", StringComparison.OrdinalIgnoreCase))
                    continue;
                var value = Uri.UnescapeDataString(part.Substring(eq + 1).Replace('+', ' '));
                if (DateTime.TryParse(value, CultureInfo.InvariantCulture,
                        DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var expiry))
                    return expiry;
                return null;
            }
            return null;
        }
    }
}
