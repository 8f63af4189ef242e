using System;
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// Data classes for SharePoint list metadata as returned in JSON; each property maps to a JSON key
/// through its JsonProperty attribute, so a renamed C# property still binds as long as the
/// attribute string is unchanged.
/// </summary>
internal sealed class SharePointModels
{
    /// <summary>
    /// One list entry from the results array. Navigation properties are not expanded here: each
    /// arrives as a "__deferred" object holding only a link, so reading the related data needs a
    /// further request to that link.
    /// </summary>
    public sealed class SharePointList
    {
        /// <summary>
        /// Bound to the "__metadata" key, with two leading underscores, which a plain property name
        /// could not match by default.
        /// </summary>
        private Metadata7 metadata;
        //'''<summary>
        //'''Gets or sets the ___metadata value.
        //'''</summary>
        //'''<value>The ___metadata value.</value>
        [JsonProperty("__metadata")]
        public Metadata7 Metadata { get => metadata; set => metadata = value; }

        /// <summary>
        /// Deferred link only; the securable object itself is not part of this payload.
        /// </summary>
        private FirstUniqueAncestorDeferred firstUniqueAncestor;
        //'''<summary>
        //'''Gets or sets the FirstUniqueAncestorSecurableObject value.
        //'''</summary>
        //'''<value>The FirstUniqueAncestorSecurableObject value.</value>
        [JsonProperty("FirstUniqueAncestorSecurableObject")]
        public FirstUniqueAncestorDeferred FirstUniqueAncestor { get => firstUniqueAncestor; set => firstUniqueAncestor = value; }

        /// <summary>
        /// Deferred link only; role assignments have to be fetched separately from the link's uri.
        /// </summary>
        private RoleAssignmentsDeferred roleAssignments;
        //'''<summary>
        //'''Gets or sets the RoleAssignments value.
        //'''</summary>
        //'''<value>The RoleAssignments value.</value>
        [JsonProperty("RoleAssignments")]
        public RoleAssignmentsDeferred RoleAssignments { get => roleAssignments; set => roleAssignments = value; }

        private ContentTypesDeferred contentTypes;
        //'''<summary>
        //'''Gets or sets the ContentTypes value.
        //'''</summary>
        //'''<value>The ContentTypes value.</value>
        [JsonProperty("ContentTypes")]
        public ContentTypesDeferred ContentTypes { get => contentTypes; set => contentTypes = value; }

        private DefaultViewDeferred defaultView;
        //'''<summary>
        //'''Gets or sets the DefaultView value.
        //'''</summary>
        //'''<value>The DefaultView value.</value>
        [JsonProperty("DefaultView")]
        public DefaultViewDeferred DefaultView { get => defaultView; set => defaultView = value; }

        private EventReceiversDeferred eventReceivers;
        //'''<summary>
        //'''Gets or sets the EventReceivers value.
        //'''</summary>
        //'''<value>The EventReceivers value.</value>
        [JsonProperty("EventReceivers")]
        public EventReceiversDeferred EventReceivers { get => eventReceivers; set => eventReceivers = value; }

        private FieldsDeferred fields;
        //'''<summary>
        //'''Gets or sets the Fields value.
        //'''</summary>
        //'''<value>The Fields value.</value>
        [JsonProperty("Fields")]
        public FieldsDeferred Fields { get => fields; set => fields = value; }

        private FormsDeferred forms;
        //'''<summary>
        //'''Gets or sets the Forms value.
        //'''</summary>
        //'''<value>The Forms value.</value>
        [JsonProperty("Forms")]
        public FormsDeferred Forms { get => forms; set => forms = value; }

        private IrmSettingsDeferred informationRightsManagementSettings;
        //'''<summary>
        //'''Gets or sets the InformationRightsManagementSettings value.
        //'''</summary>
        //'''<value>The InformationRightsManagementSettings value.</value>
        [JsonProperty("InformationRightsManagementSettings")]
        public IrmSettingsDeferred InformationRightsManagementSettings { get => informationRightsManagementSettings; set => informationRightsManagementSettings = value; }

        /// <summary>
        /// Deferred link to the list items; the items themselves are never deserialized into this
        /// class.
        /// </summary>
        private ItemsDeferred items;
        //'''<summary>
        //'''Gets or sets the Items value.
        //'''</summary>
        //'''<value>The Items value.</value>
        [JsonProperty("Items")]
        public ItemsDeferred Items { get => items; set => items = value; }

