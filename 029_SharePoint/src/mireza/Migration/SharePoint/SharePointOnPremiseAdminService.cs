/*
 * Builds the list of users and site collections to migrate from an on-premises SharePoint farm,
 * and resolves each user's personal site URL. GetUsersList drives the flow. It scrapes Central
 * Administration pages for content databases and their member paths, and gathers users either from
 * a search query or from CSOM. It then walks personal-site subsites and web-application site
 * collections and appends the sites it finds to the user list. The scraped results live in four
 * case-insensitive dictionaries on the instance; these are filled in a fixed order, and later
 * steps read, and even remove, entries written by earlier ones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.OneDriveSharePoint;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.SharePoint.Common;
using HtmlAgilityPack;
using NLog;

namespace mireza.Migration.SharePoint
{
    public partial class SharePointOnPremiseAdminService : ISharePointAdminService
    {
        private static readonly Logger Logger = LogManager.GetLogger("SPM");
        /// <summary>
        /// Admin account name, password and domain, copied once from the configuration and sent
        /// with every Central Administration scrape and search request.
        /// </summary>
        private readonly string _sharePointOnPremiseAdminPasswordExport;
        private readonly string _sharePointOnPremiseAdminNameExport;
        private readonly Configuration _configuration;
        private readonly IOneDriveCsom _oneDriveCsom;
        private readonly string _sharePointOnPremiseDomainNameExport;
        /// <summary>
        /// Shared helper for GetContentDatabases and GetMemberUrl; GetUserConfigList and
        /// GetDatabaseManagePath build their own helper from the same configuration.
        /// </summary>
        private readonly WebRequestHelper _webRequestHelper;

        /// <summary>
        /// Maps a content database id to the member paths scraped by GetMemberUrl. GetMySite and
        /// GetTeamSites read it to strip those path prefixes from server-relative URLs.
        /// </summary>
        private readonly Dictionary<string, List<string>> _dictionaryGroupMembers =
            new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Maps a site URL to a content database id, filled by GetFarmMapping from
        /// GetDatabaseManagePath; GetTeamSites enumerates these site URLs. A URL seen twice keeps
        /// its first id.
        /// </summary>
        private readonly Dictionary<string, string> _dictionaryMySiteUrl = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Maps a content database id (the row id on the Central Administration page) to its web
        /// application URL, filled by GetContentDatabases. GetDatabaseManagePath removes the MySite
        /// web application entry from it.
        /// </summary>
        private readonly Dictionary<string, string> _dictionaryContentDatabases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Maps a full personal site URL to the owner's import name. It is filled only by
        /// GetUserConfigList and read by GetTeamSites to assign MySite collections to their owners.
        /// </summary>
        private readonly Dictionary<string, string> _dictionaryAssociatedMySiteUrl = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);


        /// <summary>
        /// Both arguments are required. The credential fields are string snapshots, so later
        /// changes to those configuration properties do not reach this instance, while other
        /// settings are read from the configuration on each use.
        /// </summary>
        public SharePointOnPremiseAdminService(Configuration configuration, IOneDriveCsom csom)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(csom, nameof(csom));

            _configuration = configuration;
            _sharePointOnPremiseDomainNameExport = _configuration.SharePointOnPremiseDomainNameExport;
            _sharePointOnPremiseAdminNameExport = _configuration.SharePointOnPremiseAdminNameExport;
            _sharePointOnPremiseAdminPasswordExport = _configuration.SharePointOnPremiseAdminPasswordExport;
            _oneDriveCsom = csom;
            _webRequestHelper = new WebRequestHelper(_configuration);
        }


        /// <summary>
        ///     Retrieve user list based on SharePoint Teamsite and MySite
        /// </summary>
        /// <param name="siteUrl"></param>
        /// <returns></returns>
        public List<UserConfiguration> GetUsersList(string siteUrl)
        {
            // Runs the whole discovery in a required order: GetContentDatabases comes first
            // because it fills the database and member dictionaries that every later step reads.
            // The result holds the users plus the sites handed to
            // SharePointTeamSiteHelper.AddUserConfiguration by GetMySite and GetTeamSites.
            ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));

            var userConfigurations = new List<UserConfiguration>();

            // Get Names of Farms where the content databases resides.
            GetContentDatabases();

            // These platforms take users from the search query, which also fills the personal-site
            // map that GetTeamSites uses to name MySite owners; GetMySite is not called on this
            // path.
            if (_configuration.MigrationPlatform is MigrationPlatformExport.OnPremisesSPVersionWithUserProfileYaml or MigrationPlatformExport.SharePoint2013)
            {
                userConfigurations.AddRange(GetUserConfigList(siteUrl));
                GetFarmMapping();
                GetTeamSites(userConfigurations);
            }
            else
            {
                // GetMySite must run before GetFarmMapping. GetDatabaseManagePath deletes the
                // MySite web application from the content database dictionary, and GetMySite looks
                // that entry up to find its member paths. On this path the personal-site map stays
                // empty.
                userConfigurations.AddRange(GetUserConfigurationsFromTeamSite(siteUrl));
                GetMySite(userConfigurations);
                GetFarmMapping();
                GetTeamSites(userConfigurations);
            }

            return userConfigurations;
        }

        /// <summary>
        ///     get users from SharePoint TeamSite
        /// </summary>
        /// <param name="siteUrl"></param>
        /// <returns></returns>
        private List<UserConfiguration> GetUserConfigurationsFromTeamSite(string siteUrl)
        {
            // Turns each account returned by IOneDriveCsom.GetUsers for the site into a
            // document-only user with a generated password. A user whose conversion throws is
            // logged and left out, so one bad profile does not fail the batch.
            if (string.IsNullOrEmpty(siteUrl))
            {
                throw new Exception("No TeamSite Url was provided");
            }

            Logger.Debug("Retrieving users from TeamSite: {0}", siteUrl);
            var userProfileProperties = _oneDriveCsom.GetUsers(siteUrl);
            Logger.Debug("Users retrieved from CSOM: {0}", userProfileProperties.Count());
            var userConfiguration = new List<UserConfiguration>();
            foreach (var upp in userProfileProperties)
            {
                try
                {
                    GetNames(upp.DisplayName, out var firstName, out var lastName);
                    // An account with no name falls back to the claims prefix alone, which
                    // GetShortUser lowercases unchanged into the import name.
                    var users = !string.IsNullOrEmpty(upp.AccountName) ? upp.AccountName : "i:0#.w|";
                    userConfiguration.Add(new UserConfiguration(_configuration)
                    {
                        ExportName = users,
                        ImportName = GetShortUser(users),
                        GivenName = firstName,
                        FamilyName = lastName,
                        ObjectType = UserType.Root,
                        ExportObjectType = UserType.Root,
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
                }
                catch (Exception exception)
                {
                    Logger.Warn(exception, "User Retrieval failed with Exception {0}", exception.Message);
                }
            }

            return userConfiguration;
        }

        /// <summary>
        ///     Get Mysite associated with the user
        /// </summary>
        /// <param name="siteUrl"></param>
        /// <returns></returns>
        private List<UserConfiguration> GetUserConfigList(string siteUrl)
        {
            // Pages through a search REST query posted with the admin credentials and builds users
            // that have a personal site path. Each response page yields at most one user,
            // assembled from the property-mapping elements on that page. Each accepted user's
            // personal site is also recorded in the associated MySite map.
            if (string.IsNullOrEmpty(siteUrl))
            {
                throw new Exception("No valid Mysite Url was provided");
            }

            // The given site URL gets a fixed suffix from StringTable; every post in this method
            // goes to that combined URL, with the query path sent as the body.
            siteUrl += StringTable.GetString(-1728197439);

            Logger.Debug("Retrieving users from TeamSite: {0}", siteUrl);


            UserConfiguration userConfiguration;
            string userPersonalSite;
            var webRequestHelper = new WebRequestHelper(_configuration);
            // The query path alone is the request body; the same literal is later compared with
            // d:NextHref to detect the end of paging.
            var postBody = string.Format("{0}",
                "/_api/search/query?querytext='RefinableString03%3dAccountName%7cIsDocumentOwner%3dtrue'");
            XmlDocument document = new XmlDocument();

            var xmlResponse =
                webRequestHelper.MakePostRequestXmlUTF8(siteUrl, postBody, _sharePointOnPremiseAdminNameExport,
                    _sharePointOnPremiseAdminPasswordExport, _sharePointOnPremiseDomainNameExport, 0);


            var userConfigurations = new List<UserConfiguration>();
            var errorText = string.Empty;
            // Any error text found in the first response aborts the whole listing with an
            // exception carrying that text, before anything is parsed.
            XmlTextExtractor.ExtractText(xmlResponse, ref errorText);
            if (!string.IsNullOrEmpty(errorText))
            {
                throw new Exception(errorText);
            }

            if (!string.IsNullOrEmpty(xmlResponse))
            {
                document.LoadXml(xmlResponse);

                while (true)
                {
                    // The element list is read again from the document on each pass, because the
                    // LoadXml call at the end of the loop replaces the document's content.
                    var rows = document.GetElementsByTagName("resourcemanagementnavigatedwebpartproperties:UserPropertyListMapping");
                    userConfiguration = new UserConfiguration(_configuration);
                    var exportName = string.Empty;
                    var importNames = string.Empty;
                    var firstName = string.Empty;
                    var lastName = string.Empty;
                    userPersonalSite = string.Empty;

                    // When a key appears in more than one element, the later value overwrites the
                    // earlier one, so the user reflects the last occurrence of each key on the
                    // page.
                    foreach (XmlElement row in rows)
                    {
                        if (row == null)
                            break;

                        // Each element carries a key child and usually a value child; keys other
                        // than Path, FirstName, LastName and PersonalSpace are ignored.
                        var innerText = row.GetElementsByTagName("key")[0].InnerText;
                        if (innerText.Equals("Path"))
                        {
                            var nodeList = row.GetElementsByTagName("value");
                            if (nodeList.Count == 0)
                            {
                                importNames = "i:0#.w|";
                            }
                            else
                            {
                                exportName = nodeList[0].InnerText;
                                importNames = GetShortUser(nodeList[0].InnerText);
                            }

                            // If exportName is still empty after a Path element, reading of the
                            // page stops and the page adds no user.
                            if (string.IsNullOrEmpty(exportName))
                                break;
                        }

                        if (innerText.Equals("FirstName"))
                        {
                            var nodeList = row.GetElementsByTagName("value");
                            // A missing name value becomes the claims prefix, the same placeholder
                            // that GetNames and GetShortUser use.
                            firstName = nodeList.Count == 0 ? "i:0#.w|" : nodeList[0].InnerText;
                        }

                        if (innerText.Equals("LastName"))
                        {
                            var nodeList = row.GetElementsByTagName("value");
                            lastName = nodeList.Count == 0 ? "i:0#.w|" : nodeList[0].InnerText;
                        }

                        if (innerText.Equals("PersonalSpace"))
                        {
                            var nodeList = row.GetElementsByTagName("value");
                            if (nodeList.Count > 0)
                                userPersonalSite = nodeList[0].InnerText;
                        }
                    }

                    userConfiguration.GivenName = firstName;
                    userConfiguration.FamilyName = lastName;
                    userConfiguration.ExportName = exportName;
                    // GetShortUser is applied a second time here. For an already shortened name it
                    // only lowercases again, so the value does not change: DOM\AB becomes ab on
                    // both passes.
                    userConfiguration.ImportName = GetShortUser(importNames);
                    userConfiguration.ObjectType = UserType.Root;
                    userConfiguration.ExportObjectType = UserType.Root;
                    userConfiguration.ProcessMail = false;
                    userConfiguration.ProcessCalendar = false;
                    userConfiguration.ProcessContacts = false;
                    userConfiguration.ProcessUser = true;
                    userConfiguration.ProcessDocuments = true;
                    userConfiguration.ProcessNotes = false;
                    userConfiguration.ProcessSites = false;
                    userConfiguration.ProcessTasks = false;
                    userConfiguration.Password = PasswordGenerator.Generate(10);
                    // Only users with both an account path and a personal site are kept; the
                    // others are built but discarded.
                    if (!string.IsNullOrEmpty(exportName) && !string.IsNullOrEmpty(userPersonalSite))
                    {
                        userConfigurations.Add(userConfiguration);
                        // The relative personal path is joined to the MySite base and its trailing
                        // slash removed, so base plus /personal/ab/ is stored as base plus
                        // /personal/ab. This is the form GetTeamSites compares against.
                        userPersonalSite = _configuration.SharePointOnPremiseMySiteUrlExport + userPersonalSite.TrimEnd('/');
                        if (_dictionaryAssociatedMySiteUrl != null && !_dictionaryAssociatedMySiteUrl.ContainsKey(userPersonalSite))
                        {
                            // A path whose last segment is personal points at the shared personal
                            // root rather than one user's site, so it is only warned about and
                            // never mapped.
                            if (userPersonalSite.Split('/').Last<string>().
                                Equals("personal", StringComparison.OrdinalIgnoreCase))
                            {
                                Logger.Warn("Personal site point to shared personal root {0}",
                                    userConfiguration.ImportName);
                            }
                            else
                            {
                                _dictionaryAssociatedMySiteUrl.Add(userPersonalSite, userConfiguration.ImportName);
                                Logger.Debug("Personal site added for user {0}, Url: {1}", userPersonalSite,
                                    userConfiguration.ImportName);
                            }
                        }
                        else
                        {
                            // The first user to claim a personal site URL keeps it; later claims
                            // are logged and not mapped.
                            Logger.Warn("Personal Site 1{0}1 already assigned to user {1}", userPersonalSite,
                                userConfiguration.ImportName);
                        }
                    }

                    // Paging follows d:NextHref. It ends when the element is missing or points
                    // back at the initial query, which stops the loop from starting over at the
                    // first page.
                    var nodeList2 = document.GetElementsByTagName("d:NextHref");
                    if (nodeList2.Count <= 0)
                        break;
                    var innerText2 = nodeList2[0].InnerText;
                    if (innerText2 == "/_api/search/query?querytext='RefinableString03%3dAccountName%7cIsDocumentOwner%3dtrue'")
                        break;
                    postBody = string.Format("{0}", innerText2);

                    xmlResponse =
                        webRequestHelper.MakePostRequestXmlUTF8(siteUrl, postBody, _sharePointOnPremiseAdminNameExport,
                            _sharePointOnPremiseAdminPasswordExport, _sharePointOnPremiseDomainNameExport, 0);

                    // The next page replaces the loaded document, and the loop reads its elements
                    // from the top.
                    document.LoadXml(xmlResponse);
                }
            }

            Logger.Debug("Users retrieved from Config: {0}", userConfigurations.Count());

            return userConfigurations;
        }


        /// <summary>
        /// For each root user, finds the subsites under their personal site through CSOM and
        /// rewrites each subsite's server-relative URL against the MySite database's member paths.
        /// Each subsite is then tagged with the user's import name and appended to the full list.
        /// It does nothing without a Central Administration URL, and every failure is logged
        /// instead of thrown.
        /// </summary>
        private void GetMySite(List<UserConfiguration> listAllUserConfigurations)
        {
            try
            {
                if (!string.IsNullOrEmpty(_configuration.SharePointOnPremiseCentralAdministrationUrlExport))
                {
                    // users is a separate ToList copy, so AddUserConfiguration may grow
                    // listAllUserConfigurations during the loop without breaking the enumeration.
                    var users = listAllUserConfigurations.Where(u => u.ObjectType.Equals(UserType.Root)).ToList();

                    Logger.Debug("Retrieving associated MySite information");

                    // The content database whose web application URL equals the MySite URL
                    // supplies the member paths. Without one, the list stays empty and subsite
                    // URLs are kept as CSOM returned them.
                    var key = _dictionaryContentDatabases.FirstOrDefault(IsMySiteInContentDB).Key;

                    var serverRelativeUrlList = new List<string>();
                    if (!string.IsNullOrEmpty(key) && _dictionaryGroupMembers.ContainsKey(key))
                    {
                        Logger.Debug("Adding all from server farm");
                        serverRelativeUrlList = _dictionaryGroupMembers[key];
                    }

                    foreach (var userConfiguration in users)
                    {
                        var mySubsites =
                            new Dictionary<string, ISharePointTeamSiteExport>();

                        var oneDriveMySitePersonalUrl = GetOneDriveMySitePersonalUrl(
                            _configuration.SharePointOnPremiseMySiteUrlExport, userConfiguration.ExportName);

                        Logger.Debug("OneDriveWebUrl: {1}, on-prem user: {0}",
                            userConfiguration.ExportName, oneDriveMySitePersonalUrl);

                        // Users without a personal URL, or whose URL contains the StringTable
                        // text, are skipped.
                        if (string.IsNullOrEmpty(oneDriveMySitePersonalUrl) ||
                            oneDriveMySitePersonalUrl.Contains(StringTable.GetString(-1728199859))) continue;

                        try
                        {
                            // mySubsites is filled in place by the CSOM layer; GetTeamSites makes
                            // the same call with true as the last argument.
                            _oneDriveCsom.GetSubSiteCollections(oneDriveMySitePersonalUrl, mySubsites, false);

                            Logger.Debug("MySite-Url: {0}, Subsites: {1} ", userConfiguration.ImportName, mySubsites.Count);
                                
                            foreach (var mySubsite in mySubsites)
                            {
                                Logger.Debug("Subsite {0}- {1}", userConfiguration.ImportName, mySubsite.Value.SiteUrl);
                           

                                // The lookup returns the same export object as mySubsite.Value.
                                // The owner name set here and the URL rewrite below therefore both
                                // act on the one object that is then added.
                                if (mySubsites.ContainsKey(mySubsite.Key))
                                {
                                    var sharePointTeamSiteExport = mySubsites[mySubsite.Key];

                                    sharePointTeamSiteExport.UserImportName = userConfiguration.ImportName;
                                  
                                    // Prefixes are tried longest first. Because the URL is
                                    // rewritten inside the loop, each shorter prefix is tested
                                    // against the already shortened path.
                                    foreach (var serverRelativeUrlOne in serverRelativeUrlList
                                        .OrderByDescending(eco => eco.Length))
                                    {
                                        if (mySubsite.Value.ServerRelativeUrl.StartsWith(serverRelativeUrlOne))
                                        {
                                            var matchIndex = mySubsite.Value.ServerRelativeUrl.IndexOf(serverRelativeUrlOne, 0,
                                                StringComparison.Ordinal);

                                            Logger.Debug("Evaluating {0} with {1}",
                                                mySubsite.Value.ServerRelativeUrl,
                                                serverRelativeUrlOne);

                                            // The prefix and any leading slashes are cut off, then
                                            // the first remaining segment is dropped. With prefix
                                            // /personal, /personal/ab/docs becomes ab/docs and
                                            // then docs, leaving the path below the personal site.
                                            mySubsite.Value.ServerRelativeUrl = mySubsite.Value.ServerRelativeUrl
                                                .Substring(serverRelativeUrlOne.Length)
                                                .TrimStart('/');

                                            Logger.Debug("ServerRelativeUrl {0}",
                                                mySubsite.Value.ServerRelativeUrl);

                                            if (matchIndex != -1)
                                            {
                                                mySubsite.Value.ServerRelativeUrl = string.Join("/",
                                                    mySubsite.Value.ServerRelativeUrl.Split('/')
                                                        .Skip(1));
                                            }
                                        }
                                    }

                                    // Called for every subsite, whether or not any prefix matched.
                                    SharePointTeamSiteHelper
                                        .AddUserConfiguration(_configuration, listAllUserConfigurations,
                                            sharePointTeamSiteExport);
                                }
                            }
                        }
                        catch(Exception E)
                        {
                            Logger.Warn(E, "Exception processing subsite for user {0}, message: {1}", oneDriveMySitePersonalUrl, E.Message);
                        }
                    }
                }
                else
                {
                    Logger.Debug("No Source central administration Url provided");
                }
            }
            catch (Exception exception)
            {
                Logger.Warn(exception, "Message: {0}", exception.Message);
            }
        }


        /// <summary>
        /// Looks up the profile name behind the configured e-mail on the MySite host. When that
        /// name holds the claims prefix and the trimmed name differs from the e-mail ignoring case,
        /// it returns a new config built from that name. In every other case, including no profile
        /// found, the given config comes back unchanged.
        /// </summary>
        public IOneDriveConfig CheckEmailIsUserId(bool isSitesMigration, IOneDriveConfig oneDriveConfig)
        {
            ThrowIf.Argument.IsNull(oneDriveConfig, nameof(oneDriveConfig));

            Logger.Trace("Checking UserEmail {0} with Metalog", oneDriveConfig.UserEmail);

            string upnName =
                _oneDriveCsom.GetPersonPropertiesFromEmail(
                    _configuration.SharePointOnPremiseMySiteUrlExport, oneDriveConfig.UserEmail);

            if (!string.IsNullOrEmpty(upnName))
            {
                Logger.Trace("SPOnPrem User name loaded: {0}", upnName);
                if (upnName.IndexOf("i:0#.w|", StringComparison.OrdinalIgnoreCase) != -1)
                {
                    // Everything before index 18 is dropped and the rest is taken as the user
                    // name.
                    upnName = upnName.Substring(18); // we get a valid user name
                    if (!string.Equals(upnName, oneDriveConfig.UserEmail, StringComparison.InvariantCultureIgnoreCase))
                    {
                        Logger.Trace("User Email {0} not in system, using the loaded profile: {1}",
                            oneDriveConfig.UserEmail, upnName);

                        // The new config keeps only the domain name and the sites flag from the
                        // old one.
                        return new OneDriveConfig(oneDriveConfig.DomainName,
                            upnName, isSitesMigration);
                    }
                }
            }
            else
            {
                Logger.Trace("SPOnPrem User not found !");
                // we didnt get a user name
            }

            return oneDriveConfig;
        }

        /// <summary>
        /// Only UnauthorizedAccessException is turned into a false result; any other exception from
        /// IsSiteAdmin reaches the caller.
        /// </summary>
        public bool IsSiteCollectionAdministrator(string url)
        {
            ThrowIf.Argument.IsNull(url, nameof(url));

            bool isSiteCollectionAdministrator = false;
            try
            {
                isSiteCollectionAdministrator = _oneDriveCsom.IsSiteAdmin(url);
            }
            catch (UnauthorizedAccessException exception)
            {
                Logger.Warn(exception, exception.Message ?? string.Empty);
            }

            Logger.Debug("Site: {0},  IsSiteColletionAdmin: {1}", url, isSiteCollectionAdministrator);
            return isSiteCollectionAdministrator;
        }

        /// <summary>
        /// Resolves the user's personal URL, serialising the CSOM call with MutexLocker keyed by
        /// the source domain name. A profile without a PersonalSpace property returns PersonalUrl
        /// directly. A PersonalSpace that is empty or undefined throws, and so does a missing
        /// profile. Every exception is logged and rethrown, unlike GetOneDriveMySitePersonalUrl,
        /// which returns null.
        /// </summary>
        public string GetOneDriveSiteUrl(IOneDriveConfig oneDriveConfig)
        {
            ThrowIf.Argument.IsNull(oneDriveConfig, nameof(oneDriveConfig));
            try
            {
                PersonPropertiesCsom personProperties = null;
                MutexLocker.LockAndExecute(() =>
                {
                    personProperties =
                        _oneDriveCsom.GetOneDrive(
                            _configuration.SharePointOnPremiseMySiteUrlExport, oneDriveConfig.SharePointUserId);
                },
                    _configuration.SharePointOnPremiseDomainNameExport);
                if (personProperties?.UserProfileProperties != null)
                {
                    if (!personProperties.UserProfileProperties.ContainsKey("PersonalSpace"))
                    {
                        return personProperties.PersonalUrl;
                    }
                    var onpremPersonalUrl = personProperties.UserProfileProperties["PersonalSpace"];

                    // PersonalSpace is only validated here; the value returned is still
                    // PersonalUrl.
                    if (string.IsNullOrEmpty(onpremPersonalUrl) || "undefined".Equals(onpremPersonalUrl))
                    {
                        throw new Exception(
                            $"MySite Url can not be retrieved for the user {oneDriveConfig.UserEmail}");
                    }
                }
                else
                {
                    throw new Exception(
                        "OneDrive personal url could not be retrieved - ensure that system can connect to SPO successfully.");
                }

                return personProperties.PersonalUrl;
            }
            catch (Exception exception)
            {
                Logger.Warn(exception, "Exception: {0}", exception.Message);
                throw;
            }
        }

        /// <summary>
        /// Lists the site collections under each site URL from the farm mapping and normalises
        /// their server-relative URLs against that database's member paths. It assigns MySite
        /// collections to their owners and appends the sites to userConfig in place, which is how
        /// GetUsersList receives them. GetContentDatabases and GetFarmMapping must have run first,
        /// or there is nothing to iterate.
        /// </summary>
        public List<UserConfiguration> GetTeamSites(List<UserConfiguration> userConfig)
        {
            ThrowIf.Argument.IsNull(userConfig, nameof(userConfig));

            // @1 Get teamsites for provised user Url
            try
            {
                if (!string.IsNullOrEmpty(_configuration.SharePointOnPremiseCentralAdministrationUrlExport))
                {
                    Logger.Debug("Source Central Administration {0}",
                        _configuration.SharePointOnPremiseCentralAdministrationUrlExport);


                    // Key is a site URL and Value the content database id, as stored by
                    // GetFarmMapping. A failure on one entry is logged and the next entry is
                    // tried.
                    foreach (var key in _dictionaryMySiteUrl) 
                    {
                        try
                        {
                            Logger.Debug("Iterating through DB in Farm:{0}, DBName:{1}", key.Key, key.Value);

                            var teamsites = new Dictionary<string, ISharePointTeamSiteExport>();

                            _oneDriveCsom.GetSubSiteCollections(key.Key, teamsites, true);

                            // The MySite root itself is dropped by exact key; personal collections
                            // below it remain and are flagged by isMysite.
                            if (teamsites.ContainsKey(_configuration.SharePointOnPremiseMySiteUrlExport))
                            {
                                teamsites.Remove(_configuration.SharePointOnPremiseMySiteUrlExport);
                            }

                            var siteCount = teamsites.Count;


                            Logger.Debug("Processing {F}:{DB} - {C}", key.Key, key.Value, siteCount);

                            foreach (var teamsite in teamsites)
                            {
                                
                                // A site counts as a MySite when its base URL, trimmed of a
                                // trailing slash, equals the MySite URL ignoring case.
                                var isMysite = _configuration.SharePointOnPremiseMySiteUrlExport.Equals(
                                    SharePointPathHelper.GetBaseUrl(teamsite.Value.SiteUrl)
                                        .TrimEnd('/'),
                                    StringComparison.InvariantCultureIgnoreCase);
                                    
                                // Check if the url is in the user list we retrieved ealier
                                if (_dictionaryGroupMembers.ContainsKey(key.Value))
                                {
                                    // Prefixes are matched longest first, and the URL is rewritten
                                    // inside the loop, so shorter prefixes see the shortened
                                    // value.
                                    var serverRelativeUrlList = _dictionaryGroupMembers[key.Value];
                                    Logger.Debug("Teamsite url: {0}, Servers: {1} ",
                                        key.Value, serverRelativeUrlList.Count());

                                    foreach (var serverRelativeUrlOne in serverRelativeUrlList
                                        .OrderByDescending(eco => eco.Length))
                                    {
                                        if (teamsite.Value.ServerRelativeUrl.StartsWith(serverRelativeUrlOne))
                                        {
                                            var matchIndex = teamsite.Value.ServerRelativeUrl.IndexOf(serverRelativeUrlOne,
                                                0, StringComparison.Ordinal);
                                            // The last segment is taken before the rewrite so it
                                            // can stand in when stripping empties the path.
                                            var ending = teamsite.Value.ServerRelativeUrl.Split(new[] { '/' }).Last();
                                            if (matchIndex != -1)
                                            {
                                                Logger.Debug(StringTable.GetString(-1728199261),
                                                    teamsite.Value.ServerRelativeUrl, serverRelativeUrlOne);

                                                // Worked cases for a non-MySite collection. With
                                                // prefix /sites, /sites/hr becomes hr and then /hr.
                                                // With prefix /sites/hr the path empties and becomes
                                                // /hr from the saved last segment.
                                                teamsite.Value.ServerRelativeUrl = teamsite.Value.ServerRelativeUrl
                                                    .Substring(serverRelativeUrlOne.Length)
                                                    .TrimStart('/');

                                                Logger.Debug("ServerRelativeUrl {0}",
                                                    teamsite.Value.ServerRelativeUrl);

                                                // For a MySite collection the user segment is
                                                // dropped as well. With prefix /personal,
                                                // /personal/ab becomes ab and then empty, so the
                                                // collection root is filtered out below while deeper
                                                // paths survive.
                                                if (isMysite)
                                                {
                                                    teamsite.Value.ServerRelativeUrl = string.Join("/",
                                                        teamsite.Value.ServerRelativeUrl.Split('/')
                                                            .Skip(1));
                                                }
                                            }

                                            if (string.IsNullOrEmpty(teamsite.Value.ServerRelativeUrl) &&
                                                !isMysite)
                                            {
                                                teamsite.Value.ServerRelativeUrl = "/" + ending;
                                            }
                                            else if (!isMysite)
                                            {
                                                teamsite.Value.ServerRelativeUrl =
                                                    "/" + teamsite.Value.ServerRelativeUrl;
                                            }
                                        }
                                    }
                                }



                                if (isMysite)
                                {
                                    foreach (var associatedMySite in _dictionaryAssociatedMySiteUrl)
                                    {
                                        // A slash is appended to both sides so that a map entry
                                        // ending in /ab does not match a site under /abc. When
                                        // several entries match, the last one enumerated sets the
                                        // owner.
                                        if ((teamsite.Value.SiteUrl + "/").IndexOf(associatedMySite.Key + "/", StringComparison.Ordinal) != -1)
                                        {
                                            teamsite.Value.UserImportName = _dictionaryAssociatedMySiteUrl[associatedMySite.Key];
                                        }
                                    }
                                }

                                // Dont include MySites if not in User config
                                if (!string.IsNullOrEmpty(teamsite.Value.ServerRelativeUrl) || !isMysite)
                                {
                                    // MySite collections with an empty path are skipped; all other
                                    // sites are added, including those no member prefix matched.
                                    SharePointTeamSiteHelper
                                        .AddUserConfiguration(_configuration, userConfig, teamsite.Value);
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            Logger.Warn(exception, "Error processing site Url {0}, message {1}", key.Key,
                                exception.Message);
                        }
                    }     
                }
                else
                {
                    Logger.Debug("No Source central administration Url provided");
                }
            }
            catch (Exception exception)
            {
                Logger.Warn(exception, "Message: {0}", exception.Message);
            }

            return null;
        }

        /// <summary>
        ///     Retrieve content databases from source
        /// </summary>
        private void GetContentDatabases()
        {
            // Scrapes the content database list from Central Administration. Each row after the
            // first contributes its id attribute and the cleaned, slash-trimmed web application
            // URL from its second cell. GetMemberUrl is called at once for each accepted database.
            // Pages without the expected link text, or a missing Central Administration URL, leave
            // the dictionaries untouched.
            if (!string.IsNullOrEmpty(_configuration.SharePointOnPremiseCentralAdministrationUrlExport))
            {
                Logger.Debug("Retrieving all content databases in the sever farm");
                var contentDatabase = _webRequestHelper.MakeGetRequest(_configuration.SharePointOnPremiseCentralAdministrationUrlExport +
                                                                       "/_admin/ManageContentDatabases.aspx", string.Empty,
                    _sharePointOnPremiseAdminNameExport, _sharePointOnPremiseAdminPasswordExport, false, 0,
                    _sharePointOnPremiseDomainNameExport);
                if (contentDatabase.Contains("_admin/ManageContentDatabase.aspx"))
                {
                    var htmlDocument = new HtmlDocument();
                    htmlDocument.LoadHtml(contentDatabase);
                    var htmlNodeCollection = htmlDocument.DocumentNode.SelectSingleNode("//table[2]")
                        .SelectNodes("//tr");
                    for (var i = 0; i < htmlNodeCollection.Count; i++)
                    {
                        if (i > 0)
                        {
                            var htmlNodeCollection2 = htmlNodeCollection[i].SelectNodes("td");
                            var id = htmlNodeCollection[i].Attributes["id"].Value;
                            var rowClass = htmlNodeCollection[i].Attributes["class"].Value;
                            var whoUrl = cleanWebUrl(htmlNodeCollection2[1].InnerText).TrimEnd(new[]
                            {
                                '/'
                            });
                            // Rows with an empty URL, no class or the dbdisabled class are
                            // skipped.
                            if (!string.IsNullOrEmpty(whoUrl) && !string.IsNullOrEmpty(rowClass) &&
                                !"dbdisabled".Equals(rowClass, StringComparison.OrdinalIgnoreCase))
                            {
                                Logger.Debug("Added Guid {0}, Url {1}", id, whoUrl);
                                // Add throws on an id already present, so running this twice on
                                // one instance fails on the second pass instead of merging.
                                _dictionaryContentDatabases.Add(id, whoUrl);
                                GetMemberUrl(id);
                            }
                        }
                    }

                    return;
                }

                Logger.Debug("Content DB empty");
            }
            else
            {
                Logger.Debug("No Source central administration Url provided");
            }
        }

        /// <summary>
        ///     Build Dictionary of FarmId
        /// </summary>
        private void GetFarmMapping()
        {
            // Merges the site URLs from GetDatabaseManagePath into _dictionaryMySiteUrl, keeping
            // the existing database id when a URL is already present. Because
            // GetDatabaseManagePath receives _dictionaryContentDatabases itself, this call also
            // removes the MySite entry from it.
            foreach (var oneContentDatabase in GetDatabaseManagePath(_dictionaryContentDatabases))
            {
                if (!_dictionaryMySiteUrl.ContainsKey(oneContentDatabase.Key))
                {
                    _dictionaryMySiteUrl.Add(oneContentDatabase.Key, oneContentDatabase.Value);
                }
            }
        }

        /// <summary>
        ///     Get additional Web Application URL to be imported
        /// </summary>
        /// <param name="webApplicationUrlList"></param>
        /// <returns></returns>
        private Dictionary<string, string> GetDatabaseManagePath(Dictionary<string, string> webApplicationUrlList)
        {
            // For each web application except the MySite one, scrapes the Central Administration
            // site manager page. It maps each listed site URL (web application URL plus the
            // cleaned first cell) to that database id. The MySite entry is removed from the passed
            // dictionary itself.
            var webRequestHelper = new WebRequestHelper(_configuration);
            var databaseIdsByUrl = new Dictionary<string, string>();
            // Only the first entry equal to the MySite URL is removed.
            var keyValuePair = webApplicationUrlList.FirstOrDefault(IsMySiteInWebApplicationUrlList);
            if (!string.IsNullOrEmpty(keyValuePair.Key))
            {
                webApplicationUrlList.Remove(keyValuePair.Key);
            }

            foreach (var webApplicationUrlOne in webApplicationUrlList)
            {
                Logger.Debug("About to get Url to Site www.{0}", webApplicationUrlOne.Value);
                var databaseId = webApplicationUrlOne.Key;
                var contentDatabase = webRequestHelper.MakeGetRequest(
                    _configuration.SharePointOnPremiseCentralAdministrationUrlExport + "/_admin/sitemanager.aspx?WebAppId=" +
                    databaseId + "&Scope=&apos;Webs&apos;", "_admin/sitemanager.aspx",
                    _sharePointOnPremiseAdminNameExport, _sharePointOnPremiseAdminPasswordExport, false, 0,
                    _sharePointOnPremiseDomainNameExport);
                // Pages without the CantRestoreMessageDiv text are treated as empty and skipped.
                if (contentDatabase.Contains("CantRestoreMessageDiv"))
                {
                    var htmlDocument = new HtmlDocument();
                    htmlDocument.LoadHtml(contentDatabase);
                    var htmlNodeCollection2 =
                        htmlDocument.DocumentNode.SelectSingleNode("//table[2]").SelectNodes("//tr");
                    for (var i = 0; i < htmlNodeCollection2.Count; i++)
                    {
                        if (i <= 0)
                            continue;
                        var htmlNodeCollection3 = htmlNodeCollection2[i].SelectNodes("td");
                        // cleanWebUrl strips only the bracket markers and pipes, so any
                        // surrounding spaces stay part of the key.
                        var siteUrl = webApplicationUrlOne.Value + cleanWebUrl(htmlNodeCollection3[0].InnerText);
                        Logger.Debug("Adding Farm with {0}, with farmID: {1}.", siteUrl, databaseId);
                        try
                        {
                            // A URL listed twice makes Add throw; the exception is logged and the
                            // first database id is kept.
                            databaseIdsByUrl.Add(siteUrl, databaseId);
                        }
                        catch (Exception exception)
                        {
                            Logger.Warn(exception, "Message: {0}", exception.Message);
                        }
                    }
                }
                else
                {
                    Logger.Debug("Database empty");
                }
            }

            return databaseIdsByUrl;
        }

        /// <summary>
        ///     Clean Url
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        private static string cleanWebUrl(string url)
        {
            // Removes the literal [ Default ] and [ Inherited ] markers and every pipe character,
            // and keeps all other text, spaces included. For example, /sites|[ Default ] becomes
            // /sites. Null or empty input is returned as is.
            if (string.IsNullOrEmpty(url))
            {
                return url;
            }

            return url.Replace("[ Default ]", string.Empty).Replace("[ Inherited ]", string.Empty).Replace("|", string.Empty);
        }

        /// <summary>
        ///     Get Personal site associated with the user
        /// </summary>
        /// <param name="baseUrl"></param>
        /// <param name="sharePointUserId"></param>
        /// <returns></returns>
        public string GetOneDriveMySitePersonalUrl(string baseUrl, string sharePointUserId)
        {
            // Looks up a user's personal URL without throwing. It returns PersonalUrl whenever
            // CSOM finds a profile, even when PersonalSpace is empty or undefined, which is only
            // warned about. It returns null when no profile is found or any exception occurs.
            // Unlike GetOneDriveSiteUrl, it does not take MutexLocker.
            ThrowIf.Argument.IsNull(baseUrl, nameof(baseUrl));
            ThrowIf.Argument.IsNull(sharePointUserId, nameof(sharePointUserId));

            try
            {
                Logger.Debug("Getting OneDrive for : {sharePointUserId}", sharePointUserId);
                var sharePointOnPremiseMySite =
                    _oneDriveCsom.GetOneDrive(baseUrl, sharePointUserId);
                if (sharePointOnPremiseMySite is not null)
                {
                    if (sharePointOnPremiseMySite.UserProfileProperties.ContainsKey("PersonalSpace"))
                    {
                        var onpremPersonalUrl = sharePointOnPremiseMySite.UserProfileProperties["PersonalSpace"];
                        if (string.IsNullOrEmpty(onpremPersonalUrl) || "undefined".Equals(onpremPersonalUrl))
                        {
                            Logger.Warn("MySite Url could not be retrieved for the user {0}", sharePointUserId);
                        }
                    }

                    return sharePointOnPremiseMySite.PersonalUrl;
                }

                Logger.Warn("No MySite was found for the user {0}", sharePointUserId);
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Exception: {0}", ex.Message);
            }

            return null;
        }

        /// <summary>
        ///     Get Shortened user Email
        /// </summary>
        /// <param name="userEmail"></param>
        /// <returns></returns>
        private string GetShortUser(string userEmail)
        {
            // Strips any domain part up to the first backslash and lowercases the rest, so DOM\AB
            // gives ab. Null or empty input yields the claims prefix as a placeholder.
            if (string.IsNullOrEmpty(userEmail))
            {
                return "i:0#.w|";
            }

            int backslashIndex = userEmail.IndexOf('\\');
            if (backslashIndex != -1)
            {
                userEmail = userEmail.Substring(backslashIndex + 1);
            }

            return userEmail.ToLowerInvariant();
        }

        /// <summary>
        ///     Process Firstname and lastname
        /// </summary>
        /// <param name="displayName"></param>
        /// <param name="givenName"></param>
        /// <param name="surname"></param>
        private void GetNames(string displayName, out string givenName, out string surname)
        {
            // Splits the display name at single spaces: the first word is the given name and the
            // rest, rejoined, the surname, so A B C gives A and B C. A one-word name gets the
            // claims prefix as surname, and a null or empty name gets it for both parts.
            if (string.IsNullOrEmpty(displayName))
            {
                givenName = "i:0#.w|";
                surname = "i:0#.w|";
            }
            else
            {
                var words = displayName.Split(' ');
                givenName = words[0];
                surname = string.Join(" ", words.Where((_, i) => i >= 1)).Trim();
                surname = string.IsNullOrEmpty(surname) ? "i:0#.w|" : surname;
            }
        }

        /// <summary>
        ///     Gets all members of a specific farm
        /// </summary>
        /// <param name="farmId"></param>
        private void GetMemberUrl(string farmId)
        {
            // Scrapes one content database's site page and stores the second cell of each
            // three-cell row after the header as a member path under the given id. These paths are
            // the prefixes that GetMySite and GetTeamSites strip.
            Logger.Debug("Getting Mysite user members for FarmId: {0}", farmId);
            var contentDatabase = _webRequestHelper.MakeGetRequest(_configuration.SharePointOnPremiseCentralAdministrationUrlExport +
                                                                   "/_admin/ManageContentDatabase.aspx?DatabaseId=" +
                                                                   farmId + "&showTree=1", string.Empty,
                _sharePointOnPremiseAdminNameExport,
                _sharePointOnPremiseAdminPasswordExport, false, 0,
                _sharePointOnPremiseDomainNameExport);
            if (!string.IsNullOrEmpty(contentDatabase) &&
                contentDatabase.Contains("ManageContentDatabaseSitesForm"))
            {
                var htmlDocument = new HtmlDocument();
                htmlDocument.LoadHtml(contentDatabase);
                var rows = (from n in htmlDocument.DocumentNode.SelectSingleNode("//table[2]").Descendants("tr").Skip(1)
                            select n.Elements("td").Select(p => p.InnerText.Trim()).ToList()).ToList();
                var memberUrls = new List<string>();
                foreach (var cells in rows)
                {
                    // Rows with any other number of cells are ignored.
                    if (cells.Count == 3)
                    {
                        var memberUrl = cells.Skip(1).ToArray()[0];
                        Logger.Debug("Adding team user to farmId: {0} with member {1}", farmId, memberUrl);
                        memberUrls.Add(memberUrl);
                    }
                }

                // Add throws if the id already has an entry. A page without the form marker stores
                // nothing, so later lookups by this id miss.
                _dictionaryGroupMembers.Add(farmId, memberUrls);
            }
            else
            {
                Logger.Debug("Content DB is empty");
            }
        }

        /// <summary>
        /// Both predicates compare a dictionary value with the MySite URL ignoring case. GetMySite
        /// uses this one to find the MySite database, and GetDatabaseManagePath uses the other to
        /// drop it.
        /// </summary>
        private bool IsMySiteInContentDB(KeyValuePair<string, string> siteDIPair)
        {
            return siteDIPair.Value.Equals(_configuration.SharePointOnPremiseMySiteUrlExport,
                StringComparison.InvariantCultureIgnoreCase);
        }

        private bool IsMySiteInWebApplicationUrlList(KeyValuePair<string, string> siteDIPair)
        {
            return siteDIPair.Value.Equals(_configuration.SharePointOnPremiseMySiteUrlExport,
                StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
