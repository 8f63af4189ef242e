// Stand-in for SharePoint CSOM: webs, sites, lists, items, folders, files, fields, users and
// permissions, each standing for a path in the local store (Store.cs). Reads go to the store at
// once; changes are queued and made by ExecuteQuery.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SysFile = System.IO.File;
using Microsoft.SharePoint.Client.Utilities;
using System.Net;

namespace Microsoft.SharePoint.Client
{
    public enum FileSystemObjectType { Invalid = -1, File = 0, Folder = 1, Web = 2 }
    public enum CheckOutType { Online = 0, Offline = 1, None = 2 }
    public enum CheckinType { MinorCheckIn = 0, MajorCheckIn = 1, OverwriteCheckIn = 2 }
    public enum RoleType { None, Guest, Reader, Contributor, WebDesigner, Administrator, Editor, Reviewer, System = 0xFF }
    public enum BaseType { GenericList = 0, DocumentLibrary = 1 }
    public enum FieldType { Invalid = 0, Integer = 1, Text = 2, Note = 3, DateTime = 4, Counter = 5, Choice = 6, Lookup = 7, Boolean = 8, Number = 9, Currency = 10, URL = 11, Computed = 12, Threading = 13, Guid = 14, MultiChoice = 15, GridChoice = 16, Calculated = 17, File = 18, Attachments = 19, User = 20, Recurrence = 21, CrossProjectLink = 22, ModStat = 23, Error = 24, ContentTypeId = 25, PageSeparator = 26, ThreadIndex = 27, WorkflowStatus = 28, AllDayEvent = 29, WorkflowEventType = 30, Geolocation = 31, OutcomeChoice = 32 }
    public enum AddFieldOptions { DefaultValue = 0, AddToDefaultContentType = 1, AddFieldInternalNameHint = 8 }

    /// <summary>An object with its own permissions (role assignments).</summary>
    public abstract class SecurableObject : ClientObject
    {
        protected SecurableObject(ClientRuntimeContext context, string url) : base(context, url) { }
        public abstract RoleAssignmentCollection RoleAssignments { get; }
        public abstract bool HasUniqueRoleAssignments { get; }
    }

    public class Web : SecurableObject
    {
        internal Web(ClientRuntimeContext context, string url) : base(context, url) { }
        private WebInfo Info => SpStore.Read<WebInfo>(Path.Combine(FullPath, SpStore.WebFile)) ?? new WebInfo();
        public Guid Id => Info.Id;
        public string Title { get => Info.Title; set { var i = Info; i.Title = value; Ctx.Enqueue(() => SpStore.Write(Path.Combine(FullPath, SpStore.WebFile), i)); } }
        public string ServerRelativeUrl => Url;
        public ResourcePath ServerRelativePath => ResourcePath.FromDecodedUrl(Url);
        string WebFullUrl => "https://" + Host + (Url == "/" ? "" : Url);
        public string UrlValue => WebFullUrl;
        public new string Url { get => base.Url; }
        public ListCollection Lists => new ListCollection(Context, base.Url);
        public Folder RootFolder => new Folder(Context, base.Url);
        public FolderCollection Folders => RootFolder.Folders;
        public WebCollection Webs => new WebCollection(Context, base.Url);
        public User CurrentUser
        {
            get
            {
                var name = (Context.Credentials as SharePointOnlineCredentials)?.UserName ?? (Context.Credentials as System.Net.NetworkCredential)?.UserName ?? "app@" + Host;
                return EnsurePrincipal(name, name, PrincipalType.User) as User;
            }
        }
        public UserCollection SiteUsers => new UserCollection(Context, base.Url, () => SpStore.Users(Host, base.Url).Principals.Where(p => p.PrincipalType == (int)PrincipalType.User).Select(p => new User(Context, base.Url, p)));
        public GroupCollection SiteGroups => new GroupCollection(Context, base.Url);
        public List SiteUserInfoList => Lists.GetByTitle("User Information List");
        public RoleDefinitionCollection RoleDefinitions => new RoleDefinitionCollection(Context, base.Url);
        public override RoleAssignmentCollection RoleAssignments => new Folder(Context, base.Url).ListItemAllFields.RoleAssignments;
        public override bool HasUniqueRoleAssignments => new Folder(Context, base.Url).ListItemAllFields.HasUniqueRoleAssignments;
        /// <summary>The fields of the web's lists, each once.</summary>
        public FieldCollection AvailableFields => new FieldCollection(Context, base.Url, () => Lists.SelectMany(l => l.Fields).GroupBy(f => f.InternalName).Select(g => g.First()));

        internal Principal EnsurePrincipal(string loginName, string title, PrincipalType type)
        {
            var data = SpStore.Users(Host, base.Url);
            var p = data.Principals.FirstOrDefault(x => string.Equals(x.LoginName, loginName, StringComparison.OrdinalIgnoreCase));
            if (p == null)
            {
                var email = loginName.Contains("|") ? loginName.Substring(loginName.LastIndexOf('|') + 1) : loginName;
                p = new PrincipalInfoData { Id = data.NextId++, LoginName = loginName, Title = title ?? email, Email = email.Contains("@") ? email : null, PrincipalType = (int)type };
                data.Principals.Add(p);
                SpStore.SaveUsers(Host, base.Url, data);
            }
            return p.PrincipalType == (int)PrincipalType.SharePointGroup ? (Principal)new Group(Context, base.Url, p) : new User(Context, base.Url, p);
        }

        public User EnsureUser(string logonName)
        {
            if (string.IsNullOrEmpty(logonName)) throw new ArgumentNullException(nameof(logonName));
            return (User)EnsurePrincipal(logonName.Contains("|") ? logonName : "i:0#.f|membership|" + logonName, null, PrincipalType.User);
        }

        public Folder GetFolderByServerRelativeUrl(string serverRelativeUrl) => new Folder(Context, Normal(serverRelativeUrl));
        public Folder GetFolderByServerRelativePath(ResourcePath path) => GetFolderByServerRelativeUrl(path.DecodedUrl);
        public File GetFileByServerRelativeUrl(string serverRelativeUrl) => new File(Context, Normal(serverRelativeUrl));
        public File GetFileByServerRelativePath(ResourcePath path) => GetFileByServerRelativeUrl(path.DecodedUrl);
        public List GetList(string url) => new List(Context, Normal(url));

