/*
 * Imports mail items held in a local database into an Exchange mailbox through Exchange Web
 * Services. ImportAll selects every database entry with one batch status, and ImportMessageIds
 * works through a list of ids the caller supplies. Both load each message, skip it if its date is
 * outside the configured range, pass it to ProcessMail and force a memory flush after a run of
 * loaded bytes. ProcessMail can migrate linked documents first, then checks whether the item is
 * already in the mailbox, picks or creates the destination folder, uploads the message, marks
 * completed tasks and records a result row. The folder scanner, the uploader and the document
 * services created on first use are shared by every message handled by one instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Independentsoft.Exchange;
using mireza.Common;
using mireza.Common.Exceptions;
using mireza.Migration.Core;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.ExchangeWS;
using mireza.Migration.SharePoint;
using mireza.Migration.SharePoint.Common;
using NLog;
using UserConfiguration = mireza.Migration.Core.UserConfiguration;

/// <summary>
///     Import service for migration of mailboxes to Exchange Web Services
/// </summary>
internal sealed class ExchangeMailImporter : CategoryAssignerBase
{
    private readonly ExchangeService service;
    /// <summary>
    /// Used both to resolve or create destination folders and to detect items that are already in
    /// the mailbox.
    /// </summary>
    private readonly ExchangeFolderScanner folders;
    private readonly string folderName;
    private readonly UserConfiguration user;
    private readonly ExchangeItemUploader uploader;
    /// <summary>
    /// These three are built on first use by ProcessDocuments and then reused for later messages;
    /// sharePointDrive may also come already set from the constructor.
    /// </summary>
    private IOneDriveSharePointObjectFactory sharePointObjectFactory;
    private ISharePointOnlineService sharePointDrive;
    private IOneDriveImporter oneDriveImporter;

	/// <summary>
	///     Initializes a new instance of the <see cref="ExchangeMailImporter" /> class.
	/// </summary>
    ///
    /// <param name="configuration">
    /// The configuration. </param>
    /// <param name="service">
    /// The service. </param>
    /// <param name="user">
    /// The user. </param>
    /// <param name="iFolders">
    /// The i folders. </param>
    /// <param name="categoryManager">
    /// The category manager. </param>
    /// <param name="sharePointOnlineService"> </param>
    public ExchangeMailImporter(mireza.Migration.Core.Configuration configuration, ExchangeService service, UserConfiguration user, ExchangeFolderScanner iFolders, CategoryManager categoryManager, ISharePointOnlineService sharePointOnlineService) : base(configuration)
    {
        this.service = service;
        this.user = user;
        // The import name is the database folder key and also the folder name passed to every
        // ProcessResults call.
        folderName = user.ImportName;
        folders = iFolders;
        categoryWriter = categoryManager;
        sharePointDrive = sharePointOnlineService;
        // Reads the inherited configuration field rather than the constructor parameter.
        uploader = new ExchangeItemUploader(this.configuration);
    }

	/// <summary>
	///     Class logger
	/// </summary>
	private static readonly Logger logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);


    /// <summary>
    /// Imports the mailbox 
    /// </summary>
    /// <param name="stats"></param>
    public void ImportAll(IUserStatistics stats)
    {
        try
        {
            logger.Debug("Importing all users");
            var db = DbAccessFactory.Create(configuration, MailMessageFactory.GetConcreteType(), folderName, false, false, false);
            // Only entries whose status column equals the batch status constant are selected; the
            // value is placed inline in the filter string and the second argument is empty.
            var entries = db.GetEntries("status ='" + BatchResult.GRAPH_DESTINATION_MATCH_SOURCE_BATCH_STATUS + "'", "", this.folderName);

            // Running total of the sizes of loaded messages, used to trigger a memory flush from
            // time to time.
            long accumlatedSize = 0;

            for (var i = 0; i < entries.Length; i++)
            {
                // The memory check runs before each message object is created and is given the
                // entry id.
                MemoryUtils.CheckMemoryAvailableToPerformOperation(configuration, logger, entries[i].Id);
                var x = MailMessageFactory.Create(configuration, folderName);
                try
                {
                    // When Load returns false the entry is recorded as a 500 result, and the loop
                    // goes on to the next entry.
                    if (x.Load(entries[i].Id))
                    {
                        // Messages outside the configured date range are skipped without a result
                        // row, but their size still counts toward the flush threshold.
                        if (MailFilter.CheckMessageDateIsInRange(configuration, x))
                        {
                            var sw = Stopwatch.StartNew();
                            try
                            {
                                ProcessMail(x, stats, db);
                                sw.Stop();
                                logger.Debug("Elapsed for {0} ms: {1}", x.Id, sw.ElapsedMilliseconds);
                            }
                            finally
                            {
                                // Stops the stopwatch on the path where ProcessMail threw before
                                // the Stop call.
                                if (sw.IsRunning)
                                {
                                    sw.Stop();
                                }
                            }
                        }

                        accumlatedSize += x.MessageSize;
                    }
                    else
                    {
                        var errMsg = string.Format("could not find message in db {0}",entries[i].Id);

                        ItemResultsHelper.ProcessResults(configuration, db, stats, new List<BatchResult>(new[]
                        {
                            new BatchResult(entries[i].Id, 500, errMsg, null, null, null)
                        }), MessageType.Mail, new ImportMessageBase[]{new ImportMessageBase(entries[i].Id, 0L)}, folderName, false, false, true);
                    }

                    // Example: three loaded messages of size 120000 add up to 360000, which is
                    // above 300000, so memory is flushed and the total goes back to 0.
                    if (accumlatedSize > 300000L)
                    {
                        MemoryUtils.FlushMemory(true);
                        accumlatedSize = 0;
                    }
                }


                finally
                {
                    // Each message is disposed whatever the outcome, including after an exception.
                    if (x != null)
                    {
                        x.Dispose();
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Any exception that reaches this point, including one rethrown by ProcessMail, ends
            // the whole run and is wrapped in ExchangeWSImporterException.
            logger.Error(ex, "Some error occurred during the import of mailbox to Exchange WS: {0}", ex.Message);
            throw new ExchangeWSImporterException(string.Format("GSuiteImporterException: {0}", ex.Message), ex);
        }
    }

	/// <summary>
	///     Actually imports a given email into an Exchange folder.
	/// </summary>
	/// <param name="email"></param>
    /// <param name="stats"></param>
    ///
    /// <param name="db">
    /// The database. </param>
    private void ProcessMail(IInternalMailMessage email, IUserStatistics stats, IDbAccess db)
	{
	    // importId is the database id; the internet message id, adjusted below, is a separate key
	    // used for duplicate detection.
	    var importId = email.Id;
	    Independentsoft.Exchange.FolderId f = null;
	    // Chat messages are reported under their own message type in every result row.
	    var messageType = email.IsChat ? MessageType.ChatMessage : MessageType.Mail;
	    var itemDescription = string.Format("{0} {1}", email.EmailDate, email.InternalSubject);
		
        try
        {

            var id = email.InternalMessageId;
                    
            // For group or public-folder targets the lower-cased import name, with the nested
            // public name in front when that is configured, is appended to the id. This gives the
            // same message a different duplicate key in each target. Example: "<a@b>" with nested
            // name "Pub" and import name "Sales" becomes "<a@b>pub/sales".
            if (user.IsGroupOrPublicFolder())
            {
                if (this.configuration.ExchangeWsNestPublic && !string.IsNullOrEmpty(configuration.ExchangeWsNestedPublicName))
                {
                    id = id + (configuration.ExchangeWsNestedPublicName + "/" + user.ImportName).ToLower();
                }
                else
                {
                    id = id + user.ImportName.ToLower();

                }
            }

            logger.Debug("processing mail {0} with messageId {1}", importId, id);
            // Document migration needs the raw RFC 822 bytes, so they are ensured and the message
            // is parsed again from them before its linked documents are processed.
            if (configuration.DocumentsMigrationType == DocumentMigrationType.Migrate)
            {
                MailMessageUtils.EnsureRfc822Bytes(configuration, email, BackingFileOperation.None);
                email.SetFromMimeBytes(email.Rfc822Message);

                // Each unique recipient of any recipient type is passed to the document import as
                // an AclItem.
                var documentUrisForDocuments = ProcessDocuments(stats, email.GetUniqueRecipients(RecipientType.All).Select(v => new AclItem() {User = v}).ToList(), importId);
                var errorsNotDestPermission = documentUrisForDocuments.Count(v => v.HasException);
                // If any document failed, this message is aborted by the throw below, and one of
                // the handlers at the end of the method records the failure.
                if (errorsNotDestPermission > 0)
                {
                    throw new SharePointImporterException(
                        $@"There are documents that have not been migrated due to soft errors, e.g. {errorsNotDestPermission} document(s) have not been migrated because no destination user / site & no backup import user could be found");
                }

                // Message bodies are rewritten to point at the uploaded documents only when that
                // option is set and at least one document came back.
                if (this.configuration.DocumentsModifyMessages && documentUrisForDocuments.Count > 0)
                {
                    EmailUtils.ModifyMessagesWithDocumentUris(email, documentUrisForDocuments, mireza.Migration.Core.DriveType.OneDrive);
                }

            }

            // An item that is already present gets a 201 result and its temp file removed, so
            // running the import again does not create duplicates.
            if (ItemProcessed(email, id, importId))
            {
                MailMessageUtils.CleanupTempFile(configuration, email);

                ItemResultsHelper.ProcessResults(configuration, db, stats, new List<BatchResult>(new[]
                {
                    new BatchResult(importId, 201, "Item already migrated", itemDescription, null, null)
                }), messageType, new ImportMessageBase[]{new ImportMessageBase(importId, 0L)}, folderName, false, false, true);
            }
            else
            {
                    // With the archive folder structure, the full source path becomes the folder
                    // name and every special-folder flag is cleared, so the message goes into a
                    // named folder rather than Inbox, Sent, Drafts or Trash.
                    if (this.configuration.ArchiveFolderStructure)
                    {
                            logger.Debug("finding folder name in database {0}", importId);
                            email.FolderName = ItemExporterBase.GetFullFolderName(configuration, user, email);

                            email.IsInbox = false;
                            email.IsSent = false;
                            email.IsDraft = false;
                            email.IsTrash = false;
                    }
                    
                    

                    // The first matching branch picks the destination: external entities go to the
                    // Inbox, and groups or public folders to the folder at the import name path.
                    // Recoverable items go under the recoverable items root. Items with no folder
                    // name that are not in a special folder go to a folder named "Inbox", and all
                    // others go to their own folder name.
                    if (user.ObjectType == UserType.ExternalEntity || user.ObjectType == UserType.ExternalEntity)
                        f = folders.GetInboxFolderId();
                    else if(user.IsGroupOrPublicFolder())
                        f = folders.GetOrCreateFolderByPath(user.ImportName, mireza.Migration.Core.BasicFolderType.Inbox);
                    else if(email.IsRecoverableItem)
                        f = folders.GetOrCreateNamedFolder(email.FolderName, email.IsInbox, email.IsSent, email.IsTrash, email.IsDraft, folders.GetRecoverableItemsRootFolder());
                    else if (!email.IsInSpecialFolder() && string.IsNullOrEmpty(email.FolderName))
                        f = folders.GetOrCreateNamedFolder("Inbox", email.IsInbox, email.IsSent, email.IsTrash, email.IsDraft);
                    else
                        f = folders.GetOrCreateNamedFolder(email.FolderName, email.IsInbox, email.IsSent, email.IsTrash, email.IsDraft);

                    logger.Debug("found folder {0} for message {1}", importId, f.Id);

		            {
		                // The message is built for the chosen folder f.
		                MailMessage msg = ExchangeMessageImporter.BuildMailMessage(service.Service, configuration, f, user, email);

                        try
                        {
                            // Category assignment runs before the upload and only does anything on
                            // import platforms newer than Exchange 2007.
                            UpdateProperties(email);

                            logger.Debug("added item, now get id {0}", importId);

                            // The returned item id is kept for the later flag update on completed
                            // tasks.
                            var itemId =
                                uploader.UploadItem(service.Service.Url, service.Service, msg, 0);

                            // Completed tasks get a second update after the upload that sets the
                            // flag properties; other tasks and messages are uploaded as they are.
                            if (email.IsTask)
                            {
                                if (email.MailFlagStatus.Equals(MailFlagStatus.Complete))
                                {
                                    logger.Debug("task is done {0}", importId);

                                    var flagProperties = new List<Property>()
                                    {
                                        new Property(MessagePropertyPath.FlagStatus,
                                            FlagStatus.Complete),
                                        new Property(new PropertyTag(237699075),
                                            1L)
                                    };

                                    PropertyId flagRequestPropertyId =
                                        new PropertyId(34096, StandardPropertySet.Common,
                                            MapiPropertyType.String);
                                    PropertyId flagCompleteTimePropertyId =
                                        new PropertyId(34239, StandardPropertySet.Common,
                                            MapiPropertyType.SystemTime);
                                    PropertyId taskStatusPropertyId =
                                        new PropertyId(34071, StandardPropertySet.Common, MapiPropertyType.SystemTime);
                                    // The epoch value marks a missing start or due time, so those
                                    // properties are added only when a real time is present.
                                    if (!email.FlagStartTime.Equals(DateTimeUtility.EpochTime))
                                    {
                                        flagProperties.Add(new Property(MessagePropertyPath.StartDate,
                                            email.FlagStartTime));
                                    }

                                    if (!email.FlagDueTime.Equals(DateTimeUtility.EpochTime))
                                    {
                                        flagProperties.Add(new Property(MessagePropertyPath.DueDate,
                                            email.FlagDueTime));
                                        flagProperties.Add(new Property(taskStatusPropertyId,
                                            email.FlagDueTime));
                                    }

                                    flagProperties.Add(new Property(flagRequestPropertyId, "Marked by Migration Service"));
                                   
                                    // The completion time is the local time of the import, not a
                                    // value taken from the source.
                                    flagProperties.Add(new Property(flagCompleteTimePropertyId, DateTime.Now));

                                    var update = new ItemChange(itemId) ;
                                    update.PropertiesToSet.AddAll(flagProperties);

                                    service.UpdateItem(update, ConflictResolveMode.NeverOverwrite);
                                }                                   
                            }

                            // The success row passes the built message itself as the import
                            // message record.
                            ItemResultsHelper.ProcessResults(configuration, db, stats, new List<BatchResult>(new[]
                            {
                                new BatchResult(email.Id, 200, "Successfully migrated", itemDescription, null, null)
                            }), messageType, new IImportMessage[]{msg}, folderName, false, false, true);

                        }
                        finally
                        {
                            // The built message is disposed even if the upload or the flag update
                            // throws.
                            if (msg != null)
                            {
                                ((IDisposable)msg).Dispose();
                            }
                        }
                    }

            }
        }

        catch (FailMigrationException ex)
        {
            // A FailMigrationException is recorded as a 500 result and then its inner exception is
            // rethrown. This ends the calling loop in ImportAll, or reaches the callback in
            // ImportMessageIds.
            logger.Error(ex,
                "Error while migrating mail message {0}",
                importId);
            ItemResultsHelper.ProcessResults(configuration, db, stats, new List<BatchResult>(new[]
            {
                new BatchResult(importId, 500, ex.Message, null, null, null)
            }), messageType, folderName);
            throw ex.InnerException;
        }
	    catch (Exception ex)
	    {
            // Any other exception is only logged and recorded, together with the message's retry
            // information, so the caller goes on to the next message.
            logger.Error(ex,
	            "Error while migrating mail message {0}",
	            importId);
            ItemResultsHelper.ProcessResults(configuration, db, stats, new List<BatchResult>(new[]
            {
                new BatchResult(importId, 500, ex.Message, itemDescription, null, email.FailedItemRetry)
            }), messageType, folderName);
        }
	    finally
	    {
	        // Memory is trimmed after every message, whether it succeeded, was skipped as a
	        // duplicate or failed.
	        MemoryUtils.FlushMemoryLow();
	    }
	}

    /// <summary>
    /// Imports the given messages 
    /// </summary>
    /// <param name="stats"></param>
    public void ImportMessageIds(IUserStatistics stats, List<string> msgs, Action<Exception> exceptionCallback)
    {
        // Unlike ImportAll, a message that cannot be loaded throws a DatabaseException, which
        // stops the rest of the list.
        try
        {
            logger.Debug("Importing all users with callback method");

            var db = DbAccessFactory.Create(configuration, MailMessageFactory.GetConcreteType(), folderName, false, false, false);

            long accumlatedSize = 0;
            foreach (string msg in msgs)
            {
                var x = MailMessageFactory.Create(configuration, folderName);
                try
                {
                    if (x.Load(msg))
                    {
                        if (MailFilter.CheckMessageDateIsInRange(configuration, x))
                        {
                            var sw = Stopwatch.StartNew();
                            try
                            {
                                ProcessMail(x, stats, db);
                                sw.Stop();
                                logger.Debug("Elapsed for {0} ms: {1}", x.Id, sw.ElapsedMilliseconds);
                            }
                            finally
                            {
                                if (sw.IsRunning)
                                {
                                    sw.Stop();
                                }
                            }

                        }

                        accumlatedSize += x.MessageSize;

                    }
                    else
                    {
                        throw new DatabaseException(string.Format("could not find message in db {0}", msg));
                    }
                }
                finally
                {
                    if (x != null)
                    {
                        x.Dispose();
                    }
                }

                // This check sits outside the try, so it is reached only when the message was
                // handled without an exception escaping.
                if (accumlatedSize > 300000L)
                {
                    MemoryUtils.FlushMemory(true);
                    accumlatedSize = 0;
                }
            }
        }
        catch (Exception ex)
        {
            logger.Error(ex, "Some error occurred during the import of mailbox to Exchange WS: {0}", ex.Message);
            // Errors go to the callback instead of being thrown, so the caller decides what
            // happens next.
            exceptionCallback(new ExchangeWSImporterException(string.Format("GSuiteImporterException: {0}", ex.Message), ex));
        }
    }
    /// <summary>
    /// Returns true if the mailbox already holds the item under any of three keys: the adjusted
    /// message id, the database id or the metadata id.
    /// </summary>
    private bool ItemProcessed(IInternalMailMessage msg, string id, string s)
    {
        return folders.ContainsMailItem(id)  // message id location
            || folders.ContainsMailItem(s)   // metadata location
            || folders.ContainsMailItem(msg.GetMetadataId());
    }

    /// <summary>
    /// Each label becomes a category. The message's existing colored category with the same name is
    /// reused when there is one; otherwise a new category with only the name set is used. The list
    /// is then handed to AddCategories with the configured label replacements.
    /// </summary>
    private void UpdateProperties(IInternalMailMessage email)
    {
        if (PlatformVersionHelper.IsExchangeWSImportVersionNewerThan2007(configuration.MigrationPlatformImport))
        {
            var labels = new List<ColoredCategory>();
            foreach (var lb in email.Labels)
            {
                var c = email.Categories.FirstOrDefault(v => lb.Equals(v.Name));
                labels.Add(c ?? new ColoredCategory() {Name = lb});
            }

            AddCategories(labels, MessageLabelHelper.GetReplacedMessageLabels(configuration, user));
        }
    }

    /// <summary>
    /// The process documents.
    /// </summary>
    ///
    /// <param name="stats">
    /// The statistics. </param>
    /// <param name="recipients">
    /// The recipients. </param>
    /// <param name="docId">
    /// Identifier for the document. </param>
    ///
    /// <returns>
    /// A List&lt;UploadedDocument&gt; </returns>
    private List<UploadedDocument> ProcessDocuments(IUserStatistics stats, List<AclItem> recipients, string docId)
    {
        // The factory, the SharePoint service and the OneDrive importer are each built once, on
        // the first call, and reused; a service given to the constructor is kept as it is.
        if (sharePointObjectFactory == null)
        {
            sharePointObjectFactory =
                new OneDriveSharePointObjectFactory(new mireza.Migration.SharePoint.Common.ConfigurationResolver(configuration, false, true));
        }

        if (sharePointDrive == null)
        {
            sharePointDrive = sharePointObjectFactory.CreateSharePointOnlineService(user, null, false, false, stats);
        }

        logger.Debug("processing docs {0}", docId);

        if (oneDriveImporter == null)
        {
            oneDriveImporter = sharePointObjectFactory.CreateOneDriveImporter(user, sharePointDrive);
        }

        // Returns one entry per document linked to this id; the caller counts the entries that
        // carry an exception.
        return oneDriveImporter.ProcessDocumentId(stats, docId, recipients);
    }
}
