/*
 * Turns batch import results into import records, migration history entries, per-type success and
 * failure counters, and size totals. ProcessResults treats codes 200 and 201 as success, 503 as a
 * duplicate, and any other code as a failure. Successes and failures both save an ItemResultImport
 * and increase a UserStatistics counter, while duplicates are only collected and returned to the
 * caller. Sizes come from the IImportMessage whose Guid matches the result id, through
 * SaveMessageSizeStats, which adds to the shared TotalStatisticsManager instance and, for imports,
 * to the user's statistics. The helper also builds failure detail text from locally stored items
 * and writes document tracking records.
 */
namespace mireza.Migration.Core
{
    using mireza.Common;
    using NLog;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    public class ItemResultsHelper
    {
        private static readonly Logger logger = LogManager.GetLogger("*");

        /// <summary>
        /// Passes null items, so no sizes are recorded and history entries get size 0. Both
        /// increment flags stay false.
        /// </summary>
        public static List<string> ProcessResults(Configuration configuration, IDbAccess dbAccess, UserStatistics statistics, BatchResult[] results, MessageType messageType, string userId)
        {
            return ProcessResults(configuration, dbAccess, statistics, results, messageType, null, userId);
        }

        /// <summary>
        /// Returns the ids of results with code 503 in result order. An id that appears in several
        /// 503 results is listed once per result.
        /// </summary>
        public static List<string> ProcessResults(Configuration configuration, IDbAccess dbAccess, UserStatistics statistics, IEnumerable<BatchResult> results, MessageType messageType, IEnumerable<IImportMessage> items, string userId, bool incrementExportedSize = false, bool incrementExportedItem = false)
        {
            List<string> idDuplicates = new List<string>();
            foreach (BatchResult result in results)
            {
                // importStatsParam ends up null for a 503, true for a success and false for any
                // other failure, and it decides which counter switch runs below.
                DebugResult(result); bool? importStatsParam = null;
                // Built for every result, including 503s, although a 503 record is never saved.
                // When ExtraDetail is empty, GetDetails loads the stored item, so each such result
                // costs one local load.
                ItemResultImport importStats = new ItemResultImport(configuration, userId)
                {
                    Id = result.Id,
                    Code = result.Code,
                    Reason = result.Reason,
                    DetailedType = messageType.ToString(),
                    UserId = userId,
                    Details = string.IsNullOrEmpty(result.ExtraDetail) ? GetDetails(configuration, result.Id, userId, messageType) : result.ExtraDetail
                };
                IImportMessage item = null;
                // The item is only looked up for these four types. For all others it stays null
                // and the history size is 0. The lookup scans items once per result.
                if (messageType == MessageType.Appointment || messageType == MessageType.Task || messageType == MessageType.Document || messageType == MessageType.Mail)
                {
                    if (items != null)
                    {
                        item = items.FirstOrDefault((i) => result.Id == i.Guid);
                    }
                }
                if (result.Code == 201 || result.Code == 200)
                {
                    // Removes the item's entry from the given store by result id, but only when a
                    // store was passed.
                    if (dbAccess != null) { dbAccess.Delete(result.Id); }
                    MigrationHistoryManager.SaveHistoryResult(configuration, importStats.UserId, importStats.Id, result.Hash, messageType, item != null ? item.MessageSize : 0L, result.Code);
                    importStats.Save(true);
                    importStatsParam = true;
                }
                else
                {
                    // A 503 is neither saved nor counted, only returned.
                    if (result.Code == 503)
                    {
                        logger.Debug("Found duplicate result");
                        idDuplicates.Add(result.Id);
                    }
                    else
                    {
                        logger.Warn("Processing result {0} failed with reason: {1}", result.Id, result.Reason);
                        importStats.Save(true);
                        importStatsParam = false;
                    }
                }
                if (importStatsParam.HasValue)
                {
                    if (importStatsParam.Value)
                    {
                        // Appointment and Task add imported size only for Exchange web-service
                        // imports, while Document and Mail always add it. Exported size is added
                        // only when incrementExportedSize is set, and only for Appointment, Task
                        // and Document; Mail never adds it. ChatMessage has no case here, so a
                        // successful chat result changes no counter.
                        switch (messageType)
                        {
                            case MessageType.Appointment:
                                if (configuration.IsExchangeWsImport())
                                {
                                    SaveMessageSizeStats(configuration, statistics, items, result.Id, true);
                                }

                                if (incrementExportedSize)
                                {
                                    SaveMessageSizeStats(configuration, statistics, items, result.Id, false);
                                }
                                statistics.AppointmentImportSuccess++;
                                break;
                            case MessageType.Contact:
                                statistics.ContactImportSuccess++;
                                break;
                            case MessageType.Group: statistics.GroupImportSuccess++; break;
                            case MessageType.GroupMember: statistics.GroupMemberImportSuccess++; break;
                            case MessageType.Other: statistics.OtherImportSuccess++; break;
                            case MessageType.Note: statistics.NoteImportSuccess++; break;
                            case MessageType.Task:
                                if (configuration.IsExchangeWsImport())
                                {
                                    SaveMessageSizeStats(configuration, statistics, items, result.Id, true);
                                }

                                if (incrementExportedSize)
                                {
                                    SaveMessageSizeStats(configuration, statistics, items, result.Id, false);
                                }
                                statistics.TaskImportSuccess++;
                                break;
                            case MessageType.Document:
                                SaveMessageSizeStats(configuration, statistics, items, result.Id, true);
                                if (incrementExportedSize)
                                {
                                    SaveMessageSizeStats(configuration, statistics, items, result.Id, false);
                                }
                                statistics.DocumentImportSuccess++;
                                // When incrementExportedItem is set, a successful document import
                                // also counts as a successful export.
                                if (incrementExportedItem)
                                {
                                    statistics.DocumentExportSuccess++;
                                }
                                break;
                            case MessageType.Mail:
                                SaveMessageSizeStats(configuration, statistics, items, result.Id, true);
                                statistics.EmailImportSuccess++;
                                break;
                        }
                    }
                    else
                    {
                        // Types without a case here, such as ChatMessage, get no failure counter,
                        // though their record was still saved.
                        switch (messageType)
                        {
                            case MessageType.Appointment: statistics.AppointmentImportFailure++; break;
                            case MessageType.Contact: statistics.ContactImportFailure++; break;
                            case MessageType.Group: statistics.GroupImportFailure++; break;
                            case MessageType.GroupMember: statistics.GroupMemberImportFailure++; break;
                            case MessageType.Other: statistics.OtherImportFailure++; break;
                            case MessageType.Task: statistics.TaskImportFailure++; break;
                            case MessageType.Note: statistics.NoteImportFailure++; break;
                            case MessageType.Document: statistics.DocumentImportFailure++; break;
                            case MessageType.Mail: statistics.EmailImportFailure++; break;
                        }
                    }
                }
            }
            if (idDuplicates.Count > 0)
            {
                logger.Warn(string.Format("Found {0} duplicate itemresults", idDuplicates.Count));
            }
            return idDuplicates;
        }

        /// <summary>
        /// The string is built for every result whether or not debug logging is on. An empty
        /// ExtraDetail is still appended; only null is left out.
        /// </summary>
        private static void DebugResult(BatchResult result)
        {
            StringBuilder builder = new StringBuilder("Result [");
            builder.Append("Id=");
            builder.Append(result.Id);
            builder.Append(", Code=");
            builder.Append(result.Code);
            builder.Append(", Reason=");
            builder.Append(result.Reason);
            if (result.ExtraDetail != null)
            {
                builder.Append(", ExtraDetail=");
                builder.Append(result.ExtraDetail);
            }
            logger.Debug(builder.ToString());
        }

        /// <summary>
        /// Does nothing unless RecordDocumentIds is set and originalLocation is non-empty.
        /// </summary>
        public static void TrackDocumentsIds(Configuration configuration, string userId, string name, string originalLocation, string destinationLocation,
            string destinationOwner, string mimeType, string destinationId, string sourceId)
        {
            if (configuration.RecordDocumentIds && !string.IsNullOrEmpty(originalLocation))
            {
                // Multi-server runs use InternalDocumentRecord, and single-server runs use
                // InternalDocumentRecordPersistent.
                InternalDocumentRecord documentRecord = configuration.MultiServerMigration ? new InternalDocumentRecord(configuration, userId) : new InternalDocumentRecordPersistent(configuration, userId);
                // Id is the SHA-1 of the destination location, so two records with the same
                // destination get the same id. The original location's hash is stored separately.
                documentRecord.Id = StringUtil.SHA1(destinationLocation);
                documentRecord.Name = name;
                documentRecord.DestinationLocation = destinationLocation;
                // Set to true for every record written here.
                documentRecord.IsGoogleDocument = true;
                documentRecord.OriginalLocation = originalLocation;
                documentRecord.OriginalLocationHash = StringUtil.SHA1(originalLocation);
                documentRecord.DestinationOwner = destinationOwner;
                documentRecord.MimeType = mimeType;
                documentRecord.DestinationId = destinationId;
                documentRecord.SourceId = sourceId;
                documentRecord.Timestamp = System.DateTime.UtcNow;
                DocumentRecordManager.WriteDocumentRecord(configuration, documentRecord);
            }
        }

        /// <summary>
        /// Returns an empty string for types without a case and when loading throws; a throw is
        /// logged with the item id. A group with an empty name also gives an empty string.
        /// ChatMessage returns fixed text without loading anything.
        /// </summary>
        private static string GetDetails(Configuration configuration, string id, string userId, MessageType type)
        {
            try
            {
                switch (type)
                {
                    case MessageType.Mail:
                        InternalMailMessage mail = new InternalMailMessage(configuration, userId);
                        PartialMailEntry mailEntry = mail.LoadPartial(id);
                        return string.Format("Mail date: {0} and subject: {1}", mailEntry.Date, mailEntry.Subject);
                    case MessageType.Appointment:
                        InternalAppointment appointment = new InternalAppointment(configuration, userId);
                        appointment.Load(id);
                        return string.Format("Exchange calendar meeting start date: {0} and title: {1}", appointment.StartDate, appointment.Title);
                    case MessageType.Contact:
                        InternalContact contact = new InternalContact(configuration, userId);
                        contact.Load(id);
                        return string.Format("Exchange contact display name: {0}", contact.DisplayName);
                    case MessageType.Group:
                        InternalGroup group = new InternalGroup(configuration, userId);
                        group.Load(id);
                        return string.IsNullOrEmpty(group.Name) ? string.Empty : "Group Name: " + group.Name;
                    case MessageType.Document:
                        InternalDocument document = new InternalDocument(configuration, userId);
                        document.Load(id);
                        // An empty owner email shows as "(empty)", giving text such as "Drive file
                        // title: Report and owner: (empty)".
                        return string.Format(document.IsFolder ? "Drive folder title: {0} and owner: {1}" : "Drive file title: {0} and owner: {1}", document.Title,
                            string.IsNullOrEmpty(document.OwnerEmail) ? "(empty)" : document.OwnerEmail);
                    case MessageType.ChatMessage: return "TeamMessage";
                    default: break;
                }
            }
            catch (System.Exception ex)
            {
                logger.Warn(ex, "Unable to get error details for item id = " + id);
            }
            return string.Empty;
        }

        /// <summary>
        /// Only the first message whose Guid matches resId is counted, because of the break. With
        /// null items or no match, nothing changes. Exported size goes only to the shared totals,
        /// never to the per-user statistics, and statistics may be null.
        /// </summary>
        public static void SaveMessageSizeStats(Configuration configuration, UserStatistics statistics, IEnumerable<IImportMessage> items, string resId, bool import)
        {
            if (items != null)
            {
                foreach (IImportMessage msg in items)
                {
                    if (msg.Guid.Equals(resId))
                    {
                        var totalStatistics = TotalStatisticsManager.GetInstance(configuration);

                        if (import)
                        {
                            totalStatistics.IncrementSizeImported(msg.MessageSize);

                            if (statistics != null)
                            {
                                statistics.IncrementSizeImported(msg.MessageSize);
                            }
                        }
                        else
                        {
                            totalStatistics.IncrementSizeExported(msg.MessageSize);
                        }
                        break;
                    }

                }
            }
        }
    }
}