        /// <summary>The file whose item has the unique id, searched through the web's lists.</summary>
        public File GetFileById(Guid uniqueId)
        {
            foreach (var list in Lists)
                foreach (var url in list.Info.Items.Values)
                    if (SpStore.Meta(Host, url).UniqueId == uniqueId) return new File(Context, url);
            throw new ServerException("File Not Found.", "System.IO.FileNotFoundException", -2147024894);
        }

        public Folder GetFolderById(Guid uniqueId)
        {
            foreach (var list in Lists)
                foreach (var url in list.Info.Items.Values)
                    if (SpStore.Meta(Host, url).UniqueId == uniqueId) return new Folder(Context, url);
            throw new ServerException("File Not Found.", "System.IO.FileNotFoundException", -2147024894);
        }

        internal string Normal(string url)
        {
            if (url.StartsWith("http", StringComparison.OrdinalIgnoreCase)) url = new Uri(url).AbsolutePath;
            url = Uri.UnescapeDataString(url);
            return url.StartsWith("/") ? url : SpStore.Combine(base.Url, url);
        }

        public void Update() { }

        /// <summary>Grants the role to the login on the object at the url (its item's role
        /// assignments); the result tells whether the login could be resolved.</summary>
        public static SharingResult ShareObject(ClientRuntimeContext context, string url, string peoplePickerInput, string roleValue, int groupId, bool propageAcl, bool sendEmail, bool includeAnonymousLinkInEmail, string emailSubject, string emailBody, bool useSimplifiedRoles)
        {
            var web = ((ClientContext)context).Web;
            var target = web.Normal(url);
            var result = new SharingResult(context, target);
            context.Enqueue(() =>
            {
                if (string.IsNullOrEmpty(peoplePickerInput)) { result.StatusCode = SharingOperationStatusCode.NoResolvedUsers; return; }
                var login = peoplePickerInput.Trim('[', ']', '"');
                var principal = web.EnsurePrincipal(login.Contains("|") ? login : "i:0#.f|membership|" + login, null, PrincipalType.User);
                var meta = SpStore.Meta(context.Host, target);
                meta.RoleAssignments.RemoveAll(r => r.LoginName == principal.LoginName);
                meta.RoleAssignments.Add(new RoleAssignmentInfo { PrincipalId = principal.Id, LoginName = principal.LoginName, Title = principal.Title, Roles = new List<string> { roleValue } });
                meta.HasUniqueRoleAssignments = true;
                SpStore.SaveMeta(context.Host, target, meta);
                result.StatusCode = SharingOperationStatusCode.CompletedSuccessfully;
            });
            return result;
        }

        public static SharingResult UnshareObject(ClientRuntimeContext context, string url)
        {
            var web = ((ClientContext)context).Web;
            var target = web.Normal(url);
            var result = new SharingResult(context, target);
            context.Enqueue(() =>
            {
                var meta = SpStore.Meta(context.Host, target);
                meta.RoleAssignments.Clear();
                meta.HasUniqueRoleAssignments = false;
                SpStore.SaveMeta(context.Host, target, meta);
                result.StatusCode = SharingOperationStatusCode.CompletedSuccessfully;
            });
            return result;
        }

        public static ObjectSharingSettings GetObjectSharingSettings(ClientRuntimeContext context, string listId, int itemId, bool useSimplifiedPolicies)
        {
            var web = ((ClientContext)context).Web;
            var list = web.Lists.GetById(new Guid(Uri.UnescapeDataString(listId).Trim('{', '}')));
            return new ObjectSharingSettings(context, list.GetItemById(itemId).Url);
        }
    }

    public class WebCollection : ClientObjectCollection<Web>
    {
        internal WebCollection(ClientRuntimeContext context, string url)
            : base(context, url, () => SpStore.Children(context.Host, url, true).Where(u => SysFile.Exists(Path.Combine(SpStore.Dir(context.Host, u), SpStore.WebFile))).Select(u => new Web(context, u))) { }

        public Web Add(WebCreationInformation info)
        {
            var url = SpStore.Combine(Url, info.Url);
            Ctx.Enqueue(() => SpStore.Write(Path.Combine(SpStore.Dir(Host, url), SpStore.WebFile), new WebInfo { Title = info.Title }));
            return new Web(Context, url);
        }
    }

    public class WebCreationInformation
    {
        public string Url { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string WebTemplate { get; set; }
        public int Language { get; set; }
        public bool UseSamePermissionsAsParentSite { get; set; }
    }

    public class Site : ClientObject
    {
        internal Site(ClientRuntimeContext context, string url) : base(context, url) { }
        public Guid Id => RootWeb.Id;
        public Web RootWeb => new Web(Context, Url);
        public string ServerRelativeUrl => Url;
        /// <summary>The list view threshold: the site record's MaxItemsPerThrottledOperation, else
        /// SharePoint Online's 5000.</summary>
        public uint MaxItemsPerThrottledOperation => (SpStore.Read<WebInfo>(Path.Combine(FullPath, SpStore.WebFile)) ?? new WebInfo()).MaxItemsPerThrottledOperation;

        private ClientResult<T> Record<T>(Func<MigrationData, T> change)
        {
            var result = new ClientResult<T>();
            Ctx.Enqueue(() => { var data = SiteMigration.Load(this); result.Value = change(data); SiteMigration.Save(this, data); });
            return result;
        }

        public ClientResult<ProvisionedMigrationContainersInfo> ProvisionMigrationContainers() => Record(d =>
        {
            if (d.Containers == null)
            {
                var key = new byte[32];
                using (var rng = System.Security.Cryptography.RandomNumberGenerator.Create()) rng.GetBytes(key);
                d.Containers = new ProvisionedMigrationContainersInfo { DataContainerUri = SiteMigration.Container(this, "data"), MetadataContainerUri = SiteMigration.Container(this, "metadata"), EncryptionKey = key };
                Directory.CreateDirectory(new Uri(d.Containers.DataContainerUri).LocalPath);
                Directory.CreateDirectory(new Uri(d.Containers.MetadataContainerUri).LocalPath);
            }
            return d.Containers;
        });

        public ClientResult<ProvisionedMigrationQueueInfo> ProvisionMigrationQueue() => Record(d =>
        {
            if (d.Queue == null)
            {
                d.Queue = new ProvisionedMigrationQueueInfo { JobQueueUri = SiteMigration.Container(this, "queue") };
                Directory.CreateDirectory(new Uri(d.Queue.JobQueueUri).LocalPath);
            }
            return d.Queue;
        });

