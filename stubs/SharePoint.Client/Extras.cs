// Stand-in for SharePoint CSOM: sharing, user profiles, principal resolution, the tenant admin
// API and the migration API of a site. Migration jobs, read jobs and provisioned containers are
// recorded in the site's _migration.json of the local store; user profiles are read from
// <host>/_profiles.json, else built from the site's users.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.SharePoint.Client.Utilities;

namespace Microsoft.SharePoint.Client
{
    public enum SharingOperationStatusCode { CompletedSuccessfully = 0, AccessRequestsQueued = 1, NoResolvedUsers = -1, AccessDenied = -2, CrossSiteRequestNotSupported = -3, UnknowError = -4 }

    public class SharingResult : ClientObject
    {
        internal SharingResult(ClientRuntimeContext context, string url) : base(context, url) { }
        public SharingOperationStatusCode StatusCode { get; internal set; }
        public string ErrorMessage { get; internal set; }
        public string Url => base.Url;
    }

    public class SharingLinkInfo
    {
        public bool AllowsAnonymousAccess { get; set; }
        public string Created { get; set; }
        public string Expiration { get; set; }
        public bool HasExternalGuestInvitees { get; set; }
        public bool IsActive { get; set; }
        public bool IsEditLink { get; set; }
        public bool IsFormsLink { get; set; }
        public bool IsUnhealthy { get; set; }
        public string LastModified { get; set; }
        public int LinkKind { get; set; }
        public bool RequiresPassword { get; set; }
        public bool RestrictedShareMembership { get; set; }
        public Guid ShareId { get; set; }
        public string TypeId { get; set; }
        public string Url { get; set; }
    }

    public class ObjectSharingInformationUser : ClientObject
    {
        internal ObjectSharingInformationUser(ClientRuntimeContext context, string url) : base(context, url) { }
        public string Email { get; set; }
        public bool IsExternalUser { get; set; }
        public string LoginName { get; set; }
        public string Name { get; set; }
    }

    public class ObjectSharingInformation : ClientObject
    {
        internal ObjectSharingInformation(ClientRuntimeContext context, string url, List<ObjectSharingInformationUser> users) : base(context, url)
        {
            SharedWithUsersCollection = new ClientObjectCollection<ObjectSharingInformationUser>(context, url, () => users);
            IsSharedWithGuest = users.Any(u => u.IsExternalUser);
        }
        public string AnonymousEditLink { get; set; }
        public string AnonymousViewLink { get; set; }
        public bool IsSharedWithGuest { get; set; }
        public ClientObjectCollection<ObjectSharingInformationUser> SharedWithUsersCollection { get; }
        public List<SharingLinkInfo> SharingLinks { get; set; } = new List<SharingLinkInfo>();
    }

    public class SharingPermissionInformation : ClientObject
    {
        internal SharingPermissionInformation(ClientRuntimeContext context, string url, string name) : base(context, url) { PermissionName = name; }
        public string PermissionName { get; }
        public string PermissionId => PermissionName;
        public bool IsDefaultPermission => PermissionName == "Edit";
    }

    /// <summary>Who an object is shared with: the users of its item's role assignments.</summary>
    public class ObjectSharingSettings : ClientObject
    {
        internal ObjectSharingSettings(ClientRuntimeContext context, string url) : base(context, url) { }
        public ObjectSharingInformation ObjectSharingInformation
        {
            get
            {
                var meta = SpStore.Meta(Host, Url);
                var users = meta.RoleAssignments.Where(r => r.PrincipalType == (int)PrincipalType.User).Select(r =>
                {
                    var email = r.LoginName != null && r.LoginName.Contains("|") ? r.LoginName.Substring(r.LoginName.LastIndexOf('|') + 1) : r.LoginName;
                    return new ObjectSharingInformationUser(Context, Url) { Email = email, LoginName = r.LoginName, Name = r.Title, IsExternalUser = r.LoginName != null && r.LoginName.Contains("#ext#") };
                }).ToList();
                return new ObjectSharingInformation(Context, Url, users);
            }
        }

        public ClientObjectCollection<SharingPermissionInformation> SharingPermissions
            => new ClientObjectCollection<SharingPermissionInformation>(Context, Url, () => new[] { "Read", "Edit" }.Select(n => new SharingPermissionInformation(Context, Url, n)));
    }

    /// <summary>The site's migration records.</summary>
    internal class MigrationData
    {
        public List<MigrationJobRecord> Jobs { get; set; } = new List<MigrationJobRecord>();
        public ProvisionedMigrationContainersInfo Containers { get; set; }
        public ProvisionedMigrationQueueInfo Queue { get; set; }
    }

