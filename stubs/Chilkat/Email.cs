// Stand-in for Chilkat (Email): one e-mail message, held as a MimeKit MimeMessage. Headers,
// addresses, bodies and attachments are read and changed on that message, and GetMimeBinary
// writes it out as real MIME.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using MimeKit;
using MimeKit.Text;

namespace Chilkat
{
    public class Email : IDisposable
    {
        private MimeMessage _message;

        public Email()
        {
            _message = new MimeMessage();
            _message.Date = DateTimeOffset.Now;
        }

        internal Email(MimeMessage message)
        {
            _message = message ?? new MimeMessage();
        }

        internal MimeMessage Message => _message;

        public string LastErrorText { get; private set; } = string.Empty;

        #region Headers

        public string Subject
        {
            get => _message.Subject ?? string.Empty;
            set => _message.Subject = value ?? string.Empty;
        }

        public string Mailer
        {
            get => _message.Headers["X-Mailer"] ?? string.Empty;
            set => SetHeader("X-Mailer", value);
        }

        /// <summary>The Date header as written in the message.</summary>
        public string EmailDateStr => _message.Headers[HeaderId.Date] ?? string.Empty;

        /// <summary>The Date header as a UTC time.</summary>
        public DateTime EmailDate
        {
            get => DateTime.SpecifyKind(_message.Date.UtcDateTime, DateTimeKind.Utc);
            set => _message.Date = value.Kind == DateTimeKind.Unspecified
                ? new DateTimeOffset(DateTime.SpecifyKind(value, DateTimeKind.Utc))
                : new DateTimeOffset(value);
        }

        public CkDateTime GetDt()
        {
            var dt = new CkDateTime();
            dt.Utc = _message.Date.UtcDateTime;
            return dt;
        }

        public bool SetDt(CkDateTime dt)
        {
            if (dt == null) return false;
            _message.Date = new DateTimeOffset(dt.Utc);
            return true;
        }

        /// <summary>The header block of the message (message headers, then the top content headers).</summary>
        public string Header
        {
            get
            {
                var sb = new StringBuilder();
                foreach (var h in AllTopHeaders()) sb.Append(h.Field).Append(": ").Append(h.Value.Trim()).Append("\r\n");
                return sb.ToString();
            }
        }

        public int NumHeaderFields => AllTopHeaders().Count;

        public string GetHeaderFieldName(int index)
        {
            var all = AllTopHeaders();
            return index >= 0 && index < all.Count ? all[index].Field : null;
        }

        public string GetHeaderFieldValue(int index)
        {
            var all = AllTopHeaders();
            return index >= 0 && index < all.Count ? all[index].Value.Trim() : null;
        }

        /// <summary>The value of the first header of that name (case-insensitive), or null if there is none.</summary>
        public string GetHeaderField(string fieldName)
        {
            if (string.IsNullOrEmpty(fieldName)) return null;
            var h = AllTopHeaders().FirstOrDefault(x => string.Equals(x.Field, fieldName, StringComparison.OrdinalIgnoreCase));
            return h?.Value.Trim();
        }

        /// <summary>Adds the header, replacing any header of that name.</summary>
        public void AddHeaderField(string fieldName, string fieldValue)
        {
            SetHeader(fieldName, fieldValue);
        }

        /// <summary>Adds the header beside any header of that name.</summary>
        public void AddHeaderField2(string fieldName, string fieldValue)
        {
            if (string.IsNullOrEmpty(fieldName)) return;
            _message.Headers.Add(fieldName, fieldValue ?? string.Empty);
        }

        /// <summary>Removes every message header of that name; the MIME structure (Content-*) of the body stays.</summary>
        public void RemoveHeaderField(string fieldName)
        {
            if (string.IsNullOrEmpty(fieldName)) return;
            _message.Headers.RemoveAll(fieldName);
        }