        public ClientResult<Guid> CreateMigrationJob(Guid gWebId, string azureContainerSourceUri, string azureContainerManifestUri, string azureQueueReportUri)
            => Record(d => AddJob(d, new MigrationJobRecord { Kind = "Import", SourceId = gWebId, DataContainerUri = azureContainerSourceUri, MetadataContainerUri = azureContainerManifestUri, ListName = azureQueueReportUri }).JobId);

        public ClientResult<Guid> CreateMigrationJobEncrypted(Guid gWebId, string azureContainerSourceUri, string azureContainerManifestUri, string azureQueueReportUri, EncryptionOption options)
            => Record(d => AddJob(d, new MigrationJobRecord { Kind = "Import", SourceId = gWebId, DataContainerUri = azureContainerSourceUri, MetadataContainerUri = azureContainerManifestUri, ListName = azureQueueReportUri, Encrypted = options?.AES256CBCKey != null }).JobId);

        public ClientResult<AsyncReadJobInfo> CreateSPAsyncReadJob(string url, AsyncReadOptions readOptions, EncryptionOption encryptionOption, string azureContainerManifestUri, string azureQueueReportUri)
            => Record(d => new AsyncReadJobInfo { JobId = AddJob(d, new MigrationJobRecord { Kind = "Read", Urls = new[] { url }, MetadataContainerUri = azureContainerManifestUri, ListName = azureQueueReportUri, Encrypted = encryptionOption?.AES256CBCKey != null }).JobId, JobQueueUri = azureQueueReportUri, ManifestContainerUri = azureContainerManifestUri });

        /// <summary>One read job for all the urls.</summary>
        public ClientResult<AsyncReadJobInfo> CreateSPAsyncReadJobWithMultiUrl(string[] urls, AsyncReadOptions readOptions, EncryptionOption encryptionOption, string azureContainerManifestUri, string azureQueueReportUri)
            => Record(d => new AsyncReadJobInfo { JobId = AddJob(d, new MigrationJobRecord { Kind = "Read", Urls = urls, MetadataContainerUri = azureContainerManifestUri, ListName = azureQueueReportUri, Encrypted = encryptionOption?.AES256CBCKey != null }).JobId, JobQueueUri = azureQueueReportUri, ManifestContainerUri = azureContainerManifestUri });

        private static MigrationJobRecord AddJob(MigrationData d, MigrationJobRecord job)
        {
            job.JobId = Guid.NewGuid();
            job.Created = DateTime.UtcNow;
            d.Jobs.Add(job);
            return job;
        }
    }

    public class ListCollection : ClientObjectCollection<List>
    {
        internal ListCollection(ClientRuntimeContext context, string webUrl)
            : base(context, webUrl, () => SpStore.Children(context.Host, webUrl, true).Where(u => SysFile.Exists(Path.Combine(SpStore.Dir(context.Host, u), SpStore.ListFile))).Select(u => new List(context, u))) { }

        public List GetByTitle(string title)
        {
            var list = Items.FirstOrDefault(l => string.Equals(l.Title, title, StringComparison.OrdinalIgnoreCase));
            return list ?? new List(Context, SpStore.Combine(Url, title)) { missingTitle = title };
        }

        public List GetById(Guid id) => Items.FirstOrDefault(l => l.Id == id) ?? new List(Context, SpStore.Combine(Url, "_" + id)) { missingTitle = id.ToString() };

        public List Add(ListCreationInformation info)
        {
            var url = SpStore.Combine(Url, string.IsNullOrEmpty(info.Url) ? info.Title : info.Url);
            Ctx.Enqueue(() =>
            {
                var file = Path.Combine(SpStore.Dir(Host, url), SpStore.ListFile);
                if (SysFile.Exists(file)) throw new ServerException("A list, survey, discussion board, or document library with the specified title already exists in this Web site.");
                SpStore.Write(file, new ListInfo { Title = info.Title, BaseTemplate = info.TemplateType, Description = info.Description });
            });
            return new List(Context, url);
        }

        public List EnsureSiteAssetsLibrary() => GetByTitle("Site Assets");
    }

    public class ListCreationInformation
    {
        public string Title { get; set; }
        public string Url { get; set; }
        public string Description { get; set; }
        public int TemplateType { get; set; } = 101;
        public ListTemplateType TemplateTypeKind { set => TemplateType = (int)value; }
    }

    public enum ListTemplateType { GenericList = 100, DocumentLibrary = 101, MySiteDocumentLibrary = 700 }

    public class List : SecurableObject
    {
        internal string missingTitle;
        internal List(ClientRuntimeContext context, string url) : base(context, url) { }
        internal string InfoFile => Path.Combine(FullPath, SpStore.ListFile);
        internal ListInfo Info => SpStore.Read<ListInfo>(InfoFile) ?? throw new ServerException("List '" + (missingTitle ?? SpStore.Name(Url)) + "' does not exist at site with URL '" + Context.Url + "'.", "System.ArgumentException", -2147024809);
        internal void Save(ListInfo info) => SpStore.Write(InfoFile, info);
        public Guid Id => Info.Id;
        public string Title { get => Info.Title; set { Ctx.Enqueue(() => { var i = Info; i.Title = value; Save(i); }); } }
        public string Description => Info.Description;
        public int BaseTemplate => Info.BaseTemplate;
        public BaseType BaseType => Info.BaseTemplate == 101 || Info.BaseTemplate == 700 ? BaseType.DocumentLibrary : BaseType.GenericList;
        public bool Hidden { get => Info.Hidden; set { Ctx.Enqueue(() => { var i = Info; i.Hidden = value; Save(i); }); } }
        public int ItemCount => Info.Items.Count;
        public string EntityTypeName => (Info.Title ?? "").Replace(" ", "_x0020_") + (BaseType == BaseType.DocumentLibrary ? "" : "List");
        public bool IsCatalog => Info.BaseTemplate >= 110 && Info.BaseTemplate <= 125;
        public string SchemaXml => "<List ID=\"{" + Info.Id + "}\" Title=\"" + System.Security.SecurityElement.Escape(Info.Title) + "\" ServerTemplate=\"" + Info.BaseTemplate + "\" />";
        public DateTime Created => Directory.GetCreationTimeUtc(FullPath);
        public DateTime LastItemModifiedDate => Directory.GetLastWriteTimeUtc(FullPath);
        public Folder RootFolder => new Folder(Context, Url);
        public FieldCollection Fields => new FieldCollection(Context, Url);
        public string DefaultViewUrl => Url + "/Forms/AllItems.aspx";
        public bool EnableVersioning { get; set; } = true;
        public override bool HasUniqueRoleAssignments => RootFolder.ListItemAllFields.HasUniqueRoleAssignments;
        public override RoleAssignmentCollection RoleAssignments => RootFolder.ListItemAllFields.RoleAssignments;
        public Web ParentWeb => new Web(Context, SpStore.WebUrlOf(Host, SpStore.Parent(Url)));

