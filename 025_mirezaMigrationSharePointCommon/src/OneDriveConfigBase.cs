/*
 * Holds the domain, import or export name and target URLs of a OneDrive or SharePoint migration.
 * The domain and name are trimmed once at construction, with null staying null, and the sites flag
 * is fixed there and exposed as IsTeamSite.
 */
using mireza.Migration.SharePoint.Common.Interfaces;
using System;

namespace mireza.Migration.SharePoint.Common
{
    public class OneDriveConfigBase : IOneDriveConfigBase
    {
        protected string _authenticateUrl;
        protected string _importOrExportName;
        private readonly bool _isSitesMigration;

        public OneDriveConfigBase(string domainName, string importOrExportName, bool isSitesMigration)
        {
            _isSitesMigration = isSitesMigration;
            DomainName = domainName?.Trim();
            _importOrExportName = importOrExportName?.Trim();
        }

        #region Properties

        public string DomainName { get; set; }
        public string AuthenticateUrl
        {
            get
            {
                if (_authenticateUrl == null)
                {
                    return _authenticateUrl;
                }

                // The setter stores the raw value while reads drop trailing slashes, and TrimEnd
                // removes every one, so a URL ending in two slashes loses both.
                if (!_authenticateUrl.EndsWith("/"))
                {
                    return _authenticateUrl;
                }

                return _authenticateUrl.TrimEnd('/');
            }
            set { _authenticateUrl = value; }
        }

        public string ServerRelativeUrl { get; set; }
        public string ListTitle { get; set; }

        public bool IsTeamSite
        {
            get { return _isSitesMigration; }
        }

        #endregion
    }
}
