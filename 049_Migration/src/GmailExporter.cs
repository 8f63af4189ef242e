/*
 * Exports a Google user's Gmail messages or chat messages, one message at a time, into a migration
 * pipeline. GetEmailMessagesAndLabels pages through message ids and passes each to
 * GetItemBySourceId. That method reads metadata, skips items it has already seen, migrated or
 * found at the destination, then builds an IInternalMailMessage. Chat messages are rebuilt from
 * the JSON payload; mail is downloaded as raw RFC822 into memory, a file or a stream, as
 * configured. The message and its label names then go to a history manager, which exports and
 * records it. RetryFailedItems replays recorded failures through the same per-message path, and
 * one static lock serialises import monitor calls across all instances.
 */
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Google;
using Google.Apis.Gmail.v1;
using Google.Apis.Gmail.v1.Data;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using mireza.Common;
using mireza.Common.DI;

/// <summary>
/// GMail Export handler.
/// </summary>
internal sealed class GmailExporter : IDisposable
{
    /// <summary>
    /// Static, so every exporter instance in the process shares it and their ProcessStoredIds and
    /// CheckImport calls on the import monitor never run at the same time.
    /// </summary>
    private static readonly object lockObjectImportMonitor = new object();
    private static readonly Logger logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Used entities to ignore (messages already created or already handled).
    /// </summary>
    private readonly SqliteBackedDictionary<Object> entityCache;

    /// <summary>
    /// email address of the google user.
    /// </summary>
    private readonly string importEmailAddress;
    private readonly UserConfiguration userConfiguration;

    private readonly UserStatistics userStatistics;
    private readonly Configuration configuration;

    /// <summary>
    /// Label id to Label map. getLabels fills it in bulk through the indexer, overwriting entries
    /// on a reload, and getLabel adds ids it had to fetch one by one.
    /// </summary>
    private readonly Dictionary<string, Label> gmailLabels = new Dictionary<string, Label>();
    private readonly GmailService gmailService;
    private readonly GoogleMailService googleMailService;
    private readonly IImportMonitor importMonitor;
    private readonly IFailedItemManager failedItemManager;
    private readonly string importName;

    /// <summary>
    /// Initializes a new instance of the <see cref="GmailExporter"/> class.
    /// </summary>
    /// <param name="configuration"> Application Configuration</param>
    /// <param name="userConfiguration"> User Configuration.</param>
    /// <param name="userStatistics"> User export Statistics. </param>
    /// <param name="importMonitor"> Import Thread monitor for large content operation. </param>
    public GmailExporter(Configuration configuration, UserConfiguration userConfiguration,
        UserStatistics userStatistics, IImportMonitor importMonitor, IFailedItemManager failedItemManager)
    {
        this.configuration = configuration;
        this.userConfiguration = userConfiguration;
        this.importName = userConfiguration.ImportName;
        // Resolved for the Export direction; this address is the Gmail user id for every API
        // request made by this class.
        this.importEmailAddress = GoogleAddressUtil.GetEmail(userConfiguration, configuration, Direction.Export);

        this.userStatistics = userStatistics;
        // Keys are cacheEntryId values built in GetItemBySourceId; a key is added before its
        // message is processed, so a message listed twice in the same run is handled once.
        this.entityCache = new SqliteBackedDictionary<object>(configuration, false);

        // Gmail API client acting as the export user, used for listing, metadata, full-message and
        // label requests.
        this.gmailService = new GoogleServiceFactory(this.configuration).Gmail(this.importEmailAddress, true);

        // Performs the raw message download that the three writeMessageTo methods stream into an
        // Rfc822CryptoStream.
        this.googleMailService = new GoogleMailService(
            this.configuration,
            this.configuration.GMailAdminName,
            this.importEmailAddress,
            this.userConfiguration.ImportName,
            Direction.Export);
        this.importMonitor = importMonitor;
        this.failedItemManager = failedItemManager;
    }

    /// <summary>
    /// Dispose of the cache.
    /// </summary>
    public void Dispose()
    {
        // Only the entity cache is released here.
        if (this.entityCache != null)
        {
            this.entityCache.Dispose();
        }
    }

    internal void CheckLabelAccess()
    {
        // The label list is discarded; the call matters only for whether ExecuteWithRetry
        // completes or throws, so callers can use it to probe mail access.
        this.gmailService.Users.Labels.List(this.importEmailAddress).ExecuteWithRetry(
            this.configuration,
            scopeMessageType: ScopeMessageType.Mail,
            actionDescription: $"Getting Label from {this.importEmailAddress} ");
    }