        public ListItem GetItemById(int id)
        {
            if (!Info.Items.TryGetValue(id, out var url)) throw new ServerException("Item does not exist. It may have been deleted by another user.", "System.ArgumentException", -2147024809);
            return new ListItem(Context, url);
        }

        public ListItem GetItemById(string id) => GetItemById(int.Parse(id));

        public ListItem GetItemByUniqueId(Guid uniqueId)
        {
            foreach (var url in Info.Items.Values)
                if (SpStore.Meta(Host, url).UniqueId == uniqueId) return new ListItem(Context, url);
            throw new ServerException("Item does not exist. It may have been deleted by another user.", "System.ArgumentException", -2147024809);
        }

        /// <summary>The items of the list (or of the query's folder), all levels unless the
        /// query's view says Scope="Files"/"FilesOnly"; paged by RowLimit.</summary>
        public ListItemCollection GetItems(CamlQuery query)
        {
            var root = string.IsNullOrEmpty(query?.FolderServerRelativeUrl) ? Url : query.FolderServerRelativeUrl;
            var recursive = query?.ViewXml != null && query.ViewXml.IndexOf("Recursive", StringComparison.OrdinalIgnoreCase) >= 0;
            var rowLimit = CamlQuery.RowLimit(query?.ViewXml);
            var start = int.TryParse(query?.ListItemCollectionPosition?.PagingInfo?.Replace("Paged=TRUE&p_ID=", ""), out var s) ? s : 0;
            return new ListItemCollection(Context, Url, () =>
            {
                var all = Walk(root, recursive).Select(u => new ListItem(Context, u)).OrderBy(i => i.Id).Where(i => i.Id > start).ToList();
                return rowLimit > 0 ? all.Take(rowLimit) : all;
            }, rowLimit);
        }

        private IEnumerable<string> Walk(string folder, bool recursive)
        {
            foreach (var f in SpStore.Children(Host, folder, false)) yield return f;
            foreach (var d in SpStore.Children(Host, folder, true).Where(d => SpStore.Name(d) != "Forms"))
            {
                yield return d;
                if (recursive) foreach (var x in Walk(d, true)) yield return x;
            }
        }

        public ListItem AddItem(ListItemCreationInformation info)
        {
            var folder = string.IsNullOrEmpty(info.FolderUrl) ? Url : info.FolderUrl;
            var url = SpStore.Combine(folder, string.IsNullOrEmpty(info.LeafName) ? Guid.NewGuid().ToString("N") + "_.000" : info.LeafName);
            var item = new ListItem(Context, url);
            Ctx.Enqueue(() =>
            {
                if (info.UnderlyingObjectType == FileSystemObjectType.Folder) Directory.CreateDirectory(SpStore.Dir(Host, url));
                else { Directory.CreateDirectory(SpStore.Dir(Host, folder)); if (!SysFile.Exists(SpStore.Dir(Host, url))) SysFile.WriteAllBytes(SpStore.Dir(Host, url), new byte[0]); }
                SpStore.Meta(Host, url);
            });
            return item;
        }

        public void Update() { }
        public void DeleteObject() => Ctx.Enqueue(() => Directory.Delete(FullPath, true));
        public void BreakRoleInheritance(bool copyRoleAssignments, bool clearSubscopes) => RootFolder.ListItemAllFields.BreakRoleInheritance(copyRoleAssignments, clearSubscopes);
    }

    public class ListItemCreationInformation
    {
        public string FolderUrl { get; set; }
        public string LeafName { get; set; }
        public FileSystemObjectType UnderlyingObjectType { get; set; } = FileSystemObjectType.File;
    }

    public class ListItemCollectionPosition
    {
        public string PagingInfo { get; set; }
    }

    public class CamlQuery
    {
        public string ViewXml { get; set; }
        public string FolderServerRelativeUrl { get; set; }
        public ListItemCollectionPosition ListItemCollectionPosition { get; set; }
        public bool DatesInUtc { get; set; } = true;

        public static CamlQuery CreateAllItemsQuery() => new CamlQuery { ViewXml = "<View Scope=\"RecursiveAll\"><Query></Query></View>" };
        public static CamlQuery CreateAllItemsQuery(int rowLimit, params string[] viewFields) => new CamlQuery { ViewXml = "<View Scope=\"RecursiveAll\"><RowLimit>" + rowLimit + "</RowLimit></View>" };
        public static CamlQuery CreateAllFoldersQuery() => new CamlQuery { ViewXml = "<View Scope=\"RecursiveAll\"><Query><Where><Eq><FieldRef Name=\"FSObjType\" /><Value Type=\"Integer\">1</Value></Eq></Where></Query></View>" };

        internal static int RowLimit(string viewXml)
        {
            if (viewXml == null) return 0;
            var m = System.Text.RegularExpressions.Regex.Match(viewXml, "<RowLimit[^>]*>(\\d+)</RowLimit>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            return m.Success ? int.Parse(m.Groups[1].Value) : 0;
        }
    }

    public class ListItemCollection : ClientObjectCollection<ListItem>
    {
        private readonly int rowLimit;
        internal ListItemCollection(ClientRuntimeContext context, string url, Func<IEnumerable<ListItem>> source, int rowLimit) : base(context, url, source) { this.rowLimit = rowLimit; }
        /// <summary>Where the next page starts, or null after the last page.</summary>
        public ListItemCollectionPosition ListItemCollectionPosition
        {
            get
            {
                var items = Items;
                return rowLimit > 0 && items.Count == rowLimit ? new ListItemCollectionPosition { PagingInfo = "Paged=TRUE&p_ID=" + items.Last().Id } : null;
            }
        }
    }

