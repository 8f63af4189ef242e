// Stand-in for Independentsoft.Exchange (EWS client): items (messages, appointments, contacts,
// tasks, notes, distribution lists), bodies and attachments. Items are plain data; the Service
// keeps them in the local store as JSON.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;

namespace Independentsoft.Exchange
{
    public enum BodyType { Text, Html, Rtf, Best, All, Plain }
    public enum Importance { Low, Normal, High }
    public enum Sensitivity { Normal, Personal, Private, Confidential }
    public enum ResponseType { Unknown, Organizer, Tentative, Accept, Accepted, Decline, Declined, NoResponseReceived, NotResponded }
    public enum BusyStatus { Free, Tentative, Busy, OutOfOffice, WorkingElsewhere }
    public enum LegacyFreeBusy { Free, Tentative, Busy, OutOfOffice, WorkingElsewhere, NoData, Away }
    public enum InstanceType { Single, Occurrence, Exception, RecurringMaster }
    public enum TaskStatus { NotStarted, InProgress, Completed, WaitingOnOthers, Deferred }
    public enum FlagStatus { NotFlagged, Complete, Marked, Flagged }
    public enum FileAsMapping { None, LastCommaFirst, FirstSpaceLast, Company, LastCommaFirstCompany, CompanyLastFirst, LastFirst, LastFirstCompany, CompanyLastCommaFirst, LastFirstSuffix, LastSpaceFirstCompany, CompanyLastSpaceFirst, LastSpaceFirst, DisplayName, FirstName, LastFirstMiddleSuffix, LastName, Empty }

    public class Body
    {
        public Body() { }
        public Body(string text) { Text = text; }
        public Body(string text, BodyType type) { Text = text; Type = type; }
        public string Text { get; set; }
        public BodyType Type { get; set; } = BodyType.Text;
        public override string ToString() => Text;
    }

    public class MimeContent
    {
        public MimeContent() { }
        public MimeContent(byte[] bytes) { Bytes = bytes; }
        public byte[] Bytes { get; set; }
        public string CharacterSet { get; set; }
    }

    public class InternetHeader
    {
        public InternetHeader() { }
        public InternetHeader(string name, string value) { Name = name; Value = value; }
        public string Name { get; set; }
        public string Value { get; set; }
    }

    [JsonObject(ItemTypeNameHandling = TypeNameHandling.Auto)]
    public class Item
    {
        public Item() { }
        public ItemId ItemId { get; set; }
        public FolderId ParentFolderId { get; set; }
        public string ItemClass { get; set; } = "IPM";
        public string Subject { get; set; }
        public string DisplayName { get; set; }
        /// <summary>The MAPI entry id, in hex.</summary>
        public string EntryId { get; set; }
        public Body Body { get; set; }
        public string BodyPlainText { get => Body == null ? null : Body.Type == BodyType.Html ? HtmlText.ToPlain(Body.Text) : Body.Text; }
        public string BodyHtmlText { get => Body == null ? null : Body.Type == BodyType.Html ? Body.Text : System.Net.WebUtility.HtmlEncode(Body.Text ?? ""); }
        public Body UniqueBody { get; set; }
        public IList<string> Categories { get; set; } = new List<string>();
        public Importance Importance { get; set; } = Importance.Normal;
        public Sensitivity Sensitivity { get; set; } = Sensitivity.Normal;
        public int Size { get; set; }
        public DateTime CreatedTime { get; set; }
        public DateTime LastModifiedTime { get; set; }
        public DateTime ReceivedTime { get; set; }
        public DateTime SentTime { get; set; }
        public DateTime ReminderDueBy { get; set; }
        public bool ReminderIsSet { get; set; }
        public int ReminderMinutesBeforeStart { get; set; }
        public bool HasAttachments { get => Attachments.Count > 0 || hasAttachments; set => hasAttachments = value; }
        private bool hasAttachments;
        public bool IsDraft { get; set; }
        public bool IsSubmitted { get; set; }
        public bool IsResend { get; set; }
        public bool IsUnmodified { get; set; }
        public bool IsAssociated { get; set; }
        public string InReplyTo { get; set; }
        public string DisplayTo { get; set; }
        public string DisplayCc { get; set; }
        public string Culture { get; set; }
        public string LastModifiedName { get; set; }
        public string ConversationId { get; set; }
        public IList<AttachmentInfo> Attachments { get; set; } = new List<AttachmentInfo>();
        public IList<InternetHeader> InternetMessageHeaders { get; set; } = new List<InternetHeader>();
        public ExtendedPropertyList ExtendedProperties { get; set; } = new ExtendedPropertyList();
        public MimeContent MimeContent { get; set; }

