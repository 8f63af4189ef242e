/*
 * Resolves a user or group identifier to a cached UserGroupDetailed record for SharePoint
 * permission work, and defines a serializable QueueException. TryGetAddUserGroup gets an email, id
 * and login name from InternalId. It then looks in the failure set and the result cache, and only
 * on a miss calls the people picker and builds the record. The result cache, the failure set and
 * the principal-id map are shared with the base class. All reads and writes happen under one lock
 * on UserGroup.
 */
using mireza.Migration.Core;
using mireza.Migration.Core.OneDriveSharePoint;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.SharePoint.Common.Interfaces;
using mireza.Migration.SharePoint.Common.Models;
using NLog;
using System;
using System.Linq;

namespace mireza.Migration.SharePoint.Common
{
    /// <summary>
    /// Used for basic authentication scenarios and the users/principals are present in the same tenant e.g. Same tenant Graph scenarios
    /// </summary>
    public class BasicAuthenticationSharePointUserGroupManager : SharePointUserGroupManager, ISharePointUserGroupManager
    {
        private static Logger log = LogManager.GetLogger("SmartSharePointUserGroupManager");

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="oneDriveCsom"></param>
        /// <param name="configurationResolver"></param>
        /// <param name="userId"></param>
        public BasicAuthenticationSharePointUserGroupManager(IOneDriveCsom oneDriveCsom, IConfigurationResolver configurationResolver, string userId)
                    : base(configurationResolver, oneDriveCsom, userId)
        {
        }

        /// <summary>
        /// Resolves the user or group through the people picker and caches the result
        /// </summary>
        /// <param name="userGroupIdEmail"></param>
        /// <param name="scope"></param>
        /// <param name="userGroupDetailed"></param>
        /// <param name="isPeoplePickerRequired"></param>
        /// <returns></returns>
        public bool TryGetAddUserGroup(string userGroupIdEmail, string scope, out UserGroupDetailed userGroupDetailed, bool isPeoplePickerRequired = true)
        {
            // Any exception thrown during resolution is logged and turned into a false return with
            // a null result, so callers only see success or failure.
            try
            {
                // Callers on the same manager are serialized, so the check-then-add on
                // UserGroupDetailed cannot race and Add cannot hit a duplicate key.
                lock (UserGroup)
                {
                    userGroupDetailed = null;
                    var (resolvedUserEmail, resolvedUserId, resolvedLoginName) = InternalId(userGroupIdEmail, scope);

                    // An identity that failed once returns false right away, without another
                    // people picker call.
                    if (FailedResolvedUsers.Contains(resolvedUserEmail))
                    {
                        return false;
                    }

                    if (UserGroupDetailed.ContainsKey(resolvedUserEmail))
                    {
                        userGroupDetailed = UserGroupDetailed[resolvedUserEmail];
                        return true;
                    }

                    // A people picker failure is remembered in FailedResolvedUsers, so every later
                    // call for the same resolved email fails fast at the check above.
                    if (TryResolvePeoplePickerValueForEmail(resolvedLoginName, out PeoplePicker peoplePickerValue) == false)
                    {
                        log.Warn("Missing people picker value {0} switching to hope this works", resolvedUserEmail);
                        FailedResolvedUsers.Add(resolvedUserEmail);
                        return false;
                    }

                    if (!UserGroupDetailed.ContainsKey(resolvedUserEmail))
                    {
                        // A principal id already in UsersGroups under the login name is reused.
                        // Otherwise it is looked up, and for User scope the name is first
                        // converted by ResolveUserOrGroupName.
                        var userPrincipalNameId = UsersGroups.ContainsKey(resolvedLoginName) ? UsersGroups[resolvedLoginName] : GetPrincipalId(ConfigurationResolver.IsSharePointMigrationApi, ResolveUserOrGroupName(resolvedLoginName, scope));
                        var userType = string.Empty;

                        // For any scope other than User, the text after the last pipe of the
                        // picker key becomes the user type. For example, a key "a|b|c" gives "c",
                        // and a key with no pipe leaves it empty.
                        if (!"User".Equals(scope, StringComparison.OrdinalIgnoreCase) && !String.IsNullOrEmpty(peoplePickerValue.Key))
                        {
                            var startingLetterIndex = peoplePickerValue.Key.LastIndexOf("|", StringComparison.OrdinalIgnoreCase);
                            if (startingLetterIndex != -1)
                            {
                                userType = peoplePickerValue.Key.Substring(startingLetterIndex + 1);
                            }
                        }
                        var peoplePicker = string.Empty;

                        // For User scope, the same suffix goes into peoplePicker instead, so at
                        // most one of userType and peoplePicker is non-empty.
                        if ("User".Equals(scope, StringComparison.OrdinalIgnoreCase) && !String.IsNullOrEmpty(peoplePickerValue.Key))
                        {
                            var startingLetterIndex = peoplePickerValue.Key.LastIndexOf("|", StringComparison.OrdinalIgnoreCase);
                            if (startingLetterIndex != -1)
                            {
                                peoplePicker = peoplePickerValue.Key.Substring(startingLetterIndex + 1);
                            }
                        }

                        userGroupDetailed = ResolveUserGroup(resolvedUserId, userType, peoplePickerValue.EntityData.Email, peoplePickerValue.DisplayText, userPrincipalNameId, resolvedUserEmail, peoplePicker);

                        // The record is cached under the resolved email, so later calls return it
                        // from the cache without another people picker call.
                        UserGroupDetailed.Add(resolvedUserEmail, userGroupDetailed);

                        return true;
                    }
                    userGroupDetailed = UserGroupDetailed[resolvedUserEmail];
                    return true;


                }
            }
            catch (Exception ex)
            {
                log.Error(ex, "Exception in caching TryGetAddUserGroup with user {0} of type {1}", userGroupIdEmail, scope);
                userGroupDetailed = null;
                return false;
            }
        }

        /// <summary>
        /// Build a full resolved group name
        /// </summary>
        /// <param name="resolveUserEmail"></param>
        /// <param name="scope"></param>
        /// <returns></returns>
        private static string ResolveUserOrGroupName(string resolveUserEmail, string scope)
        {
            // Only the exact, case-sensitive scope "User" is converted. Null, empty, other casings
            // and group scopes return the name unchanged.
            if (String.IsNullOrEmpty(scope) || (!scope.Equals("User")))
            {
                return resolveUserEmail;
            }
            return OneDriveHelper.SharePointOnlineUserId(resolveUserEmail);
        }
    }

    /// <summary>
    /// The standard exception constructors, including the protected serialization one, let this
    /// type be created with a message, with an inner exception, or restored from serialized data.
    /// </summary>
    [Serializable]
    public class QueueException : Exception
    {
        public QueueException() { }
        public QueueException(string message) : base(message) { }
        public QueueException(string message, Exception inner) : base(message, inner) { }
        protected QueueException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}
