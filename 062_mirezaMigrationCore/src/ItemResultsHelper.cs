/*
 * Turns the per-item results of an import batch into saved import item results, migration history
 * entries and per-type statistics, and returns the ids that timed out so the caller can resend
 * them. ProcessResults drives this. For each result it writes a log line with LogItem and fills
 * details from GetDetails when the result carries none. It trims failed-item retry data through
 * ProcessFailedItem, and on success adds sizes through SaveMessageSizeStats and removes the sent
 * item's content from the background store. TrackDocumentsIds stands apart: when document ids are
 * recorded, it writes a record linking a document's source location to its destination.
 */
using mireza.Common;
using mireza.Common.DI;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace mireza.Migration.Core
{
    public static class ItemResultsHelper
    {
        /// <summary>
        /// Shared by all methods: debug output for each batch result, and warnings for failed
        /// imports, timeouts and detail lookups that throw.
        /// </summary>
        private static readonly Logger logger = LogManager.GetLogger("mireza.Migration.Core.ItemResultsHelper");

        /// <summary>
        /// Overload for callers with no sent items. It passes null items, so no item's size is ever
        /// found: history entries get size 0 and size statistics stay unchanged. The flags keep
        /// their defaults, so only the imported item count is on.
        /// </summary>
        public static List<string> ProcessResults(
            Configuration configuration,
            IDbAccess dbAccess,
            IUserStatistics statistics,
            IEnumerable<BatchResult> results,
            MessageType messageType,
            string userId)
        {
            return ProcessResults(
                configuration,
                dbAccess,
                statistics,
                results,
                messageType,
                null,
                userId);
        }
        public static List<string> ProcessResults(
            Configuration configuration,
            IDbAccess dbAccess,
            IUserStatistics statistics,
            IEnumerable<BatchResult> results,
            MessageType messageType,
            IEnumerable<IImportMessage> items,
            string userId,
            bool incrementExportedSize = false,
            bool incrementExportedItem = false,
            bool incrementImportedItem = true)
        {
            // Collects the ids of results with code 503. Those items are neither saved nor counted
            // nor deleted from dbAccess, so the caller can put them in the next batch.
            var resendIds = new List<string>();

            foreach (var res in results)
            {
                // Stays null for 503 results so the statistics switch below is skipped for them;
                // it becomes true for 200 or 201 and false for any other code.
                bool? isSuccess = null;

                LogItem(res);
                // Built for every result but saved only in the success and failure branches.
                // Details prefer the API's ExtraDetail; when that is null or empty, the local item
                // is loaded to describe it. The retry data goes through ProcessFailedItem as an
                // import, so it may be dropped once the user has more than 500 failures of its
                // type.
                var itemResult = new ItemResultImport(configuration, userId)
                {
                    Id = res.Id,
                    Code = res.Code,
                    Reason = res.Reason,
                    DetailedType = messageType.ToString(),
                    UserId = userId,
                    Details = string.IsNullOrEmpty(res.ExtraDetail) ? GetDetails(configuration, res.Id, userId, messageType) : res.ExtraDetail,
                    FailedItem = ItemResultsHelper.ProcessFailedItem(res.FailedItem, statistics, false),
                };

                //lookup sent import item which has potentially has content for update later
                IImportMessage sendItem = null;
                // Only these five types look up the sent item, so for any other type the history
                // entry is saved with size 0.
                if (messageType == MessageType.Mail
                    || messageType == MessageType.Document
                    || messageType == MessageType.Task
                    || messageType == MessageType.Appointment
                    || messageType == MessageType.ChatMessage)
                {
                    // Matches the result id against each sent item's Guid; null items leave
                    // sendItem null.
                    sendItem = items?.FirstOrDefault(o => res.Id == o.Guid);
                }

                // Set only on 200 or 201, so the background content is removed only after a
                // successful import. Timed-out and failed items keep it.
                var typeSupportsSendItemInBackgroundFile = false;

                // Both 200 and 201 count as success. The history entry keeps the content hash the
                // API returned, plus the sent item's size when one was found.
                if (res.Code == 201 || res.Code == 200)
                {
                    typeSupportsSendItemInBackgroundFile = true;
                    // save import object hash for object contents
                    DIProvider.Resolve<IMigrationHistoryWorkerManager>().SaveHistoryResult(
                        configuration,
                        itemResult.UserId,
                        itemResult.Id,
                        res.Hash,
                        messageType,
                        sendItem != null ? sendItem.MessageSize : 0L, res.Code);

                    // The second argument carries incrementImportedItem here, while the failure
                    // branch below always passes true.
                    itemResult.Save(true, incrementImportedItem);
                    isSuccess = true;
                }
                else if (res.Code == 503)
                {
                    logger.Debug("Server timeout. Flagging item for retry.");
                    resendIds.Add(res.Id);
                }
                // log unknown failures
                else
                {
                    logger.Warn("Failed to import [{0}]. Reason given by API: {1}.", res.Id, res.Reason);

                    itemResult.FailedItem = ItemResultsHelper.ProcessFailedItem(res.FailedItem, statistics, false);
                    itemResult.Save(true, true);
                    isSuccess = false;
                }

                // Only the types with a case below move statistics. Any other type falls to
                // default and counts nothing, though its item result was still saved.
                if (isSuccess.HasValue)
                {
                    switch (messageType)
                    {
                        case MessageType.SiteMetadata:
                            if (isSuccess.Value)
                            {
                                statistics.SiteMetadataImportSuccess++;
                            }
                            else
                            {
                                statistics.SiteMetadataImportFailure++;
                            }
                            break;

                        case MessageType.Appointment:
                            if (isSuccess.Value)
                            {
                                // Imported size is added only when
                                // configuration.IsExchangeWsImport() holds. Exported size is added
                                // on top when the caller sets incrementExportedSize, so one item
                                // can count in both totals.
                                if (configuration.IsExchangeWsImport())
                                {
                                    SaveMessageSizeStats(configuration, statistics, items, res.Id, true);
                                }
                                if (incrementExportedSize)
                                {
                                    SaveMessageSizeStats(configuration, statistics, items, res.Id, false);
                                }

                                statistics.AppointmentImportSuccess++;
                            }
                            else
                            {
                                statistics.AppointmentImportFailure++;
                            }
                            break;

                        case MessageType.Contact:
                            if (isSuccess.Value)
                            {
                                statistics.ContactImportSuccess++;
                            }
                            else
                            {
                                statistics.ContactImportFailure++;
                            }
                            break;

                        case MessageType.Group:
                            if (isSuccess.Value)
                            {
                                statistics.GroupImportSuccess++;
                            }
                            else
                            {
                                statistics.GroupImportFailure++;
                            }
                            break;

                        case MessageType.GroupMember:
                            if (isSuccess.Value)
                            {
                                statistics.GroupMemberImportSuccess++;
                            }
                            else
                            {
                                statistics.GroupMemberImportFailure++;
                            }
                            break;

                        case MessageType.ChatMessage:
                            if (isSuccess.Value)
                            {
                                // Chat messages, like mail below, always add their size to the
                                // imported totals on success.
                                SaveMessageSizeStats(configuration, statistics, items, res.Id, true);
                                statistics.ChatMessageImportSuccess++;
                            }
                            else
                            {
                                statistics.ChatMessageImportFailure++;
                            }
                            break;

                        case MessageType.Other:
                            if (isSuccess.Value)
                            {
                                statistics.OtherImportSuccess++;
                            }
                            else
                            {
                                statistics.OtherImportFailure++;
                            }
                            break;

                        case MessageType.Task:
                            if (isSuccess.Value)
                            {
                                if (configuration.IsExchangeWsImport())
                                {
                                    SaveMessageSizeStats(configuration, statistics, items, res.Id, true);
                                }
                                if (incrementExportedSize)
                                {
                                    SaveMessageSizeStats(configuration, statistics, items, res.Id, false);
                                }

                                statistics.TaskImportSuccess++;
                            }
                            else
                            {
                                statistics.TaskImportFailure++;
                            }
                            break;

                        case MessageType.Note:
                            if (isSuccess.Value)
                            {
                                statistics.NoteImportSuccess++;
                            }
                            else
                            {
                                statistics.NoteImportFailure++;
                            }
                            break;

                        case MessageType.Document:
                            if (isSuccess.Value)
                            {
                                // Documents always add imported size on success. The caller's
                                // three flags decide whether exported size, the import count and
                                // the export count also move, so a single result can count as both
                                // an export and an import.
                                SaveMessageSizeStats(configuration, statistics, items, res.Id, true);
                                if (incrementExportedSize)
                                {
                                    SaveMessageSizeStats(configuration, statistics, items, res.Id, false);
                                }
                                if (incrementImportedItem)
                                {
                                    statistics.DocumentImportSuccess++;
                                }

                                if (incrementExportedItem)
                                {
                                    statistics.DocumentExportSuccess++;
                                }
                            }
                            else
                            {
                                statistics.DocumentImportFailure++;
                            }

                            break;

                        case MessageType.Mail:
                            if (isSuccess.Value)
                            {
                                SaveMessageSizeStats(configuration, statistics, items, res.Id, true);
                                statistics.EmailImportSuccess++;
                            }
                            else
                            {
                                statistics.EmailImportFailure++;
                            }
                            break;
                        default:
                            break;
                    }
                }

                // remove send item document contents from background file since message has been parsed. Preventing duplication.
                if (typeSupportsSendItemInBackgroundFile && dbAccess != null)
                {
                    // Deletes the dbAccess entry keyed by the result id that held the sent
                    // content, so the same content is not parsed or sent again. With a null
                    // dbAccess nothing is removed.
                    dbAccess.Delete(res.Id);
                }
            }
            if (resendIds.Count > 0)
            {
                logger.Warn("{0} items were not imported due to timeout errors and will be added to the next batch.", resendIds.Count);
            }
            return resendIds;
        }

        /// <summary>
        /// Builds one debug line per result, e.g. "Result - Guid:abc, Code:201, Reason:Created".
        /// The Extra part is added whenever ExtraDetail is not null, so an empty string still adds
        /// the label.
        /// </summary>
        private static void LogItem(BatchResult res)
        {
            StringBuilder sb = new StringBuilder("Result - ");
            sb.Append("Guid:");
            sb.Append(res.Id);
            sb.Append(", Code:");
            sb.Append(res.Code);
            sb.Append(", Reason:");
            sb.Append(res.Reason);
            if (res.ExtraDetail != null)
            {
                sb.Append(", Extra:");
                sb.Append(res.ExtraDetail);
            }
            logger.Debug(sb.ToString());
        }

        /// <summary>
        /// Records a mail history entry as code 200 with size 0, that is, a success of unknown
        /// size.
        /// </summary>
        private static void SaveHistoryResult(Configuration configuration, string itemId, string userId, string hash)
        {
            DIProvider.Resolve<IMigrationHistoryWorkerManager>().SaveHistoryResult(configuration, userId, itemId, hash, MessageType.Mail, 0, 200);
        }

        /// <summary>
        /// Nothing is written when configuration.RecordDocumentIds is off or originalLocation is
        /// null or empty.
        /// </summary>
        public static void TrackDocumentsIds(
            Configuration configuration,
            string userId,
            string name,
            string originalLocation,
            string destinationLocation,
            string destinationOwner,
            string mimeType,
            string destinationId,
            string sourceId)
        {
            if (!configuration.RecordDocumentIds)
                return;

            if (string.IsNullOrEmpty(originalLocation))
                return;

            // Multi-server migrations get an InternalDocumentRecord; all others get the persistent
            // variant.
            var trackedDocument = configuration.MultiServerMigration
                ? new InternalDocumentRecord(configuration, userId)
                : (InternalDocumentRecord)new InternalDocumentRecordPersistent(configuration, userId);

            // The Id is the SHA1 of the destination location, so two documents written to the same
            // destination get the same Id. OriginalLocationHash is derived the same way from the
            // source location.
            trackedDocument.Id = StringUtil.SHA1(destinationLocation);
            trackedDocument.Name = name;
            trackedDocument.DestinationLocation = destinationLocation;
            // Set to true for every record written here, whatever the arguments.
            trackedDocument.IsGoogleDocument = true;
            trackedDocument.OriginalLocation = originalLocation;
            trackedDocument.OriginalLocationHash = StringUtil.SHA1(originalLocation);
            // A null owner becomes "Unknown"; an empty string is kept as is.
            trackedDocument.DestinationOwner = destinationOwner ?? "Unknown";
            trackedDocument.MimeType = mimeType;
            trackedDocument.DestinationId = destinationId;
            trackedDocument.SourceId = sourceId;
            trackedDocument.Timestamp = DateTime.UtcNow;

            DocumentRecordManager.WriteDocumentRecord(
                configuration,
                trackedDocument);
        }

        /// <summary>
        /// Describes the locally stored item for the item result's Details. An exception while
        /// loading is logged and yields an empty string, as does any type without a case here.
        /// </summary>
        private static string GetDetails(Configuration configuration, string id, string userId, MessageType messageType)
        {
            try
            {
                switch (messageType)
                {
                    case MessageType.Mail:
                        var m = MailMessageFactory.Create(configuration, userId).LoadPartial(id);

                        // Mail gives, e.g., "[Date]:[<date>], [Subject]:[Hello]".
                        return string.Format("[Date]:[{0}], [Subject]:[{1}]", m.Date, m.Subject);

                    case MessageType.Appointment:
                        var a = new InternalAppointment(configuration, userId);
                        a.Load(id);

                        return string.Format("[Start Date]:[{0}], [Title]:[{1}]", a.StartDate, a.Title);

                    case MessageType.Contact:
                        var c = new InternalContact(configuration, userId);
                        c.Load(id);

                        return string.Format("[Full Name]:[{0}]",
                            c.DisplayName);


                    case MessageType.Group:
                        var g = new InternalGroup(configuration, userId);
                        g.Load(id);

                        // Groups use a different shape: ", Name: " followed by the name, or an
                        // empty string when the name is null or empty.
                        return string.IsNullOrEmpty(g.Name) ? string.Empty : ", Name: " + g.Name;


                    case MessageType.Document:
                        var d = new InternalDocument(configuration, userId);
                        d.Load(id);

                        // Folders and files take different labels around the title, e.g.
                        // "[File]:[Report]".
                        return string.Format(d.IsFolder ? "[Folder]:[{0}]" : "[File]:[{0}]", d.Title, string.IsNullOrEmpty(d.OwnerEmail) ? "Unknown" : d.OwnerEmail);

                    case MessageType.ChatMessage:
                        // Chat messages get a fixed label with no load.
                        return "[Chat Message]";
                }
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "Not able to get debug details for [{0}].", id);
            }
            return string.Empty;
        }

        /// <summary>
        /// Adds the size of the matching sent item to the size totals. Only the first item whose
        /// Guid equals resId and whose size is above zero counts; a match with size 0 is skipped
        /// and the search goes on. On import the size goes to the shared total and, if statistics
        /// is not null, to the user's statistics. On export it goes only to the shared total. Null
        /// items counts nothing.
        /// </summary>
        public static void SaveMessageSizeStats(Configuration configuration, IUserStatistics statistics, IEnumerable<IImportMessage> items, string resId, bool import)
        {
            if (items != null)
            {
                foreach (var item in items)
                {
                    if (item.Guid.Equals(resId) && item.MessageSize > 0)
                    {
                        var totalStats = TotalStatisticsManager.GetInstance(configuration, null);
                        if (import)
                        {
                            totalStats.IncrementSizeImported(item.MessageSize);
                            statistics?.IncrementSizeImported(item.MessageSize);
                        }
                        else
                        {
                            totalStats.IncrementSizeExported(item.MessageSize);
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Verify failed item should be saved. In case there are too many failed items of its type
        /// we will not save this failed item retry in order to reduce database size.
        /// </summary>
        /// <param name="failedItemRetry">Failed item retry instance. For migration this is the object
        /// holding information about item that was not migrated</param>
        /// <param name="statistics">Statistic object used to verify failed item count.</param>
        /// <param name="isExport">Is this export or import failed item.</param>
        /// <returns></returns>
        public static FailedItemRetry ProcessFailedItem(FailedItemRetry failedItemRetry, IUserStatistics statistics, bool isExport)
        {
            // Without statistics there are no counters to compare, so the retry data is returned
            // unchanged.
            if (statistics == null)
                return failedItemRetry;

            if (failedItemRetry == null)
                return null;

            // When MigrationModeResolver.IsMaasMigrationMode is set, nothing is trimmed. Otherwise
            // only mail and documents can be trimmed; every other type keeps its retry data.
            if (!MigrationModeResolver.IsMaasMigrationMode)
            {
                switch (failedItemRetry.MigrationItemType)
                {
                    case MessageType.Mail:
                        // Returning null drops only the retry data; the caller still saves the
                        // item result itself.
                        if (ShouldFailedItemBeTrimmedMail(statistics, isExport))
                            return null;
                        break;
                    case MessageType.Document:
                        if (ShouldFailedItemBeTrimmedDocument(statistics, isExport))
                            return null;
                        break;
                }
            }

            return failedItemRetry;
        }

        /// <summary>
        /// The threshold is strict: with EmailImportFailure at 500 an import failure keeps its
        /// data, and at 501 it is dropped. ProcessResults trims before it increments the counter,
        /// so within that method a user's first 501 mail import failures keep their data. Only the
        /// counter for the given direction is checked, so many export failures never trim import
        /// data.
        /// </summary>
        private static bool ShouldFailedItemBeTrimmedMail(IUserStatistics statistics, bool isExport)
        {
            //Do not save FailedItem for email if we already have 500 failed items
            if ((statistics.EmailExportFailure > 500 && isExport) ||
                (statistics.EmailImportFailure > 500 && !isExport))
                return true;

            return false;
        }

        /// <summary>
        /// Same rule as for mail, checked against the document failure counters: above 500 in the
        /// given direction, the retry data is dropped.
        /// </summary>
        private static bool ShouldFailedItemBeTrimmedDocument(IUserStatistics statistics, bool isExport)
        {
            //Do not save FailedItem for documents if we already have 500 failed items
            if ((statistics.DocumentExportFailure > 500 && isExport) ||
                (statistics.DocumentImportFailure > 500 && !isExport))
                return true;

            return false;
        }
    }
}