        private ParentWebDeferred parentWeb;
        //'''<summary>
        //'''Gets or sets the ParentWeb value.
        //'''</summary>
        //'''<value>The ParentWeb value.</value>
        [JsonProperty("ParentWeb")]
        public ParentWebDeferred ParentWeb { get => parentWeb; set => parentWeb = value; }

        private RootFolderDeferred rootFolder;
        //'''<summary>
        //'''Gets or sets the RootFolder value.
        //'''</summary>
        //'''<value>The RootFolder value.</value>
        [JsonProperty("RootFolder")]
        public RootFolderDeferred RootFolder { get => rootFolder; set => rootFolder = value; }

        private UserCustomActionsDeferred userCustomActions;
        //'''<summary>
        //'''Gets or sets the UserCustomActions value.
        //'''</summary>
        //'''<value>The UserCustomActions value.</value>
        [JsonProperty("UserCustomActions")]
        public UserCustomActionsDeferred UserCustomActions { get => userCustomActions; set => userCustomActions = value; }

        private ViewsDeferred views;
        //'''<summary>
        //'''Gets or sets the Views value.
        //'''</summary>
        //'''<value>The Views value.</value>
        [JsonProperty("Views")]
        public ViewsDeferred Views { get => views; set => views = value; }

        private WorkflowAssociationsDeferred workflowAssociations;
        //'''<summary>
        //'''Gets or sets the WorkflowAssociations value.
        //'''</summary>
        //'''<value>The WorkflowAssociations value.</value>
        [JsonProperty("WorkflowAssociations")]
        public WorkflowAssociationsDeferred WorkflowAssociations { get => workflowAssociations; set => workflowAssociations = value; }

        private bool allowContentTypes;
        //'''<summary>
        //'''Gets or sets the AllowContentTypes value.
        //'''</summary>
        //'''<value>The AllowContentTypes value.</value>
        [JsonProperty("AllowContentTypes")]
        public bool AllowContentTypes { get => allowContentTypes; set => allowContentTypes = value; }

        /// <summary>
        /// Kept as a raw integer from the payload; no mapping to named templates is done in this
        /// class.
        /// </summary>
        private int baseTemplate;
        //'''<summary>
        //'''Gets or sets the BaseTemplate value.
        //'''</summary>
        //'''<value>The BaseTemplate value.</value>
        [JsonProperty("BaseTemplate")]
        public int BaseTemplate { get => baseTemplate; set => baseTemplate = value; }

        /// <summary>
        /// Raw integer from the payload, stored without conversion or range checks.
        /// </summary>
        private int baseType;
        //'''<summary>
        //'''Gets or sets the BaseType value.
        //'''</summary>
        //'''<value>The BaseType value.</value>
        [JsonProperty("BaseType")]
        public int BaseType { get => baseType; set => baseType = value; }

        private bool contentTypesEnabled;
        //'''<summary>
        //'''Gets or sets the ContentTypesEnabled value.
        //'''</summary>
        //'''<value>The ContentTypesEnabled value.</value>
        [JsonProperty("ContentTypesEnabled")]
        public bool ContentTypesEnabled { get => contentTypesEnabled; set => contentTypesEnabled = value; }

        /// <summary>
        /// Deserialized by Json.NET into a DateTime; if the key is missing, the field keeps
        /// default(DateTime) instead of null.
        /// </summary>
        private System.DateTime created;
        //'''<summary>
        //'''Gets or sets the Created value.
        //'''</summary>
        //'''<value>The Created value.</value>
        [JsonProperty("Created")]
        public System.DateTime Created { get => created; set => created = value; }

        /// <summary>
        /// Held as a string, not a Guid, so whatever text the payload carries is kept without
        /// parsing.
        /// </summary>
        private string defaultContentApprovalWorkflowId;
        //'''<summary>
        //'''Gets or sets the DefaultContentApprovalWorkflowId value.
        //'''</summary>
        //'''<value>The DefaultContentApprovalWorkflowId value.</value>
        [JsonProperty("DefaultContentApprovalWorkflowId")]
        public string DefaultContentApprovalWorkflowId { get => defaultContentApprovalWorkflowId; set => defaultContentApprovalWorkflowId = value; }

