/*
 * Exports one selected Scalix folder for one user by paging through its listing over HTTP in
 * batches of ten entries and handing each entry to an item exporter. ExportMailFolder and
 * ExportCalendarFolder check the folder kind and then share ExportMailItems, which drives
 * ScalixMessageExporter2. ExportContactsOrGroups drives ScalixAddressBookExporter for one of the
 * two address-book kinds per call. Before an item is migrated, it must pass the caller-supplied
 * message-ID set and the migration history check, so an ID already seen in this run or recorded
 * earlier is not imported again. Outcomes are written as ItemResultExport records and tallied in
 * the UserStatistics passed to each public method.
 */
namespace mireza.Migration.Scalix;

using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Scalix;
using NLog;
using System;
using System.Collections.Generic;
using System.Xml;

internal sealed class FolderItemExporter
{
  /// <summary>
  /// Folder being exported. It supplies the folder kind, record count, listing URL and work base
  /// that every batch request and item exporter is built from.
  /// </summary>
  private ExportFolder _ecc;

  private UserConfiguration _user;

  /// <summary>
  /// Message IDs already handled, supplied by the caller. The result of its Add decides whether an
  /// item is processed or skipped as a duplicate.
  /// </summary>
  private HybridSet<string> _exportedMessageIdList;

  private string _userId;

  private WebRequestHelper _web;

  /// <summary>
  /// Optional import monitor. It is consulted only after a successful mail export and skipped when
  /// null.
  /// </summary>
  private IImportMonitor _im;

  private Configuration _configuration;

  private readonly IMigrationHistoryWorkerManager _migrationHistoryManager;

  public FolderItemExporter(Configuration configuration, ExportFolder ecc, UserConfiguration user, ref HybridSet<string> exportedMessageIdList, IImportMonitor im = null)
  {
    this._configuration = configuration;
    this._ecc = ecc;
    this._user = user;
    this._exportedMessageIdList = exportedMessageIdList;
    this._userId = user.ImportName;
    _web = new WebRequestHelper(configuration);
    _im = im;
    // Used to detect items that already have a history result for this user, so they are recorded
    // as already migrated instead of fetched again.
    _migrationHistoryManager = mireza.Common.DI.DIProvider.Resolve<IMigrationHistoryWorkerManager>();
  }

  private static Logger logger = LogManager.GetLogger("ScalixUserExporter");

  public void ExportMailFolder(UserStatistics stats)
  {
    // Mail export runs only for inbox, personal mail and sent items folders. Any other folder kind
    // returns without a single request.
    if (this._ecc.GetSelectedWorkSpace() != MailFolderKind.InboxMail
      && this._ecc.GetSelectedWorkSpace() != MailFolderKind.PersonalMail
      && this._ecc.GetSelectedWorkSpace() != MailFolderKind.SentItems)
    {
      logger.Debug("Invalid workspace or import is to specific contacts, not exporting mail");
      return;
    }

    ExportMailItems(stats);
  }

  public void ExportCalendarFolder(UserStatistics stats)
  {
    if (this._ecc.GetSelectedWorkSpace() != MailFolderKind.Calendar
      && this._ecc.GetSelectedWorkSpace() != MailFolderKind.CalendarMain)
    {
      logger.Debug("Invalid workspace or import is to specific contacts, not exporting events");
      return;
    }

    // The calendar folder is prepared first. Its entries then go through the same batched path as
    // mail, where ScalixMessageExporter2 sorts each entry into appointment or mail by its type.
    var rra = new CalendarFolderPreparer(this._configuration, this._ecc, this._userId);
    rra.ExportCalendar();

    ExportMailItems(stats);
  }


  /// <summary>
  /// Collects the outer XML of every element named Constants.ELEMENT. ReadOuterXml moves the reader
  /// past the element it returns, so the inner loop keeps taking consecutive matching siblings
  /// without another Read. Once the current node has another name, the outer Read resumes the scan.
  /// A listing with no matching elements yields an empty list.
  /// </summary>
  private List<string> ParseXmlList(string xml)
  {
    List<string> entries = new List<string>();

    XmlReader xRead = StringUtil.GetReader(xml);
    xRead.MoveToContent();

    while (xRead.Read())
    {
      if (xRead.NodeType != XmlNodeType.Element)
        continue;

      while (xRead.Name.Equals(Constants.ELEMENT))
      {
        entries.Add(xRead.ReadOuterXml());
      }
    }
    return entries;
  }