        /// <summary>True when a header of that name has a value matching the pattern, where * stands for any text.</summary>
        public bool HasHeaderMatching(string fieldName, string valuePattern, bool caseSensitive)
        {
            var regex = new Regex("^" + Regex.Escape(valuePattern ?? string.Empty).Replace("\\*", ".*") + "$",
                caseSensitive ? RegexOptions.Singleline : RegexOptions.Singleline | RegexOptions.IgnoreCase);
            return AllTopHeaders().Any(h => string.Equals(h.Field, fieldName, StringComparison.OrdinalIgnoreCase) && regex.IsMatch(h.Value.Trim()));
        }

        private void SetHeader(string fieldName, string fieldValue)
        {
            if (string.IsNullOrEmpty(fieldName)) return;
            if (fieldValue == null) { _message.Headers.RemoveAll(fieldName); return; }
            _message.Headers[fieldName] = fieldValue;
        }

        private List<Header> AllTopHeaders()
        {
            var list = new List<Header>(_message.Headers);
            if (_message.Body != null) list.AddRange(_message.Body.Headers);
            return list;
        }

        #endregion

        #region Addresses

        public string From
        {
            get => _message.From.Count > 0 ? _message.From[0].ToString() : string.Empty;
            set
            {
                _message.From.Clear();
                if (!string.IsNullOrWhiteSpace(value) && InternetAddressList.TryParse(value, out var list)) _message.From.AddRange(list);
            }
        }

        public string FromAddress
        {
            get => _message.From.Mailboxes.FirstOrDefault()?.Address ?? string.Empty;
            set
            {
                var name = FromName;
                _message.From.Clear();
                if (!string.IsNullOrWhiteSpace(value)) _message.From.Add(new MailboxAddress(name, value.Trim()));
            }
        }

        public string FromName
        {
            get => _message.From.Mailboxes.FirstOrDefault()?.Name ?? string.Empty;
            set
            {
                var address = FromAddress;
                _message.From.Clear();
                _message.From.Add(new MailboxAddress(value ?? string.Empty, address));
            }
        }

        public string Sender
        {
            get => _message.Sender?.Address ?? string.Empty;
            set => _message.Sender = string.IsNullOrWhiteSpace(value) ? null
                : MailboxAddress.TryParse(value, out var m) ? m : new MailboxAddress(string.Empty, value.Trim());
        }

        public int NumTo => _message.To.Mailboxes.Count();
        public int NumCC => _message.Cc.Mailboxes.Count();
        public int NumBcc => _message.Bcc.Mailboxes.Count();

        public string GetToName(int index) => At(_message.To, index)?.Name;
        public string GetCcName(int index) => At(_message.Cc, index)?.Name;
        public string GetBccName(int index) => At(_message.Bcc, index)?.Name;
        public string GetToAddr(int index) => At(_message.To, index)?.Address;
        public string GetCcAddr(int index) => At(_message.Cc, index)?.Address;
        public string GetBccAddr(int index) => At(_message.Bcc, index)?.Address;

        public void ClearTo() => _message.To.Clear();
        public void ClearCC() => _message.Cc.Clear();
        public void ClearBcc() => _message.Bcc.Clear();

        public bool AddTo(string friendlyName, string emailAddress) => AddAddress(_message.To, friendlyName, emailAddress);
        public bool AddCC(string friendlyName, string emailAddress) => AddAddress(_message.Cc, friendlyName, emailAddress);
        public bool AddBcc(string friendlyName, string emailAddress) => AddAddress(_message.Bcc, friendlyName, emailAddress);

        /// <summary>Adds a comma-separated list of addresses.</summary>
        public bool AddMultipleTo(string commaSeparatedAddresses) => AddMultiple(_message.To, commaSeparatedAddresses);
        public bool AddMultipleCC(string commaSeparatedAddresses) => AddMultiple(_message.Cc, commaSeparatedAddresses);
        public bool AddMultipleBcc(string commaSeparatedAddresses) => AddMultiple(_message.Bcc, commaSeparatedAddresses);

