using Independentsoft.Exchange;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Folder = Independentsoft.Exchange.Folder;
using UserConfiguration = Independentsoft.Exchange.UserConfiguration;

namespace mireza.Migration.ExchangeWS
{
    /// <summary>Which properties a get returns; Standard is the item's own set.</summary>
    public enum PropertySet
    {
        Standard
    }

    /// <summary>The shape a get returns; Default is the item's own set.</summary>
    public enum DefaultShape
    {
        Default
    }

    /// <summary>How an update treats a change made on the server since the item was read.</summary>
    public enum ConflictResolveMode
    {
        NeverOverwrite
    }

    /// <summary>
    /// The item, attachment, search and mailbox-setting calls of ExchangeService. Each call is
    /// counted and, on failure, retried through RetryOrThrow like the folder calls beside it.
    /// </summary>
    public partial class ExchangeService
    {
        /// <summary>The namespace of EWS response messages, for reading raw responses.</summary>
        public static readonly XAttribute MessageNameSpace = new XAttribute(XNamespace.Xmlns + "m", "http://schemas.microsoft.com/exchange/services/2006/messages");

        /// <summary>Name of the configuration object in the mailbox root that the migration reads and writes.</summary>
        private const string MigrationConfigurationName = "WPPSFMigrationUpdate";

        private static readonly Dictionary<string, ResolveNamesResponse> _cachedNames = new Dictionary<string, ResolveNamesResponse>();

        public Folder GetFolder(StandardFolderId standardFolder, int retryCount, FolderShape folderShape = null)
        {
            try
            {
                IncrementCount(null, "GetFolder");
                return folderShape == null ? Service.GetFolder(standardFolder) : Service.GetFolder(standardFolder, folderShape);
            }
            catch (Exception ex)
            {
                return RetryOrThrow(() => GetFolder(standardFolder, retryCount + 1, folderShape), ex, retryCount);
            }
        }

        public Folder GetFolder(FolderId folderId, int retryCount = 0)
        {
            try
            {
                IncrementCount(null, "GetFolder");
                return Service.GetFolder(folderId);
            }
            catch (Exception ex)
            {
                return RetryOrThrow(() => GetFolder(folderId, retryCount + 1), ex, retryCount);
            }
        }

        public Folder GetFolder(FolderId folderId, FolderShape folderShape, int retryCount = 0)
        {
            try
            {
                IncrementCount(null, "GetFolder");
                return Service.GetFolder(folderId, folderShape);
            }
            catch (Exception ex)
            {
                return RetryOrThrow(() => GetFolder(folderId, folderShape, retryCount + 1), ex, retryCount);
            }
        }

        public T GetFolder<T>(FolderId folderId, int retryCount = 0) where T : Folder
        {
            return GetFolder(folderId, retryCount) as T;
        }

        /// <summary>The folder with its default property set (the only shape there is).</summary>
        public T GetFolder<T>(FolderId folderId, DefaultShape shape, int retryCount = 0) where T : Folder
        {
            return GetFolder<T>(folderId, retryCount);
        }

        public T GetFolder<T>(FolderId folderId, List<PropertyPath> propertyPaths, int retryCount = 0) where T : Folder
        {
            try
            {
                IncrementCount(null, "GetFolder");
                return Service.GetFolder(folderId, propertyPaths) as T;
            }
            catch (Exception ex)
            {
                return RetryOrThrow(() => GetFolder<T>(folderId, propertyPaths, retryCount + 1), ex, retryCount);
            }
        }

        public void DeleteItem(ItemId itemId)
        {
            DeleteItem(itemId, 0);
        }

        public FindFolderResponse FindFolder(FolderId folderId, FolderShape shape, PageView view, FolderQueryTraversal traversal = FolderQueryTraversal.Shallow, int retryCount = 0)
        {
            try
            {
                IncrementCount(null, "FindFolder");
                return Service.FindFolder(folderId, shape, view, traversal);
            }
            catch (Exception ex)
            {
                return RetryOrThrow(() => FindFolder(folderId, shape, view, traversal, retryCount + 1), ex, retryCount);
            }
        }

        public FindFolderResponse FindFolder(FolderId folderId, FolderShape shape, PageView view, Restriction restriction, int retryCount = 0)
        {
            try
            {
                IncrementCount(null, "FindFolder");
                return Service.FindFolder(folderId, shape, restriction, view, FolderQueryTraversal.Shallow);
            }
            catch (Exception ex)
            {
                return RetryOrThrow(() => FindFolder(folderId, shape, view, restriction, retryCount + 1), ex, retryCount);
            }
        }

