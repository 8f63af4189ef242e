/*
 * Wraps an Independentsoft Exchange Web Services client so that calls for folders, items,
 * attachments, names, out-of-office settings, delegates and user configuration are retried after a
 * failure. Most public methods call the wrapped Service inside a try block. On failure they hand
 * their own retryCount to ReTry, which flushes memory and throws once the count passes
 * execRetryCount. Otherwise Retry decides whether to wait, reset cookies, switch identity or
 * throw, and the same method is then called again with the count raised by one. Time-zone
 * definitions and name resolutions are cached in static dictionaries shared by every instance,
 * each guarded by its own lock. Calls to standard folders read the current UserEmail each time.
 */
using mireza.Common;
using mireza.Migration.Core;
using Independentsoft.Exchange;
using NLog;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

namespace mireza.Migration.ExchangeWS
{
    /// <summary>
    /// One instance is bound to a single Service. The retry limit, wait cap, timeout and
    /// impersonated identity are per instance, while the time-zone and name caches are process-wide
    /// and shared by all instances.
    /// </summary>
    public class ExchangeService
    {
        /// <summary>
        /// These are compared with ServiceRequestException.ResponseCode in Retry. Membership in
        /// that switch decides whether a failure waits, clears cookies, switches identity or is
        /// thrown at once.
        /// </summary>
        public const string ErrorServerBusy = "ErrorServerBusy";

        public const string ErrorNoRespondingCASInDestinationSite = "ErrorNoRespondingCASInDestinationSite";

        public const string ErrorNameResolutionNoResults = "ErrorNameResolutionNoResults";

        public const string ErrorFolderExists = "ErrorFolderExists";

        public const string ErrorFolderNotFound = "ErrorFolderNotFound";

        public const string ErrorNonPrimarySmtpAddress = "ErrorNonPrimarySmtpAddress";

        public const string ErrorADUnavailable = "ErrorADUnavailable";

        public const string ErrorMailboxStoreUnavailable = "ErrorMailboxStoreUnavailable";

        public const string ErrorInvalidUserInfo = "ErrorInvalidUserInfo";

        public const string ErrorNonExistentMailbox = "ErrorNonExistentMailbox";

        public const string ErrorSchemaValidation = "ErrorSchemaValidation";

        public const string ErrorAccessDenied = "ErrorAccessDenied";

        private string userEmail;

        private readonly Service service;

        private readonly string userId;

        /// <summary>
        /// This is the highest retryCount that may still be retried. The constructor replaces the
        /// default, and with a limit of 4 a call makes at most six attempts: counts 0 to 4 retry,
        /// and a failure at count 5 is thrown.
        /// </summary>
        private readonly int execRetryCount = 4;

        /// <summary>
        /// Keyed only by zone name and static, so a definition fetched through one instance's
        /// server is reused by every other instance. It is read and filled under lockObject.
        /// </summary>
        private static readonly Dictionary<string, TimeZoneDefinition> zoneDefinitions = new Dictionary<string, TimeZoneDefinition>();

        /// <summary>
        /// Keyed by the text built in ResolveName and guarded by lockObjectNames. A name resolved
        /// once in the process is served from memory afterwards. Failed lookups throw before the
        /// store, so nothing is cached for them.
        /// </summary>
        private static readonly Dictionary<string, ResolveNamesResponse> cachedNames = new Dictionary<string, ResolveNamesResponse>();

        /// <summary>
        /// The two caches use separate locks, so zone lookups and name resolutions never block each
        /// other. Each lock is held across its server call, so concurrent cache misses for the same
        /// cache run one after another.
        /// </summary>
        private static readonly object lockObject = new object();

        private static readonly object lockObjectNames = new object();

        private readonly bool updateAsUser;

        /// <summary> The maximum wait time in ms. </summary>
        public long _maxWaitTime = 120000;

        /// <summary>
        /// retryCount becomes the retry limit and maxWait the cap in milliseconds on the backoff
        /// computed in Sleep. export is kept in updateAsUser, and userId is stored unchanged.
        /// </summary>
        public ExchangeService(Service service, string userEmail, string userId, int retryCount, int timeout, long maxWait, bool export)
        {
            this.service = service;
            // Goes through the Service property, which reads the field assigned on the line above.
            // Swapping these two lines would dereference a null field.
            this.Service.Timeout = timeout;
            this.UserEmail = userEmail;
            this.userId = userId;
            this.execRetryCount = retryCount;
            this._maxWaitTime = maxWait;
            this.updateAsUser = export;
        }

        /// <summary>
        /// Every mailbox-scoped StandardFolderId is built from this value when the call is made.
        /// Assigning a new address therefore redirects later folder calls without rebuilding the
        /// wrapper.
        /// </summary>
        public string UserEmail
        {
            get => this.userEmail;

            set
            {
                this.userEmail = value;
            }
        }

        public Service Service => this.service;