    private void FillAvailableLabels()
    {
        try
        {
            logger.Debug("Loading Labels");
            this.userStatistics.UpdateStatus("Loading Labels", MigrationState.InProgress);

            // Runs getLabels under a manually configured RetryExecuterBase, so a failed label
            // load, including the GoogleExporterException getLabels throws on an empty response,
            // is attempted again before giving up.
            RetryExecuterBase executer = new RetryExecuterBase(
                new RetryExecuterManualConfiguration(5, 250, 10000));
            executer.Execute(
                new Action(this.getLabels),
                "get the certificates of active users",
                false, false);
        }
        catch (Exception ex)
        {
            // Any error that escapes the retry executor is turned into a GoogleExporterException,
            // which ExportMail does not catch, so a label load failure ends that export.
            logger.Warn("Failed to Export Labels", ex.Message);
            // Uses the outer message and falls back to the inner exception's message only when the
            // outer one is null.
            throw new GoogleExporterException(ex.Message ?? ex.InnerException.Message);
        }
    }

    /// <summary>
    /// Get the emal message and labels to import/Export from google account.
    /// </summary>
    public void ExportMail(MailProcessingMode mode)
    {
        logger.Debug("Start Mail Export");

        // Labels are preloaded only for Mail mode; in Chat mode getLabel returns the configured
        // chat label without consulting gmailLabels.
        if (mode == MailProcessingMode.Mail)
        {
            this.FillAvailableLabels();
        }
        this.GetEmailMessagesAndLabels(mode);

        // Runs after every page has been processed, so the monitor can handle ids still stored for
        // this user; a null monitor skips the step.
        lock (GmailExporter.lockObjectImportMonitor)
        {
            // Process the rest of the migrations of this user
            this.importMonitor?.ProcessStoredIds(this.userStatistics, MessageType.Mail);
        }
    }

    public void RetryFailedItems(IEnumerable<FailedItemRetry> failedItems)
    {
        // A null or empty sequence returns before any label loading or monitor call.
        if (failedItems == null || !failedItems.Any())
        {
            logger.Trace("No failed Items");
            return;
        }

        logger.Debug("Export Failed Mail Items");
        // Makes the label preload happen at most once per call and only if a Mail-mode item is
        // met; if FillAvailableLabels throws, the flag stays false and the next Mail item tries
        // again.
        bool labelsLoadedToRetry = false;
        foreach (FailedItemRetry failedItem in failedItems)
        {
            try
            {
                // SourceIds is decoded back into the Gmail message id and mode that
                // CreateMailChatId stored when the failure was first recorded; items from other
                // sources are skipped.
                if (!GoogleFailedItemHelper.GetMail(failedItem.SourceIds, out string mailId, out MailProcessingMode? mode))
                {
                    logger.Debug("RetryItem, {id} does not contain gmail", failedItem.Id);
                    continue;
                }

                if (mode == MailProcessingMode.Mail && !labelsLoadedToRetry)
                {
                    this.FillAvailableLabels();
                    labelsLoadedToRetry = true;
                }

                // Goes through the same dedup and export path as a first run; the entity cache,
                // migration history and destination checks can each end the retry early.
                this.GetItemBySourceId(mailId, DateTime.Now, mode.Value);
            }
            catch (Exception ex)
            {
                // Any exception for this item, including the scope and thread exceptions
                // GetItemBySourceId rethrows, is recorded here against the failed item's own id,
                // and the loop moves on.
                ItemResultExport itemResult = ItemExporterBase.GetItemResultExport(
                    this.configuration,
                    failedItem.Id,
                    this.userConfiguration.ImportName,
                    MessageType.Mail
                    );
                itemResult.Details = "Item previously Failed to migrate";

                // Counted as an email failure whatever the mode of the failed item.
                this.userStatistics.EmailExportFailure++;
                itemResult.FailedItem = failedItem;
                ItemExporterBase.SaveItemError(
                    itemResult,
                    failedItem.Id,
                    MessageType.Mail,
                    ex);
            }
        }

        lock (GmailExporter.lockObjectImportMonitor)
        {
            // Same flush as at the end of ExportMail, so ids the monitor stored during the retries
            // are processed.
            this.importMonitor?.ProcessStoredIds(this.userStatistics, MessageType.Mail);
        }
    }

    /// <summary>
    /// Lists message ids matching the configured query and hands each to GetItemBySourceId, which
    /// does all per-message work and records its own results.
    /// </summary>
    private void GetEmailMessagesAndLabels(MailProcessingMode mode)
    {
        this.userStatistics.UpdateStatus("Start Message Processing", MigrationState.InProgress);
        UsersResource.MessagesResource.ListRequest request = this.gmailService.Users.Messages.List(this.importEmailAddress);

        // Query and spam/trash inclusion come from configuration, and the query also depends on
        // whether mail or chat is being exported.
        request.Q = GmailQueryHelper.GetQuery(this.configuration, mode);
        request.IncludeSpamTrash = GmailQueryHelper.GetIncludeSpamTrashParameter(this.configuration.MigrationFolders);

        int pageCount = 0;
        do
        {
            // BadRequest is passed as a transient error, so ExecuteWithRetry retries it as well.
            ListMessagesResponse response = request.ExecuteWithRetry(
                this.configuration,
                scopeMessageType: ScopeMessageType.Mail,
                transientErrors: new List<HttpStatusCode> { HttpStatusCode.BadRequest },
                actionDescription: $"Getting all  mail from {this.importEmailAddress} ");

            // A null response ends paging for this user without raising an error.
            if (response == null)
            {
                break;
            }

            // The next-page token is taken before the page is checked, because the loop condition
            // reads request.PageToken to decide whether another page exists.
            request.PageToken = response.NextPageToken;
            if (response.Messages == null || !response.Messages.Any())
            {
                logger.Debug("No Data On Page {id}", pageCount++);
                // In a do-while, continue jumps to the while condition, so an empty page that
                // still carries a next-page token moves on to that page.
                continue;
            }

            logger.Debug($"Got {response.Messages.Count} on Page {pageCount++} of  with {response.ResultSizeEstimate} estimated size");

            foreach (Message message in response.Messages)
            {
                // Each message is stamped with the current time as its last update time when it is
                // passed on.
                this.GetItemBySourceId(message.Id, DateTime.Now, mode);
            }
        }
        while (!string.IsNullOrEmpty(request.PageToken));
    }

