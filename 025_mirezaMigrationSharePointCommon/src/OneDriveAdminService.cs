/*
 * Checks whether the configured admin account holds tenant-level SharePoint rights and uses the
 * answer to grant itself site collection admin rights. It also resolves a user's OneDrive URL and
 * gathers team sites and subsites into UserConfiguration entries. The global-admin answer is
 * worked out once, in the constructor, and is cached per domain in InternalSharePointCache. Under
 * modern authentication every admin check reports true without any CSOM call, and OneDrive URLs
 * come from Graph. Otherwise CSOM profile data is used. Shared lookups run through
 * MutexLocker.LockAndExecute, with keys that end in the configured domain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.OneDriveSharePoint;
using mireza.Migration.Core.OneDriveSharePoint.Csom;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.SharePoint.Common.Interfaces;
using NLog;

namespace mireza.Migration.SharePoint.Common
{
    public class OneDriveAdminService : IOneDriveAdminService
    {
        #region Private fields
        private readonly IConfigurationResolver _config;
        private readonly IOneDriveCsom _oneDriveCsom;
        private readonly IGraphServiceReader _graphServiceReader;
        /// <summary>
        /// Set only in the constructor. It stays false for on-premise SharePoint, because the check
        /// is skipped there.
        /// </summary>
        private readonly bool _isSiteGlobalAdministrator;
        private static readonly Logger Log = NLog.LogManager.GetLogger("OneDriveAdminService");
        #endregion

        #region Constructors
        public OneDriveAdminService(IOneDriveCsom oneDriveCsom, IConfigurationResolver configurationResolver, IGraphServiceReader graphServiceReader, bool forceCheckSiteGlobalAdministrator = false)
        {
            _config = configurationResolver;
            _oneDriveCsom = oneDriveCsom;
            _graphServiceReader = graphServiceReader;
            if (configurationResolver.IsSharePointOnPremise == false)
            {
                // Runs a live check or reads the cache during construction, so creating the
                // service can itself call SharePoint.
                _isSiteGlobalAdministrator = IsSiteGlobalAdministrator(forceCheckSiteGlobalAdministrator);
            }
        }
        #endregion

        public bool IsGlobalAdministrator
        {
            // Returns the value captured at construction. Later changes to the account's rights
            // are not seen by this instance.
            get { return _isSiteGlobalAdministrator; }
        }

        /// <summary>
        /// Under modern authentication this returns true at once and changes nothing. Otherwise
        /// only a global administrator can make the CSOM call. A non-global admin gets false with
        /// no exception, while a CSOM failure is logged and rethrown. The account added or removed
        /// is always the configured admin user, converted by SharePointOnlineUserId.
        /// </summary>
        public bool AddRemoveAdministratorCollection(string siteUrl, bool isAdmin, string domain)
        {
            if (_config.IsModernAuthentication)
            {
                return true;
            }

            var success = false;

            try
            {
                if (IsGlobalAdministrator)
                {
                    _oneDriveCsom.AddRemoveAdministrator(siteUrl, OneDriveHelper.SharePointOnlineUserId(_config.AdminUserName), isAdmin, _config.SharePointAdminUrl);
                    success = true;
                }
                else
                {
                    Log.Debug("Site {0} not Global Administrator {1} can not {2} admin rights", siteUrl, IsGlobalAdministrator, (isAdmin) ? "ADD" : "REMOVE");
                }
            }
            catch (Exception exc)
            {
                Log.Warn(exc, "Site {0} {1} Warning: Cannot {2} admin rights", siteUrl, exc.Message, (isAdmin) ? "ADD" : "REMOVE");
                throw;
            }

            return success;
        }

        public void CreatePersonalSiteEnqueueBulk(string user)
        {
            var usernameEmail = AsUserEmailHelper.ImportExportAsEmailAddress(user, _config.Domain);
            // The CSOM call takes a batch, so the single converted email is wrapped in a
            // one-element array.
            _oneDriveCsom.CreatePersonalSiteEnqueueBulk(_config.SharePointAdminUrl, new[] { usernameEmail });
        }

        /// <summary>
        /// Only UnauthorizedAccessException is turned into false. Any other CSOM exception reaches
        /// the caller.
        /// </summary>
        public bool IsSiteCollectionAdministrator(string url)
        {
            if (_config.IsModernAuthentication)
            {
                return true;
            }

            var result = false;

            try
            {
                result = _oneDriveCsom.IsSiteAdmin(url);
            }
            catch (UnauthorizedAccessException exc)
            {
                Log.Warn(exc, exc.Message ?? string.Empty);
            }

            Log.Debug("Site {0} IsSiteAdmin {1} ", url, result);

            return result;
        }

        /// <summary>
        /// Normalises the config through CheckEmailIsUserId first, so later lookups use the
        /// profile's own account name. Then it takes the Graph drive path or the CSOM profile path.
        /// Every failure is logged and rethrown.
        /// </summary>
        public string GetOneDriveSiteUrl(IOneDriveConfig oneDriveConfig)
        {
            try
            {
                MutexLocker.LockAndExecute(() => { oneDriveConfig = CheckEmailIsUserId(false, _config.SharePointAdminUrl, oneDriveConfig); }, "GetOneDriveSiteUrl" + _config.Domain);

                // Modern authentication alone is not enough: when no Graph reader was supplied,
                // the code falls through to the CSOM path.
                if (_config.IsModernAuthentication && _graphServiceReader != null)
                {
                    //Get from Drive
                    var siteUrl = MutexLocker.LockAndExecute<string>(() => _graphServiceReader.GetUserDrive(oneDriveConfig.UserEmail, true), "GetOneDrive" + _config.Domain);

                    return siteUrl;
                }

                PersonPropertiesCsom onedrive = null;
                MutexLocker.LockAndExecute(() => { onedrive = _oneDriveCsom.GetOneDrive(_config.SharePointMyUrl, oneDriveConfig.SharePointUserId); }, "GetOneDrive" + _config.Domain);
                if (onedrive != null)
                {
                    // The check applies only when the PersonalSpace property is present. If the
                    // property is missing, PersonalUrl is returned unchecked.
                    if (onedrive.UserProfileProperties.ContainsKey(OneDriveHelper.PersonalSpace))
                    {
                        var value = onedrive.UserProfileProperties[OneDriveHelper.PersonalSpace];
                        if (string.IsNullOrEmpty(value) || OneDriveHelper.NoValue.Equals(value))
                        {
                            throw new Exception(string.Format(
                                "User {0} the personal site has NOT been created yet! This must be done first in order to export data from such user.", oneDriveConfig.UserEmail));
                        }
                    }
                }
                else
                {
                    throw new Exception("OneDrive personal site undefined.");
                }

                return onedrive.PersonalUrl;
            }
            catch (Exception exc)
            {
                Log.Warn(exc, "OneDrive GetOneDrive {0}", exc.Message);
                throw;
            }
        }

        /// <summary>
        /// Looks up the profile account for the email. If that account carries the membership
        /// claims prefix and differs from the email, ignoring case, a new OneDriveConfig is built
        /// from it. In every other case the config that was passed in is returned unchanged.
        /// </summary>
        public IOneDriveConfig CheckEmailIsUserId(bool isSitesMigration, string sharePointAdminUrl, IOneDriveConfig oneDriveConfig)
        {
            Log.Debug("CheckEmailIsUserId {0}", oneDriveConfig.UserEmail);

            //Correct AD user namespace
            var owner = _oneDriveCsom.GetPersonPropertiesFromEmail(_config.SharePointMyUrl, oneDriveConfig.UserEmail);
            if (!string.IsNullOrEmpty(owner))
            {
                Log.Debug("UserProfileValue Account {0}", owner);
                if (owner.IndexOf(@"i:0#.f|membership|", StringComparison.OrdinalIgnoreCase) != -1)
                {
                    // The claims prefix is 18 characters long. For example,
                    // "i:0#.f|membership|alias@domain" becomes "alias@domain", which is then
                    // compared with UserEmail.
                    owner = owner.Substring(18);
                    if (!string.Equals(owner, oneDriveConfig.UserEmail, StringComparison.InvariantCultureIgnoreCase))
                    {
                        Log.Debug("Email checked for {0} is '{1}'", oneDriveConfig.UserEmail, owner);
                        // isSitesMigration is used only here, when a replacement config is built.
                        return new OneDriveConfig(oneDriveConfig.DomainName, owner, isSitesMigration);
                    }
                }
            }
            else
            {
                Log.Debug("UserProfileValue Account is null");
            }

            return oneDriveConfig;
        }

        /// <summary>
        /// Under modern authentication this returns true. Otherwise it reads
        /// InternalSharePointCache for the domain and runs a live IsAuthorised check only when the
        /// cached email differs from the key. The result and the plain email are then saved.
        /// </summary>
        public bool IsSiteGlobalAdministrator(bool forceCheckSiteGlobalAdministrator = false)
        {
            if (_config.IsModernAuthentication)
            {
                return true;
            }

            var isSiteGlobalAdministrator = false;

            MutexLocker.LockAndExecute(() =>
            {
                var domain = _config.Domain;
                var userEmail = AsUserEmailHelper.ImportExportAsEmailAddress(_config.AdminUserName, _config.Domain);
                var key = userEmail;
                if (forceCheckSiteGlobalAdministrator)
                {
                    // Appending a fresh Guid makes the key unequal to any cached email, which
                    // forces a live check. The cache still stores the plain email, so later
                    // non-forced calls hit it.
                    key = key + Guid.NewGuid().ToString();
                }
                var internalSharePointCache = new InternalSharePointCache(_config.Configuration, domain);
                internalSharePointCache.Load();

                if (key.Equals(internalSharePointCache.GlobalAdministratorEmail) == false)
                {
                    Log.Debug("Checking if site {0} is admin", _config.SharePointAdminUrl);
                    isSiteGlobalAdministrator = _oneDriveCsom.IsAuthorised(_config.SharePointAdminUrl);
                    Log.Debug("Site {0} IsSiteGlobalAdministrator {1} ", _config.SharePointAdminUrl, isSiteGlobalAdministrator);

                    internalSharePointCache.IsGlobalAdministrator = isSiteGlobalAdministrator;
                    internalSharePointCache.GlobalAdministratorEmail = userEmail;
                    internalSharePointCache.Save();
                }
                else
                {
                    isSiteGlobalAdministrator = internalSharePointCache.IsGlobalAdministrator;
                    Log.Debug("Site {0} IsSiteGlobalAdministrator {1} (cached)", _config.SharePointAdminUrl, isSiteGlobalAdministrator);
                }
            }, "GetOneDriveAdminUrl" + _config.Domain);

            return isSiteGlobalAdministrator;
        }

        /// <summary>
        /// Subsites under SharePointUrl are collected first, then site collections. The same list
        /// serves as output and as the duplicate check for the second pass. An exception escaping
        /// either pass is logged, and whatever was collected so far is returned.
        /// </summary>
        public List<UserConfiguration> GetTeamSites(List<UserConfiguration> users)
        {
            var sitesWithAccessDenied = new List<UserConfiguration>();

            try
            {
                Log.Debug("Get SiteCollections and SubSites");

                // GetSubSites
                GetSubsSitesTeams(sitesWithAccessDenied);

                // GetSiteCollections
                GetSiteCollectionsTeams(sitesWithAccessDenied);
            }
            catch (Exception exc)
            {
                Log.Warn(exc, "Error get SiteCollections {0}", exc.Message);
            }

            return sitesWithAccessDenied;
        }

        /// <summary>
        /// The site collection list comes from the admin URL worked out from the export settings.
        /// Entries with an empty Title or Url are dropped before processing.
        /// </summary>
        private void GetSiteCollectionsTeams(List<UserConfiguration> sitesWithAccessDenied)
        {
            var sites = _oneDriveCsom.GetSiteCollections(OneDriveHelper.GetCheckSharePointAdminUrl(_config.Configuration.ExchangeWsDomainNameExport, _config.Configuration.SharePointHybridExport, _config.Configuration.SharePointAdminUrlExport))
                .Where(s => !(string.IsNullOrEmpty(s.Title) || string.IsNullOrEmpty(s.Url)));

            foreach (var site in sites)
            {
                // A malformed URL makes this constructor throw. That ends the whole loop, and the
                // exception is caught in GetTeamSites.
                var absoluteUri = new Uri(site.Url);

                // The path is URL-decoded, so "/sites/My%20Team" becomes "/sites/My Team".
                var team = new SharePointTeamSiteExport(HttpUtility.UrlDecode(absoluteUri.PathAndQuery), site.Title)
                {
                    SiteUrl = site.Url
                };

                // A site is skipped when an existing entry's ExportName matches its URL, ignoring
                // case. This stops entries already added in the subsite pass from being added
                // twice.
                if (sitesWithAccessDenied.Any(u => u.ExportName.Equals(site.Url, StringComparison.OrdinalIgnoreCase)))
                {
                    continue;
                }

                SharePointTeamSiteHelper.AddUserConfiguration(_config.Configuration, sitesWithAccessDenied, team);

                var subItems = new Dictionary<string, ISharePointTeamSiteExport>();

                Log.Debug("SubSiteCollections");
                try
                {
                    // A failure here is logged for this site only, and the loop goes on with the
                    // next site collection.
                    _oneDriveCsom.GetSubSiteCollections(site.Url, subItems);

                    // This filter tests each subsite's URL, so subsites that are already listed
                    // are skipped.
                    foreach (var subTeam in subItems.Where(u => !sitesWithAccessDenied.Any(uu => uu.ExportName.Equals(u.Key, StringComparison.OrdinalIgnoreCase))))
                    {
                        SharePointTeamSiteHelper.AddUserConfiguration(_config.Configuration, sitesWithAccessDenied, subTeam.Value);
                    }
                }
                catch (Exception exc)
                {
                    Log.Warn(exc, "Error cannot GetSubSiteCollections {0}", exc.Message);
                }
            }
        }

        /// <summary>
        /// Collects entries under SharePointUrl, keeping subsites and dropping
        /// SharePointTeamSiteBase entries whose SubSite flag is false. A failure on one entry is
        /// logged and the rest continue. A failure of the lookup itself is logged and leaves the
        /// list unchanged.
        /// </summary>
        private void GetSubsSitesTeams(List<UserConfiguration> sitesWithAccessDenied)
        {
            try
            {
                var subItems = new Dictionary<string, ISharePointTeamSiteExport>();

                Log.Debug("GetTeamSites");
                _oneDriveCsom.GetSubSiteCollections(_config.SharePointUrl, subItems, true);

                foreach (var subTeamKey in subItems.Select(s => !string.IsNullOrEmpty(s.Key) ? s.Key : string.Empty))
                {
                    try
                    {
                        if (!subItems.ContainsKey(subTeamKey))
                        {
                            continue;
                        }

                        var subTeam = subItems[subTeamKey];

                        // Entries that do not derive from SharePointTeamSiteBase have no SubSite
                        // flag to test, so they are always added.
                        if (subTeam is SharePointTeamSiteBase && ((SharePointTeamSiteBase)subTeam).SubSite == false)
                        {
                            continue;
                        }

                        SharePointTeamSiteHelper.AddUserConfiguration(_config.Configuration, sitesWithAccessDenied, subTeam);
                    }
                    catch (Exception exc)
                    {
                        Log.Warn(exc, "Error cannot GetSubSiteCollections {0} {1}", subTeamKey, exc.Message);
                    }
                }
            }
            catch (Exception exc)
            {
                Log.Warn(exc, "Error get SiteCollections {0}", exc.Message);
            }
        }

        /// <summary>
        /// Returns quietly when the account is already a site collection admin, as is always so
        /// under modern authentication. A global admin tries to add itself and throws if that
        /// returns false. A non-global admin throws at once. Exceptions from
        /// AddRemoveAdministratorCollection propagate unchanged.
        /// </summary>
        public void CheckSiteCollectionPermissions(string url)
        {
            var admin = IsSiteCollectionAdministrator(url);
            if (!admin)
            {
                if (IsGlobalAdministrator)
                {
                    admin = AddRemoveAdministratorCollection(url, true, _config.AdminUserName);
                }

                if (!admin && !IsGlobalAdministrator)
                {
                    throw new Exception("The user " + _config.AdminUserName + " is not Site Collection Administrator of " + url + ". Please make this user Site Collection Administrator manually.");
                }

                if (!admin && IsGlobalAdministrator)
                {
                    throw new Exception("The user " + _config.AdminUserName + " is Global Administrator, but failed to set as Site Collection Administrator of " + url + ". Please make this user Site Collection Administrator manually.");
                }
            }
        }
    }
}
