using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using mireza.Migration.Core;
using mireza.Migration.ExchangeWS;
using Independentsoft.Exchange;
using NLog;
using ExchangeService = mireza.Migration.ExchangeWS.ExchangeService;
using UserConfiguration = mireza.Migration.Core.UserConfiguration;

/// <summary>
/// Turns one exported Exchange message (or appointment) into the internal store form. The source
/// file was missing; written from its callers (ExchangeItemExporter.ExportItem and
/// AttachmentImportMessage): the message's MIME becomes an IInternalMailMessage of the import name,
/// with folder, read/flag state, categories and dates taken from the Exchange item; an appointment
/// becomes an InternalAppointment through ExchangeAppointment.ConvertToInternal. Save stores it.
/// </summary>
internal sealed class MailItemExporter : IDisposable
{
    private static readonly Logger Log = LogManager.GetLogger("ExchangeMailItemExporter");

    private readonly Configuration _configuration;
    private readonly UserConfiguration _user;
    private readonly string _itemId;
    private readonly ExchangeFolder _folder;
    private readonly DateTime _exportTime;
    private readonly CategoryManager _categoryManager;

    public MailItemExporter(Configuration configuration, UserConfiguration user, string itemId, ExchangeFolder folder, DateTime exportTime, CategoryManager categoryManager)
    {
        _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        _user = user ?? throw new ArgumentNullException(nameof(user));
        _itemId = itemId;
        _folder = folder;
        _exportTime = exportTime;
        _categoryManager = categoryManager;
    }

    /// <summary>The exported mail (after ExportMessage).</summary>
    public IInternalMailMessage EmailMessage { get; private set; }

    /// <summary>The exported appointment (after ExportAppointment).</summary>
    public InternalAppointment Appointment { get; private set; }

    /// <summary>Size of the item as Exchange reported it (the MIME length when it reported none).</summary>
    public long OriginalSize { get; private set; }

    /// <summary>True when the import name's store already holds a mail with this item id.</summary>
    public bool ItemHasBeenProcessed(string importName)
    {
        using (var existing = MailMessageFactory.Create(_configuration, importName))
        {
            existing.Id = _itemId;
            return existing.Exists();
        }
    }

    public bool ExportMessage(Message message, UserStatistics statistics, int retry, bool isAttachment, FailedItemRetry failedItem)
    {
        if (message == null)
            return false;
        try
        {
            var mime = message.MimeContent?.Bytes;
            if (mime == null || mime.Length == 0)
                mime = BuildMime(message);

            var mail = MailMessageFactory.Create(_configuration, _user.ImportName);
            if (!mail.SetFromMimeBytes(mime))
            {
                Log.Warn("Message {0}: the MIME content could not be read", _itemId);
                mail.Dispose();
                return false;
            }

            mail.Id = _itemId;
            mail.UserId = _user.ImportName;
            mail.SourceId = message.ItemId?.Id;
            mail.SourcePlatform = _configuration.MigrationPlatform;
            mail.FolderName = _folder == null || _folder.FolderType == BasicFolderType.RootFolder ? string.Empty : _folder.Name;
            mail.ExchangeMessageClass = string.IsNullOrEmpty(message.ItemClass) ? ExchangeMessageTypes.IpmNote : message.ItemClass;
            mail.IsRead = message.IsRead;
            mail.IsDraft = message.IsDraft;
            mail.IsAttachment = isAttachment;
            mail.IsImportant = message.Importance == Independentsoft.Exchange.Importance.High;
            mail.MessageSize = mime.Length;
            if (message.ReceivedTime != DateTime.MinValue)
                mail.SetDate(message.ReceivedTime);

            switch (message.FlagStatus)
            {
                case FlagStatus.Complete:
                    mail.IsFlagged = true;
                    mail.MailFlagStatus = MailFlagStatus.Complete;
                    mail.FlagCompleteTime = message.FlagCompleteTime;
                    break;
                case FlagStatus.Flagged:
                case FlagStatus.Marked:
                    mail.IsFlagged = true;
                    mail.MailFlagStatus = MailFlagStatus.Marked;
                    break;
            }

            if (_folder != null)
            {
                mail.IsInbox = _folder.FolderType == BasicFolderType.Inbox || _folder.FolderType == BasicFolderType.InboxFolder;
                mail.IsSent = _folder.FolderType == BasicFolderType.SentItems || _folder.FolderType == BasicFolderType.Sent;
                mail.IsTrash = _folder.FolderType == BasicFolderType.DeletedItems || _folder.FolderType == BasicFolderType.Deleted;
                mail.IsSpam = _folder.FolderType == BasicFolderType.JunkEmail || _folder.FolderType == BasicFolderType.Junk;
            }

            if (message.Categories != null && message.Categories.Count > 0)
            {
                var known = _categoryManager?.GetCategories();
                mail.Categories = message.Categories.Select(name => new ColoredCategory
                {
                    Name = name,
                    ColorIndex = known != null && known.TryGetValue(name, out var category) ? category.Color : -1
                }).ToList();
            }

            // The fields the import monitors read, filled as ItemExporterBase fills them before a
            // save; the message id is the item's internet message id.
            MailMessageUtils.SetInternalFields(mail, message.InternetMessageId);

            if (failedItem != null)
                mail.FailedItemRetry = failedItem;

            OriginalSize = message.Size > 0 ? message.Size : mime.Length;
            EmailMessage?.Dispose();
            EmailMessage = mail;
            return true;
        }
        catch (Exception e)
        {
            Log.Warn(e, "Exporting message {0} failed (attempt {1})", _itemId, retry);
            return false;
        }
    }