        /// <summary>
        /// Retry decisions and waits are logged at Debug under this logger name, and failed
        /// identity switches at Warn.
        /// </summary>
        private static readonly NLog.Logger logger = NLog.LogManager.GetLogger("ExchangeRestAPI");

        #region "CreateFolder"

        /// <summary>
        /// Repeats the flush, limit check, Retry and recurse sequence of checkRetry inline. Each
        /// retry adds a stack frame, and once retryCount exceeds the limit the last exception is
        /// thrown.
        /// </summary>
        public FolderId CreateFolder(Folder folder, FolderId parentFolder, int retryCount = 0)

        {
            try
            {
                return this.Service.CreateFolder(folder, parentFolder);
            }
            catch (Exception ex)
            {
                MemoryUtils.FlushMemoryLow();
                if (retryCount > this.execRetryCount)
                {
                    this.ThrowServerRequestException(ex);
                }

                this.Retry(retryCount, ex);
                return this.CreateFolder(folder, parentFolder, retryCount + 1);

            }
        }

        /// <summary>
        /// The public folders root is addressed without a mailbox. Every other standard folder is
        /// resolved inside the UserEmail mailbox, and the retry count starts at zero.
        /// </summary>
        public FolderId CreateFolderInStandardFolder(Folder folder, StandardFolder parentFolder)
            => this.CreateFolderInStandardFolder(folder, parentFolder != StandardFolder.PublicFoldersRoot ? new StandardFolderId(parentFolder, new Mailbox(this.UserEmail)) : new StandardFolderId(parentFolder), 0);

        private FolderId CreateFolderInStandardFolder(Folder folder, StandardFolderId parentFolder, int retryCount = 0)
        {
            try
            {
                return this.Service.CreateFolder(folder, parentFolder);
            }
            catch (Exception ex)
            {
                MemoryUtils.FlushMemoryLow();
                if (retryCount > this.execRetryCount)
                {
                    this.ThrowServerRequestException(ex);
                }

                this.Retry(retryCount, ex);
                return this.CreateFolderInStandardFolder(folder, parentFolder, retryCount + 1);
            }
        }

        #endregion

        #region Get

        /// <summary>
        /// Returns the cached definition when present, otherwise asks the server and caches the
        /// first definition returned. An empty server answer yields null and is not cached, so the
        /// next call asks again. Unlike the other methods, running out of retries returns null
        /// instead of throwing. Retry can still throw for non-retryable response codes or an HTTP
        /// 507, and no memory flush is done here.
        /// </summary>
        public TimeZoneDefinition GetTimeZoneDefinition(string zone, int retryCount = 0)

        {
            try
            {
                lock (lockObject)
                {
                    if (zoneDefinitions.ContainsKey(zone))
                    {
                        return zoneDefinitions[zone];
                    }

                    // The server call runs while lockObject is held, so other threads needing any
                    // zone wait until it returns.
                    GetServerTimeZonesResponse tzresponse = this.Service.GetServerTimeZones(zone);
                    if (tzresponse.TimeZoneDefinitions.Count > 0)
                    {
                        zoneDefinitions.Add(zone, tzresponse.TimeZoneDefinitions[0]);
                        return tzresponse.TimeZoneDefinitions[0];
                    }
                }

                return null;

            }
            catch (Exception ex)
            {
                if (retryCount > this.execRetryCount)
                {
                    return null;
                }

                this.Retry(retryCount, ex);
                return this.GetTimeZoneDefinition(zone, retryCount + 1);

            }
        }

        /// <summary>
        /// Uses no mailbox, unlike the GetFolder overloads below that scope to UserEmail.
        /// </summary>
        public Folder GetPublicFolderRoot()
        {
            return this.GetFolder(new StandardFolderId(StandardFolder.PublicFoldersRoot), 0, null);
        }

        public Folder GetFolder(StandardFolder standardFolder)
        {
            return this.GetFolder(new StandardFolderId(standardFolder, new Mailbox(this.UserEmail)), 0, null);
        }

        public Folder GetFolder(StandardFolder standardFolder, FolderShape folderShape)
        {
            return this.GetFolder(new StandardFolderId(standardFolder, new Mailbox(this.UserEmail)), 0, folderShape);
        }

        /// <summary>
        /// A null folderShape selects the library overload without a shape, which is what the
        /// single-argument GetFolder(StandardFolder) relies on.
        /// </summary>
        public Folder GetFolder(StandardFolderId standardFolder, int retryCount, FolderShape folderShape = null)
        {
            try
            {
                if (folderShape == null)
                {
                    return this.Service.GetFolder(standardFolder);
                }

                return this.Service.GetFolder(standardFolder, folderShape);
            }
            catch (Exception ex)
            {
                // ReTry runs the limit check and any wait first and only then invokes the lambda,
                // so the recursive call starts with the incremented count.
                return this.ReTry(() => this.GetFolder(standardFolder, retryCount + 1, folderShape), ex, retryCount);
            }
        }

