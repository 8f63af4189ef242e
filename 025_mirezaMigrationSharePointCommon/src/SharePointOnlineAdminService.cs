/*
 * Lists migratable SharePoint Online team sites and finds a user's OneDrive location, using the
 * Graph and CSOM readers passed to the constructor. GetOneDriveSiteUrl first swaps the configured
 * email for the directory's user principal name through CheckEmailIsUserId, then asks Graph for
 * that user's drive. GetTeamSites fills one shared list in two passes: first sub-sites under the
 * configured SharePoint URL, then site collections from the admin URL with their own sub-sites. It
 * swallows failures, so callers get whatever was gathered. Configuration, domain and URLs all come
 * from the configuration resolver.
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
using JetBrains.Annotations;
using NLog;
using mireza.Migration.SharePoint.Common.Interfaces;


namespace mireza.Migration.SharePoint.Common
{
    /// <summary>
    /// Represents the SharePoint Online service.
    /// </summary>
    public class SharePointOnlineAdminService : ISharePointAdminService
    {
        private readonly IConfigurationResolver _configurationResolver;
        private readonly IOneDriveCsom _oneDriveCsom;
        private readonly IGraphServiceReader _graphServiceReader;

        /// <summary>
        /// SharePointOnlineAdminService constructor
        /// </summary>
        /// <param name="oneDriveCsom">Onedrive csom</param>
        /// <param name="configurationResolver">Authentification class</param>
        /// <param name="graphServiceReader">Graph service reader</param>
        public SharePointOnlineAdminService([NotNull] IOneDriveCsom oneDriveCsom,
            [NotNull] IConfigurationResolver configurationResolver, [NotNull] IGraphServiceReader graphServiceReader)
        {
            ThrowIf.Argument.IsNull(oneDriveCsom, nameof(oneDriveCsom));
            ThrowIf.Argument.IsNull(configurationResolver, nameof(configurationResolver));
            ThrowIf.Argument.IsNull(graphServiceReader, nameof(graphServiceReader));
            _configurationResolver = configurationResolver;
            _oneDriveCsom = oneDriveCsom;
            _graphServiceReader = graphServiceReader;
        }

        private static readonly Logger Logger = LogManager.GetLogger(Strings.LoggerName);

        /// <summary>
        /// Checks if user is site collection administrator
        /// </summary>
        /// <param name="url">Site collection url</param>
        /// <returns>True if user is site collection administrator</returns>
        public bool IsSiteCollectionAdministrator([NotNull] string url)
        {
            ThrowIf.Argument.IsNull(url, nameof(url));

            return true;
        }

        /// <summary>
        /// Get user onedrive web site from server or local computer
        /// </summary>
        /// <returns></returns>
        public string GetOneDriveSiteUrl([NotNull] IOneDriveConfig oneDriveConfig)
        {
            try
            {
                ThrowIf.Argument.IsNull(oneDriveConfig, nameof(oneDriveConfig));
                // The result replaces oneDriveConfig, so the drive lookup below uses the resolved
                // principal name rather than the typed email. The two steps pass different key
                // strings, "GetUserDrive()" and "GetUserDrive", each followed by the configured
                // domain.
                MutexLocker.LockAndExecute(() => oneDriveConfig = CheckEmailIsUserId(false, oneDriveConfig),
                    @"GetUserDrive()" + _configurationResolver.Domain);

                return MutexLocker.LockAndExecute(() => _graphServiceReader.GetUserDrive(oneDriveConfig.UserEmail),
                    @"GetUserDrive" + _configurationResolver.Domain);
            }
            catch (Exception ex)
            {
                // Every failure in the try, including a null config and the not-found or
                // ambiguous-user exceptions from CheckEmailIsUserId, is logged as a warning and
                // rethrown unchanged.
                Logger.Warn(ex, @"GetUserDrive fails {0}", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Check email domain and if exists chnage it to user id
        /// </summary>
        /// <param name="isSitesMigration"></param>
        /// <param name="oneDriveConfig"></param>
        /// <returns></returns>
        public IOneDriveConfig CheckEmailIsUserId(bool isSitesMigration, [NotNull] IOneDriveConfig oneDriveConfig)
        {
            ThrowIf.Argument.IsNull(oneDriveConfig, nameof(oneDriveConfig));

            Logger.Trace(@"SearchUserAsync: {0}", oneDriveConfig.UserEmail);
            // A null or empty result throws, and so does more than one match, so only a single
            // unambiguous user gets past these checks.
            var resolvedUser = _graphServiceReader.GetUserQuery(oneDriveConfig.UserEmail);
            if (resolvedUser == null || !resolvedUser.Any())
            {
                throw new SharePointMigrationException($"{oneDriveConfig.UserEmail} not found.");
            }
            else if (resolvedUser.Count > 1)
            {
                throw new SharePointMigrationException(@"More than one user found: " + oneDriveConfig.UserEmail);
            }

            // A matched user with no principal name leaves the config as it was given.
            var searchUser = resolvedUser.First().UserPrincipalName;
            if (string.IsNullOrEmpty(searchUser))
            {
                return oneDriveConfig;
            }
            Logger.Trace(@"ResolvedUser: {0}", searchUser);
            if (string.Equals(searchUser, oneDriveConfig.UserEmail, StringComparison.InvariantCultureIgnoreCase))
            {
                return oneDriveConfig;
            }
            Logger.Trace(@"UseDomainNameFormat: {0} ==> {1}", oneDriveConfig.UserEmail, searchUser);
            return new OneDriveConfig(oneDriveConfig.DomainName, searchUser, isSitesMigration);
        }


        /// <summary>
        /// Gets team sites from SharePoint
        /// </summary>
        /// <param name="users">list of user configurations</param>
        /// <returns><see cref="UserConfiguration"/>List of user configurations</returns>
        public List<UserConfiguration> GetTeamSites(List<UserConfiguration> users)
        {
            ThrowIf.Argument.IsNull(users, nameof(users));
            var teamSites = new List<UserConfiguration>();
            try
            {
                Logger.Debug("GetTeamSites");
                // Order matters: GetSubOneDriveSites skips any site collection whose Url already
                // equals an ExportName in the list filled by GetSpSites. Any exception escaping
                // either pass is logged and the partly filled list is still returned, so an empty
                // list can mean failure as well as no sites.
                GetSpSites(teamSites);
                GetSubOneDriveSites(teamSites);
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, @"GetTeamSites fails: {0}", ex.Message);
            }
            return teamSites;
        }

        private void GetSubOneDriveSites(List<UserConfiguration> teamSites)
        {
            // The admin URL is derived from the export domain, the hybrid setting and the admin
            // URL in the configuration. Collections missing a title or a URL are dropped before
            // the loop.
            var spsites = _oneDriveCsom.GetSiteCollections(OneDriveHelper.GetCheckSharePointAdminUrl(
                _configurationResolver.Configuration.ExchangeWsDomainNameExport,
                _configurationResolver.Configuration.SharePointHybridExport,
                _configurationResolver.Configuration.SharePointAdminUrlExport)).Where(c => !string.IsNullOrEmpty(c.Title) && !string.IsNullOrEmpty(c.Url));
            foreach (SitePropertiesCsom site in spsites)
            {
                // An unparsable Url throws here, outside the inner try, which ends this pass;
                // GetTeamSites logs it and keeps what was already added.
                Uri url = new(site.Url);
                var syncedTeamSites = new Dictionary<string, ISharePointTeamSiteExport>();
                // The export name is the decoded path, so a Url ending "/sites/My%20Site" gives
                // "/sites/My Site".
                var spTeamSite = new SharePointTeamSiteExport(HttpUtility.UrlDecode(url.PathAndQuery), site.Title)
                {
                    SiteUrl = site.Url
                };
                if (!teamSites.Any(c => c.ExportName.Equals(site.Url, StringComparison.OrdinalIgnoreCase)))
                {
                    SharePointTeamSiteHelper.AddUserConfiguration(_configurationResolver.Configuration, teamSites, spTeamSite);
                    Logger.Debug("GetSubSiteCollections");
                    try { 
                        // Each collection gets a fresh dictionary for its sub-sites. A failure
                        // while reading or adding them is logged, and the loop moves on to the
                        // next collection.
                        _oneDriveCsom.GetSubSiteCollections(site.Url, syncedTeamSites);
                        foreach (var item in syncedTeamSites.Where(c => !teamSites.Any(a => a.ExportName.Equals(site.Url, StringComparison.OrdinalIgnoreCase))))
                        {
                            SharePointTeamSiteHelper.AddUserConfiguration(_configurationResolver.Configuration, teamSites, item.Value);
                        }
                    }
                    catch(Exception ex)
                    {
                        Logger.Warn(ex, @"GetSubOneDriveSites: {0}", ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Gets SharePoint sites from a users
        /// </summary>
        /// <param name="teamSites"><see cref="UserConfiguration"/>User configuration list</param>
        private void GetSpSites(List<UserConfiguration> teamSites)
        {
            try
            {
                var syncedTeamSites = new Dictionary<string, ISharePointTeamSiteExport>();
                Logger.Debug("GetSubSiteCollections");
                _oneDriveCsom.GetSubSiteCollections(_configurationResolver.SharePointUrl, syncedTeamSites, true);
                // Empty keys become "<empty>", which the ContainsKey check below normally fails,
                // so such entries are skipped rather than looked up.
                foreach (var site in syncedTeamSites.Keys.Select(k => string.IsNullOrEmpty(k) ? "<empty>" : k))
                {
                    try
                    {
                        if (!syncedTeamSites.ContainsKey(site))
                        {
                            continue;
                        }

                        var teamSite = syncedTeamSites[site];
                        // Entries typed as SharePointTeamSiteBase are added only when marked as
                        // sub-sites; entries of any other type are added as they are.
                        if (teamSite is SharePointTeamSiteBase sharePointTeamSite && !sharePointTeamSite.SubSite)
                        {
                            continue;
                        }

                        SharePointTeamSiteHelper.AddUserConfiguration(_configurationResolver.Configuration, teamSites, teamSite);
                    }
                    catch (Exception ex)
                    {
                        // A failure on one entry is logged with its key and does not stop the
                        // rest. A failure of the collection call itself is caught by the outer
                        // handler.
                        Logger.Warn(ex, @"Checking site: {0} - {1}", site, ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, @"GetTeamSites: {0}", ex.Message);
            }
        }
    }
}
