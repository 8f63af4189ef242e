namespace mireza.Migration.SharePoint.EnvironmentScan
{
    /// <summary>Export-type names of the scanned SharePoint entities that are team sites
    /// (SharePointEnvironmentScanner.IsTeamSiteEntity); the source file was missing. The values are
    /// the names themselves (chosen).</summary>
    public static class ExportType
    {
        public const string SharePointTeamSite = "SharePointTeamSite";
        public const string SharePointTeamSiteTeams = "SharePointTeamSiteTeams";
        public const string SharePointO365Group = "SharePointO365Group";
        public const string SharePointO365GroupTeams = "SharePointO365GroupTeams";
    }
}
