namespace mireza.Migration.SharePoint.Common
{
    internal sealed partial class GraphServiceWriter
    {
        /// <summary>
        /// The address prefix of a directory object (user or group) in an "@odata.id" reference,
        /// on the Graph endpoint this writer's client talks to.
        /// </summary>
        private string GraphBaseUrl => GetApplicationClient().RequestAdapter.BaseUrl.TrimEnd('/') + "/directoryObjects/";
    }

    /// <summary>Logger names of the Microsoft 365 (Graph) services.</summary>
    internal static class LogNames
    {
        public const string Services = "mireza.Migration.SharePoint.Services";
    }

    /// <summary>Texts of the Microsoft 365 (Graph) writers.</summary>
    internal static class CoreResources
    {
        public const string MigratorWriter_GroupNameIsMissing = "The group has no name and cannot be created.";
    }
}
