// Stand-in for Independentsoft.Exchange (EWS client): property paths and extended (MAPI) properties.
// Every path has a Key; an item stores extended values under that key, and named paths select the
// item's own fields (Item.GetValue).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Independentsoft.Exchange
{
    public enum MapiPropertyType
    {
        ApplicationTime, ApplicationTimeArray, Binary, BinaryArray, Boolean, CLSID, CLSIDArray, Currency,
        CurrencyArray, Double, DoubleArray, Error, Float, FloatArray, Integer, IntegerArray, Long, LongArray,
        Null, Object, ObjectArray, Short, ShortArray, SystemTime, SystemTimeArray, String, StringArray
    }

    public enum StandardPropertySet { Meeting, Appointment, Common, PublicStrings, Address, InternetHeaders, CalendarAssistant, UnifiedMessaging, Task, Note, Mapi }

    /// <summary>A property named by the server schema ("item:Subject") or an extended property.</summary>
    public class PropertyPath
    {
        public PropertyPath() { }
        public PropertyPath(string name) { Name = name; }
        public string Name { get; set; }
        /// <summary>The item or folder member this path selects: "item:Subject" gives "Subject".</summary>
        internal string Member => Name == null ? null : Name.Substring(Name.IndexOf(':') + 1);
        internal virtual string Key => Name;
        public override string ToString() => Key;
        public override bool Equals(object obj) => obj is PropertyPath p && p.Key == Key;
        public override int GetHashCode() => Key?.GetHashCode() ?? 0;
    }

    public abstract class ExtendedPropertyPath : PropertyPath
    {
        public MapiPropertyType Type { get; set; } = MapiPropertyType.String;
    }

    public class PropertyTag : ExtendedPropertyPath
    {
        public PropertyTag() { }
        public PropertyTag(int tag) { Tag = tag >> 16 != 0 ? tag >> 16 : tag; Type = TypeOf(tag); }
        public PropertyTag(int tag, MapiPropertyType type) { Tag = tag; Type = type; }
        public int Tag { get; set; }
        internal override string Key => "tag:" + Tag.ToString("X4", CultureInfo.InvariantCulture);

        private static MapiPropertyType TypeOf(int tag)
        {
            switch (tag & 0xFFFF)
            {
                case 0x0003: return MapiPropertyType.Integer;
                case 0x0014: return MapiPropertyType.Long;
                case 0x000B: return MapiPropertyType.Boolean;
                case 0x0040: return MapiPropertyType.SystemTime;
                case 0x0102: return MapiPropertyType.Binary;
                case 0x1102: return MapiPropertyType.BinaryArray;
                case 0x101F: return MapiPropertyType.StringArray;
                default: return MapiPropertyType.String;
            }
        }
    }

    public class PropertyId : ExtendedPropertyPath
    {
        public PropertyId() { }
        public PropertyId(int id, StandardPropertySet set) { Id = id; Set = set; }
        public PropertyId(int id, StandardPropertySet set, MapiPropertyType type) { Id = id; Set = set; Type = type; }
        public int Id { get; set; }
        public StandardPropertySet Set { get; set; }
        internal override string Key => "id:" + Set + ":" + Id.ToString(CultureInfo.InvariantCulture);
    }

    public class PropertyName : ExtendedPropertyPath
    {
        public PropertyName() { }
        public PropertyName(string name) { Name = name; Guid = StandardPropertySet.PublicStrings.ToString(); }
        public PropertyName(string name, StandardPropertySet set) { Name = name; Guid = set.ToString(); }
        public PropertyName(string name, StandardPropertySet set, MapiPropertyType type) : this(name, set) { Type = type; }
        public PropertyName(string name, string guid) { Name = name; Guid = guid; }
        public PropertyName(string name, string guid, MapiPropertyType type) { Name = name; Guid = guid; Type = type; }
        /// <summary>The property set (a GUID or a standard set name).</summary>
        public string Guid { get; set; }
        public StandardPropertySet Set { get => Enum.TryParse(Guid, out StandardPropertySet s) ? s : StandardPropertySet.PublicStrings; set => Guid = value.ToString(); }
        internal override string Key => "name:" + (Guid ?? "") + ":" + Name;
    }

    public class CustomPropertyId : ExtendedPropertyPath
    {
        public CustomPropertyId() { }
        public CustomPropertyId(int id, string set) { Id = id; Set = set; }
        public CustomPropertyId(int id, string set, MapiPropertyType type) { Id = id; Set = set; Type = type; }
        public int Id { get; set; }
        public string Set { get; set; }
        internal override string Key => "id:" + (Set ?? "").ToLowerInvariant() + ":" + Id.ToString(CultureInfo.InvariantCulture);
    }

    public class CustomPropertyName : ExtendedPropertyPath
    {
        public CustomPropertyName() { }
        public CustomPropertyName(string name, string set) { Name = name; Set = set; }
        public CustomPropertyName(string name, string set, MapiPropertyType type) { Name = name; Set = set; Type = type; }
        public string Set { get; set; }
        internal override string Key => "name:" + (Set ?? "").ToLowerInvariant() + ":" + Name;
    }

    /// <summary>An extended property with its value as the server sends it: text, numbers in
    /// invariant form, times in ISO 8601, binary in base64.</summary>
    public class ExtendedProperty : Property
    {
        public ExtendedProperty() { }
        public ExtendedProperty(ExtendedPropertyPath propertyPath) { PropertyPath = propertyPath; }
        public ExtendedProperty(ExtendedPropertyPath propertyPath, string value) { PropertyPath = propertyPath; Value = value; }
        public ExtendedProperty(ExtendedPropertyPath propertyPath, int value) : this(propertyPath, value.ToString(CultureInfo.InvariantCulture)) { }
        public ExtendedProperty(ExtendedPropertyPath propertyPath, long value) : this(propertyPath, value.ToString(CultureInfo.InvariantCulture)) { }
        public ExtendedProperty(ExtendedPropertyPath propertyPath, bool value) : this(propertyPath, value ? "true" : "false") { }
        public ExtendedProperty(ExtendedPropertyPath propertyPath, DateTime value) : this(propertyPath, value.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture)) { }
        public ExtendedProperty(ExtendedPropertyPath propertyPath, byte[] value) : this(propertyPath, value == null ? null : Convert.ToBase64String(value)) { }
        public ExtendedProperty(ExtendedPropertyPath propertyPath, IList<string> values) { PropertyPath = propertyPath; Values = new List<string>(values ?? new List<string>()); }
        public new ExtendedPropertyPath PropertyPath { get => base.PropertyPath as ExtendedPropertyPath; set => base.PropertyPath = value; }
        public new string Value { get => base.Value as string; set => base.Value = value; }
        public IList<string> Values { get; set; } = new List<string>();
        public override string ToString() => Value;
    }

    public class ExtendedPropertyList : List<ExtendedProperty>
    {
        public ExtendedPropertyList() { }
        public ExtendedPropertyList(IEnumerable<ExtendedProperty> items) : base(items) { }

        /// <summary>The property stored under the path, or null.</summary>
        public ExtendedProperty this[ExtendedPropertyPath path] => this.LastOrDefault(p => p.PropertyPath != null && path != null && p.PropertyPath.Key == path.Key);

        public void Set(ExtendedProperty property)
        {
            RemoveAll(p => p.PropertyPath?.Key == property.PropertyPath?.Key);
            Add(property);
        }
    }

    /// <summary>A value for one property, used by item and folder changes.</summary>
    public class Property
    {
        public Property() { }
        public Property(PropertyPath propertyPath, object value) { PropertyPath = propertyPath; Value = value; }
        public PropertyPath PropertyPath { get; set; }
        public object Value { get; set; }
    }

    public static class MapiPropertyTag
    {
        public static readonly PropertyTag PR_MESSAGE_CLASS = new PropertyTag(0x001A, MapiPropertyType.String);
        public static readonly PropertyTag PR_SUBJECT = new PropertyTag(0x0037, MapiPropertyType.String);
        public static readonly PropertyTag PR_CLIENT_SUBMIT_TIME = new PropertyTag(0x0039, MapiPropertyType.SystemTime);
        public static readonly PropertyTag PR_MESSAGE_DELIVERY_TIME = new PropertyTag(0x0E06, MapiPropertyType.SystemTime);
        public static readonly PropertyTag PR_MESSAGE_FLAGS = new PropertyTag(0x0E07, MapiPropertyType.Integer);
        public static readonly PropertyTag PR_INTERNET_MESSAGE_ID = new PropertyTag(0x1035, MapiPropertyType.String);
        public static readonly PropertyTag PR_FLAG_STATUS = new PropertyTag(0x1090, MapiPropertyType.Integer);
        public static readonly PropertyTag PR_FLAG_COMPLETE = new PropertyTag(0x1091, MapiPropertyType.SystemTime);
    }

    internal static class Paths
    {
        public static PropertyPath P(string name) => new PropertyPath(name);
    }

    public static class ItemPropertyPath
    {
        public static readonly PropertyPath ItemId = Paths.P("item:ItemId");
        public static readonly PropertyPath ItemClass = Paths.P("item:ItemClass");
        public static readonly PropertyPath Subject = Paths.P("item:Subject");
        public static readonly PropertyPath DisplayName = Paths.P("folder:DisplayName");
        public static readonly PropertyPath CreatedTime = Paths.P("item:DateTimeCreated");
        public static readonly PropertyPath HasAttachments = Paths.P("item:HasAttachments");
        public static readonly PropertyPath Size = Paths.P("item:Size");
        public static readonly PropertyPath Body = Paths.P("item:Body");
        public static readonly PropertyPath Categories = Paths.P("item:Categories");
        public static readonly PropertyPath ParentFolderId = Paths.P("item:ParentFolderId");
        public static IList<PropertyPath> AllPropertyPaths => new List<PropertyPath> { ItemId, ItemClass, Subject, CreatedTime, HasAttachments, Size, Body, Categories, ParentFolderId };
    }

    public static class MessagePropertyPath
    {
        public static readonly PropertyPath From = Paths.P("message:From");
        public static readonly PropertyPath ToRecipients = Paths.P("message:ToRecipients");
        public static readonly PropertyPath CcRecipients = Paths.P("message:CcRecipients");
        public static readonly PropertyPath BccRecipients = Paths.P("message:BccRecipients");
        public static readonly PropertyPath InternetMessageId = Paths.P("message:InternetMessageId");
        public static readonly PropertyPath InReplyTo = Paths.P("item:InReplyTo");
        public static readonly PropertyPath IsDraft = Paths.P("item:IsDraft");
        public static readonly PropertyPath IsRead = Paths.P("message:IsRead");
        public static readonly PropertyPath SentTime = Paths.P("item:DateTimeSent");
        public static readonly PropertyPath ReceivedTime = Paths.P("item:DateTimeReceived");
        public static readonly PropertyTag MessageFlags = MapiPropertyTag.PR_MESSAGE_FLAGS;
        public static readonly PropertyTag FlagStatus = MapiPropertyTag.PR_FLAG_STATUS;
        public static readonly PropertyId StartDate = new PropertyId(0x8104, StandardPropertySet.Task, MapiPropertyType.SystemTime);
        public static readonly PropertyId DueDate = new PropertyId(0x8105, StandardPropertySet.Task, MapiPropertyType.SystemTime);
        public static IList<PropertyPath> AllPropertyPaths => ItemPropertyPath.AllPropertyPaths.Concat(new[] { From, ToRecipients, CcRecipients, BccRecipients, InternetMessageId, InReplyTo, IsDraft, IsRead, SentTime, ReceivedTime }).ToList();
        /// <summary>The paths read for a message's headers and content.</summary>
        public static IList<PropertyPath> CmtPropertyPaths => AllPropertyPaths;
    }

    public static class AppointmentPropertyPath
    {
        public static readonly PropertyPath StartTime = Paths.P("calendar:Start");
        public static readonly PropertyPath EndTime = Paths.P("calendar:End");
        public static readonly PropertyPath IsRecurring = Paths.P("calendar:IsRecurring");
        public static readonly PropertyPath IsMeeting = Paths.P("calendar:IsMeeting");
        public static readonly PropertyPath InstanceType = Paths.P("calendar:CalendarItemType");
        public static readonly PropertyPath Location = Paths.P("calendar:Location");
        public static IList<PropertyPath> AllPropertyPaths => ItemPropertyPath.AllPropertyPaths.Concat(new[] { StartTime, EndTime, IsRecurring, IsMeeting, InstanceType, Location }).ToList();
    }

    public static class ContactPropertyPath
    {
        public static readonly PropertyPath DisplayName = Paths.P("contacts:DisplayName");
        public static readonly PropertyPath EmailAddresses = Paths.P("contacts:EmailAddresses");
        public static IList<PropertyPath> AllPropertyPaths => ItemPropertyPath.AllPropertyPaths.Concat(new[] { DisplayName, EmailAddresses }).ToList();
    }

    public static class TaskPropertyPath
    {
        public static readonly PropertyPath Status = Paths.P("task:Status");
        public static readonly PropertyPath DueDate = Paths.P("task:DueDate");
        public static readonly PropertyPath StartDate = Paths.P("task:StartDate");
        public static IList<PropertyPath> AllPropertyPaths => ItemPropertyPath.AllPropertyPaths.Concat(new[] { Status, DueDate, StartDate }).ToList();
    }

    public static class FolderPropertyPath
    {
        public static readonly PropertyPath FolderId = Paths.P("folder:FolderId");
        public static readonly PropertyPath DisplayName = Paths.P("folder:DisplayName");
        public static readonly PropertyPath FolderClass = Paths.P("folder:FolderClass");
        public static readonly PropertyPath ParentFolderId = Paths.P("folder:ParentFolderId");
        public static readonly PropertyPath TotalCount = Paths.P("folder:TotalCount");
        public static readonly PropertyPath ChildFolderCount = Paths.P("folder:ChildFolderCount");
        public static readonly PropertyPath PermissionSet = Paths.P("folder:PermissionSet");
        public static IList<PropertyPath> AllPropertyPaths => new List<PropertyPath> { FolderId, DisplayName, FolderClass, ParentFolderId, TotalCount, ChildFolderCount };
    }
}
