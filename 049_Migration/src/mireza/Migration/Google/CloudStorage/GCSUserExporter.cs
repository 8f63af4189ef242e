using System;
using mireza.Migration.Core;
using mireza.Migration.Core.Interfaces;
using NLog;
using MessageType = mireza.Migration.Core.MessageType;
using mireza.Migration.Core.Storage;

namespace mireza.Migration.Google.CloudStorage
{

/// <summary>
/// Export user items to Google Cloud Storage or other destinations
/// </summary>
public class GCSUserExporter : UserExporterBase
{
  private CloudStorageDocumentExporter _documentExporter;
  
  static GCSUserExporter()
  {
    _logger = LogManager.GetLogger(nameof(GCSUserExporter));
  }
  
  #region Constructors

  /// <summary>
  /// Class constructor
  /// </summary>
  /// <param name="configuration">Migration configuration</param>
  public GCSUserExporter(Configuration configuration)
    : base(configuration)
  {
  }

  #endregion Constructors
  
  #region UserExporterBase Methods

  /// <summary>
  /// Dummy implementation
  /// </summary>
  /// <param name="statistics">User statistics</param>
  protected override void ProcessAccount(UserStatistics statistics)
  {
    if (Controller.Stop)
    {
      return;
    }

    // The controller's stop flag is checked first so no export object is created after a stop
    // request.
    // The import monitor reads document content through this exporter.
    if (_monitor != null)
    {
      _monitor.SourceStreamGetter = GetStream;
    }

    // Each kind of item the user selected is exported in turn, as the Amazon and Azure storage
    // exporters do; a stop request ends the run between kinds.
    if (_user.ProcessDocuments && !Controller.Stop) ProcessDocuments(_user, statistics);
    if (_user.ProcessMail && !Controller.Stop) ProcessMails(_user, statistics, StorageObjectType.Mail);
    if (_user.ProcessGoogleChat && !Controller.Stop) ProcessMails(_user, statistics, StorageObjectType.GoogleChat);
    if (_user.ProcessCalendar && !Controller.Stop) ProcessCalendars(_user, statistics);
    if (_user.ProcessContacts && !Controller.Stop) ProcessContacts(_user, statistics);
    if (_user.ProcessTasks && !Controller.Stop) ProcessTasks(_user, statistics);
    if (_user.ProcessNotes && !Controller.Stop) ProcessNotes(_user, statistics);
  }

  protected override void ProcessAccountFailedItems(UserStatistics statistics)
  {
    base.ProcessFailedItemsNotSupported();
  }

  /// <summary>
  /// Process all documents for a user
  /// </summary>
  /// <param name="user"></param>
  /// <param name="statistics"></param>
  private void ProcessDocuments(UserConfiguration user, UserStatistics statistics)
  {
    try
    {
      // The true argument is passed here and in every export method; the importer passes false.
      var googleCloudStorageService =
          new GoogleCloudStorageService(_configuration, true, user, StorageObjectType.Documents);
      _documentExporter =
          new CloudStorageDocumentExporter(_configuration, user, statistics, googleCloudStorageService, _monitor);
      _documentExporter.Init();

      //Process the users' documents
      _documentExporter.ProcessDocuments();
    }
    catch (Exception e)
    {
      // Errors are logged only if no stop was requested, so cancellation does not fill the log.
      // The exception is always rethrown to the caller.
      if (!Controller.Stop)
      {
        _logger.Error("Processing user documents");
      }
      //Pass the exception to the caller
      throw;
    }
  }

  /// <summary>
  /// Process mail from ims service
  /// </summary>
  /// <param name="user"></param>
  /// <param name="statistics"></param>
  /// <param name="type"></param>
  private void ProcessMails(UserConfiguration user, UserStatistics statistics, StorageObjectType type)
  {
    try
    {
      var cloudStorageService = new GoogleCloudStorageService(_configuration, true, user, type);
      var mailExporter =
          new CloudStorageMailExporter(_configuration, user, statistics, cloudStorageService, _monitor);
      mailExporter.Init();

      //Process the users mail
      mailExporter.ProcessMailOrChat(type);
    }
    catch (Exception e)
    {
      if (!Controller.Stop)
      {
        _logger.Error("Processing user documents");
      }
      throw;
    }
  }

  /// <summary>
  /// Process user calendars and appointments
  /// </summary>
  /// <param name="user"></param>
  /// <param name="statistics"></param>
  private void ProcessCalendars(UserConfiguration user, UserStatistics statistics)
  {
    try
    {
      var cloudStorageService = new GoogleCloudStorageService(_configuration, true, user, StorageObjectType.Calendars);
      var calendarExporter =
          new CloudStorageCalendarExporter(_configuration, user, statistics, cloudStorageService);
      calendarExporter.Init();

      //Process the users calendars
      calendarExporter.ProcessCalendars();
      
      // Appointments are exported after calendars, each type with its own storage service.
      cloudStorageService = new GoogleCloudStorageService(_configuration, true, user, StorageObjectType.Appointments);
      var appointmentExporter = new CloudStorageAppointmentExporter(_configuration, user, statistics, cloudStorageService);
      appointmentExporter.Init();

      //Process the users appointments
      appointmentExporter.ProcessAppointments();
    }
    catch (Exception e)
    {
      if (!Controller.Stop)
      {
        _logger.Error("Processing user appointments");
      }
      throw;
    }
  }