    /// <summary>
    /// takes a File from the archive, converts it and uploads.
    /// </summary>
    private void GetItemBySourceId(string mailId, DateTime lastUpdateTime, MailProcessingMode mode)
    {
        // Only Mail mode maps to MessageType.Mail; every other mode is treated as a chat message.
        MessageType messageType = mode == MailProcessingMode.Mail
            ? MessageType.Mail
            : MessageType.ChatMessage;

        logger.Debug("GetItemBySourceId", messageType.ToString());

        // On false, GetMailAndMetaData has already recorded the failure and its retry entry, so
        // the item just ends here.
        if (!this.GetMailAndMetaData(
                mailId,
                mode,
                out Message hasMessage,
                out Dictionary<string, List<string>> headerCollections,
                out List<string> timeStampHeaders))
        {
            return;
        }

        // For chat, GetMailAndMetaData put a synthesized Message-ID into the headers, so this
        // lookup finds that synthesized value.
        string sourceFileId = MailMessageUtils.GetHeaderValue(headerCollections, MailConstants.HEADER_MESSAGEID);
        if (string.IsNullOrEmpty(sourceFileId))
        {
            sourceFileId = $"<{mailId}@{this.configuration.GoogleExportDomain}>";
        }

        // The import name is appended after the delimiter so the same message exported under
        // different imports gets different keys; this key is used for the cache, history, results,
        // temp file and monitor.
        string cacheEntryId = sourceFileId + Delimiters.IdValidationDelimiter + this.userConfiguration.ImportName;

        logger.Debug("Processing messageitem {id}", sourceFileId);

        // Check Hash table - if the object was handled already (parallel threads)
        if (this.entityCache.ContainsKey(cacheEntryId))
        {
            logger.Debug("Item Already Submitted for Migration-Id: {id}", cacheEntryId);
            return;
        }
        else
        {
            // Added before any further check or download, so a later failure still marks the
            // message as handled for the rest of this run.
            this.entityCache.Add(cacheEntryId);
        }

        // Has this item been migrated before? Has hte item arrived in google storage?
        if (DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(
            this.configuration,
            this.importName,
            cacheEntryId))
        {
            logger.Debug("skipping uploaded: {id} has already been uploaded.", cacheEntryId);
            // Recorded as already migrated and the message is neither downloaded nor exported.
            ItemResult.SaveAlreadyMigratedResult(
                this.configuration,
                this.userStatistics,
                cacheEntryId,
                this.userConfiguration.ImportName,
                MessageType.Mail,
                true,
                true,
                "Item found in migration history");
            return;
        }

        // The destination check runs only when the Date header parses; otherwise the message goes
        // straight on to export. The == true comparison is needed because the null-conditional
        // call yields a nullable bool, and a missing monitor gives null, which counts as not
        // found.
        if (Rfc822DateParser.TryParse(MailMessageUtils.GetHeaderValue(headerCollections, MailConstants.DATE), out DateTime? emailDate)
            && this.importMonitor?.HadDestinationItem(messageType, cacheEntryId, emailDate, mailId) == true)
        {
            logger.Debug("skipping uploaded: {id} has already been uploaded.", cacheEntryId);
            ItemResult.SaveAlreadyMigratedResult(
                this.configuration,
                this.userStatistics,
                cacheEntryId,
                this.userConfiguration.ImportName,
                MessageType.Mail,
                true,
                true,
                "Item found at destination");
            return;
        }

        // Created before the download so the second try block can save either success or error
        // against the same result.
        ItemResultExport itemResult = new ItemResultExport(this.configuration, this.importName)
        {
            UserId = this.importName,
            Details = $"Subject: '{MailMessageUtils.GetHeaderValue(headerCollections, MailConstants.DATE)}' "
                + $"From: '{MailMessageUtils.GetHeaderValue(headerCollections, MailConstants.HEADER_FROM)}'",
            DetailedType = messageType.ToString(),
            Id = cacheEntryId
        };

        // The message is disposed on every exit below: in each catch of the first try block and in
        // the finally of the second.
        IInternalMailMessage mailMesage = MailMessageFactory.Create(this.configuration, this.importName);

        // Derived from cacheEntryId and used only by the file and stream storage paths and by
        // temp-file cleanup.
        string tempFilename = MailMessageUtils.GetTempFileName(this.configuration, cacheEntryId);

        try
        {
            // Created up front and attached to both the message and the result, so any failure
            // recorded later carries the encoded mail id and mode that RetryFailedItems decodes.
            mailMesage.FailedItemRetry = this.failedItemManager.CreateFailedItemRetry(
                this.configuration,
                this.importName,
                cacheEntryId,
                MessageType.Mail,
                GoogleFailedItemHelper.CreateMailChatId(mailId, mode),
                this.userConfiguration.ExportName);
            itemResult.FailedItem = mailMesage.FailedItemRetry;

            // Chat items are not downloaded as RFC822; the full JSON message is fetched and
            // converted instead. In Chat mode GetMailAndMetaData left hasMessage null, and this
            // assignment supplies the message that getLabel reads later.
            if (mode == MailProcessingMode.Chat)
            {
                UsersResource.MessagesResource.GetRequest fullRequest = this.gmailService.Users.Messages.Get(this.importEmailAddress, mailId);
                fullRequest.Format = UsersResource.MessagesResource.GetRequest.FormatEnum.Full;
                hasMessage = fullRequest.ExecuteWithRetry(
                        this.configuration,
                        scopeMessageType: ScopeMessageType.Mail,
                        actionDescription: $"Getting messages {this.importEmailAddress} ");

                this.updateMimeMessageByMessage(hasMessage, mailMesage, sourceFileId);

                itemResult.Details = $"Msg: '{mailMesage.EmailDate}' ' {mailMesage.Subject}'";

                // Set deprovisioning props
                if (this.configuration.IsDeprovisioningMode)
                {
                    // Deprovisioning mode copies the Gmail id, platform and the message's
                    // identifying fields onto the message's source and internal properties.
                    mailMesage.SourceId = mailId;
                    mailMesage.SourcePlatform = this.configuration.MigrationPlatform;
                    mailMesage.InternalMessageId = sourceFileId;
                    mailMesage.InternalSubject = mailMesage.Subject;
                    mailMesage.InternalFromAddress = mailMesage.FromAddress;
                }
            }
            else
            {
                // Export URL filled with the user address and Gmail message id; GoogleMailService
                // downloads the raw message from it.
                string downloadUriGmail = string.Format(
                    MailConstants.EXPORT_URL,
                    this.importEmailAddress,
                    mailId);

                (int rfcMessageSize, bool hasAttachments) values;
                // Memory sizes its buffer from the metadata message, SystemFile writes through a
                // temporary file, and any other value uses the stream writer; each returns the
                // RFC822 size and an attachment flag.
                switch (this.configuration.MailStorage)
                {
                    case IntermediateMailStorage.Memory:
                        values = this.writeMessageToMemory(
                            cacheEntryId,
                            mailMesage,
                            hasMessage,
                            downloadUriGmail);
                        break;

                    case IntermediateMailStorage.SystemFile:
                        values = this.writeMessageToFile(
                            cacheEntryId,
                            mailMesage,
                            tempFilename,
                            downloadUriGmail);
                        break;

                    default:
                        values = this.writeMessageToStream(
                            cacheEntryId,
                            mailMesage,
                            tempFilename,
                            downloadUriGmail);
                        break;
                }

                // Set after the content has been loaded, so the message carries the id the cache
                // key was built from even when the raw message had no Message-ID.
                mailMesage.AddHeaderField(MailConstants.HEADER_MESSAGEID, sourceFileId);

                if (this.configuration.IsDeprovisioningMode)
                {
                    mailMesage.SourceId = mailId;
                    mailMesage.SourcePlatform = this.configuration.MigrationPlatform;
                    // Deprovisioning headers are built from the metadata headers plus the size and
                    // attachment flag returned by the storage step.
                    MailMessageUtils.SetDeprovisioningHeaders(
                        headerCollections,
                        sourceFileId,
                        mailMesage,
                        values.rfcMessageSize,
                        values.hasAttachments
                        );
                }
            }
        }
        catch (GoogleScopeException)
        {
            // Scope errors are rethrown after freeing the temp file and message, with no item
            // failure recorded here.
            MailMessageUtils.CleanupTempFile(this.configuration, mailMesage);
            mailMesage.Dispose();
            throw;
        }
        catch (Exception itemException)
        {
            // Any other download or conversion error is recorded as an export failure with its
            // retry entry, and the item stops before export.
            logger.Error(itemException, "Failed to create RFC822 version of message Id:{id}", sourceFileId);
            MailMessageUtils.CleanupTempFile(this.configuration, mailMesage);
            ItemResult.RecordItemExportFailure(
                this.configuration,
                cacheEntryId,
                this.importName,
                messageType,
                $"E-Mail Message id{mailId} can't be imported: {itemException.Message}",
                this.userStatistics,
                mailMesage.FailedItemRetry);

            mailMesage.Dispose();
            return;
        }

        try
        {
            List<string> labels = this.getLabel(mode, hasMessage, cacheEntryId);
            // Starts true so a message whose history shows it was already processed still has its
            // result saved as a success.
            bool saveHistory = true;

            // now get the keys and metadata values to prevent reupload
            // saves item only when allowed
            GoogleAppointmentExporter historyManager = new GoogleAppointmentExporter(
                this.configuration,
                this.userConfiguration,
                cacheEntryId,
                MessageType.Mail,
                lastUpdateTime);

            try
            {
                // Export and Save run only for unprocessed items; the && short-circuit skips Save
                // when the export returned false. Save receives false in deprovisioning mode and
                // true otherwise.
                if (!historyManager.ItemHasBeenProcessed(this.importName))
                {
                    saveHistory = historyManager.ExportMailMessage(
                        mailMesage,
                        labels,
                        this.userStatistics,
                        mode);

                    saveHistory = saveHistory && historyManager.Save(this.userStatistics, !this.configuration.IsDeprovisioningMode);
                }
                else
                {
                    // Already processed items are reported as HTTP 201 Created with reason
                    // PreviousImport.
                    itemResult.Code = (int)HttpStatusCode.Created;
                    itemResult.Reason = "PreviousImport";
                }

                // Record the item as restored..

                if (saveHistory)
                {
                    ((ItemResult)itemResult).Save(true, true);
                    // Do this after we update the history worker since that can take seconds to complete...
                    if (mode == MailProcessingMode.Mail)
                    {
                        // Success is counted per mode, matching the separate failure counters in
                        // the catch below.
                        this.userStatistics.EmailExportSuccess++;
                    }
                    else
                    {
                        this.userStatistics.ChatMessageExportSuccess++;
                    }

                    lock (GmailExporter.lockObjectImportMonitor)
                    {
                        // Reports the item's original size to the import monitor under the shared
                        // lock.
                        this.importMonitor?.CheckImport(
                            cacheEntryId,
                            historyManager.OriginalSize,
                            this.userStatistics, MessageType.Mail);
                    }
                }
                else
                {
                    // When history was not saved, only the temp file is cleaned up; no success or
                    // failure is counted for the item.
                    MailMessageUtils.CleanupTempFile(this.configuration, mailMesage);
                }
            }
            finally
            {
                // Disposed whether export and save succeed or throw.
                historyManager.Dispose();
            }
        }
        catch (GoogleScopeException)
        {
            // Scope errors, import thread errors and thread join timeouts propagate unrecorded;
            // only other exceptions below count as item failures.
            throw;
        }
        catch (ImportThreadException)
        {
            throw;
        }
        catch (mireza.Migration.Core.CustomExceptions.ThreadJoinTimeoutIsOverException)
        {
            throw;
        }
        catch (Exception messageGetException)
        {
            if (mode == MailProcessingMode.Mail)
            {
                // Failure counts follow the mode, and the error is saved on the result that
                // already carries the failed-item retry.
                this.userStatistics.EmailExportFailure++;
            }
            else
            {
                this.userStatistics.ChatMessageExportFailure++;
            }

            ItemExporterBase.SaveItemError(itemResult, cacheEntryId, messageType, messageGetException);
        }
        finally
        {
            // Runs on success and on every failure path of this block, including the rethrows.
            mailMesage.Dispose();
        }
    }

