/*
 * Caches a SharePoint site's groups and visible users in one case-insensitive name-to-id map,
 * records which users are site admins, and hands out principal ids, either from a local counter
 * seeded with the largest cached id or from a remote EnsureUser call. People-picker entries are
 * found through a SQLite-backed store first, then by e-mail match over stored values, then by a
 * remote query whose empty-typed results are remembered as failures. SetAuthenticateUrl must run
 * first: GetAuthenticateUrl, and with it every remote people-picker query, throws until it has.
 * ResolveUserGroup and InternalId build the detailed records and internal ids used to place
 * principals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using mireza.Migration.SharePoint.Common.Models;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.OneDriveSharePoint;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using Newtonsoft.Json;
using NLog;

namespace mireza.Migration.SharePoint.Common {

    public abstract class SharePointUserGroupManager {

        protected readonly IConfigurationResolver ConfigurationResolver;

        protected readonly string DefaultUser;

        /// <summary>
        /// Holds the keys of picker entries that came back with no EntityType; an e-mail found here
        /// skips the remote query. Membership is checked against the e-mail passed in, while the
        /// entries added are picker keys.
        /// </summary>
        protected readonly HashSet<string> FailedResolvedUsers;

        protected readonly IOneDriveCsom OneDriveCsom;

        /// <summary>
        /// Persistent store opened per userId; only Clear empties it.
        /// </summary>
        protected readonly SqliteBackedDictionary<UserGroupDetailed> UserGroupDetailed;

        protected static readonly object UserGroup = new object();
        private static readonly Logger Logger = LogManager.GetLogger(typeof(SharePointUserGroupManager).FullName);

        /// <summary>
        /// Set only by SetAuthenticateUrl; GetPrincipalId reads it directly, without the set-flag
        /// check.
        /// </summary>
        protected string _authenticateUrl;

        #region Properties

        /// <summary>
        /// Entries added by AddMissedPeoplePicker are stored under a lower-cased key.
        /// </summary>
        readonly SqliteBackedDictionary<PeoplePicker> _peoplePickers;

        /// <summary>
        /// Guards GetAuthenticateUrl so that remote resolution cannot run before the site data is
        /// loaded.
        /// </summary>
        private bool _authenticateUrlSet;

        /// <summary>
        /// Seeded with the largest id in UsersGroups and advanced atomically. For example, cached
        /// ids 3, 7 and 12 give a seed of 12, so the next migration-API call returns 13.
        /// </summary>
        int _principalId;

        /// <summary>
        ///     Name of the user, group in the SharePoint site, dictionary stores also the principal id currently used by this
        ///     account
        /// </summary>
        readonly Dictionary<string, int> _usersGroups = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Exposes the live map, not a copy. Group keys are built with Constants.GroupLogin, and
        /// user keys are raw login names.
        /// </summary>
        public Dictionary<string, int> UsersGroups
        {
            get { return _usersGroups; }
        }

        readonly Dictionary<string, int> _siteCollectionAdmins = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Keys are the user's login with Constants.LoginClaims prepended; values are the user ids.
        /// </summary>
        public Dictionary<string, int> SiteCollectionAdmins
        {
            get { return _siteCollectionAdmins; }
        }

        #endregion Properties

        /// <summary>
        /// Both SQLite stores are opened with the same userId. DefaultUser, the configured admin
        /// name, stands in for empty names in InternalId.
        /// </summary>
        protected SharePointUserGroupManager(IConfigurationResolver configurationResolver, IOneDriveCsom oneDriveCsom, string userId)
        {
            ThrowIf.Argument.IsNull(configurationResolver, nameof(configurationResolver));
            ThrowIf.Argument.IsNull(oneDriveCsom, nameof(oneDriveCsom));
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));

            ConfigurationResolver = configurationResolver;
            OneDriveCsom = oneDriveCsom;
            DefaultUser = configurationResolver.AdminUserName;
            UserGroupDetailed = new SqliteBackedDictionary<UserGroupDetailed>(ConfigurationResolver.Configuration, userId,
                                                                              Constants.UserGroupsSqlFileName);
            _peoplePickers = new SqliteBackedDictionary<PeoplePicker>(ConfigurationResolver.Configuration, userId,
                                                                      Constants.PeoplePickersSqlFileName);

            FailedResolvedUsers = new HashSet<string>();
        }

        /// <summary>
        /// People pickers survive unless asked for. UsersGroups, SiteCollectionAdmins and
        /// FailedResolvedUsers are never reset here.
        /// </summary>
        public void Clear(bool clearPeoplePicker = false)
        {
            if (clearPeoplePicker)
            {
                _peoplePickers?.Clear();
            }
            UserGroupDetailed?.Clear();
        }

        /// <summary>
        /// Both loaders add only keys that are missing and swallow their own errors, so a failed
        /// load still sets the flag, leaving a partial map. A repeat call adds to the existing map
        /// rather than replacing it.
        /// </summary>
        public void SetAuthenticateUrl(string authenticateUrl)
        {
            ThrowIf.Argument.IsEmpty(authenticateUrl, nameof(authenticateUrl));

            GetSharePointSiteGroups(authenticateUrl);
            GetSiteUsers(authenticateUrl);
            // DefaultIfEmpty(0) keeps Max from throwing when nothing loaded, so the counter then
            // starts at 0 and the first id handed out is 1.
            _principalId = _usersGroups.Select(_ => _.Value).DefaultIfEmpty(0).Max();
            Logger.Trace("PrincipalId initial value {0}", _principalId);
            _authenticateUrl = authenticateUrl;
            _authenticateUrlSet = true;
        }

        /// <summary>
        ///     Gets the PeoplePicker value for login name
        /// </summary>
        /// <param name="login">Principal Login username</param>
        /// <param name="peoplePicker">out, value</param>
        /// <returns>True if value is not null</returns>
        public bool TryGetPeoplePickerByLogin(string login, out PeoplePicker peoplePicker)
        {
            return GetPeoplePickerByLogin(login, out peoplePicker);
        }

        /// <summary>
        ///     Gets the PeoplePicker value for login name
        /// </summary>
        /// <param name="login">Principal Login username</param>
        protected bool TryGetPeoplePickerByLogin(string login)
        {
            return GetPeoplePickerByLogin(login, out var _);
        }

        /// <summary>
        /// Lookup runs in three stages: exact key, then an e-mail match on stored values after the
        /// claims prefix is stripped, then remote resolution with the unstripped login. An
        /// exception is logged and the result of the first lookup, false, is returned.
        /// </summary>
        private bool GetPeoplePickerByLogin(string login, out PeoplePicker peoplePicker)
        {
            if (String.IsNullOrEmpty(login))
            {
                peoplePicker = null;
                return false;
            }

            var value = _peoplePickers.TryGetValue(login, out peoplePicker);
            try
            {
                if (!value)
                {
                    var principalName = login.Replace(Constants.LoginClaims, String.Empty);
                    Logger.Debug("looking peoplepickers for '{0}' {1}", principalName, login);

                    // Linear scan of every stored picker, ignoring case and tolerating null
                    // entries or EntityData.
                    peoplePicker = _peoplePickers.Values.FirstOrDefault(_ => String.Compare(_?.EntityData?.Email, principalName, StringComparison.OrdinalIgnoreCase) == 0);
                    if (peoplePicker == null)
                    {
                        return TryResolvePeoplePickerValueForEmail(login, out peoplePicker);
                    }

                    return peoplePicker != null;
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, "SearchForPrincipals us:{0} err:{1}", "unknown", e.Message);
            }
            return value;
        }

        /// <summary>
        /// An existing entry is never overwritten, and a picker with no key is dropped silently.
        /// </summary>
        private void AddMissedPeoplePicker(PeoplePicker pik)
        {
            var key = pik.Key?.ToLower();
            Logger.Trace("AddMissedPeoplePicker " + key);

            if (String.IsNullOrEmpty(key))
            {
                return;
            }
            if (!_peoplePickers.ContainsKey(key))
            {
                _peoplePickers.Add(key, pik);
                Logger.Trace("Add login to people pickers " + key);
            }
        }

        /// <summary>
        ///     Returns authenticate url for on-premise or e5 office 365 users
        /// </summary>
        protected string GetAuthenticateUrl()
        {
            if (!_authenticateUrlSet)
            {
                throw new Exception("BaseUri not set, please, call method SetAuthenticateUrl for initializing this dictionary");
            }

            return _authenticateUrl;
        }

        /// <summary>
        ///     Returns principal id for new user for inserting it in SharePoint site
        /// </summary>
        protected int GetPrincipalId(bool isSharePointMigrationApi, string sharePointUserId)
        {
            if (isSharePointMigrationApi)
            {
                return Interlocked.Increment(ref _principalId);
            }
            try
            {
                return OneDriveCsom.EnsureUser(_authenticateUrl, sharePointUserId);
            }
            catch (Exception e)
            {
                Logger.Error("GetPrincipalId {0} {1} EnsureUser", sharePointUserId, e.Message);
            }
            return 0;
        }

        /// <summary>
        /// Returns (internalId, scope, name). An empty input becomes DefaultUser. If the name
        /// already holds the separator, it is split at the last occurrence, and the scope found
        /// there overrides the argument. For example, "bob" with scope "x" yields
        /// "bob"+separator+"x", while "bob"+separator+"y" yields itself, "y" and "bob".
        /// </summary>
        protected (string, string, string) InternalId(string userGroupIdEmail, string scope)
        {
            string name = GetDefaultNameIfEmpty(userGroupIdEmail);
            DomainReplacer.ReplaceDomainAddreses(ref name, DomainReplacementType.AttributeMask, ConfigurationResolver.Configuration, null);
            string internalId;
            var lastIndexOf = name.LastIndexOf(Constants.SpecialSeparator, StringComparison.OrdinalIgnoreCase);
            if (lastIndexOf != -1)
            {
                internalId = name;
                // The scope starts one character past the separator's position.
                scope = name.Substring(lastIndexOf + 1);
                name = name.Substring(0, lastIndexOf);
            }
            else
            {
                internalId = $"{name}{Constants.SpecialSeparator}{scope}";
            }
            return (internalId, scope, name);
        }

        /// <summary>
        ///     Resolves group internal id from prepared properties and email of the user, sets the definitive location
        ///     on sharepoint site, the group has e-mail microsoftGroup or appId, or user with its email address
        /// </summary>
        protected UserGroupDetailed ResolveUserGroup(string scope, string uniqueId, string email, string displayName,
                                                     int principalId, string key, string userPrincipalName)
        {
            ThrowIf.Argument.IsNull(scope, nameof(scope));
            ThrowIf.Argument.IsNull(key, nameof(key));
            // Falls back to the display name when there is no e-mail, so the internal id is never
            // built from an empty address.
            string internalId = $"{(String.IsNullOrEmpty(email) ? displayName : email)}{Constants.SpecialSeparator}{scope}";
            UserGroupDetailed userGroupDetailed = new UserGroupDetailed()
            {
                Email = email ?? string.Empty,
                PrincipalId = principalId.ToString(),
                DisplayName = displayName,
                InternalId = internalId,
                Scope = scope,
                UniqueId = uniqueId
            };
            // Each scope has its own login form; any scope not listed throws instead of returning
            // a record.
            switch (scope)
            {
                case Constants.MsTeams:
                case MappingItem.AzureMsTeams:
                    userGroupDetailed.Login = $"{Constants.PrefixTeam}{uniqueId}";
                    break;

                case Constants.MicrosoftGroup:
                    userGroupDetailed.Login = $"{Constants.PrefixMicrosoftGroup}{uniqueId}";
                    break;

                case MappingItem.AzureUser:
                    userGroupDetailed.Login = OneDriveHelper.SharePointOnlineUserId(userPrincipalName);
                    break;

                case MappingItem.PrincipalName:
                    userGroupDetailed.Login = displayName;
                    break;

                default:
                    throw new Exception($"{scope} is an unknown scope, api 'getUser'");
            }

            // Other scopes need only a login. PrincipalName also needs a non-zero id, so a failed
            // EnsureUser (id 0) makes this return null.
            if (!String.IsNullOrEmpty(userGroupDetailed.Login) && !MappingItem.PrincipalName.Equals(scope))
            {
                return userGroupDetailed;
            }
            else if (!String.IsNullOrEmpty(userGroupDetailed.Login) && MappingItem.PrincipalName.Equals(scope) && principalId != 0)
            {
                return userGroupDetailed;
            }
            Logger.Trace("login with null or principalId = 0 at grouup {0}, key {1}, principalId {2}", userGroupDetailed.Login, key, principalId);
            return null;
        }

        protected bool TryResolvePeoplePickerValueForEmail(string resolvedEmail, out PeoplePicker userGroupToProcess)
        {
            return ResolvePeoplePickerValueForEmail(resolvedEmail, out userGroupToProcess);
        }

        protected bool TryResolvePeoplePickerValueForEmail(string resolvedEmail)
        {
            return ResolvePeoplePickerValueForEmail(resolvedEmail, out var _);
        }

        /// <summary>
        /// Checks the store, then the failure set, then queries the site. Entries without an
        /// EntityType are dropped and remembered, and the first surviving entry is stored and
        /// returned.
        /// </summary>
        private bool ResolvePeoplePickerValueForEmail(string resolvedEmail, out PeoplePicker userGroupToProcess)
        {
            if (_peoplePickers.TryGetValue(resolvedEmail, out var value))
            {
                userGroupToProcess = value;
                return true;
            }
            if (FailedResolvedUsers.Contains(resolvedEmail))
            {
                userGroupToProcess = null;
                return false;
            }
            // GetAuthenticateUrl throws here if SetAuthenticateUrl has not run.
            var pickerEntities = OneDriveCsom.ResolvePeoplePickerValueForEmail(GetAuthenticateUrl(), new List<string> { resolvedEmail });
            Logger.Debug("peoplepickerjson '{0}'", pickerEntities);
            // An empty reply is not recorded as a failure, so the same e-mail is queried again
            // next time.
            if (string.IsNullOrEmpty(pickerEntities))
            {
                userGroupToProcess = null;
                return false;
            }
            var nv = JsonConvert.DeserializeObject<List<PeoplePicker>>(pickerEntities);
            if (nv == null || !nv.Any())
            {
                Logger.Debug("peoplepicker for all is unresolved:" + resolvedEmail);
                userGroupToProcess = null;
                return false;
            }

            // Iterates backwards so that RemoveAt does not shift entries not yet visited.
            for (var index = nv.Count - 1; index >= 0; index--)
            {
                var nt = nv[index];
                if (string.IsNullOrEmpty(nt.EntityType))
                {
                    Logger.Warn("peoplepicker for '{0}' is unresolved {1}", resolvedEmail, nt.Key);
                    FailedResolvedUsers.Add(nt.Key);
                    nv.RemoveAt(index);
                }
            }

            if (!nv.Any())
            {
                userGroupToProcess = null;
                return false;
            }
            userGroupToProcess = nv.First();

            AddMissedPeoplePicker(userGroupToProcess);
            return true;
        }

        private string GetDefaultNameIfEmpty(string name)
        {
            if (!String.IsNullOrEmpty(name))
            {
                return name;
            }
            return DefaultUser;
        }

        /// <summary>
        /// Keys combine login name and principal type through Constants.GroupLogin. The first id
        /// seen for a key is kept. A null list is thrown and caught inside this method, leaving the
        /// map unchanged.
        /// </summary>
        protected void GetSharePointSiteGroups(string authenticateUrl)
        {
            try
            {
                var groups = OneDriveCsom.GetSiteSharePointGroups(authenticateUrl);
                if (groups == null)
                {
                    throw new Exception("Group list is null");
                }
                Logger.Debug("loading groups from groups");
                foreach (var group in groups)
                {
                    var key = string.Format(Constants.GroupLogin, group.LoginName, group.PrincipalType);
                    if (!UsersGroups.ContainsKey(key))
                    {
                        UsersGroups.Add(key, group.Id);
                    }
                }

                Logger.Debug("Site Group count {0}", UsersGroups.Count);
            }
            catch (Exception e)
            {
                Logger.Warn(e, "GetSiteGroups failed {0}", e.Message);
            }
        }

        /// <summary>
        /// A user is skipped when IsHiddenInUi is present, non-null, and either true or not
        /// parsable as a boolean: "True" and "yes" skip, and "False" keeps. Admins are recorded
        /// only for newly added logins whose IsSiteAdmin parses as true.
        /// </summary>
        protected void GetSiteUsers(string authenticateUrl)
        {
            try
            {
                Logger.Debug("loading groups from users");
                var siteSharePointUsers = OneDriveCsom.GetSiteUsers(authenticateUrl);
                if (siteSharePointUsers == null)
                {
                    throw new Exception("User list is null");
                }
                foreach (var user in siteSharePointUsers.Where(_ => _.FieldValues != null))
                {
                    if (user.FieldValues.ContainsKey(Constants.IsHiddenInUi))
                    {
                        var isHidden = user.FieldValues[Constants.IsHiddenInUi];
                        // Any exception in the loop stops the rest of the users from being read
                        // and is logged as a warning.
                        if (isHidden != null && (!Boolean.TryParse(isHidden.ToString(), out var parse) || parse))
                        {
                            continue;
                        }
                    }
                    string loginProperty = null;
                    if (user.FieldValues.ContainsKey(Constants.LoginName))
                    {
                        loginProperty = user.FieldValues[Constants.LoginName] as string;
                    }

                    if (!string.IsNullOrEmpty(loginProperty) && !UsersGroups.ContainsKey(loginProperty))
                    {
                        UsersGroups.Add(loginProperty, user.UserId);

                        if (user.FieldValues.ContainsKey(Constants.IsSiteAdmin))
                        {
                            var isSiteAdmin = user.FieldValues[Constants.IsSiteAdmin];
                            if (isSiteAdmin != null && Boolean.TryParse(isSiteAdmin.ToString(), out var bit) && bit)
                            {
                                SiteCollectionAdmins.Add(Constants.LoginClaims + loginProperty, user.UserId);
                            }
                        }
                    }
                }

                Logger.Debug("Site Group count {0}", UsersGroups.Count);
            }
            catch (Exception e)
            {
                Logger.Warn(e, "SiteUsers failed with message {0}", e.Message);
            }
        }
    }
}