    public class ListItem : SecurableObject
    {
        internal ListItem(ClientRuntimeContext context, string url) : base(context, url) { }
        internal ItemMeta Meta => SpStore.Meta(Host, Url);
        private readonly Dictionary<string, object> changes = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        public int Id => Meta.Id;
        public FileSystemObjectType FileSystemObjectType => Directory.Exists(FullPath) ? FileSystemObjectType.Folder : FileSystemObjectType.File;
        public Dictionary<string, object> FieldValues => Meta.Fields.Concat(changes).GroupBy(k => k.Key, StringComparer.OrdinalIgnoreCase).ToDictionary(g => g.Key, g => g.Last().Value);
        public FieldStringValues FieldValuesAsText => new FieldStringValues(FieldValues.ToDictionary(k => k.Key, k => Convert.ToString(k.Value, System.Globalization.CultureInfo.InvariantCulture)));
        public object this[string fieldName]
        {
            get => FieldValues.TryGetValue(fieldName, out var v) ? v : null;
            set => changes[fieldName] = value;
        }
        public File File => new File(Context, Url);
        public Folder Folder => new Folder(Context, Url);
        public List ParentList => new List(Context, SpStore.ListUrlOf(Host, Url));
        public string DisplayName => SpStore.Name(Url);
        public override bool HasUniqueRoleAssignments => Meta.HasUniqueRoleAssignments;
        public override RoleAssignmentCollection RoleAssignments => new RoleAssignmentCollection(this);
        public ContentType ContentType => new ContentType(Context, Url, FileSystemObjectType == FileSystemObjectType.Folder ? "Folder" : "Document");

        public void Update()
        {
            var values = new Dictionary<string, object>(changes);
            changes.Clear();
            Ctx.Enqueue(() =>
            {
                var meta = Meta;
                foreach (var kv in values) meta.Fields[kv.Key] = kv.Value is FieldUserValue u ? (object)u.Email ?? u.LookupValue : kv.Value;
                if (!values.ContainsKey("Modified")) meta.Fields["Modified"] = DateTime.UtcNow;
                SpStore.SaveMeta(Host, Url, meta);
            });
        }

        public void SystemUpdate() => Update();
        public void UpdateOverwriteVersion() => Update();

        public void DeleteObject() => Ctx.Enqueue(() => Remove());
        public ClientResult<Guid> Recycle() { var r = new ClientResult<Guid>(Meta.UniqueId); Ctx.Enqueue(() => Remove()); return r; }

        private void Remove()
        {
            if (Directory.Exists(FullPath)) Directory.Delete(FullPath, true); else if (SysFile.Exists(FullPath)) SysFile.Delete(FullPath);
            var meta = SpStore.MetaFile(Host, Url);
            if (SysFile.Exists(meta)) SysFile.Delete(meta);
        }

        public void BreakRoleInheritance(bool copyRoleAssignments, bool clearSubscopes)
            => Ctx.Enqueue(() => { var m = Meta; if (!copyRoleAssignments) m.RoleAssignments.Clear(); m.HasUniqueRoleAssignments = true; SpStore.SaveMeta(Host, Url, m); });

        public void ResetRoleInheritance()
            => Ctx.Enqueue(() => { var m = Meta; m.RoleAssignments.Clear(); m.HasUniqueRoleAssignments = false; SpStore.SaveMeta(Host, Url, m); });

        internal void SaveMeta(ItemMeta meta) => SpStore.SaveMeta(Host, Url, meta);
    }

    public class ContentType : ClientObject
    {
        internal ContentType(ClientRuntimeContext context, string url, string name) : base(context, url) { Name = name; }
        public string Name { get; }
    }

    public class Folder : ClientObject
    {
        internal Folder(ClientRuntimeContext context, string url) : base(context, url) { }
        public string Name => SpStore.Name(Url);
        public string ServerRelativeUrl => Url;
        public ResourcePath ServerRelativePath => ResourcePath.FromDecodedUrl(Url);
        public bool Exists => Directory.Exists(FullPath);
        public Guid UniqueId => ListItemAllFields.Meta.UniqueId;
        public int ItemCount => SpStore.Children(Host, Url, false).Count() + SpStore.Children(Host, Url, true).Count();
        public DateTime TimeCreated => Directory.GetCreationTimeUtc(FullPath);
        public DateTime TimeLastModified => Directory.GetLastWriteTimeUtc(FullPath);
        public FileCollection Files => new FileCollection(Context, Url);
        public FolderCollection Folders => new FolderCollection(Context, Url);
        public Folder ParentFolder => new Folder(Context, SpStore.Parent(Url));
        private ListItem item;
        public ListItem ListItemAllFields => item ?? (item = new ListItem(Context, Url));
        public PropertyValues Properties => new PropertyValues(this);
        public string WelcomePage { get; set; }
        public void Update() { }
        public void DeleteObject() => ListItemAllFields.DeleteObject();
        public ClientResult<Guid> Recycle() => ListItemAllFields.Recycle();
    }

    /// <summary>A folder's property bag, kept in its item's fields under "vti_" names.</summary>
    public class PropertyValues
    {
        private readonly Folder folder;
        internal PropertyValues(Folder folder) { this.folder = folder; }
        public Dictionary<string, object> FieldValues => folder.ListItemAllFields.FieldValues.Where(k => k.Key.StartsWith("prop_")).ToDictionary(k => k.Key.Substring(5), k => k.Value);
        public object this[string name]
        {
            get => FieldValues.TryGetValue(name, out var v) ? v : null;
            set { var item = folder.ListItemAllFields; item["prop_" + name] = value; item.Update(); }
        }
    }

    public class FolderCollection : ClientObjectCollection<Folder>
    {
        internal FolderCollection(ClientRuntimeContext context, string url) : base(context, url, () => SpStore.Children(context.Host, url, true).Select(u => new Folder(context, u))) { }

        public Folder Add(string url)
        {
            var target = url.StartsWith("/") ? url : SpStore.Combine(Url, url);
            Ctx.Enqueue(() => { Directory.CreateDirectory(SpStore.Dir(Host, target)); SpStore.Meta(Host, target); });
            return new Folder(Context, target);
        }

        public Folder AddUsingPath(ResourcePath path, FolderCollectionAddParameters parameters) => Add(path.DecodedUrl);
        public Folder GetByUrl(string url) => new Folder(Context, url.StartsWith("/") ? url : SpStore.Combine(Url, url));
    }

    public class FolderCollectionAddParameters
    {
        public bool Overwrite { get; set; }
    }

    public class FileCreationInformation
    {
        public string Url { get; set; }
        public bool Overwrite { get; set; }
        public byte[] Content { get; set; }
        public Stream ContentStream { get; set; }
    }

    public class FileCollectionAddParameters
    {
        public bool Overwrite { get; set; }
        public bool AutoCheckoutOnInvalidData { get; set; }
    }

    public class FileCollection : ClientObjectCollection<File>
    {
        internal FileCollection(ClientRuntimeContext context, string url) : base(context, url, () => SpStore.Children(context.Host, url, false).Select(u => new File(context, u))) { }