        public Folder GetFolder(FolderId folderId, int retryCount = 0)
        {
            try
            {
                return this.Service.GetFolder(folderId);
            }
            catch (Exception ex)
            {
                return this.ReTry(() => this.GetFolder(folderId, retryCount + 1), ex, retryCount);
            }
        }

        /// <summary>
        /// The cast is inside the try, so a folder of another type raises InvalidCastException.
        /// Retry treats that as an unclassified failure and retries it immediately until the limit,
        /// after which it is rethrown unchanged.
        /// </summary>
        public T GetFolder<T>(FolderId folderId, int retryCount = 0) where T : Folder
        {
            try
            {
                return (T)this.Service.GetFolder(folderId);
            }
            catch (Exception ex)
            {
                return this.ReTry(() => this.GetFolder<T>(folderId, retryCount + 1), ex, retryCount);
            }
        }
        public T GetFolder<T>(FolderId folderId, List<PropertyPath> coll, int retryCount = 0) where T : Folder
        {
            try
            {
                return (T)this.Service.GetFolder(folderId, coll);
            }
            catch (Exception ex)
            {
                return this.ReTry(() => this.GetFolder<T>(folderId, coll, retryCount + 1), ex, retryCount);
            }
        }

        /// <summary>
        /// The PageView is forwarded as given, so paging through large folder trees is left to the
        /// caller, who calls again with a new offset.
        /// </summary>
        public FindFolderResponse FindFolder(StandardFolderId folder, FolderShape shape, PageView v, FolderQueryTraversal traversal, int retryCount = 0)
        {
            try
            {
                return this.Service.FindFolder(folder, shape, v, traversal);
            }
            catch (Exception ex)
            {
                return this.ReTry(() => this.FindFolder(folder, shape, v, traversal, retryCount + 1), ex, retryCount);
            }
        }

        public FindFolderResponse FindFolder(FolderId folderId, FolderShape shape, PageView v, FolderQueryTraversal traversal, int retryCount = 0)
        {
            try
            {
                return this.Service.FindFolder(folderId, shape, v, traversal);
            }
            catch (Exception ex)
            {
                return this.ReTry(() => this.FindFolder(folderId, shape, v, traversal, retryCount + 1), ex, retryCount);
            }
        }

        /// <summary>
        /// The FindItem overloads differ only in which shape, property list, restriction and view
        /// they forward. All share the same retry path, and none pages on its own.
        /// </summary>
        public FindItemResponse FindItem(FolderId folderId, ItemShape shape, int retryCount = 0)
        {
            try
            {
                return this.Service.FindItem(folderId, shape);
            }
            catch (Exception ex)
            {
                return this.ReTry(() => this.FindItem(folderId, shape, retryCount + 1), ex, retryCount);
            }
        }

        public FindItemResponse FindItem(FolderId folderId, ItemShape shape, PageView v, int retryCount = 0)
        {
            try
            {
                return this.Service.FindItem(folderId, shape, v);
            }
            catch (Exception ex)
            {
                return this.ReTry(() => this.FindItem(folderId, shape, v, retryCount + 1), ex, retryCount);
            }
        }
        public FindItemResponse FindItem(FolderId folderId, List<PropertyPath> col, int retryCount = 0)
        {
            try
            {
                return this.Service.FindItem(folderId, col);
            }
            catch (Exception ex)
            {
                return this.ReTry(() => this.FindItem(folderId, col, retryCount + 1), ex, retryCount);
            }
        }

        public FindItemResponse FindItem(FolderId folderId, List<PropertyPath> col, View view, int retryCount = 0)
        {
            try
            {
                return this.Service.FindItem(folderId, col, view);
            }
            catch (Exception ex)
            {
                return this.ReTry(() => this.FindItem(folderId, col, view, retryCount + 1), ex, retryCount);
            }
        }

        public FindItemResponse FindItem(FolderId folderId, View view, int retryCount = 0)
        {
            try
            {
                return this.Service.FindItem(folderId, view);
            }
            catch (Exception ex)
            {
                return this.ReTry(() => this.FindItem(folderId, view, retryCount + 1), ex, retryCount);

            }
        }

        public FindItemResponse FindItem(FolderId folderId, Restriction restriction, View view, int retryCount = 0)
        {
            try
            {
                return this.Service.FindItem(folderId, restriction, view);
            }
            catch (Exception ex)
            {
                return this.ReTry(() => this.FindItem(folderId, restriction, view, retryCount + 1), ex, retryCount);

            }
        }

        public FindItemResponse FindItem(FolderId folderId, List<PropertyPath> col, Restriction restriction, View view, int retryCount = 0)
        {
            try
            {
                return this.Service.FindItem(folderId, col, restriction, view);
            }
            catch (Exception ex)
            {
                return this.ReTry(() => this.FindItem(folderId, col, restriction, view, retryCount + 1), ex, retryCount);
            }
        }