        /// <summary>The value a property path selects: an extended property, or the member the
        /// path names ("item:Subject" gives Subject).</summary>
        internal object GetValue(PropertyPath path)
        {
            if (path is ExtendedPropertyPath ext)
            {
                if (ext is PropertyTag tag && tag.Tag == 0x001A) return ItemClass;
                if (ext is PropertyTag tag2 && tag2.Tag == 0x0037) return Subject;
                return ExtendedProperties[ext]?.Value;
            }
            return Members.Get(this, path);
        }

        internal void SetValue(PropertyPath path, object value)
        {
            if (path is ExtendedPropertyPath ext)
            {
                ExtendedProperties.Set(value is ExtendedProperty ep ? ep : new ExtendedProperty(ext, Members.Text(value)));
                return;
            }
            Members.Set(this, path, value);
        }
    }

    public class Message : Item
    {
        public Message() { ItemClass = "IPM.Note"; }
        public Message(MimeContent mimeContent) : this() { MimeContent = mimeContent; }
        public Mailbox From { get; set; }
        public Mailbox Sender { get; set; }
        public IList<Mailbox> ToRecipients { get; set; } = new List<Mailbox>();
        public IList<Mailbox> CcRecipients { get; set; } = new List<Mailbox>();
        public IList<Mailbox> BccRecipients { get; set; } = new List<Mailbox>();
        public IList<Mailbox> ReplyTo { get; set; } = new List<Mailbox>();
        public string InternetMessageId { get; set; }
        public string References { get; set; }
        public bool IsRead { get; set; }
        public bool IsReadReceiptRequested { get; set; }
        public bool IsDeliveryReceiptRequested { get; set; }
        public FlagStatus FlagStatus { get; set; }
        public DateTime FlagCompleteTime { get; set; }
        public IList<MessageFlag> MessageFlags { get; set; } = new List<MessageFlag>();
    }

    public enum MessageFlag { Read = 0x1, Draft = 0x8, NonUpload = 0x2000 }

    public class Appointment : Item
    {
        public Appointment() { ItemClass = "IPM.Appointment"; }
        public Appointment(string subject) : this() { Subject = subject; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public DateTime OriginalStartTime { get; set; }
        public string Location { get; set; }
        public bool IsAllDayEvent { get; set; }
        public LegacyFreeBusy LegacyFreeBusyStatus { get; set; } = LegacyFreeBusy.Busy;
        public Mailbox Organizer { get; set; }
        public IList<Attendee> RequiredAttendees { get; set; } = new List<Attendee>();
        public IList<Attendee> OptionalAttendees { get; set; } = new List<Attendee>();
        public IList<Attendee> Resources { get; set; } = new List<Attendee>();
        public Recurrence Recurrence { get; set; }
        public bool IsRecurring { get => Recurrence != null || isRecurring; set => isRecurring = value; }
        private bool isRecurring;
        public bool IsMeeting { get; set; }
        public bool IsCancelled { get; set; }
        public bool IsResponseRequested { get; set; }
        public bool AllowNewTimeProposal { get; set; } = true;
        public InstanceType InstanceType { get; set; }
        public ResponseType MyResponseType { get; set; }
        public string Uid { get; set; }
        public string RecurrenceId { get; set; }
        public TimeZoneDefinition StartTimeZone { get; set; }
        public TimeZoneDefinition EndTimeZone { get; set; }
        public TimeZone MeetingTimeZone { get; set; }
        /// <summary>The zone's display name, as older servers send it.</summary>
        public string TimeZone { get; set; }
        public ResponseType MyResponse { get => MyResponseType; set => MyResponseType = value; }
        public BusyStatus BusyStatus { get; set; } = BusyStatus.Busy;
        /// <summary>Bit 1: a meeting; bit 2: received (the mailbox is not the organizer).</summary>
        public int State { get => AppointmentState; set => AppointmentState = value; }
        public int AppointmentSequenceNumber { get; set; }
        public int AppointmentState { get; set; }
        public IList<Occurrence> ModifiedOccurrences { get; set; } = new List<Occurrence>();
        public IList<DeletedOccurrence> DeletedOccurrences { get; set; } = new List<DeletedOccurrence>();
        public string NetShowUrl { get; set; }
    }

    public class Occurrence
    {
        public ItemId ItemId { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public DateTime OriginalStartTime { get; set; }
    }

    /// <summary>A cancelled occurrence of a recurring appointment (its start time).</summary>
    public class DeletedOccurrence
    {
        public DateTime StartTime { get; set; }
    }

    public class Attendee
    {
        public Attendee() { }
        public Attendee(string emailAddress) { Mailbox = new Mailbox(emailAddress); }
        public Attendee(string emailAddress, ResponseType responseType) { Mailbox = new Mailbox(emailAddress); ResponseType = responseType; }
        public Attendee(string emailAddress, string name, ResponseType responseType) { Mailbox = new Mailbox(emailAddress, name); ResponseType = responseType; }
        public Attendee(Mailbox mailbox) { Mailbox = mailbox; }
        public Attendee(Mailbox mailbox, ResponseType responseType) { Mailbox = mailbox; ResponseType = responseType; }
        public Mailbox Mailbox { get; set; }
        public ResponseType ResponseType { get; set; }
        public DateTime LastResponseTime { get; set; }
    }