  public void ExportTasks(UserStatistics stats)
  {
    if (this._ecc.GetSelectedWorkSpace() != MailFolderKind.Tasks)
    {
      logger.Debug("Invalid Workspace, not exporting tasks.");
      return;
    }

    // Batches use one-based entry ranges of ten. With a record count of 25, batchmark takes 1, 11
    // and 21, requesting 1-10, 11-20 and 21-30. A count of 0 makes no request at all.
    for (int batchmark = 1; batchmark < this._ecc.GetRecordCount() + 1; batchmark += 10)
    {
      // Get messages in 10 batches
      string getmessages = this._ecc.GetFolderUrl()
        + Constants.PARAMETER_ENTRY_RANGE + batchmark.ToString()
        + Constants.RANGE_SEPARATOR + (batchmark + 9).ToString();

      logger.Debug(Constants.SCALIX_LIST_EXPORT_URL, getmessages);
      string xml;
      List<string> entries;
      try
      {

        xml = _web.MakeGetRequest(getmessages, Constants.HTTPMETHOD_GET,
                                       ScalixUserExporter.BuildUserPath(_configuration),
                                       _configuration.ScalixPassword, true, 0);

        entries = ParseXmlList(xml);
        logger.Debug(entries);
      }
      catch (Exception ex)
      {
        // A failed listing request is recorded as a folder-level failure keyed by the batch URL,
        // and the loop goes on to the next batch.
        ItemResult.RecordItemExportFailure(_configuration, getmessages, _userId, MessageType.Folder, ex.Message, stats);

        logger.Warn(Constants.GET_LISTING_EXCEPTION, getmessages, ex.Message);
      }
    }
  }

  /// <summary>
  /// exportContacts selects which address-book kind this call imports: true keeps contacts and
  /// skips groups, false does the reverse. Entries of any other type are skipped. No folder-kind
  /// check is made before the listing is fetched.
  /// </summary>
  public void ExportContactsOrGroups(UserStatistics stats, bool exportContacts)
  {
    for (int batchmark = 1; batchmark < this._ecc.GetRecordCount() + 1; batchmark += 10)
    {
      // Get messages in 10 batches
      string getmessages = this._ecc.GetFolderUrl()
        + Constants.PARAMETER_ENTRY_RANGE + batchmark.ToString()
        + Constants.RANGE_SEPARATOR + (batchmark + 9).ToString();

      logger.Debug(Constants.SCALIX_LIST_EXPORT_URL, getmessages);
      string xml;
      List<string> entries;
      try
      {
        xml = _web.MakeGetRequest(getmessages, Constants.HTTPMETHOD_GET,
                                       ScalixUserExporter.BuildUserPath(_configuration),
                                       _configuration.ScalixPassword, true, 0);

        entries = ParseXmlList(xml);
      }
      catch (Exception ex)
      {
        ItemResult.RecordItemExportFailure(_configuration, getmessages, _userId, MessageType.Folder, ex.Message, stats);

        logger.Warn(Constants.GET_LISTING_EXCEPTION, getmessages, ex.Message);
        // Without a listing there are no entries for this batch, so the per-entry loop is skipped.
        continue;
      }

      foreach (string entry in entries)
      {
        MemoryUtils.FlushMemory(false);

        // Checked before every entry. The stop exception is thrown outside the per-item try
        // blocks, so it ends the whole export rather than one item.
        if (Controller.Stop)
        {
          throw new Exception("Import Stopping.");
        }

        ScalixAddressBookExporter item = new ScalixAddressBookExporter(this._configuration, entry, this._user, _web);

        try
        {
          // A failure here only logs and skips the entry; nothing is counted in stats for it.
          item.ExportItem();
        }
        catch (Exception ex)
        {
          logger.Error(Constants.LOG_ERROR_PARSING_TASK, ex.Message);
          continue;
        }

        if (item.MessageType == MessageType.Other)
        {
          logger.Debug("Task is not actually a task; skipping.");
          continue;
        }

        if (exportContacts && item.MessageType == MessageType.Group)
          continue;

        if (!exportContacts && item.MessageType == MessageType.Contact)
          continue;

        ItemResultExport export = new ItemResultExport(_configuration, _userId);

        try
        {
          // An entry without a message ID produces no result record and no count.
          if (item.MessageId != null)
          {
            string messageId = item.MessageId;

            // Add returns false for an ID already in the shared set, so a duplicate from another
            // batch or folder is skipped without a result record.
            if (!_exportedMessageIdList.Add(messageId))
              continue;

            // An item with a history result gets an already-migrated result and is not exported
            // again.
            if (_migrationHistoryManager.HadHistoryResult(_configuration, _userId, messageId))
            {
              logger.Debug(Constants.ALREADY_MIGRATED_ITEM, messageId);

              ItemResult.SaveAlreadyMigratedResult(_configuration, stats, messageId, _userId, item.MessageType, true, true, messageId);
              continue;
            }

            export.Id = messageId;
            export.UserId = _userId;

            if (item.MessageType == MessageType.Contact)
            {
              export.DetailedType = MessageType.Contact.ToString();
            }
            else if (item.MessageType == MessageType.Group)
            {
              export.DetailedType = MessageType.Group.ToString();
            }

            bool save = true;

            // Contacts are imported only when the user processes contacts. Otherwise the item
            // passes through without a record or a count.
            if (item.MessageType == MessageType.Contact && this._user.ProcessContacts && exportContacts)
            {
              // CONTACT

              if (!item.ItemHasBeenProcessed(_userId))
              {
                if (item.ExportContacts())
                {
                  export.Details = String.Format("Imported Contact: '{0}'", item.Contact.DisplayName);
                  item.Save(stats);
                }
                else
                {
                  // A false from ExportContacts means nothing was imported, so no record is saved
                  // and no success is counted.
                  save = false;
                }
              }
              else
              {
                export.Code = 201;
                export.Reason = "Item Already Exists";
              }


              if (save)
              {
                export.Save(true, true);
                stats.ContactExportSuccess++;
              }
            }


            else if (item.MessageType == MessageType.Group && this._user.ProcessContacts && !exportContacts)
            {
              // GROUP

              if (!item.ItemHasBeenProcessed(_userId))
              {
                // Groups follow the same rules as contacts: 201 for already processed items, and
                // no record when ExportGroups returns false.
                if (item.ExportGroups())
                {
                  export.Details = String.Format("Imported Group: '{0}'", item.Group.Name);
                  item.Save(stats);
                }
                else
                {
                  save = false;
                }
              }
              else
              {
                export.Code = 201;
                export.Reason = "Item Already Exists";
              }

              if (save)
              {
                export.Save(true, true);
                stats.GroupExportSuccess++;
              }
            }
          }
        }
        catch (ImportThreadException)
        {
          throw;
        }
        catch (Exception ex)
        {
          if (item.MessageType == MessageType.Contact)
          {
            stats.ContactExportFailure++;
          }
          else if (item.MessageType == MessageType.Group)
          {
            stats.GroupExportFailure++;
          }

          export.Code = 500;
          export.Reason = ex.Message;
          export.Save(true, true);
          logger.Warn(ex, Constants.EXPORT_PROPS_EXCEPTION, item.MessageId);
          continue;
        }
      }
    }
  }

