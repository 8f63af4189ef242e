/*
 * Converts single Google items exported for one user into the program's internal message objects.
 * ProcessAppointmentMessageV3 filters a calendar event by date range, recurrence instance and
 * start time, then builds _appointmentMessage from it. It appends exception times taken from the
 * other events passed in and adds Drive attachments through an optional download service.
 * ProcessMailMessage parses raw MIME bytes into _emailMessage and maps Gmail labels to read,
 * draft, flagged, inbox, sent and trash flags, for either the IMAP or the Gmail API source. Both
 * methods call themselves again with a higher retry count when processing throws.
 */
using mireza.Common;
using mireza.Migration.Core;
using Chilkat;
using mireza.Migration.Core.Enums;
using mireza.Migration.Google.Export;
using Google.Apis.Calendar.v3.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text;

namespace mireza.Migration.Google
{
  internal class GMailItemExporter : ItemExporterBase, IDisposable
  {
    private static readonly NLog.Logger Log = NLog.LogManager.GetLogger("GMailItemExporter");

    #region constructors
    /// <summary>
    /// Initializes a new instance of the <see cref="GMailItemExporter"/> class.
    /// </summary>
    /// <param name="configuration">The configuration object.</param>
    /// <param name="userInfo">The current user information.</param>
    /// <param name="messageId">The message identifier.</param>
    /// <param name="messageType">Type of the message.</param>
    /// <param name="startTime">The start time for the service.</param>
    public GMailItemExporter(Configuration configuration, UserConfiguration userInfo, string messageId, MessageType messageType, DateTime startTime) : base(configuration)
    {
      // The message ID given here appears in every log line and becomes the ID of the mail message
      // built later; _userId is taken from ImportName.
      _messageId = messageId;
      _messageType = messageType;
      _user = userInfo;
      _userId = _user.ImportName;
      _startTime = startTime;
    }
    #endregion

    #region dispose

    #region Implementation of IDisposable

    public void Dispose()
    {
    }

    #endregion
    #endregion

    #region public methods

    /// <summary>
    /// Processes the appointment message v3.
    /// </summary>
    /// <param name="appointment">The appointment.</param>
    /// <param name="allMailMessages">All appointments in this call</param>
    /// <param name="userEmail">The user email.</param>
    /// <param name="retainHistory">Whether to retain history.</param>
    /// <param name="calendarDeviceId">Calendar Device id</param>
    /// <returns></returns>
    public bool ProcessAppointmentMessageV3(Event appointment, List<global::Google.Apis.Calendar.v3.Data.Event> allMailMessages, string userEmail, bool retainHistory, string calendarDeviceId, int retryCount=0, Export.GoogleDriveFileDownloadService fileDownloadService = null)
    {
      var result = false;
      try
      {
        var subject = string.IsNullOrEmpty(appointment.Summary) ? string.Empty : appointment.Summary;
        var recurrenceRule = GoogleAppointment.GetRecurrenceRule(appointment);
        var startTime = GoogleAppointment.ParseStartDate(appointment);

        // Out-of-range events return false before any conversion, and that result is not retried;
        // the filter receives both the recurrence rule and the parsed start.
        if (!AppointmentFilter.CheckAppointmentDateIsInRange(_configuration, _messageId, subject, recurrenceRule, startTime))
        {
          return false;
        }

        var currentUserEmail = GoogleAddressUtil.GetEmail(_user, _configuration, Core.Enums.Direction.Export);
        Log.Debug(Resources.ExportingCalenderMessageIdLogMessage + _messageId);


        // Events with RecurringEventId set are instances of a recurring series and are skipped
        // here.
        if (appointment.RecurringEventId != null)
        {
          Log.Debug(Resources.IgnoringRecurranceExceptionMessage + _messageId);
          return false;
        }

        if (appointment.Start == null)
        {
          Log.Debug(Resources.IgnoringUnspecifiedFromAddressLogMessage + _messageId);
          return false;
        }

        _appointmentMessage = GoogleAppointment.CreateInternalAppointmentV3(_configuration, appointment, _messageId,
          _userId, userEmail, currentUserEmail, calendarDeviceId);

        // IsOwner compares the appointment's from address with the exporting user's resolved
        // address.
        _appointmentMessage.IsOwner = IsAppointmentOwner(_appointmentMessage.FromAddress, currentUserEmail);

        // Must run after _appointmentMessage is created, since it appends to its RecurranceRule.
        ProcessExtendedProperties(allMailMessages);
        // Attachments are added only when a download service was passed; otherwise the appointment
        // is exported without them.
        ProcessAttachments(appointment, fileDownloadService);

        Log.Debug(Resources.ExportingCalenderMessageIdLogMessage + _appointmentMessage.Id);
        result = true;
      }
      catch (Exception ex)
      {
        // The method tries up to 6 times in total (retryCount 0 through 5), then rethrows. The
        // recursive call passes fileDownloadService on, so retries keep the attachments.
        if (retryCount > 4)
        {
          Log.Warn("Failed to process calendar message " + _messageId + Resources.ExceptionMessage + ex.Message);
          throw;
        }
        Log.Warn("Failed to process calendar message " + _messageId + Resources.ExceptionMessage + ex.Message + Resources.RetryMessage);
        // A retry rebuilds _appointmentMessage from the event, replacing whatever the failed
        // attempt had filled in.
        result = ProcessAppointmentMessageV3(appointment, allMailMessages, userEmail, retainHistory, calendarDeviceId, retryCount + 1, fileDownloadService);
        return result;
      }

      return result;
    }