        public File Add(FileCreationInformation info)
        {
            var target = info.Url.StartsWith("/") ? info.Url : SpStore.Combine(Url, info.Url);
            byte[] content = info.Content;
            if (content == null && info.ContentStream != null) { var ms = new MemoryStream(); info.ContentStream.CopyTo(ms); content = ms.ToArray(); }
            Ctx.Enqueue(() => File.Write(Context.Host, target, content ?? new byte[0], info.Overwrite));
            return new File(Context, target);
        }

        public File AddUsingPath(ResourcePath path, FileCollectionAddParameters parameters, Stream contentStream)
            => Add(new FileCreationInformation { Url = path.DecodedUrl, Overwrite = parameters?.Overwrite ?? false, ContentStream = contentStream });

        public File GetByUrl(string url) => new File(Context, url.StartsWith("/") ? url : SpStore.Combine(Url, url));
    }

    public class FileInformation : IDisposable
    {
        internal FileInformation(Stream stream) { Stream = stream; }
        public Stream Stream { get; }
        public void Dispose() => Stream.Dispose();
    }

    public class FileVersion : ClientObject
    {
        private readonly VersionInfo info;
        internal FileVersion(ClientRuntimeContext context, string url, VersionInfo info) : base(context, url) { this.info = info; }
        public int ID => info.Id;
        public string VersionLabel => info.VersionLabel;
        public DateTime Created => info.Created;
        public string CheckInComment => info.CheckInComment;
        public int Size => (int)info.Size;
        public long Length => info.Size;
        public bool IsCurrentVersion => false;
        public User CreatedBy => new Web(Context, SpStore.WebUrlOf(Host, Url)).CurrentUser;
        public ClientResult<Stream> OpenBinaryStream() => new ClientResult<Stream>(new MemoryStream(SysFile.ReadAllBytes(info.BlobFile)));
    }

    public class FileVersionCollection : ClientObjectCollection<FileVersion>
    {
        internal FileVersionCollection(File file) : base(file.Context, file.ServerRelativeUrl, () => file.Item.Meta.Versions.Select(v => new FileVersion(file.Context, file.ServerRelativeUrl, v))) { }
    }

    public class File : ClientObject
    {
        internal File(ClientRuntimeContext context, string url) : base(context, url) { }
        private ListItem item;
        internal ListItem Item => item ?? (item = new ListItem(Context, Url));
        public string Name => SpStore.Name(Url);
        public string Title => Item["Title"] as string;
        public string ServerRelativeUrl => Url;
        public ResourcePath ServerRelativePath => ResourcePath.FromDecodedUrl(Url);
        public bool Exists => SysFile.Exists(FullPath);
        public long Length => Exists ? new FileInfo(FullPath).Length : 0;
        public Guid UniqueId => Item.Meta.UniqueId;
        public DateTime TimeCreated => SysFile.GetCreationTimeUtc(FullPath);
        public DateTime TimeLastModified => SysFile.GetLastWriteTimeUtc(FullPath);
        public string LinkingUrl => "https://" + Host + Url;
        public string UIVersionLabel => (Item.Meta.Versions.Count + 1) + ".0";
        public int MajorVersion => Item.Meta.Versions.Count + 1;
        public string CheckInComment => Item.Meta.Versions.LastOrDefault()?.CheckInComment ?? "";
        public CheckOutType CheckOutType => Item.Meta.CheckedOutBy == null ? CheckOutType.None : CheckOutType.Online;
        public ListItem ListItemAllFields => Item;
        public FileVersionCollection Versions => new FileVersionCollection(this);

        public ClientResult<Stream> OpenBinaryStream()
        {
            var result = new ClientResult<Stream>();
            Ctx.Enqueue(() =>
            {
                if (!Exists) throw new ServerException("File Not Found.", "System.IO.FileNotFoundException", -2147024894);
                result.Value = new MemoryStream(SysFile.ReadAllBytes(FullPath));
            });
            return result;
        }

        /// <summary>Chunked upload: the chunks are gathered beside the file and written as the
        /// file by FinishUpload; each call's result is the offset reached.</summary>
        public ClientResult<long> StartUpload(Guid uploadId, Stream stream) => Chunk(uploadId, 0, stream, true);
        public ClientResult<long> ContinueUpload(Guid uploadId, long fileOffset, Stream stream) => Chunk(uploadId, fileOffset, stream, false);

        public File FinishUpload(Guid uploadId, long fileOffset, Stream stream)
        {
            var r = Chunk(uploadId, fileOffset, stream, false);
            Ctx.Enqueue(() =>
            {
                var part = PartFile(uploadId);
                Write(Host, Url, SysFile.ReadAllBytes(part), true);
                SysFile.Delete(part);
            });
            return this;
        }

        private string PartFile(Guid uploadId) => Path.Combine(Path.GetDirectoryName(FullPath), SpStore.FieldsDir, uploadId + ".upload");

        private ClientResult<long> Chunk(Guid uploadId, long offset, Stream stream, bool start)
        {
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            var bytes = ms.ToArray();
            var result = new ClientResult<long>();
            Ctx.Enqueue(() =>
            {
                var part = PartFile(uploadId);
                Directory.CreateDirectory(Path.GetDirectoryName(part));
                if (start && SysFile.Exists(part)) SysFile.Delete(part);
                var length = SysFile.Exists(part) ? new FileInfo(part).Length : 0;
                if (length != offset) throw new ServerException("The upload offset " + offset + " does not match the session's length " + length + ".");
                using (var f = new FileStream(part, FileMode.Append)) f.Write(bytes, 0, bytes.Length);
                result.Value = offset + bytes.Length;
            });
            return result;
        }

        public void CheckOut() => Ctx.Enqueue(() => { var m = Item.Meta; m.CheckedOutBy = "me"; Item.SaveMeta(m); });
        public void UndoCheckOut() => Ctx.Enqueue(() => { var m = Item.Meta; m.CheckedOutBy = null; Item.SaveMeta(m); });
        public void CheckIn(string comment, CheckinType checkInType) => Ctx.Enqueue(() =>
        {
            var m = Item.Meta;
            m.CheckedOutBy = null;
            if (m.Versions.Count > 0) m.Versions.Last().CheckInComment = comment;
            Item.SaveMeta(m);
        });
        public void Publish(string comment) { }
        public void Update() => Item.Update();
        public void DeleteObject() => Item.DeleteObject();
        public ClientResult<Guid> Recycle() => Item.Recycle();
        public void MoveTo(string newUrl, MoveOperations flags) => Ctx.Enqueue(() => Move(newUrl, false));
        public void CopyTo(string strNewUrl, bool bOverWrite) => Ctx.Enqueue(() => Move(strNewUrl, true));

