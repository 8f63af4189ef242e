/*
 * Converts items read from Google into the shared internal message types: TryExportAppointment
 * turns a Calendar event into _appointmentMessage, and ExportMessage turns raw Gmail MIME into
 * _emailMessage. An appointment first passes the date-range filter and the recurring-instance and
 * start checks, then is mapped and given an owner flag, a cancel and modify date list taken from
 * its occurrences, and optionally file attachments. A mail message is parsed, gets read, draft,
 * star, inbox, sent and trash flags and folder labels from its label list depending on the export
 * API, may lose its attachments, and must pass CheckRequiredFields before post-processing. Both
 * exports retry by calling themselves after an exception until a try limit is hit, then rethrow.
 */
#region

using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using mireza.Migration.Google;
using Google.Apis.Calendar.v3.Data;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

#endregion

/// <summary>
///     Exports items from Google Apps Services
///     For safe side keep this thread safe
/// </summary>
// ReSharper disable once ClassNeverInstantiated.Global
internal sealed class GoogleItemExporter : ItemExporterBase, IDisposable
{
    private static readonly Logger log = LogManager.GetLogger("ItemExporter");

    public GoogleItemExporter(
        Configuration configuration, UserConfiguration user, string messageId, MessageType messageType, DateTime startTime)
        : base(configuration)
    {
        _messageId = messageId;
        _messageType = messageType;
        _user = user;
        // The import name of the user is the ID given to every internal item built by this
        // instance.
        _userId = _user.ImportName;
        StartTime = startTime;
    }

    /// <summary>
    /// Holds no resources, so there is nothing to release.
    /// </summary>
    public void Dispose()
    {
    }

    /// <summary>
    ///     Loads a Google Calendar entry into the internal structure for appointments.
    /// </summary>
    /// <param name="entry">The Google Calendar event, with data to pull into the appointment.</param>
    /// <param name="occurances"></param>
    /// <param name="defaultCalendar">Default calendar of this user</param>
    /// <param name="isCalendarSystemDefault"></param>
    /// <param name="calendarId"></param>
    /// <param name="requestTryCount"></param>
    /// <param name="exportFileCreator"></param>
    /// <returns>
    ///     True if an item was created,
    ///     False if the entry was skipped.
    /// </returns>
    public bool TryExportAppointment(Event entry, List<Event> occurances, string defaultCalendar,
        bool isCalendarSystemDefault, string calendarId, int requestTryCount,
        CalendarAttachmentSource exportFileCreator)
    {
        try
        {
            // A null subject becomes empty so the date filter and logging get a string.
            string subject = string.IsNullOrEmpty(entry.Summary) ? string.Empty : entry.Summary;
            string calendarEntryType = GoogleAppointmentMapper.GetRecurrenceText(entry);
            DateTime startDate = GoogleAppointmentDateParser.ParseStartDate(entry);

            // Out-of-range events are skipped before any mapping work is done.
            if (!AppointmentFilter.CheckAppointmentDateIsInRange(
                _configuration, _messageId, subject, calendarEntryType, startDate))
            {
                return false;
            }

            // Resolves the user's Gmail address once, both for mapping and for the owner check.
            string defaultGmail = GoogleAddressUtil.GetEmail(_user, _configuration, Direction.ExportToGoogle);
            log.Debug("GOOGLE Entry Title = " + _messageId);

            // Single instances of a recurring series are skipped; their changes reach the series
            // through the occurrences list in SetRecurrence.
            if (entry.RecurringEventId != null)
            {
                log.Debug("Skipping recurring event = " + _messageId);
                return false;
            }

            if (entry.Start == null)
            {
                log.Debug("Invalid start date = " + _messageId);
                return false;
            }

            // Overwrites the appointment field shared with the base class, so each call replaces
            // the previous appointment.
            _appointmentMessage = GoogleAppointmentMapper
                .ToInternalAppointment(_configuration, entry, _messageId, _userId, defaultCalendar,
                    defaultGmail, calendarId);

            // Ownership is decided by comparing the organizer address with the user's Gmail
            // address.
            _appointmentMessage.IsOwner = IsAppointmentOwner(_appointmentMessage.FromAddress, defaultGmail);
            SetRecurrence(occurances);
            // Attachments are loaded only on the first attempt, since retries pass null for the
            // creator.
            if (exportFileCreator != null)
            {
                LoadAttachements(entry, exportFileCreator);
            }

            log.Debug("Create CalendarEntry. ID=" + _appointmentMessage.Id);
            return true;
        }
        catch (Exception ex)
        {
            // Starting at 0, attempts 0 to 4 retry and the sixth failure (count 5) logs and
            // rethrows to the caller.
            if (requestTryCount > 4)
            {
                log.Warn("Skipping Calendar entry: " + _messageId + ":" + ex.Message);
                throw;
            }
            log.Warn("Skipping Calendar entry: " + _messageId + ":" + ex.Message + ". Trying Again...");
            return TryExportAppointment(entry, occurances, defaultCalendar, isCalendarSystemDefault, calendarId,
                requestTryCount + 1, null);
        }
    }