        public FindItemResponse FindItem(FolderId folderId, IList<PropertyPath> propertyPaths, View view, int retryCount = 0)
        {
            try
            {
                IncrementCount(null, "FindItem");
                return Service.FindItem(folderId, propertyPaths, view);
            }
            catch (Exception ex)
            {
                return RetryOrThrow(() => FindItem(folderId, propertyPaths, view, retryCount + 1), ex, retryCount);
            }
        }

        public FindItemResponse FindItem(FolderId folderId, Restriction restriction, View view, int retryCount = 0)
        {
            try
            {
                IncrementCount(null, "FindItem");
                return Service.FindItem(folderId, restriction, view);
            }
            catch (Exception ex)
            {
                return RetryOrThrow(() => FindItem(folderId, restriction, view, retryCount + 1), ex, retryCount);
            }
        }

        public FindItemResponse FindItem(FolderId folderId, IList<PropertyPath> propertyPaths, Restriction restriction, View view, int retryCount = 0)
        {
            try
            {
                IncrementCount(null, "FindItem");
                return Service.FindItem(folderId, propertyPaths, restriction, view);
            }
            catch (Exception ex)
            {
                return RetryOrThrow(() => FindItem(folderId, propertyPaths, restriction, view, retryCount + 1), ex, retryCount);
            }
        }

        /// <summary>
        /// Searches the folder with a query string (AQS), one response per folder searched.
        /// </summary>
        public IList<FindItemResponse> FindItem(FolderId folderId, IList<PropertyPath> propertyPaths, View view, string query, int retryCount = 0)
        {
            try
            {
                IncrementCount(null, "FindItem");
                return Service.FindItem(new List<FolderId> { folderId }, new ItemShape(propertyPaths), view, ItemQueryTraversal.Shallow, new QueryString(query));
            }
            catch (Exception ex)
            {
                return RetryOrThrow(() => FindItem(folderId, propertyPaths, view, query, retryCount + 1), ex, retryCount);
            }
        }

        public ItemId CreateItem(Item item, FolderId folderId, int retryCount = 0)
        {
            try
            {
                IncrementItemCount(item, "CreateItem");
                return Service.CreateItem(item, folderId);
            }
            catch (Exception ex)
            {
                return RetryOrThrow(() => CreateItem(item, folderId, retryCount + 1), ex, retryCount);
            }
        }

        public IList<ItemInfoResponse> CreateItems(List<Item> items, FolderId folderId, int retryCount = 0)
        {
            try
            {
                IncrementCount(null, "CreateItems");
                return Service.CreateItem(items, folderId);
            }
            catch (Exception ex)
            {
                return RetryOrThrow(() => CreateItems(items, folderId, retryCount + 1), ex, retryCount);
            }
        }

        public ItemId UpdateItem(ItemChange itemChange, int retryCount = 0)
        {
            return UpdateItem(itemChange, ConflictResolution.AutoResolve, retryCount);
        }

        public ItemId UpdateItem(ItemChange itemChange, ConflictResolveMode mode, int retryCount = 0)
        {
            return UpdateItem(itemChange, ConflictResolution.NeverOverwrite, retryCount);
        }

        private ItemId UpdateItem(ItemChange itemChange, ConflictResolution resolution, int retryCount)
        {
            try
            {
                IncrementCount(null, "UpdateItem");
                return Service.UpdateItem(itemChange, resolution, SendMeetingOption.SendToNone);
            }
            catch (Exception ex)
            {
                return RetryOrThrow(() => UpdateItem(itemChange, resolution, retryCount + 1), ex, retryCount);
            }
        }

        public FolderId UpdateFolder(FolderChange folderChange, int retryCount = 0)
        {
            try
            {
                IncrementCount(null, "UpdateFolder");
                return Service.UpdateFolder(folderChange);
            }
            catch (Exception ex)
            {
                return RetryOrThrow(() => UpdateFolder(folderChange, retryCount + 1), ex, retryCount);
            }
        }

        public AttachmentId CreateAttachment(Attachment attachment, string itemId, int retryCount = 0)
        {
            try
            {
                IncrementCount(null, "CreateAttachment");
                return Service.CreateAttachment(attachment, itemId);
            }
            catch (Exception ex)
            {
                return RetryOrThrow(() => CreateAttachment(attachment, itemId, retryCount + 1), ex, retryCount);
            }
        }

        public IList<CreateAttachmentResponse> CreateAttachment(IList<Attachment> attachments, ItemId itemId, int retryCount = 0)
        {
            try
            {
                IncrementCount(null, "CreateAttachment");
                return Service.CreateAttachment(attachments, itemId);
            }
            catch (Exception ex)
            {
                return RetryOrThrow(() => CreateAttachment(attachments, itemId, retryCount + 1), ex, retryCount);
            }
        }

