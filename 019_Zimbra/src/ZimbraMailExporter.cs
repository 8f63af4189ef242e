/*
 * Converts one Zimbra mail item into an internal mail message for migration. Initialize must run
 * first: it sets the message id and builds EmailMessage from the item's read, flag and priority
 * state and from the folder type. CanMigrate then fetches the raw MIME bytes, loads them into that
 * message, applies the attachment, label and date settings, and validates the required fields
 * before post-processing. The explicit IMessageMigrator members forward to the base class's skip
 * check, save, display name, size and id.
 */
using System;
using Independentsoft.Exchange;
using mireza.Migration.Core;
using mireza.Migration.Zimbra;
using NLog;

internal sealed class ZimbraMailExporter : ExporterItemBase, IMessageMigrator
{
    private static readonly Logger logger = LogManager.GetLogger("ZimbraMessage");

    public ZimbraMailExporter(Configuration configuration, ZimbraItem zimbraItem, UserConfiguration user, ZimbraFolder zimbraFolder, ZimbraRestClient zimbraRestClient) : base(configuration, zimbraItem, user,
        zimbraFolder, zimbraRestClient)
    {
    }

    public void Initialize(ZimbraService service, string messageGuid)
    {
        MemoryUtils.CheckMemoryAvailableToPerformOperation(_configuration, logger, messageGuid);
        
        // An item with a Uid gets an id made of the Uid plus the user's import name, so Uid "257"
        // and import name "ann" give "257-ann". Without a Uid, the GUID passed in by the caller is
        // used.
        _messageId = Item.Uid == null ? messageGuid : Item.Uid + "-" + _user.ImportName;

        MessageType = MessageType.Email;

        var basicMailMessage = new InternalMailMessage(_configuration, _userId)
        {
            IsRead = Item.IsRead,                
            IsSent = Folder.FolderType.Equals(BasicFolderType.Sent) || Folder.FolderType == BasicFolderType.DeletedSent,
            IsDraft = Folder.FolderType.Equals(BasicFolderType.Drafts),
            IsTrash = Folder.FolderType.Equals(BasicFolderType.RecoveryItems) || Folder.FolderType == BasicFolderType.DeletedItems,
            IsInbox = Folder.FolderType.Equals(BasicFolderType.Inbox) || Folder.FolderType == BasicFolderType.None,
            UserId = _userId,
            Id = _messageId,
            MessageId = _messageId,
            FolderName = Folder.Name.Replace(User.FOLDERROOT, String.Empty),
        };
        EmailMessage = basicMailMessage;
        
        // A flagged item becomes a task with a marked flag status.
        if (Item.IsFlagged)
        {
            EmailMessage.IsTask = Item.IsFlagged;
            // FlagStatus
            EmailMessage.FlagStatus = FlagStatus.Marked;
        }

        // High priority, not the Zimbra flag, is what sets IsFlagged.
        if (Item.IsHighPriority)
        {
            EmailMessage.IsFlagged = true;
        }
    }
    
    public bool CanMigrate(UserStatistics statistics)
    {
        logger.Debug("Message: Write message: " + _messageId );

        // The fetch runs outside the try, so a failed download is not logged by the catch below.
        var mimeMessage = FetchItemBytes(null);
        
        try
        {
            EmailMessage.SetFromMimeBytes(mimeMessage);
            
            // When attachments are not migrated, the message can be labelled as modified before
            // its attachments are dropped.
            if (!_configuration.MigrateAttachments)
            {
                if (_configuration.LabelModifiedMessages && !String.IsNullOrEmpty(_configuration.ModifiedMessagesLabel))
                {
                    EmailMessage.AddLabel(_configuration.ModifiedMessagesLabel);
                }
                EmailMessage.DropAttachments();
            }

            UpdateMessageProperties();
            // The SOAP date replaces the date read from the MIME, so it has to come after
            // SetFromMimeBytes.
            if (_configuration.ZimbraUseSoapDate)
            {
                EmailMessage.EmailDate = Item.Date;
            }

            // If a required field fails the check, this returns false and the message is never
            // post-processed.
            if (!CheckRequiredFields(EmailMessage, _configuration.ImportDomain, false)) return false;
            
            PostProcessMessage(statistics, _user, false);

            return true;
        }
        catch (Exception e)
        {
            logger.Warn("Error saving message with GUID: " + _messageId + " message: " + e.Message);
            // The error is logged here and then rethrown, so the caller still decides what to do.
            throw;
        }
    }        
    
    private void UpdateMessageProperties()
    {
        // Tags become labels only when ZimbraCategories is on. A null or empty tag list does
        // nothing.
        if (!_configuration.ZimbraCategories || Item.Tags == null || Item.Tags.Count <= 0) return;
        foreach (var tag in Item.Tags)
        {
            EmailMessage.AddLabel(tag);
        }
    }

    bool IMessageMigrator.ShouldSkip(string hashValue)
    {
        return ItemHasBeenProcessed(hashValue);
    }

    bool IMessageMigrator.Save(UserStatistics statistics, bool itemExisted)
    {
        return Save(statistics, itemExisted);
    }

    string IMessageMigrator.GetDisplayName()
    {
        return GetItemDetails();
    }

    long IMessageMigrator.OriginalSize => OriginalSize;

    string IMessageMigrator.MessageId => MessageId;
}
