// Stand-in for Independentsoft.Exchange (EWS client): folders and their permissions.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Independentsoft.Exchange
{
    public enum CalendarPermissionLevel
    {
        None, Owner, PublishingEditor, Editor, PublishingAuthor, Author, NoneditingAuthor, Reviewer, Contributor,
        FreeBusyTimeOnly, FreeBusyTimeAndSubjectAndLocation, Custom, AuthoredItemsDeleter, CoOwner, FreeBusyTime
    }
    public enum CalendarPermissionReadAccess { None, TimeOnly, TimeAndSubjectAndLocation, FullDetails }
    public enum PermissionAction { None, Owned, All }
    public enum PermissionLevel { None, Owner, PublishingEditor, Editor, PublishingAuthor, Author, NoneditingAuthor, Reviewer, Contributor, Custom }

    /// <summary>The folder classes of the standard folder kinds.</summary>
    public static class FolderClass
    {
        public const string IPF_NOTE = "IPF.Note";
        public const string IPF_APPOINTMENT = "IPF.Appointment";
        public const string IPF_CONTACT = "IPF.Contact";
        public const string IPF_TASK = "IPF.Task";
        public const string IPF_STICKY_NOTE = "IPF.StickyNote";
    }

    public class CalendarPermission
    {
        public UserId UserId { get; set; }
        public CalendarPermissionLevel Level { get; set; }
        public CalendarPermissionReadAccess ReadItems { get; set; }
        public PermissionAction EditItems { get; set; }
        public PermissionAction DeleteItems { get; set; }
        public bool CanCreateItems { get; set; }
        public bool CanCreateSubFolders { get; set; }
        public bool IsFolderOwner { get; set; }
        public bool IsFolderVisible { get; set; }
        public bool IsFolderContact { get; set; }
    }

    public class CalendarPermissionSet
    {
        public IList<CalendarPermission> Permissions { get; set; } = new List<CalendarPermission>();
        public IList<string> UnknownEntries { get; set; } = new List<string>();
    }

    public class Permission
    {
        public UserId UserId { get; set; }
        public PermissionLevel Level { get; set; }
        public PermissionAction EditItems { get; set; }
        public PermissionAction DeleteItems { get; set; }
        public bool CanCreateItems { get; set; }
        public bool CanCreateSubFolders { get; set; }
        public bool IsFolderOwner { get; set; }
        public bool IsFolderVisible { get; set; }
    }

    public class PermissionSet
    {
        public IList<Permission> Permissions { get; set; } = new List<Permission>();
    }

    [JsonObject(ItemTypeNameHandling = TypeNameHandling.Auto)]
    public class Folder
    {
        public Folder() { }
        public Folder(string displayName) { DisplayName = displayName; }
        public Folder(string displayName, string folderClass) { DisplayName = displayName; FolderClass = folderClass; }
        public FolderId FolderId { get; set; }
        public FolderId ParentFolderId { get; set; }
        public string DisplayName { get; set; }
        public string FolderClass { get; set; }
        public int TotalCount { get; set; }
        public int ChildFolderCount { get; set; }
        public int UnreadCount { get; set; }
        public bool IsHidden { get; set; }
        public bool IsReadOnly { get; set; }
        public ExtendedPropertyList ExtendedProperties { get; set; } = new ExtendedPropertyList();
        public PermissionSet PermissionSet { get; set; }
        public override string ToString() => DisplayName;
    }

    public class CalendarFolder : Folder
    {
        public CalendarFolder() { FolderClass = "IPF.Appointment"; }
        public CalendarFolder(string displayName) : base(displayName, "IPF.Appointment") { }
        public new CalendarPermissionSet PermissionSet { get; set; }
    }

    public class ContactsFolder : Folder
    {
        public ContactsFolder() { FolderClass = "IPF.Contact"; }
        public ContactsFolder(string displayName) : base(displayName, "IPF.Contact") { }
    }

    public class TasksFolder : Folder
    {
        public TasksFolder() { FolderClass = "IPF.Task"; }
        public TasksFolder(string displayName) : base(displayName, "IPF.Task") { }
    }

    public class SearchFolder : Folder { }

    public class FolderChange
    {
        public FolderChange() { }
        public FolderChange(FolderId folderId, Property property) { FolderId = folderId; Properties.Add(property); }
        public FolderChange(FolderId folderId, IList<Property> properties) { FolderId = folderId; Properties = new List<Property>(properties); }
        public FolderId FolderId { get; set; }
        public IList<Property> Properties { get; set; } = new List<Property>();
        public IList<PropertyPath> PropertiesToDelete { get; set; } = new List<PropertyPath>();
    }

    public class ItemChange
    {
        public ItemChange() { }
        public ItemChange(ItemId itemId) { ItemId = itemId; }
        public ItemChange(ItemId itemId, Property property) { ItemId = itemId; PropertiesToSet.Add(property); }
        public ItemChange(ItemId itemId, IList<Property> properties) { ItemId = itemId; PropertiesToSet = new List<Property>(properties); }
        public ItemChange(ItemId itemId, IList<ExtendedProperty> properties) { ItemId = itemId; foreach (var p in properties) PropertiesToSet.Add(p); }
        public ItemId ItemId { get; set; }
        public IList<Property> PropertiesToSet { get; set; } = new List<Property>();
        public IList<Property> PropertiesToAppend { get; set; } = new List<Property>();
        public IList<PropertyPath> PropertiesToDelete { get; set; } = new List<PropertyPath>();
    }
}
