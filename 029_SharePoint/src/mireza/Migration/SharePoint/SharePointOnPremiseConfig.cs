/*
 * Holds the SharePoint addresses and user id for one on-premise export. The constructor picks the
 * team site URL for site migrations or the My Site URL otherwise, and stores it in all three URL
 * fields. As a result, MySharePointDomain, MySharePointHost and SharePointHost all return that one
 * value with any trailing slashes removed. UserEmail is always empty, IsHybrid is always false,
 * and the Teams flag is the only setting that can change after construction.
 */
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.SharePoint.Common;

namespace mireza.Migration.SharePoint
{
    public class SharePointOnPremiseConfig : OneDriveConfigBase, IOneDriveConfig
    {
        private readonly string _mySharePointUrl;
        private readonly string _tmpSharePointUrl;
        private readonly string _sharePointHost;
        private bool _isMicrosoftTeamGroup;

        public SharePointOnPremiseConfig(string domainName, string importOrExportName, bool isSitesMigration, string mySiteUrl, string sharePointTeamSiteUrl) 
            : base(domainName, importOrExportName, isSitesMigration)
        {
            if (isSitesMigration)
            {
                _mySharePointUrl = sharePointTeamSiteUrl;
                _tmpSharePointUrl = sharePointTeamSiteUrl;
                _sharePointHost = sharePointTeamSiteUrl;
            } 
            else
            {
                _tmpSharePointUrl = mySiteUrl;
                _mySharePointUrl = mySiteUrl;
                _sharePointHost = mySiteUrl;
            }
        }

        public string MySharePointDomain => _tmpSharePointUrl.TrimEnd('/');

        public string MySharePointHost => _sharePointHost.TrimEnd('/');

        public string SharePointHost => _mySharePointUrl.TrimEnd('/');

        /// <summary>
        /// A name that already contains '@' is used as it is; otherwise the domain is put in front,
        /// so domain "CORP" with name "jdoe" gives "CORP@jdoe".
        /// </summary>
        public string SharePointUserId => _importOrExportName.Contains("@") ? _importOrExportName : DomainName + "@" + _importOrExportName;

        public string UserEmail => string.Empty;

        public bool IsMicrosoftTeamGroup { get => _isMicrosoftTeamGroup; set => _isMicrosoftTeamGroup = value; }

        public bool IsHybrid => false;
    }
}