        private void Move(string newUrl, bool copy)
        {
            var target = SpStore.Dir(Host, newUrl);
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            if (copy) SysFile.Copy(FullPath, target, true); else SysFile.Move(FullPath, target);
        }

        /// <summary>Writes a file; an existing file keeps its former content as a version.</summary>
        internal static void Write(string host, string url, byte[] content, bool overwrite)
        {
            var path = SpStore.Dir(host, url);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var meta = SpStore.Meta(host, url);
            if (SysFile.Exists(path))
            {
                if (!overwrite) throw new ServerException("A file with the name " + url + " already exists.", "Microsoft.SharePoint.SPFileExistsException", -2130575257);
                var blob = Path.Combine(Path.GetDirectoryName(path), SpStore.FieldsDir, SpStore.Name(url) + ".v" + (meta.Versions.Count + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(blob));
                SysFile.Copy(path, blob, true);
                meta.Versions.Add(new VersionInfo { Id = (meta.Versions.Count + 1) * 512, VersionLabel = (meta.Versions.Count + 1) + ".0", Created = SysFile.GetLastWriteTimeUtc(path), Size = new FileInfo(path).Length, BlobFile = blob });
            }
            SysFile.WriteAllBytes(path, content);
            meta = SpStore.Meta(host, url).Id == meta.Id ? meta : meta;
            meta.Fields["Modified"] = DateTime.UtcNow;
            meta.Fields["FSObjType"] = 0;
            SpStore.SaveMeta(host, url, meta);
        }

        public static void SaveBinaryDirect(ClientContext context, string serverRelativeUrl, Stream stream, bool overwriteIfExists)
        {
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            Write(context.Host, serverRelativeUrl, ms.ToArray(), overwriteIfExists);
        }

        public static FileInformation OpenBinaryDirect(ClientContext context, string serverRelativeUrl)
        {
            var path = SpStore.Dir(context.Host, serverRelativeUrl);
            if (!SysFile.Exists(path)) throw new WebException("The remote server returned an error: (404) Not Found.", WebExceptionStatus.ProtocolError);
            return new FileInformation(new MemoryStream(SysFile.ReadAllBytes(path)));
        }
    }

    public enum MoveOperations { None = 0, Overwrite = 1, AllowBrokenThickets = 8 }

    public class Field : ClientObject
    {
        private readonly FieldInfo info;
        internal Field(ClientRuntimeContext context, string listUrl, FieldInfo info) : base(context, listUrl) { this.info = info; }
        public string InternalName => info.InternalName;
        public string StaticName => info.InternalName;
        public string Title { get => info.Title; set => info.Title = value; }
        public string TypeAsString => info.TypeAsString;
        public Guid Id => info.Id;
        public string SchemaXml => info.SchemaXml;
        public bool Hidden { get; set; }
        public bool ReadOnlyField => false;
        public bool FromBaseType => false;
        public void Update() { }
        public void DeleteObject() => Ctx.Enqueue(() => { var list = new List(Context, Url); var i = list.Info; i.Fields.Remove(info.InternalName); list.Save(i); });
    }

    public class FieldCollection : ClientObjectCollection<Field>
    {
        internal FieldCollection(ClientRuntimeContext context, string url, Func<IEnumerable<Field>> source) : base(context, url, source) { }

        internal FieldCollection(ClientRuntimeContext context, string listUrl)
            : base(context, listUrl, () => (SpStore.Read<ListInfo>(Path.Combine(SpStore.Dir(context.Host, listUrl), SpStore.ListFile))?.Fields.Values ?? Enumerable.Empty<FieldInfo>()).Select(f => new Field(context, listUrl, f))) { }

        public Field GetByInternalNameOrTitle(string name)
            => Items.FirstOrDefault(f => f.InternalName == name || f.Title == name) ?? throw new ServerException("Column '" + name + "' does not exist. It may have been deleted by another user.", "System.ArgumentException", -2147024809);

        /// <summary>Adds a field from its schema XML (Name/DisplayName/Type attributes).</summary>
        public Field AddFieldAsXml(string schemaXml, bool addToDefaultView, AddFieldOptions options)
        {
            var x = System.Xml.Linq.XElement.Parse(schemaXml);
            var info = new FieldInfo
            {
                InternalName = (string)x.Attribute("Name") ?? (string)x.Attribute("DisplayName"),
                Title = (string)x.Attribute("DisplayName") ?? (string)x.Attribute("Name"),
                TypeAsString = (string)x.Attribute("Type") ?? "Text",
                SchemaXml = schemaXml,
            };
            Ctx.Enqueue(() => { var list = new List(Context, Url); var i = list.Info; i.Fields[info.InternalName] = info; list.Save(i); });
            return new Field(Context, Url, info);
        }
    }

    public class FieldUserValue
    {
        public int LookupId { get; set; }
        public string LookupValue { get; set; }
        public string Email { get; set; }
        public static FieldUserValue FromUser(string userName) => new FieldUserValue { LookupValue = userName, Email = userName };
    }

    public class FieldLookupValue
    {
        public int LookupId { get; set; }
        public string LookupValue { get; set; }
    }

    public class FieldUrlValue
    {
        public string Url { get; set; }
        public string Description { get; set; }
    }

    public class Principal : ClientObject
    {
        internal readonly PrincipalInfoData Data;
        internal Principal(ClientRuntimeContext context, string webUrl, PrincipalInfoData data) : base(context, webUrl) { Data = data; }
        public int Id => Data.Id;
        public string LoginName => Data.LoginName;
        public string Title { get => Data.Title; set => Data.Title = value; }
        public PrincipalType PrincipalType => (PrincipalType)Data.PrincipalType;
        public bool IsHiddenInUI => false;
    }

    public class User : Principal
    {
        internal User(ClientRuntimeContext context, string webUrl, PrincipalInfoData data) : base(context, webUrl, data) { }
        public string Email => Data.Email;
        public string UserPrincipalName => Data.Email;
        public bool IsSiteAdmin => false;
        public UserIdInfo UserId => new UserIdInfo { NameId = Data.LoginName, NameIdIssuer = "urn:federation:microsoftonline" };
    }

    public class UserIdInfo
    {
        public string NameId { get; set; }
        public string NameIdIssuer { get; set; }
    }

