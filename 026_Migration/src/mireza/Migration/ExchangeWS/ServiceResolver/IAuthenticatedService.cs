using System.Collections.Generic;
using System.Net;
using System.Text;
using Independentsoft.Exchange;
using mireza.Migration.Core;
using Task = Independentsoft.Exchange.Task;
using UserConfiguration = Independentsoft.Exchange.UserConfiguration;

namespace mireza.Migration.ExchangeWS.ServiceResolver
{
    /// <summary>
    /// The Exchange Web Services calls the migration makes, as AuthenticatedService offers them: the
    /// calls of the Independentsoft Service plus the mailbox impersonation it applies.
    /// </summary>
    public interface IAuthenticatedService
    {
        string ImpersonationEmail { get; }
        void ApplyImpersonation(string userId, string userEmail, UserType? userType = null);
        Message GetMessage(ItemId itemId, IList<PropertyPath> propertyPaths);
        int Timeout { get; set; }
        CookieContainer CookieContainer { get; set; }
        ICredentials Credentials { get; set; }
        bool PreAuthenticate { get; set; }
        Encoding RequestEncoding { get; set; }
        RequestServerVersion RequestServerVersion { get; set; }
        string Url { get; set; }
        Appointment GetAppointment(ItemId parentFolderId, IList<PropertyPath> propertyPaths);
        AttachmentId CreateAttachment(Attachment attachment, string parentItemId);
        IList<CreateAttachmentResponse> CreateAttachment(IList<Attachment> attachments, ItemId parentItemId);
        Attachment GetAttachment(string attachmentId, AttachmentShape attachmentShape);
        IList<Attachment> GetAttachments(IList<AttachmentInfo> attachmentInfos, AttachmentShape attachmentShape);
        Contact GetContact(ItemId parentFolderId, IList<PropertyPath> propertyPaths);
        Message GetMessage(ItemId parentFolderId, System.IO.Stream fileStream);
        Message GetMessage(ItemId parentFolderId, IList<PropertyPath> propertyPaths, System.IO.Stream fileStream);
        Item GetItem(ItemId parentFolderId);
        Note GetNote(ItemId parentFolderId);
        Task GetTask(ItemId parentFolderId, IList<PropertyPath> propertyPaths);
        DelegateResponse GetDelegate(Mailbox delegeeMailbox, bool includePermissions);
        DelegateUserResponse AddDelegate(Mailbox mailbox, DelegateUser delegateUser);
        DistributionList GetDistributionList(ItemId parentFolderId);
        ExpandDistributionListResponse ExpandDistributionList(ItemId parentFolderId);
        FolderId CreateFolder(Folder folder, FolderId parentFolderId);
        Folder GetFolder(FolderId folderId);
        Folder GetFolder(FolderId folderId, FolderShape folderShape);
        Folder GetFolder(FolderId folderId, IList<PropertyPath> propertyPaths);
        Folder GetFolder(StandardFolder standardFolder, FolderShape folderShape);
        FindFolderResponse FindFolder(FolderId parentFolderId);
        FindFolderResponse FindFolder(StandardFolder standardFolder);
        FindFolderResponse FindFolder(FolderId parentFolderId, PageView pageView, FolderQueryTraversal folderTraversal);
        FindFolderResponse FindFolder(FolderId parentFolderId, FolderShape folderShape, PageView pageView, FolderQueryTraversal folderTraversal);
        FindFolderResponse FindFolder(FolderId parentFolderId, FolderShape folderShape, Restriction restriction, PageView pageView, FolderQueryTraversal folderTraversal);
        FolderId UpdateFolder(FolderChange folderChange);
        ItemId CreateItem(Item item, FolderId parentFolderId);
        ItemId CreateItem(Item item, StandardFolder standardFolder);
        IList<ItemInfoResponse> CreateItem(IList<Item> itemCollection, FolderId parentFolderId);
        FindItemResponse FindItem(FolderId parentFolderId, IList<PropertyPath> propertyPaths);
        FindItemResponse FindItem(FolderId parentFolderId, ItemShape itemShape);
        FindItemResponse FindItem(FolderId parentFolderId, View view);
        FindItemResponse FindItem(StandardFolder standardFolder, IList<PropertyPath> propertyPaths);
        FindItemResponse FindItem(FolderId parentFolderId, ItemShape itemShape, View view);
        FindItemResponse FindItem(FolderId parentFolderId, Restriction restriction, View view);
        FindItemResponse FindItem(FolderId parentFolderId, IList<PropertyPath> propertyPaths, View view);
        FindItemResponse FindItem(StandardFolder standardFolder, IList<PropertyPath> propertyPaths, Restriction restriction);
        FindItemResponse FindItem(FolderId parentFolderId, IList<PropertyPath> propertyPaths, Restriction restriction);
        FindItemResponse FindItem(FolderId parentFolderId, IList<PropertyPath> propertyPaths, Restriction restriction, View view);
        IList<FindItemResponse> FindItem(IList<FolderId> parentFolderIdCollection, ItemShape itemShape, View view, ItemQueryTraversal traversal, QueryString queryString);
        ItemId UpdateItem(ItemChange itemChange, ConflictResolution conflictResolution, SendMeetingOption sendMeetingOption);
        Response DeleteItem(ItemId itemId);
        Response DeleteItem(ItemId itemId, DeleteType deleteType, SendMeetingInvitations sendMeetingInvitations);
        OutOfOfficeResponse GetOutOfOffice(string mailboxSmtpAddress);
        Response SetOutOfOffice(OutOfOffice outOfOffice, string mailboxSmtpAddress);
        GetUserConfigurationResponse GetUserConfiguration(UserConfigurationName userConfigurationName);
        GetUserConfigurationResponse GetUserConfiguration(UserConfigurationName userConfigurationName, UserConfigurationProperty userConfigurationProperty);
        Response CreateUserConfiguration(UserConfiguration userConfiguration);
        Response UpdateUserConfiguration(UserConfiguration userConfiguration);
        GetServerTimeZonesResponse GetServerTimeZones(string timeZoneId);
        ResolveNamesResponse ResolveNames(string name, bool returnFullContactResponse, View view);
        ResolveNamesResponse ResolveNames(string name, bool returnFullContactResponse, ResolveNamesSearchScope resolveNamesSearchScope);
        ItemInfoResponse Send(Message message);
        ItemInfoResponse Send(Message message, MessageDisposition messageDisposition);
        GetRoomListsResponse GetRoomLists();
        GetRoomsResponse GetRooms(Mailbox roomList);
        GetRulesResponse GetRules();
        RuleOperationResponse CreateRule(Rule rule);
    }
}
