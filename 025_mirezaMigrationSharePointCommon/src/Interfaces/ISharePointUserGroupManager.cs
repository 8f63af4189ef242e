using System.Collections.Generic;

using UserGroup = Microsoft.SharePoint.Client.UserGroup;

using mireza.Migration.SharePoint.Common.Models;
using mireza.Migration.Core.OneDriveSharePoint;

namespace mireza.Migration.SharePoint.Common.Interfaces
{
    /// <summary>
    /// Caches SharePoint users, groups and site collection admins for the current site, mapping
    /// each login or name to its site id.
    /// </summary>
    public interface ISharePointUserGroupManager
    {
        /// <summary>
        ///     Gets the users groups.
        /// </summary>
        Dictionary<string, int> UsersGroups { get; }

        Dictionary<string, int> SiteCollectionAdmins { get; }

        /// <summary>
        ///     Gets the login such as email and gets it cached or from site server.
        /// </summary>
        /// <param name="login">The login.</param>
        /// <param name="peoplePicker"></param>
        /// <returns>
        ///   <c>true</c> if the people picker was found, <c>false</c> otherwise.
        /// </returns>
        bool TryGetPeoplePickerByLogin(string login, out PeoplePicker peoplePicker);

        /// <summary>
        /// Looks up the user or group and adds it to the site when absent; returns false when
        /// neither step yields a result.
        /// </summary>
        bool TryGetAddUserGroup(string userGroupIdEmail, string scope,out UserGroupDetailed userGroupDetailed, bool isPeoplePickerRequired=true);

        /// <summary>
        /// Clears all collections.
        /// </summary>
        void Clear(bool disposePeoplePicker = false);

        /// <summary>
        /// Switches the site.
        /// Gets the authenticate URL and creates a client context for it to talk to.
        /// </summary>
        void SetAuthenticateUrl(string authenticateUrl);
    }
}
