/*
 * Contract for SharePoint admin lookups. It checks a config's email against user ids and returns
 * an IOneDriveConfig, checks site collection admin status by URL, gives a config's OneDrive URL,
 * and maps users to team sites.
 */
using System.Collections.Generic;

namespace mireza.Migration.Core.OneDriveSharePoint.Interfaces
{
    public interface ISharePointAdminService
    {
        IOneDriveConfig CheckEmailIsUserId(bool isSitesMigration, IOneDriveConfig oneDriveConfig);
        bool IsSiteCollectionAdministrator(string url);
        string GetOneDriveSiteUrl(IOneDriveConfig oneDriveConfig);
        List<UserConfiguration> GetTeamSites(List<UserConfiguration> users);
    }
}
