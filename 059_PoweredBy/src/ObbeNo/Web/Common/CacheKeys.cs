namespace PoweredBy.Web.Common
{
	public class CacheKeys
	{
		/// <summary>
		/// Format strings: fill {0} with string.Format to get a key per scope.
		/// </summary>
		public const string CACHE_MIGRATION_ITEMS_KEY = "cached_items_{0}";
		public const string CACHE_IMPORT_ITEMS_STATE_KEY = "import_migration_state_{0}";
		public const string CACHE_IS_ANY_O365_CONFIGURATION_IN_PROJECT = "o365_config_{0}";
		/// <summary>
		/// Set while calls to the migration service should not wait for it (it timed out lately).
		/// </summary>
		public const string CACHE_IGNORE_SERVICETIMEOUT = "ignore_service_timeout";
		/// <summary>
		/// Prefixes of the cached configuration and project info of ConfigurationContextFilter
		/// ("&lt;prefix&gt;-&lt;guid&gt;").
		/// </summary>
		public const string CACHE_BLOB_CONFIGURATION_INFO = "blob_configuration_info";
		public const string CACHE_BLOB_PROJECT_INFO = "blob_project_info";
	}
}
