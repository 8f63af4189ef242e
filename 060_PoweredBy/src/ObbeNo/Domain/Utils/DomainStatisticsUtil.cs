/*
 * Fetches a license's domain statistics as JSON from a portal over HTTP, caches the raw body per
 * license key, and turns it into a display model. GetStatistics checks the cache, then checks it
 * again under a lock before sending a GET, so threads that miss together fetch one after another
 * and later ones reuse the cached body. GetStatisticsModel parses that string dynamically and
 * formats the totals, using ExtractPlatformsInfo and MapPlatformsName to list source and
 * destination platforms by friendly name.
 */
using mireza.Common;
using mireza.Common.Utils;
using Newtonsoft.Json;
using NLog;
using PoweredBy.Domain.Models.DomainStatistics;
using RestSharp;

namespace PoweredBy.Domain.Utils;

public static class DomainStatisticsUtil
{
    private static readonly Logger _log = LogManager.GetLogger("DomainStatisticsUtil");
    /// <summary>
    /// Serializes the fetch in GetStatistics so that callers missing the cache at the same time
    /// queue up rather than each calling the portal.
    /// </summary>
    private static readonly object _lockObject = new();

    // Map server-side platform class names to user-friendly names
    private static readonly Dictionary<string, string> _platformNameMap = new()
    {
        { "VmwareVirtual", "VMware" },
        { "NutanixPlatform", "Nutanix" },
        { "Nutanix", "Nutanix" },
        { "AWSPlatform", "AWS" },
        { "GooglePlatform", "Google Cloud" },
        { "MicrosoftPlatform", "Microsoft Azure" },
        { "ExchangeWebService", "Exchange Web Service" },
        { "GoogleWorkspace", "Google Workspace" },
        { "AmazonS3", "Amazon S3" },
        { "GoogleCloudStorage", "Google Cloud Storage" },
        { "MicrosoftAzureBlobStorage", "Azure Blob Storage" }
    };

    /// <summary>
    /// Returns the raw response body, or an empty string when the status is not OK or the body is
    /// empty; any exception is logged and rethrown.
    /// </summary>
    public static string GetStatistics(string portalStatisticInfoUrl, string licenseKey, ICacheProvider cacheProvider)
    {
        try
        {
            var cacheKey = string.Format(AppPortalConstants.CacheKeyStatistics, licenseKey);
            var responseCache = cacheProvider.Get<string>(cacheKey);
            if (!string.IsNullOrEmpty(responseCache))
            {
                return responseCache;
            }

            lock (_lockObject)
            {
                // Re-read inside the lock: a thread that waited may find the body another thread
                // just cached and return it without a new request.
                var responseCache2 = cacheProvider.Get<string>(cacheKey);
                if (!string.IsNullOrEmpty(responseCache2))
                {
                    return responseCache2;
                }

                // RestSharp 106 (the engine's version): the client takes the base URL and user agent.
                var client = new RestClient(portalStatisticInfoUrl)
                {
                    UserAgent = VersionHelper.GetUserAgent()
                };
                var request = new RestRequest(string.Format(ApiConstants.DomainRegistration, licenseKey), Method.GET);
                var response = client.Execute(request);
                var calculatedHash = string.Empty;

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    if (!string.IsNullOrEmpty(response.Content))
                    {
                        calculatedHash = response.Content;
                        // Only a non-empty 200 body is cached, for an absolute 180 seconds from
                        // now in UTC, so empty results are retried on the next call.
                        cacheProvider.Add(cacheKey, calculatedHash, DateTime.UtcNow.AddSeconds(180));
                    }
                }
                else if (!string.IsNullOrEmpty(response.ErrorMessage))
                {
                    _log.Warn("Can not get statistic info from space, reason: {0} {1}", response.ErrorMessage,
                        response.ErrorMessage ?? string.Empty);
                }

                return calculatedHash;
            }
        }
        catch (Exception e)
        {
            _log.Error(e, "GetStatistics");
            throw;
        }
    }

    public static DomainStatisticsModel GetStatisticsModel(string portalStatisticInfoUrl, string licenseKey,
        ICacheProvider cacheProvider)
    {
        var statObj = new DomainStatisticsModel();
        dynamic stats = JsonConvert.DeserializeObject(GetStatistics(portalStatisticInfoUrl, licenseKey, cacheProvider));

        // Without a total section the model is returned with its defaults.
        if (stats != null && stats.total != null)
        {
            // Each rate is parsed from its JSON text and rounded to two places, so 12.3456 becomes
            // 12.35.
            statObj.AverageKbSec = Math.Round(double.Parse(stats.total.avg_bandwidth.ToString()), 2).ToString();
            statObj.AverageItemsSec = Math.Round(double.Parse(stats.total.avg_items.ToString()), 2).ToString();
            statObj.ItemSuccessPercentage =
                Math.Round(double.Parse(stats.total.success_percentage.ToString()), 2).ToString();
            // Placeholders are out of order: space 100, free 40 and used 60.004 give "100 GB (60%
            // used), free 40 GB".
            statObj.LicenseSummary = string.Format("{0} GB ({2}% used), free {1} GB",
                stats.total.space.ToString(),
                stats.total.free,
                Math.Round(double.Parse(stats.total.used_percentage.ToString()), 2).ToString());
            statObj.PerformanceSummary = $"{statObj.ItemSuccessPercentage}% succeeded";
            // The summary lists source platforms, a dashed separator line, then destination
            // platforms.
            statObj.SummaryInfo = "License Summary: " + Environment.NewLine;
            statObj.SummaryInfo += ExtractPlatformsInfo(stats.platforms.source);
            statObj.SummaryInfo += "------------" + Environment.NewLine;
            statObj.SummaryInfo += ExtractPlatformsInfo(stats.platforms.destination);
        }

        return statObj;
    }

    /// <summary>
    /// Each element needs name and space members; items after the first are preceded by ", ",
    /// except the last, which gets "and ".
    /// </summary>
    public static string ExtractPlatformsInfo(dynamic? platforms)
    {
        var result = string.Empty;
        var i = 0;
        while (i < platforms.Count)
        {
            if (i != 0 && i == platforms.Count - 1)
            {
                result += "and ";
            }
            else if (i != 0)
            {
                result += ", ";
            }

            result += MapPlatformsName(platforms[i].name.ToString()) + " (" + platforms[i].space + " GB)";
            i++;
        }

        return result;
    }

    public static string MapPlatformsName(string platformName)
    {
        // Lookup is case-sensitive; unknown names such as "Other" are returned unchanged, while
        // "AWSPlatform" becomes "AWS".
        return _platformNameMap.ContainsKey(platformName) ? _platformNameMap[platformName] : platformName;
    }
}
