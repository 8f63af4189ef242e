// Stand-in for the Google Data (GData) client library: the gd: extension elements (Google.GData.Extensions),
// contacts (Google.GData.Contacts), access control lists (Google.GData.AccessControl) and the Apps mail
// migration/groups feeds (Google.GData.Apps...). Entries are plain objects stored by Google.GData.Client.Service.
using System;
using System.Collections.Generic;
using System.Linq;
using Google.GData.Client;

namespace Google.GData.Extensions
{
    public abstract class SimpleElement : IExtensionElementFactory
    {
        protected SimpleElement() { }
        protected SimpleElement(string name, string prefix, string ns) { XmlName = name; XmlPrefix = prefix; XmlNameSpace = ns; }
        protected SimpleElement(string name, string prefix, string ns, string value) : this(name, prefix, ns) { Value = value; }
        public string XmlName { get; set; }
        public string XmlNameSpace { get; set; }
        public string XmlPrefix { get; set; }
        public virtual string Value { get; set; }
    }

    public abstract class CommonAttributes : SimpleElement
    {
        protected CommonAttributes(string name) : base(name, "gd", "http://schemas.google.com/g/2005") { }
        public string Rel { get; set; }
        public string Label { get; set; }
        public bool Primary { get; set; }
    }

    public class ExtendedProperty : SimpleElement
    {
        public ExtendedProperty() : base("extendedProperty", "gd", "http://schemas.google.com/g/2005") { }
        public ExtendedProperty(string value, string name) : this() { Value = value; Name = name; }
        public string Name { get; set; }
    }

    public class EMail : CommonAttributes
    {
        public EMail() : base("email") { }
        public EMail(string address) : this() { Address = address; }
        public EMail(string address, string rel) : this(address) { Rel = rel; }
        public string Address { get => Value; set => Value = value; }
        public string DisplayName { get; set; }
    }

    public class PhoneNumber : CommonAttributes
    {
        public PhoneNumber() : base("phoneNumber") { }
        public PhoneNumber(string number) : this() { Value = number; }
        public string Uri { get; set; }
    }

    public class IMAddress : CommonAttributes
    {
        public IMAddress() : base("im") { }
        public IMAddress(string address) : this() { Address = address; }
        public string Address { get => Value; set => Value = value; }
        public string Protocol { get; set; }
    }

    public class StructuredPostalAddress : CommonAttributes
    {
        public StructuredPostalAddress() : base("structuredPostalAddress") { }
        public string Street { get; set; }
        public string City { get; set; }
        public string Region { get; set; }
        public string Postcode { get; set; }
        public string Country { get; set; }
        public string Pobox { get; set; }
        public string Neighborhood { get; set; }
        public string Subregion { get; set; }
        public string Housename { get; set; }
        public string Agent { get; set; }
        public string FormattedAddress { get; set; }
        public string Usage { get; set; }
    }

    public class Organization : CommonAttributes
    {
        public Organization() : base("organization") { }
        public string Name { get; set; }
        public string Title { get; set; }
        public string Department { get; set; }
        public string JobDescription { get; set; }
        public string Symbol { get; set; }
        public string Location { get; set; }
    }

    public class Name : SimpleElement
    {
        public Name() : base("name", "gd", "http://schemas.google.com/g/2005") { }
        public string FullName { get; set; }
        public string GivenName { get; set; }
        public string FamilyName { get; set; }
        public string AdditionalName { get; set; }
        public string NamePrefix { get; set; }
        public string NameSuffix { get; set; }
    }

    public class Where : SimpleElement
    {
        public Where() : base("where", "gd", "http://schemas.google.com/g/2005") { }
        public Where(string rel, string label, string value) : this() { Rel = rel; Label = label; ValueString = value; }
        public string Rel { get; set; }
        public string Label { get; set; }
        public string ValueString { get; set; }
    }

    public class When : SimpleElement
    {
        public When() : base("when", "gd", "http://schemas.google.com/g/2005") { }
        public When(DateTime start, DateTime end) : this() { StartTime = start; EndTime = end; }
        public When(DateTime start, DateTime end, bool allDay) : this(start, end) { AllDay = allDay; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public bool AllDay { get; set; }
        public List<Reminder> Reminders { get; } = new List<Reminder>();
    }

    public class Reminder : SimpleElement
    {
        public enum ReminderMethod { unspecified, alert, all, email, none, sms }
        public Reminder() : base("reminder", "gd", "http://schemas.google.com/g/2005") { }
        public int Minutes { get; set; }
        public int Hours { get; set; }
        public int Days { get; set; }
        public ReminderMethod Method { get; set; }
        public DateTime AbsoluteTime { get; set; }
    }

