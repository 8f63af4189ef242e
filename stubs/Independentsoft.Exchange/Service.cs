// Stand-in for Independentsoft.Exchange (EWS client): the Service. Exchange can't be had on this
// machine, so every call works on the local store (Store.cs) instead of a server: the mailbox is
// the impersonated one, else the mailbox a StandardFolderId names, else the credentials' user.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace Independentsoft.Exchange
{
    public class Service
    {
        public Service() : this("https://127.0.0.1/EWS/Exchange.asmx") { }
        public Service(string url) { Url = url; }
        public Service(string url, ICredentials credentials) : this(url) { Credentials = credentials; }
        public Service(string url, ICredentials credentials, RequestServerVersion version) : this(url, credentials) { RequestServerVersion = version; }

        public string Url { get; set; }
        public ICredentials Credentials { get; set; }
        public int Timeout { get; set; } = 100000;
        public CookieContainer CookieContainer { get; set; } = new CookieContainer();
        public bool PreAuthenticate { get; set; }
        public Encoding RequestEncoding { get; set; } = Encoding.UTF8;
        public RequestServerVersion RequestServerVersion { get; set; } = RequestServerVersion.Exchange2010_SP2;
        public Identity ExchangeImpersonation { get; set; }
        public IWebProxy Proxy { get; set; }
        public string UserAgent { get; set; } = "Independentsoft.Exchange stand-in";
        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Called before each request, as a real client would before sending; the stand-in
        /// builds the request it would send so that callers can still set their headers.</summary>
        protected virtual void OnBeforeExecuteWebRequest(HttpWebRequest request) { }

        private void Call()
        {
            if (!Uri.TryCreate(Url, UriKind.Absolute, out var uri)) throw new ServiceRequestException("The service URL is not valid: " + Url, "ErrorInvalidRequest");
            var request = (HttpWebRequest)WebRequest.Create(uri);
            foreach (var h in Headers) request.Headers[h.Key] = h.Value;
            OnBeforeExecuteWebRequest(request);
            Authenticate(uri, request);
        }

        private class Account
        {
            public string Password { get; set; }
        }

        /// <summary>Refuses the request as the service does (HTTP 401) when it carries no bearer token
        /// and its credentials name an account the store knows (autodiscover.json, "Password") with
        /// another password.</summary>
        private void Authenticate(Uri uri, HttpWebRequest request)
        {
            if ((request.Headers[HttpRequestHeader.Authorization] ?? "").StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) return;
            var sent = Credentials is CredentialCache cache ? cache.OfType<NetworkCredential>().ToList()
                : new List<NetworkCredential> { Credentials as NetworkCredential ?? Credentials?.GetCredential(uri, "Basic") };
            var accounts = Store.Read<Dictionary<string, Account>>(Store.Full("autodiscover.json")) ?? new Dictionary<string, Account>();
            foreach (var credential in sent.Where(c => !string.IsNullOrEmpty(c?.UserName)))
            {
                var name = credential.UserName.Contains("@") || string.IsNullOrEmpty(credential.Domain) ? credential.UserName : credential.UserName + "@" + credential.Domain;
                var account = accounts.FirstOrDefault(a => string.Equals(a.Key, name, StringComparison.OrdinalIgnoreCase)).Value;
                if (account?.Password != null && account.Password != credential.Password)
                    throw new WebException("The remote server returned an error: (401) Unauthorized.", null, WebExceptionStatus.ProtocolError, UnauthorizedResponse.Create(uri));
            }
        }

        private string CurrentMailbox(Mailbox mailbox = null)
        {
            if (!string.IsNullOrEmpty(ExchangeImpersonation?.PrimarySmtpAddress)) return ExchangeImpersonation.PrimarySmtpAddress;
            if (!string.IsNullOrEmpty(mailbox?.EmailAddress)) return mailbox.EmailAddress;
            var nc = Credentials as NetworkCredential ?? Credentials?.GetCredential(new Uri(Url), "Basic");
            if (!string.IsNullOrEmpty(nc?.UserName)) return nc.UserName.Contains("@") || string.IsNullOrEmpty(nc.Domain) ? nc.UserName : nc.UserName + "@" + nc.Domain;
            return "default";
        }

        private string FolderPath(FolderId folderId)
        {
            Call();
            if (folderId == null) throw new ArgumentNullException(nameof(folderId));
            if (folderId is StandardFolderId s) return Store.StandardFolderPath(s.Folder, CurrentMailbox(s.Mailbox));
            var rel = IdCodec.Decode(folderId.Id);
            if (!Store.FolderExists(rel)) throw new ServiceRequestException("The specified folder could not be found in the store.", "ErrorFolderNotFound");
            return rel;
        }

        private string FolderPath(StandardFolder folder) => FolderPath(new StandardFolderId(folder));

        private string ItemPath(ItemId itemId)
        {
            Call();
            if (itemId == null || string.IsNullOrEmpty(itemId.Id)) throw new ServiceRequestException("Id is empty.", "ErrorInvalidIdEmpty");
            var rel = IdCodec.Decode(itemId.Id);
            if (!File.Exists(Store.Full(rel))) throw new ServiceRequestException("The specified object was not found in the store.", "ErrorItemNotFound");
            return rel;
        }

        // Folders

        public FolderId CreateFolder(Folder folder, FolderId parentFolderId)
        {
            var parent = FolderPath(parentFolderId);
            if (string.IsNullOrEmpty(folder?.DisplayName)) throw new ServiceRequestException("The folder name is empty.", "ErrorSchemaValidation");
            var rel = parent + "/" + Store.Segment(folder.DisplayName);
            if (Store.FolderExists(rel)) throw new ServiceRequestException("A folder with the specified name already exists.", "ErrorFolderExists");
            Store.SaveFolder(rel, folder);
            return new FolderId(IdCodec.Encode(rel));
        }

        public FolderId CreateFolder(Folder folder, StandardFolder parentFolder) => CreateFolder(folder, new StandardFolderId(parentFolder));

        public FolderId UpdateFolder(FolderChange folderChange)
        {
            var rel = FolderPath(folderChange.FolderId);
            var folder = Store.LoadFolder(rel);
            foreach (var p in folderChange.Properties)
            {
                if (p is ExtendedProperty fep)
                    folder.ExtendedProperties.Set(fep);
                else if (p.PropertyPath is ExtendedPropertyPath ext)
                    folder.ExtendedProperties.Set(new ExtendedProperty(ext, Members.Text(p.Value)));
                else if (p.PropertyPath?.Member == "PermissionSet" && folder is CalendarFolder cf && p.Value is CalendarPermissionSet cps)
                    cf.PermissionSet = cps;
                else
                    Members.Set(folder, p.PropertyPath, p.Value);
            }
            foreach (var path in folderChange.PropertiesToDelete.OfType<ExtendedPropertyPath>())
                folder.ExtendedProperties.RemoveAll(e => e.PropertyPath?.Key == path.Key);
            Store.SaveFolder(rel, folder);
            return new FolderId(IdCodec.Encode(rel));
        }

        public Folder GetFolder(FolderId folderId) => Store.LoadFolder(FolderPath(folderId));
        public Folder GetFolder(FolderId folderId, FolderShape folderShape) => GetFolder(folderId);
        public Folder GetFolder(FolderId folderId, IList<PropertyPath> propertyPaths) => GetFolder(folderId);
        public Folder GetFolder(StandardFolder standardFolder) => GetFolder(new StandardFolderId(standardFolder));
        public Folder GetFolder(StandardFolder standardFolder, FolderShape folderShape) => GetFolder(new StandardFolderId(standardFolder));

        public FindFolderResponse FindFolder(FolderId parentFolderId) => FindFolder(parentFolderId, null, null, null, FolderQueryTraversal.Shallow);
        public FindFolderResponse FindFolder(StandardFolder standardFolder) => FindFolder(new StandardFolderId(standardFolder));
        public FindFolderResponse FindFolder(FolderId parentFolderId, FolderQueryTraversal folderTraversal) => FindFolder(parentFolderId, null, null, null, folderTraversal);
        public FindFolderResponse FindFolder(FolderId parentFolderId, PageView pageView, FolderQueryTraversal folderTraversal) => FindFolder(parentFolderId, null, null, pageView, folderTraversal);
        public FindFolderResponse FindFolder(FolderId parentFolderId, FolderShape folderShape, PageView pageView, FolderQueryTraversal folderTraversal) => FindFolder(parentFolderId, folderShape, null, pageView, folderTraversal);
        public FindFolderResponse FindFolder(FolderId parentFolderId, FolderShape folderShape, Restriction restriction, PageView pageView, FolderQueryTraversal folderTraversal)
        {
            var root = FolderPath(parentFolderId);
            IEnumerable<string> paths = folderTraversal == FolderQueryTraversal.Deep ? Descendants(root) : Store.ChildFolders(root);
            var folders = paths.Select(Store.LoadFolder)
                .Where(f => restriction == null || restriction.Matches(p => p.Member == "FolderId" ? (object)f.FolderId.Id : p is ExtendedPropertyPath e ? f.ExtendedProperties[e]?.Value : Members.Get(f, p)))
                .ToList();
            var response = new FindFolderResponse { TotalItemsInView = folders.Count };
            var view = pageView ?? new IndexedPageView();
            var start = Math.Min(view.Start(folders.Count), folders.Count);
            var page = folders.Skip(start).Take(view.MaxEntriesReturned).ToList();
            response.Folders = page;
            response.IndexedPagingOffset = start + page.Count;
            response.IncludesLastItemInRange = start + page.Count >= folders.Count;
            return response;
        }

        private static IEnumerable<string> Descendants(string root)
        {
            foreach (var child in Store.ChildFolders(root))
            {
                yield return child;
                foreach (var d in Descendants(child)) yield return d;
            }
        }

        // Items

        public ItemId CreateItem(Item item, FolderId parentFolderId)
        {
            var folder = FolderPath(parentFolderId);
            var rel = Store.NewItemPath(folder);
            if (item.CreatedTime == default(DateTime)) item.CreatedTime = DateTime.UtcNow;
            if (item is Message m && m.ReceivedTime == default(DateTime)) m.ReceivedTime = m.SentTime != default(DateTime) ? m.SentTime : item.CreatedTime;
            if (item.Size == 0) item.Size = (item.MimeContent?.Bytes?.Length ?? 0) + (item.Body?.Text?.Length ?? 0) + (item.Subject?.Length ?? 0);
            Store.SaveItem(rel, item);
            return new ItemId(IdCodec.Encode(rel));
        }

        public ItemId CreateItem(Item item, StandardFolder standardFolder) => CreateItem(item, new StandardFolderId(standardFolder));

        public IList<ItemInfoResponse> CreateItem(IList<Item> itemCollection, FolderId parentFolderId)
        {
            var responses = new List<ItemInfoResponse>();
            foreach (var item in itemCollection)
            {
                try { responses.Add(new ItemInfoResponse(CreateItem(item, parentFolderId))); }
                catch (ServiceRequestException e) { responses.Add(new ItemInfoResponse { ResponseClass = ResponseClass.Error, ResponseCode = ResponseCode.Error, Message = e.ResponseCode + ": " + e.Message }); }
            }
            return responses;
        }

        public Item GetItem(ItemId itemId) => Store.LoadItem(ItemPath(itemId));
        public Item GetItem(ItemId itemId, IList<PropertyPath> propertyPaths) => GetItem(itemId);
        public Item GetItem(ItemId itemId, ItemShape itemShape) => GetItem(itemId);

        private T Get<T>(ItemId itemId) where T : Item
        {
            var item = GetItem(itemId);
            return item as T ?? throw new ServiceRequestException("The item is a " + item.GetType().Name + ", not a " + typeof(T).Name + ".", "ErrorItemNotFound");
        }

        public Message GetMessage(ItemId itemId) => Get<Message>(itemId);
        public Message GetMessage(ItemId itemId, IList<PropertyPath> propertyPaths) => Get<Message>(itemId);
        public Message GetMessage(ItemId itemId, Stream stream) => GetMessage(itemId, null, stream);
        public Message GetMessage(ItemId itemId, IList<PropertyPath> propertyPaths, Stream stream)
        {
            var message = Get<Message>(itemId);
            var mime = message.MimeContent?.Bytes ?? Mime.Build(message);
            stream?.Write(mime, 0, mime.Length);
            return message;
        }
        public Appointment GetAppointment(ItemId itemId) => Get<Appointment>(itemId);
        public Appointment GetAppointment(ItemId itemId, IList<PropertyPath> propertyPaths) => Get<Appointment>(itemId);
        public Contact GetContact(ItemId itemId) => Get<Contact>(itemId);
        public Contact GetContact(ItemId itemId, IList<PropertyPath> propertyPaths) => Get<Contact>(itemId);
        public Task GetTask(ItemId itemId) => Get<Task>(itemId);
        public Task GetTask(ItemId itemId, IList<PropertyPath> propertyPaths) => Get<Task>(itemId);
        public Note GetNote(ItemId itemId) => Get<Note>(itemId);
        public DistributionList GetDistributionList(ItemId itemId) => Get<DistributionList>(itemId);

        public ExpandDistributionListResponse ExpandDistributionList(ItemId itemId)
            => new ExpandDistributionListResponse { Mailboxes = GetDistributionList(itemId).Members.ToList() };

        public FindItemResponse FindItem(FolderId parentFolderId) => Find(FolderPath(parentFolderId), null, null, null);
        public FindItemResponse FindItem(FolderId parentFolderId, IList<PropertyPath> propertyPaths) => FindItem(parentFolderId, propertyPaths, null, null);
        public FindItemResponse FindItem(FolderId parentFolderId, ItemShape itemShape) => FindItem(parentFolderId, itemShape?.PropertyPaths, null, null);
        public FindItemResponse FindItem(FolderId parentFolderId, View view) => Find(FolderPath(parentFolderId), null, view, null);
        public FindItemResponse FindItem(FolderId parentFolderId, Restriction restriction) => Find(FolderPath(parentFolderId), restriction, null, null);
        public FindItemResponse FindItem(StandardFolder standardFolder, IList<PropertyPath> propertyPaths) => FindItem(new StandardFolderId(standardFolder), propertyPaths, null, null);
        public FindItemResponse FindItem(FolderId parentFolderId, ItemShape itemShape, View view) => FindItem(parentFolderId, itemShape?.PropertyPaths, null, view);
        public FindItemResponse FindItem(FolderId parentFolderId, ItemShape itemShape, Restriction restriction, View view) => FindItem(parentFolderId, itemShape?.PropertyPaths, restriction, view);
        public FindItemResponse FindItem(FolderId parentFolderId, Restriction restriction, View view) => Find(FolderPath(parentFolderId), restriction, view, null);
        public FindItemResponse FindItem(FolderId parentFolderId, IList<PropertyPath> propertyPaths, View view) => FindItem(parentFolderId, propertyPaths, null, view);
        public FindItemResponse FindItem(StandardFolder standardFolder, IList<PropertyPath> propertyPaths, Restriction restriction) => FindItem(new StandardFolderId(standardFolder), propertyPaths, restriction, null);
        public FindItemResponse FindItem(FolderId parentFolderId, IList<PropertyPath> propertyPaths, Restriction restriction) => FindItem(parentFolderId, propertyPaths, restriction, null);
        public FindItemResponse FindItem(FolderId parentFolderId, IList<PropertyPath> propertyPaths, Restriction restriction, View view)
            => Find(FolderPath(parentFolderId), restriction, view, null);

        public IList<FindItemResponse> FindItem(IList<FolderId> parentFolderIdCollection, ItemShape itemShape, View view, ItemQueryTraversal traversal, QueryString queryString)
            => parentFolderIdCollection.Select(f => Find(FolderPath(f), null, view, queryString)).ToList();

        private static FindItemResponse Find(string folder, Restriction restriction, View view, QueryString query)
        {
            var words = (query?.Query ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var items = Store.ItemFiles(folder).Select(Store.LoadItem)
                .Where(i => restriction == null || restriction.Matches(i.GetValue))
                .Where(i => words.All(w => (i.Subject ?? "").IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0 || (i.Body?.Text ?? "").IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0))
                .ToList();
            if (view is CalendarView cv)
                items = items.Where(i => !(i is Appointment a) || (a.EndTime >= cv.StartDate && a.StartTime <= cv.EndDate)).ToList();
            var v = view ?? new IndexedPageView();
            var start = Math.Min(v.Start(items.Count), items.Count);
            var page = items.Skip(start).Take(v.MaxEntriesReturned).ToList();
            return new FindItemResponse
            {
                Items = page,
                TotalItemsInView = items.Count,
                IndexedPagingOffset = start + page.Count,
                IncludesLastItemInRange = start + page.Count >= items.Count,
            };
        }

        public ItemId UpdateItem(ItemChange itemChange) => UpdateItem(itemChange, ConflictResolution.AlwaysOverwrite, SendMeetingOption.SendToNone);
        public ItemId UpdateItem(ItemChange itemChange, ConflictResolution conflictResolution, SendMeetingOption sendMeetingOption)
        {
            var rel = ItemPath(itemChange.ItemId);
            var item = Store.LoadItem(rel);
            if (conflictResolution == ConflictResolution.NeverOverwrite && !string.IsNullOrEmpty(itemChange.ItemId.ChangeKey) && itemChange.ItemId.ChangeKey != item.ItemId.ChangeKey)
                throw new ServiceRequestException("The change key passed in the request does not match the current change key for the item.", "ErrorIrresolvableConflict");
            foreach (var p in itemChange.PropertiesToSet)
            {
                if (p is ExtendedProperty ep) item.ExtendedProperties.Set(ep);
                else item.SetValue(p.PropertyPath, p.Value);
            }
            foreach (var p in itemChange.PropertiesToAppend)
            {
                var current = item.GetValue(p.PropertyPath);
                item.SetValue(p.PropertyPath, current is string s ? s + Members.Text(p.Value) : p.Value);
            }
            foreach (var path in itemChange.PropertiesToDelete)
            {
                if (path is ExtendedPropertyPath ext) item.ExtendedProperties.RemoveAll(e => e.PropertyPath?.Key == ext.Key);
                else Members.Set(item, path, null);
            }
            item.LastModifiedTime = DateTime.UtcNow;
            Store.SaveItem(rel, item);
            return new ItemId(IdCodec.Encode(rel));
        }

        public Response DeleteItem(ItemId itemId) => DeleteItem(itemId, DeleteType.HardDelete, SendMeetingInvitations.SendToNone);
        public Response DeleteItem(ItemId itemId, DeleteType deleteType) => DeleteItem(itemId, deleteType, SendMeetingInvitations.SendToNone);
        public Response DeleteItem(ItemId itemId, DeleteType deleteType, SendMeetingInvitations sendMeetingInvitations)
        {
            var rel = ItemPath(itemId);
            if (deleteType != DeleteType.HardDelete)
            {
                var mailbox = rel.StartsWith("mailboxes/", StringComparison.Ordinal) ? rel.Split('/')[1] : null;
                if (mailbox != null)
                {
                    var target = Store.StandardFolderPath(deleteType == DeleteType.SoftDelete ? StandardFolder.RecoverableItemsDeletions : StandardFolder.DeletedItems, Uri.UnescapeDataString(mailbox));
                    var item = Store.LoadItem(rel);
                    var moved = Store.NewItemPath(target);
                    Store.SaveItem(moved, item);
                    foreach (var a in Store.LoadAttachments(rel)) Store.AddAttachment(moved, a);
                }
            }
            File.Delete(Store.Full(rel));
            var att = Store.Full(Store.AttachmentDir(rel));
            if (Directory.Exists(att)) Directory.Delete(att, true);
            return new Response();
        }

        // Attachments

        public AttachmentId CreateAttachment(Attachment attachment, string parentItemId) => CreateAttachment(attachment, new ItemId(parentItemId));
        public AttachmentId CreateAttachment(Attachment attachment, ItemId parentItemId) => Store.AddAttachment(ItemPath(parentItemId), attachment);
        public IList<CreateAttachmentResponse> CreateAttachment(IList<Attachment> attachments, ItemId parentItemId)
            => attachments.Select(a => new CreateAttachmentResponse { AttachmentId = CreateAttachment(a, parentItemId) }).ToList();

        public Attachment GetAttachment(string attachmentId) => GetAttachment(attachmentId, AttachmentShape.Default);
        public Attachment GetAttachment(string attachmentId, AttachmentShape attachmentShape)
        {
            Call();
            var rel = IdCodec.Decode(attachmentId);
            var a = Store.Read<Attachment>(Store.Full(rel)) ?? throw new ServiceRequestException("The specified attachment was not found.", "ErrorItemNotFound");
            a.Id = attachmentId;
            return a;
        }
        public IList<Attachment> GetAttachments(IList<AttachmentInfo> attachmentInfos, AttachmentShape attachmentShape)
            => attachmentInfos.Select(i => GetAttachment(i.Id, attachmentShape)).ToList();

        // Sending

        public ItemInfoResponse Send(Message message) => Send(message, MessageDisposition.SendOnly);
        public ItemInfoResponse Send(Message message, MessageDisposition messageDisposition)
        {
            Call();
            var sender = CurrentMailbox();
            if (message.From == null) message.From = new Mailbox(sender);
            message.SentTime = DateTime.UtcNow;
            var response = new ItemInfoResponse();
            if (messageDisposition != MessageDisposition.SendOnly)
                response.ItemId = CreateItem(message, new StandardFolderId(messageDisposition == MessageDisposition.SaveOnly ? StandardFolder.Drafts : StandardFolder.SentItems, new Mailbox(sender)));
            if (messageDisposition == MessageDisposition.SaveOnly) return response;
            var recipients = message.ToRecipients.Concat(message.CcRecipients).Concat(message.BccRecipients).Where(r => !string.IsNullOrEmpty(r?.EmailAddress)).ToList();
            if (recipients.Count == 0 && message.MimeContent?.Bytes != null)
                recipients = Mime.Addresses(message.MimeContent.Bytes, "To", "Cc", "Bcc").Select(a => new Mailbox(a)).ToList();
            foreach (var to in recipients)
            {
                var copy = Store.Copy(message);
                copy.ReceivedTime = DateTime.UtcNow;
                copy.IsRead = false;
                var inbox = Store.StandardFolderPath(StandardFolder.Inbox, to.EmailAddress);
                Store.SaveItem(Store.NewItemPath(inbox), copy);
            }
            return response;
        }

        // Mailbox settings

        private string SettingsFile(string mailbox, string name) => Store.Full(Store.MailboxDir(mailbox) + "/" + Store.SettingsDir + "/" + name + ".json");

        public OutOfOfficeResponse GetOutOfOffice(string mailboxSmtpAddress)
        {
            Call();
            return new OutOfOfficeResponse { OutOfOffice = Store.Read<OutOfOffice>(SettingsFile(mailboxSmtpAddress, "oof")) ?? new OutOfOffice() };
        }

        public Response SetOutOfOffice(OutOfOffice outOfOffice, string mailboxSmtpAddress)
        {
            Call();
            Store.Write(SettingsFile(mailboxSmtpAddress, "oof"), outOfOffice);
            return new Response();
        }

        public DelegateResponse GetDelegate(Mailbox mailbox, bool includePermissions)
        {
            Call();
            var list = Store.Read<List<DelegateUser>>(SettingsFile(mailbox.EmailAddress, "delegates")) ?? new List<DelegateUser>();
            if (!includePermissions) foreach (var d in list) d.Permissions = new DelegatePermissions();
            return new DelegateResponse { DelegateUsers = list };
        }

        public DelegateUserResponse AddDelegate(Mailbox mailbox, DelegateUser delegateUser)
        {
            Call();
            var file = SettingsFile(mailbox.EmailAddress, "delegates");
            var list = Store.Read<List<DelegateUser>>(file) ?? new List<DelegateUser>();
            if (list.Any(d => string.Equals(d.UserId?.PrimarySmtpAddress, delegateUser.UserId?.PrimarySmtpAddress, StringComparison.OrdinalIgnoreCase)))
                throw new ServiceRequestException("The delegate already exists.", "ErrorDelegateAlreadyExists");
            list.Add(delegateUser);
            Store.Write(file, list);
            return new DelegateUserResponse { DelegateUsers = new List<DelegateUser> { delegateUser } };
        }

        public GetRulesResponse GetRules() => GetRules(CurrentMailbox());
        public GetRulesResponse GetRules(string mailboxSmtpAddress)
        {
            Call();
            return new GetRulesResponse { Rules = Store.Read<List<Rule>>(SettingsFile(mailboxSmtpAddress, "rules")) ?? new List<Rule>() };
        }

        public RuleOperationResponse CreateRule(Rule rule)
        {
            Call();
            var file = SettingsFile(CurrentMailbox(), "rules");
            var rules = Store.Read<List<Rule>>(file) ?? new List<Rule>();
            if (string.IsNullOrEmpty(rule.Id)) rule.Id = Guid.NewGuid().ToString("N");
            rules.Add(rule);
            Store.Write(file, rules.OrderBy(r => r.Priority).ToList());
            return new RuleOperationResponse { RuleIds = new List<string> { rule.Id } };
        }

        // User configurations

        private string ConfigFile(UserConfigurationName name)
            => Store.Full(FolderPath(name.FolderId ?? new StandardFolderId(StandardFolder.Root)) + "/" + Store.ConfigDir + "/" + Store.Segment(name.Name) + ".json");

        public GetUserConfigurationResponse GetUserConfiguration(UserConfigurationName userConfigurationName) => GetUserConfiguration(userConfigurationName, UserConfigurationProperty.All);
        public GetUserConfigurationResponse GetUserConfiguration(UserConfigurationName userConfigurationName, UserConfigurationProperty userConfigurationProperty)
        {
            var config = Store.Read<UserConfiguration>(ConfigFile(userConfigurationName));
            if (config == null)
                return new GetUserConfigurationResponse { ResponseClass = ResponseClass.Error, ResponseCode = ResponseCode.ItemNotFound, Message = "The specified object was not found in the store." };
            config.Name = userConfigurationName;
            return new GetUserConfigurationResponse { UserConfiguration = config };
        }

        public Response CreateUserConfiguration(UserConfiguration userConfiguration)
        {
            var file = ConfigFile(userConfiguration.Name);
            if (File.Exists(file)) throw new ServiceRequestException("An object with the same name already exists.", "ErrorItemSave");
            Store.Write(file, userConfiguration);
            return new Response();
        }

        public Response UpdateUserConfiguration(UserConfiguration userConfiguration)
        {
            var file = ConfigFile(userConfiguration.Name);
            if (!File.Exists(file)) throw new ServiceRequestException("The specified object was not found in the store.", "ErrorItemNotFound");
            Store.Write(file, userConfiguration);
            return new Response();
        }

        // Directory

        public GetServerTimeZonesResponse GetServerTimeZones() => GetServerTimeZones(null);
        public GetServerTimeZonesResponse GetServerTimeZones(string timeZoneId)
        {
            Call();
            var zones = TimeZoneInfo.GetSystemTimeZones()
                .Where(z => timeZoneId == null || z.Id == timeZoneId || z.StandardName == timeZoneId || z.DisplayName == timeZoneId)
                .Select(z => new TimeZoneDefinition(z.Id, z.DisplayName)).ToList();
            if (zones.Count == 0 && timeZoneId != null)
            {
                try { var z = TimeZoneInfo.FindSystemTimeZoneById(timeZoneId); zones.Add(new TimeZoneDefinition(z.Id, z.DisplayName)); }
                catch (TimeZoneNotFoundException) { }
                catch (InvalidTimeZoneException) { }
            }
            return new GetServerTimeZonesResponse { TimeZoneDefinitions = zones };
        }

        public ResolveNamesResponse ResolveNames(string name) => ResolveNames(name, false, ResolveNamesSearchScope.ActiveDirectoryContacts);
        public ResolveNamesResponse ResolveNames(string name, bool returnFullContactResponse, View view) => ResolveNames(name, returnFullContactResponse, ResolveNamesSearchScope.ActiveDirectoryContacts);
        public ResolveNamesResponse ResolveNames(string name, bool returnFullContactResponse, ResolveNamesSearchScope resolveNamesSearchScope)
        {
            Call();
            var key = (name ?? "").Replace("SMTP:", "").Replace("smtp:", "").Trim();
            var response = new ResolveNamesResponse();
            if (resolveNamesSearchScope != ResolveNamesSearchScope.Contacts)
            {
                var dir = Store.Full("mailboxes");
                if (Directory.Exists(dir))
                    foreach (var m in Directory.GetDirectories(dir).Select(d => Uri.UnescapeDataString(Path.GetFileName(d).Replace("%", "%25").Replace("%25", "%"))))
                        if (key.Length == 0 || m.Equals(key, StringComparison.OrdinalIgnoreCase) || m.StartsWith(key + "@", StringComparison.OrdinalIgnoreCase))
                            response.Resolutions.Add(new Resolution { Mailbox = new Mailbox(m, m.Split('@')[0]), Contact = returnFullContactResponse ? new Contact { DisplayName = m.Split('@')[0], Email1Address = m } : null });
            }
            if (resolveNamesSearchScope != ResolveNamesSearchScope.ActiveDirectory)
            {
                foreach (var c in Store.ItemFiles(Store.StandardFolderPath(StandardFolder.Contacts, CurrentMailbox())).Select(Store.LoadItem).OfType<Contact>())
                {
                    var emails = new[] { c.Email1Address, c.Email2Address, c.Email3Address };
                    if (emails.Any(e => string.Equals(e, key, StringComparison.OrdinalIgnoreCase)) || string.Equals(c.DisplayName, key, StringComparison.OrdinalIgnoreCase))
                        response.Resolutions.Add(new Resolution { Mailbox = new Mailbox(c.Email1Address, c.DisplayName) { Type = MailboxType.Contact, ItemId = c.ItemId }, Contact = c });
                }
            }
            if (response.Resolutions.Count == 0)
                throw new ServiceRequestException("No results were found.", "ErrorNameResolutionNoResults");
            return response;
        }

        private static Dictionary<string, List<string>> Rooms() => Store.Read<Dictionary<string, List<string>>>(Store.Full("rooms.json")) ?? new Dictionary<string, List<string>>();

        public GetRoomListsResponse GetRoomLists()
        {
            Call();
            return new GetRoomListsResponse { RoomLists = Rooms().Keys.Select(k => new Mailbox(k) { Type = MailboxType.PublicDL }).ToList() };
        }

        public GetRoomsResponse GetRooms(Mailbox roomList)
        {
            Call();
            return new GetRoomsResponse { Rooms = Rooms().TryGetValue(roomList.EmailAddress ?? "", out var rooms) ? rooms.Select(r => new Mailbox(r)).ToList() : new List<Mailbox>() };
        }
    }
}