    /// <summary>
    /// Post the mail message to a file.
    /// Generates BackupFile.
    /// </summary>
    /// <param name="cacheEntryId"> id to identify message. header or mailId.</param>
    /// <param name="mailMesage"> mail message  to write the htm content to.</param>
    /// <param name="tempFilename"> file to store the htm content to.</param>
    /// <param name="downloadUri"> url to the gmail export API.</param>
    /// <returns>tupe with information about the rfc message size and has Feature Attachment.</returns>
    private (int rfcMessageSize, bool hasAttachments) writeMessageToFile(
        string cacheEntryId,
        IInternalMailMessage mailMesage,
        string tempFilename,
        string downloadUri)
    {
        // Both values stay at their defaults if the download throws, though the exception still
        // propagates.
        bool hasFeatureAttachment = false;
        int rfcMessageSize = 0;
        try
        {
            // The crypto stream wraps a plain write stream on the temp file and receives the raw
            // RFC822 bytes from GoogleMailService.
            using (var fileWriter = new Rfc822CryptoStream(
                System.IO.File.OpenWrite(tempFilename),
                FileHashType.None,
                FileHashUtils.GetImportType(this.configuration),
                false,
                true,
                false))
            {
                this.googleMailService.GetEmailMessage(
                    cacheEntryId,
                    downloadUri,
                    fileWriter);
                // CompleteWrite is called before Length, HasAttachments and the hash are read, so
                // those values describe the finished message.
                fileWriter.CompleteWrite();

                hasFeatureAttachment = fileWriter.HasAttachments;

                // The stream length is cast to int, so sizes are held as int.
                rfcMessageSize = (int)fileWriter.Length;
                mailMesage.Md5Hash = this.configuration.IsDeprovisioningMode
                    ? fileWriter.GetDestinationHash()
                    : string.Empty;
            }

            // Outside deprovisioning, the message is parsed from the temp file after the writer is
            // disposed and the file is complete.
            if (!this.configuration.IsDeprovisioningMode)
            {
                mailMesage.LoadEml(tempFilename);
            }

            return (rfcMessageSize, hasFeatureAttachment);
        }
        finally
        {
            // delete backed stream
            if (!this.configuration.IsDeprovisioningMode)
            {
                // The temp file is deleted after LoadEml, or after a failed download, outside
                // deprovisioning; in deprovisioning mode it is kept.
                AutoDeleteFileStream.Delete(tempFilename);
            }
        }
    }