    internal class MigrationJobRecord
    {
        public Guid JobId { get; set; }
        public string Kind { get; set; }
        public Guid SourceId { get; set; }
        public string DataContainerUri { get; set; }
        public string MetadataContainerUri { get; set; }
        public string ListName { get; set; }
        public bool Encrypted { get; set; }
        public string[] Urls { get; set; }
        public DateTime Created { get; set; }
    }

    public class ProvisionedMigrationContainersInfo
    {
        public string DataContainerUri { get; set; }
        public string MetadataContainerUri { get; set; }
        public byte[] EncryptionKey { get; set; }
    }

    public class ProvisionedMigrationQueueInfo
    {
        public string JobQueueUri { get; set; }
        public byte[] EncryptionKey { get; set; }
    }

    public class EncryptionOption
    {
        public byte[] AES256CBCKey { get; set; }
    }

    public class AsyncReadOptions
    {
        public bool IncludeDirectDescendantsOnly { get; set; }
        public bool IncludeExtendedMetadata { get; set; }
        public bool IncludeSecurity { get; set; }
        public bool IncludeVersions { get; set; }
        public string StartChangeToken { get; set; }
    }

    public class AsyncReadJobInfo
    {
        public Guid JobId { get; set; }
        public string JobQueueUri { get; set; }
        public byte[] EncryptionKey { get; set; }
        public string ManifestContainerUri { get; set; }
    }

    /// <summary>The migration API of a site, recorded in the site's store.</summary>
    public static class SiteMigration
    {
        internal static string File(Site site) => Path.Combine(site.FullPath, "_migration.json");
        internal static MigrationData Load(Site site) => SpStore.Read<MigrationData>(File(site)) ?? new MigrationData();
        internal static void Save(Site site, MigrationData data) => SpStore.Write(File(site), data);
        /// <summary>A container address in the local store (file URI of a folder).</summary>
        internal static string Container(Site site, string name) => new Uri(Path.Combine(site.FullPath, "_migration", name) + Path.DirectorySeparatorChar).AbsoluteUri;
    }
}

namespace Microsoft.SharePoint.Client.Utilities
{
    public enum PrincipalType { None = 0, User = 1, DistributionList = 2, SecurityGroup = 4, SharePointGroup = 8, All = 15 }
    public enum PrincipalSource { None = 0, UserInfoList = 1, Windows = 2, MembershipProvider = 4, RoleProvider = 8, All = 15 }

    public class PrincipalInfo
    {
        public int PrincipalId { get; set; }
        public string LoginName { get; set; }
        public string DisplayName { get; set; }
        public string Email { get; set; }
        public PrincipalType PrincipalType { get; set; }
        public string Department { get; set; }
        public string JobTitle { get; set; }
    }

    public static class Utility
    {
        /// <summary>Finds the principal among the site's users by login, e-mail or name; with
        /// addToUserInfoList an unknown login is added.</summary>
        public static ClientResult<PrincipalInfo> ResolvePrincipal(ClientRuntimeContext context, Web web, string input, PrincipalType scopes, PrincipalSource sources, UserCollection usersContainer, bool inputIsEmailOnly)
        {
            var result = new ClientResult<PrincipalInfo>();
            context.Enqueue(() =>
            {
                var data = SpStore.Users(web.Host, web.ServerRelativeUrl);
                var p = data.Principals.FirstOrDefault(x => string.Equals(x.Email, input, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(x.LoginName, input, StringComparison.OrdinalIgnoreCase)
                    || (x.LoginName ?? "").EndsWith("|" + input, StringComparison.OrdinalIgnoreCase)
                    || (!inputIsEmailOnly && string.Equals(x.Title, input, StringComparison.OrdinalIgnoreCase)));
                result.Value = p == null ? null : new PrincipalInfo { PrincipalId = p.Id, LoginName = p.LoginName, DisplayName = p.Title, Email = p.Email, PrincipalType = (PrincipalType)p.PrincipalType };
            });
            return result;
        }
    }
}

namespace Microsoft.SharePoint.Client.UserProfiles
{
    public class PersonProperties : ClientObject
    {
        internal PersonProperties(ClientRuntimeContext context, string url) : base(context, url) { }
        internal Dictionary<string, string> Data;
        public override bool ServerObjectIsNull => Data == null;
        public string AccountName => Get("AccountName");
        public string DisplayName => Get("PreferredName") ?? Get("DisplayName");
        public string Email => Get("WorkEmail");
        public string PersonalUrl => Get("PersonalUrl");
        public string PictureUrl => Get("PictureURL");
        public string Title => Get("Title");
        public Dictionary<string, string> UserProfileProperties => Data ?? new Dictionary<string, string>();
        private string Get(string key) => Data != null && Data.TryGetValue(key, out var v) ? v : null;
    }