        private static MailboxAddress At(InternetAddressList list, int index)
        {
            var boxes = list.Mailboxes.ToList();
            return index >= 0 && index < boxes.Count ? boxes[index] : null;
        }

        private bool AddAddress(InternetAddressList list, string friendlyName, string emailAddress)
        {
            if (string.IsNullOrWhiteSpace(emailAddress))
            {
                LastErrorText = "Empty e-mail address";
                return false;
            }
            list.Add(new MailboxAddress(friendlyName ?? string.Empty, emailAddress.Trim()));
            return true;
        }

        private bool AddMultiple(InternetAddressList list, string addresses)
        {
            if (string.IsNullOrWhiteSpace(addresses) || !InternetAddressList.TryParse(addresses, out var parsed))
            {
                LastErrorText = "Could not parse address list: " + addresses;
                return false;
            }
            list.AddRange(parsed);
            return true;
        }

        #endregion

        #region Bodies

        /// <summary>The plain-text body, or the HTML body when there is no plain text; setting it sets the plain-text body.</summary>
        public string Body
        {
            get => _message.TextBody ?? _message.HtmlBody ?? string.Empty;
            set => SetBodies(value ?? string.Empty, HasHtmlBody() ? _message.HtmlBody : null);
        }

        /// <summary>The charset of the text parts ("utf-8" when nothing says otherwise).</summary>
        public string Charset
        {
            get => TextParts().Select(p => p.ContentType.Charset).FirstOrDefault(c => !string.IsNullOrEmpty(c)) ?? "utf-8";
            set
            {
                if (string.IsNullOrEmpty(value)) return;
                var encoding = Encoding.GetEncoding(value);
                foreach (var part in TextParts())
                {
                    var text = part.Text;
                    part.SetText(encoding, text);
                }
            }
        }

        public bool HasPlainTextBody() => _message.TextBody != null;
        public bool HasHtmlBody() => _message.HtmlBody != null;
        public string GetPlainTextBody() => _message.TextBody;
        public string GetHtmlBody() => _message.HtmlBody;

        /// <summary>Sets the HTML body; a plain-text body is kept as its alternative.</summary>
        public void SetHtmlBody(string html)
        {
            SetBodies(_message.TextBody, html ?? string.Empty);
        }

        /// <summary>Sets the HTML body from bytes in the given charset.</summary>
        public bool SetMbHtmlBody(string charset, byte[] inData)
        {
            try
            {
                var encoding = string.IsNullOrEmpty(charset) ? Encoding.UTF8 : Encoding.GetEncoding(charset);
                SetHtmlBody(encoding.GetString(inData ?? new byte[0]));
                return true;
            }
            catch (ArgumentException e)
            {
                LastErrorText = e.Message;
                return false;
            }
        }

        /// <summary>Replaces the body by one text part of the given content type (e.g. text/plain).</summary>
        public void SetTextBody(string bodyText, string contentType)
        {
            var subtype = (contentType ?? string.Empty).Split('/').Last().Trim();
            if (subtype.Length == 0) subtype = "plain";
            var part = new TextPart(subtype) { Text = bodyText ?? string.Empty };
            _message.Body = WithAttachments(part);
        }

        public bool AddHtmlAlternativeBody(string body)
        {
            SetBodies(_message.TextBody, body ?? string.Empty);
            return true;
        }

        public bool AddPlainTextAlternativeBody(string body)
        {
            SetBodies(body ?? string.Empty, _message.HtmlBody);
            return true;
        }

        /// <summary>Appends text to the plain-text body and to the HTML body, where there is one.</summary>
        public void AppendToBody(string str)
        {
            var text = _message.TextBody;
            var html = _message.HtmlBody;
            if (text == null && html == null) text = string.Empty;
            SetBodies(text == null ? null : text + str, html == null ? null : html + str);
        }

