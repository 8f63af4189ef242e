/*
 * Loads and migrates one Scalix listing entry as either an email or a calendar appointment,
 * building on ScalixMessageExporter. LoadItemDetails must run first: it parses the entry header,
 * reads the item date and, from ParentId, sets MessageType and creates the matching EmailMessage
 * or AppointmentMessage. MigrateEmail then fetches the message in RFC 822 form and fills the email
 * from its MIME bytes. ImportCalendarEvent fetches iCalendar text and parses it into the
 * appointment. Both fetches retry by calling themselves with an incremented retry count.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Scalix;
using NLog;
using System;
using System.Collections.Generic;

internal sealed class ScalixMessageExporter2 : ScalixMessageExporter
{
  /// <summary>
  /// Folder kind the entry came from. It sets the sent and inbox flags on mail and decides whether
  /// an appointment goes to the main calendar.
  /// </summary>
  private MailFolderKind _workSpace;
  /// <summary>
  /// Item date parsed in LoadItemDetails and later passed to the mail date filter.
  /// </summary>
  private DateTime _emailNotBeforeDate;

  public ScalixMessageExporter2(Configuration configuration, string entry, UserConfiguration user, string folderName, MailFolderKind wsp, WebRequestHelper web) : base(configuration, web)
  {
    // The raw entry XML is kept so that ParseItemHeader can read it.
    this.DocumentXml = entry;
    this._user = user;
    this._userId = user.ImportName;
    this._folderName = folderName;
    this._workSpace = wsp;

  }

  private static Logger logger = LogManager.GetLogger("ScalixMail");

  public void LoadItemDetails()
  {
    ParseItemHeader();

    // The date is taken from the UserName property filled by ParseItemHeader. An unparseable value
    // throws, and the caller then skips the entry.
    if (!DateTime.TryParse(this.UserName, out this._emailNotBeforeDate))
    {
      throw new ScalixExporterException("Failed to parse Last Updated date for item");
    }

    // ParentId picks the type: the appointment constant gives Appointment, and any of the four
    // mail-like constants gives Mail. Anything else becomes Other with no message object created,
    // which callers skip.
    if (this.ParentId.Equals(Constants.ITEM_TYPE_APPOINTMENT))
    {
      this.MessageType = MessageType.Appointment;
      this.AppointmentMessage = new InternalAppointment(this._configuration, this._userId);
      this.AppointmentMessage.Id = this.MessageId;
      this.AppointmentMessage.MessageId = this.MessageId;
      this.AppointmentMessage.UserId = this._userId;
      this._messageId = this.MessageId;
    }
    else if (this.ParentId.Equals(Constants.ITEM_TYPE_EMAIL)
            || this.ParentId.Equals(Constants.ITEM_TYPE_RECEIVED_ITEM)
            || this.ParentId.Equals(Constants.ITEM_TYPE_ANNOTATED_ITEM)
            || this.ParentId.Equals(Constants.ITEM_TYPE_NOTE))
    {
      this.MessageType = MessageType.Mail;
      this.EmailMessage = MailMessageFactory.Create(this._configuration, this._userId);
      // The read state is true when ItemType equals the read flag constant, ignoring case.
      this.EmailMessage.IsRead = ItemType.Equals(Constants.READ_FLAG, StringComparison.InvariantCultureIgnoreCase);
      this.EmailMessage.IsSent = this._workSpace == MailFolderKind.SentItems;
      this.EmailMessage.IsInbox = this._workSpace == MailFolderKind.InboxMail;
      this.EmailMessage.UserId = this._userId;
      this.EmailMessage.Id = this.MessageId;
      this.EmailMessage.MessageId = this.MessageId;

      this._messageId = this.MessageId;

      // For mail outside sent items and outside the inbox itself, FolderName is the work base with
      // every occurrence of the inbox name plus separator removed, so an inbox subfolder keeps
      // only its own path. Sent and top-level inbox mail leave FolderName unset.
      if (!this.EmailMessage.IsSent && !this._folderName.Equals(Constants.INBOX))
      {
        this.EmailMessage.FolderName = this._folderName.Replace(Constants.INBOX + Constants.URL_SEPARATE_CHAR, String.Empty);
      }
    }
    else
    {
      this.MessageType = MessageType.Other;
    }

    logger.Debug(Constants.LOG_PARSE_MESSAGE_ENTRY, this._messageId, this.ParentId);
  }

  public bool MigrateEmail(UserStatistics stats)
  {
    return MigrateEmail(stats, 0);
  }

  /// <summary>
  /// A failed fetch retries by recursion with retryCount + 1 until IsNonRetryableException, given
  /// the count and a limit of 4, selects the rethrow branch. A message outside the configured date
  /// range returns false before any request is made.
  /// </summary>
  private bool MigrateEmail(UserStatistics stats, int retryCount)
  {
    logger.Debug(Constants.LOG_PROCESSING_MESSAGE_ENTRY_START, this._messageId);

    byte[] messageResult = null;

    try
    {
      if (!mireza.Migration.Core.MailFilter.CheckMailDateIsInRange(this._configuration, this._messageId, this.EmailMessage?.Subject, this._emailNotBeforeDate))
      {
        return false;
      }

      // The message ID serves as the item URL. A trailing separator is added only if missing
      // before the RFC 822 command is appended, so both ID forms give the same URL.
      string url = this._messageId;

      // Make give us the message itself in MIME format
      if (!url.EndsWith(Constants.URL_SEPARATE_CHAR))
      {
        url = url + Constants.URL_SEPARATE_CHAR;
      }

      url = url + Constants.PARAMETER_COMMAND_RFC822;

      logger.Debug(Constants.LOG_MAIL_ITEM_URL, this._messageId, url);

      messageResult = RequestHelper.MakeGetRequestBytes(url, Constants.HTTPMETHOD_GET,
                                            ScalixUserExporter.BuildUserPath(this._configuration),
                                            this._configuration.ScalixPassword, true, 0);

      // A null body is turned into an exception so that it goes through the same retry path as a
      // failed request.
      if (messageResult == null)
      {
        throw new ScalixExporterException(String.Format(Constants.MESSAGE_CONTENT_RETURNED_NULL, url));
      }
    }
    catch (Exception ex) when (ItemExporterBase.IsNonRetryableException(ex, retryCount, 4))
    {
      logger.Warn(ex, Constants.LOG_ERROR_GET_MIME + " - {1}", this._messageId, ex.Message);
      throw;
    }
    catch (Exception ex)
    {
      logger.Warn(Constants.LOG_ERROR_GET_MIME, this._messageId, ex.Message);
      return MigrateEmail(stats, retryCount + 1);
    }

    // Unread mail gets a set-read request. Its failure is only logged and does not stop the
    // migration.
    if (!this.EmailMessage.IsRead)
    {
      try
      {
        logger.Debug(Constants.LOG_SET_READ_FLAG, this._messageId);

        RequestHelper.MakePutRequest(this._messageId,
                            new List<String>() { Constants.URL_MAIL_SET_READ },
                            Constants.HTTPMETHOD_GET,
                            ScalixUserExporter.BuildUserPath(this._configuration),
                            this._configuration.ScalixPassword, true, 0);
      }
      catch (Exception ex)
      {
        logger.Warn(Constants.LOG_SET_READ_FLAG + " - {1}", this._messageId, ex.Message);
      }
    }

    try
    {
      this.EmailMessage.SetFromMimeBytes(messageResult);

      // When attachments are not migrated, the message is first labelled, if labelling is enabled
      // and a label is set, and then its attachments are dropped.
      if (!_configuration.MigrateAttachments)
      {
        if(_configuration.LabelModifiedMessages && !string.IsNullOrEmpty(_configuration.ModifiedMessagesLabel))
        {
          this.EmailMessage.AddLabel(_configuration.ModifiedMessagesLabel);
        }

        this.EmailMessage.DropAttachments();
      }

      // A message missing required fields returns false, which the caller treats as not migrated.
      if (!CheckRequiredFields(this.EmailMessage, this._configuration.ImportDomain, false))
      {
        return false;
      }

      PostProcessMessage(stats, this._user);
      return true;
    }
    catch (Exception ex)
    {
      logger.Warn(Constants.LOG_ERROR_SETMIME, this._messageId, ex.Message);
      throw;
    }
  }

  public bool ImportCalendarEvent()
  {
    return ImportCalendarEvent(0);
  }

  /// <summary>
  /// Retries are done by recursion: failures at retryCount 0 through 4 try again, and a failure at
  /// retryCount 5 is rethrown, so at most six fetches are made.
  /// </summary>
  private bool ImportCalendarEvent(int retryCount)
  {
    logger.Debug(Constants.LOG_PROCESSING_APPT_ENTRY_START, this._messageId);
    string ical = null;

    try
    {
      ical = FetchContent(Constants.URL_CALENDAR_ITEM);

      logger.Debug("ICAL: " + ical + "ICAL ");
    }
    catch (Exception ex)
    {
      if (retryCount > 4)
      {
        logger.Warn(Constants.LOG_ERROR_GET_ICAL, this._messageId, ex.Message);
        throw;
      }

      logger.Warn(Constants.LOG_ERROR_GET_ICAL_WITH_RETRY, this._messageId, ex.Message);
      return ImportCalendarEvent(retryCount + 1);
    }

    try
    {
      // Appointments from the main calendar folder go to the main calendar; those from other
      // calendar folders use the folder name.
      this.AppointmentMessage.CalendarName = this._workSpace.Equals(MailFolderKind.CalendarMain) ? InternalCalendar.MAIN_CALENDAR : _folderName;

      ICalParser parser = new ICalParser(this._configuration, this._user, this.AppointmentMessage, this._messageId);


      // A parse failure, or a start date outside the configured range, returns false without
      // throwing.
      if (!parser.ParseICalEvent(ical)) return false;

      if (!mireza.Migration.Core.AppointmentFilter.CheckAppointmentDateIsInRange(this._configuration, this._messageId, AppointmentMessage.Title, AppointmentMessage.RecurranceRule, AppointmentMessage.StartDate))
      {
        return false;
      }

      // The user owns the appointment when it has no sender or the sender equals the user's export
      // name, ignoring case.
      AppointmentMessage.IsOwner = string.IsNullOrEmpty(AppointmentMessage.FromAddress) || AppointmentMessage.FromAddress.Equals(this._user.ExportName, StringComparison.OrdinalIgnoreCase);

      return true;
    }
    catch (Exception ex)
    {
      logger.Warn(Constants.LOG_ERROR_SETICAL, this._messageId, ex.Message);
      throw;
    }
  }
}
