namespace PoweredBy.Domain.Common
{
    /// <summary>
    /// Names shared by the services that work outside a user's project (cloud logging storage).
    /// </summary>
    public static class MiddlewareUtils
    {
        /// <summary>
        /// Application (project) name under which the cloud storage configuration keeps its folders
        /// and key file in the customer's storage; it names no user project.
        /// </summary>
        public const string DEFAULT_MIGRATION_PROJECT_NAME = "CloudStorage";
    }
}
