/*
 * Converts one GroupWise COM message into the migration's internal mail, task or appointment
 * model. The constructor classifies the item by its containing folder type and class-name prefix.
 * The caller then invokes the matching public Process method, which fills one of the base-class
 * result fields (_emailMessage, _taskMessage or _appointmentMessage). Mail is taken from
 * server-generated MIME, then from the embedded Mime.822 attachment, and otherwise rebuilt from
 * GroupWise fields; attached messages are exported by nested instances of this class. COM objects
 * fetched along the way are released in finally blocks, Dispose releases the typed views kept in
 * fields, and failed conversions are retried by the methods calling themselves with a higher retry
 * count.
 */
using mireza.Common;
using mireza.Migration.Core;
using Interop.GroupwareTypeLibrary;
using NLog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace mireza.Migration.GroupWise
{
    using Logger = NLog.Logger;
    using FlagStatus = Independentsoft.Exchange.FlagStatus;

    /// <summary>
    /// Works with state inherited from ItemExporterBase (_configuration, _user, _userId,
    /// _folderName, _messageId, _messageType and the result fields), none of which is declared
    /// here. The Process methods also keep typed casts of the message in fields, so the caller must
    /// dispose the instance after processing.
    /// </summary>
    internal class GroupWiseItemExporter : ItemExporterBase, IDisposable
    {
        /// <summary>
        /// Value returned by the debugging getters at the end of the class when reading a COM
        /// property throws.
        /// </summary>
        public const string StrUnknown = "Unknown";
        /// <summary>
        /// Compared exactly (case-sensitive) with the message ViewName in the constructor; a match
        /// sets _isPosted, which later makes the appointment count as owned by the user.
        /// </summary>
        public const string StrPostedAppointment = "Posted Appointment";

        // Attachment of type message, first attachment is message itself, we dont want this
        public const string StrMimeAttachment = "Mime.822";
        /// <summary>
        /// File name skipped by AddItemAttachments, compared without regard to case, together with
        /// the Mime.822 name.
        /// </summary>
        public const string StrCalendarAttachment = "TEXT.CALENDAR";

        /// <summary>
        /// Used in two places: GetMessageFromMimeAttachment treats a Mime.822 attachment smaller
        /// than this many bytes as absent, and ProcessMailMessage passes it to
        /// IsNonRetryableException together with the retry count.
        /// </summary>
        private const int MimeMessageTooSmall = 2;

        private static readonly Logger _logger = LogManager.GetLogger("GroupWiseItemExporter");

        /// <summary>
        /// The message as passed in; _appointment, _task and _note below are casts of this same COM
        /// object made by the Process methods.
        /// </summary>
        private Message2 _message;
        private Appointment6 _appointment;

        /// <summary>
        /// Assigned only by ProcessTaskTask; stays null for any other kind of item.
        /// </summary>
        private Task5 _task;
        /// <summary>
        /// Assigned only by ProcessNoteMessage; stays null for any other kind of item.
        /// </summary>
        private Note7 _note;
        /// <summary>
        /// Folder type of the folder holding the item; it decides task classification in the
        /// constructor, the calendar name for appointments and notes, and the mail folder flags in
        /// SetFolderType.
        /// </summary>
        private readonly FolderTypeConstants _containingFolderType;

        /// <summary>
        /// Each typed field is handed to the release helper separately because it is a different
        /// interface reference on the message; fields that were never assigned are still null when
        /// passed.
        /// </summary>
        public void Dispose()
        {
            ComObjectReleaseUtil.Release(ref _message);
            ComObjectReleaseUtil.Release(ref _appointment);
            ComObjectReleaseUtil.Release(ref _task);
            ComObjectReleaseUtil.Release(ref _note);
        }

        /// <summary>
        /// When set, mail is marked as archive and its folder is chosen by the configured
        /// GroupWiseArchiveNaming mode instead of the plain folder mapping.
        /// </summary>
        private readonly bool _isArchive;

        /// <summary>
        /// Makes SetFolderType mark non-sent mail as inbox even when the direct container is not
        /// itself the mailbox folder.
        /// </summary>
        private readonly bool _insideMailbox;

        /// <summary>
        /// Makes SetFolderType clear both the sent and inbox flags as its last step.
        /// </summary>
        private readonly bool _insideCabinet;

        /// <summary>
        /// Set for GW.MESSAGE.NOTE classes; routes the public ProcessAppointmentMessage to
        /// ProcessNoteMessage.
        /// </summary>
        private readonly bool _isNote;

        private readonly bool _isPosted;

        /// <summary>
        /// Also used by AddAttachments to build nested exporters for attached messages, which pass
        /// on the parent's folder name, folder type and archive, mailbox and cabinet flags.
        /// Example: an item of class GW.MESSAGE.MAIL found in a task folder is typed Task, while
        /// the same class elsewhere is typed Email.
        /// </summary>
        public GroupWiseItemExporter(Configuration configuration, Message2 message, string messageId,
            string folderName, UserConfiguration userConfiguration,
            FolderTypeConstants containingFolderType, bool isArchive,
            bool insideMailbox, bool insideCabinet) :
            base(configuration)
        {
            _message = message;
            _user = userConfiguration;
            _folderName = folderName;
            _userId = userConfiguration.ImportName;
            _messageId = messageId;
            _containingFolderType = containingFolderType;
            _insideMailbox = insideMailbox;
            _insideCabinet = insideCabinet;

            _logger.Debug(@"Creating exporter from Message with Id: {0}, Raw Id: {1}, Class: {2}, Box: {3}, Subject: {4}", _messageId, _message.MessageID, _message.ClassName, _message.BoxType, _message.Subject?.PlainText);

            // The folder-type test comes before any class test, so every item in a task folder is
            // a Task whatever its class; the remaining tests match on class-name prefixes.
            if (_containingFolderType.Equals(FolderTypeConstants.FolderTypeTask)
                    || _message.ClassName.StartsWith("GW.MESSAGE.TASK"))
            {
                _messageType = MessageType.Task;
            }
            else if (_message.ClassName.StartsWith("GW.MESSAGE.MAIL"))
            {
                _messageType = MessageType.Email;
            }
            else if (_message.ClassName.StartsWith("GW.MESSAGE.APPOINTMENT"))
            {
                _messageType = MessageType.Appointment;
                // Only appointments can be posted; the check runs once here and its result is read
                // by ProcessAppointmentMessage.
                if (StrPostedAppointment.Equals(_message.ViewName))
                {
                    _isPosted = true;
                }
            }
            else if (_message.ClassName.StartsWith("GW.MESSAGE.NOTE"))
            {
                // Notes have no message type of their own; they are exported as all-day
                // appointments through the _isNote flag.
                _messageType = MessageType.Appointment;
                _isNote = true;
            }
            else
            {
                _messageType = MessageType.Unknown;
            }

            _isArchive = isArchive;
        }

        /// <summary>
        /// Starts the task export at retry count zero. Returns true only when _taskMessage has been
        /// filled and its end date passes the task date filter.
        /// </summary>
        public bool ProcessTaskMessage()
        {
            return ProcessTaskMessage(0);
        }

        /// <summary>
        /// Hidden items and items in the sent box are rejected before any conversion. On an
        /// exception the whole method runs again with retryCount + 1; because the test is
        /// retryCount &gt; 4, attempts run with counts 0 to 5, so the sixth failure is logged and
        /// rethrown. A new InternalTask is created on every attempt.
        /// </summary>
        private bool ProcessTaskMessage(int retryCount)
        {
            if (_message.Hidden)
            {
                _logger.Debug("Task with ID: " + _messageId + ", is hidden, not processing");
                return false;
            }

            if (_message.BoxType == MessageBoxTypeConstants.Sent)
            {
                _logger.Debug("Task with ID: " + _messageId + ", is in sent items, not processing");
                return false;
            }

            try
            {
                _logger.Debug("Task has class: " + _message.ClassName);

                _taskMessage = new InternalTask(_configuration, _userId) { Id = _messageId };

                // Mail-class items only reach this method through the task-folder rule in the
                // constructor; they are converted only when the import platform is G. Every other
                // class returns false without conversion.
                if (_message.ClassName.StartsWith("GW.MESSAGE.MAIL") && _configuration.MigrationPlatformImport == MigrationPlatformImport.G)
                {
                    ProcessTaskMail();
                }
                else if (_message.ClassName.StartsWith("GW.MESSAGE.TASK"))
                {
                    ProcessTaskTask();
                }
                else
                {
                    return false;
                }

                // Checked again after conversion because the inner methods only stop filling
                // fields when the filter fails; without this check an out-of-range task would
                // still be reported as exported.
                if (!TaskFilter.CheckTaskDateIsInRange(_configuration, _taskMessage.EndDate, _messageId))
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                if (retryCount > 4)
                {
                    _logger.Warn(ex, "Unexpected exception processing task. Message is: " + ex.Message);
                    throw;
                }

                _logger.Warn(ex, "Unexpected exception processing task. Message is: " + ex.Message + ". Export will be retried.");
                return ProcessTaskMessage(retryCount + 1);
            }
        }

        /// <summary>
        /// Reads checklist data through the Mail7 interface and copies it into _taskMessage. Due
        /// date, title, completion, body, the G3-only values and attachments are taken in that
        /// order.
        /// </summary>
        private void ProcessTaskMail()
        {
            var task = (Mail7)_message;
            _logger.Debug("Processing Mail task with ID: " + task.MessageID + " and subject " + task.Subject.PlainText);

            // The GroupWise no-due-date value from DateTimeUtility is compared so EndDate is left
            // unset instead of carrying that value.
            if (!task.ChecklistDueDate.Equals(DateTimeUtility.GroupWiseNoDueDateTime))
            {
                _taskMessage.EndDate = task.ChecklistDueDate;
            }

            // Returning here leaves the task partly filled; ProcessTaskMessage repeats the check
            // and rejects it.
            if (!TaskFilter.CheckTaskDateIsInRange(_configuration, _taskMessage.EndDate, _messageId))
            {
                return;
            }

            _taskMessage.Title = task.Subject.PlainText;
            _taskMessage.Completed = task.ChecklistCompleted;

            // Only completion maps to a status; an incomplete mail task keeps the status
            // InternalTask starts with.
            if (_taskMessage.Completed)
            {
                _taskMessage.Status = TaskStatus.Completed;
            }

            _taskMessage.TextContent = task.BodyText.PlainText;

            // Completed date and percentage exist only on the Mail8 interface and are read only
            // when the configured platform is G3 or later. A throw from either read is ignored, so
            // the task still exports with whatever was set before it.
            if (_configuration.MigrationPlatform >= MigrationPlatform.G3)
            {
                var task8 = (Mail8)task;
                try
                {
                    _taskMessage.CompletedDate = task8.ChecklistCompletedDate;
                    _taskMessage.PercentageComplete = task8.ChecklistPercentComplete;
                }
                catch (Exception)
                { }
            }

            // AddItemAttachments copies attachments only when the configuration allows attachments
            // for non-appointment items.
            var m2 = (Message2)task;
            AddItemAttachments(_taskMessage, m2);
        }

        /// <summary>
        /// Same flow as ProcessTaskMail but on the Task5 interface, adding the private flag, one
        /// category and an in-progress status. The cast is kept in _task so Dispose releases it.
        /// </summary>
        private void ProcessTaskTask()
        {
            _task = (Task5)_message;
            _logger.Debug("Processing task with ID: " + _task.MessageID + " and subject " + _task.Subject.PlainText);

            if (!_task.ChecklistDueDate.Equals(DateTimeUtility.GroupWiseNoDueDateTime))
            {
                _taskMessage.EndDate = _task.ChecklistDueDate;
            }

            if (!TaskFilter.CheckTaskDateIsInRange(_configuration, _taskMessage.EndDate, _messageId))
            {
                return;
            }

            _taskMessage.Title = _task.Subject.PlainText;
            _taskMessage.Completed = _task.Completed;
            _taskMessage.Private = _task.Private;

            if (_taskMessage.Completed)
            {
                _taskMessage.Status = TaskStatus.Completed;
            }
            else if (DateTime.Now >= _task.StartDate && !_taskMessage.Completed)
            {
                _taskMessage.Status = TaskStatus.InProgress;
            }

            _taskMessage.TextContent = _task.BodyText.PlainText;
            // Replaces the category list with exactly one category named after TaskCategory.
            _taskMessage.Categories = new List<ColoredCategory>()
            {
                new ColoredCategory()
                {
                    Name = _task.TaskCategory
                }
            };

            // Task8 supplies completion date and percentage from platform G3; read failures are
            // ignored as in the mail variant.
            if (_configuration.MigrationPlatform >= MigrationPlatform.G3)
            {
                var task8 = (Task8)_task;
                try
                {
                    _taskMessage.CompletedDate = task8.TaskCompletedDate;
                    _taskMessage.PercentageComplete = task8.TaskPercentComplete;
                }
                catch (Exception)
                { }
            }

            var m2 = (Message2)_task;
            AddItemAttachments(_taskMessage, m2);
        }

        /// <summary>
        /// Builds an all-day InternalAppointment from a GroupWise note, with start and end both set
        /// to the note's start date. Unlike real appointments, no recipients, categories,
        /// attachments or busy state are copied. Hidden, sent-box and out-of-range notes return
        /// false, and exceptions are retried up to six attempts like tasks.
        /// </summary>
        private bool ProcessNoteMessage(int retryCount, CalendarType calendarType)
        {
            bool Read = false;

            if (_message.Hidden)
            {
                _logger.Debug("Note with ID: " + _messageId + ", is hidden, not processing");
                return false;
            }

            if (_message.BoxType == MessageBoxTypeConstants.Sent)
            {
                _logger.Debug("Note with ID: " + _messageId + ", is in sent items, not processing");
                return false;
            }

            try
            {
                _note = (Note7)_message;

                // The date filter uses the subject text; GetText releases the FormattedText2 it is
                // given, so Subject is read again wherever it is needed.
                if (!AllowAppointmentMigration(GetText((FormattedText2)_note.Subject), _note.StartDate))
                {
                    return false;
                }

                // Read is captured before the note's other properties are read; when it was false
                // it is written back as false at the end, so an unread note is left unread.
                Read = _note.Read;

                _logger.Debug("Processing appointment with ID: " + _note.MessageID + " and subject " + _note.Subject.PlainText);

                var appt = new InternalAppointment(_configuration, _userId);

                // The main calendar is used when it is requested or when the item sits in the
                // mailbox or a user-defined folder; otherwise the folder name becomes the calendar
                // name. Example: a note in a calendar folder named "Team", processed with a
                // non-main calendar type, lands in calendar "Team".
                if (calendarType == CalendarType.MainCalendar || _containingFolderType == FolderTypeConstants.FolderTypeMailbox || _containingFolderType == FolderTypeConstants.FolderTypeUserDefined)
                {
                    appt.CalendarName = InternalCalendar.MAIN_CALENDAR;
                }
                else
                {
                    appt.CalendarName = _folderName;
                }

                appt.Id = _messageId;
                appt.UserId = _userId;

                // CommonId is derived from the GroupWise CommonMessageID by
                // InternalAppointment.GetCommonId.
                appt.CommonId = InternalAppointment.GetCommonId(_configuration, _note.CommonMessageID);

                if (_note.Sender != null)
                {
                    _logger.Debug("Setting sender information");
                    appt.FromName = _note.Sender.DisplayName;
                    appt.FromAddress = _note.Sender.EmailAddress;
                }
                else
                {
                    // With no sender the item is attributed to the migrating user: name is
                    // ImportName, a space, then FamilyName or empty, so a user without a family
                    // name gets a trailing space. The address is built from ImportName and the
                    // import domain.
                    _logger.Debug("Sender information not present, using self");
                    appt.FromName = string.Format("{0} {1}", _user.ImportName, _user.FamilyName ?? string.Empty);
                    appt.FromAddress = EmailAddressUtil.GetEmail(_user.ImportName, _configuration.ImportDomain);
                }

                _logger.Debug("Setting appointment fields");

                appt.Private = _note.Private;
                appt.Accepted = _note.Accepted;
                appt.AllDay = true;
                appt.TextContent = GetText((FormattedText2)_note.BodyText);

                appt.StartDate = _note.StartDate;
                appt.EndDate = _note.StartDate;

                appt.MessageId = _note.MessageID;
                appt.Title = GetText((FormattedText2)_note.Subject);

                if (!Read)
                {
                    _note.Read = false;
                }

                _appointmentMessage = appt;
                return true;
            }
            catch (Exception ex)
            {
                if (retryCount > 4)
                {
                    _logger.Warn(ex, "Unexpected exception processing note with ID: " + _note.MessageID + ". Message is: " + ex.Message);
                    throw;
                }

                _logger.Warn(ex, "Unexpected exception processing note with ID: " + _note.MessageID + ". Message is: " + ex.Message + ". Export will be retried.");
                return ProcessNoteMessage(retryCount + 1, calendarType);
            }
        }

        /// <summary>
        /// Public entry for calendar items; notes flagged by the constructor take the note path,
        /// everything else the appointment path, both starting at retry count zero.
        /// </summary>
        public bool ProcessAppointmentMessage(CalendarType calendarType)
        {
            if (_isNote)
            {
                return ProcessNoteMessage(0, calendarType);
            }

            return ProcessAppointmentMessage(0, calendarType);
        }

        /// <summary>
        /// Fills _appointmentMessage from the Appointment6 view of the message, including owner
        /// status, all-day flag, recipients, categories, free/busy state and attachments. Returns
        /// false for hidden, sent-box or out-of-range items and retries on exceptions, rethrowing
        /// after the sixth failed attempt.
        /// </summary>
        private bool ProcessAppointmentMessage(int retryCount, CalendarType calendarType)
        {
            if (_message.Hidden)
            {
                _logger.Debug("Appointment with ID: " + _messageId + ", is hidden, not processing");
                return false;
            }

            if (_message.BoxType == MessageBoxTypeConstants.Sent)
            {
                _logger.Debug("Appointment with ID: " + _messageId + ", is in sent items, not processing");
                return false;
            }

            try
            {
                _appointment = (Appointment6)_message;

                if (!AllowAppointmentMigration(GetText((FormattedText2)_appointment.Subject), _appointment.StartDate))
                {
                    return false;
                }

                // Captured before other reads so that an unread appointment can be set back to
                // unread at the end.
                var read = _appointment.Read;

                _logger.Debug("Processing appointment with ID: {0} and subject {1}, and view name: {2}",
                    _appointment.MessageID, _appointment.Subject.PlainText, _appointment.ViewName);

                var appt = new InternalAppointment(_configuration, _userId);

                if (calendarType == CalendarType.MainCalendar
                    || _containingFolderType == FolderTypeConstants.FolderTypeMailbox
                    || _containingFolderType == FolderTypeConstants.FolderTypeUserDefined)
                {
                    appt.CalendarName = InternalCalendar.MAIN_CALENDAR;
                }
                else
                {
                    appt.CalendarName = _folderName;
                }

                appt.Id = _messageId;
                appt.UserId = _userId;

                if (_appointment.Sender != null)
                {
                    _logger.Debug("Setting sender information");
                    appt.FromName = _appointment.Sender.DisplayName;
                    appt.FromAddress = _appointment.Sender.EmailAddress;
                }
                else
                {
                    _logger.Debug("Sender information not present, using self");
                    appt.FromName = string.Format("{0} {1}", _user.ImportName == null ? _user.ImportName : _user.ImportName, _user.FamilyName == null ? string.Empty : _user.FamilyName);
                    appt.FromAddress = EmailAddressUtil.GetEmail(_user.ImportName, _configuration.ImportDomain);
                }

                // Posted appointments are always owned by the user. Otherwise ownership is decided
                // by IsAppointmentOwner comparing the sender address with the parent folder owner
                // address; if sender, parent or owner is null, IsOwner keeps its default.
                if (_isPosted)
                {
                    _logger.Debug("Permitting owner migration as appointment is posted");
                    appt.IsOwner = true;
                }
                else if (_appointment.Sender != null && _appointment.Parent != null && _appointment.Parent.Owner != null)
                {
                    appt.IsOwner = IsAppointmentOwner(_appointment.Sender.EmailAddress, _appointment.Parent.Owner.EmailAddress);
                }

                _logger.Debug("Setting appointment fields");

                appt.Private = _appointment.Private;
                appt.Accepted = _appointment.Accepted;

                // The all-day flag is read through Appointment7 only from platform G2012; on
                // earlier platforms it is never set, and a failed cast or read only logs a
                // warning.
                if (_configuration.MigrationPlatform >= MigrationPlatform.G2012)
                {
                    try
                    {
                        var appt7 = (Appointment7)_appointment;
                        appt.AllDay = appt7.AllDay;
                    }
                    catch (Exception ex)
                    {
                        _logger.Warn("Unable to set appointment all day flag. Do you have the correct GroupWise version set?. Message is: " + ex.Message);
                    }
                }

                appt.TextContent = GetText((FormattedText2)_appointment.BodyText);
                appt.Duration = _appointment.Duration;
                appt.EndDate = _appointment.EndDate;

                // Same CommonId derivation as notes, so copies of one meeting found in different
                // mailboxes share it.
                appt.CommonId = InternalAppointment.GetCommonId(_configuration, _appointment.CommonMessageID);

                appt.MessageId = _appointment.MessageID;
                appt.Reminder = _appointment.AlarmSet;
                appt.ReminderTime = _appointment.AlarmReminderMinutes;
                appt.StartDate = _appointment.StartDate;
                appt.Title = GetText((FormattedText2)_appointment.Subject);
                appt.Location = _appointment.Place;

                // Adds every expanded recipient as a To address whatever its target type; the
                // returned flag is not used here.
                AddRecipients(appt);

                // Must run after _appointment is assigned, because SetAppointmentCategories reads
                // the categories from that field.
                SetAppointmentCategories(appt);

                // Busy and tentative show the time as busy; free and out-of-office do not; any
                // other block type shows busy with an unknown free/busy type.
                switch (_appointment.BusyType)
                {
                    case TimeBlockConstants.tbBusy:
                        appt.FreeBusyType = FreeBusyType.Busy;
                        appt.ShowBusy = true;
                        break;

                    case TimeBlockConstants.tbFree:
                        appt.FreeBusyType = FreeBusyType.Free;
                        appt.ShowBusy = false;
                        break;

                    case TimeBlockConstants.tbTentative:
                        appt.FreeBusyType = FreeBusyType.Tentative;
                        appt.ShowBusy = true;
                        break;

                    case TimeBlockConstants.tbOOO:
                        appt.FreeBusyType = FreeBusyType.OutOfOffice;
                        appt.ShowBusy = false;
                        break;

                    default:
                        appt.ShowBusy = true;
                        appt.FreeBusyType = FreeBusyType.Unknown;
                        break;
                }

                var m2 = (Message2)_appointment;
                // Attachments are copied only when the configuration allows appointment
                // attachments.
                AddItemAttachments(appt, m2);

                if (!read)
                {
                    _appointment.Read = false;
                }

                _appointmentMessage = appt;
                return true;
            }
            catch (Exception ex)
            {
                if (retryCount > 4)
                {
                    _logger.Warn(ex, "Unexpected exception processing appointment with ID: " + _appointment.MessageID + ". Message is: " + ex.Message);
                    throw;
                }

                _logger.Warn(ex, "Unexpected exception processing appointment with ID: " + _appointment.MessageID + ". Message is: " + ex.Message + ". Export will be retried.");
                return ProcessAppointmentMessage(retryCount + 1, calendarType);
            }
        }

        /// <summary>
        /// Wraps the shared appointment date filter, always passing an empty string as its fourth
        /// argument.
        /// </summary>
        private bool AllowAppointmentMigration(string title, DateTime startDate)
        {
            var result = AppointmentFilter.CheckAppointmentDateIsInRange(_configuration, _messageId, title, string.Empty, startDate);
            return result;
        }

        /// <summary>
        /// Copies binary attachments of a task or appointment into the internal item. Attachments
        /// larger than the maximum message size for this kind of user, and the calendar and MIME
        /// pseudo-files, are skipped. A failure on one attachment is logged and the loop moves on;
        /// a failure obtaining the collection is logged and the item keeps any attachments already
        /// added.
        /// </summary>
        private void AddItemAttachments(InternalRepeatingItem internalItem, Message2 message)
        {
            Attachments attachments = null;
            try
            {
                // The argument tells the configuration whether the item is an appointment, so
                // tasks and appointments can be allowed separately.
                if (!_configuration.MigrateAppointmentAttachments(internalItem is InternalAppointment))
                {
                    _logger.Debug("Ignore extract/adding attachments");
                    return;
                }

                attachments = message.Attachments;
                if (attachments.Count > 0)
                {
                    _logger.Debug(string.Format("Adding {0} attachments to item from message: {1}", attachments.Count, message.MessageID));

                    // The GroupWise collection is indexed from 1, so with Count = 3 the loop
                    // visits items 1, 2 and 3.
                    for (var i = 1; i < attachments.Count + 1; i++)
                    {
                        Attachment2 attachment = null;
                        try
                        {
                            attachment = (Attachment2)attachments.Item(i);

                            if (attachment != null &&
                                attachment.ObjType.Equals(AttachmentTypeConstants.ftBinAttachment))
                            {
                                if (attachment.AttachmentSize > _configuration.GetMaxMessageSize(_user.IsGroupOrPublicFolder()))
                                {
                                    _logger.Warn("Skipping attachment from item Id, attachment is too big: {0}, {1}, {2}, {3}",
                                        attachment.Parent.Parent.MessageID,
                                        attachment.ObjType,
                                        attachment.fileName,
                                        attachment.AttachmentSize);
                                    // Continue still runs the finally below, so skipped
                                    // attachments are released too.
                                    continue;
                                }

                                _logger.Debug("Checking attachment from message Id: {0}, {1}, {2}",
                                    attachment.Parent.Parent.MessageID,
                                    attachment.ObjType,
                                    attachment.fileName);

                                // Names are compared without regard to case, so "mime.822" and
                                // "text.calendar" are also excluded.
                                if (!StrCalendarAttachment.Equals(attachment.fileName, StringComparison.InvariantCultureIgnoreCase) &&
                                    !StrMimeAttachment.Equals(attachment.fileName, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    _logger.Debug(string.Format("Adding {0} attachment to item, {1}", attachment.ObjType, attachment.fileName));

                                    internalItem.Attachments.Add(new ItemAttachment
                                    {
                                        FileName = attachment.fileName,
                                        IsInline = false,
                                        Content = ReadAttachment(attachment)
                                    });
                                }
                            }
                            else
                            {
                                _logger.Debug(string.Format("Skipping attachment {0}, {1}", attachment.ObjType, attachment.fileName));
                            }
                        }
                        catch (Exception ex)
                        {
                            // Logs the 1-based index of the failing attachment and goes on with
                            // the next.
                            _logger.Warn(string.Format("Unable to add attachment {0}. Message is: {1}", i, ex.Message));
                        }
                        finally
                        {
                            ComObjectReleaseUtil.Release(ref attachment);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Warn("Unable to add attachments. Message is: " + ex.Message);
            }
            finally
            {
                ComObjectReleaseUtil.Release(ref attachments);
            }
        }

        /// <summary>
        /// Public entry for mail: applies the date-range check and treats the message as top-level,
        /// starting at retry count zero.
        /// </summary>
        public bool ProcessMailMessage(UserStatistics statistics)
        {
            return ProcessMailMessage(statistics, false, false, 0);
        }

        /// <summary>
        /// Unlike tasks and calendar items, sent-box mail is not rejected here; it is exported and
        /// marked sent by SetFolderType. ignoreDateRange and attached are true only when
        /// AddAttachments exports an attached message.
        /// </summary>
        private bool ProcessMailMessage(UserStatistics statistics, bool ignoreDateRange, bool attached, int retryCount)
        {
            if (_message.Hidden)
            {
                _logger.Debug("Message with ID: " + _messageId + ", is hidden, not processing");
                return false;
            }

            try
            {
                _logger.Debug("Processing email message with ID: {0}, Raw ID: {1}, Attached: {2}, Subject: {3}, Attachments State: {4}, Recipients State: {5}, BodyText State: {6}",
                    _messageId,
                    _message.MessageID,
                    attached,
                    _message.Subject.PlainText,
                    _message.DownloadStatus.AttachmentsState,
                    _message.DownloadStatus.RecipientsState,
                    _message.DownloadStatus.BodyTextState);

                // A new InternalMailMessage is created on each attempt, so a retry does not keep
                // state from a failed run.
                _emailMessage = new InternalMailMessage(_configuration, _userId) { Id = _messageId, UserId = _userId, IsRead = _message.Read };

                _emailMessage.MessageId = _message.MessageID;

                // Deleted messages go to the trash and receive no folder flags or category labels.
                if (_message.Deleted)
                {
                    _emailMessage.IsTrash = true;
                }
                else
                {
                    // Archive modes: Folder puts the item in the configured archive folder,
                    // FolderType uses the normal folder mapping, FolderAndLabel uses the mapping
                    // and adds the archive name as a label; any other mode sets only IsArchive.
                    if (_isArchive)
                    {
                        _emailMessage.IsArchive = true;
                        if (_configuration.GroupWiseArchiveNaming == GroupWiseArchiveNaming.Folder)
                        {
                            _emailMessage.FolderName = _configuration.GroupWiseArchiveName;
                        }
                        else if (_configuration.GroupWiseArchiveNaming == GroupWiseArchiveNaming.FolderType)
                        {
                            SetFolderType(_emailMessage);
                        }
                        else if (_configuration.GroupWiseArchiveNaming == GroupWiseArchiveNaming.FolderAndLabel)
                        {
                            SetFolderType(_emailMessage);
                            _emailMessage.AddLabel(_configuration.GroupWiseArchiveName);
                        }
                    }
                    else
                    {
                        SetFolderType(_emailMessage);
                    }

                    if (_configuration.CategoryLabels)
                    {
                        SetCategories(_emailMessage);
                    }
                }

                // Only high priority is turned into a flag; other priorities leave IsFlagged
                // unchanged.
                if (_message.Priority == MessagePriorityConstants.tgwHigh)
                {
                    _emailMessage.IsFlagged = true;
                }

                // downloadMime starts as Unknown, so each source that is disabled or fails leaves
                // it non-OK and the next source is tried: server MIME (enabled and platform G3 or
                // later), then the Mime.822 attachment (when attachments are migrated), then a
                // rebuild from GroupWise fields.
                var downloadMime = MimeMessageStatus.Unknown;
                if (_configuration.GroupWiseServerMimeGeneration && _configuration.MigrationPlatform >= MigrationPlatform.G3)
                {
                    downloadMime = GetMessageFromServerMime(downloadMime);
                }

                if (downloadMime != MimeMessageStatus.OK)
                {
                    if (_configuration.MigrateAttachments)
                    {
                        downloadMime = GetMessageFromMimeAttachment(_emailMessage);
                    }
                }

                if (downloadMime != MimeMessageStatus.OK)
                {
                    _logger.Debug(@"Message with ID: {0} and Subject: {1}. Could not obtain message from Mime attachment, creating from GroupWise message", _messageId, ((FormattedText2)_message.Subject).Unicode);

                    // TooLarge comes only from GetMessageFromMimeAttachment and asks the rebuild
                    // to replace the body with a notice when ModifyMessages is on.
                    if (downloadMime == MimeMessageStatus.TooLarge)
                    {
                        GetMessageFromGroupWiseMessage(_emailMessage, true);
                    }
                    else
                    {
                        GetMessageFromGroupWiseMessage(_emailMessage, false);
                    }

                    // Attachments are added only for rebuilt messages; the MIME paths skip
                    // AddAttachments.
                    if (_configuration.MigrateAttachments)
                    {
                        AddAttachments(_emailMessage);
                    }

                    // Bodies are read after AddAttachments because it can set the HTML body from a
                    // text.htm attachment and merge attached messages.
                    var body = _emailMessage.GetPlainTextBody();
                    var htmlBody = _emailMessage.GetHtmlBody();

                    ApplyTurkishFix(_emailMessage, body, htmlBody);
                }

                // Set for every path, replacing whatever EmailDate held after a MIME load, with
                // the creation time converted to UTC.
                _emailMessage.EmailDate = _message.CreationDate.ToUniversalTime();

                SetCheckListInfo(_emailMessage);

                // A message that fails the required-field check is dropped only when the date
                // range is not ignored; attached messages continue past this point.
                if (!CheckRequiredFields(_emailMessage, _configuration.ImportDomain) && !ignoreDateRange)
                {
                    return false;
                }

                PostProcessMessage(statistics, _user, false);

                // Restores the unread state captured when _emailMessage was created.
                if (!_emailMessage.IsRead)
                {
                    _message.Read = false;
                }

                return true;
            }
            catch (Exception ex) when (IsNonRetryableException(ex, retryCount, MimeMessageTooSmall))
            {
                _logger.Warn(ex, "Unexpected exception processing message with ID: " + _messageId + ". Message is: " + ex.Message + ". Export will not be retried.");
                throw;
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Unexpected exception processing message with ID: " + _messageId + ". Message is: " + ex.Message + ". Export will be retried.");
                return ProcessMailMessage(statistics, ignoreDateRange, attached, retryCount + 1);
            }
        }

        /// <summary>
        /// Asks GroupWise to write the whole message as MIME to a temporary file through
        /// Mail8.GetMIME, then loads those bytes into _emailMessage. If no file appears the
        /// incoming status (Unknown from the caller) is returned unchanged; a load gives OK or
        /// Failed, and any exception gives Failed.
        /// </summary>
        private MimeMessageStatus GetMessageFromServerMime(MimeMessageStatus status)
        {
            string tempPath = _configuration.StorageContext.GetTempFileName(_configuration.ApplicationName);

            FormattedText2 subjectFormatted = null;
            string logSubject = string.Empty;

            try
            {
                subjectFormatted = (FormattedText2)_message.Subject;
                logSubject = subjectFormatted.Unicode;

                //  Retrieves an entire MIME message from a Mail Message object. 
                //  The message can be returned as a GroupWise MIME 822 attachment or an Exchange MIME 284 attachment. 
                //  A message with encrypted attachments will have those attachments excluded from the returned MIME message.

                var mail = (Mail8)_message;

                _logger.Debug(@"Message with ID: {0} and Subject: {1}. Attempting to generate MIME message on the server", _messageId, logSubject);

                mail.GetMIME(tempPath);

                if (File.Exists(tempPath))
                {
                    // OK only when SetFromMimeBytes accepts the bytes; otherwise Failed, and the
                    // caller moves on to the next source.
                    status = _emailMessage.SetFromMimeBytes(File.ReadAllBytes(tempPath)) ? MimeMessageStatus.OK : MimeMessageStatus.Failed;
                }

                _logger.Debug(@"Message with ID: {0} and Subject: {1}. Server MIME generation status: {2}", _messageId, logSubject, status);
            }
            catch (Exception ex)
            {
                _logger.Warn(@"Message with ID: {0} and Subject: {1}. Server MIME generation failed: {2}", _messageId, logSubject, ex.Message);
                status = MimeMessageStatus.Failed;
            }
            finally
            {
                ComObjectReleaseUtil.Release(ref subjectFormatted);

                // The temporary file is deleted whatever happened above, including when GetMIME
                // threw after creating it.
                if (File.Exists(tempPath))
                {
                    File.Delete(tempPath);
                }
            }

            return status;
        }

        /// <summary>
        /// When either body contains one of these four letters, which exist in ISO-8859-9 (Latin-5)
        /// but not in Latin-1, the message charset is switched to iso-8859-9 and the content is
        /// declared 8bit. The &amp;&amp; tests bind tighter than ||, so each body is tested only
        /// when it is not null.
        /// </summary>
        private static void ApplyTurkishFix(InternalMailMessage emailMessage, string body, string htmlBody)
        {
            if (body != null && body.IndexOfAny(new[] { 'Ğ', 'İ', 'ğ', 'ı' }) != -1 ||
                htmlBody != null && htmlBody.IndexOfAny(new[] { 'Ğ', 'İ', 'ğ', 'ı' }) != -1)
            {
                emailMessage.Charset = "iso-8859-9";
                emailMessage.AddHeaderField("content-transfer-encoding", "8bit");
            }
        }

        /// <summary>
        /// Sets folder flags in order: sent box wins, then mailbox (direct or via _insideMailbox)
        /// means inbox, then a cabinet container gives folder "Cabinet". A non-empty folder name
        /// then overrides FolderName for mailbox and user-defined containers, and _insideCabinet
        /// finally clears sent and inbox. Example: a sent item in a user-defined folder "Projects"
        /// inside the cabinet ends with FolderName "Projects" and neither flag set.
        /// </summary>
        private void SetFolderType(InternalMailMessage emailMessage)
        {
            if (_message.BoxType == MessageBoxTypeConstants.Sent)
            {
                emailMessage.IsSent = true;
            }
            else if (_containingFolderType == FolderTypeConstants.FolderTypeMailbox || _insideMailbox)
            {
                emailMessage.IsInbox = true;
            }
            else if (_containingFolderType == FolderTypeConstants.FolderTypeCabinet)
            {
                emailMessage.FolderName = "Cabinet";
            }

            if (((_containingFolderType == FolderTypeConstants.FolderTypeMailbox) || (_containingFolderType == FolderTypeConstants.FolderTypeUserDefined)) && !string.IsNullOrEmpty(_folderName))
            {
                emailMessage.FolderName = _folderName;
            }

            if (_insideCabinet)
            {
                emailMessage.IsSent = false;
                emailMessage.IsInbox = false;
            }
        }

        /// <summary>
        /// Maps GroupWise checklist data onto the flag fields through the Mail4 interface. Items
        /// not shown on the checklist are left untouched, and any exception is logged without
        /// stopping the export.
        /// </summary>
        private void SetCheckListInfo(InternalMailMessage emailMessage)
        {
            try
            {
                Mail4 mail = (Mail4)_message;
                if (mail.ShowOnChecklist)
                {
                    emailMessage.IsTask = true;
                    emailMessage.FlagStatus = mail.ChecklistCompleted ? FlagStatus.Complete : FlagStatus.Flagged;

                    // The no-due-date value is compared so FlagDueTime is left unset instead of
                    // receiving it.
                    if (!mail.ChecklistDueDate.Equals(DateTimeUtility.GroupWiseNoDueDateTime))
                    {
                        emailMessage.FlagDueTime = mail.ChecklistDueDate;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Warn("Unexpected exception processing task info for message with ID: {0}, Class: {1}. Message is: {2}", _messageId, _message.ClassName, ex.Message);
            }
        }

        /// <summary>
        /// Replaces appt.Categories with the appointment's GroupWise category names. The list is
        /// assigned only after all categories are read, so an exception midway leaves the previous
        /// categories and logs a warning.
        /// </summary>
        private void SetAppointmentCategories(InternalRepeatingItem appt)
        {
            Categories messageCategories = null;

            try
            {
                _logger.Debug("Message Id " + _messageId + ". SetAppointmentCategories");

                messageCategories = _appointment.Categories;

                List<ColoredCategory> customerList = new List<ColoredCategory>();

                // 1-based COM indexing; each category is released in the finally even if reading
                // its name throws.
                for (var i = 1; i < messageCategories.Count + 1; i++)
                {
                    Category category = null;
                    try
                    {
                        category = messageCategories.Item(i);
                        customerList.Add(new ColoredCategory() { Name = category.Name });
                    }
                    finally
                    {
                        ComObjectReleaseUtil.Release(ref category);
                    }
                }

                appt.Categories = customerList;
            }
            catch (Exception ex)
            {
                _logger.Warn("Unexpected exception processing appointmentcategories for message with ID: {0}, Class: {1}. Message is: {2}", _messageId, _message.ClassName, ex.Message);
            }
            finally
            {
                ComObjectReleaseUtil.Release(ref messageCategories);
            }
        }

        /// <summary>
        /// Adds each GroupWise category name as a label on the mail. Labels are added one by one,
        /// so an exception midway keeps those added so far and only logs.
        /// </summary>
        private void SetCategories(InternalMailMessage emailMessage)
        {
            Categories messageCategories = null;
            try
            {
                _logger.Debug("Message Id " + _messageId + ". SetCategories");
                messageCategories = ((Mail4)_message).Categories;

                for (var i = 1; i < messageCategories.Count + 1; i++)
                {
                    Category category = null;
                    try
                    {
                        category = messageCategories.Item(i);
                        emailMessage.AddLabel(category.Name);
                    }
                    finally
                    {
                        ComObjectReleaseUtil.Release(ref category);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Warn("Unexpected exception processing categories for message with ID: " + _messageId + ", Class: " + _message.ClassName
                            + ". Message is: " + ex.Message);
            }
            finally
            {
                ComObjectReleaseUtil.Release(ref messageCategories);
            }
        }

        /// <summary>
        /// Rebuilds headers and body from the GroupWise message when no MIME source worked:
        /// recipients, mailer, sender, body, date and subject. With oversize set and ModifyMessages
        /// on, the body is replaced by a notice that carries the exporter id.
        /// </summary>
        private void GetMessageFromGroupWiseMessage(InternalMailMessage emailMessage, bool oversize)
        {
            _logger.Debug("Message Id " + _messageId + ". GetMessageFromGroupWiseMessage");

            AddRecipients(emailMessage);
            // The mailer header carries the application version from VersionHelper.
            emailMessage.Mailer = "ZenroVo-" + VersionHelper.GetAppVersionString();

            // An empty display name leaves FromName as it was.
            if (!string.IsNullOrEmpty(_message.Sender.DisplayName))
            {
                emailMessage.FromName = _message.Sender.DisplayName;
            }

            var fromAddress = _message.Sender.EmailAddress;
            // When the sender address has no "@", an address extracted from the display name is
            // used if it is valid, and the display name is cut down to the remaining text.
            // Example: for a name of the form Name <address>, removing the address leaves "Name
            // <>", which trims to "Name"; a name that trims to nothing is kept unchanged.
            if (!fromAddress.Contains("@"))
            {
                var displayName = StringUtil.ExtractEmailAddress(emailMessage.FromName, true);

                if (StringUtil.IsValidEmail(displayName))
                {
                    fromAddress = displayName;
                    var removedTest = emailMessage.FromName.Replace(displayName, string.Empty);
                    removedTest = removedTest.Trim(' ', '"', '\'', '<', '>');

                    if (!string.IsNullOrWhiteSpace(removedTest))
                    {
                        emailMessage.FromName = removedTest;
                    }
                }
            }

            emailMessage.FromAddress = fromAddress;

            // Without ModifyMessages an oversize message keeps its full body; the notice replaces
            // it only when both conditions hold.
            if (_configuration.ModifyMessages && oversize)
            {
                _logger.Debug("Message Id " + _messageId + ". Message body was too large, will be replaced");
                emailMessage.Body =
                    string.Format("The body of this message was removed as it is too large for transfer into the destination system. The original message ID was {0}. Please contact your system administrator for further information",
                        _messageId);
            }
            else
            {
                emailMessage.Body = GetText((FormattedText2)_message.BodyText);

                // The rebuilt body is measured as UTF-8 bytes against the maximum message size for
                // this kind of user before it is replaced by the notice.
                if (_configuration.ModifyMessages && Encoding.UTF8.GetByteCount(emailMessage.Body) > _configuration.GetMaxMessageSize(_user.IsGroupOrPublicFolder()))
                {
                    _logger.Debug("Message Id " + _messageId + ". Message body was too large, will be replaced");
                    emailMessage.Body =
                        string.Format("The body of this message was removed as it is too large for transfer into the destination system. The original message ID was {0}. Please contact your system administrator for further information",
                            _messageId);
                }
            }

            emailMessage.EmailDate = _message.CreationDate.ToUniversalTime();
            emailMessage.Subject = GetText((FormattedText2)_message.Subject);
        }

        /// <summary>
        /// Returns the plain text, or an empty string when it is null, and always releases the
        /// object passed in; callers therefore pass a freshly read Subject or BodyText and must not
        /// use it afterwards.
        /// </summary>
        private static string GetText(FormattedText2 text)
        {
            try
            {
                var plainTextBody = text.PlainText;
                return plainTextBody ?? string.Empty;
            }
            finally
            {
                ComObjectReleaseUtil.Release(ref text);
            }
        }

        /// <summary>
        /// Copies recipients into To, CC and BCC by target type, ignoring any other type; the
        /// configuration chooses expanded or plain recipients. There is no catch here, so a failure
        /// propagates to ProcessMailMessage and triggers its retry, while the finally blocks still
        /// release the COM objects.
        /// </summary>
        private void AddRecipients(InternalMailMessage emailMessage)
        {
            _logger.Debug("Message Id " + _messageId + ". AddRecipients(InternalMailMessage)");

            Recipients recipients = null;
            try
            {
                _logger.Debug(string.Format("Getting recipients. Expanded: {0}", _configuration.GroupWiseUseMailExpandedRecipients));

                if (_configuration.GroupWiseUseMailExpandedRecipients)
                {
                    recipients = _message.ExpandedRecipients;
                }
                else
                {
                    recipients = _message.Recipients;
                }

                _logger.Debug(string.Format("Found {0} recipients", recipients.Count));

                for (var i = 1; i < recipients.Count + 1; i++)
                {
                    Recipient recipient = null;
                    try
                    {
                        _logger.Debug(string.Format("Getting recipient {0}", i));

                        recipient = recipients.Item(i);

                        _logger.Debug("Obtained recipient: {0} ({1}), {2}", recipient.DisplayName, recipient.EmailAddress, recipient.TargetType);

                        if (recipient.TargetType == AddressTargetTypeConstants.tgwTargetTo)
                        {
                            emailMessage.AddTo(recipient.DisplayName, recipient.EmailAddress);
                        }
                        else if (recipient.TargetType == AddressTargetTypeConstants.tgwTargetCC)
                        {
                            emailMessage.AddCC(recipient.DisplayName, recipient.EmailAddress);
                        }
                        else if (recipient.TargetType == AddressTargetTypeConstants.tgwTargetBC)
                        {
                            emailMessage.AddBcc(recipient.DisplayName, recipient.EmailAddress);
                        }
                    }
                    finally
                    {
                        ComObjectReleaseUtil.Release(ref recipient);
                    }
                }
            }
            finally
            {
                ComObjectReleaseUtil.Release(ref recipients);
            }
        }

        /// <summary>
        /// Adds every expanded recipient of _appointment as a To address, ignoring target type.
        /// Addresses are collected first and added after the loop, so each COM recipient is
        /// released before the appointment is changed.
        /// </summary>
        private bool AddRecipients(InternalAppointment appointmentMessage)
        {
            bool nonAdmin = false;

            _logger.Debug("Message Id " + _messageId + ". AddRecipients(InternalAppointment)");

            Recipients recipients = null;
            try
            {
                recipients = _appointment.ExpandedRecipients;

                var emailAddresses = new List<string>();

                for (var i = 1; i < recipients.Count + 1; i++)
                {
                    Recipient recipient = null;
                    try
                    {
                        recipient = recipients.Item(i);
                        emailAddresses.Add(recipient.EmailAddress);
                    }
                    finally
                    {
                        ComObjectReleaseUtil.Release(ref recipient);
                    }
                }

                if (emailAddresses.Count > 0)
                {
                    foreach (var a in emailAddresses)
                    {
                        appointmentMessage.AddTo(a);
                    }
                }
            }
            finally
            {
                ComObjectReleaseUtil.Release(ref recipients);
            }

            return nonAdmin;
        }

        /// <summary>
        /// Two passes over the attachments. The first finds the binary Mime.822 attachment and sums
        /// the sizes of the other binary, linked and document-reference attachments; the second
        /// reads and loads the MIME. Returns NotFound, TooLarge, Failed or OK, and OK means
        /// _emailMessage now holds the loaded MIME.
        /// </summary>
        private MimeMessageStatus GetMessageFromMimeAttachment(InternalMailMessage emailMessage)
        {
            _logger.Debug("Message Id " + _messageId + ". GetMessageFromMimeAttachment");

            var mimeAttachmentExists = false;

            Attachments attachments = null;

            try
            {
                attachments = _message.Attachments;

                _logger.Debug("Message Id {0}, Raw Id: {1}. Checking {2} attachments", _message.MessageID, _messageId, attachments.Count);

                long mimeSize = 0;
                long attachmentionSize = 0;
                for (var i = 1; i < attachments.Count + 1; i++)
                {
                    Attachment2 attachment = null;

                    try
                    {
                        attachment = (Attachment2)attachments.Item(i);

                        if (attachment != null)
                        {
                            _logger.Debug("Checking attachment from Message: {0} title: {1}, Attachment type: {2}", attachment.Parent.Parent.MessageID, attachment.DisplayName, attachment.ObjType);

                            if (attachment.ObjType == AttachmentTypeConstants.ftBinAttachment
                                    && attachment.fileName.Equals(StrMimeAttachment, StringComparison.InvariantCultureIgnoreCase))
                            {
                                _logger.Debug(string.Format("Has Mime attachment {0}, Mime attachment size: {1}", attachment.DisplayName, attachment.AttachmentSize));

                                mimeAttachmentExists = true;
                                // If more than one Mime.822 attachment exists, the last one's size
                                // is kept, while the second pass loads each of them in turn.
                                mimeSize = attachment.AttachmentSize;
                            }
                            else if (attachment.ObjType == AttachmentTypeConstants.ftBinAttachment || attachment.ObjType == AttachmentTypeConstants.ftLinkedAttachment || attachment.ObjType == AttachmentTypeConstants.ftDocumentReference)
                            {
                                _logger.Debug("Attachment title: {0}, Attachment type: {1}, Size: {2}", attachment.DisplayName, attachment.ObjType, attachment.AttachmentSize);

                                attachmentionSize += attachment.AttachmentSize;
                            }
                        }
                    }
                    finally
                    {
                        ComObjectReleaseUtil.Release(ref attachment);
                    }
                }

                // A missing attachment or one below MimeMessageTooSmall bytes counts as not found,
                // so the caller rebuilds the message from GroupWise fields.
                if (!mimeAttachmentExists || mimeSize < MimeMessageTooSmall)
                {
                    _logger.Debug(string.Format("Mime attachment not found or undersized: {0}", mimeSize));
                    return MimeMessageStatus.NotFound;
                }

                var maxMessageSize = _configuration.GetMaxMessageSize(_user.IsGroupOrPublicFolder());
                // The size test subtracts the other attachments from the MIME size. Example: MIME
                // 30 MB, other attachments 25 MB, limit 10 MB gives 5 MB, so loading goes ahead;
                // with 15 MB of other attachments it gives 15 MB and the result is TooLarge.
                if (mimeSize - attachmentionSize > maxMessageSize)
                {
                    return MimeMessageStatus.TooLarge;
                }

                for (var i = 1; i < attachments.Count + 1; i++)
                {
                    Attachment2 attachment = null;
                    try
                    {
                        attachment = (Attachment2)attachments.Item(i);

                        if (attachment != null)
                        {
                            if (attachment.ObjType == AttachmentTypeConstants.ftBinAttachment && attachment.fileName.Equals(StrMimeAttachment, StringComparison.InvariantCultureIgnoreCase))
                            {
                                mimeAttachmentExists = true;

                                var data = ReadAttachment(attachment);
                                if (!emailMessage.SetFromMimeBytes(data))
                                {
                                    _logger.Warn("Unable to load message with details: {0}, message will be created from GroupWise message", emailMessage.LastErrorText);
                                    // A load failure returns at once; the finally below still
                                    // releases the collection, and the attachment is released by
                                    // the inner finally.
                                    return MimeMessageStatus.Failed;
                                }

                                // MIME without a Message-ID receives the exporter's id so the item
                                // stays identifiable.
                                if (string.IsNullOrEmpty(emailMessage.MessageId))
                                {
                                    emailMessage.MessageId = _messageId;
                                }
                            }
                        }
                    }
                    finally
                    {
                        ComObjectReleaseUtil.Release(ref attachment);
                    }
                }
            }
            finally
            {
                ComObjectReleaseUtil.Release(ref attachments);
            }

            return ItemExporterBase.MimeMessageStatus.OK;
        }

        /// <summary>
        /// Adds the attachments of a rebuilt message. The first text.htm becomes the HTML body,
        /// binary and linked files are size-checked and copied, and attached messages are exported
        /// through nested exporters. Each attachment and nested message is released and memory
        /// flushed per iteration, and a fuller flush runs at the end if any data attachment was
        /// added.
        /// </summary>
        private void AddAttachments(InternalMailMessage emailMessage)
        {
            _logger.Debug("Message Id " + _messageId + ". AddAttachments");

            Attachments attachments = null;
            bool addedAttachment = false;
            try
            {
                attachments = _message.Attachments;

                _logger.Debug("Message Id {0}, Raw Id {1}. Processing {2} attachments", _messageId, _message.MessageID, attachments.Count);

                bool htmlCreated = false;

                for (var i = 1; i < attachments.Count + 1; i++)
                {
                    Attachment2 attachment = null;
                    Message2 m = null;

                    try
                    {
                        attachment = (Attachment2)attachments.Item(i);
                        _logger.Debug("Checking attachment from message Id: {0}, name: {1}, attachment type: {2}, size: {3}",
                            attachment.Parent.Parent.MessageID, attachment.DisplayName, attachment.ObjType, attachment.ObjType == AttachmentTypeConstants.ftBinAttachment ? attachment.AttachmentSize : -1);

                        // Mime.822 is never added as a file here; its content was already tried in
                        // GetMessageFromMimeAttachment.
                        if (!attachment.fileName.Equals(StrMimeAttachment, StringComparison.InvariantCultureIgnoreCase)
                                && (attachment.ObjType == AttachmentTypeConstants.ftBinAttachment
                                    || attachment.ObjType == AttachmentTypeConstants.ftLinkedAttachment
                                    || attachment.ObjType == AttachmentTypeConstants.ftDocumentReference))
                        {
                            // Only the first text.htm is taken as the HTML body, and under
                            // PlainTextOnly it is dropped; later text.htm files fall through to
                            // the else branch and may be attached as normal files.
                            if (attachment.fileName.ToLower(CultureInfo.InvariantCulture).Equals("text.htm") && !htmlCreated)
                            {
                                if (!_configuration.PlainTextOnly)
                                {
                                    SetHtmlBody(emailMessage, attachment);
                                }

                                htmlCreated = true;
                            }
                            else if (_configuration.MigrateAttachments)
                            {
                                // A negative size is treated like an oversize one. With document
                                // migration enabled, files above the maximum message size become a
                                // ".oversize" placeholder via AddRemovedAttachment instead of
                                // being attached.
                                if (_configuration.DocumentsMigrationType != DocumentMigrationType.None && (attachment.AttachmentSize < 0 || attachment.AttachmentSize > _configuration.GetMaxMessageSize(_user.IsGroupOrPublicFolder())))
                                {
                                    _logger.Debug(@"Message Id {0}. Attachment '{1}' is oversize at {2}, ignoring", _messageId, attachment.fileName, attachment.AttachmentSize);
                                    base.AddRemovedAttachment(emailMessage, attachment.fileName, ".oversize");
                                    continue;
                                }

                                // Second limit applied whatever the document migration setting:
                                // anything above GroupWiseMaxOverallAttachmentSize is replaced by
                                // a placeholder.
                                if (attachment.AttachmentSize < 0 || attachment.AttachmentSize > _configuration.GroupWiseMaxOverallAttachmentSize)
                                {
                                    _logger.Warn(@"Message Id {0}. Attachment '{1}' exceeds maximum possible attachment size at {2}, ignoring", _messageId, attachment.fileName, attachment.AttachmentSize);
                                    base.AddRemovedAttachment(emailMessage, attachment.fileName, ".oversize");
                                    continue;
                                }

                                _logger.Debug(@"Message Id {0}. Processing attachment '{1}' at size {2}", _messageId, attachment.fileName, attachment.AttachmentSize);

                                var attachmentBytes = ReadAttachment(attachment);
                                emailMessage.AddDataAttachment(attachment.fileName, attachmentBytes);
                                addedAttachment = true;
                            }
                        }
                        else if (attachment.ObjType == AttachmentTypeConstants.ftMessageAttachment)
                        {
                            try
                            {
                                // Getting the message handle can throw; the attachment is then
                                // replaced by a "Corrupt message attachment" placeholder and
                                // skipped.
                                m = (Message2)attachment.Message;
                            }
                            catch (Exception ex)// Message attachments can throw exceptions when getting a handle
                            {
                                base.AddRemovedAttachment(emailMessage, "Corrupt message attachment", ".removed");
                                _logger.Debug("Message Id " + _messageId + ". Unable to add attached message, message is " + ex.Message);
                                continue;
                            }

                            // The nested id is the attached message's id joined to the user id
                            // with an underscore; the nested exporter inherits the parent's folder
                            // context.
                            var refId = attachment.Message.MessageID + "_" + _userId;
                            using (var refEx = new GroupWiseItemExporter(_configuration, m, refId, _folderName, _user, _containingFolderType, _isArchive, _insideMailbox, _insideCabinet))
                            {
                                var us = StatisticsManager.GetUserStatistics(_configuration, _userId);

                                // Result record for the attached item; it is saved only for
                                // successful appointments or on failure, not for merged emails.
                                var refRes = new ItemResultExport(_configuration, _userId)
                                {
                                    Id = refId,
                                    UserId = _userId,
                                    Details = string.Format("Date: {0}, Subject: {1}", m.CreationDate, m.Subject.PlainText)
                                };

                                if (refEx.MessageType == MessageType.Email)
                                {
                                    refRes.DetailedType = MessageType.Email.ToString();
                                }
                                else if (refEx.MessageType == MessageType.Appointment)
                                {
                                    refRes.DetailedType = MessageType.Appointment.ToString();
                                }

                                try
                                {
                                    _logger.Debug(@"Message Id {0}. Processing attached message with Id: {1}, message type is {2}", _messageId, refId, refEx.MessageType);

                                    // An attached email is exported with the date range ignored
                                    // and attached set; if that succeeds, its body and attachments
                                    // are merged into the parent by ProcessAttachmentBody and it
                                    // is not saved on its own.
                                    if (refEx.MessageType == MessageType.Email && _user.ProcessMail)
                                    {
                                        _logger.Debug("Message Id " + _messageId + ". Processing mail message");
                                        if (refEx.ProcessMailMessage(us, true, true, 0))
                                        {
                                            ProcessAttachmentBody(emailMessage, refEx.EmailMessage);
                                        }
                                    }
                                    else if (_configuration.GroupWiseMigrateAppointmentAttachments && refEx.MessageType == MessageType.Appointment && _user.ProcessCalendar)
                                    {
                                        // An attached appointment already exported for this user
                                        // is skipped; continue still runs the nested exporter's
                                        // Dispose and the finally below.
                                        if (refEx.ItemHasBeenProcessed(_userId))
                                        {
                                            continue;
                                        }

                                        // Attached appointments always go to the main calendar,
                                        // are saved with their result record and count as a
                                        // successful appointment export.
                                        if (refEx.ProcessAppointmentMessage(CalendarType.MainCalendar))
                                        {
                                            refEx.Save(us, true);
                                            refRes.Save(true);
                                            us.AppointmentExportSuccess++;
                                        }
                                    }
                                }
                                catch (OutOfMemoryException)
                                {
                                    throw;
                                }
                                catch (Exception ex)
                                {
                                    if (refEx.MessageType == MessageType.Email)
                                    {
                                        us.EmailExportFailure++;
                                    }
                                    else if (refEx.MessageType == MessageType.Appointment)
                                    {
                                        us.AppointmentExportFailure++;
                                    }

                                    refRes.Code = (int)HttpStatusCode.InternalServerError;
                                    refRes.Reason = ex.Message;
                                    refRes.Save(true);

                                    _logger.Warn(ex, "Message ID: " + attachment.Message.MessageID + ". Exception processing attached message, message will be skipped");
                                }
                            }
                        }
                    }
                    finally
                    {
                        ComObjectReleaseUtil.Release(ref attachment);
                        ComObjectReleaseUtil.Release(ref m);
                        MemoryUtils.FlushMemory();
                    }
                }
            }
            finally
            {
                ComObjectReleaseUtil.Release(ref attachments);

                if (addedAttachment)
                {
                    MemoryUtils.FlushMemory(true);
                }
            }
        }

        /// <summary>
        /// Loads a text.htm attachment as the HTML body using the charset declared inside it; if
        /// SetMbHtmlBody throws for that charset, it is retried with windows-1252.
        /// </summary>
        private void SetHtmlBody(InternalMailMessage emailMessage, Attachment2 attachment)
        {
            var attachmentBytes = ReadAttachment(attachment);
            var charset = ReadCharset(attachmentBytes);
            try
            {
                emailMessage.SetMbHtmlBody(charset, attachmentBytes);
            }
            catch (Exception)
            {
                emailMessage.SetMbHtmlBody("windows-1252", attachmentBytes);
            }
        }

        /// <summary>
        /// Scans the bytes line by line for the first "charset" (case-sensitive) that is followed
        /// by a usable name. Index + 8 skips the word and the one character after it, usually "=".
        /// Letters, digits, '_', '-' and ':' are then collected until another character appears.
        /// Example: a line ending charset=utf-8"&gt; yields "utf-8". A name missing from
        /// EncodingHelper.CharSets, or any read error, gives windows-1252.
        /// </summary>
        private string ReadCharset(byte[] attachmentBytes)
        {
            try
            {
                using (var stream = new MemoryStream(attachmentBytes))
                {
                    using (System.IO.TextReader reader = new StreamReader(stream))
                    {
                        string line;
                        int index = -1;

                        while ((line = reader.ReadLine()) != null)
                        {
                            index = line.IndexOf("charset");

                            if (index == -1)
                            {
                                continue;
                            }

                            var buf = new StringBuilder();

                            var subStrl = line.Substring(index + 8);

                            for (var j = 0; j < subStrl.Length - 1; j++)
                            {
                                var c = subStrl[j];
                                if (char.IsLetterOrDigit(c) || c == '_' || c == '-' || c == ':')
                                {
                                    buf.Append(c);
                                    continue;
                                }

                                break;
                            }

                            // A "charset" with no name after it does not stop the scan; the next
                            // line is tried.
                            if (buf.Length > 0)
                            {
                                var charset = buf.ToString();
                                if (EncodingHelper.CharSets.ContainsKey(charset.ToLowerInvariant()))
                                {
                                    _logger.Debug("Parsed and located charset of '" + charset + "' from attachment");
                                }
                                else
                                {
                                    _logger.Debug("Parsed of charset '" + charset + "' from attachment, but unable to match using default");
                                    charset = "windows-1252";
                                }

                                return charset;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Unable to parse charset from HTML attachment");
            }

            return "windows-1252";
        }

        /// <summary>
        /// Merges an exported attached message into the parent. With both bodies, plain and HTML
        /// alternatives are added; with only HTML, the HTML body is replaced; with only plain text,
        /// a newline, the forwarded header and the text are appended. A message with no body adds
        /// nothing, and in every case all its data attachments are copied, indexed from 0 here
        /// unlike the COM collections.
        /// </summary>
        private void ProcessAttachmentBody(InternalMailMessage emailMessage, InternalMailMessage attachedMessage)
        {
            if (attachedMessage.HasPlainTextBody() && attachedMessage.HasHtmlBody())
            {
                AddPlainTextAttachmentBody(emailMessage, attachedMessage, true);
                AddHtmlAttachmentBody(emailMessage, attachedMessage, true);
            }
            else if (attachedMessage.HasHtmlBody())
            {
                AddHtmlAttachmentBody(emailMessage, attachedMessage, false);
            }
            else if (attachedMessage.HasPlainTextBody())
            {
                _logger.Debug("Message Id " + _messageId + ". ProcessAttachmentMessage. Appending body to original message");

                emailMessage.AppendToBody(Environment.NewLine);
                emailMessage.AppendToBody(attachedMessage.GetForwardedHeader());
                emailMessage.AppendToBody(attachedMessage.GetPlainTextBody());
            }

            var attachmentCount = attachedMessage.NumAttachments;
            for (var i = 0; i < attachmentCount; i++)
            {
                _logger.Debug("Message Id " + _messageId + ". ProcessAttachmentMessage. Adding other data attachment: " + attachedMessage.GetAttachmentFilename(i));
                emailMessage.AddDataAttachment(attachedMessage.GetAttachmentFilename(i), attachedMessage.GetAttachmentData(i));
            }
        }

        /// <summary>
        /// New plain text is the parent's existing plain body followed by two line breaks, then the
        /// forwarded header and the attached body; it becomes an alternative body or replaces Body
        /// depending on alternate.
        /// </summary>
        private void AddPlainTextAttachmentBody(InternalMailMessage emailMessage, InternalMailMessage attachedMessage, bool alternate)
        {
            _logger.Debug("Message Id " + _messageId + ". AddPlainTextAttachmentBody. Appending plain text body to original message");

            var newBody = new StringBuilder();

            if (emailMessage.HasPlainTextBody())
            {
                newBody.Append(emailMessage.GetPlainTextBody());
                newBody.AppendLine();
                newBody.AppendLine();
            }

            newBody.Append(attachedMessage.GetForwardedHeader());

            newBody.Append(attachedMessage.GetPlainTextBody());

            if (alternate)
            {
                emailMessage.AddPlainTextAlternativeBody(newBody.ToString());
            }
            else
            {
                emailMessage.Body = newBody.ToString();
            }
        }

        /// <summary>
        /// The parent's HTML is kept when present; otherwise its plain text is turned into HTML by
        /// GetModifiedHtmlBody, so the merged HTML body still carries the parent's own text before
        /// the forwarded header.
        /// </summary>
        private void AddHtmlAttachmentBody(InternalMailMessage emailMessage, InternalMailMessage attachedMessage, bool alternate)
        {
            _logger.Debug("Message Id " + _messageId + ". AddHtmlAttachmentBody. Appending HTML body to original message");

            var newBody = new StringBuilder();

            if (emailMessage.HasHtmlBody())
            {
                newBody.Append(emailMessage.GetHtmlBody());
                newBody.AppendLine();
                newBody.AppendLine();
            }
            else if (emailMessage.HasPlainTextBody())
            {
                newBody.Append(GetModifiedHtmlBody(emailMessage.GetPlainTextBody()));
                newBody.AppendLine();
                newBody.AppendLine();
            }

            newBody.Append(attachedMessage.GetHtmlForwardedHeader());

            newBody.Append(attachedMessage.GetHtmlBody());

            if (alternate)
            {
                emailMessage.AddHtmlAlternativeBody(newBody.ToString());
            }
            else
            {
                emailMessage.SetHtmlBody(newBody.ToString());
            }
        }

        /// <summary>
        /// Splits only on "\r\n" and puts "&lt;br/&gt;" after every piece, so lone "\n" breaks stay
        /// in place. Example: "a\r\nb" gives "a&lt;br/&gt;b&lt;br/&gt;"; null or empty text gives
        /// "&lt;br/&gt;", because splitting an empty string returns one empty element.
        /// </summary>
        private string GetModifiedHtmlBody(string messageText)
        {
            if (messageText == null)
            {
                messageText = string.Empty;
            }

            const string strPattern = @"\r\n";
            var textLines = Regex.Split(messageText, strPattern);

            var messageBodyText = new StringBuilder();
            foreach (var txt in textLines)
            {
                messageBodyText.Append(txt);
                messageBodyText.Append("<br/>");
            }

            return messageBodyText.ToString();
        }

        private byte[] ReadAttachment(Attachment2 attachment)
        {
            return ReadAttachment(attachment, 0);
        }

        /// <summary>
        /// Saves the attachment through GroupWise to a temporary file and returns its bytes.
        /// Out-of-memory is logged and rethrown without retry; other failures flush memory and
        /// retry with a new temporary name, and the sixth failure throws a
        /// GroupWiseExporterException. The temporary file is deleted in the finally, ignoring
        /// delete errors.
        /// </summary>
        private byte[] ReadAttachment(Attachment2 attachment, int retryCount)
        {
            _logger.Debug("Message Id " + _messageId + ". ReadAttachment");

            string tempPath = _configuration.StorageContext.GetTempFileName(_configuration.ApplicationName);

            try
            {
                attachment.Save(tempPath);

                var bytes = File.ReadAllBytes(tempPath);
                return bytes;
            }
            catch (OutOfMemoryException ex)
            {
                _logger.Error(ex, "OutOfMememoryException reading attachment messageId " + _messageId);
                throw;
            }
            catch (Exception ex)
            {
                MemoryUtils.FlushMemory();

                if (retryCount > 4)
                {
                    _logger.Warn(@"Message with ID {0}, Unable to save attachment '{1}' to disk. {2}", _messageId, attachment.DisplayName, ex.Message);
                    throw new GroupWiseExporterException(string.Format("Unable to migrate corrupt attachment '{0}'. {1}", attachment.DisplayName, ex.Message), ex);
                }

                return ReadAttachment(attachment, retryCount + 1);
            }

            finally
            {
                try
                {
                    File.Delete(tempPath);
                }
                catch (Exception)
                { /* ignored */ }
            }
        }

        #region Debugging methods.

        /// <summary>
        /// Returns the named field's value as text, or an empty string when the lookup throws and
        /// no field is obtained. The value is read and the field released in the finally, so the
        /// lookup exception itself is swallowed.
        /// </summary>
        public static string GetFieldValue(string name, Fields fields)
        {
            Field field = null;

            string value = string.Empty;
            try
            {
                field = fields.Item(name, FieldTypeConstants.sfTypeField);
            }
            catch (Exception)
            {
            }
            finally
            {
                if (field != null)
                {
                    value = field.Value.ToString();
                    ComObjectReleaseUtil.Release(ref field);
                }
            }

            if (value == null)
            {
                return string.Empty;
            }

            return value;
        }

        /// <summary>
        /// Joins the non-empty values of the named fields, each followed by a line break; missing
        /// or empty fields are left out, so no names found gives an empty string.
        /// </summary>
        public static string GetConcatenatedFieldValues(string[] names, Fields fields)
        {
            var sb = new StringBuilder();
            foreach (var name in names)
            {
                var val = GetFieldValue(name, fields);
                if (!string.IsNullOrEmpty(val))
                {
                    sb.AppendLine(val);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Logs every field name and value at debug level; an exception while enumerating ends the
        /// listing with one warning, and each field is released even if logging it throws.
        /// </summary>
        public static void PrintFields(Fields fields)
        {
            try
            {
                var fieldEnumerator = fields.GetEnumerator();
                while (fieldEnumerator.MoveNext())
                {
                    Field2 field = null;
                    try
                    {
                        field = (Field2)fieldEnumerator.Current;
                        _logger.Debug("Field name: {0}, Field value: {1}", field.Name, field.Value);
                    }
                    finally
                    {
                        ComObjectReleaseUtil.Release(ref field);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Unable to trace all Fields");
            }
        }

        /// <summary>
        /// Builds "Name (address)"; each part falls back on its own, so a failing address still
        /// keeps the name that was read.
        /// </summary>
        public static string GetMessageSender(Message2 message)
        {
            var sb = new StringBuilder();
            try
            {
                sb.Append(message.Sender.DisplayName);
            }
            catch (Exception)
            {
                sb.Append("Unknown Name");
            }

            try
            {
                sb.Append(" (" + message.Sender.EmailAddress + ")");
            }
            catch (Exception)
            {
                sb.Append(" (Unknown Address)");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Like the getters below, returns StrUnknown instead of throwing when the COM read fails.
        /// </summary>
        public static string GetMessageSubject(Message2 message)
        {
            try
            {
                return message.Subject.PlainText;
            }
            catch (Exception)
            {
                return StrUnknown;
            }
        }

        public static string GetMessageClassName(Message2 message)
        {
            try
            {
                return message.ClassName;
            }
            catch (Exception)
            {
                return StrUnknown;
            }
        }

        public static string GetMessageID(Message2 message)
        {
            try
            {
                return message.MessageID;
            }
            catch (Exception)
            {
                return StrUnknown;
            }
        }

        /// <summary>
        /// Formatted with the current culture's default date format.
        /// </summary>
        public static string GetMessageCreationDate(Message2 message)
        {
            try
            {
                DateTime creation = message.CreationDate;
                return creation.ToString();
            }
            catch (Exception)
            {
                return StrUnknown;
            }
        }

        /// <summary>
        /// Works only on objects that expose Mail7; for any other message the cast throws and
        /// StrUnknown is returned.
        /// </summary>
        public static string GetMessageDeliveredDate(Message2 message)
        {
            try
            {
                Mail7 mail = (Mail7)message;
                DateTime delivered = mail.DeliveredDate;
                return delivered.ToString();
            }
            catch (Exception)
            {
                return StrUnknown;
            }
        }

        #endregion Debugging methods.
    }
}