        private string description;
        //'''<summary>
        //'''Gets or sets the Description value.
        //'''</summary>
        //'''<value>The Description value.</value>
        [JsonProperty("Description")]
        public string Description { get => description; set => description = value; }

        private string direction;
        //'''<summary>
        //'''Gets or sets the Direction value.
        //'''</summary>
        //'''<value>The Direction value.</value>
        [JsonProperty("Direction")]
        public string Direction { get => direction; set => direction = value; }

        /// <summary>
        /// Typed as object so that any JSON value, null included, deserializes without a type
        /// error; callers must check the runtime type before use.
        /// </summary>
        private object documentTemplateUrl;
        //'''<summary>
        //'''Gets or sets the DocumentTemplateUrl value.
        //'''</summary>
        //'''<value>The DocumentTemplateUrl value.</value>
        [JsonProperty("DocumentTemplateUrl")]
        public object DocumentTemplateUrl { get => documentTemplateUrl; set => documentTemplateUrl = value; }

        /// <summary>
        /// Raw integer from the payload, stored without conversion.
        /// </summary>
        private int draftVersionVisibility;
        //'''<summary>
        //'''Gets or sets the DraftVersionVisibility value.
        //'''</summary>
        //'''<value>The DraftVersionVisibility value.</value>
        [JsonProperty("DraftVersionVisibility")]
        public int DraftVersionVisibility { get => draftVersionVisibility; set => draftVersionVisibility = value; }

        private bool enableAttachments;
        //'''<summary>
        //'''Gets or sets the EnableAttachments value.
        //'''</summary>
        //'''<value>The EnableAttachments value.</value>
        [JsonProperty("EnableAttachments")]
        public bool EnableAttachments { get => enableAttachments; set => enableAttachments = value; }

        private bool enableFolderCreation;
        //'''<summary>
        //'''Gets or sets the EnableFolderCreation value.
        //'''</summary>
        //'''<value>The EnableFolderCreation value.</value>
        [JsonProperty("EnableFolderCreation")]
        public bool EnableFolderCreation { get => enableFolderCreation; set => enableFolderCreation = value; }

        private bool enableMinorVersions;
        //'''<summary>
        //'''Gets or sets the EnableMinorVersions value.
        //'''</summary>
        //'''<value>The EnableMinorVersions value.</value>
        [JsonProperty("EnableMinorVersions")]
        public bool EnableMinorVersions { get => enableMinorVersions; set => enableMinorVersions = value; }

        private bool enableModeration;
        //'''<summary>
        //'''Gets or sets the EnableModeration value.
        //'''</summary>
        //'''<value>The EnableModeration value.</value>
        [JsonProperty("EnableModeration")]
        public bool EnableModeration { get => enableModeration; set => enableModeration = value; }

        private bool enableVersioning;
        //'''<summary>
        //'''Gets or sets the EnableVersioning value.
        //'''</summary>
        //'''<value>The EnableVersioning value.</value>
        [JsonProperty("EnableVersioning")]
        public bool EnableVersioning { get => enableVersioning; set => enableVersioning = value; }

        private string entityTypeName;
        //'''<summary>
        //'''Gets or sets the EntityTypeName value.
        //'''</summary>
        //'''<value>The EntityTypeName value.</value>
        [JsonProperty("EntityTypeName")]
        public string EntityTypeName { get => entityTypeName; set => entityTypeName = value; }

        private bool forceCheckout;
        //'''<summary>
        //'''Gets or sets the ForceCheckout value.
        //'''</summary>
        //'''<value>The ForceCheckout value.</value>
        [JsonProperty("ForceCheckout")]
        public bool ForceCheckout { get => forceCheckout; set => forceCheckout = value; }

        private bool hasExternalDataSource;
        //'''<summary>
        //'''Gets or sets the HasExternalDataSource value.
        //'''</summary>
        //'''<value>The HasExternalDataSource value.</value>
        [JsonProperty("HasExternalDataSource")]
        public bool HasExternalDataSource { get => hasExternalDataSource; set => hasExternalDataSource = value; }

        private bool hidden;
        //'''<summary>
        //'''Gets or sets the Hidden value.
        //'''</summary>
        //'''<value>The Hidden value.</value>
        [JsonProperty("Hidden")]
        public bool Hidden { get => hidden; set => hidden = value; }

