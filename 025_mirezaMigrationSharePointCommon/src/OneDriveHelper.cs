/*
 * Converts SharePoint and OneDrive data for the migration: user login strings, admin URLs, library
 * selections, folder paths, and CSOM role assignments and sharing settings turned into core-model
 * objects and ACL entries. Role assignments come in through RoleAssignments, which builds
 * SharePointRoleAssignment objects; AddAclItems then turns those into AclItem entries through the
 * private Resolve* helpers, and each helper asks OneDriveAclHelper.GetRoleDef for the role text.
 * GetCheckSharePointAdminUrl checks the configured admin URL and, when that fails, derives one
 * through GetSharePointAdminUrl. The only shared state is the static logger, so every method
 * depends on its arguments alone.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.CustomExceptions;
using mireza.Migration.Core.OneDriveSharePoint;
using Microsoft.SharePoint.Client;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using ObjectSharingInformation = mireza.Migration.Core.ObjectSharingInformation;
using ObjectSharingInformationUser = mireza.Migration.Core.ObjectSharingInformationUser;
using SharingLinkInfo = mireza.Migration.Core.SharingLinkInfo;
using SharingLinkKind = mireza.Migration.Core.SharingLinkKind;
using ObjectSharingSettings = Microsoft.SharePoint.Client.ObjectSharingSettings;

namespace mireza.Migration.SharePoint.Common
{
    public static class OneDriveHelper
    {
        /// <summary>
        /// One NLog logger for the whole class, named after it; it only writes Trace and Debug
        /// messages and never changes a result.
        /// </summary>
        private static readonly ILogger logger = LogManager.GetLogger(nameof(OneDriveHelper));

        /// <summary>The user-profile property that holds the OneDrive site, and the value it has before the site is made.</summary>
        public const string PersonalSpace = "PersonalSpace";
        public const string NoValue = "undefined";

        /// <summary>
        /// Prepends Constants.UserIdPrefix to the bare user name, with no check or trimming of the
        /// input.
        /// </summary>
        public static string SharePointOnlineUserId(string user)
        {
            return Constants.UserIdPrefix + user;
        }

        public static string SharePointUserId(string user, string domain)
        {
            return Constants.UserIdPrefix + domain + "\\" + user;
        }

        public static string GetLoginWithoutPrefix(string user)
        {
            // Stays null unless the login starts with Constants.UserIdPrefix, so callers get null
            // rather than the input for plain logins, and for null or empty ones.
            string lwp = null;
            if (!string.IsNullOrEmpty(user) && user.StartsWith(Constants.UserIdPrefix) &&
                user.IndexOf(Constants.UserIdPrefix, StringComparison.OrdinalIgnoreCase) != -1)
            {
                // Keeps everything after the first 18 characters of the login.
                lwp = user.Substring(18);
            }
            return lwp;
        }
        public static string GetAbsolutePathTeamSiteUrl(string url)
        {
            // e.g. https://tenant.sharepoint.com/sites/teamsite or /sites/teamsite
            if (StringUtil.IsValidUrl(url))
            {
                Uri uri = new Uri(url);
                url = HttpUtility.UrlDecode(uri.AbsolutePath);
            }
            // https://tenant.sharepoint.com/sites/teamsite/ or /sites/teamsite/
            return url.TrimEnd('/');
        }

        /// <summary>
        /// Returns an admin URL or throws ConfigurationCheckException. Hybrid setups must configure
        /// the URL, a configured SharePoint Online URL is used as given, and otherwise the URL is
        /// derived from the domain alone.
        /// </summary>
        public static string GetCheckSharePointAdminUrl(string domain, bool isHybrid, string sharePointAdminUrl = null)
        {
            // Only when both the domain and the configured URL are missing is the empty domain
            // handed to ThrowIf.Argument.IsEmpty.
            if (string.IsNullOrEmpty(domain) && string.IsNullOrEmpty(sharePointAdminUrl))
            {
                ThrowIf.Argument.IsEmpty(domain, "domain");
            }
            // Hybrid mode skips every URL check and returns whatever non-empty text is configured.
            if (isHybrid)
            {
                if (string.IsNullOrEmpty(sharePointAdminUrl))
                {
                    throw new ConfigurationCheckException(
                        @"Admin url must be given for SharePoint Hybrid from configuration /JobConfiguration/SharePointAdminUrl");
                }
                return sharePointAdminUrl;
            }

            // A configured admin URL is taken as-is only when StringUtil.IsValidUrl accepts it
            // and it contains "sharepoint.com".
            bool isGoodUrl = !string.IsNullOrEmpty(sharePointAdminUrl) &&
                             StringUtil.IsValidUrl(sharePointAdminUrl.ToLower()) &&
                             sharePointAdminUrl.ToLower().Contains(@"sharepoint.com");
            if (isGoodUrl)
                return sharePointAdminUrl;

            StringBuilder resultText = new StringBuilder();

            // Passing an empty admin name means only the domain itself is tried as a candidate.
            string url = GetSharePointAdminUrl(domain, string.Empty);
            if (!string.IsNullOrEmpty(url))
            {
                return url;
            }

            // The error text says whether a configured URL was present, so both the derivation and
            // the configuration can be checked from one message.
            resultText.AppendLine(!string.IsNullOrEmpty(sharePointAdminUrl)
                ? @"Cannot derive admin from '" + domain + @"'. Configured SharePointAdminUrl: " +
                  sharePointAdminUrl + @"'"
                : @"Cannot derive admin from '" + domain + @"', no SharePointAdminUrl is configured");

            // external sharing
            resultText.AppendLine(@"Please check that external sharing is enabled for SharePoint/Turn on or off external sharing by domain.");
            resultText.AppendLine(@"Guide to configure external sharing (Microsoft 365 for business)");
            resultText.AppendLine(@"Using site collections (SharePoint on premises)");
            resultText.AppendLine(
                @"The account used to upload the documents from the local drive to the SharePoint doucment libraries must have one of the following privileges");
            
            throw new ConfigurationCheckException(resultText.ToString());
        }

        public static string GetSharePointAdminUrl(string domainName, string adminName)
        {
            string adminUrl;
            int domainResult;
            string adminDomain;
            string onmicrosoftDomain;

            // The domain given as an argument is always tried first.
            List<string> domains = new List<string>{domainName};

            adminDomain = string.Empty;
            if (!string.IsNullOrEmpty(adminName))
            {
                if (adminName.Contains('@'))
                {
                   adminDomain = StringUtil.GetEmailDomainPart(adminName);
                }
                else if (adminName.Contains(@"\"))
                {
                    adminDomain = adminName.Substring(0, adminName.IndexOf(@"\", StringComparison.OrdinalIgnoreCase));
                }
            }

            // An empty admin name leaves adminDomain empty, which is still added to the list
            // unless domainName is empty too; the loop then skips empty entries.
            if (!string.Equals(domainName, adminDomain))
            {
                domains.Add(adminDomain);
            }

            adminUrl = string.Empty;
            foreach (var domain in domains)
            {
                if (!string.IsNullOrEmpty(domain))
                {
                    // Only domains containing "onmicrosoft." (matched without regard to case) can
                    // produce a URL; the last such match is used.
                    domainResult = domain.LastIndexOf(@"onmicrosoft.", StringComparison.OrdinalIgnoreCase);
                    if (domainResult != -1)
                    {
                        // adminDomain is reused here for the text before the match, and the suffix
                        // is the text starting 13 characters after the match begins.
                        adminDomain = domain.Substring(0, domainResult);
                        onmicrosoftDomain = domain.Substring(domainResult + 13);
                        if (!string.IsNullOrEmpty(adminDomain))
                        {
                            if (string.IsNullOrEmpty(onmicrosoftDomain))
                            {
                                // An empty suffix is replaced by "onmicrosoft" so that the URL
                                // still has a host ending.
                                onmicrosoftDomain = "onmicrosoft";
                            }

                            adminUrl = @"https://" + adminDomain + @"-admin." + onmicrosoftDomain;
                            // The URL is accepted only when StringUtil.IsValidUrl takes it as
                            // an absolute http or https URL; otherwise the next candidate
                            // domain is tried.
                            if (StringUtil.IsValidUrl(adminUrl))
                            {
                                break;
                            }
                            logger.Debug(@"No URL for domain {0} found - trying others", adminUrl);
                            adminUrl = string.Empty;
                        }
                    }
                }
            }

            // Empty when no candidate produced a URL that passed the URL check.
            return adminUrl;
        }

        /// <summary>
        /// Maps CSOM role assignments into the core model, one SharePointRoleAssignment per input
        /// in the same order; a null list gives an empty list. Member and RoleDefinitionBindings
        /// are read, so they must already be loaded in the CSOM context.
        /// </summary>
        public static List<SharePointRoleAssignment> RoleAssignments(
            List<RoleAssignment> roleAssignments)
        {
            if (roleAssignments == null) return new List<SharePointRoleAssignment>();

            var roles = new List<SharePointRoleAssignment>();

            foreach (RoleAssignment roleAssignment in roleAssignments)
            {
                // A binding collection that is null gives an empty definitions list rather than
                // leaving the assignment out.
                var defsList = new List<SharePointRoleAssignment.RoleDefinition>();

                if (roleAssignment.RoleDefinitionBindings != null)
                {
                    foreach (var def in roleAssignment.RoleDefinitionBindings)
                    {
                        defsList.Add(new SharePointRoleAssignment.RoleDefinition
                        {
                            Id = def.Id,
                            RoleTypeKind = CSOMEnumMapper.Map(def.RoleTypeKind)
                        });
                    }
                }

                SharePointUser member;
                // Only User principals carry Email; for groups and other principals Email stays
                // unset, which is why the Resolve* helpers fall back to LoginName or Title.
                if (roleAssignment.Member is User user)
                {
                    member = new SharePointUser
                    {
                        Email = user.Email,
                        LoginName = user.LoginName,
                        PrincipalType = CSOMEnumMapper.Map(user.PrincipalType),
                        Title = user.Title
                    };
                }
                else
                {
                    member = new SharePointUser
                    {
                        LoginName = roleAssignment.Member.LoginName,
                        Title = roleAssignment.Member.Title,
                        PrincipalType = CSOMEnumMapper.Map(roleAssignment.Member.PrincipalType)
                    };
                }
                
                var ra = new SharePointRoleAssignment
                {
                    RoleDefinitionBindings = defsList,
                    Member = member
                };
                roles.Add(ra);
            }

            return roles;
        }

        /// <summary>
        /// Picks the libraries named in the semicolon-separated documentsPath, matched without
        /// regard to case. When nothing is named, all libraries are taken. Named libraries that do
        /// not exist are reported through libraryNotfound but do not stop the call. documentsPath
        /// must not be null.
        /// </summary>
        public static List<InternalSharePointList> LibrariesToProcess(string documentsPath,
            List<InternalSharePointList> libraryLists, string userId, out string libraryNotfound)
        {
            List<string> libraryTypes;
            libraryNotfound = String.Empty;

            // For example, "Documents; Photos" becomes ["documents", "photos"]; with libraries
            // "Documents" and "Shared", libraryNotfound is "Libraries do not exist: photos" and
            // only "Documents" is returned.
            libraryTypes = documentsPath.ToLower().Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x =>  x.Trim())
                .ToList();
            List<InternalSharePointList> libraryListstoProcess;
            if (libraryTypes.Count > 0)
            {
                List<string> selectedLibrariesNotExisting = libraryTypes
                    .Except(libraryLists.Select(x => x.Title), StringComparer.OrdinalIgnoreCase).ToList();

                if (selectedLibrariesNotExisting.Count > 0)
                {
                    logger.Debug(@"Fix job config: Libraries do not exist for user {0} - {1}",
                        string.Join(@";", selectedLibrariesNotExisting));
                    libraryNotfound = @"Libraries do not exist: " + string.Join(@";", selectedLibrariesNotExisting);
                }

                // Titles are lowered before the Contains test because libraryTypes holds lowercase
                // names.
                libraryListstoProcess = libraryLists
                    .Where(x => libraryTypes.Contains(x.Title.ToLower()))
                    .ToList();
            }
            else
            {
                // Returns a new list, so callers can change the result without touching
                // libraryLists.
                libraryListstoProcess = libraryLists.ToList();
            }

            return libraryListstoProcess;
        }

        /// <summary>
        /// Builds the folder path relative to the library: the part of path after
        /// documentDefaultView, minus its last segment, behind the library title and an optional
        /// googleFolder prefix. Returns empty when the view text is not found or nothing follows
        /// it.
        /// </summary>
        public static string GetFolderPathIncludingLibraryTitle(string path, string documentDefaultView, string libraryTitle,
            Configuration configuration,  string googleFolder)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));

            string finalPath;
            // Match without regard to case; documentDefaultView must not be null, since its Length
            // is read.
            int parPos = path.IndexOf(documentDefaultView, StringComparison.OrdinalIgnoreCase);
            string libName;
            int viewIndex;
            int viewLength = documentDefaultView.Length;

            // For Exchange web-service imports the library title is left out of the path.
            libName = !configuration.IsExchangeWsImport() ? libraryTitle : string.Empty;

            if (parPos != -1)
            {
                path = path.Substring(parPos + viewLength);
                // The last '/' separates the file name. Example: view "/view", path
                // "/lib/view/A/B/f.txt" leaves "/A/B/f.txt", the folder part becomes "A/B", and
                // with title "Docs" and googleFolder "G" the result is "G/Docs/A/B".
                viewIndex = path.LastIndexOf('/');
                if (viewIndex != -1)
                {
                    // A file directly under the view, such as "/f.txt", leaves an empty folder,
                    // and the result is just the library title.
                    finalPath = path.Substring(0, viewIndex).TrimStart('/');
                    finalPath = string.IsNullOrEmpty(finalPath) ? libName : libName + @"/" + finalPath;
                    if (!string.IsNullOrEmpty(googleFolder))
                    {
                        finalPath = googleFolder + @"/" + finalPath;
                    }
                    // Trim removes the leading slash left when libName is empty, e.g. "/A/B"
                    // becomes "A/B".
                    finalPath = finalPath.Trim('/');
                    return finalPath;
                }

                return string.Empty;
            }

            return string.Empty;
        }

        /// <summary>
        /// Copies CSOM sharing settings into the core ObjectSharingInformation. Returns null when
        /// the settings, their sharing information or the shared-with-users collection is null.
        /// </summary>
        public static ObjectSharingInformation BuildObjectSharingInformation(ObjectSharingSettings settings)
        {
            if (settings != null && settings.ObjectSharingInformation != null &&
                settings.ObjectSharingInformation.SharedWithUsersCollection != null)
            {
                // Only email and the external flag are kept for each shared-with user.
                var users = new List<ObjectSharingInformationUser>(settings.ObjectSharingInformation
                    .SharedWithUsersCollection.Count);

                foreach (var user in settings.ObjectSharingInformation.SharedWithUsersCollection)
                {
                    users.Add(new ObjectSharingInformationUser
                    {
                        Email = user.Email,
                        IsExternalUser = user.IsExternalUser
                        
                    });
                }

                var sharingLinks = new List<SharingLinkInfo>();
                foreach (var s in settings.ObjectSharingInformation.SharingLinks)
                {
                    // LinkKind is cast by numeric value, so the CSOM and core SharingLinkKind
                    // enums must use the same underlying numbers.
                    SharingLinkInfo sli = new SharingLinkInfo
                    {
                        AllowsAnonymousAccess = s.AllowsAnonymousAccess,
                        Created = s.Created,
                        Expiration = s.Expiration,
                        HasExternalGuestInvitees = s.HasExternalGuestInvitees,
                        IsActive = s.IsActive,
                        IsEditLink = s.IsEditLink,
                        IsFormsLink = s.IsFormsLink,
                        IsUnhealthy = s.IsUnhealthy,
                        LastModified = s.LastModified,
                        LinkKind = (SharingLinkKind)s.LinkKind,
                        RequiresPassword = s.RequiresPassword,
                        RestrictedShareMembership = s.RestrictedShareMembership,
                        ShareId = s.ShareId,
                        TypeId = s.TypeId,
                        Url = s.Url
                    };
                    sharingLinks.Add(sli);
                }

                var osi = new ObjectSharingInformation
                {
                    IsSharedWithGuest = settings.ObjectSharingInformation.IsSharedWithGuest,
                    SharedWithUsersCollection = users,
                    AnonymousEditLink = settings.ObjectSharingInformation.AnonymousEditLink,
                    AnonymousViewLink = settings.ObjectSharingInformation.AnonymousViewLink,
                    SharingLinks = sharingLinks
                };

                return osi;
            }

            return null;
        }

        /// <summary>
        /// Maps the server's major version number (15 to SharePoint 2013, 16 to SharePoint 2016)
        /// and returns null for any other major version.
        /// </summary>
        public static MigrationPlatformExport? GetSharePointVersion(Version version)
        {
            switch (version.Major)
            {
                case 15:
                    return MigrationPlatformExport.SharePoint2013;

                case 16:
                    return MigrationPlatformExport.SharePoint2016;
            }

            return null;
        }

        /// <summary>
        /// Produces "&lt;app version&gt; (CLOUD );Migration" as the user-agent text.
        /// </summary>
        public static string SharePointThrottleUserAgent()
        {
            return string.Format("{0} (CLOUD );{1}", VersionHelper.GetAppVersionString(), "Migration");
        }

        /// <summary>
        /// Works out a SharingLinkKind from ACL-style scope, role and user text. An unknown role
        /// gives Uninitialized; Edit and Contribute roles count as edit access; any other role
        /// counts as view.
        /// </summary>
        public static SharingLinkKind ResolveLinkKind(string scope, string role, string user)
        {
            var rd = OneDriveAclHelper.GetRoleDef(role);
            if (rd == RoleDefId.NotFound)
            {
                logger.Trace("Could not resolve SharingLinkKind from {0} {1}", role, scope);
                return SharingLinkKind.Uninitialized;
            }

            var edit = rd == RoleDefId.Edit || rd == RoleDefId.Contribute;

            var kind = SharingLinkKind.Uninitialized;
            // Scope matching is exact and case-sensitive; any scope other than the three listed
            // stays Uninitialized.
            switch (scope)
            {
                case @"domain":
                    kind = edit ? SharingLinkKind.AnonymousEdit : SharingLinkKind.AnonymousView;
                    break;

                case @"organization":
                    kind = edit ? SharingLinkKind.OrganizationEdit : SharingLinkKind.OrganizationView;
                    break;

                case @"user":
                    // For "user" scope the user text must be a SharingLinkKind member name; if it
                    // is not, TryParse leaves kind at the enum's default value.
                    Enum.TryParse(user, out kind);
                    break;
            }

            logger.Trace("SharingLinkKind {0} for {1} {2} {3}", kind, scope, role, user);
            return kind;
        }

        /// <summary>
        /// Converts role assignments into ACL entries, one entry per kept role binding, so a member
        /// holding two roles yields two items. Returns an empty list for null input, or when the
        /// configuration turns off document permissions for Office 365 or for on-premises
        /// SharePoint.
        /// </summary>
        public static List<AclItem> AddAclItems(Configuration configuration, List<SharePointRoleAssignment> roleAssignments,
            bool isGoogle, bool overrideAcl, bool isGoogleSharedDrive)
        {
            if (roleAssignments == null) return new List<AclItem>();

            if ((configuration.SharePointDocumentSharingType == DocumentEmailSharingType.NoDocumentPermissions &&
                 configuration.MigrationPlatform == MigrationPlatformExport.Office365))
            {
                return new List<AclItem>();
            }

            if (configuration.SharePointOnPremiseDocumentSharingType == DocumentEmailSharingType.NoDocumentPermissions && configuration.IsSharePointOnPremise(true))
            {
                return new List<AclItem>();
            }
            var aclItems = new List<AclItem>();
            foreach (var ra in roleAssignments)
            {
                // Null assignments and assignments without a member are skipped instead of failing
                // the whole list.
                if (ra?.Member == null) continue;

                // Reader bindings, null bindings and the binding with Id 1073741825 are dropped
                // before resolving.
                var rds = ra.RoleDefinitionBindings.Where(x => x != null && x.RoleTypeKind != SharePointRoleType.Reader && x.Id != 1073741825);
                // exclude Limited access and Reader

                foreach (var rd in rds)
                {
                    AclItem acl;
                    // Principal types other than User, SecurityGroup and SharePointGroup produce
                    // no entry.
                    switch (ra.Member.PrincipalType)
                    {
                        case SharePointPrincipalType.User:
                            acl = ResolveUsers(ra.Member, rd, isGoogle, overrideAcl,
                                isGoogleSharedDrive);
                            break;
                        case SharePointPrincipalType.SecurityGroup:
                            acl = ResolveDomainUsers(ra.Member, rd, isGoogle,
                                overrideAcl, isGoogleSharedDrive);
                            // This IndexOf uses the default culture-sensitive, case-sensitive
                            // comparison. For non-Google targets, a security group without
                            // "spo-grid-all-users/" in its login is changed from "group" to
                            // "anyone" scope.
                            var at = ra.Member.LoginName.IndexOf(@"spo-grid-all-users/");
                            if (acl != null && !isGoogle && at < 0)
                            {
                                acl.Scope = "anyone";
                            }
                            break;
                        // For non-Google targets, SharePoint groups get "domain" scope instead of
                        // the "group" set by ResolveGroups.
                        case SharePointPrincipalType.SharePointGroup:
                            acl = ResolveGroups(ra.Member, rd, isGoogle, overrideAcl, isGoogleSharedDrive);
                            if (!isGoogle && acl != null)
                            {
                                acl.Scope =@"domain";
                            }
                            break;
                        default:
                            acl = null;
                            break;
                    }

                    if (acl != null)
                    {
                        logger.Trace("ACL added user: {0} role: {1}, scope: {2}", acl.User, acl.Role, acl.Scope);
                        aclItems.Add(acl);
                    }
                }
            }

            return aclItems;
        }

        /// <summary>
        /// Gives the ACL scope text for a principal type: "user" for users, "domain" for SharePoint
        /// groups, and empty for any other type.
        /// </summary>
        public static string MapPrincipalTypeToAcl(SharePointPrincipalType principalType, string loginName)
        {
            switch (principalType)
            {
                case SharePointPrincipalType.User:
                    return @"user";
                case SharePointPrincipalType.SecurityGroup:
                    // A null login name makes this comparison false, so it returns "group", as
                    // does any login containing "spo-grid-all-users/" (matched without regard to
                    // case); other security-group logins return "anyone".
                    if (loginName?.IndexOf(@"spo-grid-all-users/", StringComparison.OrdinalIgnoreCase) < 0)
                    {
                        if (loginName.IndexOf(@"c:0-.f|rolemanager|spo-grid-all-users/",
                                StringComparison.OrdinalIgnoreCase) != -1)
                        {
                            return @"group";
                        }

                        return @"anyone";
                    }

                    return @"group";

                case SharePointPrincipalType.SharePointGroup:
                    return @"domain";
            }

            return string.Empty;
        }

        /// <summary>
        /// Builds a "user"-scoped entry, or null when GetRoleDef gives no role text for the binding
        /// id under the Google, override and shared-drive flags.
        /// </summary>
        private static AclItem ResolveUsers(SharePointUser member, SharePointRoleAssignment.RoleDefinition rd, bool isGoogle,
            bool overrideAcl, bool isGoogleSharedDrive)
        {
            logger.Trace("Resolve RoleDefinition {0}", rd.Id);
            AclItem acl;
            var role = OneDriveAclHelper.GetRoleDef((RoleDefId)rd.Id, isGoogle, overrideAcl, isGoogleSharedDrive);
            if (string.IsNullOrEmpty(role))
            {
                logger.Debug("Do not include ROLE {0}", rd.Id);
                return null;
            }
            
            // A valid email is preferred as the ACL user; otherwise the login without its prefix
            // is used, which is null when the login lacks Constants.UserIdPrefix.
            if (StringUtil.IsValidEmail(member.Email))
            {
                acl = new AclItem
                {
                    Role = role,
                    Scope = @"user",
                    User = member.Email
                };
            }
            else
            {
                string user = GetLoginWithoutPrefix(member.LoginName);
                acl = new AclItem
                {
                    Role = role,
                    Scope = @"user",
                    User = user
                };
            }

            return acl;
        }

        /// <summary>
        /// Same role lookup as ResolveUsers, but gives a "group"-scoped entry for a security group.
        /// </summary>
        private static AclItem ResolveDomainUsers(SharePointUser member, SharePointRoleAssignment.RoleDefinition rd, bool isGoogle,
            bool overrideAcl, bool isGoogleSharedDrive)
        {
            logger.Trace("Resolve RoleDefinition {0}", rd.Id);
            AclItem acl = null;
            var role = OneDriveAclHelper.GetRoleDef((RoleDefId)rd.Id, isGoogle, overrideAcl, isGoogleSharedDrive);
            if (string.IsNullOrEmpty(role))
            {
                logger.Debug("Do not include ROLE {0}", rd.Id);
                return null;
            }
            
            // Falls back to the Title when there is no valid email; with neither, it returns null
            // and AddAclItems adds nothing.
            if (StringUtil.IsValidEmail(member.Email))
            {
                acl = new AclItem
                {
                    Role = role,
                    Scope = @"group",
                    User = member.Email
                };
            }
            else if(!string.IsNullOrEmpty(member.Title))
            {
                acl = new AclItem
                {
                    Role = role,
                    Scope = @"group",
                    User = member.Title
                };
            }

            return acl;
        }

        /// <summary>
        /// Gives a "group"-scoped entry keyed by the SharePoint group's login name, or null when no
        /// role text results.
        /// </summary>
        private static AclItem ResolveGroups(SharePointUser member, SharePointRoleAssignment.RoleDefinition rd, bool isGoogle,
            bool overrideAcl, bool isGoogleSharedDrive)
        {
            // Groups whose title contains "SharingLinks." are skipped before any role lookup.
            if (!string.IsNullOrEmpty(member.Title) && member.Title.Contains(@"SharingLinks."))
            {
                return null;
            }
            logger.Trace("Resolve RoleDefinition {0}", member.Title);
            var role = OneDriveAclHelper.GetRoleDef((RoleDefId)rd.Id, isGoogle, overrideAcl, isGoogleSharedDrive);
            if (string.IsNullOrEmpty(role))
            {
                logger.Debug("Do not include ROLE {0}", rd.Id);
                return null;
            }
            AclItem acl = new AclItem
            {
                Role = role,
                Scope = @"group",
                User = member.LoginName,
            };

            return acl;
        }
        
        /// <summary>
        /// Returns what follows "sharepoint." in the host, e.g. "tenant-admin.sharepoint.com" gives
        /// "com" and "tenant-admin.sharepoint.us" gives "us" (the SharePoint and OneDrive hosts are
        /// built from it). A host without it throws; a malformed URL throws from the Uri constructor.
        /// </summary>
        public static string GetTopLevelDomainFromSharePointAdminUrl(string sharePointAdminUrl)
        {
            // An empty or null URL returns empty instead of throwing, so callers must handle an
            // empty result.
            if (string.IsNullOrEmpty(sharePointAdminUrl))
                return string.Empty;

            Uri url = new Uri(sharePointAdminUrl);
            string host = url.GetComponents(UriComponents.Host, UriFormat.UriEscaped);

            string domain = @"sharepoint.";
            // LastIndexOf takes the last "sharepoint." in the host, so a host such as
            // "sharepoint.tenant.sharepoint.com" yields "com".
            int hostIndex = host.LastIndexOf(domain, StringComparison.OrdinalIgnoreCase);
            string subdomainName = string.Empty;
            if (hostIndex != -1)
            {
                subdomainName = host.Substring(hostIndex + domain.Length);
            }

            if (!string.IsNullOrEmpty(subdomainName))
            {
                return subdomainName;
            }
            throw new SharePointMigrationException("cannot extract sub domain: " + sharePointAdminUrl);
        }
    }
}