    public class CompleteName
    {
        public string Title { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string Suffix { get; set; }
        public string Initials { get; set; }
        public string FullName { get; set; }
        public string Nickname { get; set; }
        public string YomiFirstName { get; set; }
        public string YomiLastName { get; set; }
    }

    public class Contact : Item
    {
        public Contact() { ItemClass = "IPM.Contact"; }
        public string FileAs { get; set; }
        public FileAsMapping FileAsMapping { get; set; }
        public string GivenName { get; set; }
        public string MiddleName { get; set; }
        public string Surname { get; set; }
        public string Nickname { get; set; }
        public string Initials { get; set; }
        public string Generation { get; set; }
        public string Title { get; set; }
        public CompleteName CompleteName { get; set; } = new CompleteName();
        public string CompanyName { get; set; }
        public string Department { get; set; }
        public string JobTitle { get; set; }
        public string OfficeLocation { get; set; }
        public string Profession { get; set; }
        public string Manager { get; set; }
        public string AssistantName { get; set; }
        public string SpouseName { get; set; }
        public string BusinessHomePage { get; set; }
        public string PersonalHomePage { get; set; }
        public DateTime Birthday { get; set; }
        public DateTime WeddingAnniversary { get; set; }
        public string Email1Address { get; set; }
        public string Email1DisplayName { get; set; }
        public string Email1DisplayAs { get; set; }
        public string Email1Type { get; set; }
        public string Email2Address { get; set; }
        public string Email2DisplayName { get; set; }
        public string Email2DisplayAs { get; set; }
        public string Email2Type { get; set; }
        public string Email3Address { get; set; }
        public string Email3DisplayName { get; set; }
        public string Email3DisplayAs { get; set; }
        public string Email3Type { get; set; }
        public string InstantMessengerAddress1 { get; set; }
        public string InstantMessengerAddress2 { get; set; }
        public string InstantMessengerAddress3 { get; set; }
        public string BusinessPhone { get; set; }
        public string BusinessPhone2 { get; set; }
        public string BusinessFax { get; set; }
        public string HomePhone { get; set; }
        public string HomePhone2 { get; set; }
        public string HomeFax { get; set; }
        public string MobilePhone { get; set; }
        public string CarPhone { get; set; }
        public string CallbackPhone { get; set; }
        public string CompanyPhone { get; set; }
        public string AssistantPhone { get; set; }
        public string OtherPhone { get; set; }
        public string OtherFax { get; set; }
        public string Pager { get; set; }
        public string PrimaryPhone { get; set; }
        public string RadioPhone { get; set; }
        public string Telex { get; set; }
        public string BusinessAddressStreet { get; set; }
        public string BusinessAddressCity { get; set; }
        public string BusinessAddressState { get; set; }
        public string BusinessAddressPostalCode { get; set; }
        public string BusinessAddressCountry { get; set; }
        public string HomeAddressStreet { get; set; }
        public string HomeAddressCity { get; set; }
        public string HomeAddressState { get; set; }
        public string HomeAddressPostalCode { get; set; }
        public string HomeAddressCountry { get; set; }
        public string OtherAddressStreet { get; set; }
        public string OtherAddressCity { get; set; }
        public string OtherAddressState { get; set; }
        public string OtherAddressPostalCode { get; set; }
        public string OtherAddressCountry { get; set; }
        public string BusinessAddress { get; set; }
        public string HomeAddress { get; set; }
        public string OtherAddress { get; set; }
        public string OutlookHomepage { get; set; }
        public bool HasPicture { get; set; }
    }

    public class Task : Item
    {
        public Task() { ItemClass = "IPM.Task"; }
        public DateTime StartDate { get; set; }
        public DateTime DueDate { get; set; }
        public DateTime CompleteDate { get; set; }
        public TaskStatus Status { get; set; }
        public bool IsComplete { get => Status == TaskStatus.Completed; set { if (value) Status = TaskStatus.Completed; } }
        public double PercentComplete { get; set; }
        public string Owner { get; set; }
        public string Delegator { get; set; }
        public string Mileage { get; set; }
        public string BillingInformation { get; set; }
        public IList<string> Companies { get; set; } = new List<string>();
        public IList<string> Contacts { get; set; } = new List<string>();
        public TaskRecurrence Recurrence { get; set; }
        public bool IsRecurring { get => Recurrence != null || isRecurring; set => isRecurring = value; }
        private bool isRecurring;
        public int ActualWork { get; set; }
        public int TotalWork { get; set; }
        public string Comment { get; set; }
        public bool IsTeamTask { get; set; }
        /// <summary>Outlook task priority: 0 low, 1 normal, 2 high.</summary>
        public int Priority { get; set; } = 1;
        public DateTime ReminderTime { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public bool IsPrivate { get => Sensitivity == Sensitivity.Private; set { if (value) Sensitivity = Sensitivity.Private; else if (Sensitivity == Sensitivity.Private) Sensitivity = Sensitivity.Normal; } }
        /// <summary>PidLidCommonStart/PidLidCommonEnd (Outlook keeps them equal to start/due).</summary>
        public DateTime CommonStartDate { get; set; }
        public DateTime CommonEndDate { get; set; }
    }