        /// <summary>
        /// Held as a string, not a Guid, so no format check happens on deserialization.
        /// </summary>
        private string id;
        //'''<summary>
        //'''Gets or sets the Id value.
        //'''</summary>
        //'''<value>The Id value.</value>
        [JsonProperty("Id")]
        public string Id { get => id; set => id = value; }

        private string imageUrl;
        //'''<summary>
        //'''Gets or sets the ImageUrl value.
        //'''</summary>
        //'''<value>The ImageUrl value.</value>
        [JsonProperty("ImageUrl")]
        public string ImageUrl { get => imageUrl; set => imageUrl = value; }

        private bool irmEnabled;
        //'''<summary>
        //'''Gets or sets the IrmEnabled value.
        //'''</summary>
        //'''<value>The IrmEnabled value.</value>
        [JsonProperty("IrmEnabled")]
        public bool IrmEnabled { get => irmEnabled; set => irmEnabled = value; }

        private bool irmExpire;
        //'''<summary>
        //'''Gets or sets the IrmExpire value.
        //'''</summary>
        //'''<value>The IrmExpire value.</value>
        [JsonProperty("IrmExpire")]
        public bool IrmExpire { get => irmExpire; set => irmExpire = value; }

        private bool irmReject;
        //'''<summary>
        //'''Gets or sets the IrmReject value.
        //'''</summary>
        //'''<value>The IrmReject value.</value>
        [JsonProperty("IrmReject")]
        public bool IrmReject { get => irmReject; set => irmReject = value; }

        private bool isApplicationList;
        //'''<summary>
        //'''Gets or sets the IsApplicationList value.
        //'''</summary>
        //'''<value>The IsApplicationList value.</value>
        [JsonProperty("IsApplicationList")]
        public bool IsApplicationList { get => isApplicationList; set => isApplicationList = value; }

        private bool isCatalog;
        //'''<summary>
        //'''Gets or sets the IsCatalog value.
        //'''</summary>
        //'''<value>The IsCatalog value.</value>
        [JsonProperty("IsCatalog")]
        public bool IsCatalog { get => isCatalog; set => isCatalog = value; }

        private bool isPrivate;
        //'''<summary>
        //'''Gets or sets the IsPrivate value.
        //'''</summary>
        //'''<value>The IsPrivate value.</value>
        [JsonProperty("IsPrivate")]
        public bool IsPrivate { get => isPrivate; set => isPrivate = value; }

        /// <summary>
        /// Declared as int; a missing key leaves it at zero, which cannot be told apart from an
        /// empty list.
        /// </summary>
        private int itemCount;
        //'''<summary>
        //'''Gets or sets the ItemCount value.
        //'''</summary>
        //'''<value>The ItemCount value.</value>
        [JsonProperty("ItemCount")]
        public int ItemCount { get => itemCount; set => itemCount = value; }

        /// <summary>
        /// A missing key leaves default(DateTime), not null.
        /// </summary>
        private System.DateTime lastItemDeletedDate;
        //'''<summary>
        //'''Gets or sets the LastItemDeletedDate value.
        //'''</summary>
        //'''<value>The LastItemDeletedDate value.</value>
        [JsonProperty("LastItemDeletedDate")]
        public System.DateTime LastItemDeletedDate { get => lastItemDeletedDate; set => lastItemDeletedDate = value; }

        /// <summary>
        /// A missing key leaves default(DateTime), not null.
        /// </summary>
        private System.DateTime lastItemModifiedDate;
        //'''<summary>
        //'''Gets or sets the LastItemModifiedDate value.
        //'''</summary>
        //'''<value>The LastItemModifiedDate value.</value>
        [JsonProperty("LastItemModifiedDate")]
        public System.DateTime LastItemModifiedDate { get => lastItemModifiedDate; set => lastItemModifiedDate = value; }

        private string listItemEntityTypeFullName;
        //'''<summary>
        //'''Gets or sets the ListItemEntityTypeFullName value.
        //'''</summary>
        //'''<value>The ListItemEntityTypeFullName value.</value>
        [JsonProperty("ListItemEntityTypeFullName")]
        public string ListItemEntityTypeFullName { get => listItemEntityTypeFullName; set => listItemEntityTypeFullName = value; }