    /// <summary>
    /// Post the mail message to a stream.
    /// Generates BackupStream.
    /// </summary>
    /// <param name="cacheEntryId"> id to identify message. header or mailId.</param>
    /// <param name="mailMesage"> mail message  to write the htm content to.</param>
    /// <param name="tempFilename"> file to store the htm content to.</param>
    /// <param name="downloadUri"> url to the gmail export API.</param>
    /// <returns>tupe with information about the rfc message size and has Feature Attachment.</returns>
    private (int rfcMessageSize, bool hasAttachments) writeMessageToStream(
        string cacheEntryId,
        IInternalMailMessage mailMesage,
        string tempFilename,
        string downloadUri)
    {
        Rfc822CryptoStream streamWriter;

        // Deprovisioning keeps the encrypted backing file (Create) and copies its AES key, IV and
        // random block onto the message; otherwise the backing file uses Delete and the bytes are
        // copied into the message.
        if (this.configuration.IsDeprovisioningMode)
        {
            // Called before the deprovisioning stream is constructed.
            ResettableCryptoStream.GetAes();
            streamWriter = new Rfc822CryptoStream(
                tempFilename,
                FileHashType.None,
                FileHashUtils.GetImportType(this.configuration),
                BackingFileOperation.Create,
                false,
                true,
                false);
            mailMesage.StoreKeyBytes = streamWriter.Aes.Key;
            mailMesage.StoreIVBytes = streamWriter.Aes.IV;
            mailMesage.StoreRandomValue = streamWriter.RandomBlock;
        }
        else
        {
            streamWriter = new Rfc822CryptoStream(
                tempFilename,
                FileHashType.None,
                FileHashType.None,
                BackingFileOperation.Delete,
                false,
                true,
                false);
        }

        // The size and attachment flag are read inside the using block, after CompleteWrite and
        // before the stream is disposed.
        using (streamWriter)
        {
            this.googleMailService.GetEmailMessage(
                cacheEntryId,
                downloadUri,
                streamWriter);
            streamWriter.CompleteWrite();

            if (!this.configuration.IsDeprovisioningMode)
            {
                // Outside deprovisioning, the message is built from a byte copy of the written
                // content.
                mailMesage.SetFromMimeBytes(streamWriter.CopyAsByteArray(true));
            }
            else
            {
                // In deprovisioning mode the message keeps only the destination hash, and its
                // content stays in the backing file.
                mailMesage.Md5Hash = streamWriter.GetDestinationHash();
            }

            return ((int)streamWriter.Length, streamWriter.HasAttachments);
        }
    }

