using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace mireza.Migration.SharePoint.DeploymentManifest
{
    /// <summary>
    /// The objects of a Migration API package's Manifest.xml (deployment manifest schema), as
    /// written and read with XmlSerializer. Only the attributes the manifest builder and readers
    /// use are declared.
    /// </summary>
    [Serializable]
    [GeneratedCode("xsd", "4.8.3928.0")]
    [XmlType(Namespace = "urn:deployment-manifest-schema")]
    public enum SPObjectType
    {
        SPSite, SPWeb, SPList, SPDocumentLibrary, SPListItem, SPFolder, SPFile, SPField, SPContentType, SPView, SPFeature, SPUser, SPGroup, SPRoleAssignment, SPRoleDefinitions, SPPictureLibrary
    }

    [Serializable]
    [XmlType(Namespace = "urn:deployment-manifest-schema")]
    public enum ListItemDocType
    {
        File, Folder
    }

    [Serializable]
    [XmlType(Namespace = "urn:deployment-manifest-schema")]
    public enum SPModerationStatusType
    {
        Approved, Denied, Pending, Draft, Scheduled
    }

    [Serializable]
    [XmlType(Namespace = "urn:deployment-manifest-schema")]
    [XmlRoot("SPObjects", Namespace = "urn:deployment-manifest-schema", IsNullable = false)]
    public partial class SPObjects
    {
        [XmlElement("SPObject")]
        public SPGenericObject[] SPObject { get; set; }
    }

    /// <summary>One object of the manifest; Item holds the object itself (file, folder, item, list, roles, role assignments).</summary>
    [Serializable]
    [XmlType(Namespace = "urn:deployment-manifest-schema")]
    [XmlRoot("SPObject", Namespace = "urn:deployment-manifest-schema")]
    public partial class SPGenericObject
    {
        [XmlElement("File", typeof(SPFile))]
        [XmlElement("Folder", typeof(SPFolder))]
        [XmlElement("ListItem", typeof(SPListItem))]
        [XmlElement("List", typeof(SPList))]
        [XmlElement("DocumentLibrary", typeof(SPDocumentLibrary))]
        [XmlElement("Roles", typeof(DeploymentRoles))]
        [XmlElement("RoleAssignments", typeof(DeploymentRoleAssignments))]
        public object Item { get; set; }

        [XmlAttribute] public string Id { get; set; }
        [XmlAttribute] public SPObjectType ObjectType { get; set; }
        [XmlIgnore] public bool ObjectTypeSpecified { get; set; }
        [XmlAttribute] public string ParentId { get; set; }
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public bool IsDeleted { get; set; }
        [XmlIgnore] public bool IsDeletedSpecified { get; set; }
        [XmlAttribute] public bool IsSiteRoot { get; set; }
        [XmlIgnore] public bool IsSiteRootSpecified { get; set; }
        [XmlAttribute] public string ParentWebId { get; set; }
        [XmlAttribute] public string ParentWebUrl { get; set; }
        [XmlAttribute] public string ContentTypeId { get; set; }
        [XmlAttribute] public string Url { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "urn:deployment-manifest-schema")]
    public partial class SPField
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string Value { get; set; }
        [XmlAttribute] public string Value2 { get; set; }
        [XmlAttribute] public string FieldId { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "urn:deployment-manifest-schema")]
    public partial class SPFieldCollection
    {
        [XmlElement("Field")]
        public SPField[] Field { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "urn:deployment-manifest-schema")]
    public partial class SPSharedWithMember
    {
        [XmlAttribute] public string UserId { get; set; }
        [XmlAttribute] public string Login { get; set; }
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string Email { get; set; }
        [XmlAttribute] public int SharedWithId { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "urn:deployment-manifest-schema")]
    public partial class SPSharedWithEventCollection
    {
        [XmlElement("SharedWithEvent")]
        public SPSharedWithEvent SharedWithEvent { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "urn:deployment-manifest-schema")]
    public partial class SPSharedWithEvent
    {
        [XmlAttribute] public int SharedById { get; set; }
        [XmlAttribute] public DateTime SharedTime { get; set; }
        [XmlAttribute] public int SharingInitiatorId { get; set; }
        [XmlElement("SharedWithMember")] public SPSharedWithMember[] SharedWithMembers { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "urn:deployment-manifest-schema")]
    public partial class SPListItemVersionCollection
    {
        [XmlElement("ListItem")]
        public SPListItem[] ListItem { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "urn:deployment-manifest-schema")]
    public partial class SPFile
    {
        [XmlElement("Properties")] public SPFieldCollection Properties { get; set; }
        [XmlArray("Versions")] [XmlArrayItem("File")] public SPFile[] Versions { get; set; }
        [XmlAttribute] public string Url { get; set; }
        [XmlAttribute] public string Id { get; set; }
        [XmlAttribute] public string ParentWebId { get; set; }
        [XmlAttribute] public string ParentWebUrl { get; set; }
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public int ListItemIntId { get; set; }
        [XmlIgnore] public bool ListItemIntIdSpecified { get; set; }
        [XmlAttribute] public string ListId { get; set; }
        [XmlAttribute] public string ParentId { get; set; }
        [XmlAttribute] public DateTime TimeCreated { get; set; }
        [XmlIgnore] public bool TimeCreatedSpecified { get; set; }
        [XmlAttribute] public DateTime TimeLastModified { get; set; }
        [XmlIgnore] public bool TimeLastModifiedSpecified { get; set; }
        [XmlAttribute] public string Version { get; set; }
        [XmlAttribute] public string FileValue { get; set; }
        [XmlAttribute] public string Author { get; set; }
        [XmlAttribute] public string ModifiedBy { get; set; }
        [XmlAttribute] public long FileSize { get; set; }
        [XmlAttribute] public string CheckinComment { get; set; }
        /// <summary>Base64 IV of the encrypted file content.</summary>
        [XmlAttribute] public string InitializationVector { get; set; }
        /// <summary>Base64 MD5 of the file content.</summary>
        [XmlAttribute] public string MD5Hash { get; set; }
        [XmlAnyAttribute] public System.Xml.XmlAttribute[] AnyAttr { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "urn:deployment-manifest-schema")]
    public partial class SPFolder
    {
        [XmlElement("Properties")] public SPFieldCollection Properties { get; set; }
        [XmlAttribute] public string Id { get; set; }
        [XmlAttribute] public string Url { get; set; }
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string ParentFolderId { get; set; }
        [XmlAttribute] public string ParentWebId { get; set; }
        [XmlAttribute] public string ParentWebUrl { get; set; }
        [XmlAttribute] public string ContainingDocumentLibrary { get; set; }
        [XmlAttribute] public int ListItemIntId { get; set; }
        [XmlIgnore] public bool ListItemIntIdSpecified { get; set; }
        [XmlAttribute] public DateTime TimeCreated { get; set; }
        [XmlIgnore] public bool TimeCreatedSpecified { get; set; }
        [XmlAttribute] public DateTime TimeLastModified { get; set; }
        [XmlIgnore] public bool TimeLastModifiedSpecified { get; set; }
        [XmlAttribute] public string SortBehavior { get; set; }
        [XmlAttribute] public string ModifiedBy { get; set; }
        [XmlAttribute] public string Author { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "urn:deployment-manifest-schema")]
    public partial class SPListItem
    {
        /// <summary>The item's parts: its fields, versions, shared-with events.</summary>
        [XmlElement("Fields", typeof(SPFieldCollection))]
        [XmlElement("Versions", typeof(SPListItemVersionCollection))]
        [XmlElement("SharedWithEvents", typeof(SPSharedWithEventCollection))]
        public object[] Items { get; set; }
        [XmlAttribute] public string Id { get; set; }
        [XmlAttribute] public string ParentWebId { get; set; }
        [XmlAttribute] public string ParentListId { get; set; }
        [XmlAttribute] public string ParentFolderId { get; set; }
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string DirName { get; set; }
        [XmlAttribute] public int IntId { get; set; }
        [XmlIgnore] public bool IntIdSpecified { get; set; }
        [XmlAttribute] public ListItemDocType DocType { get; set; }
        [XmlIgnore] public bool DocTypeSpecified { get; set; }
        [XmlAttribute] public string ContentTypeId { get; set; }
        [XmlAttribute] public string FileUrl { get; set; }
        [XmlAttribute] public string Version { get; set; }
        [XmlAttribute] public DateTime TimeCreated { get; set; }
        [XmlIgnore] public bool TimeCreatedSpecified { get; set; }
        [XmlAttribute] public DateTime TimeLastModified { get; set; }
        [XmlIgnore] public bool TimeLastModifiedSpecified { get; set; }
        [XmlAttribute] public string Author { get; set; }
        [XmlAttribute] public string ModifiedBy { get; set; }
        [XmlAttribute] public string DocId { get; set; }
        [XmlAttribute] public SPModerationStatusType ModerationStatus { get; set; }
        [XmlIgnore] public bool ModerationStatusSpecified { get; set; }
        [XmlAttribute] public float Order { get; set; }
        [XmlIgnore] public bool OrderSpecified { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "urn:deployment-manifest-schema")]
    public partial class SPList
    {
        [XmlAttribute] public string Id { get; set; }
        [XmlAttribute] public string Title { get; set; }
        [XmlAttribute] public string RootFolderId { get; set; }
        [XmlAttribute] public string RootFolderUrl { get; set; }
        [XmlAttribute] public string ParentWebId { get; set; }
        [XmlAttribute] public string ParentWebUrl { get; set; }
        [XmlAttribute] public string BaseTemplate { get; set; }
        [XmlAttribute] public string BaseType { get; set; }
        [XmlAttribute] public DateTime Created { get; set; }
        [XmlAttribute] public DateTime Modified { get; set; }
        [XmlAttribute] public bool EnableVersioning { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "urn:deployment-manifest-schema")]
    public partial class SPDocumentLibrary : SPList
    {
    }
}

