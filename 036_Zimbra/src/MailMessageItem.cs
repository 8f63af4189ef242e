/*
 * Exports one Zimbra mail message. Initialize checks memory and derives the message id. It then
 * creates the EmailMessage and sets its read, sent, draft, trash, inbox, folder and flag state
 * from the current folder type and item. Prepare downloads the raw MIME bytes and loads them into
 * that message, optionally strips attachments and adds tag labels. It then validates required
 * fields before post-processing.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Zimbra;
using NLog;

internal sealed class MailMessageItem : ZimbraItemExporterBase, IItemExportTask
{
    private readonly IFailedItemManager _failedItems;

    public MailMessageItem(Configuration configuration, ZimbraItem zimbraItem, UserConfiguration currentUser,
        ZimbraFolder zimbraFolder, ZimbraRestClient restClient, IFailedItemManager failedItems)
        : base(configuration, zimbraItem, currentUser, zimbraFolder, restClient) => _failedItems = failedItems;

    private static readonly Logger _logger = LogManager.GetLogger(ResourceStrings.GetString(-1585227309));

    public void Initialize(ZimbraService zimbraService, string messageId)
    {
        MemoryUtils.CheckMemoryAvailableToPerformOperation(_configuration, _logger, messageId);
        // Items with a Uid get an id built from the Uid, a separator and the import name, so the
        // id depends on those rather than on the caller's id; items without a Uid keep the passed
        // id.
        _messageId = CurrentItem.Uid == null ? messageId : CurrentItem.Uid + ResourceStrings.GetString(-1585230811) + _user.ImportName;
        // When duplicates are allowed and the import platform matches this value, the folder id is
        // appended. A copy of the same message in another folder then gets its own id.
        if (_messageType is MessageType.Mail &&
            _configuration.ZimbraAllowDuplicateMessages &&
            _configuration.MigrationPlatformImport.ToString() ==
            "ZenroVo")
        {
            _messageId = _messageId + ResourceStrings.GetString(-1585230811) + CurrentFolder.FolderId;
        }

        MessageType = MessageType.Mail;
        EmailMessage = MailMessageFactory.Create(_configuration, _userId);
        EmailMessage.IsRead = CurrentItem.IsRead;
        // Outbox and Sent both count as sent, RecycleBin and Spam both count as trash, and Inbox
        // and RootFolder both count as inbox.
        EmailMessage.IsSent = CurrentFolder.FolderType.Equals(BasicFolderType.Outbox) ||
                              CurrentFolder.FolderType == BasicFolderType.Sent;
        EmailMessage.IsDraft = CurrentFolder.FolderType.Equals(BasicFolderType.Draft);
        EmailMessage.IsTrash = CurrentFolder.FolderType.Equals(BasicFolderType.RecycleBin) ||
                               CurrentFolder.FolderType.Equals(BasicFolderType.Spam);
        EmailMessage.IsInbox = CurrentFolder.FolderType.Equals(BasicFolderType.Inbox) ||
                               CurrentFolder.FolderType.Equals(BasicFolderType.RootFolder);
        EmailMessage.UserId = _userId;
        ((IPersistable)EmailMessage).Id = _messageId;
        EmailMessage.MessageId = _messageId;
        EmailMessage.FolderName = CurrentFolder.Name.Replace(ResourceStrings.GetString(-1585227288), string.Empty);
        // Flagged items become completed tasks, while high priority maps to the flagged state
        // instead.
        if (CurrentItem.IsFlagged)
        {
            EmailMessage.IsTask = CurrentItem.IsFlagged;
            EmailMessage.MailFlagStatus = MailFlagStatus.Complete;
        }

        if (CurrentItem.IsHighPriority)
            EmailMessage.IsFlagged = true;
    }

    public bool Prepare(UserStatistics statistics)
    {
        _logger.Debug(ResourceStrings.GetString(-1585229845), _messageId);
        // Fetched outside the try block, so a download failure propagates without the warning log
        // below.
        var content = GetItemBytes(null);
        try
        {
            EmailMessage.SetFromMimeBytes(content);
            // When attachments are not migrated, the message is labeled as modified, if that is
            // configured, before its attachments are dropped.
            if (!_configuration.MigrateAttachments)
            {
                if (_configuration.LabelModifiedMessages && !string.IsNullOrEmpty(_configuration.ModifiedMessagesLabel))
                {
                    EmailMessage.AddLabel(_configuration.ModifiedMessagesLabel);
                }

                EmailMessage.DropAttachments();
            }

            AddTagLabels();
            // Replaces the date taken from the MIME content with the item date reported over SOAP.
            if (_configuration.ZimbraUseSoapDate) EmailMessage.EmailDate = CurrentItem.Date;
            // Returns false, skipping post-processing, when required fields are missing for the
            // import domain.
            if (!base.CheckRequiredFields(EmailMessage, _configuration.ImportDomain, false)) return false;
            PostProcessMessage(statistics, _user, false);
            return true;
        }
        catch (System.Exception ex)
        {
            _logger.Warn(ResourceStrings.GetString(-1585230298), _messageId, ex.Message);
            throw;
        }
    }

    private void AddTagLabels()
    {
        // Tags become labels only when categories are enabled and the item has at least one tag.
        if (!_configuration.ZimbraCategories || CurrentItem.Tags == null || CurrentItem.Tags.Count <= 0)
            return;
        {
            foreach (var category in CurrentItem.Tags)
            {
                EmailMessage.AddLabel(category);
            }
        }
    }

    bool IItemExportTask.Accepts(string messageId)
    {
        return base.ItemHasBeenProcessed(messageId);
    }

    bool IItemExportTask.Execute(IUserStatistics userStatistics, bool updateIfExists, IDbAccess dbClient)
    {
        return base.Save(userStatistics, updateIfExists, dbClient);
    }

    string IItemExportTask.GetDescription()
    {
        return base.GetItemDetails();
    }

    long IItemExportTask.OriginalSize => base.OriginalSize;
    string IItemExportTask.MessageId => base.MessageId;
}