        private IEnumerable<TextPart> TextParts() => _message.BodyParts.OfType<TextPart>().Where(p => !p.IsAttachment);

        /// <summary>Rebuilds the body from the given text and HTML (either may be null), keeping the attachments.</summary>
        private void SetBodies(string text, string html)
        {
            MimeEntity body;
            if (text != null && html != null)
            {
                var alternative = new MultipartAlternative();
                alternative.Add(new TextPart(TextFormat.Plain) { Text = text });
                alternative.Add(new TextPart(TextFormat.Html) { Text = html });
                body = alternative;
            }
            else if (html != null) body = new TextPart(TextFormat.Html) { Text = html };
            else body = new TextPart(TextFormat.Plain) { Text = text ?? string.Empty };

            _message.Body = WithAttachments(body);
        }

        /// <summary>The new body followed by the attachments of the current one.</summary>
        private MimeEntity WithAttachments(MimeEntity body)
        {
            var attachments = _message.Attachments.ToList();
            if (attachments.Count == 0) return body;
            var mixed = new Multipart("mixed") { body };
            foreach (var a in attachments) mixed.Add(a);
            return mixed;
        }

        #endregion

        #region Attachments

        public int NumAttachments => _message.Attachments.Count();

        private MimeEntity Attachment(int index)
        {
            var list = _message.Attachments.ToList();
            return index >= 0 && index < list.Count ? list[index] : null;
        }

        public string GetAttachmentFilename(int index)
        {
            var a = Attachment(index);
            if (a == null) return null;
            return a.ContentDisposition?.FileName ?? a.ContentType.Name ?? (a as MessagePart)?.Message?.Subject ?? string.Empty;
        }

        public bool SetAttachmentFilename(int index, string filename)
        {
            var a = Attachment(index);
            if (a == null) return false;
            if (a is MimePart part) part.FileName = filename;
            else
            {
                a.ContentDisposition = a.ContentDisposition ?? new ContentDisposition(ContentDisposition.Attachment);
                a.ContentDisposition.FileName = filename;
            }
            return true;
        }

        public byte[] GetAttachmentData(int index)
        {
            var a = Attachment(index);
            if (a == null) return null;
            using (var ms = new MemoryStream())
            {
                if (a is MimePart part) part.Content?.DecodeTo(ms);
                else if (a is MessagePart mp) mp.Message?.WriteTo(ms);
                return ms.ToArray();
            }
        }

        public int GetAttachmentSize(int index) => GetAttachmentData(index)?.Length ?? -1;

        public bool DropSingleAttachment(int index)
        {
            var a = Attachment(index);
            return a != null && Remove(_message.Body, a);
        }

        public void DropAttachments()
        {
            foreach (var a in _message.Attachments.ToList()) Remove(_message.Body, a);
        }

        private static bool Remove(MimeEntity parent, MimeEntity child)
        {
            if (parent is Multipart multipart)
            {
                if (multipart.Remove(child)) return true;
                foreach (var sub in multipart) if (Remove(sub, child)) return true;
            }
            return false;
        }

        public bool AddDataAttachment(string fileName, byte[] content)
        {
            return AddDataAttachment2(fileName, content, MimeTypes.GetMimeType(fileName ?? "file.bin"));
        }

        public bool AddDataAttachment2(string fileName, byte[] content, string contentType)
        {
            if (content == null)
            {
                LastErrorText = "No attachment data";
                return false;
            }
            var part = new MimePart(ContentType.Parse(string.IsNullOrEmpty(contentType) ? "application/octet-stream" : contentType))
            {
                Content = new MimeContent(new MemoryStream(content)),
                ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
                ContentTransferEncoding = ContentEncoding.Base64,
                FileName = fileName
            };
            AddAttachmentEntity(part);
            return true;
        }