        #endregion

        #region "DeleteItem"

        /// <summary>
        /// Deletes permanently instead of moving to Deleted Items and sends no meeting
        /// cancellations. retryCount has no default, so callers must pass the starting count,
        /// normally zero.
        /// </summary>
        public void DeleteItem(ItemId itemId, int retryCount)

        {
            try
            {
                this.Service.DeleteItem(itemId, DeleteType.HardDelete, SendMeetingInvitations.SendToNone);

            }
            catch (Exception ex)
            {
                this.ReTry(() => this.DeleteItem(itemId, retryCount + 1), ex, retryCount);

            }
        }

        #endregion

        #region Create

        public AttachmentId CreateAttachment(Attachment attachment, string itemId, int retryCount = 0)

        {
            try
            {
                return this.Service.CreateAttachment(attachment, itemId);
            }
            catch (Exception ex)
            {
                return this.ReTry(() => this.CreateAttachment(attachment, itemId, retryCount + 1), ex, retryCount);
            }
        }

        /// <summary>
        /// The attachment is requested with a shape built from PropertyPathCatalog's message header
        /// paths, and that shape is rebuilt on every attempt.
        /// </summary>
        public Attachment GetAttachment(string attachmentId, int retryCount = 0)
        {
            try
            {
                AttachmentShape shape = new AttachmentShape(PropertyPathCatalog.GetMessageHeaderPaths());
                return this.Service.GetAttachment(attachmentId, shape);
            }
            catch (Exception ex)
            {
                return this.ReTry(() => this.GetAttachment(attachmentId, retryCount + 1), ex, retryCount);
            }
        }

        /// <summary>
        /// All listed attachments are fetched in one request. If it throws, the whole list is
        /// requested again.
        /// </summary>
        public IList<Attachment> GetAttachments(IList<AttachmentInfo> attachments, int retryCount = 0)
        {
            try
            {
                return this.Service.GetAttachments(attachments, new AttachmentShape(PropertyPathCatalog.GetMessageHeaderWithIdPaths(), true));
            }
            catch (Exception ex)
            {
                return this.ReTry(() => this.GetAttachments(attachments, retryCount + 1), ex, retryCount);
            }
        }

        public IList<CreateAttachmentResponse> CreateAttachment(IList<Attachment> collection, ItemId itemId, int retryCount = 0)

        {
            try
            {
                return this.Service.CreateAttachment(collection, itemId);
            }
            catch (Exception ex)
            {
                return this.ReTry(() => this.CreateAttachment(collection, itemId, retryCount + 1), ex, retryCount);
            }

        }

        /// <summary>
        /// The flush is inside the try, so it runs before every attempt, not only after failures.
        /// checkRetry flushes again when an attempt fails.
        /// </summary>
        public ItemId CreateItem(Item item, StandardFolder folder, int retryCount = 0)

        {
            try
            {
                MemoryUtils.FlushMemoryLow();

                return this.Service.CreateItem(item, folder);
            }
            catch (Exception ex)
            {
                return this.ReTry(() => this.CreateItem(item, folder, retryCount + 1), ex, retryCount);
            }
        }

        public ItemId CreateItem(Item item, FolderId folderId, int retryCount = 0)

        {
            try
            {
                MemoryUtils.FlushMemoryLow();
                return this.Service.CreateItem(item, folderId);
            }
            catch (Exception ex)
            {
                return this.ReTry(() => this.CreateItem(item, folderId, retryCount + 1), ex, retryCount);
            }
        }

        /// <summary>
        /// The whole list goes in one request and is resent only when the request throws. Per-item
        /// results inside the returned list are passed back without inspection and are never
        /// retried here.
        /// </summary>
        public IList<ItemInfoResponse> CreateItems(List<Item> items, FolderId folderId, int retryCount = 0)

        {
            try
            {
                return this.Service.CreateItem(items, folderId);
            }
            catch (Exception ex)
            {
                return this.ReTry(() => this.CreateItems(items, folderId, retryCount + 1), ex, retryCount);
            }
        }

        #endregion

        #region "Update"

        public FolderId UpdateFolder(FolderChange folderChange, int retryCount = 0)

        {
            try
            {
                return this.Service.UpdateFolder(folderChange);
            }
            catch (Exception ex)
            {
                return this.ReTry(() => this.UpdateFolder(folderChange, retryCount + 1), ex, retryCount);
            }
        }

        /// <summary>
        /// Server-side changes are overwritten on conflict and no meeting updates are sent, so the
        /// change supplied by the caller always wins.
        /// </summary>
        public ItemId UpdateItem(ItemChange itemChange, int retryCount = 0)
        {
            try
            {
                return this.Service.UpdateItem(itemChange, ConflictResolution.AlwaysOverwrite, SendMeetingOption.SendToNone);
            }
            catch (Exception ex)
            {
                return this.ReTry(() => this.UpdateItem(itemChange, retryCount + 1), ex, retryCount);
            }
        }
        #endregion

