/*
 * Configuration for on-premise SharePoint. The constructor picks one base URL and stores it in all
 * three URL fields: the team site URL for a sites migration, otherwise the My Site URL. The three
 * host properties return that URL without trailing slashes, and the user id is built from the
 * domain and name passed to the base class.
 */
using System;
using System.Linq;
using System.Net.Http;
using NLog;
using System.Management.Automation;
using mireza.Migration.Core;
using Microsoft.SharePoint.Client;
using mireza.Common;
using Microsoft.SharePoint.Client.Sharing;


namespace mireza.Migration.ExchangeWS
{
    public class SharePointOnPremiseConfig : OneDriveConfigBase, IOneDriveConfig
    {
        private string rootWebUrl;
        private string rootSiteUrl;
        private string myWebSharePointHost;

        public SharePointOnPremiseConfig(string domainName, string importOrExportName, bool isSitesMigration,
            string mySiteUrl,          
            string sharePointTeamSiteUrl) : base(domainName, importOrExportName, isSitesMigration)
        {
            if (isSitesMigration)
            {
                rootWebUrl = sharePointTeamSiteUrl;
                rootSiteUrl = sharePointTeamSiteUrl;
                myWebSharePointHost = sharePointTeamSiteUrl;
            }
            else
            {
                rootSiteUrl = mySiteUrl;
                rootWebUrl = mySiteUrl;
                myWebSharePointHost = mySiteUrl;
            }
        }

        public string MySharePointDomain => rootSiteUrl.TrimEnd('/');
        public string MySharePointHost => myWebSharePointHost.TrimEnd('/');
        public string SharePointHost => rootWebUrl.TrimEnd('/');

        public string SharePointUserId
        {
            get
            {
                if (_importOrExportName.Contains("@"))
                    return _importOrExportName;
                else
                    return $"i:0#.w|{_domainName}\\{_importOrExportName}";
            }
        }

        public string UserEmail => string.Empty;
        public bool IsHybrid => false;
    }
}