        private bool multipleDataList;
        //'''<summary>
        //'''Gets or sets the MultipleDataList value.
        //'''</summary>
        //'''<value>The MultipleDataList value.</value>
        [JsonProperty("MultipleDataList")]
        public bool MultipleDataList { get => multipleDataList; set => multipleDataList = value; }

        private bool noCrawl;
        //'''<summary>
        //'''Gets or sets the NoCrawl value.
        //'''</summary>
        //'''<value>The NoCrawl value.</value>
        [JsonProperty("NoCrawl")]
        public bool NoCrawl { get => noCrawl; set => noCrawl = value; }

        private string parentWebUrl;
        //'''<summary>
        //'''Gets or sets the ParentWebUrl value.
        //'''</summary>
        //'''<value>The ParentWebUrl value.</value>
        [JsonProperty("ParentWebUrl")]
        public string ParentWebUrl { get => parentWebUrl; set => parentWebUrl = value; }

        private bool serverTemplateCanCreateFolders;
        //'''<summary>
        //'''Gets or sets the ServerTemplateCanCreateFolders value.
        //'''</summary>
        //'''<value>The ServerTemplateCanCreateFolders value.</value>
        [JsonProperty("ServerTemplateCanCreateFolders")]
        public bool ServerTemplateCanCreateFolders { get => serverTemplateCanCreateFolders; set => serverTemplateCanCreateFolders = value; }

        /// <summary>
        /// Held as a string, not a Guid, so no format check happens on deserialization.
        /// </summary>
        private string templateFeatureId;
        //'''<summary>
        //'''Gets or sets the TemplateFeatureId value.
        //'''</summary>
        //'''<value>The TemplateFeatureId value.</value>
        [JsonProperty("TemplateFeatureId")]
        public string TemplateFeatureId { get => templateFeatureId; set => templateFeatureId = value; }

        private string title;
        //'''<summary>
        //'''Gets or sets the Title value.
        //'''</summary>
        //'''<value>The Title value.</value>
        [JsonProperty("Title")]
        public string Title { get => title; set => title = value; }
    }

    /// <summary>
    /// Link target inside a "__deferred" object; the same single "uri" shape repeats in every *Link
    /// class below.
    /// </summary>
    public sealed class ItemsLink
    {
        private string uri;
        //'''<summary>
        //'''Gets or sets the uri value.
        //'''</summary>
        //'''<value>The uri value.</value>
        [JsonProperty("uri")]
        public string Uri { get => uri; set => uri = value; }
    }

    public sealed class ParentWebLink
    {
        private string uri;
        //'''<summary>
        //'''Gets or sets the uri value.
        //'''</summary>
        //'''<value>The uri value.</value>
        [JsonProperty("uri")]
        public string Uri { get => uri; set => uri = value; }
    }

    public sealed class RoleAssignmentsLink
    {
        private string uri;
        //'''<summary>
        //'''Gets or sets the uri value.
        //'''</summary>
        //'''<value>The uri value.</value>
        [JsonProperty("uri")]
        public string Uri { get => uri; set => uri = value; }
    }

    /// <summary>
    /// Wrapper matching the "__deferred" JSON object; every *Deferred class below follows this same
    /// pattern.
    /// </summary>
    public sealed class RoleAssignmentsDeferred
    {
        private RoleAssignmentsLink link;
        //'''<summary>
        //'''Gets or sets the deferred value.
        //'''</summary>
        //'''<value>The deferred value.</value>
        [JsonProperty("__deferred")]
        public RoleAssignmentsLink Link { get => link; set => link = value; }
    }

    public sealed class RootFolderDeferred
    {
        private RootFolderLink link;
        //'''<summary>
        //'''Gets or sets the deferred value.
        //'''</summary>
        //'''<value>The deferred value.</value>
        [JsonProperty("__deferred")]
        public RootFolderLink Link { get => link; set => link = value; }
    }

    /// <summary>
    /// Contents of the "__metadata" object: entity id, uri, etag and type name as plain strings.
    /// </summary>
    public sealed class Metadata7
    {
        private string id;
        //'''<summary>
        //'''Gets or sets the id value.
        //'''</summary>
        //'''<value>The id value.</value>
        [JsonProperty("id")]
        public string Id { get => id; set => id = value; }

