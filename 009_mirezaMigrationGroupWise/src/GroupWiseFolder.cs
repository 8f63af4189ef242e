/*
 * Exports the items of one GroupWise folder for one user. It derives a slash-separated folder
 * path, enumerates the folder's messages through the GroupWare COM interop, filters them by type,
 * date range and duplicates, and hands each remaining item to GroupWiseItemExporter while
 * recording results and statistics. Callers construct a GroupWiseFolder with flags describing the
 * folder, then call ProcessMail, ProcessCalendar or ProcessChecklist. All three lead into
 * ProcessMessages, which picks a QuickMessages enumeration or a filtered FindMessages query and
 * calls ProcessMessage per item. A HybridSet of exported IDs is passed by ref, so callers that
 * reuse one set across folders export each item key once; COM objects fetched here are released in
 * finally blocks, and Controller.Stop is polled between items to abort with an exception.
 */
using mireza.Common;
using mireza.Migration.Core;
using Interop.GroupwareTypeLibrary;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NLog;

namespace mireza.Migration.GroupWise
{
    /// <summary>
    /// One instance wraps one folder of one user's account; the flags given to the constructor fix
    /// how its items are filtered and exported for the instance's lifetime.
    /// </summary>
    internal class GroupWiseFolder
    {
        #region fields
        private static readonly Logger _logger = LogManager.GetLogger("GroupWiseFolder");

        /// <summary>
        /// Used only by GetLastError, to read the account's last-error text when an item fails.
        /// </summary>
        private readonly Account8 _account;
        private readonly Folder6 _folder;
        /// <summary>
        /// Folder path given by the caller or, for calendars, the folder's own GroupWise name; it
        /// may be null, which the processing log shows as Mailbox, and it is passed to each item
        /// exporter.
        /// </summary>
        private string _fullName;
        private readonly string _userId;
        private readonly bool _isSentFolder;
        private readonly bool _isChecklist;
        private readonly bool _isArchive;
        /// <summary>
        /// These two flags are passed unchanged to each GroupWiseItemExporter created for this
        /// folder.
        /// </summary>
        private readonly bool _insideMailbox;
        private readonly bool _insideCabinet;
        private readonly UserConfiguration _userConfiguration;
        /// <summary>
        /// May be null; when set it is told about each successfully saved mail item.
        /// </summary>
        private readonly IImportMonitor _monitor;
        private readonly Configuration _configuration;

        #endregion