    private void ProcessAttachments(Event appointment, GoogleDriveFileDownloadService fileDownloadService)
    {
      if (fileDownloadService == null)
      {
        return;
      }

      if (appointment.Attachments == null || appointment.Attachments.Count == 0 )
      {
        return;
      }

      foreach (var attachment in appointment.Attachments)
      {
        // Attachments without a Drive FileId cannot be fetched and are skipped.
        if (attachment.FileId == null)
        {
          continue;
        }

        ProcessAttachment(fileDownloadService, attachment);
      }
    }

    private void ProcessAttachment(GoogleDriveFileDownloadService fileDownloadService, EventAttachment attachment)
    {
      try
      {
        Log.Debug($"Adding compatibility attachment: {attachment.FileId}");
        // A stream wrapper is obtained from the service for each attachment and disposed after the
        // copy.
        using ( var fileStream = fileDownloadService.GetStream())
        {
          var document = new InternalDocument(_configuration, _userId) {OriginalLocation = attachment.FileId, MimeType = attachment.MimeType };
          document.Id = attachment.FileId;
          // The Stream delegate receives the document, whose Id and OriginalLocation are both the
          // FileId, plus two zero arguments; its output is copied fully into memory so the bytes
          // can be stored on the attachment.
          using (var fileContents = fileStream.Stream.Invoke(document, 0, 0))
          {
            using (var memoryStream = new MemoryStream())
            {
              fileContents.CopyTo(memoryStream);
              var fileBytes = memoryStream.ToArray();
              _appointmentMessage.Attachments.Add(new ItemAttachment()
              {
                Content = fileBytes,
                FileName = document.FileName,
                IsInline = false,
                MessageType = MessageType.Document
              });
            }
          }
        }
      }
      catch (Exception e)
      {
        // A failed download is only logged; the attachment is left out and the appointment still
        // exports.
        Log.Warn($"Unable to download file: {attachment.FileId}: {e.Message}");
      }
    }