    /// <summary>
    /// Post the mail message to a memory span.
    /// Generates BackupByteArray.
    /// </summary>
    /// <param name="cacheEntryId"> id to identify message. header or mailId.</param>
    /// <param name="mailMesage"> mail message  to write the htm content to.</param>
    /// <param name="hasMessage"> source mail message.</param>
    /// <param name="downloadUri"> url to the gmail export API.</param>
    /// <returns>tupe with information about the rfc message size and has Feature Attachment.</returns>
    private (int rfcMessageSize, bool hasAttachments) writeMessageToMemory(
        string cacheEntryId,
        IInternalMailMessage mailMesage,
        Message hasMessage,
        string downloadUri)
    {
        // SizeEstimate from the metadata request sets only the initial capacity, with 1024 when
        // Gmail gave none; the MemoryStream grows past it. This path runs only in Mail mode, where
        // hasMessage comes from the metadata request.
        using (var memoryWriter = new Rfc822CryptoStream(
                new System.IO.MemoryStream(hasMessage.SizeEstimate ?? 1024),
                FileHashType.None,
                FileHashUtils.GetImportType(this.configuration),
                false,
                true,
                false))
        {
            this.googleMailService.GetEmailMessage(
                cacheEntryId,
                downloadUri,
                memoryWriter);
            memoryWriter.CompleteWrite();

            // The size returned below is the length of this copied array, not the stream's Length
            // as in the other two writers.
            byte[] messageByteArray = memoryWriter.CopyAsByteArray(true);

            if (this.configuration.IsDeprovisioningMode)
            {
                // In deprovisioning mode the raw bytes and hash are stored on the message;
                // otherwise it is parsed from them.
                mailMesage.Rfc822Message = messageByteArray;
                mailMesage.Md5Hash = memoryWriter.GetDestinationHash();
            }
            else
            {
                mailMesage.SetFromMimeBytes(messageByteArray);
            }

            return (messageByteArray.Length, memoryWriter.HasAttachments);
        }
    }