    public class Recurrence : SimpleElement
    {
        public Recurrence() : base("recurrence", "gd", "http://schemas.google.com/g/2005") { }
    }

    public class Who : SimpleElement
    {
        public Who() : base("who", "gd", "http://schemas.google.com/g/2005") { }
        public string Email { get; set; }
        public string ValueString { get; set; }
        public string Rel { get; set; }
        public AttendeeStatus Attendee_Status { get; set; }
        public string Attendee_Type { get; set; }

        public class AttendeeStatus : SimpleElement
        {
            public AttendeeStatus() : base("attendeeStatus", "gd", "http://schemas.google.com/g/2005") { }
        }
    }

    public class GroupMembership : SimpleElement
    {
        public GroupMembership() : base("groupMembershipInfo", "gContact", "http://schemas.google.com/contact/2008") { }
        public string HRef { get; set; }
        public bool Deleted { get; set; }
    }

    public class Deleted : SimpleElement
    {
        public Deleted() : base("deleted", "gd", "http://schemas.google.com/g/2005") { }
    }
}

namespace Google.GData.Contacts
{
    using Google.GData.Extensions;

    public class UserDefinedField : SimpleElement
    {
        public UserDefinedField() : base("userDefinedField", "gContact", ContactsNameTable.NSContacts) { }
        public UserDefinedField(string value, string key) : this() { Value = value; Key = key; }
        public string Key { get; set; }
    }

    public class Website : CommonAttributes
    {
        public Website() : base("website") { }
        public string Href { get => Value; set => Value = value; }
    }

    public class Relation : CommonAttributes
    {
        public Relation() : base("relation") { }
    }

    public class Event : CommonAttributes
    {
        public Event() : base("event") { }
        public When When { get; set; }
    }

    public static class ContactsNameTable
    {
        public const string NSContacts = "http://schemas.google.com/contact/2008";
    }

    /// <summary>A contact; its gd: fields are lists the callers fill, stored with the entry.</summary>
    public class ContactEntry : AbstractEntry
    {
        public Name Name { get; set; }
        public List<EMail> Emails { get; set; } = new List<EMail>();
        public List<PhoneNumber> Phonenumbers { get; set; } = new List<PhoneNumber>();
        public List<StructuredPostalAddress> PostalAddresses { get; set; } = new List<StructuredPostalAddress>();
        public List<Organization> Organizations { get; set; } = new List<Organization>();
        public List<IMAddress> IMs { get; set; } = new List<IMAddress>();
        public List<GroupMembership> GroupMembership { get; set; } = new List<GroupMembership>();
        public List<ExtendedProperty> ExtendedProperties { get; set; } = new List<ExtendedProperty>();
        public List<UserDefinedField> UserDefinedFields { get; set; } = new List<UserDefinedField>();
        public List<Website> Websites { get; set; } = new List<Website>();
        public List<Relation> Relations { get; set; } = new List<Relation>();
        public List<Event> Events { get; set; } = new List<Event>();
        public string Nickname { get; set; }
        public string MaidenName { get; set; }
        public string Occupation { get; set; }
        public string Birthday { get; set; }
        public string Location { get; set; }
        public string Initials { get; set; }
        public string BillingInformation { get; set; }
        public string DirectoryServer { get; set; }
        public string Mileage { get; set; }
        public string ShortName { get; set; }
        public string Subject { get; set; }
        public string Gender { get; set; }
        public string Priority { get; set; }
        public string Sensitivity { get; set; }
        public bool Deleted { get; set; }

        public EMail PrimaryEmail => Emails.FirstOrDefault(e => e.Primary) ?? Emails.FirstOrDefault();
    }

    public class GroupEntry : AbstractEntry
    {
        public string SystemGroup { get; set; }
        public List<ExtendedProperty> ExtendedProperties { get; set; } = new List<ExtendedProperty>();
        public bool Deleted { get; set; }
    }

    public class ContactsFeed : AbstractFeed
    {
        public ContactsFeed(Uri uriBase, Service service) : base(uriBase, service) { }
        public override AtomEntry CreateFeedEntry() => new ContactEntry();
    }

    public class GroupsFeed : AbstractFeed
    {
        public GroupsFeed(Uri uriBase, Service service) : base(uriBase, service) { }
        public override AtomEntry CreateFeedEntry() => new GroupEntry();
    }

