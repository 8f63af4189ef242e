using mireza.Common;
using mireza.Common.Logging;
using mireza.Migration.Core;
using mireza.Migration.Core.OneDriveSharePoint;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.SharePoint.Common.Interfaces;
using Microsoft.Graph;
using NLog;
using System.Linq;

namespace mireza.Migration.SharePoint.Common
{
    /// <summary>
    /// Resolves users and groups through Microsoft Graph and reports cache-loading progress to user
    /// statistics.
    /// </summary>
    public class MicrosoftGraphSharePointUserGroupManager : SharePointUserGroupManager, ISharePointUserGroupManager
    {
        private static readonly Logger logger = LogManager.GetLogger($"{nameof(cloud)}.{nameof(solutions)}.{nameof(Migration)}.{nameof(SharePoint)}.{nameof(Common)}.{nameof(MicrosoftGraphSharePointUserGroupManager)}");

        private readonly IGraphServiceReader graphService;
        private readonly IUserStatistics userStatistics;

        public MicrosoftGraphSharePointUserGroupManager(
            IGraphServiceReader graphServiceReader,
            IConfigurationResolver configurationResolver,
            IOneDriveCsom oneDriveCsom,
            IUserStatistics userStatistics,
            string userId) : 
            base(configurationResolver, oneDriveCsom, userId)
        {
            // graphServiceReader is not checked, although it is used right below.
            ThrowIf.Argument.IsNull(userStatistics, nameof(userStatistics));
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));

            this.graphService = graphServiceReader;
            this.userStatistics = userStatistics;

            // Both caches share one callback; the bool tells users from groups in the status text.
            this.graphService.InitialiseUsersCache(userId, onUserCacheUpdate);
            this.graphService.InitialiseGroupCache(userId, onUserCacheUpdate);
        }

        /// <summary>
        /// Attempt to resolve user via peoplepicker then by login
        /// </summary>
        /// <param name="mapping"></param>
        /// <returns></returns>
        private bool ResolveUser(UserGroupDetailed mapping)
        {
            // The email lookup result is ignored; only the login lookup decides the return value.
            TryResolvePeoplePickerValueForEmail(mapping.Email);
            return TryGetPeoplePickerByLogin(mapping.Login);
        }

        private void onUserCacheUpdate(int count, bool userCache)
        {
            this.userStatistics.UpdateStatus($"import {(userCache ? "users" : "groups")} from Azure Active Directory. Retrieved : {count}", MigrationState.InProgress);
        }
    }
}