        #region "Get"

        /// <summary>
        /// As with GetFolder&lt;T&gt;, a wrong item type fails the cast inside the try and is
        /// retried like any unclassified error before being rethrown.
        /// </summary>
        public T GetItem<T>(ItemId itemId, int retryCount = 0) where T : Item
        {
            try
            {
                return (T)this.Service.GetItem(itemId);
            }
            catch (Exception ex)
            {
                return this.ReTry(() => this.GetItem<T>(itemId, retryCount + 1), ex, retryCount);
            }
        }

        public T GetItem<T>(ItemId itemId, List<PropertyPath> properties, int retryCount = 0) where T : Item
        {
            try
            {
                return (T)this.Service.GetItem(itemId, properties);
            }
            catch (Exception ex)
            {
                return this.ReTry(() => this.GetItem<T>(itemId, properties, retryCount + 1), ex, retryCount);
            }
        }

        /// <summary>
        /// Contacts, tasks and appointments are fetched with the default property lists from
        /// PropertyPathCatalog. Meeting messages use the full property path sets of their types.
        /// </summary>
        public Contact GetContact(ItemId itemId, int retryCount = 0)
        {
            try
            {
                return this.Service.GetContact(itemId, PropertyPathCatalog.GetContactDefaultPaths());
            }
            catch (Exception ex)
            {
                return this.ReTry(() => this.GetContact(itemId, retryCount + 1), ex, retryCount);
            }
        }

        public Task GetTask(ItemId itemId, int retryCount = 0)

        {
            try
            {
                return this.Service.GetTask(itemId, PropertyPathCatalog.GetTaskDefaultPaths());
            }
            catch (Exception ex)
            {
                return this.ReTry(() => this.GetTask(itemId, retryCount + 1), ex, retryCount);
            }
        }

        public Appointment GetAppointment(ItemId itemId, int retryCount = 0)
        {
            try
            {
                return this.Service.GetAppointment(itemId, PropertyPathCatalog.GetAppointmentDefaultPaths());
            }
            catch (Exception ex)
            {
                return this.ReTry(() => this.GetAppointment(itemId, retryCount + 1), ex, retryCount);
            }
        }

        public MeetingRequest GetMeetingRequest(ItemId itemId, int retryCount = 0)
        {
            try
            {
                return this.Service.GetMeetingRequest(itemId, MeetingRequestPropertyPath.AllPropertyPaths);
            }
            catch (Exception ex)
            {
                return this.ReTry(() => this.GetMeetingRequest(itemId, retryCount + 1), ex, retryCount);
            }
        }

        public MeetingMessage GetMeetingResponse(ItemId itemId, int retryCount = 0)

        {
            try
            {
                return this.Service.GetMeetingResponse(itemId, MeetingResponsePropertyPath.AllPropertyPaths);
            }
            catch (Exception ex)
            {
                return this.ReTry(() => this.GetMeetingResponse(itemId, retryCount + 1), ex, retryCount);
            }
        }

        public MeetingMessage GetMeetingCancellation(ItemId itemId, int retryCount = 0)
        {
            try
            {
                return this.Service.GetMeetingCancellation(itemId, MeetingCancellationPropertyPath.AllPropertyPaths);
            }
            catch (Exception ex)
            {
                return this.ReTry(() => this.GetMeetingCancellation(itemId, retryCount + 1), ex, retryCount);
            }
        }

        /// <summary>
        /// Searches the Calendar folder without naming a mailbox, unlike the GetFolder overloads.
        /// It matches the global object id MAPI property exactly and requests only item ids. If
        /// several appointments match, the first returned wins, and no match yields null.
        /// </summary>
        public ItemId GetAppointmentByCleanGlobalObjectId(string cleanGlobalObjectId, int retryCount = 0)

        {
            try
            {
                FindItemResponse r = this.Service.FindItem(StandardFolder.Calendar, new List<PropertyPath> { ItemPropertyPath.ItemId }, new IsEqualTo(MapiPropertyCatalog.GlobalObjectId, cleanGlobalObjectId));

                if (r != null && r.Items != null && r.Items.Count > 0)
                {
                    return r.Items[0].ItemId;
                }

                return null;

            }
            catch (Exception ex)
            {
                return this.ReTry(() => this.GetAppointmentByCleanGlobalObjectId(cleanGlobalObjectId, retryCount + 1), ex, retryCount);
            }
        }

        public DistributionList GetDistributionList(ItemId itemId, int retryCount = 0)
        {
            try
            {
                return this.Service.GetDistributionList(itemId);
            }
            catch (Exception ex)
            {
                return this.ReTry(() => this.GetDistributionList(itemId, retryCount + 1), ex, retryCount);
            }
        }