        private string uri;
        //'''<summary>
        //'''Gets or sets the uri value.
        //'''</summary>
        //'''<value>The uri value.</value>
        [JsonProperty("uri")]
        public string Uri { get => uri; set => uri = value; }

        /// <summary>
        /// Kept as an unparsed string exactly as the payload sends it.
        /// </summary>
        private string etag;
        //'''<summary>
        //'''Gets or sets the etag value.
        //'''</summary>
        //'''<value>The etag value.</value>
        [JsonProperty("etag")]
        public string ETag { get => etag; set => etag = value; }

        private string type;
        //'''<summary>
        //'''Gets or sets the type value.
        //'''</summary>
        //'''<value>The type value.</value>
        [JsonProperty("type")]
        public string Type { get => type; set => type = value; }
    }

    /// <summary>
    /// Root of the response: the "d" key wraps the result set, so deserialization has to start from
    /// this type, not from ListResults.
    /// </summary>
    public sealed class DataEnvelope
    {
        private ListResults data;
        //'''<summary>
        //'''Gets or sets the d value.
        //'''</summary>
        //'''<value>The d value.</value>
        [JsonProperty("d")]
        public ListResults Data { get => data; set => data = value; }
    }

    public sealed class WorkflowAssociationsDeferred
    {
        private WorkflowAssociationsLink link;
        //'''<summary>
        //'''Gets or sets the deferred value.
        //'''</summary>
        //'''<value>The deferred value.</value>
        [JsonProperty("__deferred")]
        public WorkflowAssociationsLink Link { get => link; set => link = value; }
    }

    public sealed class EventReceiversDeferred
    {
        private EventReceiversLink link;
        //'''<summary>
        //'''Gets or sets the deferred value.
        //'''</summary>
        //'''<value>The deferred value.</value>
        [JsonProperty("__deferred")]
        public EventReceiversLink Link { get => link; set => link = value; }
    }

    public sealed class RootFolderLink
    {
        private string uri;
        //'''<summary>
        //'''Gets or sets the uri value.
        //'''</summary>
        //'''<value>The uri value.</value>
        [JsonProperty("uri")]
        public string Uri { get => uri; set => uri = value; }
    }

    public sealed class UserCustomActionsLink
    {
        private string uri;
        //'''<summary>
        //'''Gets or sets the uri value.
        //'''</summary>
        //'''<value>The uri value.</value>
        [JsonProperty("uri")]
        public string Uri { get => uri; set => uri = value; }
    }

    public sealed class ContentTypesLink
    {
        private string uri;
        //'''<summary>
        //'''Gets or sets the uri value.
        //'''</summary>
        //'''<value>The uri value.</value>
        [JsonProperty("uri")]
        public string Uri { get => uri; set => uri = value; }
    }

    public sealed class FieldsDeferred
    {
        private FieldsLink link;
        //'''<summary>
        //'''Gets or sets the deferred value.
        //'''</summary>
        //'''<value>The deferred value.</value>
        [JsonProperty("__deferred")]
        public FieldsLink Link { get => link; set => link = value; }
    }

    public sealed class ParentWebDeferred
    {
        private ParentWebLink link;
        //'''<summary>
        //'''Gets or sets the deferred value.
        //'''</summary>
        //'''<value>The deferred value.</value>
        [JsonProperty("__deferred")]
        public ParentWebLink Link { get => link; set => link = value; }
    }

    public sealed class FieldsLink
    {
        private string uri;
        //'''<summary>
        //'''Gets or sets the uri value.
        //'''</summary>
        //'''<value>The uri value.</value>
        [JsonProperty("uri")]
        public string Uri { get => uri; set => uri = value; }
    }

    public sealed class ContentTypesDeferred
    {
        private ContentTypesLink link;
        //'''<summary>
        //'''Gets or sets the deferred value.
        //'''</summary>
        //'''<value>The deferred value.</value>
        [JsonProperty("__deferred")]
        public ContentTypesLink Link { get => link; set => link = value; }
    }

    public sealed class FirstUniqueAncestorLink
    {
        private string uri;
        //'''<summary>
        //'''Gets or sets the uri value.
        //'''</summary>
        //'''<value>The uri value.</value>
        [JsonProperty("uri")]
        public string Uri { get => uri; set => uri = value; }
    }