        public IList<Attachment> GetAttachments(IList<AttachmentInfo> attachments, int retryCount = 0)
        {
            try
            {
                IncrementCount(null, "GetAttachments");
                return Service.GetAttachments(attachments, AttachmentShape.AllProperties);
            }
            catch (Exception ex)
            {
                return RetryOrThrow(() => GetAttachments(attachments, retryCount + 1), ex, retryCount);
            }
        }

        public Item GetItem(ItemId itemId, int retryCount = 0)
        {
            try
            {
                IncrementCount(null, "GetItem");
                return Service.GetItem(itemId);
            }
            catch (Exception ex)
            {
                return RetryOrThrow(() => GetItem(itemId, retryCount + 1), ex, retryCount);
            }
        }

        public Message GetMessage(ItemId itemId, int retryCount = 0)
        {
            return GetMessage(itemId, null, null, retryCount);
        }

        /// <summary>
        /// With a stream, the message's MIME content is written to it as well.
        /// </summary>
        public Message GetMessage(ItemId itemId, List<PropertyPath> propertyPaths, Stream mimeStream, int retryCount = 0)
        {
            try
            {
                IncrementCount(null, "GetMessage");
                if (mimeStream != null)
                {
                    return Service.GetMessage(itemId, propertyPaths, mimeStream);
                }
                return propertyPaths == null ? (Message)Service.GetItem(itemId) : Service.GetMessage(itemId, propertyPaths);
            }
            catch (Exception ex)
            {
                if (mimeStream != null && mimeStream.CanSeek)
                {
                    mimeStream.SetLength(0);
                }
                return RetryOrThrow(() => GetMessage(itemId, propertyPaths, mimeStream, retryCount + 1), ex, retryCount);
            }
        }

        public Contact GetContact(ItemId itemId, int retryCount = 0)
        {
            try
            {
                IncrementCount(null, "GetContact");
                return Service.GetContact(itemId, PropertyPathSets.GetContactProperties());
            }
            catch (Exception ex)
            {
                return RetryOrThrow(() => GetContact(itemId, retryCount + 1), ex, retryCount);
            }
        }

        public Contact GetContact(ItemId itemId, PropertySet propertySet, int retryCount = 0)
        {
            return GetContact(itemId, retryCount);
        }

        public Appointment GetAppointment(ItemId itemId, int retryCount = 0)
        {
            try
            {
                IncrementCount(null, "GetAppointment");
                return Service.GetAppointment(itemId, null);
            }
            catch (Exception ex)
            {
                return RetryOrThrow(() => GetAppointment(itemId, retryCount + 1), ex, retryCount);
            }
        }

        public Appointment GetAppointment(ItemId itemId, DefaultShape shape, int retryCount = 0)
        {
            return GetAppointment(itemId, retryCount);
        }

        /// <summary>
        /// Searches only the owner's default Calendar and returns the first match, or null.
        /// </summary>
        public ItemId GetAppointmentByCleanGlobalObjectId(string cleanGlobalObjectId, DefaultShape shape, int retryCount = 0)
        {
            try
            {
                IncrementCount(null, "FindItem");
                FindItemResponse response = Service.FindItem(new StandardFolderId(StandardFolder.Calendar, new Mailbox(UserEmail)),
                    new List<PropertyPath> { ItemPropertyPath.ItemId },
                    new IsEqualTo(MapiPropertyDefinitions.PropertyId35, cleanGlobalObjectId));
                return response?.Items?.FirstOrDefault()?.ItemId;
            }
            catch (Exception ex)
            {
                return RetryOrThrow(() => GetAppointmentByCleanGlobalObjectId(cleanGlobalObjectId, shape, retryCount + 1), ex, retryCount);
            }
        }

        public DistributionList GetDistributionList(ItemId itemId, int retryCount = 0)
        {
            try
            {
                IncrementCount(null, "GetDistributionList");
                return Service.GetDistributionList(itemId);
            }
            catch (Exception ex)
            {
                return RetryOrThrow(() => GetDistributionList(itemId, retryCount + 1), ex, retryCount);
            }
        }

        public DistributionList GetDistributionList(ItemId itemId, PropertySet propertySet, int retryCount = 0)
        {
            return GetDistributionList(itemId, retryCount);
        }

        public ExpandDistributionListResponse ExpandDistributionList(ItemId itemId, PropertySet propertySet, int retryCount = 0)
        {
            try
            {
                IncrementCount(null, "ExpandDistributionList");
                return Service.ExpandDistributionList(itemId);
            }
            catch (Exception ex)
            {
                return RetryOrThrow(() => ExpandDistributionList(itemId, propertySet, retryCount + 1), ex, retryCount);
            }
        }

