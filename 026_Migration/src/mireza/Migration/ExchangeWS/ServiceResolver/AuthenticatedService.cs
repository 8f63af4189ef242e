/*
 * Extends the Independentsoft Service class so that Exchange Web Services calls can carry
 * impersonation and, when modern authentication is configured, an OAuth bearer token on every
 * request. Each constructor builds or receives an AuthenticatedServiceConfiguration, records the
 * current Url in it as ExchangeUri, and resolves a token manager from the migration configuration.
 * ApplyImpersonation must be called before the operations it should affect; the impersonated
 * identity and the anchor mailbox header then stay on the instance until the next call changes
 * them. OnBeforeExecuteWebRequest updates the shared configuration with the current Url and
 * fetches a token before each web request. The IAuthenticatedService members at the end only
 * forward to the base class.
 */
using mireza.Migration.Core;
using mireza.Migration.Core.OAuth.Microsoft;
using Independentsoft.Exchange;
using NLog;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using static mireza.Migration.ExchangeWS.ExchangeStrings;
using UserConfiguration = Independentsoft.Exchange.UserConfiguration;
using Task = Independentsoft.Exchange.Task;

namespace mireza.Migration.ExchangeWS.ServiceResolver
{
    /// <summary>
    /// Represents the Independentsoft ExchangeWS Web service. The Service class provides fundamental methods for communicating with Exchange Server Autodiscover and Exchange Web Services just like the Service.asmx. 
    /// </summary>
    public class AuthenticatedService : Service, IAuthenticatedService
    {
        /// <summary>
        /// Static and named, so all instances write trace output to the same logger.
        /// </summary>
        private static readonly Logger logger = LogManager.GetLogger("AuthenticatedService");
        /// <summary>
        /// The reference is readonly, but the object it points to is changed on every modern-auth
        /// request, because ExchangeUri is overwritten there.
        /// </summary>
        private readonly AuthenticatedServiceConfiguration authenticationConfiguration;
        /// <summary>
        /// Resolved once per instance from the configuration and then used for every request this
        /// instance sends.
        /// </summary>
        private readonly IMicrosoftTokenManager microsoftTokenManager;

        /// <summary>
        /// Unlike the other constructors, this one does not check configuration for null itself;
        /// ExchangeUri takes whatever Url the base constructor leaves in place.
        /// </summary>
        public AuthenticatedService(Configuration configuration, bool isExport) : base()
        {
            // ExchangeUri recorded here is only a starting value; under modern auth it is replaced
            // with the live Url before each request.
            authenticationConfiguration = new AuthenticatedServiceConfiguration(configuration, isExport) { ExchangeUri = new Uri(Url) };
            microsoftTokenManager = MicrosoftTokenManagerResolver.ResolveMicrosoftTokenManager(configuration);
        }

