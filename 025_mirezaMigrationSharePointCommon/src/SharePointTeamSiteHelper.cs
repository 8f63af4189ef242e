/*
 * Turns one exported team site into a UserConfiguration entry and appends it to the caller's list.
 * The import target decides the naming: for an Office365 import the site becomes a team-site
 * object whose import name comes from its url, otherwise a mysite or cloud-storage object named
 * after the site. Only user and document processing are switched on.
 */
using mireza.Migration.Core;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using NLog;
using System.Collections.Generic;
using System.Linq;
using mireza.Common;

namespace mireza.Migration.SharePoint.Common
{
    public static class SharePointTeamSiteHelper
    {
        private static readonly NLog.Logger _logger = LogManager.GetLogger("SharePointTeamSiteHelper");

        public static void AddUserConfiguration(Configuration configuration,
            List<UserConfiguration> siteConfig, ISharePointTeamSiteExport siteDetail)
        {
            string teamSiteName;
            string teamSiteLastName = null;
            // For an Office365 import the given name is the literal "Username" and the site name
            // moves to FamilyName; otherwise FamilyName stays null.
            if (configuration.MigrationPlatformImport != MigrationPlatformImport.Office365)
            {
                teamSiteName = siteDetail.Name;
            }
            else
            {
                teamSiteName = "Username";
                teamSiteLastName = siteDetail.Name;

            }

            var userName = string.Empty;
            if (configuration.IsExchangeWsExport())
            {
                // With an import user and a url, the first two segments are dropped:
                // UserImportName "abc" and "personal/abc/Documents" give
                // "SharePoint_abc_Documents". An empty url leaves the import name empty.
                if (!string.IsNullOrEmpty(siteDetail.UserImportName) &&
                    configuration.MigrationPlatformImport == MigrationPlatformImport.Office365)
                {
                    if (!string.IsNullOrEmpty(siteDetail.ServerRelativeUrl))
                        userName = $"SharePoint_{siteDetail.UserImportName}_" +
                                   string.Join("/", siteDetail.ServerRelativeUrl.Split('/').Skip(2));
                }
                else
                {
                    // An empty url becomes "/" so the import name is not empty for an Office365
                    // import.
                    if (configuration.MigrationPlatformImport == MigrationPlatformImport.Office365)
                        userName = string.IsNullOrEmpty(siteDetail.ServerRelativeUrl)
                            ? "/"
                            : siteDetail.ServerRelativeUrl;
                    else
                        userName = siteDetail.Name;
                }
            }
            else
            {
                // SiteUrl must be non-null here. When it lies under the configured mysite url, the
                // whole ServerRelativeUrl is kept, since Join with a single string returns it
                // unchanged.
                if (siteDetail.SiteUrl.Contains(configuration.SharePointOnPremiseMySiteUrlExport + "/") &&
                     configuration.MigrationPlatformImport == MigrationPlatformImport.Office365)
                    userName =
                         $"SharePoint_{siteDetail.UserImportName}_" +
                         string.Join("/", siteDetail.ServerRelativeUrl);
                else
                {
                    if (configuration.MigrationPlatformImport == MigrationPlatformImport.Office365)
                        userName = string.IsNullOrEmpty(siteDetail.ServerRelativeUrl)
                            ? "/"
                            : siteDetail.ServerRelativeUrl;
                    else
                        userName = siteDetail.Name;
                }

            }

            // ExportObjectType is always TeamSite; ObjectType is TeamSite for Office365, OneDrive
            // for cloud-storage imports and SharePointTeamSitesMysite otherwise.
            siteConfig.Add(new UserConfiguration(configuration)
            {
                ObjectType = configuration.MigrationPlatformImport == MigrationPlatformImport.Office365 ?
                UserType.TeamSite
                : (configuration.IsCloudStorageImport() ? UserType.OneDrive : UserType.SharePointTeamSitesMysite),
                ExportObjectType = UserType.TeamSite,
                ExportName = siteDetail.SiteUrl,
                GivenName = teamSiteName,
                FamilyName = teamSiteLastName,
                ImportName = userName,
                ProcessMail = false,
                ProcessCalendar = false,
                ProcessContacts = false,
                ProcessUser = true,
                ProcessDocuments = true,
                ProcessNotes = false,
                ProcessSites = false,
                ProcessTasks = false,
                Password = PasswordGenerator.Generate(10)
            });

            _logger.Debug("Added site configuration from hidden mysite site: " + siteDetail);
        }

        /// <summary>
        /// Splits on single spaces: "alpha beta gamma" gives "alpha" and "beta gamma"; a one-word
        /// name gets "Unknown" as last name, and null or empty input gets "Unknown" for both.
        /// </summary>
        private static void GetNameParts(string name, out string firstName, out string lastName)
        {
            if (string.IsNullOrEmpty(name))
            {
                firstName = "Unknown";
                lastName = "Unknown";
                return;
            }

            string[] parts = name.Split(' ');
            firstName = parts[0];
            lastName = string.Join(" ",
                parts.Where((s, i) => i >= 1)).Trim();

            lastName = string.IsNullOrEmpty(lastName) ? "Unknown" : lastName;
        }
    }
}