    public bool ExportAppointment(Appointment appointment, ExchangeService service, UserStatistics statistics, int retry)
    {
        if (appointment == null)
            return false;
        try
        {
            var converted = ExchangeAppointment.ConvertToInternal(_configuration, appointment, service, _categoryManager, _user.ImportName);
            if (converted == null)
                return false;
            if (!string.IsNullOrEmpty(_itemId))
                converted.Id = _itemId;
            OriginalSize = appointment.Size;
            Appointment = converted;
            return true;
        }
        catch (Exception e)
        {
            Log.Warn(e, "Exporting appointment {0} failed (attempt {1})", _itemId, retry);
            return false;
        }
    }

    /// <summary>Stores what the last Export call produced. <paramref name="reprocess"/> allows an
    /// existing entry to be replaced.</summary>
    public bool Save(UserStatistics statistics, bool reprocess, object options)
    {
        if (EmailMessage != null)
        {
            // As every exporter does before saving: the MIME bytes go where the configured mail
            // storage keeps them (database, file or encrypted file), for the import monitor to read.
            MailMessageUtils.SaveRfc822BytesAndUpdateMessage(_configuration, EmailMessage);
            return EmailMessage.Save(reprocess);
        }
        if (Appointment != null)
            return Appointment.Save(reprocess);
        return false;
    }

    public void Dispose()
    {
        EmailMessage?.Dispose();
    }

    /// <summary>A plain RFC 822 message from the item's fields, for items Exchange sent without MIME.</summary>
    private static byte[] BuildMime(Message message)
    {
        var sb = new StringBuilder();
        if (message.From != null)
            sb.Append("From: ").Append(FormatMailbox(message.From)).Append("\r\n");
        if (message.ToRecipients != null && message.ToRecipients.Count > 0)
            sb.Append("To: ").Append(string.Join(", ", message.ToRecipients.Select(FormatMailbox))).Append("\r\n");
        if (message.CcRecipients != null && message.CcRecipients.Count > 0)
            sb.Append("Cc: ").Append(string.Join(", ", message.CcRecipients.Select(FormatMailbox))).Append("\r\n");
        sb.Append("Subject: ").Append(message.Subject ?? string.Empty).Append("\r\n");
        var date = message.SentTime != DateTime.MinValue ? message.SentTime : message.ReceivedTime;
        if (date != DateTime.MinValue)
            sb.Append("Date: ").Append(date.ToUniversalTime().ToString("r")).Append("\r\n");
        if (!string.IsNullOrEmpty(message.InternetMessageId))
            sb.Append("Message-ID: ").Append(message.InternetMessageId).Append("\r\n");
        var html = message.Body != null && message.Body.Type == BodyType.Html;
        sb.Append("MIME-Version: 1.0\r\n");
        sb.Append("Content-Type: ").Append(html ? "text/html" : "text/plain").Append("; charset=utf-8\r\n");
        sb.Append("Content-Transfer-Encoding: base64\r\n\r\n");
        var body = Convert.ToBase64String(Encoding.UTF8.GetBytes(message.Body?.Text ?? string.Empty), Base64FormattingOptions.InsertLineBreaks);
        sb.Append(body).Append("\r\n");
        return Encoding.ASCII.GetBytes(sb.ToString());
    }

    private static string FormatMailbox(Mailbox mailbox)
    {
        if (mailbox == null)
            return string.Empty;
        return string.IsNullOrEmpty(mailbox.Name)
            ? "<" + mailbox.EmailAddress + ">"
            : "\"" + mailbox.Name.Replace("\"", "'") + "\" <" + mailbox.EmailAddress + ">";
    }
}