    /// <summary>
    /// Turns Gmail label ids into label names; messageId is used only in the warning log.
    /// </summary>
    private List<string> getLabel(MailProcessingMode mode, Message hasMessage, string messageId)
    {
        var labels = new List<string>();

        // A message without label ids gets an empty list, even in Chat mode.
        if (hasMessage.LabelIds == null
            || !hasMessage.LabelIds.Any())
        {
            return labels;
        }

        // Chat items, and mail carrying the CHAT label, get only the configured chat label; in
        // deprovisioning-archive mode they get an empty list.
        if(mode == MailProcessingMode.Chat
            || hasMessage.LabelIds.Contains("CHAT"))
        {
            if(!this.configuration.IsDeprovisioningArchive)
            {
                labels.Add(this.configuration.GoogleExportChatsLabel);
            }

            return labels;
        }

        // Ids are resolved from the cache first, and a miss is fetched one by one, e.g. ids INBOX
        // and Label_7 with only INBOX cached give INBOX's name from the map and one Get request
        // for Label_7.
        foreach (string labelId in hasMessage.LabelIds)
        {
            if (this.gmailLabels.ContainsKey(labelId))
            {
                labels.Add(this.gmailLabels[labelId].Name);
            }
            else
            {
                try
                {
                    // NotFound is passed with ReturnBehaviour.Null, and a null label is skipped
                    // below, so a label that returns null drops out of the list.
                    Label label = this.gmailService.Users.Labels.Get(this.importEmailAddress, labelId)
                            .ExecuteWithRetry(
                                this.configuration,
                                new List<HttpStatusCode> { HttpStatusCode.NotFound },
                                ReturnBehaviour.Null,
                                scopeMessageType: ScopeMessageType.Mail,
                                actionDescription: $"Getting Partial message Details from {this.importEmailAddress} ");

                    if (label == null)
                    {
                        continue;
                    }

                    // Fetched labels are cached so later messages with the same id need no
                    // request.
                    this.gmailLabels.Add(label.Id, label);
                    labels.Add(label.Name);
                }
                catch (GoogleScopeException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    // Other lookup failures drop just that label with a warning; the rest of the
                    // list is still built.
                    logger.Warn("failed to get label for {messageId} {msg}", messageId, ex.Message);
                }
            }
        }

        return labels;
    }

    /// <summary>
    /// Returns false after recording a failure when metadata cannot be loaded; in Chat mode it
    /// makes no request and returns true.
    /// </summary>
    private bool GetMailAndMetaData(
        string mailId,
        MailProcessingMode mode,
        out Message hasMessage,
        out Dictionary<string, List<string>> headerCollections,
        out List<string> timeStampHeaders)
    {
        // Case-insensitive so header lookups by MailConstants names match however Gmail cases the
        // header names.
        headerCollections = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        hasMessage = null;

        if (mode == MailProcessingMode.Chat)
        {
            // Chat mode gets only a synthesized Message-ID; hasMessage stays null, and
            // GetItemBySourceId fetches the full message later.
            headerCollections.Add(
                MailConstants.HEADER_MESSAGEID,
                new List<string> { $"<{mailId}@{this.configuration.GoogleExportDomain}>" });
            timeStampHeaders = new List<string>();
        }
        else
        {
            // These names are requested as metadata headers and then copied into headerCollections
            // when present.
            timeStampHeaders = new List<string>()
            {
                MailConstants.HEADER_MESSAGEID,
                MailConstants.DATE,
                MailConstants.HEADER_FROM,
                MailConstants.HEADER_AUTHRESULTS,
                MailConstants.HEADER_TO,
                MailConstants.HEADER_SUBJECT,
                MailConstants.HEADER_ARCHIVEDAT
            };

            try
            {
                UsersResource.MessagesResource.GetRequest requestMessage = this.gmailService.Users.Messages.Get(
                     this.importEmailAddress,
                    mailId);

                // Metadata format returns headers and label ids without the body, which the raw
                // download supplies later.
                requestMessage.Format = UsersResource.MessagesResource.GetRequest.FormatEnum.Metadata;
                requestMessage.MetadataHeaders = timeStampHeaders;
                hasMessage = requestMessage.ExecuteWithRetry(
                                    this.configuration,
                                    scopeMessageType: ScopeMessageType.Mail,
                                    transientErrors: new List<HttpStatusCode> { HttpStatusCode.BadRequest },
                                    actionDescription: $"Getting Partial message Details from {this.importEmailAddress} ");

                foreach (string header in timeStampHeaders)
                {
                    fillHeaderCollection(hasMessage, headerCollections, header);
                }
            }
            catch (GoogleScopeException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // The failure is recorded under the bare Gmail id because the Message-ID-based
                // cache key cannot be built without metadata; the retry entry still encodes id and
                // mode for RetryFailedItems.
                FailedItemRetry failedItem = this.failedItemManager.CreateFailedItemRetry(
                    this.configuration,
                    this.importName,
                    mailId,
                    MessageType.Mail,
                    GoogleFailedItemHelper.CreateMailChatId(mailId, mode),
                    this.userConfiguration.ExportName);
                ItemResult.RecordItemExportFailure(
                    this.configuration,
                    mailId,
                    this.importName,
                    MessageType.Mail,
                    string.Format("E-Mail Message id {0} metadata can't be loaded: {1}", mailId, ex.Message),
                    this.userStatistics,
                    failedItem);
                return false;
            }
        }

        return true;
    }