    public class Group : Principal
    {
        internal Group(ClientRuntimeContext context, string webUrl, PrincipalInfoData data) : base(context, webUrl, data) { }
        public UserCollection Users => new UserCollection(Context, Url, () => Data.Members.Select(m => new Web(Context, Url).EnsureUser(m)));
        public string Description => null;
        public Principal Owner => new Web(Context, Url).CurrentUser;
        public bool OwnerIsUser => true;
        public bool AllowMembersEditMembership => false;
        public bool AllowRequestToJoinLeave => false;
        public bool AutoAcceptRequestToJoinLeave => false;
        public bool CanCurrentUserEditMembership => true;
        public bool CanCurrentUserManageGroup => true;
        public bool CanCurrentUserViewMembership => true;
        public bool OnlyAllowMembersViewMembership => false;
        public string RequestToJoinLeaveEmailSetting => null;
    }

    public class UserCollection : ClientObjectCollection<User>
    {
        internal UserCollection(ClientRuntimeContext context, string webUrl, Func<IEnumerable<User>> source) : base(context, webUrl, source) { }
        public User GetById(int id) => Items.FirstOrDefault(u => u.Id == id) ?? throw new ServerException("User cannot be found.");
        public User GetByEmail(string email) => Items.FirstOrDefault(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase)) ?? throw new ServerException("User cannot be found.");
        public User GetByLoginName(string loginName) => Items.FirstOrDefault(u => string.Equals(u.LoginName, loginName, StringComparison.OrdinalIgnoreCase)) ?? throw new ServerException("User cannot be found.");
    }

    public class GroupCollection : ClientObjectCollection<Group>
    {
        internal GroupCollection(ClientRuntimeContext context, string webUrl)
            : base(context, webUrl, () => SpStore.Users(context.Host, webUrl).Principals.Where(p => p.PrincipalType == (int)PrincipalType.SharePointGroup).Select(p => new Group(context, webUrl, p))) { }
        public Group GetById(int id) => Items.FirstOrDefault(g => g.Id == id) ?? throw new ServerException("Group cannot be found.");
        public Group GetByName(string name) => Items.FirstOrDefault(g => g.Title == name) ?? throw new ServerException("Group cannot be found.");
    }

    public class RoleDefinition : ClientObject
    {
        internal RoleDefinition(ClientRuntimeContext context, string webUrl, string name) : base(context, webUrl) { Name = name; }
        public string Name { get; }
        public int Id => Math.Abs(Name.GetHashCode() % 1073741823);
        public RoleType RoleTypeKind => Enum.TryParse(Name, out RoleType t) ? t : Name == "Full Control" ? RoleType.Administrator : Name == "Edit" ? RoleType.Editor : Name == "Read" ? RoleType.Reader : Name == "Contribute" ? RoleType.Contributor : RoleType.None;
        public bool Hidden => false;
        public string Description => Name;
    }

    public class RoleDefinitionCollection : ClientObjectCollection<RoleDefinition>
    {
        private static readonly string[] Standard = { "Full Control", "Design", "Edit", "Contribute", "Read", "Limited Access" };
        internal RoleDefinitionCollection(ClientRuntimeContext context, string webUrl) : base(context, webUrl, () => Standard.Select(n => new RoleDefinition(context, webUrl, n))) { }
        public RoleDefinition GetByName(string name) => new RoleDefinition(Context, Url, name);
        public RoleDefinition GetByType(RoleType roleType)
        {
            switch (roleType)
            {
                case RoleType.Administrator: return GetByName("Full Control");
                case RoleType.Editor: return GetByName("Edit");
                case RoleType.Contributor: return GetByName("Contribute");
                case RoleType.WebDesigner: return GetByName("Design");
                default: return GetByName("Read");
            }
        }
    }

    public class RoleDefinitionBindingCollection : ClientObjectCollection<RoleDefinition>
    {
        private readonly List<RoleDefinition> added = new List<RoleDefinition>();
        public RoleDefinitionBindingCollection(ClientRuntimeContext context) : base(context, "/", null) { }
        internal RoleDefinitionBindingCollection(ClientRuntimeContext context, string webUrl, IEnumerable<string> roles) : base(context, webUrl, () => roles.Select(r => new RoleDefinition(context, webUrl, r))) { }
        public void Add(RoleDefinition roleDefinition) => added.Add(roleDefinition);
        internal IEnumerable<string> Names => added.Select(r => r.Name);
    }

    public class RoleAssignment : ClientObject
    {
        private readonly RoleAssignmentInfo info;
        internal RoleAssignment(ClientRuntimeContext context, string url, RoleAssignmentInfo info) : base(context, url) { this.info = info; }
        public int PrincipalId => info.PrincipalId;
        public Principal Member => new Principal(Context, Url, new PrincipalInfoData { Id = info.PrincipalId, LoginName = info.LoginName, Title = info.Title, PrincipalType = info.PrincipalType });
        public RoleDefinitionBindingCollection RoleDefinitionBindings => new RoleDefinitionBindingCollection(Context, Url, info.Roles);
        public void DeleteObject() { }
    }

    public class RoleAssignmentCollection : ClientObjectCollection<RoleAssignment>
    {
        private readonly ListItem item;
        internal RoleAssignmentCollection(ListItem item) : base(item.Context, item.Url, () => item.Meta.RoleAssignments.Select(r => new RoleAssignment(item.Context, item.Url, r))) { this.item = item; }

        public RoleAssignment Add(Principal principal, RoleDefinitionBindingCollection roleBindings)
        {
            var info = new RoleAssignmentInfo { PrincipalId = principal.Id, LoginName = principal.LoginName, Title = principal.Title, PrincipalType = (int)principal.PrincipalType, Roles = roleBindings.Names.ToList() };
            Ctx.Enqueue(() =>
            {
                var meta = item.Meta;
                meta.RoleAssignments.RemoveAll(r => r.PrincipalId == info.PrincipalId && r.LoginName == info.LoginName);
                meta.RoleAssignments.Add(info);
                meta.HasUniqueRoleAssignments = true;
                item.SaveMeta(meta);
            });
            return new RoleAssignment(Context, Url, info);
        }

        public RoleAssignment GetByPrincipalId(int principalId) => Items.FirstOrDefault(r => r.PrincipalId == principalId) ?? throw new ServerException("Can not find the principal with id: " + principalId + ".");
    }

    /// <summary>The field values of an item as text; also readable through <see cref="FieldValues"/>.</summary>
    public class FieldStringValues : Dictionary<string, string>
    {
        public FieldStringValues(IDictionary<string, string> values) : base(values, StringComparer.OrdinalIgnoreCase) { }
        public Dictionary<string, string> FieldValues => this;
    }
}