        public Note GetNote(ItemId itemId, PropertySet propertySet, int retryCount = 0)
        {
            try
            {
                IncrementCount(null, "GetNote");
                return Service.GetNote(itemId);
            }
            catch (Exception ex)
            {
                return RetryOrThrow(() => GetNote(itemId, propertySet, retryCount + 1), ex, retryCount);
            }
        }

        /// <summary>
        /// Results are cached process-wide by name, scope and detail flag. A name that resolves to
        /// nothing is thrown at once (ErrorNameResolutionNoResults), without retries.
        /// </summary>
        public ResolveNamesResponse ResolveName(string name, ResolveNamesSearchScope scope, bool fullDetails, int retryCount = 0)
        {
            try
            {
                lock (_resolveLock)
                {
                    string key = name + scope + fullDetails;
                    if (_cachedNames.TryGetValue(key, out var cached))
                    {
                        return cached;
                    }
                    IncrementCount(null, "ResolveNames");
                    ResolveNamesResponse result = Service.ResolveNames(name, fullDetails, scope);
                    _cachedNames[key] = result;
                    return result;
                }
            }
            catch (ServiceRequestException sre) when (ErrorNameResolutionNoResults.Equals(sre.ResponseCode))
            {
                throw;
            }
            catch (Exception ex)
            {
                return RetryOrThrow(() => ResolveName(name, scope, fullDetails, retryCount + 1), ex, retryCount);
            }
        }

        public ResolveNamesResponse ResolveName(string name, ResolveNamesSearchScope scope, bool fullDetails, PropertySet propertySet, int retryCount = 0)
        {
            return ResolveName(name, scope, fullDetails, retryCount);
        }

        /// <summary>
        /// The directory's mailboxes: the resolutions of "SMTP:", which matches every address.
        /// </summary>
        public List<Resolution> GetMailboxeResolutions()
        {
            try
            {
                return ResolveName("SMTP:", ResolveNamesSearchScope.ActiveDirectory, false).Resolutions.ToList();
            }
            catch (ServiceRequestException sre) when (ErrorNameResolutionNoResults.Equals(sre.ResponseCode))
            {
                return new List<Resolution>();
            }
        }

        /// <summary>
        /// The rooms of every room list in the directory.
        /// </summary>
        public List<Mailbox> GetRooms(int retryCount = 0)
        {
            try
            {
                IncrementCount(null, "GetRoomLists");
                var rooms = new List<Mailbox>();
                foreach (Mailbox roomList in Service.GetRoomLists().RoomLists)
                {
                    IncrementCount(null, "GetRooms");
                    rooms.AddRange(Service.GetRooms(roomList).Rooms);
                }
                return rooms;
            }
            catch (Exception ex)
            {
                return RetryOrThrow(() => GetRooms(retryCount + 1), ex, retryCount);
            }
        }

        public IList<Rule> GetRules(int retryCount = 0)
        {
            try
            {
                IncrementCount(null, "GetRules");
                return Service.GetRules().Rules;
            }
            catch (Exception ex)
            {
                return RetryOrThrow(() => GetRules(retryCount + 1), ex, retryCount);
            }
        }

        public OutOfOfficeResponse GetOutOfOffice(string email, int retryCount = 0)
        {
            try
            {
                IncrementCount(null, "GetOutOfOffice");
                return Service.GetOutOfOffice(email);
            }
            catch (Exception ex)
            {
                return RetryOrThrow(() => GetOutOfOffice(email, retryCount + 1), ex, retryCount);
            }
        }

        public DelegateResponse GetDelegates(string email, int retryCount = 0)
        {
            try
            {
                IncrementCount(null, "GetDelegate");
                return Service.GetDelegate(new Mailbox(email), true);
            }
            catch (Exception ex)
            {
                return RetryOrThrow(() => GetDelegates(email, retryCount + 1), ex, retryCount);
            }
        }

        /// <summary>
        /// Reads the migration's configuration object from the mailbox root of UserEmail; null
        /// when the mailbox has none yet.
        /// </summary>
        public UserConfiguration GetUserConfiguration(int retryCount = 0)
        {
            try
            {
                IncrementCount(null, "GetUserConfiguration");
                return Service.GetUserConfiguration(new UserConfigurationName(MigrationConfigurationName, new StandardFolderId(StandardFolder.Root, new Mailbox(UserEmail))), UserConfigurationProperty.All).UserConfiguration;
            }
            catch (ServiceRequestException sre) when ("ErrorItemNotFound".Equals(sre.ResponseCode))
            {
                return null;
            }
            catch (Exception ex)
            {
                return RetryOrThrow(() => GetUserConfiguration(retryCount + 1), ex, retryCount);
            }
        }
    }
}
