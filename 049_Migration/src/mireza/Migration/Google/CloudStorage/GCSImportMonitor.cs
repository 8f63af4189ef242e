/*
 * Receives migrated items and writes them to Google Cloud Storage through one importer per item
 * type, each with its own GoogleCloudStorageService. PreProcess must run first: it imports the
 * user record and then creates importers only for the item types the user selected, so every later
 * method checks its importer for null. Document and mail ids arrive one at a time through
 * CheckImport and are gathered into batches, which are handed to one background thread at a time.
 * ProcessStoredIds imports whatever is left on the calling thread. Calendars, contacts, tasks and
 * notes are imported synchronously when their Process method is called.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using mireza.Migration.Core;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Core.Storage;
using NLog;
using MessageType = mireza.Migration.Core.MessageType;

namespace mireza.Migration.Google.CloudStorage
{

/// <summary>
/// Class for monitoring the import of items into Google Cloud Storage
/// </summary>
public class GCSImportMonitor : MonitorBase, IImportMonitor, IDisposable
{
  /// <summary>
  /// Each importer stays null until PreProcess creates it, and stays null for item types the user
  /// did not select.
  /// </summary>
  private CloudStorageUserImporter _userImporter;
  private CloudStorageDocumentImporter _documentsImporter;
  private CloudStorageMailImporter _mailImporter;
  private CloudStorageCalendarImporter _calendarImporter;
  private CloudStorageAppointmentImporter _appointmentImporter;
  private CloudStorageAddressBookImporter _addressBookImporter;
  private CloudStorageGroupImporter _groupImporter;
  private CloudStorageGroupMemberImporter _groupMemberImporter;
  private CloudStorageContactImporter _contactImporter;
  private CloudStorageTaskImporter _taskImporter;
  private CloudStorageNotesImporter _notesImporter;
  
  /// <summary>
  /// Static, so all monitor instances share one logger named after the class.
  /// </summary>
  private static readonly Logger _logger = LogManager.GetLogger(nameof(GCSImportMonitor));
  
  #region Constructor

  /// <summary>
  /// Class constructor
  /// </summary>
  /// <param name="configuration">Tool configuration</param>
  public GCSImportMonitor(Configuration configuration)
  {
    // The only state set at construction; PreProcess reads it to build every storage service and
    // importer.
    _configuration = configuration;
  }

  #endregion Constructor

  #region IDisposable Support
  
  /// <summary>
  /// Implementation of dispose
  /// </summary>
  public void Dispose()
  {
    // Releases nothing of its own, since Dispose(bool) only records that disposal happened.
    Dispose(true);
    GC.SuppressFinalize(this);
  }
  
  private bool disposedValue;

  /// <summary>
  /// disposedValue is set on the first call, so later calls do nothing.
  /// </summary>
  protected virtual void Dispose(bool disposing)
  {
    if (!disposedValue)
    {
      disposedValue = true;
    }
  }
  #endregion IDisposable Support

  #region IImportMonitor

  /// <summary>
  /// Additional pre-process called before the users are processed
  /// </summary>
  /// <param name="userStatistics">User statistics</param>
  /// <param name="forceInitialise">Standard importers are initialised</param>
  /// <param name="forceInitialiseDocumentImporter">Force initialisation of the document importer</param>
  public void PreProcess(IUserStatistics userStatistics, bool forceInitialise = true, bool forceInitialiseDocumentImporter = false)
  {
    // Uses the same SyncRoot lock as CheckImport and ProcessStoredIds, so importers are not
    // replaced while a batch is being queued or flushed.
    lock (SyncRoot)
    {
      // This service is built without a user or object type and serves only the user importer; the
      // exporter side builds its services with true instead of false.
      var googleCloudStorageService = new GoogleCloudStorageService(_configuration, false);
      _userImporter = new CloudStorageUserImporter(_configuration, User, googleCloudStorageService);
      // Init is called before ProcessUser, and the user record is processed before any item
      // importer is created.
      _userImporter.Init();
      _userImporter.ProcessUser();

      // The document importer is also created when mail is processed with DocumentsMigrationType
      // RawLabelingFiles, even if documents are not selected. It is not initialised here;
      // ImportDocument and the batch thread call Init before each run.
      if (User.ProcessDocuments || (User.ProcessMail && _configuration.DocumentsMigrationType == DocumentMigrationType.RawLabelingFiles))
      {
        var imsService = new GoogleCloudStorageService(_configuration, false, User, StorageObjectType.Documents);
        _documentsImporter = new CloudStorageDocumentImporter(_configuration, User, userStatistics, imsService);
      }

      if (User.ProcessMail || User.ProcessGoogleChat)
      {
        // One mail importer and one service, opened for both Mail and GoogleChat, handle both
        // kinds of message.
        var imsService = new GoogleCloudStorageService(_configuration, false, User, StorageObjectType.Mail, StorageObjectType.GoogleChat);
        _mailImporter = new CloudStorageMailImporter(this._configuration, User, userStatistics, imsService);
        _mailImporter.Init();
      }

      if (User.ProcessCalendar)
      {
        // Selecting calendars creates two importers: one for calendars and one for the
        // appointments inside them.
        var googleCloudStorage = new GoogleCloudStorageService(_configuration, false, User, StorageObjectType.Calendars);
        _calendarImporter = new CloudStorageCalendarImporter(this._configuration, User, userStatistics, googleCloudStorage);
          
        var imsService = new GoogleCloudStorageService(_configuration, false, User, StorageObjectType.Appointments);
        _appointmentImporter =
          new CloudStorageAppointmentImporter(this._configuration, User, userStatistics, imsService);
      }

      if (User.ProcessContacts)
      {
        // Selecting contacts creates four importers (address books, groups, group members,
        // contacts), each with its own service.
        var googleCloudStorage = new GoogleCloudStorageService(_configuration, false, User, StorageObjectType.AddressBooks);
        _addressBookImporter =
          new CloudStorageAddressBookImporter(this._configuration, User, userStatistics, googleCloudStorage);

        var imsService = new GoogleCloudStorageService(_configuration, false, User, StorageObjectType.Groups);
        _groupImporter = new CloudStorageGroupImporter(this._configuration, User, userStatistics, imsService);

        googleCloudStorage = new GoogleCloudStorageService(_configuration, false, User, StorageObjectType.GroupMembers);
        _groupMemberImporter =
          new CloudStorageGroupMemberImporter(this._configuration, User, userStatistics, googleCloudStorage);
        
        googleCloudStorage = new GoogleCloudStorageService(_configuration, false, User, StorageObjectType.Contacts);
        _contactImporter = new CloudStorageContactImporter(this._configuration, User, userStatistics, googleCloudStorage);
      }

      if (User.ProcessTasks)
      {
        var googleCloudStorage = new GoogleCloudStorageService(_configuration, false, User, StorageObjectType.Tasks);
        _taskImporter = new CloudStorageTaskImporter(this._configuration, User, userStatistics, googleCloudStorage);
      }
      
      if (User.ProcessNotes)
      {
        var googleCloudStorage = new GoogleCloudStorageService(_configuration, false, User, StorageObjectType.Notes);
        _notesImporter = new CloudStorageNotesImporter(this._configuration, User, userStatistics, googleCloudStorage);
      }
    }
  }

  /// <summary>
  /// Check if items should be imported - Will send list of ids when transfer ids is reached
  /// </summary>
  /// <param name="id">Id of item</param>
  /// <param name="messageSize">Size of mail</param>
  /// <param name="statistics">User statistics</param>
  /// <param name="messageType">Type ofMessage</param>
  /// <param name="keyValues">Additional key values</param>
  public void CheckImport(string id, long messageSize, IUserStatistics statistics, MessageType messageType, Dictionary<string, object> keyValues = null)
  {
    lock (SyncRoot)
    {
      this.CheckException();

      switch (messageType)
      {
        case MessageType.Document:

          _logger.Trace("ExportedDocumentIds.Count: {0} messageSize: {1:n0}", ExportedDocumentIds.Count, messageSize);
          // With ProcessFolders false, a batch is sent once 10 ids are waiting, before the current
          // id is added. For example, the 11th call sends ids 1 to 10 and leaves only id 11 in the
          // list. With ProcessFolders true, ids build up until ProcessStoredIds.
          if (!this.ProcessFolders && (ExportedDocumentIds.Count >= 10))
          {
            _logger.Trace("Document List size: {0}", ExportedDocumentIds.Count);
            // A copy is passed because the shared list is cleared straight after, while the thread
            // may still be reading its batch.
            this.InitDocumentExport(statistics, new List<string>(ExportedDocumentIds), messageType);
            ExportedDocumentIds.Clear();
          }

          ExportedDocumentIds.Add(id);
          break;

        case MessageType.Mail:

          _logger.Trace("mail bacht size: {0:n0} messageSize: {1:n0}", this._mailBatchSize, messageSize);
          // The limits are only checked when the list is not empty, so the first message always
          // joins the batch, even if it alone is over 1 MiB.
          if (ExportedMailIds.Count > 0)
          {
            // A batch is sent when adding this message would take it past 1,048,576 bytes, or when
            // it already holds 100 ids, or when it holds EmailMaxBatchCount ids and that setting
            // is not 0. For example, 900,000 bytes queued plus a 200,000-byte message gives
            // 1,100,000, so the queued batch is sent and the new batch starts at 200,000.
            if (this._mailBatchSize + messageSize > 1048576L ||
                ExportedMailIds.Count >= 100 ||
                (_configuration.EmailMaxBatchCount != 0 &&
                  ExportedMailIds.Count >= _configuration.EmailMaxBatchCount)
                )
            {
              _logger.Trace("Mail List size: {0} count: {1:n0}", ExportedMailIds.Count, this._mailBatchSize);
              this.InitDocumentExport(statistics, new List<string>(ExportedMailIds),
                messageType);
              ExportedMailIds.Clear();
              _mailBatchSize = 0;
            }
          }

          // The id and its size are added after any send, so _mailBatchSize always matches the ids
          // now in the list.
          ExportedMailIds.Add(id);
          _mailBatchSize += messageSize;
          break;
      }
    }
  }

  /// <summary>
  /// Process left over ids in batch.
  /// </summary>
  /// <param name="statistics">User statistics</param>
  /// <param name="messageType">Stored messagge type</param>
  /// <param name="keyValues">Additional key values</param>
  public void ProcessStoredIds(IUserStatistics statistics, MessageType messageType, Dictionary<string, object> keyValues = null)
  {
    lock (SyncRoot)
    {
      this.CheckException();
      // Called before the leftover ids are imported on this thread, so the last threaded batch and
      // the remainder are handled in order.
      this.JoinImportThread(statistics);

      switch (messageType)
      {
        case MessageType.Document:
          // Passes the shared list itself, so ImportDocument clears it after importing. If there
          // is no document importer, the list is left as it is.
          this.ImportDocument(this.ExportedDocumentIds);
          break;
        case MessageType.Mail:
          if (_mailImporter != null)
          {
            _logger.Trace("ProcessStoredIds - EMail");
            // Leftover mail is imported on the calling thread, not the batch thread. The importer
            // is initialised again first.
            _mailImporter.Init();
            _mailImporter.ProcessMessages(new List<string>(this.ExportedMailIds), this.SetThreadException);

            // Checked after the synchronous run, since the importer reports errors through the
            // SetThreadException callback and not by throwing.
            this.CheckException();
            this.ExportedMailIds.Clear();
            _mailBatchSize = 0;
          }

          break;
      }
    }
  }

  /// <summary>
  /// Initiates threaded export of documents or emails.
  /// </summary>
  /// <param name="statistics">Statistics object</param>
  /// <param name="exportingIds">Documents or Emails to export</param>
  /// <param name="type">Type of items to export</param>
  /// <returns>void</returns>
  private void InitDocumentExport(IUserStatistics statistics, List<string> exportingIds, MessageType type)
  {
    // The previous batch thread is joined before _importThread is replaced, so at most one batch
    // thread is started at a time.
    this.JoinImportThread(statistics);
    this.CheckException();

    ThreadStart exportThreadStart = null;

    // If the matching importer is null, exportThreadStart stays null and no thread starts for
    // these ids.
    if (type == MessageType.Mail)
    {
      if (_mailImporter != null)
        exportThreadStart = () =>
          {
            _logger.Trace("ProcessMailMessages");
            _mailImporter.ProcessMessages(exportingIds, this.SetThreadException);
          }
          ;
    }
    else
    {
      if (_documentsImporter != null)
        exportThreadStart = () =>
        {
          _logger.Trace("ImportDocument");
          _documentsImporter.Init();
          // Init runs on the worker thread before every document batch.
          _documentsImporter.ProcessDocuments(new List<string>(exportingIds), this.SetThreadException, SourceStreamGetter, this.ProcessFolders);
        };
    }

    if (exportThreadStart != null)
    {
      // The thread is named after the item type, for example "Thread-Mail" or "Thread-Document".
      this._importThread = new Thread(exportThreadStart) { Name = $"Thread-{type}" };
      this._importThread.Start();
    }
  }
  
  /// <summary>
  /// Process Calendar
  /// </summary>
  /// <param name="statistics">User statistics</param>
  public void ProcessCalendar(IUserStatistics statistics)
  {
    // Starts empty, so without a calendar importer the appointment loop runs zero times.
    // Appointments are imported per calendar that the calendar importer returns.
    var googleCalendars = new List<InternalCalendar>();
    if (_calendarImporter != null)
    {
      _logger.Trace("ProcessCalendar");
      _calendarImporter.Init();
      googleCalendars = _calendarImporter.ProcessCalendar();
    }

    if (_appointmentImporter != null)
    {
      _logger.Trace($"ProcessAppointments");
      _appointmentImporter.Init();
      foreach (var calendar in googleCalendars)
      {
        _appointmentImporter.ProcessAppointments(calendar);
      }
    }
  }
  
  /// <summary>
  /// Process all Contacts Objects
  /// </summary>
  /// <param name="statistics">User statistics</param>
  /// <param name="systemAddressBook"></param>
  public void ProcessContacts(IUserStatistics statistics, bool systemAddressBook)
  {
    _logger.Trace("ProcessContacts");

    // The address books returned here drive the loop. With no address book importer the list is
    // empty, so no contacts or groups are processed.
    var googleAddressBooks = new List<InternalAddressBook>();

    if (_addressBookImporter != null)
    {
      _addressBookImporter.Init();
      googleAddressBooks = this._addressBookImporter.GetAddressBooks();
    }

    // All three importers are initialised once, before the loop over address books.
    _contactImporter?.Init();
    _groupImporter?.Init();
    _groupMemberImporter?.Init();

    var allGroups = new List<InternalGroup>();
    // Address book, contacts and groups are processed for each book in turn. Groups from every
    // book are collected into allGroups.
    foreach (var addressBook in googleAddressBooks)
    {
      _addressBookImporter?.ProcessAddressBook(addressBook);
      _contactImporter?.ProcessContacts(addressBook);
      if (_groupImporter != null)
      {
        var groups = this._groupImporter.ProcessGroups(addressBook);
        allGroups.AddRange(groups);
      }
    }

    // Members are imported once, after the loop, because they need the groups from all address
    // books.
    _groupMemberImporter?.ProcessGroupMembers(allGroups);
  }

  /// <summary>
  /// Process Tasks
  /// </summary>
  /// <param name="statistics"></param>
  public void ProcessTasks(IUserStatistics statistics)
  {
    if (_taskImporter != null)
    {
      _logger.Trace("ProcessTasks");
      _taskImporter.Init();
      _taskImporter.ProcessTasks();
    }
  }
  
  /// <summary>
  /// Process Notes
  /// </summary>
  /// <param name="statistics"></param>
  public void ProcessNotes(IUserStatistics statistics)
  {
    if (_notesImporter != null)
    {
      _logger.Trace("ProcessNotes");
      _notesImporter.Init();
      _notesImporter.ProcessNotes();
    }
  }

  /// <summary>
  /// Process Shared Drives 
  /// </summary>
  /// <param name="group"></param>
  /// <param name="statistics"></param>
  public void ProcessGroup(InternalSystemGroup @group, IUserStatistics statistics)
  {
    // This and the three methods below import nothing; they only log a warning.
    _logger.Warn("Processing of Shared Drives not supported yet");
  }

  /// <summary>
  /// Process Team Drives
  /// </summary>
  /// <param name="statistics"></param>
  public void ProcessSites(IUserStatistics statistics)
  {
    _logger.Warn("Processing of Team Drives not supported yet");
  }

  /// <summary>
  /// Process Team Drives
  /// </summary>
  /// <param name="statistics"></param>
  public void ProcessSharePointSite(IUserStatistics statistics)
  {
    _logger.Warn("Processing of Team Drives not supported yet");
  }

  /// <summary>
  /// Process User user items
  /// </summary>
  /// <param name="statistics"></param>
  public void ProcessUserItems(IUserStatistics statistics)
  {
    _logger.Warn("Processing of Team Drives not supported yet");
  }

  /// <summary>
  /// Process a single document by Id
  /// </summary>
  /// <param name="id">Document id</param>
  /// <param name="statistics">Statistics object</param>
  /// <returns></returns>
  public void ProcessDocument(string id, IUserStatistics statistics)
  {
    // Imports one id at once on the calling thread. It does not take the lock or touch the shared
    // document batch.
    this.ImportDocument(new List<string>() { id });
  }

  /// <summary>
  /// Import document into Google Cloud Storage
  /// </summary>
  /// <param name="exportingIds">Document ids to export</param>
  private void ImportDocument(List<string> exportingIds)
  {
    if (_documentsImporter != null)
    {
      // The label switches between singular and plural by id count.
      _logger.Debug("Import {type}", exportingIds.Count > 1 ? "Documents" : "Document");
      _documentsImporter.Init();
    
      //Process a single document or a document list
      _documentsImporter.ProcessDocuments(new List<string>(exportingIds), this.SetThreadException, SourceStreamGetter, this.ProcessFolders);

      this.CheckException();
      // Empties the caller's list. When called from ProcessStoredIds, this is ExportedDocumentIds
      // itself.
      exportingIds.Clear();
    }

  }
  
  /// <summary>
  /// Do additional after import processing for user.
  /// </summary>
  /// <param name="statistics">User statistics</param>
  public void PostProcess(IUserStatistics statistics)
  {
  }

  /// <summary>
  /// Do final post export process (if option is set)
  /// </summary>
  /// <param name="statistics">User statistics</param>
  public void PostExportComplete(IUserStatistics statistics)
  {
  }

  /// <summary>
  /// Implmentation of method HadDestinationItem
  /// </summary>
  /// <param name="type">Type of item</param>
  /// <param name="id">Item Id</param>
  /// <param name="date">Last modified date of existing item</param>
  /// <param name="sourceId">Importing Source Item ID</param>
  /// <returns>bool</returns>
  public bool HadDestinationItem(MessageType type, string id, DateTime? date, string sourceId = null)
  {
    // Only mail and chat messages can be checked for an existing copy. Every other type returns
    // false.
    if (type == MessageType.Mail || type == MessageType.ChatMessage)
    {
      // Selects which stored object type the lookup searches, Mail or GoogleChat.
      var storageObjectType = type == MessageType.Mail ? StorageObjectType.Mail : StorageObjectType.GoogleChat;
      
      // With no mail importer, the message is reported as not already present.
      if (_mailImporter == null)
        return false;

      return _mailImporter.DoesMessageAlreadyExist(id, date, storageObjectType, sourceId);
    }

    return false;
  }

  /// <summary>
  /// These explicit interface members just read and write the base members of the same name.
  /// </summary>
  UserConfiguration IImportMonitor.User
  {
    get => base.User;
    set => base.User = value;
  }

  DisposableStreamGetter IImportMonitor.SourceStreamGetter 
  { 
    get => base.SourceStreamGetter; 
    set => base.SourceStreamGetter = value; 
  }
  
  GetRefreshedSourceFileHash IImportMonitor.GetRefreshedFileHash 
  { 
    get => base.GetRefreshedFileHash; 
    set => base.GetRefreshedFileHash = value; 
  }

  bool IImportMonitor.ProcessFolders
  {
    get => base.ProcessFolders;
    set => base.ProcessFolders = value;
  }

  /// <summary>
  /// Returns null for every user.
  /// </summary>
  public string GetUserStableId(UserConfiguration user)
  {
    return null;
  }
  
  /// <summary>
  /// Returns null, so no API statistics are reported.
  /// </summary>
  public IDictionary<string, long> GetApiStats()
  {
    return null;
  }

  #endregion IImportMonitor
}

}