    public class ContactsQuery : FeedQuery
    {
        public const string mePerson = "default";
        public ContactsQuery() { }
        public ContactsQuery(string baseUri) : base(baseUri) { }
        public static string CreateContactsUri(string userEmail) => "https://www.google.com/m8/feeds/contacts/" + Uri.EscapeDataString(userEmail ?? mePerson) + "/full";
        public bool ShowDeleted { get; set; }
        public string Group { get; set; }
        public string OrderBy { get; set; }
        public string SortOrder { get; set; }
    }

    public class GroupsQuery : ContactsQuery
    {
        public GroupsQuery() { }
        public GroupsQuery(string baseUri) : base(baseUri) { }
        public static string CreateGroupsUri(string userEmail) => "https://www.google.com/m8/feeds/groups/" + Uri.EscapeDataString(userEmail ?? mePerson) + "/full";
    }

    public class ContactsService : Service
    {
        public const string GContactService = "cp";
        public ContactsService(string applicationName) : base(GContactService, applicationName) { }

        protected override AtomFeed CreateFeed(Uri uri)
            => uri.AbsolutePath.Contains("/groups/") ? (AtomFeed)new GroupsFeed(uri, this) : new ContactsFeed(uri, this);

        public ContactsFeed Query(ContactsQuery query) => (ContactsFeed)Query((FeedQuery)query);
        public GroupsFeed Query(GroupsQuery query) => (GroupsFeed)Query((FeedQuery)query);
    }
}

namespace Google.GData.AccessControl
{
    public class AclScope
    {
        public const string SCOPE_USER = "user";
        public const string SCOPE_GROUP = "group";
        public const string SCOPE_DOMAIN = "domain";
        public const string SCOPE_DEFAULT = "default";
        public AclScope() { }
        public AclScope(string type, string value) { Type = type; Value = value; }
        public string Type { get; set; }
        public string Value { get; set; }
    }

    public class AclRole
    {
        public const string ACL_NONE = "none";
        public const string ACL_CALENDAR_READ = "http://schemas.google.com/gCal/2005#read";
        public const string ACL_CALENDAR_FREEBUSY = "http://schemas.google.com/gCal/2005#freebusy";
        public const string ACL_CALENDAR_EDITOR = "http://schemas.google.com/gCal/2005#editor";
        public const string ACL_CALENDAR_OWNER = "http://schemas.google.com/gCal/2005#owner";
        public AclRole() { }
        public AclRole(string value) { Value = value; }
        public string Value { get; set; }
    }

    public class AclEntry : Google.GData.Client.AbstractEntry
    {
        public AclScope Scope { get; set; }
        public AclRole Role { get; set; }
    }

    public class AclFeed : Google.GData.Client.AbstractFeed
    {
        public AclFeed(Uri uriBase, Google.GData.Client.Service service) : base(uriBase, service) { }
        public override Google.GData.Client.AtomEntry CreateFeedEntry() => new AclEntry();
    }

    public class AclQuery : Google.GData.Client.FeedQuery
    {
        public AclQuery() { }
        public AclQuery(string baseUri) : base(baseUri) { }
    }
}

namespace Google.GData.Extensions.Apps
{
    using Google.GData.Extensions;

    public static class AppsMigrationNameTable
    {
        public const string AppsMigrationNamespace = "http://schemas.google.com/apps/2006";
        /// <summary>Base of the mail item feeds: {base}/{domain}/{user}/mail.</summary>
        public static string AppsMigrationBaseFeedUri { get; set; } = "https://apps-apis.google.com/a/feeds/migration/2.0";
    }

    public class LabelElement : SimpleElement
    {
        public LabelElement() : base("label", "apps", AppsMigrationNameTable.AppsMigrationNamespace) { }
        public LabelElement(string labelName) : this() { LabelName = labelName; }
        public string LabelName { get => Value; set => Value = value; }
        public override bool Equals(object obj) => obj is LabelElement l && l.LabelName == LabelName;
        public override int GetHashCode() => (LabelName ?? string.Empty).GetHashCode();
    }

    public class MailItemPropertyElement : Google.GData.Client.IExtensionElementFactory
    {
        public enum MailItemProperty { IS_DRAFT, IS_INBOX, IS_SENT, IS_STARRED, IS_TRASH, IS_UNREAD, IS_VAULT }

        public MailItemPropertyElement() { }
        public MailItemPropertyElement(MailItemProperty property) { Value = property; }

        public string XmlName => "mailItemProperty";
        public string XmlNameSpace => AppsMigrationNameTable.AppsMigrationNamespace;
        public string XmlPrefix => "apps";
        public MailItemProperty Value { get; set; }