        /// <summary>
        /// This call has no try block, so a failure reaches the caller at once without a retry. Ids
        /// come back in hex entry id format.
        /// </summary>
        public ConvertIdResponse ConvertId(SourceId sourceId)
        {
            return Service.ConvertId(sourceId, IdFormat.HexEntryId);
        }

        public Message GetMessage(ItemId itemId, int retryCount = 0)
        {
            try
            {
                return this.Service.GetMessage(itemId);
            }
            catch (Exception ex)
            {
                return this.ReTry(() => this.GetMessage(itemId, retryCount + 1), ex, retryCount);
            }
        }

        public Message GetMessage(ItemId itemId, List<PropertyPath> ppc, int retryCount = 0)

        {
            try
            {
                return this.Service.GetMessage(itemId, ppc);
            }
            catch (Exception ex)
            {
                return this.ReTry(() => this.GetMessage(itemId, ppc, retryCount + 1), ex, retryCount);
            }
        }

        public ExpandDistributionListResponse ExpandDistributionList(ItemId itemId, int retryCount = 0)

        {
            try
            {
                return this.Service.ExpandDistributionList(itemId);
            }
            catch (Exception ex)
            {
                return this.ReTry(() => this.ExpandDistributionList(itemId, retryCount + 1), ex, retryCount);
            }
        }

        /// <summary>
        /// The cache key joins the name, the scope's enum name and True or False. A name searched
        /// once with fullDetails true and once with false is therefore cached twice. A cache hit
        /// returns the same response object to every caller.
        /// </summary>
        public ResolveNamesResponse ResolveName(string name, ResolveNamesSearchScope scope, bool fullDetails, int retryCount = 0)

        {
            try
            {
                lock (lockObjectNames)
                {
                    string key = name + scope + fullDetails.ToString();
                    if (cachedNames.ContainsKey(key))
                    {
                        return cachedNames[key];
                    }

                    ResolveNamesResponse result = this.Service.ResolveNames(name, fullDetails, scope);
                    cachedNames[key] = result;
                    return result;
                }
            }
            catch (ServiceRequestException sex)
            {
                // A no-results answer is rethrown as the original ServiceRequestException, without
                // the ExchangeServerException wrapping that Retry would apply. Callers can read
                // its ResponseCode directly, and nothing is cached for it.
                if ("ErrorNameResolutionNoResults".Equals(sex.ResponseCode))
                {
                    throw;
                }

                return this.ReTry(() => this.ResolveName(name, scope, fullDetails, retryCount + 1), sex, retryCount);

            }
            catch (Exception ex)
            {
                return this.ReTry(() => this.ResolveName(name, scope, fullDetails, retryCount + 1), ex, retryCount);

            }
        }

        public Note GetNote(ItemId itemId, int retryCount = 0)
        {
            try
            {
                return this.Service.GetNote(itemId);
            }
            catch (Exception ex)
            {
                return this.ReTry(() => this.GetNote(itemId, retryCount + 1), ex, retryCount);
            }
        }
        #endregion

        #region "OOF"

        public OutOfOfficeResponse GetOutOfOffice(string email, int retryCount = 0)
        {
            try
            {
                return this.Service.GetOutOfOffice(email);
            }
            catch (Exception ex)
            {
                return this.ReTry(() => this.GetOutOfOffice(email, retryCount + 1), ex, retryCount);
            }
        }

        /// <summary>
        /// Clears the reply languages on the caller's own OutOfOffice object, so the change remains
        /// after the call. Each retry clears them again before resending.
        /// </summary>
        public void SetOutOfOffice(OutOfOffice outOfOffice, string email, int retryCount = 0)

        {
            try
            {
                // remove Language tags
                outOfOffice.ExternalReply.Language = null;
                outOfOffice.InternalReply.Language = null;

                this.Service.SetOutOfOffice(outOfOffice, email);
            }
            catch (Exception ex)
            {
                this.ReTry(() => this.SetOutOfOffice(outOfOffice, email, retryCount + 1), ex, retryCount);
            }
        }

        #endregion "OOF"

        #region "Delegates"

        /// <summary>
        /// The mailbox comes from the email argument, not from UserEmail, so any mailbox visible to
        /// the Service can be queried.
        /// </summary>
        public DelegateResponse GetDelegates(string email, int retryCount = 0)
        {
            try
            {
                return this.Service.GetDelegate(new Mailbox(email), true);
            }
            catch (Exception ex)
            {
                return this.ReTry(() => this.GetDelegates(email, retryCount + 1), ex, retryCount);
            }
        }

        /// <summary>
        /// Calls AddDelegate for the mailbox named by email, adding the given user to whatever
        /// delegates are already present.
        /// </summary>
        public void SetDelegate(DelegateUser item, string email, int retryCount = 0)

