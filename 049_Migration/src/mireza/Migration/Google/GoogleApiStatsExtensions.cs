using System;
using System.Collections.Concurrent;

namespace mireza.Migration.Google
{
    /// <summary>
    /// Small helpers of the Google services: the API call counters and Gmail's URL-safe base64.
    /// </summary>
    public static class GoogleApiStatsExtensions
    {
        /// <summary>Counts one more call under the key (GoogleExtensions.ApiStats).</summary>
        public static void IncrementApiLogCount(this ConcurrentDictionary<string, long> stats, string key)
        {
            if (stats == null || key == null)
            {
                return;
            }

            stats.AddOrUpdate(key, 1, (_, count) => count + 1);
        }

        /// <summary>Bytes to base64 with '-' and '_' and no padding, as the Gmail API takes raw messages.</summary>
        public static string UrlSafeBase64Encode(this byte[] data)
        {
            if (data == null)
            {
                return null;
            }

            return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}

namespace mireza.Migration.Google
{
    /// <summary>Field selectors of Directory API requests.</summary>
    internal static class GoogleFields
    {
        /// <summary>The user data an export reads from a users.list page.</summary>
        public const string EXPORTABLE_USER_FIELDS = "nextPageToken,users(id,primaryEmail,name,suspended,archived,isAdmin,orgUnitPath,aliases,emails,creationTime,lastLoginTime,customerId)";
    }
}

namespace mireza.Migration.Google
{
    /// <summary>The address of a migration user in one direction, in the call form of the older Google files.</summary>
    public static class GoogleUserConfigurationExtensions
    {
        public static string GetEmail(this Core.UserConfiguration user, Core.Configuration config, Core.Enums.Direction direction)
            => Core.GoogleAddressUtil.GetEmail(user, config, direction);
    }
}

namespace mireza.Migration.Google
{
    /// <summary>Reasons the Google importers write on a failed batch result.</summary>
    public static class BatchResultErrorMessage
    {
        public static class BatchResultErrorMessageCodes
        {
            /// <summary>The destination item (e.g. a Chat space) could not be created.</summary>
            public const string ItemCreationFailed = "ItemCreationFailed";
        }
    }
}

namespace mireza.Migration.Google
{
    /// <summary>Addresses of Google web pages the exporters record as an item's original location.</summary>
    public static class WellKnownUrls
    {
        /// <summary>Link of a Drive file: the file id follows.</summary>
        public const string BaseDrive = "https://drive.google.com/open?id=";
    }
}
