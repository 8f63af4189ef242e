// Stand-in for Independentsoft Pst (Item and its kinds): the items of a personal-folders file
// with the properties the callers read. Mail items turn into Msg items (GetMessageFile).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace Independentsoft.Pst
{
    public enum Sensitivity { Normal = 0, Personal = 1, Private = 2, Confidential = 3 }

    public enum Importance { Low, Normal, High }

    public enum Priority { Low, Normal, High }

    public enum TaskStatus { NotStarted, InProgress, Completed, WaitingOnOthers, Deferred }

    public enum BusyStatus { Free, Tentative, Busy, OutOfOffice, WorkingElsewhere }

    public enum ResponseStatus { None, Organized, Tentative, Accepted, Declined, NotResponded }

    public enum NoteColor { Blue, Green, Pink, Yellow, White }

    public enum RecipientType { To, Cc, Bcc, Resource }

    public enum AttachmentMethod { AttachByValue, EmailAttachedInMessage }

    public class Recipient
    {
        public string DisplayName { get; set; }
        public string EmailAddress { get; set; }
        public RecipientType RecipientType { get; set; }
    }

    public class Attachment
    {
        public AttachmentMethod Method { get; set; }
        public string FileName { get; set; }
        public string LongFileName { get; set; }
        public string ContentId { get; set; }
        public string MimeTag { get; set; }
        public byte[] Data { get; set; }
        /// <summary>The item attached in the item (Method EmailAttachedInMessage, or a recurrence exception).</summary>
        public Item EmbeddedItem { get; set; }
    }

    public class Item
    {
        public long Id { get; set; }
        public byte[] EntryId { get; set; }
        /// <summary>The id of the folder holding the item.</summary>
        [JsonIgnore]
        public long ParentId { get; internal set; }
        public string MessageClass { get; set; }
        public bool IsHidden { get; set; }
        public bool IsSystem { get; set; }
        public string Subject { get; set; }
        public string InternetMessageId { get; set; }
        public string SenderName { get; set; }
        public string SenderEmailAddress { get; set; }
        public string Body { get; set; }
        public string BodyHtmlText { get; set; }
        public byte[] BodyRtf { get; set; }
        public string TransportMessageHeaders { get; set; }
        public DateTime ClientSubmitTime { get; set; }
        public DateTime MessageDeliveryTime { get; set; }
        public DateTime CreationTime { get; set; }
        public DateTime LastModificationTime { get; set; }
        public bool IsRead { get; set; }
        public IList<string> Categories { get; set; } = new List<string>();
        public IList<Recipient> Recipients { get; set; } = new List<Recipient>();
        public IList<Attachment> Attachments { get; set; } = new List<Attachment>();
        public IList<ExtendedProperty> ExtendedProperties { get; set; } = new List<ExtendedProperty>();

        public bool HasAttachment => Attachments.Count > 0;

        /// <summary>The size of the item: its bodies and attachment data, in bytes.</summary>
        public long Size =>
            Encoding.UTF8.GetByteCount(Body ?? string.Empty) + Encoding.UTF8.GetByteCount(BodyHtmlText ?? string.Empty)
            + (BodyRtf?.Length ?? 0) + Encoding.UTF8.GetByteCount(TransportMessageHeaders ?? string.Empty)
            + Attachments.Sum(a => (long)(a.Data?.Length ?? 0));

        [JsonIgnore]
        internal Encoding Encoding { get; private set; } = Encoding.UTF8;

        internal void Attach(PstFile file, long parentId)
        {
            ParentId = parentId;
            Encoding = file.Encoding;
            foreach (var p in ExtendedProperties) p.Encoding = file.Encoding;
            foreach (var a in Attachments) if (a.EmbeddedItem != null) a.EmbeddedItem.Attach(file, parentId);
        }

        /// <summary>The item as a Msg item, e.g. for converting it to MIME.</summary>
        public Independentsoft.Msg.Message GetMessageFile()
        {
            var message = new Independentsoft.Msg.Message
            {
                Subject = Subject,
                InternetMessageId = InternetMessageId,
                SenderName = SenderName,
                SenderEmailAddress = SenderEmailAddress,
                Body = Body,
                BodyHtmlText = BodyHtmlText,
                BodyRtf = BodyRtf,
                TransportMessageHeaders = TransportMessageHeaders,
                ClientSubmitTime = ClientSubmitTime,
                MessageDeliveryTime = MessageDeliveryTime,
                CreationTime = CreationTime
            };
            if (IsRead) message.MessageFlags.Add(Independentsoft.Msg.MessageFlag.Read);
            foreach (var r in Recipients)
                if (r.RecipientType != RecipientType.Resource)
                    message.Recipients.Add(new Independentsoft.Msg.Recipient { DisplayName = r.DisplayName, EmailAddress = r.EmailAddress, RecipientType = (Independentsoft.Msg.RecipientType)(int)r.RecipientType });
            foreach (var a in Attachments.Where(a => a.Method != AttachmentMethod.EmailAttachedInMessage))
                message.Attachments.Add(new Independentsoft.Msg.Attachment { FileName = a.FileName, LongFileName = a.LongFileName, ContentId = a.ContentId, MimeTag = a.MimeTag, Data = a.Data });
            return message;
        }
    }

    /// <summary>A mail item.</summary>
    public class Message : Item
    {
    }

    public class Appointment : Item
    {
        public byte[] Guid { get; set; }
        public string Location { get; set; }
        public bool IsAllDayEvent { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public Sensitivity Sensitivity { get; set; }
        public ResponseStatus ResponseStatus { get; set; }
        public BusyStatus BusyStatus { get; set; }
        public bool ReminderOverrideDefault { get; set; }
        public int ReminderMinutesBeforeStart { get; set; }
        /// <summary>The time-zone name (a Windows id or display name).</summary>
        public string TimeZone { get; set; }
        public bool IsRecurring { get; set; }
    }

    public class Task : Item
    {
        public int ActualWork { get; set; }
        public int TotalWork { get; set; }
        public string BillingInformation { get; set; }
        public IList<string> Companies { get; set; } = new List<string>();
        public Importance Importance { get; set; }
        public Priority Priority { get; set; }
        public Sensitivity Sensitivity { get; set; }
        public TaskStatus Status { get; set; }
        public bool IsTeamTask { get; set; }
        public string Mileage { get; set; }
        public bool IsReminderSet { get; set; }
        public DateTime ReminderTime { get; set; }
        public bool IsComplete { get; set; }
        public bool IsPrivate { get; set; }
        public double PercentComplete { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime DueDate { get; set; }
        public DateTime DateCompleted { get; set; }
        /// <summary>The recurrence pattern blob; null for a task that does not recur.</summary>
        public byte[] RecurrencePattern { get; set; }
    }

    /// <summary>A sticky note.</summary>
    public class Note : Item
    {
        public int Top { get; set; }
        public int Left { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public NoteColor Color { get; set; }
    }

    public class Contact : Item
    {
        public string DisplayName { get; set; }
        public string GivenName { get; set; }
        public string Surname { get; set; }
        public string CompanyName { get; set; }
        public string JobTitle { get; set; }
        public string Email1Address { get; set; }
        public string Email2Address { get; set; }
        public string BusinessPhone { get; set; }
        public string HomePhone { get; set; }
        public string MobilePhone { get; set; }
    }
}