    /// <summary>Queues the making of OneDrive personal sites: each account gets a web under
    /// /personal/ on the tenant's -my host with its "Documents" library, as OneDrive names them.</summary>
    public class ProfileLoader : ClientObject
    {
        private ProfileLoader(ClientRuntimeContext context) : base(context, "/") { }

        public static ProfileLoader GetProfileLoader(ClientRuntimeContext context) => new ProfileLoader(context);

        public void CreatePersonalSiteEnqueueBulk(string[] emailIDs)
        {
            var first = Host.Split('.')[0];
            var tenant = first.EndsWith("-admin") ? first.Substring(0, first.Length - 6) : first.EndsWith("-my") ? first.Substring(0, first.Length - 3) : first;
            var myHost = tenant + "-my" + Host.Substring(first.Length);
            Context.Enqueue(() =>
            {
                foreach (var email in emailIDs ?? new string[0])
                {
                    var webUrl = "/personal/" + email.Replace('@', '_').Replace('.', '_');
                    var webFile = Path.Combine(SpStore.Dir(myHost, webUrl), SpStore.WebFile);
                    if (System.IO.File.Exists(webFile)) continue;
                    SpStore.Write(webFile, new WebInfo { Title = email });
                    SpStore.Write(Path.Combine(SpStore.Dir(myHost, webUrl + "/Documents"), SpStore.ListFile), new ListInfo { Title = "Documents", BaseTemplate = 700 });
                    var users = SpStore.Users(myHost, webUrl);
                    users.Principals.Add(new PrincipalInfoData { Id = users.NextId++, LoginName = "i:0#.f|membership|" + email, Title = email, Email = email });
                    SpStore.SaveUsers(myHost, webUrl, users);
                }
            });
        }
    }

    public class PeopleManager : ClientObject
    {
        public PeopleManager(ClientRuntimeContext context) : base(context, "/") { }

        /// <summary>The profile of an account: from _profiles.json of the host, else from the
        /// site's users, with the personal site named after the login as OneDrive names it.</summary>
        public PersonProperties GetPropertiesFor(string accountName)
        {
            var props = new PersonProperties(Context, "/");
            Context.Enqueue(() =>
            {
                var profiles = SpStore.Read<Dictionary<string, Dictionary<string, string>>>(Path.Combine(SpStore.Root, Host.ToLowerInvariant(), "_profiles.json"));
                var key = accountName ?? "";
                if (profiles != null && profiles.TryGetValue(key, out var found)) { props.Data = found; return; }
                var user = SpStore.Users(Host, Context.WebUrl).Principals.FirstOrDefault(p => string.Equals(p.LoginName, key, StringComparison.OrdinalIgnoreCase) || string.Equals(p.Email, key, StringComparison.OrdinalIgnoreCase));
                if (user == null) return;
                var email = user.Email ?? key;
                var tenant = Host.Split('.')[0].Replace("-admin", "");
                props.Data = new Dictionary<string, string>
                {
                    { "AccountName", user.LoginName }, { "PreferredName", user.Title }, { "WorkEmail", email },
                    { "PersonalUrl", "https://" + tenant + "-my.sharepoint.com/personal/" + email.Replace('@', '_').Replace('.', '_') + "/" },
                    { "UserName", email },
                };
            });
            return props;
        }
    }
}

namespace Microsoft.SharePoint.ApplicationPages.ClientPickerQuery
{
    using Microsoft.SharePoint.Client.Utilities;

    public class ClientPeoplePickerQueryParameters
    {
        public string QueryString { get; set; }
        public PrincipalSource PrincipalSource { get; set; }
        public PrincipalType PrincipalType { get; set; }
        public int MaximumEntitySuggestions { get; set; }
        public bool AllowMultipleEntities { get; set; }
        public bool AllowEmailAddresses { get; set; }
        public int SharePointGroupID { get; set; }
    }
}

namespace Microsoft.Online.SharePoint.TenantAdministration
{
    using Microsoft.SharePoint.Client;

    public class SiteCreationProperties
    {
        public string Url { get; set; }
        public string Title { get; set; }
        public string Owner { get; set; }
        public string Template { get; set; }
        public uint Lcid { get; set; } = 1033;
        public long StorageMaximumLevel { get; set; }
    }