    public class Note : Item
    {
        public Note() { ItemClass = "IPM.StickyNote"; }
        public int Color { get; set; } = 3;
        public int Width { get; set; } = 200;
        public int Height { get; set; } = 166;
        public int Left { get; set; }
        public int Top { get; set; }
    }

    public class DistributionList : Item
    {
        public DistributionList() { ItemClass = "IPM.DistList"; }
        public string FileAs { get; set; }
        public IList<Mailbox> Members { get; set; } = new List<Mailbox>();
    }

    /// <summary>What an item says about one of its attachments.</summary>
    public class AttachmentInfo
    {
        public AttachmentInfo() { }
        public AttachmentInfo(string id) { Id = id; }
        public string Id { get; set; }
        public string Name { get; set; }
        public string ContentType { get; set; }
        public string ContentId { get; set; }
        public int Size { get; set; }
        public bool IsInline { get; set; }
        public bool IsItem { get; set; }
        public DateTime LastModifiedTime { get; set; }
    }

    public enum AttachmentShape { Default, AllProperties }

    [JsonObject(ItemTypeNameHandling = TypeNameHandling.Auto)]
    public abstract class Attachment
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string ContentType { get; set; }
        public string ContentId { get; set; }
        public string ContentLocation { get; set; }
        public bool IsInline { get; set; }
        public int Size { get; set; }
        public DateTime LastModifiedTime { get; set; }
        public AttachmentId AttachmentId => Id == null ? null : new AttachmentId(Id);
    }

    public class FileAttachment : Attachment
    {
        public FileAttachment() { }
        public FileAttachment(byte[] content, string fileName) { Content = content; Name = fileName; Size = content?.Length ?? 0; }
        public FileAttachment(string filePath) : this(System.IO.File.ReadAllBytes(filePath), System.IO.Path.GetFileName(filePath)) { }
        public byte[] Content { get; set; }
        public bool IsContactPhoto { get; set; }
    }

    public class ItemAttachment : Attachment
    {
        public ItemAttachment() { }
        public ItemAttachment(Item item) { Item = item; Name = item?.Subject; }
        [JsonProperty(TypeNameHandling = TypeNameHandling.Auto)]
        public Item Item { get; set; }
    }

    internal static class HtmlText
    {
        public static string ToPlain(string html)
        {
            if (html == null) return null;
            var s = System.Text.RegularExpressions.Regex.Replace(html, "<(br|/p|/div)[^>]*>", "\n", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            s = System.Text.RegularExpressions.Regex.Replace(s, "<[^>]+>", "");
            return System.Net.WebUtility.HtmlDecode(s);
        }
    }

    /// <summary>Reads and writes an item's or folder's own members by the name a path gives.</summary>
    internal static class Members
    {
        private static readonly Dictionary<string, string> Aliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "DateTimeCreated", "CreatedTime" }, { "DateTimeSent", "SentTime" }, { "DateTimeReceived", "ReceivedTime" },
            { "Start", "StartTime" }, { "End", "EndTime" }, { "CalendarItemType", "InstanceType" },
        };

        private static System.Reflection.PropertyInfo Find(object target, PropertyPath path)
        {
            var name = path?.Member;
            if (name == null) return null;
            if (Aliases.TryGetValue(name, out var alias)) name = alias;
            return target.GetType().GetProperty(name);
        }

        public static object Get(object target, PropertyPath path) => Find(target, path)?.GetValue(target, null);

        public static void Set(object target, PropertyPath path, object value)
        {
            var p = Find(target, path);
            if (p == null || !p.CanWrite) return;
            if (value != null && !p.PropertyType.IsInstanceOfType(value))
            {
                var t = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                value = t.IsEnum ? Enum.Parse(t, value.ToString(), true) : Convert.ChangeType(value, t, CultureInfo.InvariantCulture);
            }
            p.SetValue(target, value, null);
        }

        public static string Text(object value)
        {
            switch (value)
            {
                case null: return null;
                case DateTime d: return d.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
                case byte[] b: return Convert.ToBase64String(b);
                case bool b: return b ? "true" : "false";
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                default: return value.ToString();
            }
        }
    }
}