        /// <summary>Attaches a file from disk; returns its content type, or null when the file cannot be read.</summary>
        public string AddFileAttachment(string path)
        {
            try
            {
                var contentType = MimeTypes.GetMimeType(path);
                AddDataAttachment2(Path.GetFileName(path), File.ReadAllBytes(path), contentType);
                return contentType;
            }
            catch (IOException e)
            {
                LastErrorText = e.Message;
                return null;
            }
            catch (UnauthorizedAccessException e)
            {
                LastErrorText = e.Message;
                return null;
            }
        }

        private void AddAttachmentEntity(MimeEntity attachment)
        {
            if (_message.Body is Multipart mixed && mixed.ContentType.IsMimeType("multipart", "mixed")) mixed.Add(attachment);
            else
            {
                var body = _message.Body ?? new TextPart(TextFormat.Plain) { Text = string.Empty };
                _message.Body = new Multipart("mixed") { body, attachment };
            }
        }

        /// <summary>Adds data related to the HTML body (e.g. an inline image) and returns its Content-ID.</summary>
        public string AddRelatedData(string fileName, byte[] inData)
        {
            var contentId = MimeKit.Utils.MimeUtils.GenerateMessageId();
            var resource = new MimePart(MimeTypes.GetMimeType(fileName ?? "file.bin"))
            {
                Content = new MimeContent(new MemoryStream(inData ?? new byte[0])),
                ContentDisposition = new ContentDisposition(ContentDisposition.Inline),
                ContentTransferEncoding = ContentEncoding.Base64,
                ContentId = contentId,
                FileName = fileName
            };

            var html = _message.BodyParts.OfType<TextPart>().FirstOrDefault(p => p.IsHtml && !p.IsAttachment);
            if (html == null)
            {
                SetHtmlBody(string.Empty);
                html = _message.BodyParts.OfType<TextPart>().First(p => p.IsHtml);
            }

            var parent = FindParent(_message.Body, html);
            if (parent is MultipartRelated related) related.Add(resource);
            else
            {
                var newRelated = new MultipartRelated { html, resource };
                if (parent == null) _message.Body = newRelated;
                else parent[parent.IndexOf(html)] = newRelated;
            }
            return contentId;
        }

        private static Multipart FindParent(MimeEntity root, MimeEntity child)
        {
            if (root is Multipart multipart)
            {
                if (multipart.Contains(child)) return multipart;
                foreach (var sub in multipart)
                {
                    var found = FindParent(sub, child);
                    if (found != null) return found;
                }
            }
            return null;
        }

        #endregion

        #region MIME in and out

        /// <summary>The size the IMAP server gave (RFC822.SIZE), for a message fetched as headers only.</summary>
        internal int? KnownSize { get; set; }

        /// <summary>The size of the whole message in bytes.</summary>
        public int Size => KnownSize ?? GetMimeBinary().Length;

        public byte[] GetMimeBinary()
        {
            using (var ms = new MemoryStream())
            {
                _message.WriteTo(ms);
                return ms.ToArray();
            }
        }

        public bool SetFromMimeBytes(byte[] mimeBytes)
        {
            if (mimeBytes == null) return false;
            try
            {
                using (var ms = new MemoryStream(mimeBytes)) _message = MimeMessage.Load(ms);
                KnownSize = null;
                return true;
            }
            catch (FormatException e)
            {
                LastErrorText = e.Message;
                return false;
            }
        }

        public bool SaveEml(string filename)
        {
            try
            {
                File.WriteAllBytes(filename, GetMimeBinary());
                return true;
            }
            catch (IOException e)
            {
                LastErrorText = e.Message;
                return false;
            }
        }

        public bool LoadEml(string filename)
        {
            try
            {
                return SetFromMimeBytes(File.ReadAllBytes(filename));
            }
            catch (IOException e)
            {
                LastErrorText = e.Message;
                return false;
            }
        }

        #endregion

        public void Dispose()
        {
        }
    }
}