        public GroupWiseFolder(Configuration configuration, Account8 account, Folder6 folder, UserConfiguration userConfiguration,
            bool isSentFolder, bool isCalendarFolder, bool isChecklist, bool isArchive, bool insideMailbox, bool insideCabinet,
            bool rootFolder, string folderName, IImportMonitor monitor)
        {
            _configuration = configuration;
            _account = account;
            _userConfiguration = userConfiguration;

            _folder = folder;

            _isSentFolder = isSentFolder;
            _insideMailbox = insideMailbox;
            _insideCabinet = insideCabinet;
            _isChecklist = isChecklist;
            // The import name is appended to every message ID and keys the error, history and
            // result records for this user.
            _userId = _userConfiguration.ImportName;
            // For calendar folders the caller's folderName is ignored and the GroupWise folder
            // name is used instead.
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
        /// True only when the Shared property equals the incoming shared-folder constant; any other
        /// sharing state returns false.
        /// </summary>
        public static bool IsSharedIncomingFolder(Folder6 folder)
        {
            if (((DIGWFolder6)folder).Shared == Interop.GroupwareTypeLibrary.SharedFolderConstants.gwSharedFolderTypeIncoming)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Mailbox, user-defined folders, cabinet and trash count as mail folders; calendars,
        /// address books, notebooks, queries and any other type do not.
        /// </summary>
        internal static bool IsMailFolder(FolderTypeConstants folderType)
        {
            return folderType == FolderTypeConstants.gwFolderTypePredefinedMailbox ||
                folderType == FolderTypeConstants.gwFolderTypeUserDefinedFolder ||
                folderType == FolderTypeConstants.gwFolderTypePredefinedCabinet ||
                folderType == FolderTypeConstants.gwFolderTypePredefinedTrash;
        }

        private bool IsMailFolder()
        {
            return IsMailFolder(((DIGWFolder6)_folder).ObjType);
        }

        private bool IsContactsFolder()
        {
            if (((DIGWFolder6)_folder).ObjType == FolderTypeConstants.gwFolderTypePredefinedAddressBook)
                return true;

            return false;
        }

        private bool IsChecklistFolder()
        {
            if (((DIGWFolder6)_folder).ObjType == FolderTypeConstants.gwFolderTypePredefinedNotebook)
                return true;

            return false;
        }

        private void SetCalendarName(Folder6 folder)
        {
            _fullName = ((DIGWFolder6)folder).Name;
        }

        /// <summary>
        /// Builds the export path of a folder by collecting its own name and qualifying ancestor
        /// names, then joining them top-down with slashes. The ref flags are outputs: isRootFolder
        /// is set true only when reading ParentFolder throws and is otherwise left as passed;
        /// insideMailbox is set in the mailbox and default branches, insideCabinet only in the
        /// default branch, and the trash case leaves both as passed.
        /// </summary>
        public static string GetFullName(Configuration configuration, Folder6 folder, string mailboxFolderName, ref bool insideMailbox, ref bool isRootFolder, ref bool insideCabinet)
        {
            var folderNames = new List<string>();

            folderNames.Add(((DIGWFolder6)folder).Name);
            // The parent is fetched only to probe for a root folder and is released at once; the
            // ancestor walk below fetches parents again.
            Folder parent = null;
            try
            {
                parent = ((DIGWFolder6)folder).ParentFolder;
            }
            catch (Exception)
            {
                isRootFolder = true;
            }
            finally
            {
                ComObjectReleaseUtil.Release(ref parent);
            }

            string name;

            // The mailbox itself and the trash both map to an empty path.
            if (((DIGWFolder6)folder).ObjType == FolderTypeConstants.gwFolderTypePredefinedMailbox)
            {
                insideMailbox = true;
                name = string.Empty;
            }
            else
                if (((DIGWFolder6)folder).ObjType == FolderTypeConstants.gwFolderTypePredefinedTrash)
            {
                name = string.Empty;
            }
            else
            {
                bool insideMailBoxLocal = false;
                bool insideCabinetLocal = false;

                // The callback runs once per ancestor from nearest to topmost, so folderNames ends
                // up ordered from the folder itself up to the highest kept ancestor. User-defined
                // folders and the mailbox contribute their names, cabinets only when
                // GroupWiseMaintainCabinetNameInFolderHierarchy is on; other ancestor types add
                // nothing.
                GroupWiseFolderUtil.CollectParentFolderNames(folder,
                    parentFolder =>
                    {
                        if ((((DIGWFolder6)parentFolder).ObjType == FolderTypeConstants.gwFolderTypeUserDefinedFolder ||
                             ((DIGWFolder6)parentFolder).ObjType == FolderTypeConstants.gwFolderTypePredefinedMailbox) 
                             || (configuration.GroupWiseMaintainCabinetNameInFolderHierarchy && ((DIGWFolder6)parentFolder).ObjType == FolderTypeConstants.gwFolderTypePredefinedCabinet))
                        {
                            folderNames.Add(((DIGWFolder6)parentFolder).Name);
                        }
                        if (((DIGWFolder6)parentFolder).ObjType == FolderTypeConstants.gwFolderTypePredefinedMailbox)
                        {
                            insideMailBoxLocal = true;
                        }
                        if (configuration.GroupWiseMaintainCabinetNameInFolderHierarchy && ((DIGWFolder6)parentFolder).ObjType == FolderTypeConstants.gwFolderTypePredefinedCabinet)
                        {
                            insideCabinetLocal = true;
                        }
                    }
                );

                // set outside once
                insideMailbox = insideMailBoxLocal;
                insideCabinet = insideCabinetLocal;

                // Starting from null lets the first concatenation yield just the first segment; if
                // every segment is skipped the method returns null, e.g. a folder with no kept
                // ancestors whose own name equals mailboxFolderName.
                name = null;

                string replacement = "/";

                // Walking from the end gives top-down order. Example: a user folder Projects
                // inside Work inside the mailbox named Mailbox gives folderNames [Projects, Work,
                // Mailbox]; with mailboxFolderName Mailbox, i=2 is skipped, i=1 appends Work/, i=0
                // appends Projects with no separator, giving Work/Projects.
                for (int i = folderNames.Count - 1; i >= 0; i--)
                {
                    bool addFolderName = true;
                    // Only the topmost collected name is compared with mailboxFolderName, so the
                    // mailbox name is dropped from the start of the path but kept if it appears
                    // lower down.
                    if (i == folderNames.Count - 1)
                    {
                        if (folderNames[i].Equals(mailboxFolderName))
                        {
                            addFolderName = false;
                        }
                    }

                    if (i == 0)
                    {
                        // this is the base folder
                        replacement = string.Empty;
                    }

                    if (addFolderName)
                    {
                        // Each segment is trimmed of surrounding whitespace and followed by the
                        // separator, which is empty only for the folder itself, so the path has no
                        // trailing slash.
                        name = name + folderNames[i].Trim() + replacement;
                    }
                }

                _logger.Trace(((DIGWFolder6)folder).Name + " mapped to " + name);
            }

            return name;
        }

        #region Process Items

        /// <summary>
        /// Calendar and checklist processing pass processingMailbox false, so items are filtered by
        /// the appointment date settings rather than the email ones.
        /// </summary>
        public void ProcessCalendar(UserStatistics statistics, CalendarType calendarType, ref HybridSet<string> exportedIds)
        {
            ProcessMessages(statistics, false, calendarType, ref exportedIds);
        }

        public void ProcessChecklist(UserStatistics statistics, ref HybridSet<string> exportedIds)
        {
            ProcessMessages(statistics, false, CalendarType.None, ref exportedIds);
        }

        public void ProcessMail(UserStatistics statistics, ref HybridSet<string> exportedIds)
        {
            // check if mail folder            
            if (!IsMailFolder())
            {
                _logger.Debug("ProcessMail called on non-message folder, not processing");
                return;
            }

            // don't process shared incoming folders, since those messages will exist in peoples mailboxes anyway
            if (IsSharedIncomingFolder(_folder) && !_configuration.MigrateSharedFolders)
            {
                _logger.Debug("ProcessMail called on incoming shared folder, and shared folders will not be migrated");
                return;
            }

            // Only this entry point sets processingMailbox true, which selects the email dates and
            // the mail filter checks in ProcessMessage.
            ProcessMessages(statistics, true, CalendarType.None, ref exportedIds);
        }

        /// <summary>
        /// Enumerates the folder's items with one of two COM APIs and passes each to
        /// ProcessMessage. Query folders and address books are not enumerated. Checklists always
        /// use QuickMessages; other folders use QuickMessages or FindMessages according to
        /// AlternateMessageExport, and any other setting processes nothing.
        /// </summary>
        private void ProcessMessages(UserStatistics statistics, bool processingMailbox, CalendarType calendarType,
            ref HybridSet<string> exportedIds)
        {
            if (((DIGWFolder6)_folder).ObjType == FolderTypeConstants.gwFolderTypeQuery || ((DIGWFolder6)_folder).ObjType == FolderTypeConstants.gwFolderTypePredefinedAddressBook)
            {
                _logger.Debug("Unable to refresh folder due to object type");
                return;
            }

            _logger.Debug("Processing message folder: {0}", _fullName == null ? "Mailbox" : _fullName);

            // quick messages are much faster, so we want to use these for certain folders.                        
            if (_isChecklist || _configuration.AlternateMessageExport == MessageExportMethod.QuickMessages)
            {
                // these always will have a non-filtered collection
                _logger.Debug("Using recommended message export. Pre-folder refresh");

                QuickMessages quickMessages = null;

                try
                {
                    // GetQuickMessagesCollection takes only a start date: EmailFromDate for mail,
                    // AppointmentsFromDate otherwise, checklists included.
                    quickMessages = ((DIGWFolder6)_folder).GetQuickMessagesCollection(processingMailbox ? _configuration.EmailFromDate : _configuration.AppointmentsFromDate, QuickMessagesCreationConstants.gwQuickMessagesDefaultProperties);

                    _logger.Debug($"Processing {((DIGWQuickMessages)quickMessages).Count} messages from folder");

                    // for some reason the index starts from 1
                    for (int i = 1; i < ((DIGWQuickMessages)quickMessages).Count + 1; i++)
                    {
                        // Stop is checked before each item; the exception leaves the loop and the
                        // finally blocks release the collection, so a stop aborts the whole folder
                        // rather than one item.
                        if (Controller.Stop)
                        {
                            throw new GroupWiseExporterException("Export stopped");
                        }

                        QuickMessage2 innerQuickMessage = null;
                        Message2 groupwiseMessage = null;

                        try
                        {
                            innerQuickMessage = (QuickMessage2)((DIGWQuickMessages)quickMessages).Item(i);
                            groupwiseMessage = (Message2)((DIGWQuickMessage2)innerQuickMessage).Message;
                        }
                        catch (Exception ex)
                        {
                            // A failed fetch is logged and saved as an error for the user, any
                            // partly obtained references are released, and the loop moves to the
                            // next index instead of abandoning the folder.
                            _logger.Warn($"Unable to get message at position {i}, message is: {ex.Message}");
                            ItemResult.SaveMessageError(_configuration, statistics, _userId, $"Unable to get message at position {i}. Is the POA connection still active?", ex);
                            ComObjectReleaseUtil.Release(ref innerQuickMessage);
                            ComObjectReleaseUtil.Release(ref groupwiseMessage);
                            continue;
                        }

                        try
                        {
                            ProcessMessage(statistics, processingMailbox, _insideMailbox, calendarType, exportedIds, groupwiseMessage);
                        }
                        finally
                        {
                            ComObjectReleaseUtil.Release(ref innerQuickMessage);
                            ComObjectReleaseUtil.Release(ref groupwiseMessage);

                            // With AutoRestartCrashedUsers on, the InternalProcessingItem record
                            // for this user is deleted after every item, whether it was exported,
                            // skipped or threw.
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
            else if (_configuration.AlternateMessageExport == MessageExportMethod.FindMessages)
            {
                // FindMessages takes a query string carrying both the from and to dates, built for
                // either mail or appointments.
                string filter = processingMailbox ? GetFindMessagesFilter(_configuration) : GetFindAppointmentsFilter(_configuration);

                _logger.Debug("Using filtered message export. Getting messages with filter: " + filter);

                MessageList oMessageList = null;

                try
                {
                    // get messages from folder with filter
                    oMessageList = ((DIGWFolder6)_folder).FindMessages(filter);

                    _logger.Debug($"Processing {((DIGWMessageList)oMessageList).Count} messages from folder");

                    // This list is also 1-based; count only fixes the start index, so i runs from
                    // 1 to Count inclusive.
                    int count = 1;
                    for (int i = count; i < count + ((DIGWMessageList)oMessageList).Count; i++)
                    {
                        if (Controller.Stop)
                        {
                            throw new GroupWiseExporterException("Export stopped");
                        }

                        Message2 groupwiseMessage = null;

                        try
                        {
                            groupwiseMessage = (Message2)((DIGWMessageList)oMessageList).Item(i);
                        }
                        catch (Exception ex)
                        {
                            _logger.Warn($"Unable to get message at position {i}, message is: {ex.Message}");
                            ItemResult.SaveMessageError(_configuration, statistics, _userId, $"Unable to get message at position {i}. Is the POA connection still active?", ex);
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
                    ComObjectReleaseUtil.Release(ref oMessageList);
                }
            }
        }

        /// <summary>
        /// Filters one item and, if it passes, exports it through GroupWiseItemExporter and records
        /// an ItemResult and statistics. The order of checks is ID, memory, per-type date and
        /// folder rules, the shared exportedIds set, then previous fatal failures and migration
        /// history, and only then the export itself.
        /// </summary>
        private void ProcessMessage(UserStatistics statistics, bool processingMailbox, bool insideMailbox,
            CalendarType calendarType, HybridSet<string> exportedIds, Message2 groupwiseMessage)
        {
            var messageId = GroupWiseItemExporter.GetMessageID(groupwiseMessage);

            _logger.Debug("Starting to process message with ID: {0}, Creation Date: {1}, Delivered Date: {2}, Sender: {3}, Subject: {4}, Message Class: {5} ",
                messageId,
                GroupWiseItemExporter.GetMessageCreationDate(groupwiseMessage),
                GroupWiseItemExporter.GetMessageDeliveredDate(groupwiseMessage),
                GroupWiseItemExporter.GetMessageSender(groupwiseMessage),
                GroupWiseItemExporter.GetMessageSubject(groupwiseMessage),
                GroupWiseItemExporter.GetMessageClassName(groupwiseMessage));

            // no ids
            if (messageId.Equals("Unknown"))
            {
                _logger.Warn("Unable to obtain message ID, cannot process item ");
                return;
            }

            // Uses the raw GroupWise MessageID, before the user suffix is added.
            MemoryUtils.CheckMemoryAvailableToPerformOperation(_configuration, _logger, groupwiseMessage.MessageID);

            Appointment6 appointment = null;
            Folders parentFolders = null;
            Note7 messageNote = null;

            try
            {
                // Suffixing the user ID makes the key per user: item ABC for user u1 becomes
                // ABC_u1, so the same shared item exported for two users gives two distinct keys
                // in exportedIds, history and results.
                messageId = messageId + "_" + _userId;

                // check it within date range
                if (processingMailbox)
                {
                    // Mail items must pass both the date range check on CreationDate and
                    // GroupwiseHelper's per-message rules; either refusal returns without this
                    // method saving a result.
                    if (!MailFilter.CheckMailDateIsInRange(_configuration, messageId, groupwiseMessage.Subject?.PlainText, groupwiseMessage.CreationDate))
                    {
                        return;
                    }

                    if (!GroupwiseHelper.CanProcessMailMessage(_configuration, _folder, groupwiseMessage, _logger))
                    {
                        return;
                    }
                }
                else if (!_isChecklist)
                {
                    // Process Appointments and Notes. Tasks are processed whether they are or not

                    if (groupwiseMessage is Appointment6 apointment)
                    {
                        // check it within date range
                        if (!AppointmentFilter.CheckAppointmentDateIsInRange(_configuration, messageId, string.Empty, string.Empty, apointment.StartDate))
                        {
                            return;
                        }

                        // Held in parentFolders so the finally block can release it.
                        parentFolders = groupwiseMessage.EnclosingFolders;
                        // An appointment that also sits in another calendar or shared appointment
                        // folder whose id sorts first is skipped here, so that it is exported only
                        // from that other folder.
                        foreach (Folder parentFolder in parentFolders)
                        {
                            // CompareOrdinal compares character codes, so which folder keeps the
                            // appointment does not depend on the current culture; enclosing
                            // folders of other types never cause a skip.
                            if (string.CompareOrdinal(parentFolder.FolderID, _folder.FolderID) < 0 &&
                                (parentFolder.ObjType == FolderTypeConstants.gwFolderTypePredefinedCalendar ||
                                 parentFolder.ObjType == FolderTypeConstants.gwFolderTypeSharedApptFolder))
                            {
                                _logger.Debug("Item is contained in other folder than processing folder ({0}/{1}): {2} ", parentFolder.FolderID, _folder.FolderID, messageId);
                                return;
                            }
                        }
                    }
                    else if (groupwiseMessage is Note7 note && _configuration.GroupWiseMessageNotes)
                    {
                        // Notes are exported only when GroupWiseMessageNotes is on and StartDate
                        // lies within the inclusive appointment date range; with the setting off a
                        // note falls through to the Task5 test and is skipped as an unwanted type.
                        messageNote = (Note7)groupwiseMessage;
                        if (messageNote.StartDate < _configuration.AppointmentsFromDate || messageNote.StartDate > _configuration.AppointmentsToDate)
                        {
                            _logger.Debug("Note outside date range, skipping: " + messageId);
                            return;
                        }
                    }
                    else if (!(groupwiseMessage is Task5))
                    {
                        // not a type we want to process
                        _logger.Debug("Message will not be migrated due to settings, skipping: " + messageId);
                        // Tasks pass this block without any date check; anything that is not an
                        // appointment, enabled note or task stops here.
                        return;
                    }
                }

                // Tasks, including every item of a checklist folder, get a _Task suffix, e.g.
                // ABC_u1_Task, so their key differs from the same item handled as mail or
                // appointment.
                if (_isChecklist || groupwiseMessage is Task5)
                {
                    messageId = messageId + "_Task";
                }

                // Add returns false for a key already present, i.e. an item met earlier in this
                // folder or in another folder sharing the set. The key is recorded before the
                // history and export steps, so an item that later fails is not retried with the
                // same set.
                if (!exportedIds.Add(messageId))
                {
                    _logger.Debug("Message already processed, skipping: " + messageId);
                    return;
                }

                // The exporter decides the MessageType used by all later branches and is disposed
                // at the end of the using block on every path, including the early returns below.
                using (var itemExporter = new GroupWiseItemExporter(_configuration, groupwiseMessage, messageId, _fullName, _userConfiguration, _folder.ObjType, _isArchive, _insideMailbox, _insideCabinet))
                {
                    // The stored value for a previously failed ID is passed along as the result
                    // text instead of exporting the item again.
                    if (_configuration.AutoRestartCrashedUsers && UserExporterBase.SkipsIds.ContainsKey(messageId))
                    {
                        _logger.Debug("Item with id '" + messageId + "' already previously fatally failed, skipping");
                        ItemResult.SaveAlreadyMigratedResult(_configuration, statistics, messageId, _userId, itemExporter.MessageType, true, false, UserExporterBase.SkipsIds[messageId]);
                        return;
                    }

                    // add support for already migrated result
                    if (MigrationHistoryManager.HadHistoryResult(_configuration, _userId, messageId))
                    {
                        _logger.Debug("Item with id '" + messageId + "' has already been migrated, skipping");
                        ItemResult.SaveAlreadyMigratedResult(_configuration, statistics, messageId, _userId, itemExporter.MessageType, true, true, "Already Migrated");
                        return;
                    }

                    // already handled
                    if (processingMailbox && itemExporter.MessageType == MessageType.Appointment)
                    {
                        // Returns without saving any result, so appointments met during a mail
                        // pass are left out of this export.
                        return;
                    }

                    // The result object is created before the export so both the success path and
                    // HandleExceptionForProcessMessage can fill it; Details shows an empty subject
                    // when the subject is null.
                    var itemResult = ItemExporterBase.GetItemResultExport(_configuration, messageId, _userId, itemExporter.MessageType);
                    itemResult.Details = $"Date: {groupwiseMessage.CreationDate}, Subject: {groupwiseMessage.Subject?.PlainText}";

                    try
                    {
                        // success stays true when the item was already processed, so such items
                        // are saved with code 201 and counted as successes; a false return from a
                        // Process or Save step leaves success false, saving no result and
                        // incrementing no counter here.
                        bool success = true;

                        // Each branch also requires the matching ProcessTasks, ProcessMail or
                        // ProcessCalendar user setting; with it off nothing is saved or counted
                        // for the item.
                        if (itemExporter.MessageType == MessageType.Task && _userConfiguration.ProcessTasks)
                        {
                            if (!itemExporter.ItemHasBeenProcessed(_userId))
                            {
                                if (itemExporter.ProcessTaskMessage())
                                {
                                    if (!itemExporter.Save(statistics, true))
                                    {
                                        success = false;
                                    }
                                }
                                else
                                {
                                    success = false;
                                }
                            }
                            else
                            {
                                itemResult.Code = 201;
                                itemResult.Reason = "Task already exists";
                            }

                            if (success)
                            {
                                itemResult.Save(true);
                                statistics.TaskExportSuccess++;
                            }
                        }
                        else if (itemExporter.MessageType == MessageType.Mail && _userConfiguration.ProcessMail)
                        {
                            if (!itemExporter.ItemHasBeenProcessed(_userId))
                            {
                                if (itemExporter.ProcessMailMessage(statistics))
                                {
                                    if (!itemExporter.Save(statistics, true))
                                    {
                                        success = false;
                                    }
                                }
                                else
                                {
                                    success = false;
                                }
                            }
                            else
                            {
                                itemResult.Code = 201;
                                itemResult.Reason = "Email already exists";
                            }

                            if (success)
                            {
                                itemResult.Save(true);
                                statistics.EmailExportSuccess++;

                                if (_monitor != null)
                                {
                                    // OriginalSize is reported only for mail and only when a
                                    // monitor was supplied.
                                    _monitor.CheckImport(messageId, itemExporter.OriginalSize, statistics, MessageType.Mail);
                                }
                            }
                        }
                        else if (itemExporter.MessageType == MessageType.Appointment && !_isSentFolder && _userConfiguration.ProcessCalendar)
                        {
                            // Reached only outside sent folders with ProcessCalendar on;
                            // calendarType is handed through to ProcessAppointmentMessage.
                            if (!itemExporter.ItemHasBeenProcessed(_userId))
                            {
                                if (itemExporter.ProcessAppointmentMessage(calendarType))
                                {
                                    // The result of Save decides whether the appointment
                                    // counts as a success.
                                    if (!itemExporter.Save(statistics, true))
                                    {
                                        success = false;
                                    }
                                }
                                else
                                {
                                    success = false;
                                }
                            }
                            else
                            {
                                itemResult.Code = 201;
                                itemResult.Reason = "Appointment already exists";
                            }

                            if (success)
                            {
                                itemResult.Save(true);
                                statistics.AppointmentExportSuccess++;
                            }
                        }
                    }
                    catch (OutOfMemoryException outOfMemoryEx)
                    {
                        // "Object reference not set to an instance of an object". -- Chilkat has encountered an out of memory condition.
                        _logger.Error(outOfMemoryEx, "ProcessMessage error");
                        // The exporter's EmailMessage is disposed before the shared error handling
                        // runs.
                        if (itemExporter != null && itemExporter.EmailMessage != null)
                        {
                            itemExporter.EmailMessage.Dispose();
                        }

                        HandleExceptionForProcessMessage(itemExporter, itemResult, outOfMemoryEx, ref statistics, messageId);
                        return;
                    }
                    catch (Exception anotherEx)
                    {
                        // Any other exception is recorded the same way; both handlers return, so
                        // one failing item does not stop the folder's loop.
                        HandleExceptionForProcessMessage(itemExporter, itemResult, anotherEx, ref statistics, messageId);
                        return;
                    }
                }
            }
            finally
            {
                // Runs on every exit, including the early filter returns, to release the COM
                // references taken while filtering.
                ComObjectReleaseUtil.Release(ref appointment);
                ComObjectReleaseUtil.Release(ref parentFolders);
                ComObjectReleaseUtil.Release(ref messageNote);
            }
        }

        #endregion

        /// <summary>
        /// Any exception while reading the property yields an empty string, so building an error
        /// message does not throw from here.
        /// </summary>
        private string GetLastError()
        {
            try
            {
                return _account.get_AccountProperty(AccountPropertiesConstants.gwAccountProperty_LastError);
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Builds a FindMessages query with inclusive CREATE_DATE bounds from EmailFromDate to
        /// EmailToDate. Dates use yyyy/MM/dd with the invariant culture, so the separator is a
        /// slash whatever the thread culture, and the time of day is dropped.
        /// </summary>
        internal static string GetFindMessagesFilter(Configuration configuration)
        {
            return "(MAIL AND CREATE_DATE >= " + configuration.EmailFromDate.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + ") AND (MAIL AND CREATE_DATE <= " + configuration.EmailToDate.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + ")";
        }

        /// <summary>
        /// Same shape as the mail filter but on the START_DATE of appointments, bounded by
        /// AppointmentsFromDate and AppointmentsToDate.
        /// </summary>
        internal static string GetFindAppointmentsFilter(Configuration configuration)
        {
            return "(APPOINTMENT AND START_DATE >= " + configuration.AppointmentsFromDate.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + ") AND (APPOINTMENT AND START_DATE <= " + configuration.AppointmentsToDate.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + ")";
        }

        /// <summary>
        /// Counts one failure for the item's type, builds the error text, saves it with code 500
        /// and pauses before control returns to the item loop. Types other than mail, appointment
        /// and task update no counter.
        /// </summary>
        private void HandleExceptionForProcessMessage(GroupWiseItemExporter itemExporter, ItemResultExport itemResult, Exception ex, ref UserStatistics statistics, string messageId)
        {
            if (itemExporter.MessageType == MessageType.Mail)
            {
                statistics.EmailExportFailure++;
            }
            else if (itemExporter.MessageType == MessageType.Appointment)
            {
                statistics.AppointmentExportFailure++;
            }
            else if (itemExporter.MessageType == MessageType.Task)
            {
                statistics.TaskExportFailure++;
            }

            string message = ex.Message;

            // For exceptions other than NullReferenceException the account's last error is
            // appended, e.g. message X with last error Y becomes X Code: Y; an empty last error
            // leaves the message unchanged.
            if (!(ex is NullReferenceException))
            {
                string lastError = GetLastError();

                if (!string.IsNullOrEmpty(lastError))
                {
                    message = message + " Code: " + lastError;
                }
            }

            ItemExporterBase.SaveItemError(itemResult, _userId, messageId, itemExporter.MessageType, 500, message, ex);

            // The one-second pause runs once per failed item, so many failures in one folder add
            // up to that many seconds.
            System.Threading.Thread.Sleep(1000);
        }
    }
}
