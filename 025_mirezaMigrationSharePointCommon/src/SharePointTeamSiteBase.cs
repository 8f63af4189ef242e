/*
 * Parses a site's server-relative url once, in the constructor, into the facts the import and
 * export classes build on: whether it is a sites or teams style site or a tenant-root site, how
 * many path segments it has, and whether it and its parent count as subsites. Planner and Group
 * entries skip parsing and keep only the site type. The constants hold the forbidden-character
 * sets and length limits that the import subclass applies.
 */
using System;
using mireza.Migration.Core;

namespace mireza.Migration.SharePoint.Common
{
    public abstract class SharePointTeamSiteBase
    {
        /*Reference: https://support.office.com/en-us/article/invalid-file-names-and-file-types-in-onedrive-and-sharepoint-64883a5d-228e-48f5-b3d2-eb39e07630fa?ui=en-us&rs=en-us&ad=us#invalidcharacters*/
        public const string SUB_SITE_SPECIAL_CHARS = "#%\\\"*:";

        public const string SITE_SPECIAL_CHARS = "#%*:{}+&~<>?/\\|\"";

        public const int SUB_TEAM_SITE_URL_LENGTH = 255;

        public const int TEAM_SITE_URL_MAX_LENGTH = 136;
        protected string _teamSiteName;

        private protected SharePointTeamSiteBase(string serverRelativeUrl, string teamSiteName
            , UserType? userType)
        {
            // Planner and Group entries return before the url is read, so ServerRelativeUrl stays
            // null, the depths stay 0 and Name returns null.
            if (userType.HasValue)
                if (userType.Value == UserType.Planner || userType.Value == UserType.Group)
                {
                    Type = TeamTypes.TenantSitesTeams;

                    return;
                }

            if (serverRelativeUrl == null) serverRelativeUrl = string.Empty;
            // Trimming both ends makes "/sites/hr/" and "sites/hr" parse alike.
            ServerRelativeUrl = serverRelativeUrl.Trim('/');
            Type = DecideTeamType(ServerRelativeUrl);
            PathDepth = ServerRelativeUrl.Split(new[] { '/' }
                , StringSplitOptions.RemoveEmptyEntries).Length;
            // A sites or teams url needs three segments to be a subsite: "sites/hr/team" has depth
            // 3, so SubSite is true, while "sites/hr" does not. A tenant-root url is a subsite at
            // any depth of 1 or more.
            if (Type == TeamTypes.TenantSitesTeams)
            {
                SubSite = PathDepth >= 3;
                ParentSubSite = ParentPathDepth >= 3;
            }
            else
            {
                SubSite = PathDepth >= 1;
                ParentSubSite = ParentPathDepth >= 1;
            }

            _teamSiteName = teamSiteName;
        }

        private TeamTypes DecideTeamType(string serverRelativeUrl)
        {
            // A plain case-insensitive prefix test, with no check for a following slash.
            if (serverRelativeUrl.StartsWith("sites", StringComparison.InvariantCultureIgnoreCase)
                ||
                serverRelativeUrl.StartsWith("teams", StringComparison.InvariantCultureIgnoreCase)
            )
                return TeamTypes.TenantSitesTeams;

            return TeamTypes.Tenant;
        }

        public string Name
        {
            get { return _teamSiteName; }
        }

        public bool ParentSubSite { get; private set; }

        public int PathDepth { get; private set; }

        protected int ParentPathDepth
        {
            get
            {
                // Drops the last segment and counts what remains: "sites/hr/team" gives
                // "sites/hr", depth 2, and a url with no slash gives "/", depth 0. Each read also
                // stores the parent path in _parentSiteUrl.
                if (!string.IsNullOrEmpty(ServerRelativeUrl))
                {
                    int lastIndex = ServerRelativeUrl.LastIndexOf('/');
                    _parentSiteUrl = lastIndex != -1 ? ServerRelativeUrl.Substring(0, lastIndex) : "/"; // converted trimmed url
                    if (_parentSiteUrl != null)
                        return
                            _parentSiteUrl
                            .Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
                            .Length;
                }

                return 0;
            }
        }

        private string _parentSiteUrl; // for internal calculations

        public string ServerRelativeUrl { get; set; }

        public string SiteUrl { get; set; }

        public bool SubSite { get; private set; }

        public TeamTypes Type { get; private set; }

        public string UserImportName { get; set; }

        public enum TeamTypes
        {
            TenantSitesTeams,

            Tenant
        }
    }
}