        /// <summary>
        /// base(url) runs before this body, so the Uri built below reflects the url argument.
        /// </summary>
        public AuthenticatedService(string url, Configuration configuration, bool isExport) : base(url)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }
            authenticationConfiguration = new AuthenticatedServiceConfiguration(configuration, isExport) { ExchangeUri = new Uri(Url) };
            microsoftTokenManager = MicrosoftTokenManagerResolver.ResolveMicrosoftTokenManager(configuration);

        }

        /// <summary>
        /// The credentials go to the base class; under modern auth the request hook below still
        /// adds a bearer header and turns pre-authentication off for each request.
        /// </summary>
        public AuthenticatedService(string url, ICredentials credentials, Configuration configuration, bool isExport) : base(url, credentials)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }
            authenticationConfiguration = new AuthenticatedServiceConfiguration(configuration, isExport) { ExchangeUri = new Uri(Url) };
            microsoftTokenManager = MicrosoftTokenManagerResolver.ResolveMicrosoftTokenManager(configuration);
        }

        /// <summary>
        /// The caller supplies the authentication settings ready-made, so no isExport flag is
        /// needed and ExchangeUri is not set here; it keeps the caller's value until a modern-auth
        /// request overwrites it.
        /// </summary>
        public AuthenticatedService(Configuration configuration, string url, ICredentials credentials, AuthenticatedServiceConfiguration authenticationConfiguration) : base(url, credentials)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }
            // Validated after configuration, so a null configuration is reported first when both
            // are null.
            this.authenticationConfiguration = authenticationConfiguration ?? throw new ArgumentNullException("authenticationConfiguration");
            microsoftTokenManager = MicrosoftTokenManagerResolver.ResolveMicrosoftTokenManager(configuration);
        }

        #region IAuthenticatedService

        /// <summary>
        /// Returns null when no impersonation has been applied yet, because the base property is
        /// read with a null-conditional.
        /// </summary>
        public string ImpersonationEmail
        {
            get
            {
                var impersonation = base.ExchangeImpersonation;
                return impersonation?.PrimarySmtpAddress;
            }
        }

        /// <summary>
        /// Picks whose mailbox the following requests act as. Example: modern auth off with
        /// userType ADMINDELEGATED returns at once and leaves any earlier identity in place; modern
        /// auth on with ADMINDELEGATED impersonates AdminEmail; any other or null userType
        /// impersonates userEmail.
        /// </summary>
        public void ApplyImpersonation(string userId, string userEmail, UserType? userType = null)
        {
            var useModernOauth = authenticationConfiguration.UseModernAuthentication;
            // A null userType counts as not delegated, so ordinary users always take the userEmail
            // path.
            var shouldBeDelegatedAdmin = userType.HasValue && (userType.Value == UserType.ADMINDELEGATED || userType.Value == UserType.ADMINDELEGATEDMBX);

            if (!useModernOauth && shouldBeDelegatedAdmin)
            {
                // Returning here changes nothing, so an impersonation or anchor header from an
                // earlier call still applies to later requests.
                return;
            }

            var impersonationEmail = useModernOauth && shouldBeDelegatedAdmin ? authenticationConfiguration.AdminEmail : userEmail;
            logger.Trace("Migrating item as user: {0}", impersonationEmail);
            // Replaces any previous identity; impersonation is instance state, not per call.
            base.ExchangeImpersonation = new Identity(impersonationEmail);

            // When enabled, the anchor mailbox header is set to the same address as the
            // impersonated identity.
            if (authenticationConfiguration.AnchorMailbox)
            {
                // The key is checked first so an existing value is replaced rather than added a
                // second time when users are switched on the same instance.
                if (Headers.ContainsKey(Prefer.XAnchorMailbox))
                {
                    //override header
                    Headers[Prefer.XAnchorMailbox] = impersonationEmail;
                }
                else
                {
                    Headers.Add(Prefer.XAnchorMailbox, impersonationEmail);
                }
            }
        }

        /// <summary>
        /// Gets the Exchange WebServices uri and oAuth Token to be used for authentication.
        /// This was needed to ensure a dynamic Exchange WebServices uri is used in the authentication process.
        /// </summary>
        /// <param name="request">Authentication Http Request to Exchange WebServices.</param>
        protected override void OnBeforeExecuteWebRequest(HttpWebRequest request)
        {
            // Without modern auth nothing changes here and the request uses the base class's own
            // credential handling.
            if (authenticationConfiguration.UseModernAuthentication)
            {
                // Url can be reassigned through IAuthenticatedService.Url after construction, so
                // it is read again here and the token is requested for the endpoint actually being
                // called.
                authenticationConfiguration.ExchangeUri = new Uri(Url);
                // Called for every web request; any caching or refresh of tokens happens inside
                // the token manager.
                var oAuthToken = microsoftTokenManager.GetExchangeWebServicesAccessToken(authenticationConfiguration);
                // Assigning through the indexer replaces any Authorization header already on the
                // request.
                request.Headers[HttpRequestHeader.Authorization] = "Bearer " + oAuthToken;
                // Turned off so the request does not also send the base credentials pre-emptively
                // alongside the bearer token.
                request.PreAuthenticate = false;
                // With no cookie container, this request neither sends nor stores cookies, so only
                // the bearer header carries the identity.
                request.CookieContainer = null;
            }
        }
        #endregion

        #region redirect
        /// <summary>
        /// These explicit interface members are reachable only through an IAuthenticatedService
        /// reference and forward to the base class unchanged, so callers can use the interface
        /// while the impersonation and request hook above still apply.
        /// </summary>
        int IAuthenticatedService.Timeout { get => base.Timeout; set => base.Timeout = value; }
        CookieContainer IAuthenticatedService.CookieContainer { get => base.CookieContainer; set => base.CookieContainer = value; }
        ICredentials IAuthenticatedService.Credentials { get => base.Credentials; set => base.Credentials = value; }
        bool IAuthenticatedService.PreAuthenticate { get => base.PreAuthenticate; set => base.PreAuthenticate = value; }
        Encoding IAuthenticatedService.RequestEncoding { get => base.RequestEncoding; set => base.RequestEncoding = value; }
        RequestServerVersion IAuthenticatedService.RequestServerVersion { get => base.RequestServerVersion; set => base.RequestServerVersion = value; }
        /// <summary>
        /// Changing Url here redirects later calls; under modern auth the next request also
        /// requests its token for the new address.
        /// </summary>
        string IAuthenticatedService.Url { get => base.Url; set => base.Url = value; }
        /// <summary>
        /// Despite the parameter name, an item id is expected; it is passed straight to the base
        /// lookup.
        /// </summary>
        Appointment IAuthenticatedService.GetAppointment(ItemId parentFolderId, IList<PropertyPath> propertyPaths) { return base.GetAppointment(parentFolderId, propertyPaths); }
        AttachmentId IAuthenticatedService.CreateAttachment(Attachment attachment, string parentItemId) { return base.CreateAttachment(attachment, parentItemId); }
        /// <summary>
        /// This overload takes a list and returns one response per attachment, unlike the
        /// single-attachment form above, which takes the parent id as a string.
        /// </summary>
        IList<CreateAttachmentResponse> IAuthenticatedService.CreateAttachment(IList<Attachment> attachments, ItemId parentItemId) { return base.CreateAttachment(attachments, parentItemId); }
        Attachment IAuthenticatedService.GetAttachment(string attachmentId, AttachmentShape attachmentShape) { return base.GetAttachment(attachmentId, attachmentShape); }
        IList<Attachment> IAuthenticatedService.GetAttachments(IList<AttachmentInfo> attachmentInfos, AttachmentShape attachmentShape) { return base.GetAttachments(attachmentInfos, attachmentShape); }
        Contact IAuthenticatedService.GetContact(ItemId parentFolderId, IList<PropertyPath> propertyPaths) { return base.GetContact(parentFolderId, propertyPaths); }
        Message IAuthenticatedService.GetMessage(ItemId parentFolderId, System.IO.Stream fileStream) { return base.GetMessage(parentFolderId, fileStream); }
        Message IAuthenticatedService.GetMessage(ItemId parentFolderId, IList<PropertyPath> propertyPaths, System.IO.Stream fileStream) { return base.GetMessage(parentFolderId, propertyPaths, fileStream); }
        Item IAuthenticatedService.GetItem(ItemId parentFolderId) { return base.GetItem(parentFolderId); }
        Note IAuthenticatedService.GetNote(ItemId parentFolderId) { return base.GetNote(parentFolderId); }
        Task IAuthenticatedService.GetTask(ItemId parentFolderId, IList<PropertyPath> propertyPaths) { return base.GetTask(parentFolderId, propertyPaths); }
        /// <summary>
        /// Delegate calls act on the given mailbox argument, which is separate from the identity
        /// set through ApplyImpersonation.
        /// </summary>
        DelegateResponse IAuthenticatedService.GetDelegate(Mailbox delegeeMailbox, bool includePermissions) { return base.GetDelegate(delegeeMailbox, includePermissions); }
        DelegateUserResponse IAuthenticatedService.AddDelegate(Mailbox mailbox, DelegateUser delegateUser) { return base.AddDelegate(mailbox, delegateUser); }
        DistributionList IAuthenticatedService.GetDistributionList(ItemId parentFolderId) { return base.GetDistributionList(parentFolderId); }
        ExpandDistributionListResponse IAuthenticatedService.ExpandDistributionList(ItemId parentFolderId) { return base.ExpandDistributionList(parentFolderId); }
        /// <summary>
        /// Folder operations start here; the overloads differ only in which shape, restriction,
        /// paging and traversal arguments they pass to the base.
        /// </summary>
        FolderId IAuthenticatedService.CreateFolder(Folder folder, FolderId parentFolderId) { return base.CreateFolder(folder, parentFolderId); }
        Folder IAuthenticatedService.GetFolder(FolderId folderId) { return base.GetFolder(folderId); }
        Folder IAuthenticatedService.GetFolder(FolderId folderId, FolderShape folderShape) { return base.GetFolder(folderId, folderShape); }
        Folder IAuthenticatedService.GetFolder(FolderId folderId, IList<PropertyPath> propertyPaths) { return base.GetFolder(folderId, propertyPaths); }
        Folder IAuthenticatedService.GetFolder(StandardFolder standardFolder, FolderShape folderShape) { return base.GetFolder(standardFolder, folderShape); }
        FindFolderResponse IAuthenticatedService.FindFolder(FolderId parentFolderId) { return base.FindFolder(parentFolderId); }
        FindFolderResponse IAuthenticatedService.FindFolder(StandardFolder standardFolder) { return base.FindFolder(standardFolder); }
        FindFolderResponse IAuthenticatedService.FindFolder(FolderId parentFolderId, PageView pageView, FolderQueryTraversal folderTraversal) { return base.FindFolder(parentFolderId, pageView, folderTraversal); }
        FindFolderResponse IAuthenticatedService.FindFolder(FolderId parentFolderId, FolderShape folderShape, PageView pageView, FolderQueryTraversal folderTraversal) { return base.FindFolder(parentFolderId, folderShape, pageView, folderTraversal); }
        FindFolderResponse IAuthenticatedService.FindFolder(FolderId parentFolderId, FolderShape folderShape, Restriction restriction, PageView pageView, FolderQueryTraversal folderTraversal) { return base.FindFolder(parentFolderId, folderShape, restriction, pageView, folderTraversal); }
        FolderId IAuthenticatedService.UpdateFolder(FolderChange folderChange) { return base.UpdateFolder(folderChange); }
        /// <summary>
        /// Item creation comes in single-item and batch forms; the batch overload returns one
        /// ItemInfoResponse per input item.
        /// </summary>
        ItemId IAuthenticatedService.CreateItem(Item item, FolderId parentFolderId) { return base.CreateItem(item, parentFolderId); }
        ItemId IAuthenticatedService.CreateItem(Item item, StandardFolder standardFolder) { return base.CreateItem(item, standardFolder); }
        IList<ItemInfoResponse> IAuthenticatedService.CreateItem(IList<Item> itemCollection, FolderId parentFolderId) { return base.CreateItem(itemCollection, parentFolderId); }
        FindItemResponse IAuthenticatedService.FindItem(FolderId parentFolderId, IList<PropertyPath> propertyPaths) { return base.FindItem(parentFolderId, propertyPaths); }
        FindItemResponse IAuthenticatedService.FindItem(FolderId parentFolderId, ItemShape itemShape) { return base.FindItem(parentFolderId, itemShape); }
        FindItemResponse IAuthenticatedService.FindItem(FolderId parentFolderId, View view) { return base.FindItem(parentFolderId, view); }
        FindItemResponse IAuthenticatedService.FindItem(StandardFolder standardFolder, IList<PropertyPath> propertyPaths) { return base.FindItem(standardFolder, propertyPaths); }
        FindItemResponse IAuthenticatedService.FindItem(FolderId parentFolderId, ItemShape itemShape, View view) { return base.FindItem(parentFolderId, itemShape, view); }
        FindItemResponse IAuthenticatedService.FindItem(FolderId parentFolderId, Restriction restriction, View view) { return base.FindItem(parentFolderId, restriction, view); }
        FindItemResponse IAuthenticatedService.FindItem(FolderId parentFolderId, IList<PropertyPath> propertyPaths, View view) { return base.FindItem(parentFolderId, propertyPaths, view); }
        FindItemResponse IAuthenticatedService.FindItem(StandardFolder standardFolder, IList<PropertyPath> propertyPaths, Restriction restriction) { return base.FindItem(standardFolder, propertyPaths, restriction); }
        FindItemResponse IAuthenticatedService.FindItem(FolderId parentFolderId, IList<PropertyPath> propertyPaths, Restriction restriction) { return base.FindItem(parentFolderId, propertyPaths, restriction); }
        FindItemResponse IAuthenticatedService.FindItem(FolderId parentFolderId, IList<PropertyPath> propertyPaths, Restriction restriction, View view) { return base.FindItem(parentFolderId, propertyPaths, restriction, view); }
        /// <summary>
        /// The only FindItem overload that searches several folders at once and takes a query
        /// string; it returns one response per folder.
        /// </summary>
        IList<FindItemResponse> IAuthenticatedService.FindItem(IList<FolderId> parentFolderIdCollection, ItemShape itemShape, View view, ItemQueryTraversal traversal, QueryString queryString) { return base.FindItem(parentFolderIdCollection, itemShape, view, traversal, queryString); }
        ItemId IAuthenticatedService.UpdateItem(ItemChange itemChange, ConflictResolution conflictResolution, SendMeetingOption sendMeetingOption) { return base.UpdateItem(itemChange, conflictResolution, sendMeetingOption); }
        /// <summary>
        /// The one-argument overload leaves the delete type and meeting handling to the base class
        /// defaults.
        /// </summary>
        Response IAuthenticatedService.DeleteItem(ItemId itemId) { return base.DeleteItem(itemId); }
        Response IAuthenticatedService.DeleteItem(ItemId itemId, DeleteType deleteType, SendMeetingInvitations sendMeetingInvitations) { return base.DeleteItem(itemId, deleteType, sendMeetingInvitations); }
        /// <summary>
        /// Out-of-office calls name the mailbox explicitly by SMTP address instead of relying on
        /// impersonation.
        /// </summary>
        OutOfOfficeResponse IAuthenticatedService.GetOutOfOffice(string mailboxSmtpAddress) { return base.GetOutOfOffice(mailboxSmtpAddress); }
        Response IAuthenticatedService.SetOutOfOffice(OutOfOffice outOfOffice, string mailboxSmtpAddress) { return base.SetOutOfOffice(outOfOffice, mailboxSmtpAddress); }
        GetUserConfigurationResponse IAuthenticatedService.GetUserConfiguration(UserConfigurationName userConfigurationName) { return base.GetUserConfiguration(userConfigurationName); }
        GetUserConfigurationResponse IAuthenticatedService.GetUserConfiguration(UserConfigurationName userConfigurationName, UserConfigurationProperty userConfigurationProperty) { return base.GetUserConfiguration(userConfigurationName, userConfigurationProperty); }
        /// <summary>
        /// UserConfiguration here is the Independentsoft type, chosen by the alias in the using
        /// directives, not the migration Configuration.
        /// </summary>
        Response IAuthenticatedService.CreateUserConfiguration(UserConfiguration userConfiguration) { return base.CreateUserConfiguration(userConfiguration); }
        Response IAuthenticatedService.UpdateUserConfiguration(UserConfiguration userConfiguration) { return base.UpdateUserConfiguration(userConfiguration); }
        GetServerTimeZonesResponse IAuthenticatedService.GetServerTimeZones(string timeZoneId) { return base.GetServerTimeZones(timeZoneId); }
        ResolveNamesResponse IAuthenticatedService.ResolveNames(string name, bool returnFullContactResponse, View view) { return base.ResolveNames(name, returnFullContactResponse, view); }
        ResolveNamesResponse IAuthenticatedService.ResolveNames(string name, bool returnFullContactResponse, ResolveNamesSearchScope resolveNamesSearchScope) { return base.ResolveNames(name, returnFullContactResponse, resolveNamesSearchScope); }
        /// <summary>
        /// The single-argument Send uses the base class default disposition; the overload below
        /// lets callers choose it.
        /// </summary>
        ItemInfoResponse IAuthenticatedService.Send(Message message) { return base.Send(message); }
        ItemInfoResponse IAuthenticatedService.Send(Message message, MessageDisposition messageDisposition) { return base.Send(message, messageDisposition); }
        /// <summary>
        /// Room lists, rooms and rules close the forwarding section; each passes its arguments
        /// straight through with no added logic.
        /// </summary>
        GetRoomListsResponse IAuthenticatedService.GetRoomLists() { return base.GetRoomLists(); }
        GetRoomsResponse IAuthenticatedService.GetRooms(Mailbox roomList) { return base.GetRooms(roomList); }
        GetRulesResponse IAuthenticatedService.GetRules() { return base.GetRules(); }
        RuleOperationResponse IAuthenticatedService.CreateRule(Rule rule) { return base.CreateRule(rule); }
        #endregion
    }
}