    private static void fillHeaderCollection(Message hasMessage, Dictionary<string, List<string>> headerCollections, string requestHeader)
    {
        // Takes the first payload header whose name matches case-insensitively; a missing payload
        // or header list yields null.
        var header = hasMessage.Payload?.Headers?.FirstOrDefault(h => requestHeader.Equals(h.Name, StringComparison.OrdinalIgnoreCase));

        if (header != null)
        {
            // Keyed by the name as Gmail returned it; the requested names are distinct, so each
            // key is added at most once.
            headerCollections.Add(header.Name, new List<string> { header.Value });
        }
    }

    private void updateMimeMessageByMessage(
        Message hasMessage,
        IInternalMailMessage mailMesage,
        string sourceFileId)
    {
        // The Message-ID comes first, then the payload headers are copied on top of the converted
        // chat message.
        mailMesage.AddHeaderField(MailConstants.HEADER_MESSAGEID, sourceFileId);

        if (hasMessage.Payload != null
            && hasMessage.Payload.Body != null
            && hasMessage.Payload.Body.Data != null)
        {
            // Only the top-level payload body is used; Gmail sends it URL-safe base64, decoded
            // here to UTF-8 and set as both Body and the HTML body.
            mailMesage.Body = Encoding.UTF8.GetString(StringUtil.UrlSafeBase64Decode(hasMessage.Payload.Body.Data));
            mailMesage.SetHtmlBody(mailMesage.Body);
        }

        if (hasMessage.InternalDate.HasValue)
        {
            // InternalDate is epoch milliseconds, e.g. 1000 becomes one second after the Unix
            // epoch.
            DateTime sentDate = DateTimeUtility.FromEpochMilliseconds(hasMessage.InternalDate.Value);
            mailMesage.SetDateTime(sentDate);
        }

        // Thread topic uses the Gmail thread id in the same <id@domain> form as synthesized
        // Message-IDs.
        mailMesage.AddHeaderField(
            MailConstants.HEADER_THREADTOPIC,
            $"<{hasMessage.ThreadId}@{this.configuration.GoogleExportDomain}>");

        if (hasMessage.Payload != null
            && hasMessage.Payload.Headers != null)
        {
            foreach (MessagePartHeader header in hasMessage.Payload.Headers)
            {
                mailMesage.AddHeaderField(header.Name, header.Value);
            }
        }

        // The subject is set last and built from the chat prefix, the message's sender address and
        // its date string.
        mailMesage.Subject = $"{MailConstants.CHAT_THREAD_PREFIX}{mailMesage.FromAddress}:{mailMesage.EmailDateStr}";
    }

    /// <summary>
    /// get all email addresses to know what Labels are supported..
    /// </summary>
    private void getLabels()
    {
        // BadRequest is treated as transient here as well; this method runs only through
        // FillAvailableLabels' retry executor.
        ListLabelsResponse response = this.gmailService.Users.Labels.List(this.importEmailAddress).ExecuteWithRetry(
                this.configuration,
                scopeMessageType: ScopeMessageType.Mail,
                transientErrors: new List<HttpStatusCode>
                {
                        HttpStatusCode.BadRequest
                },
                actionDescription: $"Getting Labels from {this.importEmailAddress} ");

        if (response?.Labels == null)
        {
            logger.Error("No Labels available");
            // Throwing, instead of leaving the map empty, lets the retry executor try the load
            // again.
            throw new GoogleExporterException("No Labels available");
        }

        foreach (Label label in response.Labels)
        {
            if(label == null)
            {
                logger.Trace("Label is null");
                continue;
            }

            logger.Debug("Loaded label {id} with name {name}", label.Id, label.Name);
            // The indexer overwrites on duplicate ids, so reloading labels in a later export does
            // not throw.
            this.gmailLabels[label.Id] = label;
        }
    }
}