  /// <summary>
  /// Process user contacts
  /// </summary>
  /// <param name="user"></param>
  /// <param name="statistics"></param>
  private void ProcessContacts(UserConfiguration user, UserStatistics statistics)
  {
    try
    {

      var googleCloudStorageService =
        new GoogleCloudStorageService(_configuration, true, user, StorageObjectType.AddressBooks);
      var googleAddressBookExporter =
        new CloudStorageAddressBookExporter(_configuration, user, statistics, googleCloudStorageService);
      googleAddressBookExporter.Init();

      //Process the users address books and contacts
      googleAddressBookExporter.ProcessAddressBooks();

      //Process the users Groups
      googleCloudStorageService =
        new GoogleCloudStorageService(_configuration, true, user, StorageObjectType.Groups);
      var googleGroupExporter =
        new CloudStorageGroupExporter(_configuration, user, statistics, googleCloudStorageService);
      googleGroupExporter.Init();
      googleGroupExporter.ProcessGroups();

      //Process the users Group Members
      googleCloudStorageService =
        new GoogleCloudStorageService(_configuration, true, user, StorageObjectType.GroupMembers);
      var googleGroupMemberExporter =
        new CloudStorageGroupMemberExporter(_configuration, user, statistics, googleCloudStorageService);
      googleGroupMemberExporter.Init();
      googleGroupMemberExporter.ProcessGroupMembers();
      
      //Process the users Contacts
      googleCloudStorageService =
        new GoogleCloudStorageService(_configuration, true, user, StorageObjectType.Contacts);
      var googleContactExporter =
        new CloudStorageContactExporter(_configuration, user, statistics, googleCloudStorageService);
      googleContactExporter.Init();

      //Process the users address books and contacts
      googleContactExporter.ProcessContacts();
    }
    catch (Exception e)
    {
      if (!Controller.Stop)
      {
        _logger.Error("Processing user contacts");
      }
      throw;
    }
  }

  /// <summary>
  /// Process user tasks
  /// </summary>
  /// <param name="user"></param>
  /// <param name="statistics"></param>
  private void ProcessTasks(UserConfiguration user, UserStatistics statistics)
  {
    try
    {
      var googleCloudStorageService = new GoogleCloudStorageService(_configuration, true, user, StorageObjectType.Tasks);
      var googleTaskExporter =
        new CloudStorageTaskExporter(_configuration, user, statistics, googleCloudStorageService);
      googleTaskExporter.Init();

      //Process the users tasks
      googleTaskExporter.ProcessTasks();
    }
    catch (Exception e)
    {
      if (!Controller.Stop)
      {
        _logger.Error("Processing user tasks");
      }
      throw;
    }
  }
  
  /// <summary>
  /// Process user notes
  /// </summary>
  /// <param name="user"></param>
  /// <param name="statistics"></param>
  private void ProcessNotes(UserConfiguration user, UserStatistics statistics)
  {
    try
    {
      var googleCloudStorageService = new GoogleCloudStorageService(_configuration, true, user, StorageObjectType.Notes);
      var googleNoteExporter =
        new CloudStorageNoteExporter(_configuration, user, statistics, googleCloudStorageService);
      googleNoteExporter.Init();

      //Process the users notes
      googleNoteExporter.ProcessNotes();
    }
    catch (Exception e)
    {
      if (!Controller.Stop)
      {
        _logger.Error("Processing user notes");
      }
      throw;
    }
  }

  /// <summary>
  /// Gets a stream to a document for backup
  /// </summary>
  /// <param name="options">Stream options to determine whether to cache the stream temporarily or not</param>
  /// <returns>Source stream either from memory or from temp file</returns>
  public IDisposableSourceStream GetStream(DisposableStreamGetterOptions options = null)
  {
    // Each call gets a new temporary file that caches the document range.
    var fileName = _configuration.StorageContext.GetTempFileName(this._configuration.ApplicationName);

    return new FileSourceStream(fileName, (document, start, end) =>
    {
      // This depends on _documentExporter, which is only set once ProcessDocuments has run. The
      // lambda reads the field when the stream is used, so it picks up the current exporter.
      return _documentExporter.GetFileStream(document, start, end, fileName);
    });
  }

  #endregion UserExporterBase Methods

  #region Platform Specific Methods

  /// <summary>
  /// Platform specific method to check if we should proceed
  /// </summary>
  /// <param name="user"></param>
  /// <param name="statistics"></param>
  protected override void CheckProceedPlatformMigration(UserConfiguration user, UserStatistics statistics)
  {
    // nothing to check
  }
  
  private bool IsPrimaryUser()
  {
    // Users, shared mailboxes and MyOneDrive objects count as primary; every other object type
    // does not.
    return this._user.ObjectType == UserType.User || 
           this._user.ObjectType == UserType.SharedMailbox ||
           this._user.ObjectType == UserType.MyOneDrive;
  }
  
  #endregion Platform Specific Methods

}

}