    /// <summary>
    /// Appends the recurrence exceptions of the related events to the appointment's recurrence rule.
    /// </summary>
    /// <param name="allMailMessages">All mail messages.</param>
    private void ProcessExtendedProperties(List<global::Google.Apis.Calendar.v3.Data.Event> allMailMessages)
    {
      // Nothing is appended, not even the trailing newline, when no related events were passed.
      if (allMailMessages == null || allMailMessages.Count <= 0)
        return;

      var recurrenceExceptions = new StringBuilder();

      var exceptionTimes = new List<DateTime>();
      DateTime? newTime;
      var cancelledTimes = new List<DateTime>();
      // Every event in the list contributes; nothing here checks that it belongs to this
      // appointment's series.
      foreach (var message in allMailMessages)
      {
        // A cancelled event adds only its original start to exceptionTimes; any other event adds
        // its original start there and its current start to cancelledTimes. Times given only as a
        // date have a null DateTime and are skipped.
        if (Resources.Cancelled.Equals(message.Status))
        {
          newTime = message.OriginalStartTime.DateTime;
          if (newTime != null)
            exceptionTimes.Add(newTime.Value);
        }  
        else
        {
          newTime = message.OriginalStartTime.DateTime;
          if (newTime != null)
            exceptionTimes.Add(newTime.Value);

          newTime = message.Start.DateTime;
          if (newTime != null)
            cancelledTimes.Add(newTime.Value);
        }
      }
      
      // Sorting puts each line in ascending order. For example, one event cancelled at its
      // original 10:00 on day A and one moved on day B from 09:00 to 11:00 give exceptionTimes [A
      // 10:00, B 09:00] and cancelledTimes [B 11:00].
      exceptionTimes.Sort();
      cancelledTimes.Sort();

      if (exceptionTimes.Count > 0)
      {
        recurrenceExceptions.Append(Resources.ExDate);
        // Each line is the resource prefix followed by the comma-joined times, each converted by
        // ICalHelper.GetZTime, and a line break.
        recurrenceExceptions.AppendLine(string.Join(",", exceptionTimes.Select(c => ICalHelper.GetZTime(c))));
      }

      if (cancelledTimes.Count > 0)
      {
        recurrenceExceptions.Append(Resources.Exrule);
        recurrenceExceptions.AppendLine(string.Join(",", cancelledTimes.Select(c => ICalHelper.GetZTime(c))));
      }

     // need to terminate the rule or all the previouse exceptions will be razed because they dont appear in this rule
      if (!_appointmentMessage.RecurranceRule.EndsWith(Environment.NewLine))
        _appointmentMessage.RecurranceRule += Environment.NewLine;

      // The new lines follow the existing rule text, so nothing already in the rule is replaced.
      _appointmentMessage.RecurranceRule += recurrenceExceptions.ToString();
    }

