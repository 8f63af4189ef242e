/*
 * Endpoint addresses are built once, when the type initializes. The base comes from the
 * environment variable first, then the app setting, then the built-in default.
 */
namespace mireza.Common
{
	public static class PortalUrls
	{
		// A setting (appSetting PortalTrackerBaseUrl or the environment variable of that name) points it elsewhere.
		public static readonly string TRACKER_BASE_URL = Environment.GetEnvironmentVariable("PortalTrackerBaseUrl")
			?? System.Configuration.ConfigurationManager.AppSettings["PortalTrackerBaseUrl"] ?? "https://portal.tracker.example/migratortracker";
		public static readonly string TIME_AGGREGATE_STATISTICS_URL = TRACKER_BASE_URL + "/v2/domainstats/time";
		public static readonly string USER_AGGREGATE_STATISTICS_URL = TRACKER_BASE_URL + "/v2/domainstats/user";
		public static readonly string DOMAIN_AGGREGATE_STATISTICS_URL = TRACKER_BASE_URL + "/v2/domainstats/domain";
		/// <summary>
		/// Placeholders in order: a path segment, then the l, importPlatform and exportPlatform
		/// query values.
		/// </summary>
		public static readonly string VOLUME_CAP_URL = DOMAIN_AGGREGATE_STATISTICS_URL + "/{0}?l={1}&importPlatform={2}&exportPlatform={3}";
	}
}