  /// <summary>
  /// Shared by mail and calendar export. It pages the folder listing, builds a
  /// ScalixMessageExporter2 per entry and routes each item by its type to MigrateEmail or
  /// ImportCalendarEvent, recording a result for each.
  /// </summary>
  private void ExportMailItems(UserStatistics stats)
  {
    for (int batchmark = 1; batchmark < this._ecc.GetRecordCount() + 1; batchmark += 10)
    {
      // Get messages in 10 batches
      string getmessages = this._ecc.GetFolderUrl()
        + Constants.PARAMETER_ENTRY_RANGE + batchmark.ToString()
        + Constants.RANGE_SEPARATOR + (batchmark + 9).ToString();

      // Memory is checked before each batch here and again before each item further down.
      MemoryUtils.CheckMemoryAvailableToPerformOperation(this._configuration, logger, getmessages);

      logger.Debug(Constants.SCALIX_LIST_EXPORT_URL, getmessages);

      string xml;
      List<string> entries;
      try
      {
        xml = _web.MakeGetRequest(getmessages, Constants.HTTPMETHOD_GET,
                                       ScalixUserExporter.BuildUserPath(_configuration),
                                       _configuration.ScalixPassword, true, 0);

        // The raw listing XML is logged only when folder request tracing is enabled.
        if (_configuration.TraceScalixFolderRequests)
        {
          logger.Debug(Constants.TRACE_SCALIX_FOLDER_REQUEST_RESULT, xml);
        }

        entries = ParseXmlList(xml);
      }
      catch (Exception ex)
      {
        ItemResult.RecordItemExportFailure(_configuration, getmessages, _userId, mireza.Migration.Core.MessageType.Folder, ex.Message, stats);
        logger.Warn(Constants.GET_LISTING_EXCEPTION_BATCH, getmessages, ex.Message);

        continue;
      }

      foreach (string entry in entries)
      {
        MemoryUtils.FlushMemory(false);

        if (Controller.Stop)
        {
          throw new Exception("Import Stopping.");
        }

        ScalixMessageExporter2 scalixMail = new ScalixMessageExporter2(this._configuration,
                                           entry,
                                           this._user,
                                           this._ecc.GetWorkBase(),
                                           this._ecc.GetSelectedWorkSpace(),
                                           _web);

        try
        {
          // LoadItemDetails classifies the entry and throws when the item date cannot be parsed.
          // Such entries are logged and skipped without a record.
          scalixMail.LoadItemDetails();
        }
        catch (Exception ex)
        {
          logger.Error(Constants.LOG_ERROR_PARSING_MESSAGE, ex.Message);
          continue;
        }

        if (scalixMail.MessageType == MessageType.Other)
        {
          // This is a 'sync folder'
          logger.Debug("Item is not a mail or calendar item; skipping.");
          continue;
        }

        string messageId = scalixMail.MessageId;

        MemoryUtils.CheckMemoryAvailableToPerformOperation(this._configuration, logger, messageId);

        ItemResultExport export = new ItemResultExport(_configuration, _userId);

        try
        {
          // The same duplicate and history checks as for contacts apply here, keyed by the ID read
          // from the entry header.
          if (scalixMail.MessageId != null)
          {
            if (!_exportedMessageIdList.Add(messageId))
              continue;

            if (_migrationHistoryManager.HadHistoryResult(_configuration, _userId, messageId))
            {
              logger.Debug(Constants.ALREADY_MIGRATED_ITEM, messageId);
              ItemResult.SaveAlreadyMigratedResult(_configuration, stats, messageId, _userId, scalixMail.MessageType, true, true, messageId);
              continue;
            }


            export.Id = messageId;
            export.UserId = _userId;

            if (scalixMail.MessageType == MessageType.Mail)
            {
              export.DetailedType = MessageType.Mail.ToString();
            }
            else if (scalixMail.MessageType == MessageType.Appointment)
            {
              export.DetailedType = MessageType.Appointment.ToString();
            }

            // EMAIL

            bool save = true;

            // Mail is migrated only when the user processes mail. Save is cleared when
            // MigrateEmail returns false or Save(stats) reports failure, so such items get neither
            // a record nor a success count.
            if (scalixMail.MessageType == MessageType.Mail
                  && this._user.ProcessMail)
            {
              if (!scalixMail.ItemHasBeenProcessed(_userId))
              {
                if (scalixMail.MigrateEmail(stats))
                {
                  // Details are filled only when the email object exists; the record is saved
                  // either way.
                  if(scalixMail.EmailMessage != null)
                  {
                    export.Details = String.Format("Imported Email: '{0}' - '{1}'",
                      scalixMail.EmailMessage.EmailDate,
                      scalixMail.EmailMessage.Subject);
                  }

                  if (!scalixMail.Save(stats))
                  {
                    save = false;
                  }
                }
                else
                {
                  save = false;
                }
              }
              else
              {
                export.Code = 201;
                export.Reason = "Item Already Exists";
              }

              if (save)
              {
                export.Save(true, true);
                stats.EmailExportSuccess++;

                // The monitor receives the message ID and its original size only after the success
                // has been recorded.
                if(_im != null)
                {
                  _im.CheckImport(messageId, scalixMail.OriginalSize, stats, MessageType.Mail);
                }                 
              }
            }

            else if (scalixMail.MessageType == MessageType.Appointment
                  && this._user.ProcessCalendar)
            {
              // Appointments follow the same flow, gated on calendar processing. Here save is
              // cleared only when ImportCalendarEvent returns false.
              if (!scalixMail.ItemHasBeenProcessed(_userId))
              {
                if (scalixMail.ImportCalendarEvent())
                {
                  if(scalixMail.AppointmentMessage != null)
                  {
                    export.Details = String.Format("Imported Appointment: '{0}' - '{1}'", 
                      scalixMail.AppointmentMessage.StartDate, 
                      scalixMail.AppointmentMessage.Title);
                  }
                  
                  scalixMail.Save(stats);
                }
                else
                {
                  save = false;
                }
              }
              else
              {
                export.Code = 201;
                export.Reason = "Item Already Exists";
              }

              if (save)
              {
                export.Save(true, true);
                stats.AppointmentExportSuccess++;
              }
            }
          }
        }
        catch (ImportThreadException)
        {
          throw;
        }
        catch (Exception ex)
        {
          // The failure counter is chosen by item type. SaveItemError then stores the exception
          // against the export record for this message ID.
          if (scalixMail.MessageType == MessageType.Mail)
          {
            stats.EmailExportFailure++;
          }
          else if (scalixMail.MessageType == MessageType.Appointment)
          {
            stats.AppointmentExportFailure++;
          }

          ItemExporterBase.SaveItemError(export, messageId, scalixMail.MessageType, ex, null);
        }
      }
    }
  }
}