namespace mireza.Migration.SharePoint.DeploymentManifest
{
    /// <summary>
    /// The roles of a package's Roles.xml (deployment roles schema).
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "urn:deployment-roles-schema")]
    [XmlRoot("Roles", Namespace = "urn:deployment-roles-schema", IsNullable = false)]
    public partial class DeploymentRoles
    {
        [XmlElement("Role")]
        public DeploymentRole[] Role { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "urn:deployment-roles-schema")]
    public partial class DeploymentRole
    {
        [XmlAttribute] public string RoleId { get; set; }
        [XmlAttribute] public string Title { get; set; }
        [XmlAttribute] public string Description { get; set; }
        [XmlAttribute] public string PermMask { get; set; }
        [XmlAttribute] public bool Hidden { get; set; }
        [XmlAttribute] public string RoleOrder { get; set; }
        [XmlAttribute] public string Type { get; set; }
    }

    /// <summary>
    /// The role assignments of a package's RoleAssignments.xml (deployment role assignments schema).
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "urn:deployment-roleassignments-schema")]
    [XmlRoot("RoleAssignments", Namespace = "urn:deployment-roleassignments-schema", IsNullable = false)]
    public partial class DeploymentRoleAssignments
    {
        [XmlElement("RoleAssignment")]
        public DeploymentRoleAssignment[] RoleAssignment { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "urn:deployment-roleassignments-schema")]
    public partial class DeploymentRoleAssignment
    {
        [XmlElement("Assignment")]
        public DeploymentAssignment[] Assignment { get; set; }
        [XmlAttribute] public string ScopeId { get; set; }
        [XmlAttribute] public string RoleDefWebId { get; set; }
        [XmlAttribute] public string RoleDefWebUrl { get; set; }
        [XmlAttribute] public string ObjectId { get; set; }
        [XmlAttribute] public string ObjectType { get; set; }
        [XmlAttribute] public string ObjectUrl { get; set; }
        [XmlAttribute] public string AnonymousPermMask { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "urn:deployment-roleassignments-schema")]
    public partial class DeploymentAssignment
    {
        [XmlAttribute] public string RoleId { get; set; }
        [XmlAttribute] public string PrincipalId { get; set; }
    }

    /// <summary>
    /// An assignment with what the migration knows of its principal (written only as RoleId and
    /// PrincipalId).
    /// </summary>
    public partial class DeploymentAssignmentExtended : DeploymentAssignment
    {
        [XmlIgnore] public string Email { get; set; }
        [XmlIgnore] public string DisplayName { get; set; }
        [XmlIgnore] public string UniqueId { get; set; }
        [XmlIgnore] public string Scope { get; set; }
        [XmlIgnore] public string Login { get; set; }
        [XmlIgnore] public bool ShowInSharedWithMe { get; set; }
    }
}