        {
            try
            {
                this.Service.AddDelegate(new Mailbox(email), item);
            }
            catch (Exception ex)
            {
                this.ReTry(() => this.SetDelegate(item, email, retryCount + 1), ex, retryCount);
            }
        }
        #endregion "Delegates"

        #region "UserConfiguration"

        /// <summary>
        /// Reads a configuration object with a fixed name from the root folder of the UserEmail
        /// mailbox, with all of its properties. Only the UserConfiguration part of the response is
        /// returned.
        /// </summary>
        public UserConfiguration GetUserConfiguration(int retryCount = 0)
        {
            try
            {
                return this.Service.GetUserConfiguration(new UserConfigurationName("WPPSFMigrationUpdate", new StandardFolderId(StandardFolder.Root, new Mailbox(this.UserEmail))), UserConfigurationProperty.All).UserConfiguration;
            }
            catch (Exception ex)
            {
                return this.ReTry(() => this.GetUserConfiguration(retryCount + 1), ex, retryCount);
            }
        }

        public void UpdateUserConfiguration(UserConfiguration config, int retryCount = 0)

        {
            try
            {
                this.Service.UpdateUserConfiguration(config);
            }
            catch (Exception ex)
            {
                this.ReTry(() => this.UpdateUserConfiguration(config, retryCount + 1), ex, retryCount);
            }
        }

        public void CreateUserConfiguration(UserConfiguration config, int retryCount = 0)

        {
            try
            {
                this.Service.CreateUserConfiguration(config);
            }
            catch (Exception ex)
            {
                this.ReTry(() => this.CreateUserConfiguration(config, retryCount + 1), ex, retryCount);
            }
        }
        #endregion

        #region "Retry"

        /// <summary>
        /// Either checkRetry throws, or the value of the recursive call is returned. The failed
        /// attempt itself never supplies a result.
        /// </summary>
        private T ReTry<T>(Func<T> func, Exception ex, int retryCount)
        {
            this.checkRetry(retryCount, ex);

            return func.Invoke();
        }

        /// <summary>
        /// Same sequence as the generic form for calls without a result. Once the limit is passed,
        /// the exception thrown by checkRetry ends the chain.
        /// </summary>
        private void ReTry(Action action, Exception ex, int retryCount)

        {
            this.checkRetry(retryCount, ex);

            action.Invoke();
        }

        /// <summary>
        /// Order matters. The limit is checked before Retry, so the failure that exceeds the limit
        /// throws at once without sleeping or changing identity.
        /// </summary>
        private void checkRetry(int retryCount, Exception ex)
        {
            MemoryUtils.FlushMemoryLow();
            if (retryCount > this.execRetryCount)
            {
                this.ThrowServerRequestException(ex);
            }

            this.Retry(retryCount, ex);

        }

        /// <summary>
        /// Returns normally when the caller should try again, possibly after a wait, and throws
        /// when it should not. Exceptions other than ServiceRequestException and the listed HTTP
        /// statuses are logged and retried at once without waiting.
        /// </summary>
        private void Retry(int retryCount, Exception exception)

        {
            if (!(exception is ServiceRequestException ex))
            {
                if (exception is System.Net.WebException webexp)
                {
                    logger.Debug("WebException: " + exception.Message);

                    // Response is null when no HTTP answer arrived, such as on a connection
                    // failure. Such cases fall through to the immediate retry below.
                    System.Net.HttpWebResponse rs = (System.Net.HttpWebResponse)webexp.Response;

                    if (rs != null)
                    {
                        // HTTP 507 Insufficient Storage is not retried, and the original
                        // WebException propagates to the caller.
                        if (rs.StatusCode == (HttpStatusCode)507)
                        {
                            throw exception;
                        }
                        else if (rs.StatusCode == (HttpStatusCode)429 || rs.StatusCode == HttpStatusCode.ServiceUnavailable)
                        {
                            // 429 and 503 wait with exponential backoff, raised to the server's
                            // Retry-After when that is longer.
                            ExchangeService.Sleep(retryCount, rs.StatusCode.ToString(), webexp.Message, this._maxWaitTime, ExchangeService.GetRetryAfter(rs));
                            return;
                        }
                    }
                }

                logger.Debug($"Random exception: {exception.Message} Retry execution: {retryCount}");
                return;
            }

            logger.Debug(string.Format("SreviceRequestException: {0} - {1} Retry execution: {2}", ex.ResponseCode, ex.Message, retryCount));

            // Codes not listed here, including ErrorSchemaValidation and ErrorAccessDenied, only
            // get the log line above and are retried immediately without waiting.
            switch (ex.ResponseCode)
            {
                // Server busy - Wait
                case "ErrorADUnavailable":
                case "ErrorMailboxStoreUnavailable":
                case "ErrorServerBusy":
                case ExchangeService.ErrorNoRespondingCASInDestinationSite:
                    ExchangeService.Sleep(retryCount, ex.ResponseCode, ex.Message, this._maxWaitTime, -1);
                    break;

                // Rediret required
                case ExchangeService.ErrorInvalidUserInfo:
                    // All cookies held by the wrapped Service are discarded before the wait, so
                    // the next attempt starts without them.
                    this.Service.CookieContainer = new CookieContainer();
                    ExchangeService.Sleep(retryCount, ex.ResponseCode, ex.Message, this._maxWaitTime, -1);

                    break;

                // Non-primary SMTP address - switch identity
                case ExchangeService.ErrorNonPrimarySmtpAddress:
                    // On success the impersonated identity of this Service changes for the retry
                    // and for every later call, and the retry runs without waiting.
                    if (this.HandlePrimarySmtpAddress(ex))
                    {
                        break;
                    }
                    this.ThrowServerRequestException(ex);

                    break;

                // not retryable - throw exception directly
                case ExchangeService.ErrorNameResolutionNoResults:
                case ExchangeService.ErrorFolderExists:
                case ExchangeService.ErrorFolderNotFound:
                case ExchangeService.ErrorNonExistentMailbox:
                    this.ThrowServerRequestException(ex);

                    break;
            }
        }

