/*
 * Reads stored mail messages from the per-import database one at a time and uploads each one to an
 * Exchange mailbox. ImportAllMessages walks every stored id and ImportMessagesByIds walks a given
 * list of ids. Both load each message, apply the date filter, pass it to ImportMessage and dispose
 * it, and flush memory once enough message size has built up. ImportMessage skips messages the
 * folder mapper already holds, picks a target folder, builds and uploads the item, and adds
 * follow-up properties to flagged tasks. It then records a success, duplicate or failure result,
 * and can first upload documents and turn labels into categories.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using mireza.Common;
using mireza.Migration.Core;
using Independentsoft.Exchange;
using NLog;

namespace mireza.Migration.ExchangeWS
{
  /// <summary>
  /// INTERNAL. Imports stored mail messages into an Exchange mailbox.
  /// </summary>
  internal sealed class ExchangeMailImporter : MigrationItemBase
  {
    #region Private declarations
    /// <summary>
    /// Limit on the running sum of MessageSize values. For example, three messages of 120000 give
    /// 360000 after the third, which is above 300000, so a full flush runs and the sum goes back to
    /// zero.
    /// </summary>
    private const long _MAX_MESSAGE_BUFFER = 300000L;
    private ExchangeService ews;
    private FolderMapper folderMapper;
    private readonly string importName;
    private mireza.Migration.Core.UserConfiguration config;
    /// <summary>
    /// Created on first use in GetAndUploadDocuments and reused for every later message.
    /// </summary>
    private DocumentImporter documentImporter;
    private static NLog.Logger log = LogManager.GetLogger("MailImportController");
    private readonly OneDriveMigrator oneDriveMigrator;
    private readonly ExchangeMessageUploader messageUploader;
    #endregion Private declarations

    #region Constructor/Initializer
    /// <summary>
    /// Creates a new instance the <see cref="ExchangeMailImporter"/> class.
    /// </summary>
    public ExchangeMailImporter(Configuration config, ExchangeService ews, mireza.Migration.Core.UserConfiguration user, FolderMapper folderMapper, CategoryManager categoryManager, OneDriveMigrator oneDriveMigrator) : base(config)
    {
      this.ews = ews;
      this.config = user;
      this.importName = user.ImportName;
      this.folderMapper = folderMapper;
      ItemWriter = categoryManager;
      this.oneDriveMigrator = oneDriveMigrator;
      this.messageUploader = new ExchangeMessageUploader(MigrationConfig);
    }
    #endregion Constructor/Initializer

    #region ItemImporterBase Implementation
    /// <summary>
    /// Called to import all stored mail messages into ExchangeWS.
    /// </summary>
    public void ImportAllMessages(UserStatistics stats)
    {
      try
      {
        log.Debug($"Adding ExchangeWS messages to import collection in MailImportController");
        // One connection serves the whole loop and is passed to ImportMessage so it can record
        // each result.
        var conn = DbAccessFactory.Create(MigrationConfig, typeof(InternalMailMessage), importName, false, false);
        var rows = conn.GetEntries($"SELECT Id FROM Internalmailmessage;", "get all id from ExchangeWS message collection", importName);
        long buffer = 0;
        for (int index = 0; index < rows.Length; index++)
        {
          // Checked before each message is loaded, so a shortage is found before the message's
          // data is read.
          MemoryUtils.CheckMemoryAvailableToPerformOperation(MigrationConfig, log, rows[index].Id);
          var mail = new InternalMailMessage(MigrationConfig, importName);
          try
          {
            // A failed load throws, which leaves the loop through the outer catch, so the
            // remaining ids are not processed.
            if (mail.Load(rows[index].Id))
            {
              // Messages outside the date range are skipped but their size still adds to the
              // buffer.
              if (MailFilter.CheckMailDateIsInRange(MigrationConfig, mail))
              {
                var vw = Stopwatch.StartNew();
                try
                {
                  ImportMessage(mail, stats, conn);
                  vw.Stop();
                  log.Debug(string.Format("END ADD MAIL MESSAGE - {0} - {1} ms", mail.Id, vw.ElapsedMilliseconds));
                }
                finally
                {
                  // Stops the watch when ImportMessage throws before the normal Stop call.
                  if (vw.IsRunning) vw.Stop();
                }
              }
              buffer += mail.MessageSize;
            }
            else
            {
              throw new Exception(string.Format("Unable to load mail, {0}, from database", rows[index].Id));
            }

            // Here the flush check runs before the message is disposed; in ImportMessagesByIds it
            // runs after.
            if (buffer > _MAX_MESSAGE_BUFFER)
            {
              MemoryUtils.FlushMemory(true);
              buffer = 0;
            }
          }
          finally
          {
            ((IDisposable)mail).Dispose();
          }
        }
      }
      catch (Exception e)
      {
        log.Error(e, "threw an exception: " + e.Message);
        // Every failure, including a failed load, is logged and rethrown wrapped, ending the
        // import for all later ids.
        throw new AutodiscoverException(string.Format("Could not add message items. Reason: {0}", e.Message), e);
      }
    }

    /// <summary>
    /// Called to import a message into ExchangeWS.
    /// </summary>
    private void ImportMessage(mireza.Migration.Core.InternalMailMessage message, mireza.Migration.Core.UserStatistics stats, mireza.Common.IDbAccess conn)
    {
      var messageId = message.Id;
      try
      {
        // For groups and public folders, the lowercased import path is appended to the id so that
        // the same message imported into different folders gets different keys. For example,
        // nested name "Root" with ImportName "Sales" appends "root\sales".
        var internetMessageId = message.InternalMessageId;

        //  already uploaded public folder items that used the same
        //  path and item internet message id will result in an error
        if (config.IsGroupOrPublicFolder())
        {
          if (MigrationConfig.ExchangeWsNestPublic && !string.IsNullOrEmpty(MigrationConfig.ExchangeWsNestedPublicName))
          {
            internetMessageId += $@"{MigrationConfig.ExchangeWsNestedPublicName}\{config.ImportName}".ToLower();
          }
          else
          {
            internetMessageId += config.ImportName.ToLower();
          }
        }

        log.Debug(messageId + " - imported as Internet Message Id: " + internetMessageId);

        // check if we should include document
        IList<Property> properties = null;
        // In raw document mode the message is rebuilt from its RFC 822 bytes, and documents are
        // uploaded with the generic recipients as their access list. They are written into the
        // message only when the setting allows it and at least one document was uploaded.
        if (MigrationConfig.DocumentsMigrationType == DocumentMigrationType.RawDocument)
        {
          message.SetFromMimeBytes(message.Rfc822Message);
          var uploadedDocuments = GetAndUploadDocuments(stats, 
            message.GetUniqueRecipients(RecipientType.Generic).Select(r => new AclItem() { User = r }).ToList(), messageId);
          if(MigrationConfig.DocumentsModifyMessages && uploadedDocuments != null && uploadedDocuments.Count > 0)
          {
            // write information for the documents to the message
            EmailUtils.ModifyMessagesWithDocumentUris(message, uploadedDocuments, DriveType.Exchangewsimport);
          }
        }

        // skip messages that were already imported when resuming
        if (folderMapper.ContainsMailMessage(internetMessageId) || folderMapper.ContainsMailMessage(messageId))
        {
          // A match on either the suffixed id or the plain id counts as already imported on
          // resume. It is recorded with status 201 rather than as an error.
          ItemResultsHelper.ProcessResults(MigrationConfig, conn, stats, new BatchResult[]
          {
            new BatchResult(messageId, 201, "ItemAlreadyExists", null, null)
          }, MessageType.MailMessage, new IImportMessage[]
          {
            new ImportMessageBase(messageId, 0)
          }, importName, false, false);
        }
        else
        {
          FolderId folder_id = null;

          // The archive layout turns special folders into ordinary ones: the folder name becomes
          // the full folder path and every special-folder flag is cleared before the folder is
          // chosen below.
          if (MigrationConfig.ArchiveFolderStructure)
          {
            log.Debug("Applying archive folder structure to: " + messageId);
            message.FolderName = ItemExporterBase.GetFullFolderName(MigrationConfig, config, message);
            message.IsInbox = false;
            message.IsSent = false;
            message.IsDraft = false;
            message.IsTrash = false;
          }

          // Folder choice in order of precedence: rooms and equipment always use the inbox; groups
          // and public folders use one folder named after the import; recoverable items go under
          // the recoverable root; messages with no special flag and no folder name go to
          // "Imported"; everything else goes to its named folder and flags.
          if (config.ObjectType == UserType.Room || config.ObjectType == UserType.Equipment)
          {
            folder_id = folderMapper.GetInboxId();
          }
          else if (config.IsGroupOrPublicFolder())
          {
            folder_id = folderMapper.GetOrCreateMailFolder(config.ImportName, BasicFolderType.Mail);
          }
          else if (message.IsRecoverableItem)
          {
            folder_id = folderMapper.GetOrCreateFolder(message.FolderName, message.IsInbox, message.IsSent, message.IsTrash, message.IsDraft, folderMapper.GetRecoverableRootFolder());
          }
          else if (!message.IsInSpecialFolder() && string.IsNullOrEmpty(message.FolderName))
          {
            folder_id = folderMapper.GetOrCreateFolder("Imported", message.IsInbox, message.IsSent, message.IsTrash, message.IsDraft);
          }
          else
          {
            folder_id = folderMapper.GetOrCreateFolder(message.FolderName, message.IsInbox, message.IsSent, message.IsTrash, message.IsDraft);
          }

          log.Debug(messageId + " - importing to FolderId: " + folder_id.Id);

          // process and import mail item
          var item = EmailMessageBuilder.Build(ews.Service, MigrationConfig, folder_id, config, message);

          // carry over labels as categories if supported
          CarryOverToMapiProps(message);

          // import mail item
          log.Trace(string.Format("Importing message {0} ({1})", importName, messageId));
          // The returned item id is needed by the follow-up update on flagged tasks below.
          var itemid = messageUploader.UploadMessageWithRetry(ews.Service.Url, ews.Service, item, 0);

          // add properties to flagged tasks
          if (message.IsTask && message.FlagStatus.Equals(FlagStatus.Flagged))
          {
            log.Debug("setting properties on task: " + messageId);

            // Flagged tasks need a second update after upload, because these flag properties are
            // set through an ItemChange on the uploaded item.
            properties = new List<Property>()
            {
              new Property(MessagePropertyPath.FlagStatus, FlagStatus.Flagged),
              new Property(new PropertyTag(0x0E2B0003L), 1L)
            };

            var pr_flag_request = new PropertyId(0x8530, StandardPropertySet.Common, MapiPropertyType.String);
            var pr_flag_ordinal = new PropertyId(0x85BF, StandardPropertySet.Common, MapiPropertyType.SystemTime);
            var pr_flag_due_date_ext = new PropertyId(0x8517, StandardPropertySet.Common, MapiPropertyType.SystemTime);

            // EpochTime counts as unset, so only real start and due dates are written. A due date
            // is written to both the standard and the extended property.
            if (!message.FlagStartTime.Equals(DateTimeUtility.EpochTime))
            {
              properties.Add(new Property(MessagePropertyPath.StartDate, message.FlagStartTime));
            }

            if (!message.FlagDueTime.Equals(DateTimeUtility.EpochTime))
            {
              properties.Add(new Property(MessagePropertyPath.DueDate, message.FlagDueTime));
              properties.Add(new Property(pr_flag_due_date_ext, message.FlagDueTime));
            }

            properties.Add(new Property(pr_flag_request, "Follow up"));
            // The ordinal is set to the time of import, not to any time from the message.
            properties.Add(new Property(pr_flag_ordinal, DateTime.Now));

            var fileAsChange = new ItemChange(itemid);
            fileAsChange.PropertiesToSet.AddAll(properties);
            ews.UpdateItem(fileAsChange, 0);
          }

          // Success is recorded with the built item itself as the import message.
          ItemResultsHelper.ProcessResults(MigrationConfig, conn, stats, new BatchResult[]
          {
            new BatchResult(messageId, 200, "success", null, null)
          }, MessageType.MailMessage, new IImportMessage[]
          {
            item
          }, importName, false, false);
        }
        return;
      }
      catch (System.Exception e)
      {
        log.Error(e, "Error uploading to ExchangeWS: " + messageId);
        // Each exception becomes a status-500 result carrying its message and is not rethrown, so
        // the calling loop goes on with the next message.
        ItemResultsHelper.ProcessResults(MigrationConfig, conn, stats, new BatchResult[]{new BatchResult(messageId, 500, e.Message, null, null)}, MessageType.MailMessage, importName);
      }
      finally
      {
        // A light flush runs after every message, whether it succeeded, was skipped or failed.
        MemoryUtils.FlushMemoryLow();
      }
    }

    /// <summary>
    /// Carries the labels of a message over as categories.
    /// </summary>
    private void CarryOverToMapiProps(InternalMailMessage message)
    {
      // Categories are carried over only when the target platform is newer than Exchange 2007;
      // otherwise labels are dropped.
      if (PlatformVersionHelper.IsExchangeWSImportVersionNewerThan2007(MigrationConfig.MigrationPlatformImport))
      {
        var category_list = new List<mireza.Migration.Core.ColoredCategory>();

        foreach (var label in message.Labels)
        {
          // Each label is matched by exact name to the message's existing category, keeping its
          // settings; a label with no match gets a new category holding only the name. Label order
          // is kept.
          category_list.Add(message.Categories.FirstOrDefault(c => label.Equals(c.Name)) ?? new mireza.Migration.Core.ColoredCategory()
          {
            Name = label
          });
        }

        AddCategories(category_list, MessageLabelHelper.GetReplacedMessageLabels(MigrationConfig, config));
      }
    }

    /// <summary>
    /// Starts importing the specified message ids into ExchangeWS.
    /// </summary>
    public void ImportMessagesByIds(mireza.Migration.Core.UserStatistics stats, List<string> messageIds, ExceptionHandler excHandler)
    {
      try
      {
        log.Debug(string.Format("Adding ExchangeWS messages to import collection in MailImportController."));

        // Same loop as ImportAllMessages, but it takes the ids from the caller instead of querying
        // every stored message.
        var conn = DbAccessFactory.Create(MigrationConfig, typeof(InternalMailMessage), importName, false, false);
        long buffer = 0;
        foreach (var messageId in messageIds)
        {
          var mail = new InternalMailMessage(MigrationConfig, importName);
          try
          {
            if (mail.Load(messageId))
            {
              if (MailFilter.CheckMailDateIsInRange(MigrationConfig, mail))
              {
                var vw = Stopwatch.StartNew();
                try
                {
                  ImportMessage(mail, stats, conn);
                  vw.Stop();
                  log.Debug(string.Format("END ADD MAIL MESSAGE - {0} - {1} ms", mail.Id, vw.ElapsedMilliseconds));
                }
                finally
                {
                  if (vw.IsRunning) vw.Stop();
                }
              }
              buffer += mail.MessageSize;
            }
            else
            {
              // A failed load still ends the loop, but the error goes to excHandler instead of
              // being rethrown.
              throw new Exception(string.Format("Unable to load mail, {0}, from database", messageId));
            }
          }
          finally
          {
            ((IDisposable)mail).Dispose();
          }

          // Checked after disposal, so even a message whose import failed inside ImportMessage
          // counts toward the flush.
          if (buffer > _MAX_MESSAGE_BUFFER)
          {
            MemoryUtils.FlushMemory(true);
            buffer = 0;
          }
        }
      }
      catch (Exception e)
      {
        log.Error(e, "threw an exception: " + e.Message);
        // The handler receives the wrapped exception and this method returns normally.
        excHandler.Invoke(new AutodiscoverException(String.Format("Could not add message items. Reason: {0}", e.Message), e));
      }
    }

    /// <summary>
    /// Returns null when there is no drive migrator. ImportMessage checks for null and leaves the
    /// message unchanged in that case.
    /// </summary>
    private List<UploadedDocument> GetAndUploadDocuments(UserStatistics stats, List<AclItem> mailAcls, string uniqueMessageId)
    {
      // documents are only uploaded when a drive migrator is available
      if (oneDriveMigrator != null)
      {
        log.Debug($"Handling uploading documents for {uniqueMessageId}");

        if (documentImporter == null)
        {
          this.documentImporter = new DocumentImporter(MigrationConfig, config, oneDriveMigrator);
        }

        return documentImporter.ImportFolderDocumentsWithAcl(stats, uniqueMessageId, mailAcls);
      }

      return null;
    }
    #endregion ItemImporterBase Implementation
  }
}