    /// <summary>
    ///     Load Attachments
    /// </summary>
    /// <param name="entry"></param>
    /// <param name="exportFileCreator"></param>
    private void LoadAttachements(Event entry, CalendarAttachmentSource exportFileCreator)
    {
        // Also guards direct calls, even though TryExportAppointment already checks for null.
        if (exportFileCreator == null)
        {
            return;
        }

        if (entry.Attachments == null || entry.Attachments.Count == 0)
        {
            return;
        }

        foreach (EventAttachment attachment in entry.Attachments)
        {
            // Attachments without a FileId cannot be fetched and are passed over.
            if (attachment.FileId != null)
            {
                LoadAttachement(exportFileCreator, attachment);
            }
        }
    }

    /// <summary>
    /// Fetches one attachment into memory and adds it to the appointment; a failure drops only this
    /// attachment.
    /// </summary>
    private void LoadAttachement(CalendarAttachmentSource exportFileCreator, EventAttachment attachment)
    {
        try
        {
            log.Debug("FileID=" + attachment.FileId);

            // A new source stream is opened for each attachment and disposed after it.
            using (IDisposableSourceStream sourceStream = exportFileCreator.GetSourceStreamDelegate())
            {
                InternalDocument document = new InternalDocument(_configuration, _userId)
                {
                    OriginalLocation = attachment.FileId,
                    MimeType = attachment.MimeType
                };
                document.Id = attachment.FileId;
                // The whole attachment is copied into memory, so a large file costs its full size
                // in RAM.
                using (Stream stream = sourceStream.Stream(document, 0, 0))
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    stream.CopyTo(memoryStream);
                    byte[] bytes = memoryStream.ToArray();

                    _appointmentMessage.Attachments.Add(new ItemAttachment
                    {
                        Content = bytes,
                        FileName = document.FileName,
                        IsInline = false,
                        MessageType = MessageType.Attachment
                    });
                }
            }
        }
        catch (Exception ex)
        {
            // The exception is logged and swallowed, so the appointment is still exported without
            // this file.
            log.Warn("Skipping file attachment for FileId: " + attachment.FileId + ": " + ex.Message);
            return;
        }
    }

    /// <summary>
    ///     Sets the recurrence property for item.
    /// </summary>
    /// <param name="instances">All instances of the event, including the seed (first) appointment.</param>
    private void SetRecurrence(List<Event> instances)
    {
        // With no occurrences the recurrence rule is left untouched, and no newline is added.
        if (instances == null || instances.Count <= 0)
        {
            return;
        }

        StringBuilder sb = new StringBuilder();

        List<DateTime> cancelDates = new List<DateTime>();
        DateTime? modifyDate;
        List<DateTime> modifyDates = new List<DateTime>();

        foreach (Event instance in instances)
        {
            // A cancelled occurrence adds only its original start to the cancel list.
            if (ConstantsHelper.GOOGLE_EVENT_CANCELED.Equals(instance.Status))
            {
                modifyDate = instance.OriginalStartTime.DateTime;
                if (modifyDate != null)
                {
                    cancelDates.Add(modifyDate.Value);
                }
            }
            else
            {
                // A kept occurrence is cancelled at its original time and added back at its
                // current start; one moved from 10:00 to 11:00 gives Cancel 10:00 and Modify
                // 11:00, and an unmoved one appears in both lists with the same time.
                modifyDate = instance.OriginalStartTime.DateTime;
                if (modifyDate != null)
                {
                    cancelDates.Add(modifyDate.Value);
                }
                modifyDate = instance.Start.DateTime;
                if (modifyDate != null)
                {
                    modifyDates.Add(modifyDate.Value);
                }
            }
        }

        // Sorting gives each line ascending dates whatever the order of the input list.
        cancelDates.Sort();
        modifyDates.Sort();

        // Each list becomes one line such as "Cancel Dates: t1;t2", with each date formatted by
        // GetZTime.
        if (cancelDates.Count > 0)
        {
            sb.Append("Cancel Dates: ");
            sb.AppendLine(
                string.Join(
                    ";",
                    cancelDates.Select(d => d.GetZTime())));
        }
        if (modifyDates.Count > 0)
        {
            sb.Append("Modify Dates: ");
            sb.AppendLine(
                string.Join(
                    ";",
                    modifyDates.Select(d => d.GetZTime())));
        }
        // Makes the appended lines start on their own line after the existing rule.
        if (!_appointmentMessage.RecurranceRule.EndsWith(Environment.NewLine))
        {
            _appointmentMessage.RecurranceRule = string.Concat(_appointmentMessage.RecurranceRule, Environment.NewLine);
        }
        _appointmentMessage.RecurranceRule = string.Concat(_appointmentMessage.RecurranceRule, sb.ToString());
    }

    /// <summary>
    ///     Populates the object with data from the raw MIME representation provided.
    /// </summary>
    /// <param name="rawMime">Byte array of the raw MIME data representing this email message.</param>
    /// <param name="folderNames">Collection of folder that this message belongs to</param>
    /// <param name="statistics">USer importExportStatistics containing basic Information about this mime message</param>
    /// <param name="exportApi"></param>
    /// <param name="isChat"></param>
    /// <returns>True if the message was valid and loaded.</returns>
    public bool ExportMessage(byte[] rawMime, List<string> folderNames, UserStatistics statistics,
        GoogleExportEmailApi exportApi, bool isChat)
    {
        // Starts the try count at 0.
        return ExportMessage(rawMime, folderNames, statistics, exportApi, isChat, 0);
    }

    /// <summary>
    ///     Populates the object with data from the raw MIME representation provided.
    /// </summary>
    /// <param name="rawMime">Byte array of the raw MIME data representing this email message.</param>
    /// <param name="folderNames">Collection of folder that this message belongs to</param>
    /// <param name="statistics">USer importExportStatistics containing basic Information about this mime message</param>
    /// <param name="exportApi"></param>
    /// <param name="isChat"></param>
    /// <param name="requestTryCount"></param>
    /// <returns>True if the message was valid and loaded.</returns>
    public bool ExportMessage(byte[] rawMime, List<string> folderNames, UserStatistics statistics,
        GoogleExportEmailApi exportApi, bool isChat, int requestTryCount)
    {
        try
        {
            log.Debug("Loading Email Item Message Raw MIME data for item: " + _messageId);
            // Each attempt builds a fresh message from rawMime, so state from a failed attempt is
            // replaced.
            _emailMessage = new InternalMailMessage(_configuration, _userId)
            {
                Id = _messageId,
                MessageId = _messageId,
                UserId = _userId,
                IsChat = isChat
            };

            // Parse the raw MIME data into the object
            _emailMessage.SetFromMimeBytes(rawMime);

            List<string> mappedFolderNames;
            // Only Pop3 and GMailV1Api are handled; any other value throws and then goes through
            // the retry filter below.
            switch (exportApi)
            {
                case GoogleExportEmailApi.Pop3:
                {
                    // An X-GMAIL-THREAD value of "unread" sets IsRead to false; when the header is
                    // absent IsRead keeps its default.
                    string mailRead = _emailMessage.GetHeaderField("X-GMAIL-THREAD");
                    if (mailRead != null)
                    {
                        _emailMessage.IsRead = !mailRead.Equals("unread", StringComparison.InvariantCultureIgnoreCase);
                    }
                    // Labels are matched by exact, case-sensitive name through List.Contains.
                    _emailMessage.IsDraft = folderNames.Contains("DRAFT");
                    _emailMessage.IsFlagged = folderNames.Contains("STARRED");
                    _emailMessage.IsInbox = folderNames.Contains("INBOX");
                    _emailMessage.IsSent = folderNames.Contains("SENT");
                    _emailMessage.IsTrash = folderNames.Contains("TRASH");

                    // Strips these Gmail and transport headers from the exported message after its
                    // flags have been read.
                    _emailMessage.RemoveHeaderField("X-GM-LABELS");
                    _emailMessage.RemoveHeaderField("X-Gmail-Received");
                    _emailMessage.RemoveHeaderField("X-GMAIL-THREAD");
                    _emailMessage.RemoveHeaderField("X-GM-UID");
                    _emailMessage.RemoveHeaderField("Content-Transfer-Encoding");
                    _emailMessage.RemoveHeaderField("Envelope-to");
                    _emailMessage.RemoveHeaderField("X-Forwarded-For");
                    _emailMessage.RemoveHeaderField("X-MailFrom");
                    _emailMessage.RemoveHeaderField("X-Gmail-Original-Message-ID");

                    // Pop3 labels go through the legacy mapping, and V1 labels go through
                    // GetFolderNames.
                    mappedFolderNames = LabelFolderMapper.GetLegacyFolderNames(folderNames);
                }

                    break;
                case GoogleExportEmailApi.GMailV1Api:
                {
                    // Read is the absence of UNREAD; labels ["INBOX", "UNREAD", "Work"] give
                    // IsRead false and IsInbox true.
                    _emailMessage.IsRead = !folderNames.Contains("UNREAD");
                    _emailMessage.IsDraft = folderNames.Contains("DRAFT");
                    _emailMessage.IsFlagged = folderNames.Contains("STARRED");
                    _emailMessage.IsInbox = folderNames.Contains("INBOX");
                    _emailMessage.IsSent = folderNames.Contains("SENT");
                    _emailMessage.IsTrash = folderNames.Contains("TRASH");
                    mappedFolderNames = LabelFolderMapper.GetFolderNames(folderNames);
                }
                    break;
                default:
                    throw new ArgumentOutOfRangeException("exportApi");
            }

            // The first mapped name becomes the folder and is also added as a label along with the
            // rest; with no mapped names, FolderName keeps its default.
            if (mappedFolderNames.Count > 0)
            {
                _emailMessage.FolderName = mappedFolderNames[0];
                foreach (string folderName in mappedFolderNames)
                {
                    _emailMessage.AddLabel(folderName);
                }
            }

            // When attachments are not migrated, the message can be tagged with the configured
            // label before they are dropped, but only if both label settings are set.
            if (!_configuration.MigrateAttachments)
            {
                if (_configuration.LabelModifiedMessages &&
                    !string.IsNullOrEmpty(_configuration.ModifiedMessagesLabel))
                {
                    _emailMessage.AddLabel(_configuration.ModifiedMessagesLabel);
                }
                _emailMessage.DropAttachments();
            }

            // A message failing the required-field check is skipped with false, and no statistics
            // are posted.
            if (!CheckRequiredFields(_emailMessage, defaultDomain: _configuration.GoogleExportDomain, isDistributedList: false))
            {
                return false;
            }

            PostProcessMessage(statistics, _user, isSent: false);

            return true;
        }
        catch (Exception ex) when (IsNonRetryableException(ex, requestTryCount, 2))
        {
            // IsNonRetryableException, given the try count and a limit of 2, decides in the when
            // filter whether to rethrow here instead of retrying.
            log.Warn(
                ex,
                "Skipping mail item: " + _messageId + ":" + ex.Message + ". No more retry. Max reached.");
            throw;
        }
        catch (Exception ex)
        {
            log.Warn(
                ex,
                "Skipping mail item: " + _messageId + ":" + ex.Message + ". Trying Again...");
            // Retries with the original raw bytes and labels, and the count rises by one each
            // time.
            return ExportMessage(rawMime, folderNames, statistics, exportApi, isChat, requestTryCount + 1);
        }
    }
}