    /// <summary>
    /// Returns false when required fields are missing and true after PostProcessMessage; on
    /// exceptions it either rethrows or calls itself again, depending on the exception filter.
    /// </summary>
    public bool ProcessMailMessage(byte[] mailMessageBytes, List<string> gmailLabels,
      UserStatistics statistics, GoogleExportEmailApi emailApi, bool isChat, int retryCount)
    {
      var result = false;
      try
      {
        Log.Debug(Resources.ExportingMailMessage + _messageId);

        // Id and MessageId are both set from the exporter's message ID before the MIME bytes are
        // parsed.
        _emailMessage = new InternalMailMessage(_configuration, _userId)
        {
          Id = _messageId,
          MessageId = _messageId,
          UserId = _userId,
          IsChat = isChat
        };
        _emailMessage.SetFromMimeBytes(mailMessageBytes);
        List<string> folders;

        switch (emailApi)
        {
          case GoogleExportEmailApi.Imap:
            // Read state comes from the Seen header, compared to the True resource ignoring case,
            // and a missing header leaves IsRead unchanged. The header must be read before the
            // removals below delete it.
            var isRead = _emailMessage.GetHeaderField(Resources.Seen);
            if (isRead != null)
              _emailMessage.IsRead = isRead.Equals(Resources.True, StringComparison.InvariantCultureIgnoreCase);

            _emailMessage.IsDraft = gmailLabels.Contains(Resources.GmailDraftFolderName);
            _emailMessage.IsFlagged = gmailLabels.Contains(Resources.Flagged);
            _emailMessage.IsInbox = gmailLabels.Contains(Resources.GmailInboxFolderName);
            _emailMessage.IsSent = gmailLabels.Contains(Resources.GmailSentFolderName);
            _emailMessage.IsTrash = gmailLabels.Contains(Resources.GmailTrashFolderName);

            // These Gmail-specific headers are removed, so the message carries them no further.
            _emailMessage.RemoveHeaderField(Resources.XGmailProcessed);
            _emailMessage.RemoveHeaderField(Resources.XGmailItemId);
            _emailMessage.RemoveHeaderField(Resources.Seen);
            _emailMessage.RemoveHeaderField(Resources.XGmailHistoryId);
            _emailMessage.RemoveHeaderField(Resources.XGmailThreadId);
            _emailMessage.RemoveHeaderField(Resources.XGmailMessage);
            _emailMessage.RemoveHeaderField(Resources.XGmailMessageId);
            _emailMessage.RemoveHeaderField(Resources.XGmailModifyHash);
            _emailMessage.RemoveHeaderField(Resources.XGmailLabels);

            // Labels other than the special ones become folders.
            folders = LabelHelper.GetNonSpecialImapLabels(gmailLabels);
            break;
          case GoogleExportEmailApi.GMailAPI:
            // With the Gmail API, read state is the absence of the unread label rather than a
            // header.
            _emailMessage.IsRead = !gmailLabels.Contains(Resources.GmailUnreadLabel);
            _emailMessage.IsDraft = gmailLabels.Contains(Resources.GmailDraftLabel);
            _emailMessage.IsFlagged = gmailLabels.Contains(Resources.GmailStarredLabel);
            _emailMessage.IsInbox = gmailLabels.Contains(Resources.GmailInboxLabel);
            _emailMessage.IsSent = gmailLabels.Contains(Resources.GmailSentLabel);
            _emailMessage.IsTrash = gmailLabels.Contains(Resources.GmailTrashLabel);

            folders = LabelHelper.GetNonSpecialGmailLabels(gmailLabels);
            break;
          default:
            throw new ArgumentOutOfRangeException(nameof(emailApi));
        }

        // The first remaining label becomes the folder, and every label, the first included, is
        // also added; labels [A, B] give folder A and labels A and B.
        if (folders.Count > 0)
        {
          _emailMessage.FolderName = folders[0];
          foreach (var item in folders)
          {
            _emailMessage.AddLabel(item);
          }
        }

        if (!_configuration.MigrateAttachments)
        {
          // when attachments are not migrated, the message may get the configured label
          // and its attachments are dropped

          if (_configuration.LabelModifiedMessages && !string.IsNullOrEmpty(_configuration.ModifiedMessagesLabel))
          {
            // The label is added only when labelling is enabled and a label name is configured.
            _emailMessage.AddLabel(_configuration.ModifiedMessagesLabel);
          }
          _emailMessage.DropAttachments();
        }

        // A message missing required fields returns false with no retry and no exception.
        if (!CheckRequiredFields(_emailMessage, _configuration.GoogleExportDomain, false))
        {
          return false;
        }

        PostProcessMessage(statistics, _user, false);

        result = true;
      }
      catch (Exception ex) when (IsNonRetryableException(ex, retryCount, 2))
      {
        // IsNonRetryableException decides from the exception, the retry count and the limit 2
        // whether to stop; in that case the exception is logged and rethrown to the caller.
        Log.Warn(ex, "Failed to process mail message " + _messageId + Resources.ExceptionMessage + ex.Message + Resources.ExceptionTerminatingOperation);
        throw;
      }
      catch (Exception ex)
      {
        Log.Warn(ex, "Failed to process mail message " + _messageId + Resources.ExceptionMessage + ex.Message + Resources.RetryMessage);
        // Otherwise the whole conversion reruns from the original bytes with retryCount raised by
        // one, creating a new _emailMessage.
        result = ProcessMailMessage(mailMessageBytes, gmailLabels, statistics, emailApi, isChat, retryCount + 1);
      }

      return result;
    }

  

    public bool ProcessMailMessage(byte[] mailMessageBytes, List<string> gmailLabels,
      UserStatistics statistics, GoogleExportEmailApi emailApi, bool isChat)
    {
       // Starts the retry count at zero.
       return ProcessMailMessage(mailMessageBytes, gmailLabels, statistics, emailApi, isChat, 0);
    }


    #endregion
  }
}
