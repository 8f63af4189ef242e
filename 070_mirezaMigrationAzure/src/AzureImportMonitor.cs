/*
 * Imports one user's exported items from Azure storage by feeding them to per-type cloud storage
 * importers. PreProcess, under SyncRoot, sets up the user and creates one importer per enabled
 * item type, each over its own AzureCloudStorageService for that object type. Mail and document
 * ids arrive one by one through CheckImport, are buffered in the base class's lists and are handed
 * in batches to a single background thread. ProcessStoredIds waits for that thread and imports
 * what is left synchronously. Calendars, contacts, tasks and notes are imported in one pass each
 * by their Process methods.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using mireza.Migration.Core;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Core.Storage;
using NLog;
using Thread = System.Threading.Thread;

namespace mireza.Migration.Azure
{
    public class AzureImportMonitor : MonitorBase, IImportMonitor
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Each importer field stays null unless PreProcess enabled its item type, and every use
        /// below checks for null first.
        /// </summary>
        private CloudStorageDocumentImporter _cloudStorageDocumentImporter;
        private CloudStorageMailImporter _cloudStorageMailImporter;
        private CloudStorageCalendarImporter _cloudStorageCalendarImporter;
        private CloudStorageAppointmentImporter _cloudStorageAppointmentImporter;
        private CloudStorageAddressBookImporter _cloudStorageAddressBookImporter;
        private CloudStorageGroupImporter _cloudStorageGroupImporter;
        private CloudStorageGroupMemberImporter _cloudStorageGroupMemberImporter;
        private CloudStorageContactImporter _cloudStorageContactImporter;
        private CloudStorageTaskImporter _cloudStorageTaskImporter;
        private CloudStorageNotesImporter _cloudStorageNotesImporter;
        private bool _disposed;

        /// <summary>
        /// Only stores the configuration. User must be set through IImportMonitor.User before
        /// PreProcess, which reads its flags and builds the importers.
        /// </summary>
        public AzureImportMonitor(Configuration configuration)
        {
            _configuration = configuration;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                _disposed = true;
            }
        }

        /// <summary>
        /// Runs the user importer first, then builds the item importers for the flags set on User.
        /// Only the mail importer is initialised here; the others call Init when their Process
        /// method or batch runs.
        /// </summary>
        public void PreProcess(IUserStatistics statistics, bool forceInitialise = true, bool forceInitialiseDocumentImporter = false)
        {
            lock (SyncRoot)
            {
                // The user-level service gets no UserConfiguration, unlike the per-type services
                // below, which are each bound to User.
                var cloudStorageService = new AzureCloudStorageService(_configuration, false, null, StorageObjectType.Users);

                var cloudStorageUserImporter = new CloudStorageUserImporter(_configuration, User, cloudStorageService);

                // Initialise

                cloudStorageUserImporter.Init();

                // Get the user
                
                cloudStorageUserImporter.ProcessUser();

                // A document importer is also built for mail alone when DocumentsMigrationType is
                // AsFile. For example, ProcessDocuments false, ProcessMail true and AsFile still
                // creates it.
                if (User.ProcessDocuments ||
                    (User.ProcessMail
                     && _configuration.DocumentsMigrationType == DocumentMigrationType.AsFile))
                {
                    var storageService = new AzureCloudStorageService(_configuration, false, User, StorageObjectType.Documents);

                    _cloudStorageDocumentImporter = new CloudStorageDocumentImporter(_configuration, User, statistics, storageService);
                }

                // Google Chat items go through the mail importer, so it is created for either
                // flag.
                if (User.ProcessMail
                    || User.ProcessGoogleChat)
                {
                    var storageService = new AzureCloudStorageService(_configuration, false, User, StorageObjectType.Mail);

                    _cloudStorageMailImporter = new CloudStorageMailImporter(_configuration, User, statistics, storageService);

                    _cloudStorageMailImporter.Init();
                }

                // The calendar and appointment importers are created together, which
                // ProcessCalendar relies on when it passes the calendar list to the appointment
                // importer.
                if (User.ProcessCalendar)
                {
                    var calendarStorageService = new AzureCloudStorageService(
                        _configuration, false, User, StorageObjectType.Calendars);
                    _cloudStorageCalendarImporter = new CloudStorageCalendarImporter(
                        _configuration, User, statistics, calendarStorageService);

                    var appointmentStorageService = new AzureCloudStorageService(
                        _configuration, false, User, StorageObjectType.Appointments);
                    _cloudStorageAppointmentImporter = new CloudStorageAppointmentImporter(
                        _configuration, User, statistics, appointmentStorageService);
                }

                // All four contact-related importers share the ProcessContacts flag.
                // ProcessContacts runs them in this order: address book, contact, group, member.
                if (User.ProcessContacts)
                {
                    var addressBookStorageService = new AzureCloudStorageService(
                        _configuration, false, User, StorageObjectType.AddressBooks);
                    _cloudStorageAddressBookImporter = new CloudStorageAddressBookImporter(
                        _configuration, User, statistics, addressBookStorageService);

                    var groupStorageService = new AzureCloudStorageService(
                        _configuration, false, User, StorageObjectType.Groups);
                    _cloudStorageGroupImporter = new CloudStorageGroupImporter(
                        _configuration, User, statistics, groupStorageService);

                    var groupMemberStorageService = new AzureCloudStorageService(
                        _configuration, false, User, StorageObjectType.GroupMembers);
                    _cloudStorageGroupMemberImporter = new CloudStorageGroupMemberImporter(
                        _configuration, User, statistics, groupMemberStorageService);

                    var storageService = new AzureCloudStorageService(
                        _configuration, false, User, StorageObjectType.Contacts);
                    _cloudStorageContactImporter = new CloudStorageContactImporter(
                        _configuration, User, statistics, storageService);
                }

                if (User.ProcessTasks)
                {
                    var storageService = new AzureCloudStorageService(
                        _configuration, false, User, StorageObjectType.Tasks);
                    _cloudStorageTaskImporter = new CloudStorageTaskImporter(
                        _configuration, User, statistics, storageService);
                }

                if (User.ProcessNotes)
                {
                    var storageService = new AzureCloudStorageService(
                        _configuration, false, User, StorageObjectType.Notes);
                    _cloudStorageNotesImporter = new CloudStorageNotesImporter(
                        _configuration, User, statistics, storageService);
                }
            }
        }

        /// <summary>
        /// Buffers one exported id. When the current batch is full, that batch is first handed to
        /// the import thread, so the new id always starts or joins the next batch. Ids of other
        /// message types are ignored.
        /// </summary>
        public void CheckImport(string id, long messageSize, IUserStatistics statistics, 
            MessageType messageType, Dictionary<string, object> keyValues = null)
        {
            lock (SyncRoot)
            {
                CheckException();
                
                switch (messageType)
                    {
                        case MessageType.Document:

                            Log.Trace("{0}", ExportedDocumentIds.Count, messageSize);

                            // With ProcessFolders off, documents go in batches of ten: when the
                            // tenth buffered id is followed by an eleventh, the ten are sent and
                            // the eleventh starts a new list. With ProcessFolders on, all document
                            // ids stay buffered until ProcessStoredIds.
                            if (!ProcessFolders
                                && ExportedDocumentIds.Count >= 10)
                            {
                                Log.Trace("Starting import of documents ({0})", ExportedDocumentIds.Count);

                                // A copy is passed because the shared list is cleared right after,
                                // while the thread may still be reading its ids.
                                StartImportThread(statistics, new List<string>(ExportedDocumentIds), messageType);

                                ExportedDocumentIds.Clear();
                            }

                            ExportedDocumentIds.Add(id);

                            break;

                        case MessageType.Mail:

                            Log.Trace("{0}", _mailBatchSize, messageSize);

                            // Because of the Count check, the first id of a batch is never flushed
                            // on its own. A single message larger than 1048576 bytes therefore
                            // still forms a batch, which is sent when the next message arrives or
                            // at ProcessStoredIds.
                            if (ExportedMailIds.Count > 0)
                            {
                                // A batch is sent when adding this message would pass 1048576
                                // bytes, when 100 ids are held, or when a nonzero
                                // EmailMaxBatchCount is reached. Example: with 900000 bytes
                                // buffered, a 200000 byte message gives 1100000, which is over the
                                // limit, so the held ids go and the new batch starts at 200000
                                // bytes.
                                if (_mailBatchSize + messageSize > 1048576L
                                    || ExportedMailIds.Count >= 100
                                    || (_configuration.EmailMaxBatchCount != 0 && ExportedMailIds.Count >= _configuration.EmailMaxBatchCount))
                                {
                                    Log.Trace("Starting import of mail messages ({0} - {1} bytes)", ExportedMailIds.Count, _mailBatchSize);

                                    StartImportThread(statistics, new List<string>(ExportedMailIds), messageType);

                                    ExportedMailIds.Clear();

                                    _mailBatchSize = 0;
                                }
                            }

                            ExportedMailIds.Add(id);

                            _mailBatchSize += messageSize;

                            break;
                    }

            }
        }
        
        /// <summary>
        /// Finishes the buffered ids of one type after export ends: it waits for any running import
        /// thread, then imports the remainder on the calling thread.
        /// </summary>
        public void ProcessStoredIds(IUserStatistics statistics, 
            MessageType messageType, Dictionary<string, object> keyValues = null)
        {
            lock (SyncRoot)
            {
                CheckException();

                // Joined first so the remainder never runs at the same time as the last background
                // batch.
                JoinImportThread(statistics);

                switch (messageType)
                {
                    case MessageType.Document:

                        // ProcessExportedDocuments clears ExportedDocumentIds itself once the
                        // importer has run.
                        ProcessExportedDocuments(ExportedDocumentIds);

                        break;

                    case MessageType.Mail:

                        // Without a mail importer, the buffered mail ids and batch size are left
                        // as they are.
                        if (_cloudStorageMailImporter != null)
                        {
                            Log.Trace("Process exported mail messages");
                            _cloudStorageMailImporter.Init();

                            // The importer reports errors through SetThreadException, and these
                            // are checked right after, before the buffer is cleared.
                            _cloudStorageMailImporter.ProcessMessages(new List<string>(ExportedMailIds), SetThreadException);

                            CheckException();

                            ExportedMailIds.Clear();
                            _mailBatchSize = 0;
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Sends one batch to a new background thread named AzureImport after waiting for the
        /// previous one, so batches started here are imported one after another.
        /// </summary>
        private void StartImportThread(IUserStatistics statistics, List<string> ids, MessageType messageType)
        {
            // Wait for previous batch

            JoinImportThread(statistics);

            CheckException();

            // Start the import thread

            ThreadStart importThreadStart = null;

            // Any type other than Mail is treated as documents; CheckImport only calls this for
            // Mail and Document.
            if (messageType == MessageType.Mail)
            {
                if (_cloudStorageMailImporter != null)
                {
                    importThreadStart = delegate
                    {
                        Log.Trace("Starting import thread");

                        _cloudStorageMailImporter.Init();

                        _cloudStorageMailImporter.ProcessMessages(ids, SetThreadException);
                    };
                }
            }
            else
            {
                if (_cloudStorageDocumentImporter != null)
                {
                    importThreadStart = () =>
                                        {
                                            Log.Trace("Starting import thread");

                                            _cloudStorageDocumentImporter.Init();

                                            // ids is copied again here, so the importer works on
                                            // its own list.
                                            _cloudStorageDocumentImporter.ProcessDocuments(new List<string>(ids), SetThreadException, SourceStreamGetter, ProcessFolders);
                                        };
                }
            }

            // Start the import thread

            if (importThreadStart != null)
            {
                // No thread is started when the matching importer was not created.
                _importThread = new Thread(importThreadStart) {Name = "AzureImport"};
                _importThread.Start();
            }
        }

        /// <summary>
        /// Reads the calendars first, then imports the appointments of each one. With no calendar
        /// importer the list stays empty and no appointments are processed.
        /// </summary>
        public void ProcessCalendar(IUserStatistics statistics)
        {
            List<InternalCalendar> calendars = new List<InternalCalendar>();

            if (_cloudStorageCalendarImporter != null)
            {
                Log.Trace("ProcessCalendar");
                _cloudStorageCalendarImporter.Init();
                calendars = _cloudStorageCalendarImporter.ProcessCalendar();

            }

            if (_cloudStorageAppointmentImporter != null)
            {
                Log.Trace("ProcessAppointments");
                _cloudStorageAppointmentImporter.Init();
                foreach (InternalCalendar cal in calendars)
                {
                    _cloudStorageAppointmentImporter.ProcessAppointments(cal);
                }
            }
        }

        /// <summary>
        /// All importers are initialised before the per-address-book loop. Group members run once
        /// at the end, over the groups gathered from every address book; with no address books that
        /// list is empty.
        /// </summary>
        public void ProcessContacts(IUserStatistics statistics, bool systemAddressBook)
        {
            Log.Trace("ProcessContacts");
            List<InternalAddressBook> addressBooks = new List<InternalAddressBook>();

            if (_cloudStorageAddressBookImporter != null)
            {
                _cloudStorageAddressBookImporter.Init();
                addressBooks = _cloudStorageAddressBookImporter.GetAddressBooks();
            }

            if (_cloudStorageContactImporter != null)
            {
                _cloudStorageContactImporter.Init();
            }

            if (_cloudStorageGroupImporter != null)
            {
               _cloudStorageGroupImporter.Init();
            }
            
            if (_cloudStorageGroupMemberImporter != null)
            {
                _cloudStorageGroupMemberImporter.Init();
            }

            List<InternalGroup> allGroups = new List<InternalGroup>();
            foreach (InternalAddressBook addressBook in addressBooks)
            {
                if (_cloudStorageAddressBookImporter != null)
                {
                    _cloudStorageAddressBookImporter.ProcessAddressBook(addressBook);
                }

                if (_cloudStorageContactImporter != null)
                {
                    _cloudStorageContactImporter.ProcessContacts(addressBook);
                }

                if (_cloudStorageGroupImporter != null)
                {
                    var groups = _cloudStorageGroupImporter.ProcessGroups(addressBook);
                    allGroups.AddRange(groups);
                }
            }

            if (_cloudStorageGroupMemberImporter != null)
            {
                _cloudStorageGroupMemberImporter.ProcessGroupMembers(allGroups);
            }
        }

        /// <summary>
        /// Like ProcessNotes below, this does nothing unless PreProcess enabled the type.
        /// </summary>
        public void ProcessTasks(IUserStatistics statistics)
        {
            if (_cloudStorageTaskImporter != null)
            {
                Log.Trace("ProcessTasks");
                _cloudStorageTaskImporter.Init();
                _cloudStorageTaskImporter.ProcessTasks();

            }
        }

        public void ProcessNotes(IUserStatistics statistics)
        {
            if (_cloudStorageNotesImporter != null)
            {
                Log.Trace("ProcessNotes");
                _cloudStorageNotesImporter.Init();
                _cloudStorageNotesImporter.ProcessNotes();

            }
        }

        /// <summary>
        /// Group mailboxes, SharePoint and the per-user items below are not imported for this
        /// target; each call only logs a warning.
        /// </summary>
        public void ProcessGroup(InternalSystemGroup group, IUserStatistics statistics)
        {
            Log.Warn("Azure does not support Group Mailbox import");
        }

        public void ProcessSites(IUserStatistics statistics)
        {
            Log.Warn("Azure does not support SharePoint import");
        }

        public void ProcessSharePointSite(IUserStatistics statistics)
        {
            Log.Warn("Azure does not support SharePoint import");
        }

        public void ProcessUserItems(IUserStatistics statistics)
        {
            Log.Warn("Azure does not support IDrive Data import");
        }

        /// <summary>
        /// Imports one document straight away on the calling thread, bypassing the batch buffer.
        /// </summary>
        public void ProcessDocument(string id, IUserStatistics statistics)
        {
            ProcessExportedDocuments(new List<string> { id });
        }

        /// <summary>
        /// Runs the document importer synchronously on ids and then clears the passed list, which
        /// for ProcessStoredIds is the shared buffer. When no document importer exists, nothing
        /// happens and the list is kept.
        /// </summary>
        private void ProcessExportedDocuments(List<string> ids)
        {
            if (_cloudStorageDocumentImporter != null)
            {
                Log.Trace("Process exported {0}", ids.Count > 1 ? "Documents" : "Document");
                _cloudStorageDocumentImporter.Init();

                _cloudStorageDocumentImporter.ProcessDocuments(new List<string>(ids), SetThreadException, SourceStreamGetter, ProcessFolders);

                CheckException();

                ids.Clear();
            }
        }

        /// <summary>
        /// PostProcess and PostExportComplete do nothing here.
        /// </summary>
        public void PostProcess(IUserStatistics statistics)
        {
        }

        public void PostExportComplete(IUserStatistics statistics)
        {
        }

        /// <summary>
        /// Only mail can be reported as already present; every other type, or mail without an
        /// importer, returns false.
        /// </summary>
        public bool HadDestinationItem(MessageType type, string id, DateTime? date, string sourceId = null)
        {
            if (type == MessageType.Mail)
            {
                return _cloudStorageMailImporter != null
                    && _cloudStorageMailImporter.DoesMessageAlreadyExist(id, date, StorageObjectType.Mail, sourceId);
            }

            return false;
        }

        /// <summary>
        /// Neither a stable user id nor API statistics are provided; both return null.
        /// </summary>
        public string GetUserStableId(UserConfiguration user)
        {
            return null;
        }

        public IDictionary<string, long> GetApiStats()
        {
            return null;
        }

        #region IImportMonitor Implementation

        /// <summary>
        /// These explicit interface members forward to the base class's User, SourceStreamGetter,
        /// GetRefreshedFileHash and ProcessFolders.
        /// </summary>
        UserConfiguration IImportMonitor.User
        {
            get { return User; }
            set { User = value; }
        }

        DisposableStreamGetter IImportMonitor.SourceStreamGetter
        {
            get { return SourceStreamGetter; }
            set { SourceStreamGetter = value; }
        }

        GetRefreshedSourceFileHash IImportMonitor.GetRefreshedFileHash
        {
            get { return GetRefreshedFileHash; }
            set { GetRefreshedFileHash = value; }
        }

        bool IImportMonitor.ProcessFolders
        {
            get { return ProcessFolders; }
            set { ProcessFolders = value; }
        }

        #endregion
    }
}