    public sealed class WorkflowAssociationsLink
    {
        private string uri;
        //'''<summary>
        //'''Gets or sets the uri value.
        //'''</summary>
        //'''<value>The uri value.</value>
        [JsonProperty("uri")]
        public string Uri { get => uri; set => uri = value; }
    }

    public sealed class UserCustomActionsDeferred
    {
        private UserCustomActionsLink link;
        //'''<summary>
        //'''Gets or sets the deferred value.
        //'''</summary>
        //'''<value>The deferred value.</value>
        [JsonProperty("__deferred")]
        public UserCustomActionsLink Link { get => link; set => link = value; }
    }

    /// <summary>
    /// Stays null when "results" is absent, so callers must check for null before enumerating.
    /// </summary>
    public sealed class ListResults
    {
        private IList<SharePointList> results;
        //'''<summary>
        //'''Gets or sets the results value.
        //'''</summary>
        //'''<value>The results value.</value>
        [JsonProperty("results")]
        public IList<SharePointList> Results { get => results; set => results = value; }
    }

    public sealed class DefaultViewLink
    {
        private string uri;
        //'''<summary>
        //'''Gets or sets the uri value.
        //'''</summary>
        //'''<value>The uri value.</value>
        [JsonProperty("uri")]
        public string Uri { get => uri; set => uri = value; }
    }

    public sealed class IrmSettingsLink
    {
        private string uri;
        //'''<summary>
        //'''Gets or sets the uri value.
        //'''</summary>
        //'''<value>The uri value.</value>
        [JsonProperty("uri")]
        public string Uri { get => uri; set => uri = value; }
    }

    public sealed class FormsLink
    {
        private string uri;
        //'''<summary>
        //'''Gets or sets the uri value.
        //'''</summary>
        //'''<value>The uri value.</value>
        [JsonProperty("uri")]
        public string Uri { get => uri; set => uri = value; }
    }

    public sealed class ItemsDeferred
    {
        private ItemsLink link;
        //'''<summary>
        //'''Gets or sets the deferred value.
        //'''</summary>
        //'''<value>The deferred value.</value>
        [JsonProperty("__deferred")]
        public ItemsLink Link { get => link; set => link = value; }
    }

    public sealed class FormsDeferred
    {
        private FormsLink link;
        //'''<summary>
        //'''Gets or sets the deferred value.
        //'''</summary>
        //'''<value>The deferred value.</value>
        [JsonProperty("__deferred")]
        public FormsLink Link { get => link; set => link = value; }
    }

    public sealed class ViewsDeferred
    {
        private ViewsLink link;
        //'''<summary>
        //'''Gets or sets the deferred value.
        //'''</summary>
        //'''<value>The deferred value.</value>
        [JsonProperty("__deferred")]
        public ViewsLink Link { get => link; set => link = value; }
    }

    public sealed class FirstUniqueAncestorDeferred
    {
        private FirstUniqueAncestorLink link;
        //'''<summary>
        //'''Gets or sets the deferred value.
        //'''</summary>
        //'''<value>The deferred value.</value>
        [JsonProperty("__deferred")]
        public FirstUniqueAncestorLink Link { get => link; set => link = value; }
    }

    public sealed class IrmSettingsDeferred
    {
        private IrmSettingsLink link;
        //'''<summary>
        //'''Gets or sets the deferred value.
        //'''</summary>
        //'''<value>The deferred value.</value>
        [JsonProperty("__deferred")]
        public IrmSettingsLink Link { get => link; set => link = value; }
    }

    public sealed class DefaultViewDeferred
    {
        private DefaultViewLink link;
        //'''<summary>
        //'''Gets or sets the deferred value.
        //'''</summary>
        //'''<value>The deferred value.</value>
        [JsonProperty("__deferred")]
        public DefaultViewLink Link { get => link; set => link = value; }
    }

    public sealed class EventReceiversLink
    {
        private string uri;
        //'''<summary>
        //'''Gets or sets the uri value.
        //'''</summary>
        //'''<value>The uri value.</value>
        [JsonProperty("uri")]
        public string Uri { get => uri; set => uri = value; }
    }

    public sealed class ViewsLink
    {
        private string uri;
        //'''<summary>
        //'''Gets or sets the uri value.
        //'''</summary>
        //'''<value>The uri value.</value>
        [JsonProperty("uri")]
        public string Uri { get => uri; set => uri = value; }
    }
}
