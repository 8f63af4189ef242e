/*
 * Imports stored mail items into a Gmail mailbox or a Google group through the Gmail API.
 * ImportMessages first fills a per-instance label cache and then builds each message with
 * GetTargetMessage, which loads it, applies the date filter and may upload attachments to Drive.
 * Chat accounts go one at a time through the group endpoint, and other users go in parallel
 * through SendMessageIntoTarget, which maps label names to Gmail label ids first. Results are
 * split into two lists by the chat flag and written through a separate database access. Failures
 * reach the caller through the callback, never as a thrown exception.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using mireza.Migration.Google;
using Google;
using Google.Apis.Gmail.v1;
using Google.Apis.Gmail.v1.Data;
using Google.Apis.Requests;
using Google.GData.Client;
using Google.GData.Extensions.Apps;
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using static System.String;
using static mireza.Migration.Core.ItemResultsHelper;
using static mireza.Migration.Core.MailFilter;
using static mireza.Migration.Core.MailMessageFactory;
using static mireza.Migration.Core.MailMessageUtils;
using static mireza.Migration.Core.MemoryUtils;
using static mireza.Migration.Google.GoogleExtensions;
using Label = Google.Apis.Gmail.v1.Data.Label;

/// <summary>
///   An email import implementation using the Gmail API
/// </summary>
internal sealed class GmailImporter : GMailRequestBase, IDisposable
{
    private static readonly Logger logger = LogManager.GetLogger(nameof(GmailImporter));

    /// <summary>
    /// Created lazily by ImportAttachments under kaChatLock, and disposed with this importer.
    /// </summary>
    private DriveFileImporter _chatMigration;
    /// <summary>
    /// Gmail client bound to the import mailbox address; used for label listing, label creation and
    /// message sends.
    /// </summary>
    private readonly GmailService _gmailService;


    /// <summary>
    ///   Label names that must be uppercase. https://developers.google.com/gmail/api/guides/labels
    /// </summary>
    public static readonly string[] SystemLabelPrefixes = ["INBOX", "SENT", "SPAM", "TRASH", "UNREAD", "STARRED", "IMPORTANT", "DRAFT", "CATEGORY_PERSONAL",
                                                           "CATEGORY_SOCIAL", "CATEGORY_PROMOTIONS", "CATEGORY_FORUMS", "CATEGORY_UPDATES", "CATEGORY_RESERVATIONS",
                                                           "CATEGORY_PURCHASES", "CHAT", "SCHEDULED", "YELLOW_STAR"];

    private readonly UserConfiguration _importUser;

    /// <summary>
    /// Read-only and set to true, so CheckAndAddLabels always rebuilds each message's label list.
    /// </summary>
    private readonly bool overwriteLabels = true;

    private readonly string _importEmail;

    private readonly GoogleAdminService _adminService;

    /// <summary>
    /// Maps normalized label names to Gmail label ids, case-insensitively. It is null until
    /// RetrieveLabels(IUserStatistics) runs, so that call must come before any label lookup.
    /// </summary>
    private Dictionary<string, string> _folderLabels;
    /// <summary>
    /// Label names that already had one refresh in CheckExistingLabel; it stops a second refresh
    /// for the same name.
    /// </summary>
    private readonly HashSet<string> LabelsNotFound = new HashSet<string>();
    /// <summary>
    /// These three locks are static, so every GmailImporter in the process shares them; label work
    /// is serialized across all instances.
    /// </summary>
    private static readonly object resultsLock = new object();
    private static readonly object labelsLock = new object();
    private static readonly object importListLock = new object();
    /// <summary>
    /// Per-instance lock, used only to create _chatMigration once.
    /// </summary>
    private readonly object kaChatLock = new object();
    /// <summary>
    /// Running totals for the average time per message in the debug log; the parallel path updates
    /// them with Interlocked.
    /// </summary>
    private long _totalMigrationTime;
    private long _migratedItems;
    private bool disposed;

    /// <summary>
    ///   Initializes a new instance of the <see cref="GmailImporter" /> class.
    /// </summary>
    public GmailImporter(Configuration configuration, UserConfiguration user,
                         GoogleMailService service, GoogleAdminService adminService) : base(configuration)
    {
        // Sets a static value on the GData library type, so it applies process-wide and not only
        // to this instance.
        Google.GData.Extensions.Apps.AppsMigrationNameTable.AppsMigrationBaseFeedUri = AppConfig.GmailBaseMailUrl;

        _importUser = user;

        // Domain holds the import name; it selects the database access and forms the group address
        // in SendGroupMessageIntoTarget.
        Domain = user.ImportName;

        GMailService = service;

        _adminService = adminService;

        _importEmail = GoogleAddressUtil.GetEmail(user, configuration, Direction.Import);

        // The client is built for the resolved import address, so every Gmail call below acts on
        // that mailbox.
        _gmailService = new GoogleServiceFactory(configuration).Gmail(_importEmail);
    }

    /// <summary>
    /// Guarded by disposed, so repeated calls are harmless; the only resource released is the Drive
    /// importer.
    /// </summary>
    protected void Dispose(bool disposing)
    {
        if (!disposed)
        {
            if (disposing)
            {
                _chatMigration?.Dispose();
            }

            disposed = true;
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Builds or extends the label cache with retries, reporting progress on user when it is not
    /// null. CheckExistingLabel passes null to refresh without status updates.
    /// </summary>
    private void RetrieveLabels(IUserStatistics user)
    {
        // _folderLabels belongs to this importer instance, so the label cache is built once per
        // mailbox. Later calls only add names that are missing.
        if (_folderLabels == null)
        {
            // Case-insensitive keys make "Work" and "WORK" one entry, and the first id stored for
            // a name is kept.
            _folderLabels = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        // Only when Import user is a User
        if (_importUser.ObjectType == UserType.User)
        {
            user?.UpdateStatus(Constants.MigrationStatus.RetrievingLabels, MigrationState.InProgress);

            try
            {
                // Retries the parameterless RetrieveLabels overload with the three settings given,
                // and rethrows once retries run out.
                var retryExecuter = new RetryExecuterBase(new RetryExecuterManualConfiguration(100, 250, 10_000));

                retryExecuter.Execute(RetrieveLabels, "RetrieveLabels",
                                      throwOnError: true, throwOnFail: true);
            }
            catch (GoogleScopeException)
            {
                // Scope errors are passed on without the warning, so the caller can turn them into
                // a permissions message.
                throw;
            }
            catch (Exception ex)
            {
                logger.Warn("Labels cannot be retrieved for {ErrorMessage}", ex.Message);
                throw;
            }

            // Reached only on success, since every failure above is rethrown.
            user?.UpdateStatus(Constants.MigrationStatus.RetrievingLabelsDone, MigrationState.InProgress);
        }
    }

    /// <summary>
    ///   Connect target service with proper authentication and import
    /// </summary>
    /// <param name="userStats">The user stats.</param>
    /// <param name="messageUniqueIds">The mail files to import</param>
    /// <param name="callback">The callback.</param>
    public void ImportMessages(IUserStatistics userStats, List<string> messageUniqueIds, Action<Exception> callback)
    {
        // All failures are reported through callback, once, and none escape this method.
        try
        {
            // Must run before any message is processed, because CheckAndAddLabels reads
            // _folderLabels without a null check.
            RetrieveLabels(userStats);

            logger.Debug("Initialization Completed, creating batchMode object");

            // Using a Separated DB Access to Import. This guarantees that any Target Specific information
            // is properly captured without messing with the current batch.
            IDbAccess batchMode = DbAccessFactory.Create(AppConfig, MailMessageFactory.GetConcreteType(), Domain);

            ImportMessages(messageUniqueIds, batchMode, userStats);
        }
        catch (AggregateException aex)
        {
            logger.Error("Import failed due to multiple exceptions.");

            var hasScopeError = false;
            // Flatten unwraps nested aggregates, such as a GoogleScopeException thrown inside
            // Parallel.ForEach, so each inner cause is logged and checked.
            foreach (var innerEx in aex.Flatten().InnerExceptions)
            {
                if (innerEx is GoogleScopeException)
                {
                    hasScopeError = true;
                }

                logger.Error(innerEx, innerEx.Message);
            }

            var message = "Import finished with errors: " + aex.Message;
            if (hasScopeError)
            {
                // One scope error anywhere in the batch replaces the generic text with the
                // scope-specific mail message.
                message = GoogleScopeHelper.GetScopeErrorMessage(AppConfig, false, ScopeMessageType.Mail);
            }

            callback(new GoogleImporterException(message, aex));

        }
        catch (Exception ex)
        {
            logger.Error(ex, "Import Failed for {errorMessage}", ex.Message);
            callback(new GoogleImporterException($"{ex.Message}", ex));
        }
    }

    /// <summary>
    /// Loads a stored item by unique id and turns it into a GMailMessage. It returns null when the
    /// date filter excludes it or when any step throws. isChat and retry are set from the stored
    /// item once it loads; on an exception isChat is reset to false, while retry keeps whatever was
    /// already assigned.
    /// </summary>
    private GMailMessage GetTargetMessage(IUserStatistics userStats, string uniqueId, out bool isChat, out FailedItemRetry retry)
    {
        retry = null;

        try
        {
            // Memory is checked before the source item is loaded; if this throws, the catch below
            // returns null.
            CheckMemoryAvailableToPerformOperation(AppConfig, logger, uniqueId);
            // Obtain Source Message
            using var sourceMail = Create(AppConfig, Domain);

            if (sourceMail.Load(uniqueId) == false)
            {
                throw new DatabaseException($"Message with Unique Id [{uniqueId}] could not be loaded.");
            }

            retry = sourceMail.FailedItemRetry;
            isChat = sourceMail.IsChat;

            // Check if Message is within the date definition in the "Before and "After" filter
            if (!CheckMessageDateIsInRange(AppConfig, sourceMail))
            {
                // An item outside the before/after range returns null without an exception; the
                // caller then records a 500 "Mail not in created" result for it.
                return null; // Date is set, but Message date is out of range
                             // Result is set to default, no need to set anything
            }

            // Attachments are extracted and uploaded only for non-group, non-public-folder targets
            // when DocumentsMigrationType is None.
            if (!_importUser.IsGroupOrPublicFolder() && AppConfig.DocumentsMigrationType == DocumentMigrationType.None)
            {
                EnsureRfc822Bytes(AppConfig, sourceMail);

                sourceMail.SetFromMimeBytes(sourceMail.Rfc822Message);

                // Every recipient becomes an ACL entry, so uploaded attachments are shared with
                // the message's recipients.
                List<UploadedDocument> uploadedDocuments = ImportAttachments(userStats, sourceMail.GetUniqueRecipients(RecipientType.All).Select(o => new AclItem() { User = o }).ToList(), uniqueId, chatMessage: false);

                int failedUploadsCount = uploadedDocuments.Count(o => o.HasException);
                if (failedUploadsCount > 0)
                {
                    // One failed upload fails the whole message; the catch below turns this into a
                    // null return.
                    throw new GoogleImporterException($"Message has {failedUploadsCount} mail attachments which failed to migrate");
                }

                if (AppConfig.DocumentsModifyMessages && uploadedDocuments != null && uploadedDocuments.Count > 0)
                {
                    // Rewrites the message using the uploaded document list, only when
                    // DocumentsModifyMessages is set and at least one document exists.
                    EmailUtils.ModifyMessagesWithDocumentUris(sourceMail, uploadedDocuments, mireza.Migration.Core.DriveType.GoogleDrive);
                }
            }

            return GMailMessage.CreateMessage(AppConfig, _importUser, sourceMail, _importUser.IsGroupOrPublicFolder());
        }
        catch (Exception ex)
        {
            logger.Error(ex, "Unable to load {Guid}", uniqueId);
            isChat = false;
            return null;
        }
    }

    /// <summary>
    /// Sends the message's attachments through a shared DriveFileImporter, built once per importer.
    /// </summary>
    private List<UploadedDocument> ImportAttachments(IUserStatistics userStats, List<AclItem> aclList, string guid, bool chatMessage)
    {
        logger.Debug("Preparing to migrate attachments . . . {guid}", guid);

        if (_chatMigration == null)
        {
            lock (kaChatLock)
            {
                // Double-checked creation: the null test above skips the lock on later calls, and
                // ??= inside the lock keeps concurrent first callers from building two instances.
                _chatMigration ??= new DriveFileImporter(AppConfig, _importUser, _adminService, null, false, null, null);
            }
        }

        return _chatMigration.ImportUserDocuments(userStats, guid, aclList, chatMessage, true);
    }

    private void ImportMessages(List<string> messageUniqueIds, IDbAccess batchMode, IUserStatistics userStats)
    {
        logger.Debug("Beginning Import of {Count} items", messageUniqueIds.Count);

        // Migrate the mail
        var (importSuccessList, importFailedList) = ImportMessages(messageUniqueIds, userStats, out List<IImportMessage> importedMessages);

        // Close progress from the source item
        logger.Debug("Recording results and closing process");

        // Since these might be failing for different reason, we need to log
        // success/failure for both (shorter) lists
        ProcessResults(AppConfig, batchMode, userStats, importSuccessList,
                       MessageType.Mail, importedMessages, Domain, false, false, true);

        // Second pass records the chat-message list with the same settings.
        ProcessResults(AppConfig, batchMode, userStats, importFailedList,
                  MessageType.Mail, importedMessages, Domain, false, false, true);
    }

    /// <summary>
    ///   Sends the individual email int target
    /// </summary>
    /// <returns>SendEmailResult.</returns>
    private BatchResult SendMessageIntoTarget(GMailMessage message, FailedItemRetry foreignRecord)
    {
        // Label resolution runs before the send, because CheckAndAddLabels replaces the message's
        // label names with Gmail label ids.
        logger.Trace("Importing message {guid} [{rfc812}]", message.Guid, message.Rfc822MessageId);

        // Check and Add Labels first
        CheckAndAddLabels(message);

        BatchResult uploadResult = ((GoogleMailService)GMailService).SendIndividualMail(message, _gmailService, foreignRecord);

        // Copies the message detail into the result, so the parallel loop can log it and search it
        // for "Insufficient Permission".
        uploadResult.ExtraDetail = message.Detail;

        return uploadResult;
    }

    /// <summary>
    /// Replaces each label name on the message with a Gmail label id, creating labels where needed.
    /// Runs under the static labelsLock, so only one message in the process resolves labels at a
    /// time.
    /// </summary>
    private void CheckAndAddLabels(GMailMessage message)
    {
        if (overwriteLabels)
        {
            lock (labelsLock)
            {
                var messageLabelList = new HashSet<string>();

                foreach (LabelElement entry in message.MailItem.Labels)
                {
                    string thisLabel = entry.LabelName.NormalizeSpaces();
                    var labelAdded = false;
                    var stopProcessing = false;

                    do
                    {
                        if (!IsNullOrEmpty(thisLabel))
                        {
                            // A leading system name is upper-cased and the rest kept, e.g.
                            // "inbox/Projects/2020" becomes "INBOX/Projects/2020" and "Inbox"
                            // becomes "INBOX" after trimming the trailing slash.
                            var labelParts = thisLabel.Split('/');

                            if (CollectionHelpers.HasArrayElements(labelParts) && SystemLabelPrefixes.Contains(labelParts[0].ToUpperInvariant()))
                            {
                                thisLabel = (labelParts[0].ToUpperInvariant() + "/" + Join("/", labelParts.Skip(1))).Trim('/');
                            }

                            // Label already exists, and was found either now
                            // Or sometime before. Just re-add it
                            if (_folderLabels.ContainsKey(thisLabel))
                            {
                                if (!labelAdded)
                                {
                                    logger.Debug("Label {thisLabel} Already exists with {labelsId} - Skip all other labels", _folderLabels[thisLabel], thisLabel);
                                    messageLabelList.Add(_folderLabels[thisLabel]);
                                }

                                thisLabel = null;
                            }
                            else
                            {
                                // Attempt to create the label
                                // for any label
                                try
                                {
                                    logger.Debug("Trying to Create new label {thisLabel}", thisLabel);

                                    // Creates the label in the import mailbox; HTTP Conflict is
                                    // passed to ExecuteWithRetry together with
                                    // ReturnBehaviour.Null.
                                    UsersResource.LabelsResource.CreateRequest request = _gmailService.Users.Labels.Create(new Label { Name = thisLabel }, _importEmail);
                                    Label result = request.ExecuteWithRetry(AppConfig, new List<HttpStatusCode> { HttpStatusCode.Conflict }, ReturnBehaviour.Null);
                                    if (result != null)
                                    {
                                        _folderLabels.Add(thisLabel, result.Id);
                                        if (!labelAdded)
                                        {
                                            logger.Debug("Label {resultId} created for {thisLabel} - Skip all other labels", result.Id, thisLabel);
                                            messageLabelList.Add(result.Id);
                                        }
                                    }
                                    else if (!CheckExistingLabel(thisLabel, messageLabelList))
                                    {
                                        logger.Warn("Empty result label was creating for label {thisLabel}, but not found as a folder", thisLabel);

                                        // Unknown result from the API, do not try the higher level labels
                                        stopProcessing = true;
                                    }

                                    // Set even when nothing was attached, so parent levels reached
                                    // later are created but not attached to the message.
                                    labelAdded = true;
                                }
                                catch (GoogleScopeException)
                                {
                                    // Permission errors abort the whole message, so they are
                                    // rethrown instead of logged.
                                    throw;
                                }
                                catch (Exception e)
                                {
                                    // Skip - Label could not be found as part
                                    // of the message mailItem Item for unknown
                                    // reasons
                                    logger.Error("It was not possible to create the label {thisLabel}: {errorMessage}", thisLabel, e.Message);
                                }
                            }
                        }

                        // Substring to last '/'
                        if (thisLabel != null)
                        {
                            // This is a nested label, and lets go for the highest level
                            if (!GetSubLevels())
                            {
                                // With neither CreateAllFolderLabels nor ArchiveFolderStructure
                                // set, only the full label name is tried.
                                break;
                            }

                            // Goes to the next higher
                            var index = thisLabel.LastIndexOf("/", StringComparison.Ordinal);
                            // Cuts back to the parent path; a name without '/' becomes null and
                            // ends the loop.
                            thisLabel = index != -1 ? thisLabel.Substring(0, index) : null;
                        }
                    } while (!stopProcessing && !IsNullOrEmpty(thisLabel));
                }

                // Clearing Labels
                message.MailItem.Labels.Clear();
                // Adding correct ones
                foreach (var labelString in messageLabelList)
                {
                    message.MailItem.Labels.Add(new LabelElement(labelString));
                }
            }
        }
    }

    /// <summary>
    /// Re-reads the mailbox labels after a create returned null, and attaches the id if the name
    /// now exists. Returns true only in that case.
    /// </summary>
    private bool CheckExistingLabel(string thisLabel, HashSet<string> messageLabelList)
    {
        var result = false;

        // Each label name is refreshed only once per importer. A second conflict on the same name
        // returns false straight away and stops the upward walk.
        if (!LabelsNotFound.Add(thisLabel))
        {
            // Label already added to the list, and being process in another
            // thread.  Skipping it.
            logger.Trace("Already present in the list: {thisLabel}", thisLabel);

            return false;
        }

        // The Sleep will allow the other thread that just got the label
        // To insert it into the folderLabels list first.
        // It will just try waiting for 1 second, since Gmail is quick
        Thread.CurrentThread.Join(1_000);

        // Retrieve Labels (Again)
        RetrieveLabels(null);

        // double check if the label was finally found
        if (_folderLabels.ContainsKey(thisLabel))
        {
            logger.Debug("Label {thisLabel} Already exists with {labelsId} after RetrieveLabels - Skip all other labels. Removed {totalLabels} from restore list", _folderLabels[thisLabel], thisLabel, LabelsNotFound.Count);

            messageLabelList.Add(_folderLabels[thisLabel]);
            result = true;
        }
        else
        {
            logger.Debug("{thisLabel} still missing after Labels Refresh. Removed {totalLabels} from restore list, it will fallback to special ones", thisLabel, LabelsNotFound.Count);
        }

        return result;
    }

    /// <summary>
    ///   Checks if it should create all labels based on the Folder structure
    /// </summary>
    /// <returns><c>true</c>, if it should all, <c>false</c> otherwise.</returns>
    private bool GetSubLevels() => AppConfig.CreateAllFolderLabels || AppConfig.ArchiveFolderStructure;


    /// <summary>
    /// Sends a chat-account message to the group address with the GMailMessage's data stream. It
    /// does not run label handling.
    /// </summary>
    private BatchResult SendGroupMessageIntoTarget(GMailMessage gmail, FailedItemRetry foreignRecord)
    {
        // Group Email Address will always be @gmail-email-domain
        var groupId = StringUtil.IsValidEmail(Domain) ? $"group:{Domain}" : $"group:{Domain}@{AppConfig.GMailDomain}";

        logger.Debug("SendMessageIntoTargetGroup: {group}", groupId);

        BatchResult uploadResult = ((GoogleMailService)GMailService).SendMailToGroup(gmail.Guid, groupId, gmail.DataStream, 0, foreignRecord);
        uploadResult.ExtraDetail = gmail.Detail;

        return uploadResult;
    }

    /// <summary>
    /// Sends every id and returns non-chat results first and chat-message results second.
    /// importMessages lists id and size for each message that was built, whether or not its send
    /// succeeded.
    /// </summary>
    private (List<BatchResult> results, List<BatchResult> scopedResults) ImportMessages(IEnumerable<string> messageUniqueIds, IUserStatistics userStats, out List<IImportMessage> importMessages)
    {
        var importList = new List<IImportMessage>();

        List<BatchResult> result = [];
        List<BatchResult> scopedResults = [];

        // Chats Cannot use Threads as they need to be inserted in the correct sequence
        if (_importUser.ObjectType == UserType.Chat)
        {
            logger.Debug("Using SEQUENTIAL Migration");

            foreach (var message in messageUniqueIds)
            {
                // Exceptions are handled in a lower-level method
                try
                {
                    GMailMessage gmail = GetTargetMessage(userStats, message, out var isChatMessage, out var retry);

                    try
                    {
                        // No exception thrown, but gmail is null. Return empty BatchResult to queue the next.
                        if (gmail == null)
                        {
                            logger.Debug("Skipped Migration for {guid}", message);

                            // A null message is sorted by the chat flag that GetTargetMessage set.
                            // That flag is false when loading threw.
                            if (isChatMessage)
                            {
                                scopedResults.Add(new BatchResult(message, (int)HttpStatusCode.InternalServerError, "Mail not in created", null, null, null));
                            }
                            else
                            {
                                result.Add(new BatchResult(message, (int)HttpStatusCode.InternalServerError, "Mail not in created", null, null, null));
                            }

                            // continue skips the per-message delay, so skipped items are not
                            // throttled.
                            continue;
                        }

                        importList.Add(new ImportMessage
                        {
                            Guid = gmail.Guid,
                            MessageSize = gmail.MessageSize
                        });

                        var gmailTimer = Stopwatch.StartNew();

                        try
                        {
                            // Send message using Migration API
                            var response = SendGroupMessageIntoTarget(gmail, retry);

                            if (isChatMessage)
                            {
                                scopedResults.Add(response);
                            }
                            else
                            {
                                result.Add(response);
                            }

                            gmailTimer.Stop();

                            var gmailTotalTime = gmailTimer.ElapsedMilliseconds;

                            // Update timers
                            _totalMigrationTime += gmailTotalTime;
                            _migratedItems++;

                            // Logs Performance Evaluation
                            logger.Debug("Imported {guid} in {totalTime}ms - Averaging {avgTime}ms", gmail.Guid, gmailTotalTime, _totalMigrationTime / _migratedItems);
                        }
                        finally
                        {
                            if (gmailTimer.IsRunning)
                            {
                                gmailTimer.Stop();
                            }
                        }
                    }
                    finally
                    {
                        if (gmail != null)
                        {
                            gmail.Dispose();
                        }
                    }

                    if (AppConfig.GoogleEmailMigrationDelay > 0)
                    {
                        // Throttles the sequential loop by GoogleEmailMigrationDelay milliseconds
                        // after each message that was built.
                        Thread.CurrentThread.Join(AppConfig.GoogleEmailMigrationDelay);
                    }
                }
                catch (Exception ex)
                {
                    // Errors from the send, including scope errors, are recorded as a 500 result
                    // in the non-chat list, and the loop goes on.
                    logger.Error(ex, "No Message was prepared for {messageUniqueId}", message);

                    result.Add(new BatchResult(message, (int)HttpStatusCode.InternalServerError, "Mail not in created", string.Empty, null, null));
                }
            }

            logger.Debug($"End of SEQUENTIAL Migration . . .");

            importMessages = importList;

            return (result, scopedResults);
        }

        logger.Debug("Allowing Parallel Threads");

        // Thread counts outside 1–100 fall back to 50: 8 stays 8, while 0 or 150 become 50.
        int parallelThreads = AppConfig.GoogleEmailImportThreadCount >= 1 && AppConfig.GoogleEmailImportThreadCount <= 100
                              ? AppConfig.GoogleEmailImportThreadCount : 50;

        var batchResults = new List<BatchResult>();
        var scopeErrorResults = new List<BatchResult>();

        // Exceptions that escape the body are not caught per item. Parallel.ForEach collects them
        // into an AggregateException, which the public ImportMessages handles.
        Parallel.ForEach(messageUniqueIds, new ParallelOptions { MaxDegreeOfParallelism = parallelThreads }, (message) =>
        {
            // Starts the basic timer to log the operation
            var gmaiTimer = Stopwatch.StartNew();

            try
            {
                // Exceptions are handled in a lower-level method
                GMailMessage gmail = GetTargetMessage(userStats, message, out var isChatMessage, out FailedItemRetry retry);

                try
                {
                    if (gmail == null)
                    {
                        logger.Debug("Skipped Migration for {guid}", message);

                        lock (resultsLock)
                        {
                            // In this loop, every message that could not be built lands in the
                            // non-chat list, whatever its chat flag.
                            batchResults.Add(new BatchResult(message, (int)HttpStatusCode.InternalServerError, "Mail not in created", string.Empty, null, null));
                        }
                    }
                    else
                    {
                        // Required for proper Progress inventory tracking on the Target-service
                        lock (importListLock)
                        {
                            // List<T> is not thread-safe, so every add from the worker threads
                            // goes through a lock.
                            importList.Add(new ImportMessage
                            {
                                Guid = gmail.Guid,
                                MessageSize = gmail.MessageSize
                            });
                        }

                        // Send message using Migration API
                        var response = SendMessageIntoTarget(gmail, retry);

                        if (response.Fatal && !IsNullOrEmpty(response.ExtraDetail))
                        {
                            logger.Trace("{errorMessage} - for {title}", response.ExtraDetail, gmail.MailItem?.Title?.Text);
                        }

                        // A fatal result whose detail contains "Insufficient Permission" becomes a
                        // scope exception, so a permissions message is reported for the batch.
                        if (response.Fatal && !IsNullOrEmpty(response.ExtraDetail) && response.ExtraDetail.Contains("Insufficient Permission"))
                        {
                            throw new GoogleScopeException();
                        }

                        lock (resultsLock)
                        {
                            if (isChatMessage)
                            {
                                scopeErrorResults.Add(response);
                            }
                            else
                            {
                                batchResults.Add(response);
                            }
                        }

                        gmaiTimer.Stop();

                        var totalDurationMs = gmaiTimer.ElapsedMilliseconds;

                        // Interlocked keeps the shared totals correct when several workers finish
                        // at once.
                        Interlocked.Add(ref _totalMigrationTime, totalDurationMs);
                        Interlocked.Increment(ref _migratedItems);

                        // Logs Performance Evaluation
                        logger.Debug("Imported {guid} in {ms}ms - Averaging {average}ms", gmail.Guid, totalDurationMs, _totalMigrationTime / _migratedItems);
                    }
                }
                finally
                {
                    if (gmail != null)
                    {
                        gmail.Dispose();
                    }
                }
            }
            finally
            {
                if (gmaiTimer.IsRunning)
                {
                    gmaiTimer.Stop();
                }
            }

            if (AppConfig.GoogleEmailMigrationDelay > 0)
            {
                // The delay blocks only this worker thread; other workers keep sending.
                Thread.CurrentThread.Join(AppConfig.GoogleEmailMigrationDelay);
            }
        }); // Parallel.ForEach

        // The lock-protected worker lists are merged into the return lists once all workers have
        // finished.
        scopedResults.AddRange(scopeErrorResults);
        result.AddRange(batchResults);

        logger.Debug("End of SEQUENTIAL Migration . . .");

        importMessages = importList;

        return (result, scopedResults);
    }

    /// <summary>
    /// Fetches every label in the import mailbox and adds the ones missing from _folderLabels.
    /// Throws on a null list, so the retry executor tries again.
    /// </summary>
    private void RetrieveLabels()
    {
        var labelsRequest = _gmailService.Users.Labels.List(_importEmail);

        // BadRequest is passed as a scope error for this request.
        ListLabelsResponse labelList = labelsRequest.ExecuteWithRetry(AppConfig, behaviour: ReturnBehaviour.Default, processName: "RetrieveLabels",
                                                                      scopeErrors: new List<HttpStatusCode> { HttpStatusCode.BadRequest });

        if (labelList?.Labels == null)
        {
            logger.Error("The API returned a null label list, unable to retrieve Labels");

            throw new GoogleImporterException("The API returned a null label list, unable to retrieve Labels");
        }

        foreach (Label label in labelList.Labels)
        {
            if (label == null)
            {
                logger.Trace("Skipping label, since it is null");
                continue;
            }

            // Names are normalized the same way as in CheckAndAddLabels, so lookups match across
            // both paths.
            var thisLabel = label.Name.NormalizeSpaces();

            // Existing entries are never overwritten, so repeated refreshes only add labels
            // created since the last one.
            if (!_folderLabels.ContainsKey(thisLabel))
            {
                _folderLabels.Add(thisLabel, label.Id);

                logger.Debug("Adding {thisLabel}/{Id} to the labels dictionary", thisLabel, label.Id);
            }
        }
    }
}
