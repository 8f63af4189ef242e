/*
 * Extends the base configuration with the migration account's email and SharePoint Online user ID,
 * both derived on every read from the trimmed import or export name, the domain and the sites
 * flag. An address that fails email validation yields an empty string for both. ToString
 * serializes the object to JSON, which reads these getters too.
 */
using mireza.Common;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using Newtonsoft.Json;

namespace mireza.Migration.SharePoint.Common
{
    public class OneDriveConfig : OneDriveConfigBase, IOneDriveConfig
    {
        public OneDriveConfig(string domainName, string importOrExportName, bool isSitesMigration) : base(domainName, importOrExportName, isSitesMigration)
        {
        }

        #region Properties

        public string SharePointUserId
        {
            get
            {
                var userEmail = AsUserEmailHelper.ImportExportAsEmailAddress(_importOrExportName, DomainName, IsTeamSite);
                if (StringUtil.IsValidEmail(userEmail))
                {
                    return OneDriveHelper.SharePointOnlineUserId(userEmail);
                }
                return string.Empty;
            }
        }

        public string UserEmail
        {
            get
            {
                var email = AsUserEmailHelper.ImportExportAsEmailAddress(_importOrExportName, DomainName, IsTeamSite);
                if (StringUtil.IsValidEmail(email))
                {
                    return email;
                }
                return string.Empty;
            }
        }

        #endregion

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
