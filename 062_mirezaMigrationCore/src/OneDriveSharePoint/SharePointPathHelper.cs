using mireza.Migration.Core.OneDriveSharePoint.Interfaces;

namespace mireza.Migration.Core.OneDriveSharePoint
{
    /// <summary>
    /// Splits SharePoint addresses: the scheme and host of a site, the parent of a server-relative
    /// path, and the absolute address of an object under a configured library.
    /// </summary>
    public static class SharePointPathHelper
    {
        /// <summary>The scheme and host of <paramref name="url"/> ("https://host/" or "https://host").</summary>
        public static string GetBaseUrl(string url, bool includeTrailingSlash = true)
        {
            if (string.IsNullOrEmpty(url))
            {
                return url;
            }

            string baseUrl;
            if (Uri.TryCreate(url, UriKind.Absolute, out var uri))
            {
                baseUrl = uri.GetLeftPart(UriPartial.Authority);
            }
            else
            {
                var schemeEnd = url.IndexOf("://", StringComparison.Ordinal);
                var pathStart = url.IndexOf('/', schemeEnd < 0 ? 0 : schemeEnd + 3);
                baseUrl = pathStart < 0 ? url : url.Substring(0, pathStart);
            }

            baseUrl = baseUrl.TrimEnd('/');
            return includeTrailingSlash ? baseUrl + "/" : baseUrl;
        }

        /// <summary>The path without its last segment ("" when there is no parent).</summary>
        public static string GetParentPath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }

            var trimmed = path.TrimEnd('/');
            var index = trimmed.LastIndexOf('/');
            return index <= 0 ? (index == 0 ? "/" : string.Empty) : trimmed.Substring(0, index);
        }

        /// <summary>
        /// The absolute, decoded address of <paramref name="path"/> (relative to the configured
        /// library) for a share request; null when the configuration gives no site address.
        /// </summary>
        public static string GetShareObjectPath(IOneDriveConfig config, string path)
        {
            if (config == null || string.IsNullOrEmpty(config.AuthenticateUrl))
            {
                return null;
            }

            var relative = (config.ServerRelativeUrl ?? string.Empty).Trim('/');
            var item = Uri.UnescapeDataString(path ?? string.Empty).Trim('/');
            var combined = string.IsNullOrEmpty(item) ? relative : (relative.Length == 0 ? item : relative + "/" + item);
            return GetBaseUrl(config.AuthenticateUrl) + combined;
        }
    }
}