        /// <summary>
        /// A header of Retry-After: 30 gives 30000 milliseconds. A missing or empty header gives
        /// -1. A non-numeric value makes TryParse set the stamp to 0, which the Max in Sleep leaves
        /// without effect.
        /// </summary>
        public static long GetRetryAfter(System.Net.HttpWebResponse ws)
        {
            long retryStamp = -1;

            if (ws.Headers != null)
            {
                string retryAfter = ws.Headers.Get("Retry-After");

                if (!string.IsNullOrEmpty(retryAfter) && long.TryParse(retryAfter, out retryStamp))
                {
                    retryStamp *= 1000; // add millisec - base is seconds
                }
            }
            return retryStamp;
        }

        /// <summary>
        /// The backoff starts at 500 ms and doubles per retry: count 0 waits 500 ms and count 3
        /// waits 4000 ms. Count 8 would be 128000 ms and is capped at 120000 under the instance
        /// default. A suggested wait is applied after the cap, so Retry-After 300 on retry 1 waits
        /// 300000 ms, above the cap.
        /// </summary>
        public static void Sleep(int retryCount, string code, string message, long maxWaitTime = 10000, long suggestedRetry = -1)

        {
            // Calulate wait time (Im millis)
            long waitMS = Math.Min(maxWaitTime, (long)(500d * Math.Pow(2, retryCount)));

            if (suggestedRetry != -1)
                waitMS = Math.Max(waitMS, suggestedRetry);

            logger.Debug( string.Format("Sleep for [{0}] - [{1}] (Retry: {2}) seconds as per Retry header", code, message, retryCount, waitMS),
                new object[] { code, message, retryCount, waitMS });

            // A thread joining itself cannot finish, so this blocks for the whole timeout.
            // TimeSpan ticks are 100 ns, so milliseconds times 10000 gives the tick count.
            Thread.CurrentThread.Join(new TimeSpan(waitMS * 10000));
        }

        /// <summary>
        /// Returns true only after the identity has been switched. A false return makes Retry throw
        /// the original error.
        /// </summary>
        private bool HandlePrimarySmtpAddress(ServiceRequestException d)
        {
            try
            {
                // The address must be non-empty and pass StringUtil.IsValidEmail. Otherwise, or if
                // assigning the identity throws, the method logs a warning and returns false.
                if (!string.IsNullOrEmpty(d.PrimarySmtpAddress) && StringUtil.IsValidEmail(d.PrimarySmtpAddress))
                {
                    this.Service.ExchangeImpersonation = new Identity(d.PrimarySmtpAddress);
                    logger.Debug("Identity changed to: " + d.PrimarySmtpAddress);
                    return true;
                }
            }
            catch (Exception ex)
            {
                logger.Warn("Error " + ex.Message);
            }

            logger.Warn("Retry impossible");
            return false;
        }

        /// <summary>
        /// Exceptions other than ServiceRequestException are rethrown as they are. Otherwise the
        /// message gains a trailing period and the response code, so "Folder not found" with
        /// ErrorFolderNotFound becomes "Folder not found. ResponseId: ErrorFolderNotFound",
        /// wrapping the original exception.
        /// </summary>
        private void ThrowServerRequestException(Exception exception, string additionalMessageForAPIConsumer = null)
        {
            if (!(exception is ServiceRequestException))
            {
                throw exception;
            }

            ServiceRequestException sre = (ServiceRequestException)exception;

            string message = additionalMessageForAPIConsumer ?? sre.Message;
            if (message != null && !message.EndsWith("."))
            {
                message += ".";
            }

            throw new ExchangeServerException(
                $"{message} ResponseId: {sre.ResponseCode}",
                sre);
        }

        #endregion

    }
}
