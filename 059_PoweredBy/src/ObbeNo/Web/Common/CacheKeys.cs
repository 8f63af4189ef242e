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
	}
}
