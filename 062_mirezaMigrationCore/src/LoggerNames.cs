namespace mireza.Migration.Core
{
    /// <summary>Names of the NLog loggers shared by several classes of one feature.</summary>
    public static class LoggerNames
    {
        /// <summary>SharePoint Migration API (Azure containers, queues, manifests).</summary>
        public const string MigrationApi = "mireza.Migration.SharePoint.MigrationApi";

        /// <summary>Google exports (Vault).</summary>
        public const string GOOGLE = "mireza.Migration.Google";
    }
}
