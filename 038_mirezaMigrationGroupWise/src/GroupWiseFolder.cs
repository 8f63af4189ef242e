/*
 * Exports the items of one GroupWise folder for one user into the migration pipeline. GetFullName
 * derives a slash-separated path for a folder from its ancestors. An instance holds one folder's
 * path and flags. ProcessMail, ProcessCalendar and ProcessChecklist all funnel into
 * ProcessMessages, which lists the folder's items through either the quick-messages collection or
 * a filter query and passes each one to ProcessMessage. ProcessMessage filters by date, folder and
 * type, and skips items already seen in this run or recorded as migrated. It passes the rest to
 * GroupWiseItemExporter and records each outcome in the shared statistics and item results.
 */
using mireza.Common;
using mireza.Common.DI;
using mireza.Migration.Core;
using mireza.Migration.Core.Interfaces;
using Interop.GroupwareTypeLibrary;
using NLog;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace mireza.Migration.GroupWise
{
    /// <summary>
    /// Each instance wraps one folder; all state is set in the constructor and only read
    /// afterwards.
    /// </summary>
    internal class GroupWiseFolder
    {
        private static readonly Logger _logger = LogManager.GetLogger("GroupWiseFolder");
        private readonly Account8 _account;
        private readonly Folder6 _folder;
        /// <summary>
        /// Path handed to every item exporter created for this folder; it stays null when the
        /// folder is not a calendar and no folderName is given, and the log then shows "Mailbox".
        /// </summary>
        private string _fullName;
        private readonly string _userId;
        private readonly bool _isSentFolder;
        private readonly bool _isChecklist;
        private readonly bool _isArchive;
        /// <summary>
        /// These two flags are passed unchanged to each GroupWiseItemExporter; _insideMailbox also
        /// goes to ProcessMessage.
        /// </summary>
        private readonly bool _insideMailbox;
        private readonly bool _insideCabinet;
        private readonly UserConfiguration _userConfiguration;
        /// <summary>
        /// Optional; when null, the destination-match check and the post-import check in
        /// ProcessMessage are both skipped.
        /// </summary>
        private readonly IImportMonitor _monitor;
        private readonly Configuration _configuration;

        public GroupWiseFolder(Configuration configuration, Account8 account, Folder6 folder,
            UserConfiguration userConfiguration,
            bool isSentFolder, bool isCalendarFolder,
            bool isChecklist, bool isArchive, bool insideMailbox, bool insideCabinet, bool rootFolder, string folderName = null, IImportMonitor monitor = null)
        {
            _configuration = configuration;
            _account = account;
            _userConfiguration = userConfiguration;
            _folder = folder;
            _isSentFolder = isSentFolder;
            _insideMailbox = insideMailbox;
            _insideCabinet = insideCabinet;
            _isChecklist = isChecklist;
            // The import name is used as the user id: it is appended to every message key and used
            // for error, history and skip lookups.
            _userId = _userConfiguration.ImportName;
            // Calendar folders take their own GroupWise name as the path, so folderName is ignored
            // for them.
            if (isCalendarFolder)
            {
                SetCalendarName(_folder);
            }
            else
            {
                _fullName = folderName;
            }
            _isArchive = isArchive;
            _monitor = monitor;
        }

        /// <summary>
        /// True only when the folder's Shared value is SHAREDFOLDER_INCOMING; ProcessMail uses this
        /// to leave such folders out.
        /// </summary>
        public static bool IsSharedIncomingFolder(Folder6 folder)
        {
            if ((folder as DIGWFolder6).Shared == SharedFolderConstants.SHAREDFOLDER_INCOMING)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Root and cabinet folders count as mail folders here as well, so ProcessMail does not
        /// reject them.
        /// </summary>
        internal static bool IsMailFolder(FolderTypeConstants folderType)
        {
            return folderType
                == FolderTypeConstants.MESSAGE_FOLDER
                || folderType == FolderTypeConstants.MAILBOX_FOLDER
                || folderType == FolderTypeConstants.ROOT_FOLDER
                || folderType == FolderTypeConstants.CABINET_FOLDER;
        }

        private bool IsMailFolder()
        {
            return IsMailFolder((_folder as DIGWFolder6).ObjType);
        }

        private bool IsContactsFolder()
        {
            if ((_folder as DIGWFolder6).ObjType == FolderTypeConstants.CONTACTS_FOLDER)
            {
                return true;
            }
            return false;
        }

        private bool IsChecklistFolder()
        {
            if ((_folder as DIGWFolder6).ObjType == FolderTypeConstants.CHECKLIST_FOLDER)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets the full name of a calendar folder to the calendar name
        /// </summary>
        /// <param name="folder"></param>

        private void SetCalendarName(Folder6 folder)
        {
            _fullName = (folder as DIGWFolder6).Name;
        }

        /// <summary>
        /// Returns the folder's path and reports through the ref flags whether it lies inside the
        /// mailbox or a cabinet and whether it has no readable parent. Mailbox and root folders get
        /// an empty path; other folders get a path built from their message, mailbox and
        /// (optionally) cabinet ancestors.
        /// </summary>
        public static string GetFullName(
            Configuration configuration,
            Folder6 folder, string mailboxFolderName,
            ref bool insideMailbox,
            ref bool isRootFolder, ref bool insideCabinet)
        {
            var folderNames = new List<string>();
            folderNames.Add((folder as DIGWFolder6).Name);
            Folder parentFolder = null;
            try
            {
                // The parent is read only to probe for one: an exception here marks the folder as
                // root, and the object is released straight away.
                parentFolder = (folder as DIGWFolder6).ParentFolder;
            }
            catch (Exception)
            {
                isRootFolder = true;
            }
            finally
            {
                ComObjectReleaseUtil.Release(ref parentFolder);
            }

            // The mailbox folder itself has an empty path and is flagged as inside the mailbox; no
            // ancestors are walked.
            if ((folder as DIGWFolder6).ObjType == FolderTypeConstants.MAILBOX_FOLDER)
            {
                insideMailbox = true;
                return string.Empty;
            }

            // The root folder also gets an empty path, and insideMailbox and insideCabinet keep
            // whatever values the caller passed in.
            if ((folder as DIGWFolder6).ObjType == FolderTypeConstants.ROOT_FOLDER)
            {
                return string.Empty;
            }

            var insideMailBoxLocal = false;
            var insideCabinetLocal = false;
            // The callback runs for each ancestor, nearest first, and appends names only for
            // message and mailbox folders, plus cabinets when
            // GroupWiseMaintainCabinetNameInFolderHierarchy is set; ancestors of other types are
            // passed through without adding a name.
            GroupWiseFolderUtil.CollectParentFolderNames(folder,
                (Folder6 parentFolder) =>
                {
                    if ((parentFolder as DIGWFolder6).ObjType == FolderTypeConstants.MESSAGE_FOLDER ||
                        (parentFolder as DIGWFolder6).ObjType == FolderTypeConstants.MAILBOX_FOLDER ||
                        (configuration.GroupWiseMaintainCabinetNameInFolderHierarchy && (parentFolder as DIGWFolder6).ObjType == FolderTypeConstants.CABINET_FOLDER))
                    {
                        folderNames.Add((parentFolder as DIGWFolder6).Name);
                    }

                    if ((parentFolder as DIGWFolder6).ObjType == FolderTypeConstants.MAILBOX_FOLDER)
                    {
                        insideMailBoxLocal = true;
                    }

                    if (configuration.GroupWiseMaintainCabinetNameInFolderHierarchy && (parentFolder as DIGWFolder6).ObjType == FolderTypeConstants.CABINET_FOLDER)
                    {
                        insideCabinetLocal = true;
                    }
                });

            // Both ref flags are overwritten here, so they end up false when no matching ancestor
            // was seen.
            insideMailbox = insideMailBoxLocal;
            insideCabinet = insideCabinetLocal;
            string fullName = null;
            string separator = "/";
            // folderNames holds the folder first and its outermost ancestor last, so walking
            // backwards builds the path top-down. Example: folder "Projects" under message folder
            // "Work" under mailbox "Mailbox", with mailboxFolderName "Mailbox": the list is
            // [Projects, Work, Mailbox]; i=2 is skipped, i=1 adds "Work/", and i=0 adds
            // "Projects", giving "Work/Projects".
            for (int i = folderNames.Count - 1; i >= 0; i--)
            {
                bool includeFolder = true;
                // Only the outermost collected name is compared with mailboxFolderName. When the
                // folder has no collected ancestors, that name is its own, so a folder named like
                // the mailbox yields a null path.
                if (i == (folderNames.Count - 1) && folderNames[i].Equals(mailboxFolderName))
                {
                    includeFolder = false;
                }

                // The last name appended, the folder itself, gets no trailing separator.
                if (i == 0)
                {
                    separator = string.Empty;
                }
                if (includeFolder)
                {
                    fullName += folderNames[i].Trim() + separator;
                }
            }
            _logger.Trace("{FolderName} mapped to {FullName}", (folder as DIGWFolder6).Name, fullName);
            // fullName starts as null, so the result is null when every name was excluded.
            return fullName;
        }

        /// <summary>
        /// processingMailbox is false, so items go through the appointment, note and task branch of
        /// ProcessMessage; calendarType is passed on to the appointment exporter.
        /// </summary>
        public void ProcessCalendar(
            UserStatistics statistics,
            CalendarType calendarType, ref HybridSet<string> exportedIds)
        {
            // calendar item is always in a message folder
            ProcessMessages(statistics, false, calendarType, ref exportedIds);
        }

        /// <summary>
        /// Checklist folders are told apart through _isChecklist, set in the constructor, which
        /// makes ProcessMessage accept every item and key it as a task.
        /// </summary>
        public void ProcessChecklist(
            UserStatistics statistics, ref HybridSet<string> exportedIds)
        {
            ProcessMessages(statistics, false, CalendarType.None, ref exportedIds);
        }

        /// <summary>
        /// Only mail-type folders that are not incoming shared folders are processed; passing true
        /// selects the mail date range and the mail filters in ProcessMessage.
        /// </summary>
        public void ProcessMail(
            UserStatistics statistics, ref HybridSet<string> exportedIds)
        {
            if (!IsMailFolder())
            {
                _logger.Debug("ProcessMail called on non-message folder, not processing");
                return;
            }

            if (IsSharedIncomingFolder(_folder))
            {
                _logger.Debug("ProcessMail called on incoming shared folder, and shared folders will not be migrated");
                return;
            }

            ProcessMessages(statistics, true, CalendarType.None, ref exportedIds);
        }

        /// <summary>
        /// Lists the folder's items and hands each to ProcessMessage, releasing every COM object it
        /// fetches. exportedIds collects the keys of items already handled, so an item reached
        /// again through any call sharing the same set is skipped.
        /// </summary>
        private void ProcessMessages(
            UserStatistics statistics,
            bool processingMailbox, CalendarType calendarType, ref HybridSet<string> exportedIds)
        {
            // Personal-items and contacts folders are left out before any listing is attempted.
            if ((_folder as DIGWFolder6).ObjType == FolderTypeConstants.PERSONAL_ITEMS_FOLDER ||
                (_folder as DIGWFolder6).ObjType == FolderTypeConstants.CONTACTS_FOLDER)
            {
                _logger.Debug("Unable to refresh folder due to object type");
                return;
            }
            _logger.Debug("Processing message folder: {FullName}", _fullName ?? "Mailbox");

            // Checklist folders always use the quick-messages collection, whatever export method
            // is configured. A non-checklist folder whose configured method is neither
            // QuickMessages nor Filters exports nothing here.
            if (_isChecklist || _configuration.AlternateMessageExport == MessageExportMethod.QuickMessages)
            {
                _logger.Debug("Using recommended message export. Pre-folder refresh");
                QuickMessages quickMessages = null;
                try
                {
                    // The from date is EmailFromDate when processing mail and AppointmentsFromDate
                    // otherwise; the collection is flat and sorted newest-created first.
                    quickMessages = (_folder as DIGWFolder6).GetQuickMessagesCollection(processingMailbox ? _configuration.EmailFromDate : _configuration.AppointmentsFromDate, QuickMessagesCreationConstants.QM_ALL_MESSAGES_IN_SINGLE_LEVEL_SORTED_BY_DATE_CREATED_DESCENDING);
                    _logger.Debug("Processing {MessagesCount} messages from folder", quickMessages.Count);

                    // Items are addressed 1 to Count inclusive, hence the loop bound of Count + 1.
                    for (var i = 1; i < quickMessages.Count + 1; i++)
                    {
                        // The stop flag is checked before every item; the exception leaves the
                        // loop, and the outer finally still releases the collection.
                        if (Controller.Stop)
                        {
                            throw new GroupWiseExporterException("Export stopped");
                        }
                        QuickMessage2 quickGWMessage = null;
                        Message2 groupwiseMessage = null;
                        try
                        {
                            // When an item or its message cannot be read, an error is recorded
                            // without an item id, whatever was obtained is released, and the loop
                            // moves on to the next position.
                            quickGWMessage = (QuickMessage2)quickMessages.Item(i);
                            groupwiseMessage = (Message2)quickGWMessage.Message;
                        }
                        catch (Exception ex)
                        {
                            _logger.Warn("Unable to get message at position {I}, message is: {MexMessage}", i, ex.Message);
                            ItemResult.SaveMessageError(_configuration, statistics, _userId, $"Unable to get message at position {i}. Is the POA connection still active?", ex, null);
                            ComObjectReleaseUtil.Release(ref quickGWMessage);
                            ComObjectReleaseUtil.Release(ref groupwiseMessage);
                            continue;
                        }

                        // The finally releases the message even when ProcessMessage throws. With
                        // AutoRestartCrashedUsers set, InternalProcessingItem.Delete runs after
                        // every item, whether it succeeded, was skipped or failed.
                        try
                        {
                            ProcessMessage(statistics, processingMailbox, _insideMailbox, calendarType, exportedIds, groupwiseMessage);
                        }
                        finally
                        {
                            ComObjectReleaseUtil.Release(ref quickGWMessage);
                            ComObjectReleaseUtil.Release(ref groupwiseMessage);
                            if (_configuration.AutoRestartCrashedUsers)
                            {
                                InternalProcessingItem.Delete(_configuration, _userId);
                            }
                        }
                    }
                }
                finally
                {
                    ComObjectReleaseUtil.Release(ref quickMessages);
                }
            }
            else if (_configuration.AlternateMessageExport == MessageExportMethod.Filters)
            {
                // Mail uses the creation-date filter and every other pass uses the appointment
                // start-date filter.
                var getMessagesFilter = processingMailbox ? GetFindMessagesFilter(_configuration) : GetFindAppointmentsFilter(_configuration);

                _logger.Debug("Using filtered message export. Getting messages with filter: {FilterString}", getMessagesFilter);

                MessageList messages = null;
                try
                {
                    // Same per-item handling as the quick-messages branch, but the list comes from
                    // a filter query and holds Message2 items directly.
                    messages = (_folder as DIGWFolder6).FindMessages(getMessagesFilter);
                    _logger.Debug("Processing {MessagesCount} messages from folder", messages.Count);

                    for (var i = 1; i < messages.Count + 1; i++)
                    {
                        if (Controller.Stop)
                        {
                            throw new GroupWiseExporterException("Export stopped");
                        }
                        Message2 groupwiseMessage = null;
                        try
                        {
                            groupwiseMessage = (Message2)messages.Item(i);
                        }
                        catch (Exception ex)
                        {
                            _logger.Warn("Unable to get message at position {I}, message is: {MexMessage}", i, ex.Message);
                            ItemResult.SaveMessageError(_configuration, statistics, _userId, $"Unable to get message at position {i}. Is the POA connection still active?", ex, null);
                            ComObjectReleaseUtil.Release(ref groupwiseMessage);
                            continue;
                        }

                        try
                        {
                            ProcessMessage(statistics, processingMailbox, _insideMailbox, calendarType, exportedIds, groupwiseMessage);
                        }
                        finally
                        {
                            ComObjectReleaseUtil.Release(ref groupwiseMessage);
                            if (_configuration.AutoRestartCrashedUsers)
                            {
                                InternalProcessingItem.Delete(_configuration, _userId);
                            }
                        }
                    }
                }
                finally
                {
                    ComObjectReleaseUtil.Release(ref messages);
                }
            }
        }

        /// <summary>
        /// Decides whether one message is exported and, if so, exports it. The checks run in order:
        /// message id, memory, date and type filters, folder membership, duplicate key in this run,
        /// earlier fatal failure, migration history and destination match. The item is then
        /// exported according to its type. Failures are recorded here and never rethrown, so the
        /// caller's loop continues.
        /// </summary>
        private void ProcessMessage(UserStatistics statistics,
            bool processingMailbox, bool insideMailbox, CalendarType calendarType, HybridSet<string> exportedIds,
            Message2 groupwiseMessage)
        {
            string messageId = GroupWiseItemExporter.GetMessageID(groupwiseMessage);

            // Counts a failure for mail, appointment or task items only, records it with code 500,
            // and pauses one second.
            void ProcessError(GroupWiseItemExporter itemExporter, ItemResultExport itemResult, Exception ex)
            {
                if (itemExporter.MessageType == Core.MessageType.Mail) statistics.EmailExportFailure++;
                else if (itemExporter.MessageType == Core.MessageType.Appointment) statistics.AppointmentExportFailure++;
                else if (itemExporter.MessageType == Core.MessageType.Task) statistics.TaskExportFailure++;

                var exMessage = ex.Message;
                // For exceptions other than a null reference, the account's last diagnostic topic
                // is appended to the message as a code.
                if (ex is not System.NullReferenceException)
                {
                    var lastError = GetLastError();
                    if (!string.IsNullOrEmpty(lastError))
                    {
                        exMessage = exMessage + " Code: " + lastError;
                    }
                }

                ItemExporterBase.SaveItemError(itemResult, messageId, itemExporter.MessageType, 500, exMessage, ex, null);

                // Each failure blocks this thread for one second, so a run of consecutive failures
                // advances at most one item per second.
                System.Threading.Thread.Sleep(1000);
            }

            _logger.Debug("Starting to process message with ID: {0}, Creation Date: {1}, Delivered Date: {2}, Sender: {3}, Subject: {4}, Message Class: {5} ",
                messageId
                , GroupWiseItemExporter.GetMessageCreationDate(groupwiseMessage)
                , GroupWiseItemExporter.GetMessageDeliveredDate(groupwiseMessage)
                , GroupWiseItemExporter.GetMessageSender(groupwiseMessage)
                , GroupWiseItemExporter.GetMessageSubject(groupwiseMessage)
                , GroupWiseItemExporter.GetMessageClassName(groupwiseMessage));

            // GetMessageID yields "Unknown" when no id can be read; such items cannot be keyed and
            // are skipped without any result being recorded.
            if (messageId.Equals("Unknown"))
            {
                _logger.Warn("Unable to obtain message ID, cannot process item ");
                return;
            }

            // The memory check uses the raw GroupWise MessageID, before the user suffix is added
            // below.
            MemoryUtils.CheckMemoryAvailableToPerformOperation(_configuration, _logger, groupwiseMessage.MessageID);

            Folders folders = null;
            Note7 note = null;
            try
            {
                // The user suffix separates keys of the same GroupWise item across users: id "abc"
                // for user "u1" becomes "abc_u1", and "abc_u1_Task" for tasks.
                messageId += "_" + _userId;

                if (processingMailbox)
                {
                    // Mail must fall in the configured date range and pass the folder-level mail
                    // checks; items that fail either leave no result.
                    if (!MailFilter.CheckMailDateIsInRange(_configuration, messageId, groupwiseMessage.Subject?.PlainText, (DateTime)groupwiseMessage.CreationDate))
                    {
                        return;
                    }
                    if (!GroupwiseHelper.CanProcessMailMessage(_configuration, _folder, groupwiseMessage, _logger))
                    {
                        return;
                    }
                }
                else
                {
                    // Checklist folders skip the whole type and date filtering below, so every
                    // item in them is accepted.
                    if (!_isChecklist) // checklist items are tasks
                    {
                        if (groupwiseMessage is Appointment6 apt)
                        {
                            if (!AppointmentFilter.CheckAppointmentDateIsInRange(_configuration, messageId, string.Empty, string.Empty, apt.StartDate))
                            {
                                return;
                            }

                            // Here we check for appointment instances that are returned from the groupwise API if they occur within the folder that we are processing
                            // If an appointment occurs in a folder we are not processing, we don't need to process it.
                            folders = groupwiseMessage.EnclosingFolders;
                            // The item starts as kept; each enclosing calendar or native-events
                            // folder that differs marks it as foreign, and the first one that
                            // matches this folder keeps it and ends the loop. Example: folders [A,
                            // B] while processing B: A marks foreign, B keeps. An item with no
                            // calendar-type enclosing folder stays kept.
                            bool itemInCurrentFolder = true;
                            foreach (Folder folder in folders)
                            {
                                if (folder.ObjType == FolderTypeConstants.CALENDAR_FOLDER ||
                                    folder.ObjType == FolderTypeConstants.NATIVE_EVENTS_FOLDER)
                                {
                                    if ((_folder as DIGWFolder6).FolderID != (folder as DIGWFolder).FolderID)
                                    {
                                        _logger.Debug("Item is contained in other folder than processing folder ({FFolderID}/{FolderFolderID}): {MessageId} ", (folder as DIGWFolder).FolderID, (_folder as DIGWFolder6).FolderID, messageId);
                                        itemInCurrentFolder = false;
                                    }
                                    else
                                    {
                                        itemInCurrentFolder = true;
                                        break;
                                    }
                                }
                            }
                            if (!itemInCurrentFolder)
                            {
                                _logger.Debug("Item ignored.");
                                return;
                            }
                        }
                        else if (groupwiseMessage is Note7
                            && _configuration.GroupWiseMessageNotes)
                        {
                            // Notes are taken only when GroupWiseMessageNotes is set, and their
                            // StartDate is compared against the appointment bounds directly; with
                            // the setting off, a note falls through to the task check and
                            // otherwise to the final skip.
                            note = (groupwiseMessage as Note7);
                            // CheckAppointmentDateIsInRange only timestamp with no date...
                            if (note.StartDate < _configuration.AppointmentsFromDate ||
                                note.StartDate > _configuration.AppointmentsToDate)
                            {
                                _logger.Debug("Note outside date range, skipping: {MessageId}", messageId);
                                return;
                            }
                        }
                        else if (groupwiseMessage is Task5)
                        {
                            // it is a task, and tasks are allowed
                        }
                        else
                        {
                            // Outside the mailbox and checklists, only appointments, enabled notes
                            // and tasks pass; any other item is skipped with only a log entry.
                            _logger.Debug("Message will not be migrated due to settings, skipping: {MessageId}", messageId);
                            return;
                        }
                    }
                }

                // Task keys get their own suffix, so a task and a non-task item sharing a
                // GroupWise id are tracked separately.
                if (_isChecklist || groupwiseMessage is Task5)
                {
                    messageId += "_Task";
                }

                // The key is recorded here, before the later skip checks, so an item skipped below
                // still counts as seen for the rest of the set's use.
                if (!exportedIds.Add(messageId))
                {
                    _logger.Debug("Message already processed, skipping: {MessageId}", messageId);
                    return;
                }

                // The using block disposes the exporter on every exit below, including the early
                // returns.
                using (GroupWiseItemExporter emailMessage =
                    new GroupWiseItemExporter(_configuration, groupwiseMessage, messageId, _fullName, _userConfiguration,
                        (_folder as DIGWFolder6).ObjType, _isArchive, _insideMailbox, _insideCabinet))
                {
                    // With auto-restart enabled, items that failed fatally before are recorded as
                    // already handled, with their stored reason, instead of being exported again.
                    if (_configuration.AutoRestartCrashedUsers && UserExporterBase.SkipsIds.ContainsKey(messageId))
                    {
                        _logger.Debug("Item with id '{MessageId}' already previously fatally failed, skipping", messageId);
                        ItemResult.SaveAlreadyMigratedResult(_configuration, statistics, messageId, _userId, emailMessage.MessageType, true, false,
                            UserExporterBase.SkipsIds[messageId]);
                        return;
                    }

                    // Items with a migration-history result for this user are recorded as already
                    // migrated and not exported.
                    if (DIProvider.Resolve<IMigrationHistoryWorkerManager>()
                        .HadHistoryResult(_configuration, _userId, messageId))
                    {
                        _logger.Debug("Item with id '{MessageId}' has already been migrated, skipping", messageId);
                        ItemResult.SaveAlreadyMigratedResult(_configuration, statistics, messageId,
                            _userId, emailMessage.MessageType, true, true, "Already Migrated");
                        return;
                    }

                    // The destination check is always asked about a mail item, whatever the item's
                    // own type.
                    if (_monitor?.HadDestinationItem(Core.MessageType.Mail, messageId, null, null) ?? false)
                    {
                        _logger.Debug("Item with Id '{Id}' has already been migrated as identified by destination matched ID, skipping", messageId);
                        ItemResult.SaveAlreadyMigratedResult(_configuration, statistics, messageId,
                                            _userConfiguration.ImportName, emailMessage.MessageType, true, true, "Already Exists");
                        return;
                    }

                    // Appointments found during the mail pass are left for the calendar pass, and
                    // no result is recorded here.
                    if (processingMailbox && emailMessage.MessageType == Core.MessageType.Appointment)
                    {
                        // a calendar item is in a message folder, so skip this when processing the mailbox
                        return;
                    }

                    // The result record is created before exporting so that ProcessError can
                    // attach the failure to it.
                    ItemResultExport itemResult = ItemExporterBase.GetItemResultExport(_configuration, messageId, _userId,
                        emailMessage.MessageType);
                    itemResult.Details = $"Date: {groupwiseMessage.CreationDate}, Subject: {groupwiseMessage.Subject?.PlainText}";

                    try
                    {
                        bool exportSuccess = true;
                        // Each type is exported only when its processing switch is on, and
                        // appointments also not from a sent folder. Any other combination falls
                        // through, recording no result and changing no statistics.
                        if (emailMessage.MessageType == Core.MessageType.Task && _userConfiguration.ProcessTasks)
                        {
                            // An item already processed under a non-unique id gets code 201 and is
                            // still saved and counted as a success.
                            if (!emailMessage.ItemHasBeenProcessed(_userId)) // deals with messageIds that are not unique
                            {
                                if (emailMessage.ProcessTaskMessage())
                                {
                                    if (!emailMessage.Save(statistics, true))
                                    {
                                        exportSuccess = false;
                                    }
                                }
                                else
                                {
                                    exportSuccess = false;
                                }
                            }
                            else
                            {
                                itemResult.Code = 201; // treat as already created
                                itemResult.Reason = "Task already exists";
                            }
                            if (exportSuccess)
                            {
                                // all is ok, save the submitted status to the database
                                itemResult.Save(true);
                                // update the statistics file with messages exported successfully
                                statistics.TaskExportSuccess++;
                            }
                        }
                        else if (emailMessage.MessageType == Core.MessageType.Mail && _userConfiguration.ProcessMail)
                        {
                            if (!emailMessage.ItemHasBeenProcessed(_userId)) // deals with messageIds that are not unique
                            {
                                if (emailMessage.ProcessMailMessage(statistics))
                                {
                                    // mail messages are sent to the store/user, process mail checks
                                    // if the mail is for this store/user and sends it if it is not
                                    if (!emailMessage.Save(statistics, true))
                                    {
                                        exportSuccess = false;
                                    }
                                }
                                else
                                {
                                    exportSuccess = false;
                                }
                            }
                            else
                            {
                                itemResult.Code = 201; // treat as already created
                                itemResult.Reason = "Email already exists";
                            }
                            if (exportSuccess)
                            {
                                // all is ok, save the submitted status to the database
                                itemResult.Save(true);
                                // update the statistics file with messages exported successfully
                                statistics.EmailExportSuccess++;

                                // Only mail items are reported to the monitor after a successful
                                // export, with their original size.
                                _monitor?.CheckImport(messageId, emailMessage.OriginalSize, statistics, Core.MessageType.Mail);
                            }
                        }
                        else if (emailMessage.MessageType == Core.MessageType.Appointment && !_isSentFolder &&
                                 _userConfiguration.ProcessCalendar)
                        {
                            if (!emailMessage.ItemHasBeenProcessed(_userId)) // deals with messageIds that are not unique
                            {
                                if (emailMessage.ProcessAppointmentMessage(calendarType))
                                {
                                    // As for mail and tasks, the Save result decides success.
                                    if (!emailMessage.Save(statistics, true))
                                    {
                                        exportSuccess = false;
                                    }
                                }
                                else
                                {
                                    exportSuccess = false;
                                }
                            }
                            else
                            {
                                itemResult.Code = 201; // treat as already created
                                itemResult.Reason = "Appointment already exists";
                            }
                            if (exportSuccess)
                            {
                                // all is ok, save the submitted status to the database
                                itemResult.Save(true);
                                // update the statistics file with messages exported successfully
                                statistics.AppointmentExportSuccess++;
                            }
                        }
                    }
                    catch (OutOfMemoryException ex)
                    {
                        _logger.Error(ex, "ProcessMessage error");

                        // On running out of memory, the exporter's message is disposed first to
                        // free memory before the failure is recorded.
                        if (emailMessage is not null && emailMessage.EmailMessage is not null)
                        {
                            emailMessage.EmailMessage.Dispose();
                        }

                        ProcessError(emailMessage, itemResult, ex);
                    }
                    catch (Exception ex)
                    {
                        // Any other exception is recorded the same way and swallowed, so
                        // processing continues with the next item.
                        ProcessError(emailMessage, itemResult, ex);
                    }
                }
            }
            finally
            {
                // Only the objects obtained here are released; the message itself is released by
                // ProcessMessages.
                ComObjectReleaseUtil.Release(ref folders);
                ComObjectReleaseUtil.Release(ref note);
            }
        }

        /// <summary>
        /// Returns the account's last diagnostic topic, or an empty string if reading it throws.
        /// </summary>
        private string GetLastError()
        {
            try
            {
                return _account.get_AccountProperty(AccountPropertiesConstants.LASTDIAGNOSTICTOPIC);
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Builds a FindMessages query for mail created between EmailFromDate and EmailToDate, both
        /// bounds inclusive. Only the date part is written, and invariant culture keeps the slash
        /// separators whatever the current culture's date separator is.
        /// </summary>
        internal static string GetFindMessagesFilter(Configuration configuration)
        {
            string filterString = @"(MAIL AND CREATE_DATE >= " +
                configuration.EmailFromDate.ToString("yyyy/MM/dd",
                System.Globalization.CultureInfo.InvariantCulture) +
                ") AND " +
                "(MAIL AND CREATE_DATE <= " +
                configuration.EmailToDate.ToString("yyyy/MM/dd",
                System.Globalization.CultureInfo.InvariantCulture) +
                @")";
            return filterString;
        }

        /// <summary>
        /// Same shape as the mail filter, but for appointments whose start date lies between
        /// AppointmentsFromDate and AppointmentsToDate inclusive.
        /// </summary>
        internal static string GetFindAppointmentsFilter(Configuration configuration)
        {
            string filterString = @"(APPOINTMENT AND START_DATE >= " +
                configuration.AppointmentsFromDate.ToString("yyyy/MM/dd",
                System.Globalization.CultureInfo.InvariantCulture) +
                ") AND (APPOINTMENT AND START_DATE <= " +
                configuration.AppointmentsToDate.ToString("yyyy/MM/dd",
                System.Globalization.CultureInfo.InvariantCulture) +
                ")";
            return filterString;
        }
    }
}