    public class SpoOperation : ClientObject
    {
        internal SpoOperation(ClientRuntimeContext context, string url) : base(context, url) { }
        public bool IsComplete { get; internal set; }
        public int PollingInterval => 1000;
    }

    public class SiteProperties : ClientObject
    {
        internal SiteProperties(ClientRuntimeContext context, string url, string host) : base(context, url) { this.host = host; }
        private readonly string host;
        public new string Url => "https://" + host + (base.Url == "/" ? "" : base.Url);
        public string Title => SpStore.Read<WebInfo>(Path.Combine(SpStore.Dir(host, base.Url), SpStore.WebFile))?.Title;
        public string Template => "STS#0";
    }

    public class SPOSitePropertiesEnumerable : ClientObjectCollection<SiteProperties>
    {
        internal SPOSitePropertiesEnumerable(ClientRuntimeContext context, Func<IEnumerable<SiteProperties>> source) : base(context, "/", source) { }
        /// <summary>Null: every site comes in one page.</summary>
        public string NextStartIndexFromSharePoint => null;
    }

    /// <summary>The tenant admin API: sites are created in the store at once.</summary>
    public class Tenant : ClientObject
    {
        public Tenant(ClientRuntimeContext context) : base(context, "/") { }

        /// <summary>The tenant's site collections: the sites of the admin host's tenant.</summary>
        public SPOSitePropertiesEnumerable GetSitePropertiesFromSharePoint(string startIndex, bool includeDetail)
        {
            var host = Host.Replace("-admin.", ".");
            return new SPOSitePropertiesEnumerable(Context, () => SpStore.SiteCollections(host).Select(u => new SiteProperties(Context, u, host)));
        }

        /// <summary>The site collection at the url; a url with no site fails the query.</summary>
        public SiteProperties GetSitePropertiesByUrl(string url, bool includeDetail)
        {
            var uri = new Uri(url);
            Context.Enqueue(() =>
            {
                if (!System.IO.File.Exists(Path.Combine(SpStore.Dir(uri.Host, uri.AbsolutePath), SpStore.WebFile)))
                    throw new ServerException("Cannot get site " + url + ".", "Microsoft.Online.SharePoint.Common.SpoNoSiteException", -1);
            });
            return new SiteProperties(Context, uri.AbsolutePath, uri.Host);
        }

        public SpoOperation CreateSite(SiteCreationProperties properties)
        {
            var uri = new Uri(properties.Url);
            var op = new SpoOperation(Context, uri.AbsolutePath);
            Context.Enqueue(() =>
            {
                var webFile = Path.Combine(SpStore.Dir(uri.Host, uri.AbsolutePath), SpStore.WebFile);
                if (System.IO.File.Exists(webFile)) throw new ServerException("A site already exists at url " + properties.Url + ".");
                SpStore.Write(webFile, new WebInfo { Title = properties.Title });
                var users = SpStore.Users(uri.Host, uri.AbsolutePath);
                users.Principals.Add(new PrincipalInfoData { Id = users.NextId++, LoginName = "i:0#.f|membership|" + properties.Owner, Title = properties.Owner, Email = properties.Owner });
                SpStore.SaveUsers(uri.Host, uri.AbsolutePath, users);
                op.IsComplete = true;
            });
            return op;
        }

        public SpoOperation SetSiteAdmin(string siteUrl, string loginName, bool isSiteAdmin)
        {
            var uri = new Uri(siteUrl);
            var op = new SpoOperation(Context, uri.AbsolutePath);
            Context.Enqueue(() =>
            {
                var users = SpStore.Users(uri.Host, uri.AbsolutePath);
                if (!users.Principals.Any(p => string.Equals(p.Email, loginName, StringComparison.OrdinalIgnoreCase)))
                {
                    users.Principals.Add(new PrincipalInfoData { Id = users.NextId++, LoginName = "i:0#.f|membership|" + loginName, Title = loginName, Email = loginName });
                    SpStore.SaveUsers(uri.Host, uri.AbsolutePath, users);
                }
                op.IsComplete = true;
            });
            return op;
        }
    }
}

namespace Microsoft.Online.SharePoint.TenantManagement
{
    using Microsoft.SharePoint.Client;

    /// <summary>The tenant settings API; nothing of it is called yet beyond its namespace.</summary>
    public class Office365Tenant : ClientObject
    {
        public Office365Tenant(ClientRuntimeContext context) : base(context, "/") { }
    }
}
