using mireza.Migration.SharePoint.Exceptions;

namespace mireza.Migration.SharePoint
{
    public partial class SharePointOnPremiseAdminService
    {
        /// <summary>
        /// Checks the SharePoint server behind the site: its version (from _vti_pvt/service.cnf)
        /// must be known and equal the configured source platform, else this throws
        /// (the on-premise exporter's own check).
        /// </summary>
        public void GetSharePointVersion(string siteUrl)
        {
            new SharePointOnPremiseUserExporter(_configuration).GetSharePointVersion(siteUrl);
        }

        /// <summary>
        /// The site of the test team site setting: the team-site base address plus the setting's
        /// path without its last segment (the library), e.g. "sites/hr/Docs" gives
        /// base + "/sites/hr". Throws when either setting is missing.
        /// </summary>
        public string GetTeamSiteUrlTest()
        {
            var baseUrl = _configuration.SharePointOnPremiseTeamSiteUrlExport;
            var testSite = _configuration.SharePointOnPremiseTestTeamSiteExport;
            if (string.IsNullOrEmpty(baseUrl) || string.IsNullOrEmpty(testSite))
            {
                throw new SharePointOnPremiseExporterException("The team site address or the test team site is not configured.");
            }

            var path = testSite.Trim('/');
            var slash = path.LastIndexOf('/');
            return slash == -1 ? baseUrl : baseUrl.TrimEnd('/') + "/" + path.Substring(0, slash);
        }
    }
}
