/*
 * Declares the administrative operations that the OneDrive and SharePoint migration relies on.
 * These cover checking global and site collection administrator rights, granting or removing site
 * collection admin, creating personal sites in bulk, and resolving OneDrive and team site
 * addresses from user configuration. No implementation is given here.
 */
namespace mireza.Migration.Core.OneDriveSharePoint.Interfaces {
    using System.Collections.Generic;

    public interface IOneDriveAdminService {
        IOneDriveConfig CheckEmailIsUserId(
            bool isSitesMigration,
            string sharePointAdminUrl,
            IOneDriveConfig oneDriveConfig);

        bool IsSiteCollectionAdministrator(string url);

        bool IsGlobalAdministrator { get; }

        bool AddRemoveAdministratorCollection(
            string siteUrl,
            bool isAdmin,
            string domain);

        void CheckSiteCollectionPermissions(string url);

        void CreatePersonalSiteEnqueueBulk(string user);

        string GetOneDriveSiteUrl(IOneDriveConfig oneDriveConfig);

        List<UserConfiguration> GetTeamSites(List<UserConfiguration> users);

        bool IsSiteGlobalAdministrator(bool forceCheckSiteGlobalAdministrator = false);
    }
}
