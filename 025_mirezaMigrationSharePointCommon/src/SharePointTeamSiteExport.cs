/*
 * Export-side team site: the base parsing plus a settable Name, seeded from the constructor's site
 * name, and a ToString that renders the object as JSON for logging.
 */
using mireza.Migration.Core;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;

using Newtonsoft.Json;

namespace mireza.Migration.SharePoint.Common
{
    public class SharePointTeamSiteExport : SharePointTeamSiteBase, ISharePointTeamSiteExport
    {
        public SharePointTeamSiteExport(string serverRelativeUrl, string teamSiteName,
                        UserType? userType = null)
            : base(serverRelativeUrl, teamSiteName, userType)
        {
            Name = _teamSiteName;
        }

        public new string Name { get; set; }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
