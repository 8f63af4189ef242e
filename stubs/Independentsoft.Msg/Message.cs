// Stand-in for Independentsoft Msg (Independentsoft.Msg.Message): one Outlook item with the
// properties its callers read and write. A plain stand-in: Save writes the item as JSON and
// Message(Stream) reads it back; ConvertToMimeMessage builds the MIME message with MimeKit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MimeKit;
using Newtonsoft.Json;

namespace Independentsoft.Msg
{
    public enum MessageFlag
    {
        Read,
        Resend
    }

    public enum RecipientType
    {
        To,
        Cc,
        Bcc
    }

    public class Recipient
    {
        public string DisplayName { get; set; }
        public string EmailAddress { get; set; }
        public RecipientType RecipientType { get; set; }
    }

    public class Attachment
    {
        public string FileName { get; set; }
        public string LongFileName { get; set; }
        public string ContentId { get; set; }
        public string MimeTag { get; set; }
        public byte[] Data { get; set; }
    }

    public class Message
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind };

        public Message()
        {
        }

        /// <summary>Reads an item that Save wrote.</summary>
        public Message(Stream stream)
        {
            using (var reader = new StreamReader(stream, Encoding.UTF8, true, 4096, true))
            {
                var text = reader.ReadToEnd();
                try
                {
                    JsonConvert.PopulateObject(text, this, Settings);
                }
                catch (JsonException e)
                {
                    throw new FormatException("Not a message item: " + e.Message, e);
                }
            }
        }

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
        public IList<MessageFlag> MessageFlags { get; set; } = new List<MessageFlag>();
        public IList<Recipient> Recipients { get; set; } = new List<Recipient>();
        public IList<Attachment> Attachments { get; set; } = new List<Attachment>();

        /// <summary>Writes the item so that Message(Stream) reads it back.</summary>
        public void Save(Stream stream)
        {
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(this, Formatting.Indented, Settings));
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>The item as a MIME message: addresses, subject, date, Message-ID, bodies and attachments.</summary>
        public Independentsoft.Email.Mime.Message ConvertToMimeMessage()
        {
            var mime = new MimeMessage();
            if (!string.IsNullOrEmpty(TransportMessageHeaders))
            {
                using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(TransportMessageHeaders.TrimEnd() + "\r\n\r\n")))
                {
                    try
                    {
                        foreach (var header in HeaderList.Load(ms))
                            if (!header.Field.StartsWith("Content-", StringComparison.OrdinalIgnoreCase) && !header.Field.Equals("MIME-Version", StringComparison.OrdinalIgnoreCase))
                                mime.Headers.Add(header);
                    }
                    catch (FormatException)
                    {
                        // headers that do not parse are left out; the item's own fields follow
                    }
                }
            }

            if (!string.IsNullOrEmpty(SenderEmailAddress))
            {
                mime.From.Clear();
                mime.From.Add(new MailboxAddress(SenderName ?? string.Empty, SenderEmailAddress));
            }

            var byType = Recipients.Where(r => r != null && !string.IsNullOrEmpty(r.EmailAddress)).ToLookup(r => r.RecipientType);
            if (byType.Any())
            {
                Fill(mime.To, byType[RecipientType.To]);
                Fill(mime.Cc, byType[RecipientType.Cc]);
                Fill(mime.Bcc, byType[RecipientType.Bcc]);
            }

            if (Subject != null) mime.Subject = Subject;
            if (!string.IsNullOrEmpty(InternetMessageId)) mime.MessageId = InternetMessageId.Trim().TrimStart('<').TrimEnd('>');

            var date = ClientSubmitTime != DateTime.MinValue ? ClientSubmitTime
                : MessageDeliveryTime != DateTime.MinValue ? MessageDeliveryTime : CreationTime;
            if (date != DateTime.MinValue) mime.Date = new DateTimeOffset(date.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(date, DateTimeKind.Utc) : date);
            else if (string.IsNullOrEmpty(TransportMessageHeaders)) mime.Headers.RemoveAll(HeaderId.Date);

            var builder = new BodyBuilder { TextBody = Body, HtmlBody = BodyHtmlText };
            foreach (var a in Attachments.Where(a => a?.Data != null))
            {
                var name = a.LongFileName ?? a.FileName ?? "attachment";
                var contentType = ContentType.Parse(string.IsNullOrEmpty(a.MimeTag) ? MimeTypes.GetMimeType(name) : a.MimeTag);
                if (!string.IsNullOrEmpty(a.ContentId) && BodyHtmlText != null)
                {
                    var linked = builder.LinkedResources.Add(name, a.Data, contentType);
                    linked.ContentId = a.ContentId.Trim().TrimStart('<').TrimEnd('>');
                }
                else builder.Attachments.Add(name, a.Data, contentType);
            }
            mime.Body = builder.ToMessageBody();

            return new Independentsoft.Email.Mime.Message(mime);
        }

        private static void Fill(InternetAddressList list, IEnumerable<Recipient> recipients)
        {
            list.Clear();
            foreach (var r in recipients) list.Add(new MailboxAddress(r.DisplayName ?? string.Empty, r.EmailAddress));
        }
    }
}
