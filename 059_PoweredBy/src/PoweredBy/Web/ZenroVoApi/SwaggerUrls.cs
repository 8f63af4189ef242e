/*
 * Constant Swagger path prefixes, one for each API area. Each repeats the area name as folder and
 * file stem and ends with an underscore, so it is a prefix rather than a full path.
 */
namespace PoweredBy.Web.ZenroVoApi
{
    public static class SwaggerUrls
    {
        public const string BASE_MIGRATION_API_URL = "MigrationApi/MigrationApi_";
        public const string BASE_PROJECTS_API_URL = "ProjectApi/ProjectApi_";
        public const string BASE_RAW_API_URL = "RawApi/RawApi_";
        public const string BASE_STATISTIC_API_URL = "StatisticApi/StatisticApi_";
        public const string BASE_AUTHENTICATION_API_URL = "AuthenticationApi/AuthenticationApi_";
        public const string BASE_PROGRESS_API_URL = "ProgressApi/ProgressApi_";
        public const string BASE_REMOTECONNECTIONS_API_URL = "RemoteConnectionsApi/RemoteConnectionsApi_";
    }
}