        public static MailItemPropertyElement DRAFT => new MailItemPropertyElement(MailItemProperty.IS_DRAFT);
        public static MailItemPropertyElement INBOX => new MailItemPropertyElement(MailItemProperty.IS_INBOX);
        public static MailItemPropertyElement SENT => new MailItemPropertyElement(MailItemProperty.IS_SENT);
        public static MailItemPropertyElement STARRED => new MailItemPropertyElement(MailItemProperty.IS_STARRED);
        public static MailItemPropertyElement TRASH => new MailItemPropertyElement(MailItemProperty.IS_TRASH);
        public static MailItemPropertyElement UNREAD => new MailItemPropertyElement(MailItemProperty.IS_UNREAD);
        public static MailItemPropertyElement VAULT => new MailItemPropertyElement(MailItemProperty.IS_VAULT);

        public override bool Equals(object obj) => obj is MailItemPropertyElement p && p.Value == Value;
        public override int GetHashCode() => Value.GetHashCode();
    }

    public class Rfc822MsgElement : SimpleElement
    {
        public Rfc822MsgElement() : base("rfc822Msg", "apps", AppsMigrationNameTable.AppsMigrationNamespace) { }
        public Rfc822MsgElement(string message) : this() { Value = message; }
        public Rfc822MsgElement(byte[] message) : this() { Value = System.Text.Encoding.UTF8.GetString(message); }
        /// <summary>The message written as base64 text (Encoding "base64") or as it is.</summary>
        public Rfc822MsgElement(byte[] message, EncodingMethod encoding) : this()
        {
            if (encoding == EncodingMethod.BASE64)
            {
                Value = Convert.ToBase64String(message ?? new byte[0]);
                Encoding = "base64";
            }
            else
            {
                Value = System.Text.Encoding.UTF8.GetString(message ?? new byte[0]);
            }
        }
        public enum EncodingMethod { NONE, BASE64 }
        public string Encoding { get; set; }
    }
}

namespace Google.GData.Apps
{
    public class AppsException : Google.GData.Client.GDataRequestException
    {
        public AppsException() { }
        public AppsException(string errorCode, string invalidInput, string reason) : base(reason)
        {
            ErrorCode = errorCode;
            InvalidInput = invalidInput;
            Reason = reason;
        }

        public string ErrorCode { get; set; }
        public string InvalidInput { get; set; }
        public string Reason { get; set; }
    }
}

namespace Google.GData.Apps.Groups
{
}

namespace Google.GData.Apps.Migration
{
    using Google.GData.Extensions.Apps;

    public class MailItemEntry : Google.GData.Client.AbstractEntry
    {
        public Rfc822MsgElement Rfc822Msg { get; set; }
        public List<MailItemPropertyElement> MailItemProperties { get; set; } = new List<MailItemPropertyElement>();
        public List<LabelElement> Labels { get; set; } = new List<LabelElement>();
    }

    public class MailItemFeed : Google.GData.Client.AbstractFeed
    {
        public MailItemFeed(Uri uriBase, Google.GData.Client.Service service) : base(uriBase, service) { }
        public override Google.GData.Client.AtomEntry CreateFeedEntry() => new MailItemEntry();
    }

    public class MailItemService : Google.GData.Client.Service
    {
        public MailItemService(string domain, string applicationName) : base("apps", applicationName) { Domain = domain; }
        public string Domain { get; }

        protected override Google.GData.Client.AtomFeed CreateFeed(Uri uri) => new MailItemFeed(uri, this);

        public MailItemEntry Insert(string userName, MailItemEntry entry)
            => (MailItemEntry)Insert(new Uri(AppsMigrationNameTable.AppsMigrationBaseFeedUri + "/" + Domain + "/" + userName + "/mail"), entry);
    }
}

namespace Google.GData.Extensions
{
    /// <summary>The rel values of gd: contact fields (phone numbers, addresses, e-mails, IMs).</summary>
    public static class ContactsRelationships
    {
        private const string Base = "http://schemas.google.com/g/2005#";
        public const string IsHome = Base + "home";
        public const string IsWork = Base + "work";
        public const string IsOther = Base + "other";
        public const string IntOther = Base + "other";
        public const string IsMobile = Base + "mobile";
        public const string IsHomeFax = Base + "home_fax";
        public const string IsWorkFax = Base + "work_fax";
        public const string IsOtherFax = Base + "other_fax";
        public const string IsPager = Base + "pager";
        public const string IsCar = Base + "car";
        public const string IsAssistant = Base + "assistant";
        public const string IsCallback = Base + "callback";
        public const string IsCompanyMain = Base + "company_main";
        public const string IsMain = Base + "main";
    }
}
