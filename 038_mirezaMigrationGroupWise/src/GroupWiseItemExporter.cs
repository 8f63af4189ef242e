/*
 * Turns one GroupWise item, read through the GroupwareTypeLibrary COM interop, into the migration
 * core's internal task, appointment or mail object. The constructor classifies the item by its
 * containing folder type and class name. Callers then use ProcessTaskMessage,
 * ProcessAppointmentMessage or ProcessMailMessage, which fill the inherited _taskMessage,
 * _appointmentMessage or _emailMessage and return whether the item should be migrated. Mail is
 * built from server-generated MIME first, then from an attached MIME part, and only then field by
 * field from the GroupWise object; attached messages are handled by nested exporters. COM wrappers
 * taken inside loops are released in finally blocks, and Dispose releases the item-level wrappers
 * that the process methods keep in fields.
 */
#pragma warning disable CA2007, CA1303

using NLog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using mireza.Common;
using mireza.Migration.Core;
using TaskStatus = mireza.Migration.Core.TaskStatus;

namespace mireza.Migration.GroupWise
{
    /// <summary>
    /// The shared state used here is inherited from ItemExporterBase: _configuration, _user,
    /// _userId, _messageId, _folderName, _messageType and the three result message fields. This
    /// class sets that state and reads it.
    /// </summary>
    internal class GroupWiseItemExporter : ItemExporterBase, IDisposable
    {
        /// <summary>
        /// How the MIME of a GroupWise message was obtained (server MIME file or attached MIME part):
        /// Ok when it parsed, Invalid when it did not, NotAttachment when there is no usable MIME part,
        /// TooBigWithAttachments when it exceeds the size limit. Hides the base class's EWS statuses.
        /// </summary>
        private new enum MimeMessageStatus
        {
            /// <summary>
            /// Starting value before any MIME source is tried. It remains when server MIME
            /// generation is skipped and attachments are not migrated, and it then sends the
            /// message down the field-by-field fallback path.
            /// </summary>
            Unknown,
            Ok,
            Invalid,
            NotAttachment,
            TooBigWithAttachments
        }

        /// <summary>
        /// Returned by the static Get... helpers whenever reading a property throws, so that log
        /// and report callers get a string instead of an exception.
        /// </summary>
        public const string StrUnknown = "Unknown";
        /// <summary>
        /// Compared with the item's ViewName in the constructor. A match marks the appointment as
        /// posted, and ProcessAppointmentMessage then treats it as owned. The comparison is ordinal
        /// and case-sensitive.
        /// </summary>
        public const string StrPostedAppointment = "Posted Appointment";
        /// <summary>
        /// File name of the attached MIME part, matched without regard to case.
        /// GetMessageFromMimeAttachment loads the message from this part, and the attachment
        /// methods leave it out of the ordinary attachment lists.
        /// </summary>
        public const string StrMimeAttachment = "Mime.822";
        /// <summary>
        /// Calendar part that AddItemAttachments leaves off tasks and appointments. It is matched
        /// without regard to case.
        /// </summary>
        public const string StrCalendarAttachment = "TEXT.CALENDAR";
        /// <summary>
        /// A MIME part smaller than this many bytes is treated as absent. A 0- or 1-byte Mime.822
        /// part therefore makes GetMessageFromMimeAttachment return NotAttachment.
        /// </summary>
        private const int MimeMessageTooSmall = 2;

        private static readonly Logger _logger = LogManager.GetLogger("GroupWiseItemExporter");
        /// <summary>
        /// _message is the item passed to the constructor. _appointment, _task and _note are later
        /// assigned by casting that same item to richer interfaces, and they are kept in fields so
        /// Dispose can release them.
        /// </summary>
        private Interop.GroupwareTypeLibrary.Message2 _message;
        private Interop.GroupwareTypeLibrary.Appointment6 _appointment;
        private Interop.GroupwareTypeLibrary.Task5 _task;
        private Interop.GroupwareTypeLibrary.Note7 _note;
        /// <summary>
        /// Location flags supplied by the caller. The archive flag selects archive folder naming in
        /// ProcessMailMessage. The mailbox flag makes SetFolderType mark mail as inbox. The cabinet
        /// flag makes it clear both the sent and inbox flags.
        /// </summary>
        private readonly bool _isArchive;
        private readonly bool _insideMailbox;
        private readonly bool _insideCabinet;
        /// <summary>
        /// Both flags are fixed in the constructor from the class name and view name, and they only
        /// steer the appointment path.
        /// </summary>
        private readonly bool _isNote;
        private readonly bool _isPosted;
        /// <summary>
        /// The folder type can force task classification in the constructor. It also picks the main
        /// calendar or the folder name for appointments, and it decides folder naming for mail.
        /// </summary>
        private readonly Interop.GroupwareTypeLibrary.FolderTypeConstants _containingFolderType;

        /// <summary>
        /// Because the class lists IDisposable itself, the interface maps to this method, so the
        /// using block around nested exporters in AddAttachments releases these four wrappers
        /// before the base cleanup runs.
        /// </summary>
        public new void Dispose()
        {
            ComObjectReleaseUtil.Release(ref _message);
            ComObjectReleaseUtil.Release(ref _appointment);
            ComObjectReleaseUtil.Release(ref _task);
            ComObjectReleaseUtil.Release(ref _note);
            base.Dispose();
        }

        /// <summary>
        /// The branch order matters. A task folder wins over the class name, so a GW.MESSAGE.MAIL
        /// item found in a task folder is typed as Task. Notes are typed as Appointment with
        /// _isNote set, and any class not matched falls to Other.
        /// </summary>
        public GroupWiseItemExporter(Configuration configuration,
            Interop.GroupwareTypeLibrary.Message2 message, string messageId,
            string folderName, UserConfiguration userConfiguration,
            Interop.GroupwareTypeLibrary.FolderTypeConstants containingFolderType,
            bool isArchive, bool insideMailbox, bool insideCabinet) 
            : base(configuration)
        {
            _message = message;
            _user = userConfiguration;
            _folderName = folderName;

            _userId = userConfiguration.ImportName;
            _messageId = messageId;
            _containingFolderType = containingFolderType;
            _insideMailbox = insideMailbox;
            _insideCabinet = insideCabinet;

            _logger.Debug(@"Creating exporter from Message with Id: {0}, Raw Id: {1}, Class: {2}, Box: {3}, Subject: {4}",
                _messageId, message.MessageID, message.ClassName, message.BoxType, message.Subject?.PlainText);

            if (_containingFolderType.Equals(Interop.GroupwareTypeLibrary.FolderTypeConstants.GWFOLDER_TASK)
                || _message.ClassName.StartsWith(@"GW.MESSAGE.TASK")
                )
            {
                _messageType = MessageType.Task;
            }
            else if (_message.ClassName.StartsWith(@"GW.MESSAGE.MAIL"))
            {
                _messageType = MessageType.Mail;
            }
            else if (_message.ClassName.StartsWith(@"GW.MESSAGE.APPOINTMENT"))
            {
                _messageType = MessageType.Appointment;
                // Only appointments can be posted. The flag stays false for every other class.
                if (StrPostedAppointment.Equals(_message.ViewName))
                {
                    _isPosted = true;
                }
            }
            else if (_message.ClassName.StartsWith(@"GW.MESSAGE.NOTE"))
            {
                // Notes share the appointment type so callers route them through
                // ProcessAppointmentMessage, which then switches to the note path.
                _messageType = MessageType.Appointment;
                _isNote = true;
            }
            else
            {
                _messageType = MessageType.Other;
            }

            _isArchive = isArchive;
        }

        /// <summary>
        /// Public entry for tasks. It starts the private overload with a retry count of 0.
        /// </summary>
        public bool ProcessTaskMessage()
        {
            return ProcessTaskMessage(0);
        }

        /// <summary>
        /// Returns true only when a task object was filled and its end date passes TaskFilter.
        /// Hidden items and items in the sent box are rejected before any other COM reads. Any
        /// exception reruns the whole method with the count raised. With the test retryCount &gt;
        /// 4, attempts run with counts 0 to 5, so the sixth failure is rethrown to the caller.
        /// </summary>
        private bool ProcessTaskMessage(int retryCount)
        {
            if (_message.Hidden)
            {
                _logger.Debug(@"Task with ID: {MessageId}, is hidden, not processing", _messageId);
                return false;
            }

            if (_message.BoxType == Interop.GroupwareTypeLibrary.MessageBoxTypeConstants.GWBOX_SENT)
            {
                _logger.Debug(@"Task with ID: {MessageId}, is in sent items, not processing", _messageId);
                return false;
            }

            try
            {
                _logger.Debug(@"Task has class: {MessageClassName}", _message.ClassName);
                // A new InternalTask is created on every attempt, so a retry never carries over
                // fields from a failed pass.
                _taskMessage = new InternalTask(_configuration, _userId)
                {
                    Id = _messageId
                };

                // Mail classes become tasks only when the import platform is GoogleApps. For any
                // other platform only GW.MESSAGE.TASK classes are handled, and every other class
                // returns false without building a task.
                if (_message.ClassName.StartsWith(@"GW.MESSAGE.MAIL")
                    && _configuration.MigrationPlatformImport ==
                    MigrationPlatformImport.GoogleApps)
                {
                    ProcessTaskMail();
                }
                else
                {
                    if (_message.ClassName.StartsWith(@"GW.MESSAGE.TASK"))
                    {
                        ProcessTaskTask();
                    }
                    else
                    {
                        return false;
                    }
                }

                // The helper methods only return early when the date is out of range; this check
                // turns that case into a false result. A task with no due date reaches the filter
                // with whatever EndDate InternalTask started with.
                return TaskFilter.CheckTaskDateIsInRange(_configuration,
                    _taskMessage.EndDate, _messageId);
            }
            catch (Exception ex)
            {
                if (retryCount > 4)
                {
                    _logger.Warn(ex, @"Unexpected exception processing task. Message is: {ExMessage}",
                        ex.Message);
                    throw;
                }
                _logger.Warn(ex,
                    @"Unexpected exception processing task. Message is: {ExMessage}. Export will be retried.",
                    ex.Message);
                return ProcessTaskMessage(retryCount + 1);
            }
        }

        /// <summary>
        /// Maps a checklist mail onto the task. The due date is copied only when it differs from
        /// GroupWise's no-due-date marker. Then the title, completion state and plain body are
        /// copied, and on GroupWise 8 or later also the completion date and percentage.
        /// </summary>
        private void ProcessTaskMail()
        {
            var mail = (Interop.GroupwareTypeLibrary.Mail7)_message;
            _logger.Debug("Processing Mail task with ID: {MailMessageID} and subject {MailSubjectPlainText}",
                mail.MessageID,
                mail.Subject.PlainText);
            if (!mail.ChecklistDueDate
                    .Equals(DateTimeUtility.GroupWiseNoDueDateTime))
            {
                _taskMessage.EndDate = mail.ChecklistDueDate;
            }

            if (!TaskFilter.CheckTaskDateIsInRange(_configuration,
                    _taskMessage.EndDate, _messageId))
            {
                return;
            }

            _taskMessage.Title = mail.Subject.PlainText;
            _taskMessage.Completed = mail.ChecklistCompleted;
            if (_taskMessage.Completed)
            {
                _taskMessage.Status = TaskStatus.Completed;
            }

            _taskMessage.TextContent = mail.BodyText.PlainText;
            // The Mail8 values are optional. Any failure while reading them is swallowed, so
            // CompletedDate and PercentageComplete stay unset while the task is still exported.
            if (_configuration.MigrationPlatform >= MigrationPlatformExport.GroupWise80)
            {
                var mail8 = (Interop.GroupwareTypeLibrary.Mail8)mail;
                //Percentage Complete and Completed Date
                try
                {
                    _taskMessage.CompletedDate =
                        mail8.ChecklistCompletedDate;
                    _taskMessage.PercentageComplete =
                        mail8.ChecklistPercentComplete;
                }
                catch (Exception)
                {
                }
            }

            // Whether attachments are added depends on the MigrateAppointmentAttachments check in
            // AddItemAttachments, called with false because the item is a task.
            var message = (Interop.GroupwareTypeLibrary.Message2)mail;
            AddItemAttachments(_taskMessage, message);
        }

        /// <summary>
        /// Fills the task from the Task5 interface. The cast is stored in _task so Dispose can
        /// release it. The due date, filtering and GroupWise 8 extras follow the same rules as
        /// ProcessTaskMail, and this path also copies Private and the task category.
        /// </summary>
        private void ProcessTaskTask()
        {
            _task = (Interop.GroupwareTypeLibrary.Task5)_message;
            _logger.Debug("Processing task with ID: {TaskMessageID} and subject {TaskSubjectPlainText}",
                _task.MessageID,
                _task.Subject.PlainText);

            if (!_task.ChecklistDueDate
                    .Equals(DateTimeUtility.GroupWiseNoDueDateTime))
            {
                _taskMessage.EndDate = _task.ChecklistDueDate;
            }
                
            if (!TaskFilter.CheckTaskDateIsInRange(_configuration,
                    _taskMessage.EndDate, _messageId))
            {
                return;
            }

            _taskMessage.Title = _task.Subject.PlainText;
            _taskMessage.Completed = _task.Completed;
            _taskMessage.Private = _task.Private;

            // Completed wins. Otherwise a task whose start date is now or earlier becomes
            // InProgress; for example, an incomplete task that started yesterday is InProgress. A
            // task starting in the future keeps InternalTask's initial status.
            if (_taskMessage.Completed)
            {
                _taskMessage.Status = TaskStatus.Completed;
            }
            else if ((DateTime.Now >= _task.StartDate) && !_taskMessage.Completed)
            {
                _taskMessage.Status = TaskStatus.InProgress;
            }

            _taskMessage.TextContent = _task.BodyText.PlainText;

            // The single GroupWise task category always becomes a one-element list, whatever
            // TaskCategory holds.
            _taskMessage.Categories =
                new List<ColoredCategory>
                {
                    new ColoredCategory
                    {
                        Name = _task.TaskCategory
                    }
                };
            // As with mail tasks, the GroupWise 8 completion values are read inside a swallowing
            // try, so failure to read them does not stop the export.
            if (_configuration.MigrationPlatform >= MigrationPlatformExport.GroupWise80)
            {
                var task8 = (Interop.GroupwareTypeLibrary.Task8)_task;

                //Percentage Complete and Completed Date
                try
                {
                    _taskMessage.CompletedDate =
                        task8.TaskCompletedDate;
                    _taskMessage.PercentageComplete =
                        task8.TaskPercentComplete;
                }
                catch (Exception)
                {
                }

            }

            var message = (Interop.GroupwareTypeLibrary.Message2)_task;
            AddItemAttachments(_taskMessage, message);
        }

        /// <summary>
        /// Notes become all-day appointments whose end equals their start; a note dated on one day
        /// gives an entry with StartDate equal to EndDate. Filtering, calendar choice, sender
        /// fallback and read-flag handling mirror ProcessAppointmentMessage. Recipients,
        /// categories, alarms and attachments are not copied on this path. Exceptions are retried
        /// on the same six-attempt pattern.
        /// </summary>
        private bool ProcessNoteMessage(int retryCount, CalendarType calendarType)
        {
            if (_message.Hidden)
            {
                _logger.Debug(@"Note with ID: {MessageId}, is hidden, not processing", _messageId);
                return false;
            }

            if (_message.BoxType == Interop.GroupwareTypeLibrary.MessageBoxTypeConstants.GWBOX_SENT)
            {
                _logger.Debug(@"Note with ID: {MessageId}, is in sent items, not processing", _messageId);
                return false;
            }

            try
            {
                _note = (Interop.GroupwareTypeLibrary.Note7)_message;
                // Date filtering runs before Read is captured or any field is copied, so a skipped
                // note is left untouched.
                if (!AllowAppointmentMigration(GetText((Interop.GroupwareTypeLibrary.FormattedText2)_note.Subject),
                    _note.StartDate))
                {
                    return false;
                }

                // Read is captured before the body and subject are read so the flag can be put
                // back afterwards, leaving an unread note unread.
                var wasRead = _note.Read;

                _logger.Debug("Processing appointment with ID: {NoteMessageID} and subject {NoteSubjectPlainText}", _note.MessageID,_note.Subject.PlainText);
                var internalAppointment = new InternalAppointment(_configuration, _userId);

                // The main calendar is used when the caller asks for it, or when the note sits in
                // a mail or shared-calendar folder. Otherwise the containing folder's name becomes
                // the calendar name.
                if (calendarType == CalendarType.MainCalendar
                    || _containingFolderType == Interop.GroupwareTypeLibrary.FolderTypeConstants.GWFOLDER_MAIL
                    || _containingFolderType == Interop.GroupwareTypeLibrary.FolderTypeConstants.GWFOLDER_SHARECALENDAR
                    )
                {
                    internalAppointment.CalendarName = InternalCalendar.MAIN_CALENDAR;
                }
                else
                {
                    internalAppointment.CalendarName = _folderName;
                }

                internalAppointment.Id = _messageId;
                internalAppointment.UserId = _userId;
                internalAppointment.CommonId = InternalAppointment
                    .GetCommonId(_configuration, _note.CommonMessageID);

                if (_note.Sender != null)
                {
                    _logger.Debug("Setting sender information");
                    internalAppointment.FromName = _note.Sender.DisplayName;
                    internalAppointment.FromAddress = _note.Sender.EmailAddress;
                }
                else
                {
                    _logger.Debug("Sender information not present, using self");
                    // With no sender, the name is the import name, a space and the family name.
                    // For example, ImportName jdoe with a null FamilyName gives "jdoe " with a
                    // trailing space. The address is built from the import name and the configured
                    // import domain.
                    internalAppointment.FromName = string.Format("{0} {1}",
                        _user.ImportName, (_user.FamilyName ?? string.Empty));
                    internalAppointment.FromAddress = EmailAddressUtil
                        .GetEmail(_user.ImportName, _configuration.ImportDomain);
                }

                _logger.Debug("Setting appointment fields");
                internalAppointment.Private = _note.Private;
                internalAppointment.Accepted = _note.Accepted;
                internalAppointment.AllDay = true;
                internalAppointment.TextContent = GetText((Interop.GroupwareTypeLibrary.FormattedText2)_note.BodyText);
                internalAppointment.StartDate = _note.StartDate;
                internalAppointment.EndDate = _note.StartDate;
                internalAppointment.MessageId = _note.MessageID;
                internalAppointment.Title = GetText((Interop.GroupwareTypeLibrary.FormattedText2)_note.Subject);
                
                // fix up ToRead flag.
                if (!wasRead)
                {
                    _note.Read = false;
                }

                _appointmentMessage = internalAppointment;
                return true;
            }
            catch (Exception ex)
            {
                if (retryCount > 4)
                {
                    _logger.Warn(ex,
                        @"Unexpected exception processing note with ID: {NoteMessageID}. Message is: {ExMessage}",
                        _note.MessageID, ex.Message);
                    throw;
                }
                _logger.Warn(ex,
                    @"Unexpected exception processing note with ID: {NoteMessageID}. Message is: {ExMessage}. Export will be retried.",
                    _note.MessageID, ex.Message);
                return ProcessNoteMessage(retryCount + 1, calendarType);
            }
        }

        /// <summary>
        /// Routes notes to ProcessNoteMessage. Every other appointment-typed item goes through the
        /// full appointment path, each starting with a retry count of 0.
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
        /// Builds an InternalAppointment from the Appointment6 view of the item. It returns false
        /// for hidden, sent or out-of-range items, and true once _appointmentMessage is set.
        /// Expanded recipients become To attendees, categories and free/busy are copied, and
        /// attachments are added when the configuration allows. Failures rerun the method, and the
        /// sixth failure is rethrown.
        /// </summary>
        private bool ProcessAppointmentMessage(int retryCount, CalendarType calendarType)
        {
            if (_message.Hidden)
            {
                _logger.Debug(@"Appointment with ID: {MessageId}, is hidden, not processing", _messageId);
                return false;
            }

            if (_message.BoxType == Interop.GroupwareTypeLibrary.MessageBoxTypeConstants.GWBOX_SENT)
            {
                _logger.Debug(@"Appointment with ID: {MessageId}, is in sent items, not processing", _messageId);
                return false;
            }

            try
            {
                _appointment = (Interop.GroupwareTypeLibrary.Appointment6)_message;
                if (!AllowAppointmentMigration(GetText((Interop.GroupwareTypeLibrary.FormattedText2)_appointment.Subject),
                    _appointment.StartDate))
                {
                    return false;
                }

                // Captured before any body or subject read so the unread state can be restored at
                // the end.
                var appointmentWasRead = _appointment.Read;

                _logger.Debug("Processing appointment with ID: {0} and subject {1}, and view name: {2}",
                    _appointment.MessageID, _appointment.Subject.PlainText,
                    _appointment.ViewName);

                var internalAppointment = new InternalAppointment(_configuration, _userId);

                if (calendarType == CalendarType.MainCalendar
                    || _containingFolderType == Interop.GroupwareTypeLibrary.FolderTypeConstants.GWFOLDER_MAIL
                    || _containingFolderType == Interop.GroupwareTypeLibrary.FolderTypeConstants.GWFOLDER_SHARECALENDAR
                    )
                {
                    internalAppointment.CalendarName = InternalCalendar.MAIN_CALENDAR;
                }
                else
                {
                    internalAppointment.CalendarName = _folderName;
                }

                internalAppointment.Id = _messageId;
                internalAppointment.UserId = _userId;

                if (_appointment.Sender != null)
                {
                    _logger.Debug("Setting sender information");
                    internalAppointment.FromName = _appointment.Sender.DisplayName;
                    internalAppointment.FromAddress = _appointment.Sender.EmailAddress;
                }
                else
                {
                    _logger.Debug("Sender information not present, using self");
                    internalAppointment.FromName =
                        string.Format("{0} {1}",
                            _user.GivenName == null
                                ? _user.ImportName
                                : _user.ImportName,
                            _user.FamilyName == null
                                ? string.Empty
                                : _user.FamilyName);
                    internalAppointment.FromAddress = EmailAddressUtil.GetEmail(_user.ImportName,
                        _configuration.ImportDomain);
                }

                // Posted appointments always count as owned. Otherwise ownership comes from
                // IsAppointmentOwner, given the sender's address and the parent's owner address,
                // and only when sender, parent and owner are all present; in any other case
                // IsOwner keeps its initial value.
                if (_isPosted)
                {
                    _logger.Debug("Permitting owner migration as appointment is posted");
                    internalAppointment.IsOwner = true;
                }
                else if (_appointment.Sender != null && _appointment.Parent != null &&
                         _appointment.Parent.Owner != null)
                {
                    internalAppointment.IsOwner = IsAppointmentOwner(_appointment.Sender.EmailAddress,
                        _appointment.Parent.Owner.EmailAddress);
                }

                _logger.Debug("Setting appointment fields");
                internalAppointment.Private = _appointment.Private;
                internalAppointment.Accepted = _appointment.Accepted;
                // AllDay exists only on the Appointment7 interface, so it is read only when the
                // configured platform is GroupWise 7 or later. A failed cast is logged as a
                // warning, and the appointment continues without the flag.
                if (_configuration.MigrationPlatform >= MigrationPlatformExport.GroupWise70)
                {
                    try
                    {
                        var appointment7 = (Interop.GroupwareTypeLibrary.Appointment7)_appointment;
                        internalAppointment.AllDay = appointment7.AllDay;
                    }
                    catch (Exception aex)
                    {
                        _logger.Warn(@"Unable to set appointment all day flag. Do you have the correct GroupWise version set?. Message is: {AexMessage}", aex.Message);
                    }
                    
                }
                internalAppointment.TextContent = GetText((Interop.GroupwareTypeLibrary.FormattedText2)_appointment.BodyText);
                internalAppointment.Duration = _appointment.Duration;
                internalAppointment.EndDate = _appointment.EndDate;
                internalAppointment.CommonId = InternalAppointment
                    .GetCommonId(_configuration, _appointment.CommonMessageID);
                internalAppointment.MessageId = _appointment.MessageID;
                // The alarm flag and its lead time in minutes map directly to the reminder
                // settings.
                internalAppointment.Reminder = _appointment.AlarmSet;
                internalAppointment.ReminderTime = _appointment.AlarmReminderMinutes;
                internalAppointment.StartDate = _appointment.StartDate;
                internalAppointment.Title = GetText((Interop.GroupwareTypeLibrary.FormattedText2)_appointment.Subject);

                internalAppointment.Location = _appointment.Place;
                // Both helpers read _appointment, so they must run after the cast at the start of
                // the try block.
                AddRecipients(internalAppointment);
                SetAppointmentCategories(internalAppointment);
                // Busy and out-of-office show as busy, while free and no-information show as free.
                // A value outside these four maps to Unknown but still shows as busy.
                switch (_appointment.BusyType)
                {
                    case Interop.GroupwareTypeLibrary.TimeBlockConstants.GWFB_BUSY:
                        internalAppointment.FreeBusyType = FreeBusyType.Busy;
                        internalAppointment.ShowBusy = true;
                        break;

                    case Interop.GroupwareTypeLibrary.TimeBlockConstants.GWFB_FREE:
                        internalAppointment.FreeBusyType = FreeBusyType.Free;
                        internalAppointment.ShowBusy = false;
                        break;

                    case Interop.GroupwareTypeLibrary.TimeBlockConstants.GWFB_OUTOFOFFICE:
                        internalAppointment.FreeBusyType = FreeBusyType.OutOfOffice;
                        internalAppointment.ShowBusy = true;
                        break;

                    case Interop.GroupwareTypeLibrary.TimeBlockConstants.GWFB_NOINFORMATION:
                        internalAppointment.FreeBusyType = FreeBusyType.NoInformation;
                        internalAppointment.ShowBusy = false;
                        break;

                    default:
                        internalAppointment.ShowBusy = true;
                        internalAppointment.FreeBusyType = FreeBusyType.Unknown;
                        break;
                }
                var message = (Interop.GroupwareTypeLibrary.Message2)_appointment;
                AddItemAttachments(internalAppointment, message);
                
                // Fix up ToRead flag.
                if (!appointmentWasRead)
                {
                    _appointment.Read = false;
                }

                _appointmentMessage = internalAppointment;
                return true;
            }
            catch (Exception ex)
            {
                if (retryCount > 4)
                {
                    _logger.Warn(ex,
                        @"Unexpected exception processing appointment with ID: {AppointmentMessageID}. Message is: {ExMessage}",
                        _appointment.MessageID, ex.Message);
                    throw;
                }
                _logger.Warn(ex,
                    @"Unexpected exception processing appointment with ID: {AppointmentMessageID}. Message is: {ExMessage}. Export will be retried.",
                    _appointment.MessageID, ex.Message);
                return ProcessAppointmentMessage(retryCount + 1, calendarType);
            }
        }

        /// <summary>
        /// Shared date filter for notes and appointments. The title is passed for logging or
        /// filtering, and the fourth argument is always an empty string here. A false result makes
        /// the caller return false before copying any field.
        /// </summary>
        private bool AllowAppointmentMigration(string title, DateTime startDate)
        {
            return AppointmentFilter.CheckAppointmentDateIsInRange(_configuration,
                _messageId, title, string.Empty, startDate);
        }

        /// <summary>
        /// Copies file attachments of a task or appointment into internalItem. Only GWOBJ_FILE
        /// objects are read. Files larger than the per-message limit are skipped with a warning,
        /// and the TEXT.CALENDAR and Mime.822 parts are always skipped. Failures on one attachment
        /// are logged and the loop moves on. Failures around the loop are logged too, so the item
        /// is still exported without its attachments.
        /// </summary>
        private void AddItemAttachments(InternalRepeatingItem internalItem,
            Interop.GroupwareTypeLibrary.Message2 message)
        {
            Interop.GroupwareTypeLibrary.Attachments attachments = null;

            try
            {
                if (!_configuration.MigrateAppointmentAttachments(
                        internalItem is InternalAppointment))
                {
                    _logger.Debug(@"Ignore extract/adding attachments");
                    return;
                }

                attachments = message.Attachments;
                if (attachments.Count > 0)
                {
                    _logger.Debug(@"Adding {AttachmentsCount} attachments to item from message: {MessageMessageID}",
                        attachments.Count, message.MessageID);
                    // GroupWise collections are 1-based, so the index runs from 1 to Count
                    // inclusive; with 3 attachments j takes the values 1, 2 and 3.
                    for (var j = 1; j < attachments.Count + 1; j++)
                    {
                        Interop.GroupwareTypeLibrary.Attachment2 att = null;
                        try
                        {
                            att = (Interop.GroupwareTypeLibrary.Attachment2)attachments.Item(j);

                            if (att != null)
                            {
                                if (att.ObjType.Equals(
                                        Interop.GroupwareTypeLibrary.AttachmentTypeConstants.GWOBJ_FILE))
                                {
                                    // The limit depends on whether the user is a group or public
                                    // folder. An attachment over it is skipped, and the item keeps
                                    // no placeholder for it.
                                    if (att.AttachmentSize > _configuration
                                            .GetMaxMessageSize(_user.IsGroupOrPublicFolder()))
                                    {
                                        _logger.Warn(
                                            "Skipping attachment from item Id, attachment is too big: {0}, {1}, {2}, {3}",
                                            att.Parent.Parent.MessageID,
                                            att.ObjType, att.fileName,
                                            att.AttachmentSize);

                                        continue;
                                    }

                                    _logger.Debug(@"Checking attachment from message Id: {0}, {1}, {2}",
                                        att.Parent.Parent.MessageID,
                                        att.ObjType, att.fileName);

                                    if (StrCalendarAttachment.Equals(att.fileName,
                                            StringComparison.InvariantCultureIgnoreCase) ||
                                        StrMimeAttachment.Equals(att.fileName,
                                            StringComparison.InvariantCultureIgnoreCase)
                                       )
                                    {
                                        continue;
                                    }

                                    _logger.Debug(@"Adding {AttachmentObjType} attachment to item, {AttachmentFileName}",
                                        att.ObjType, att.fileName);
                                    internalItem.Attachments.Add(new ItemAttachment
                                    {
                                        FileName = att.fileName,
                                        IsInline = false,
                                        Content = ReadAttachment(att)
                                    });
                                    // Reaching here or the continue statements above skips the
                                    // "Skipping" log. Only non-file objects, or an attachment that
                                    // is null, fall through to it.
                                    continue;
                                }
                            }

                            _logger.Debug(@"Skipping attachment {AttachmentObjType}, {AttachmentFileName}",
                                att.ObjType, att.fileName);
                        }
                        catch (Exception ex)
                        {
                            _logger.Warn("Unable to add attachment {I}. Message is: {ExMessage}", j, ex.Message);
                        }
                        finally
                        {
                            ComObjectReleaseUtil.Release(ref att);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Warn(@"Unable to add attachments. Message is: {ExMessage}",
                    ex.Message);
            }
            finally
            {
                ComObjectReleaseUtil.Release(ref attachments);
            }
        }


        /// <summary>
        /// Public entry for mail. The date-range check applies, the message is not treated as
        /// attached, and the retry count starts at 0.
        /// </summary>
        public bool ProcessMailMessage(UserStatistics statistics)
        {
            return ProcessMailMessage(statistics, false, false, 0);
        }

        /// <summary>
        /// Builds _emailMessage from the item. It sets the trash, archive or folder placement,
        /// categories and flag, then loads the content from server MIME, from the attached MIME
        /// part, or field by field, in that order of preference. It then applies the charset fix,
        /// creation date and checklist info, runs CheckRequiredFields and PostProcessMessage, and
        /// returns true when the message should be saved. The ignoreDateRange and attached
        /// parameters are set by AddAttachments when an embedded message is exported.
        /// </summary>
        private bool ProcessMailMessage(UserStatistics statistics,
            bool ignoreDateRange, bool attached, int retryCount)
        {
            if (_message.Hidden)
            {
                _logger.Debug(@"Message with ID: {MessageId}, is hidden, not processing", _messageId);
                return false;
            }

            try
            {
                _logger.Debug(@"Processing email message with ID: {0}, Raw ID: {1}, Attached: {2}, Subject: {3}, Attachments State: {4}, Recipients State: {5}, BodyText State: {6}",
                    _messageId, _message.MessageID, attached,
                    _message.Subject?.PlainText,
                    _message.DownloadStatus.AttachmentsState,
                    _message.DownloadStatus.RecipientsState,
                    _message.DownloadStatus.BodyTextState);

                _emailMessage = MailMessageFactory.Create(_configuration, _userId);
                _emailMessage.Id = _messageId;
                _emailMessage.UserId = _userId;
                _emailMessage.IsRead = _message.Read;
                _emailMessage.MessageId = _message.MessageID;

                // Deleted items go to trash. They keep their folder name only when they sit in a
                // mail or shared-calendar folder and that name is not empty. They never receive
                // archive naming or category labels.
                if (_message.Deleted)
                {
                    _emailMessage.IsTrash = true;

                    if ((_containingFolderType == Interop.GroupwareTypeLibrary.FolderTypeConstants.GWFOLDER_MAIL
                         || _containingFolderType == Interop.GroupwareTypeLibrary.FolderTypeConstants.GWFOLDER_SHARECALENDAR
                         )
                        && !string.IsNullOrEmpty(_folderName))
                    {
                        _emailMessage.FolderName = _folderName;
                    }
                }
                else
                {
                    // Archive naming has three options. NameOfYearMigrated puts the message in the
                    // folder named by GroupWiseArchiveName. NameOfFolderMigrated keeps the normal
                    // folder placement. ArchiveFolderMigrated keeps the normal placement and also
                    // adds GroupWiseArchiveName as a label. Any other setting leaves the archived
                    // message without a folder.
                    if (_isArchive)
                    {
                        _emailMessage.IsArchive = true;

                        if (_configuration.GroupWiseArchiveNaming ==
                            GroupWiseArchiveNaming.NameOfYearMigrated)
                        {
                            _emailMessage.FolderName = _configuration.GroupWiseArchiveName;
                        }
                        else if (_configuration.GroupWiseArchiveNaming ==
                                 GroupWiseArchiveNaming.NameOfFolderMigrated)
                        {
                            SetFolderType(_emailMessage);
                        }
                        else if (_configuration.GroupWiseArchiveNaming ==
                                 GroupWiseArchiveNaming.ArchiveFolderMigrated)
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

                // Only high priority sets the flag. Normal and low priority leave IsFlagged as
                // created.
                if (_message.Priority == Interop.GroupwareTypeLibrary.MessagePriorityConstants.GWMAIL_PRI_HIGH)
                {
                    _emailMessage.IsFlagged = true;
                }

                var mimeStatus = MimeMessageStatus.Unknown;

                // Server MIME generation needs both the configuration switch and GroupWise 8 or
                // later, because GetMIME is on the Mail8 interface.
                if (_configuration.GroupWiseServerMimeGeneration
                    && _configuration.MigrationPlatform >= MigrationPlatformExport.GroupWise80)
                {
                    mimeStatus = GetMessageFromServerMime(mimeStatus);
                }

                // The attached MIME part is tried when server MIME was not used or did not parse,
                // and only when attachments are migrated. With MigrateAttachments off, a failed
                // server MIME goes straight to the fallback.
                if (mimeStatus != MimeMessageStatus.Ok
                    && _configuration.MigrateAttachments)
                {
                    mimeStatus = GetMessageFromMimeAttachment(_emailMessage);
                }

                //Turkish 8859-9 + utf8-8bit iso-8859-9 hackiness
                string body = null;
                // body and htmlBody stay null on the MIME paths, which makes ApplyTurkishFix do
                // nothing for messages loaded from MIME.
                string htmlBody = null;

                //Attempt to build message from GroupWise message proper is a fallback approach
                if (mimeStatus != MimeMessageStatus.Ok)
                {
                    _logger.Debug(@"Message with ID: {0} and Subject: {1}. Could not obtain message from Mime attachment, creating from GroupWise message",
                        _messageId,
                        ((Interop.GroupwareTypeLibrary.FormattedText2)(_message.Subject))?.Unicode);

                    // TooBigWithAttachments lets the fallback replace the body when ModifyMessages
                    // is on. Invalid, NotAttachment and Unknown all copy the real body.
                    if (mimeStatus ==
                        MimeMessageStatus.TooBigWithAttachments)
                    {
                        GetMessageFromGroupWiseMessage(_emailMessage, true);
                    }
                    else
                    {
                        GetMessageFromGroupWiseMessage(_emailMessage, false);
                    }

                    if (_configuration.MigrateAttachments)
                    {
                        // On the fallback path, attachments (including embedded messages and the
                        // text.htm body) are added separately because no MIME carried them.
                        AddAttachments(_emailMessage);    
                    }
                    body = _emailMessage.GetPlainTextBody();
                    htmlBody = _emailMessage.GetHtmlBody();
                }
                
                ApplyTurkishFix(_emailMessage, body, htmlBody);

                //Fix Oct 2020, created date/time should be derived via create date, per user request.
                _emailMessage.SetDate(_message.CreationDate.ToUniversalTime());

                SetCheckListInfo(_emailMessage);

                // A message that fails CheckRequiredFields is dropped unless ignoreDateRange is
                // set. AddAttachments sets it for embedded mail, so attached messages are kept
                // even when they would fail this check.
                if (!CheckRequiredFields(_emailMessage, _configuration.ImportDomain, false)
                    && !ignoreDateRange)
                {
                    return false;
                }

                PostProcessMessage(statistics, _user, false);
                // If the exported message ends up unread, the GroupWise item is set unread again,
                // so processing does not leave it marked as read.
                if (!_emailMessage.IsRead)
                {
                    _message.Read = false;
                }
                return true;
            }
            catch (Exception ex) when (IsNonRetryableException(ex, retryCount, 2))
            {
                _logger.Warn(ex, @"Unexpected exception processing message with ID: {MessageId}. Message is: {ExMessage}. Export will not be retried.", _messageId, ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, @"Unexpected exception processing message with ID: {MessageId}. Message is: {ExMessage}. Export will be retried.", _messageId, ex.Message);
                return ProcessMailMessage(statistics, ignoreDateRange, attached, retryCount + 1);
            }
        }

        /// <summary>
        /// Asks GroupWise, through Mail8.GetMIME, to write the item as MIME into a temporary file,
        /// then loads the file's bytes into _emailMessage. The result is Ok when the bytes parse,
        /// and Invalid when they do not or when anything throws. If no file is written, the
        /// incoming status (Unknown from the caller) is returned unchanged. The temporary file is
        /// deleted in finally in every case.
        /// </summary>
        private MimeMessageStatus GetMessageFromServerMime(MimeMessageStatus status)
        {

            var fileName = _configuration.StorageContext.GetTempFileName(_configuration.ApplicationName);

            Interop.GroupwareTypeLibrary.FormattedText2 subject = null;
            string unicodeSubject = string.Empty;
            try
            {
                subject = (Interop.GroupwareTypeLibrary.FormattedText2)_message.Subject;
                unicodeSubject = subject.Unicode;

                var msg8 = (Interop.GroupwareTypeLibrary.Mail8)_message;
                _logger.Debug(@"Message with ID: {0} and Subject: {1}. Attempting to generate MIME message on the server",
                    _messageId,
                    unicodeSubject);
                msg8.GetMIME(fileName);

                if (File.Exists(fileName))
                {
                    status = _emailMessage.SetFromMimeBytes(File.ReadAllBytes(fileName)) ? MimeMessageStatus.Ok : MimeMessageStatus.Invalid;
                }
                _logger.Debug(@"Message with ID: {0} and Subject: {1}. Server MIME generation status: {2}",
                    _messageId,
                    unicodeSubject, status);
            }
            catch (Exception ex)
            {
                _logger.Warn(@"Message with ID: {0} and Subject: {1}. Server MIME generation failed: {2}",
                    _messageId,
                    unicodeSubject, ex.Message);
                status = MimeMessageStatus.Invalid;
            }
            finally
            {
                ComObjectReleaseUtil.Release(ref subject);
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
            }

            return status;
        }

        /// <summary>
        /// Switches the outgoing charset to iso-8859-9 with 8bit transfer encoding when either body
        /// contains any of the four listed letters. A null body is ignored, so a message where both
        /// are null is left as it was.
        /// </summary>
        private static void ApplyTurkishFix(IInternalMailMessage emailMessage, string body, string htmlBody)
        {
            if ((body != null && body.IndexOfAny(
                     new[]
                     {
                         'Ğ', // \u011e
                         'İ', // \u0130
                         'ğ', // \u011f
                         'ı' // \u0131
                     }) != -1)
                ||
                (htmlBody != null && htmlBody.IndexOfAny(
                    new[]
                    {
                        'Ğ', // \u011e
                        'İ', // \u0130
                        'ğ', // \u011f
                        'ı' // \u0131
                    }) != -1)
            )
            {
                emailMessage.Charset = @"iso-8859-9";
                emailMessage.AddHeaderField(@"content-transfer-encoding", @"8bit");
            }
        }

        /// <summary>
        /// Placement rules in order. Sent-box items are sent. Items in a mail folder or inside the
        /// mailbox are inbox. Items in the mail cabinet go to "Cabinet". A mail or shared-calendar
        /// folder with a non-empty name then overrides the folder name. For example, a received
        /// item in a mail folder named Projects ends up as inbox with FolderName Projects.
        /// </summary>
        private void SetFolderType(IInternalMailMessage emailMessage)
        {
            if (_message.BoxType == Interop.GroupwareTypeLibrary.MessageBoxTypeConstants.GWBOX_SENT)
            {
                emailMessage.IsSent = true;
            }
            else if (_containingFolderType ==
                     Interop.GroupwareTypeLibrary.FolderTypeConstants.GWFOLDER_MAIL
                     || _insideMailbox)
            {
                emailMessage.IsInbox = true;
            }
            else if (_containingFolderType ==
                     Interop.GroupwareTypeLibrary.FolderTypeConstants.GWFOLDER_MAILCABINET)
            {
                emailMessage.FolderName = @"Cabinet";
            }

            if (_containingFolderType ==
                Interop.GroupwareTypeLibrary.FolderTypeConstants.GWFOLDER_MAIL
                || _containingFolderType ==
                Interop.GroupwareTypeLibrary.FolderTypeConstants.GWFOLDER_SHARECALENDAR)
            {
                if (!string.IsNullOrEmpty(_folderName))
                {
                    emailMessage.FolderName = _folderName;
                }
            }

            // Items inside the cabinet are never sent or inbox, whatever the checks above set.
            // Their folder name is kept.
            if (_insideCabinet)
            {
                emailMessage.IsSent = false;
                emailMessage.IsInbox = false;
            }
        }

        /// <summary>
        /// Marks messages shown on the GroupWise checklist as tasks: completed becomes Complete,
        /// otherwise Marked, and a real due date becomes FlagDueTime. The Mail4 cast or property
        /// reads can fail for some items; such failures are logged and the message is exported
        /// without task info.
        /// </summary>
        private void SetCheckListInfo(IInternalMailMessage emailMessage)
        {
            try
            {
                var message = (Interop.GroupwareTypeLibrary.Mail4)_message;
                if (message.ShowOnChecklist)
                {
                    emailMessage.IsTask = true;
                    emailMessage.MailFlagStatus = message.ChecklistCompleted
                        ? MailFlagStatus.Complete
                        : MailFlagStatus.Marked;

                    // GroupWise uses a fixed marker date for "no due date", so only other values
                    // are copied.
                    if (!message.ChecklistDueDate.Equals(DateTimeUtility.GroupWiseNoDueDateTime))
                    {
                        emailMessage.FlagDueTime = message.ChecklistDueDate;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Warn(@"Unexpected exception processing task info for message with ID: {0}, Class: {1}. Message is: {2}",
                    _messageId, _message.ClassName, ex.Message);
            }
        }

        /// <summary>
        /// Copies GroupWise category names, in order, onto the appointment. The new list is
        /// assigned only after the loop finishes, so on any failure appt.Categories keeps its
        /// earlier value and the error is logged.
        /// </summary>
        private void SetAppointmentCategories(InternalRepeatingItem appt)
        {
            Interop.GroupwareTypeLibrary.Categories cats = null;
            try
            {
                _logger.Debug(@"Message Id {MessageId}. SetAppointmentCategories", _messageId);
                cats = _appointment.Categories;
                var categories = new List<ColoredCategory>();
                for (var j = 1; j < cats.Count + 1; j++)
                {
                    Interop.GroupwareTypeLibrary.Category cat = null;
                    try
                    {
                        cat = cats.Item(j);
                        categories.Add(new ColoredCategory
                        {
                            Name = cat.Name
                        });
                    }
                    finally
                    {
                        ComObjectReleaseUtil.Release(ref cat);
                    }
                }

                appt.Categories = categories;
            }
            catch (Exception ex)
            {
                _logger.Warn(@"Unexpected exception processing appointmentcategories for message with ID: {0}, Class: {1}. Message is: {2}",
                    _messageId, _message.ClassName, ex.Message);
            }
            finally
            {
                ComObjectReleaseUtil.Release(ref cats);
            }
        }

        /// <summary>
        /// Each category becomes a label on the mail. Labels are added one at a time, so those
        /// added before a failure stay on the message.
        /// </summary>
        private void SetCategories(IInternalMailMessage emailMessage)
        {
            Interop.GroupwareTypeLibrary.Categories cats = null;
            try
            {
                _logger.Debug(@"Message Id {MessageId}. SetCategories", _messageId);
                cats = ((Interop.GroupwareTypeLibrary.Mail4)_message).Categories;
                for (var j = 1; j < cats.Count + 1; j++)
                {
                    Interop.GroupwareTypeLibrary.Category cat = null;
                    try
                    {
                        cat = cats.Item(j);
                        emailMessage.AddLabel(cat.Name);
                    }
                    finally
                    {
                        ComObjectReleaseUtil.Release(ref cat);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Warn(@"Unexpected exception processing categories for message with ID: {MessageId}, Class: {MessageClassName}. Message is: {ExMessage}",
                    _messageId, _message.ClassName, ex.Message);
            }
            finally
            {
                ComObjectReleaseUtil.Release(ref cats);
            }
        }

        /// <summary>
        /// Fallback builder used when no MIME could be loaded. It copies the recipients, user
        /// agent, sender, body, creation date and subject from the GroupWise object. When oversize
        /// is true and ModifyMessages is on, the body is replaced by a notice quoting _messageId.
        /// </summary>
        private void GetMessageFromGroupWiseMessage(IInternalMailMessage emailMessage, bool oversize)
        {
            _logger.Debug(@"Message Id {MessageId}. GetMessageFromGroupWiseMessage", _messageId);
            AddRecipients(emailMessage);

            emailMessage.Mailer = VersionHelper.GetUserAgent();

            if (!string.IsNullOrEmpty(_message.Sender.DisplayName))
            {
                emailMessage.FromName = _message.Sender.DisplayName;
            }

            // In some cases GroupWise stores only displayname without email address
            // which does not generate valid MIME messages;  which is why this fallback logic is added.
            var email = _message.Sender.EmailAddress;
            if (!email.Contains(@"@"))
            {
                var extract = StringUtil.ExtractEmailAddress(emailMessage.FromName, true);

                if (StringUtil.IsValidEmail(extract))
                {
                    email = extract;
                    // Remove email bits from DisplayName and trim non-lettersordigits from end  
                    // to avoid "A.B.@c.org" and "\"A.B\"@c.org"  turning into "A.B" or "A.B\""
                    var displayName = emailMessage.FromName.Replace(extract, string.Empty)
                        .Trim(new[] { ' ', '"', '\'', '<', '>' });
                    if (!string.IsNullOrWhiteSpace(displayName))
                    {
                        emailMessage.FromName = displayName;
                    }
                }
            }

            emailMessage.FromAddress = email;

            if (_configuration.ModifyMessages && oversize)
            {
                _logger.Debug(@"Message Id {MessageId}. Message body was too large, will be replaced", _messageId);
                emailMessage.Body = string.Format(@"The body of this message was removed as it is too large for transfer into the destination system. The original message ID was {0}. Please contact your system administrator for further information", _messageId);
            }
            else
            {
                emailMessage.Body = GetText((Interop.GroupwareTypeLibrary.FormattedText2)_message.BodyText);

                // The body is measured as UTF-8 bytes, not characters, so 3,000 two-byte
                // characters count as 6,000 against the per-message limit.
                if (_configuration.ModifyMessages
                    && Encoding.UTF8.GetByteCount(emailMessage.Body) > _configuration.GetMaxMessageSize(_user.IsGroupOrPublicFolder()))
                {
                    _logger.Debug(@"Message Id {MessageId}. Message body was too large, will be replaced", _messageId);
                    emailMessage.Body = string.Format(@"The body of this message was removed as it is too large for transfer into the destination system. The original message ID was {0}. Please contact your system administrator for further information", _messageId);
                }
            }
            
            //Fix Oct 2020, created date/time should be derived via create date, per user request.
            emailMessage.SetDate(_message.CreationDate.ToUniversalTime());

            emailMessage.Subject = GetText((Interop.GroupwareTypeLibrary.FormattedText2)_message.Subject);
        }

        /// <summary>
        /// Returns the plain text, or an empty string for a null object, and always releases the
        /// wrapper. Callers pass a freshly fetched property, so nothing else holds this reference.
        /// </summary>
        private static string GetText(Interop.GroupwareTypeLibrary.FormattedText2 text)
        {
            try
            {
                return text?.PlainText ?? string.Empty;
            }
            finally
            {
                ComObjectReleaseUtil.Release(ref text);
            }
        }

        /// <summary>
        /// Copies recipients onto the mail by target type: To, CC and BC map to AddTo, AddCC and
        /// AddBcc. Any other target type is skipped. Exceptions are not caught here; they reach
        /// ProcessMailMessage's retry logic, and the finally releases the collection.
        /// </summary>
        private void AddRecipients(IInternalMailMessage emailMessage)
        {
            _logger.Debug(@"Message Id {MessageId}. AddRecipients(IInternalMailMessage)", _messageId);
            Interop.GroupwareTypeLibrary.Recipients recipients = null;

            try
            {
                _logger.Debug("Getting recipients. Expanded: {ConfigurationGroupWiseUseMailExpandedRecipients}",
                    _configuration.GroupWiseUseMailExpandedRecipients);

                // The configuration chooses between the expanded recipient list and the plain one.
                // The plain list can show placeholder members for groups whose membership is not
                // open.
                if (_configuration.GroupWiseUseMailExpandedRecipients)
                {
                    recipients = _message.ExpandedRecipients;
                }
                else
                {
                    //Method seems to generically produce “hidden members” if membership is not open.
                    //http://office.microsoft.com/en-gb/outlook-help/how-do-you-show-members-of-a-distribution-list-instead-of-hidden-members-when-you-have-permissions-to-view-its-properties-HA001221790.aspx
                    recipients = _message.Recipients;
                }

                _logger.Debug("Found {RecipientsCount} recipients", recipients.Count);
                
                for (var j = 1; j < recipients.Count + 1; j++)
                {
                    Interop.GroupwareTypeLibrary.Recipient recipient = null;
                    try
                    {
                        _logger.Debug("Getting recipient {I}", j);
                        recipient = recipients.Item(j);
                        _logger.Debug("Obtained recipient: {RecipientDisplayName} ({RecipientEmailAddress}), {RecipientTargetType}",
                            recipient.DisplayName, recipient.EmailAddress,
                            recipient.TargetType);
                        if (recipient.TargetType ==
                            Interop.GroupwareTypeLibrary.AddressTargetTypeConstants.GWMAIL_TO)
                        {
                            emailMessage.AddTo(recipient.DisplayName,
                                recipient.EmailAddress);
                        }
                        else if (recipient.TargetType ==
                                 Interop.GroupwareTypeLibrary.AddressTargetTypeConstants.GWMAIL_CC)
                        {
                            emailMessage.AddCC(recipient.DisplayName,
                                recipient.EmailAddress);
                        }
                        else if (recipient.TargetType ==
                                 Interop.GroupwareTypeLibrary.AddressTargetTypeConstants.GWMAIL_BC)
                        {
                            emailMessage.AddBcc(recipient.DisplayName,
                                recipient.EmailAddress);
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
        /// Adds attendees to an appointment from the expanded recipients. Only addresses are kept,
        /// and all are added as To; names and CC or BC types are dropped. Addresses are collected
        /// first and added only after the COM loop, so a failure while reading recipients adds none
        /// of them.
        /// </summary>
        private bool AddRecipients(InternalAppointment appointmentMessage)
        {
            var hasValidRecipients = false;
            _logger.Debug(@"Message Id {MessageId}. AddRecipients(InternalAppointment)", _messageId);
            Interop.GroupwareTypeLibrary.Recipients recipients = null;

            try
            {
                recipients = _appointment.ExpandedRecipients;
                var recipientsList = new List<string>();
                //Method seems to generically produce “hidden members” if membership is not open.
                //http://office.microsoft.com/en-gb/outlook-help/how-do-you-show-members-of-a-distribution-list-instead-of-hidden-members-when-you-have-permissions-to-view-its-properties-HA001221790.aspx
                for (var j = 1; j < recipients.Count + 1; j++)
                {
                    Interop.GroupwareTypeLibrary.Recipient recipient = null;
                    try
                    {
                        recipient = recipients.Item(j);
                        recipientsList.Add(recipient.EmailAddress);
                    }
                    finally
                    {
                        ComObjectReleaseUtil.Release(ref recipient);
                    }
                }

                if (recipientsList.Count > 0)
                {
                    foreach (var recipient in recipientsList)
                    {
                        appointmentMessage.AddTo(recipient);
                    }
                }
            }
            finally
            {
                ComObjectReleaseUtil.Release(ref recipients);
            }

            return hasValidRecipients;
        }

        /// <summary>
        /// Looks for an attached Mime.822 file and loads the message from it. The first pass finds
        /// the MIME part and sums the sizes of the other file, embedded and URL attachments. The
        /// second pass parses the MIME bytes. It returns NotAttachment, TooBigWithAttachments,
        /// Invalid or Ok, and Ok is also returned when the second pass finds nothing to parse.
        /// </summary>
        private MimeMessageStatus GetMessageFromMimeAttachment(IInternalMailMessage emailMessage)
        {
            _logger.Debug(@"Message Id {MessageId}. GetMessageFromMimeAttachment", _messageId);
            var hasAttachedMime = false;
            Interop.GroupwareTypeLibrary.Attachments attachments = null;
            try
            {
                attachments = _message.Attachments;
                _logger.Debug(@"Message Id {MessageMessageID}, Raw Id: {MessageId}. Checking {AttachmentsCount} attachments",
                    _message.MessageID, _messageId, attachments.Count);

                var mimeMessageSize = (long)0;
                var otherAttachmentSize = (long)0;
                for (var j = 1; j < attachments.Count + 1; j++)
                {
                    Interop.GroupwareTypeLibrary.Attachment2 att = null;
                    try
                    {
                        att = (Interop.GroupwareTypeLibrary.Attachment2)attachments.Item(j);

                        if (att != null)
                        {
                            _logger.Debug(@"Checking attachment from Message: {0} title: {1}, Attachment type: {2}",
                                    att.Parent.Parent.MessageID, att.DisplayName, att.ObjType);
                            if (att.ObjType ==
                                Interop.GroupwareTypeLibrary.AttachmentTypeConstants.GWOBJ_FILE
                                && att.fileName.Equals(StrMimeAttachment,
                                    StringComparison.InvariantCultureIgnoreCase))
                            {
                                _logger.Debug(@"Has Mime attachment {AttachmentDisplayName}, Mime attachment size: {AttachmentAttachmentSize}",
                                        att.DisplayName, att.AttachmentSize);
                                hasAttachedMime = true;
                                mimeMessageSize = att.AttachmentSize;
                            }
                            else if (att.ObjType ==
                                        Interop.GroupwareTypeLibrary.AttachmentTypeConstants.GWOBJ_FILE
                                        || att.ObjType ==
                                        Interop.GroupwareTypeLibrary.AttachmentTypeConstants.GWOBJ_EMBEDDEDOBJECT
                                        || att.ObjType ==
                                        Interop.GroupwareTypeLibrary.AttachmentTypeConstants.GWOBJ_URL
                                        )
                            {
                                _logger.Debug(@"Attachment title: {0}, Attachment type: {1}, Size: {2}",
                                    att.DisplayName, att.ObjType, att.AttachmentSize);
                                otherAttachmentSize += att.AttachmentSize;
                            }
                        }
                    }
                    finally
                    {
                        ComObjectReleaseUtil.Release(ref att);
                    }
                }

                // A missing part, or one under MimeMessageTooSmall bytes, ends here before any
                // bytes are read.
                if (!hasAttachedMime || mimeMessageSize < MimeMessageTooSmall)
                {
                    _logger.Debug(@"Mime attachment not found or undersized: {MimeSize}", mimeMessageSize);
                    return MimeMessageStatus.NotAttachment;
                }

                // Sizes of the other attachments are subtracted before comparing. For example, a
                // 30 MB MIME part with 25 MB of other attachments counts as 5 MB. If the result is
                // still over the limit, the caller builds a body-less fallback.
                if ((mimeMessageSize - otherAttachmentSize) >
                    _configuration.GetMaxMessageSize(_user.IsGroupOrPublicFolder()))
                {
                    return MimeMessageStatus.TooBigWithAttachments;
                }

                // The second pass re-reads the collection and parses the MIME part. A parse
                // failure returns Invalid at once, leaving the message to the fallback.
                for (var j = 1; j < attachments.Count + 1; j++)
                {
                    Interop.GroupwareTypeLibrary.Attachment2 att = null;
                    try
                    {
                        att = (Interop.GroupwareTypeLibrary.Attachment2)attachments.Item(j);
                        if (att != null)
                        {
                            if (att.ObjType ==
                                Interop.GroupwareTypeLibrary.AttachmentTypeConstants.GWOBJ_FILE
                                && att.fileName.Equals(StrMimeAttachment,
                                    StringComparison.InvariantCultureIgnoreCase))
                            {
                                hasAttachedMime = true;
                                var bytes = ReadAttachment(att);
                                if (!emailMessage.SetFromMimeBytes(bytes))
                                {
                                    _logger.Warn("Unable to load message with details: {0}, message will be created from GroupWise message", emailMessage.LastErrorText);
                                    return MimeMessageStatus.Invalid;
                                }

                                // When the MIME carried no Message-ID, the exporter's key is used
                                // so the message still has one.
                                if (string.IsNullOrEmpty(emailMessage.MessageId))
                                {
                                    emailMessage.MessageId = _messageId;
                                }
                            }
                        }
                    }
                    finally
                    {
                        ComObjectReleaseUtil.Release(ref att);
                    }
                }
            }
            finally
            {
                ComObjectReleaseUtil.Release(ref attachments);
            }
            return MimeMessageStatus.Ok;
        }

        /// <summary>
        /// Adds the non-MIME parts of a fallback-built message. The first text.htm becomes the HTML
        /// body, and later ones are treated as ordinary files. Files within the size limits are
        /// attached, oversized ones leave an ".oversize" placeholder, and embedded messages are
        /// exported by a nested exporter. Attached mail is merged into this message, while attached
        /// appointments are saved as items of their own.
        /// </summary>
        private void AddAttachments(IInternalMailMessage emailMessage)
        {
            _logger.Debug(@"Message Id {MessageId}. AddAttachments", _messageId);

            Interop.GroupwareTypeLibrary.Attachments attachments = null;
            var gc = false;
            try
            {
                attachments = _message.Attachments;
                _logger.Debug(@"Message Id {MessageId}, Raw Id {MessageMessageID}. Processing {AttachmentsCount} attachments",
                    _messageId, _message.MessageID, attachments.Count);
                var hasHtmlBody = false;
                for (var j = 1; j < attachments.Count + 1; j++)
                {
                    Interop.GroupwareTypeLibrary.Attachment2 att = null;
                    Interop.GroupwareTypeLibrary.Message2 attachedMessage = null;
                    try
                    {
                        att = (Interop.GroupwareTypeLibrary.Attachment2)attachments.Item(j);
                        _logger.Debug(@"Checking attachment from message Id: {0}, name: {1}, attachment type: {2}, size: {3}",
                                att.Parent.Parent.MessageID, att.DisplayName, att.ObjType,
                                att.ObjType ==
                                Interop.GroupwareTypeLibrary.AttachmentTypeConstants.GWOBJ_FILE
                                    ? att.AttachmentSize
                                    : -1);
                        //mime message is not necessary here
                        if (!att.fileName.Equals(StrMimeAttachment,
                                StringComparison.InvariantCultureIgnoreCase))
                        {
                            // File, embedded-object and URL parts are all read as data. Other
                            // object types reach only the attached-message check below.
                            if (att.ObjType ==
                                Interop.GroupwareTypeLibrary.AttachmentTypeConstants.GWOBJ_FILE
                                || att.ObjType ==
                                Interop.GroupwareTypeLibrary.AttachmentTypeConstants.GWOBJ_EMBEDDEDOBJECT
                                || att.ObjType ==
                                Interop.GroupwareTypeLibrary.AttachmentTypeConstants.GWOBJ_URL)
                            {
                                // Only the first text.htm is used as the body. With PlainTextOnly
                                // it is still consumed, so it is not attached as a file.
                                if (att.fileName.ToLower(CultureInfo.InvariantCulture)
                                        .Equals("text.htm")
                                    && !hasHtmlBody)
                                {
                                    if (!_configuration.PlainTextOnly)
                                    {
                                        SetHtmlBody(emailMessage, att);
                                    }

                                    hasHtmlBody = true;
                                }
                                else if (_configuration.MigrateAttachments)
                                {
                                    // With DocumentsMigrationType set to Metadata, the per-message
                                    // limit is not applied. A negative reported size always counts
                                    // as oversize.
                                    if (_configuration.DocumentsMigrationType !=
                                        DocumentMigrationType.Metadata)
                                    {
                                        if ((att.AttachmentSize < 0) ||
                                            (att.AttachmentSize > _configuration
                                                .GetMaxMessageSize(_user.IsGroupOrPublicFolder())))
                                        {
                                            _logger.Debug(@"Message Id {0}. Attachment '{1}' is oversize at {2}, ignoring", _messageId, att.fileName, att.AttachmentSize);
                                            AddRemovedAttachment(emailMessage,
                                                att.fileName,
                                                ".oversize");
                                            continue;
                                        }
                                    }

                                    // The overall GroupWise attachment limit applies to every
                                    // migration type. An attachment over it leaves a placeholder
                                    // and is not read.
                                    if ((att.AttachmentSize < 0) ||
                                        (att.AttachmentSize > _configuration
                                            .GroupWiseMaxOverallAttachmentSize))
                                    {
                                        _logger.Warn("Message Id {0}. Attachment '{1}' exceeds maximum possible attachment size at {2}, ignoring", _messageId, att.fileName, att.AttachmentSize);
                                        AddRemovedAttachment(emailMessage,
                                            att.fileName, ".oversize");
                                        continue;
                                    }

                                    _logger.Debug(@"Message Id {0}. Processing attachment '{1}' at size {2}", _messageId, att.fileName, att.AttachmentSize);
                                    var attachedBytes = ReadAttachment(att);
                                    emailMessage.AddDataAttachment(att.fileName,
                                        attachedBytes);
                                    // Records that attachment bytes were read, so a full memory
                                    // flush runs once the loop ends.
                                    gc = true;
                                }
                            }
                        }

                        // Embedded messages are checked whatever their file name. If reading
                        // att.Message fails, a "Corrupt message attachment" placeholder is added
                        // instead.
                        if (att.ObjType ==
                            Interop.GroupwareTypeLibrary.AttachmentTypeConstants.GWOBJ_MESSAGE)
                        {
                            try
                            {
                                attachedMessage = (Interop.GroupwareTypeLibrary.Message2)att.Message;
                            }
                            catch (Exception aex)
                            {
                                AddRemovedAttachment(emailMessage,
                                    "Corrupt message attachment", ".removed");
                                _logger.Debug(@"Message Id {MessageId}. Unable to add attached message, message is {ExMessage}", _messageId, aex.Message);
                                continue;
                            }

                            // The nested exporter's key is the embedded message's ID, an
                            // underscore and the user ID. It inherits this exporter's folder,
                            // archive and location context, so placement rules match the outer
                            // message.
                            var key = att.Message.MessageID + @"_" + _userId;
                            using (var attachedExporter = new GroupWiseItemExporter(_configuration, attachedMessage, key,
                                       _folderName, _user, _containingFolderType, _isArchive,
                                       _insideMailbox, _insideCabinet))
                            {
                                var attachedStatistics = StatisticsManager
                                    .GetUserStatistics(_configuration, _userId);

                                var attachedItemResult =
                                    new ItemResultExport(_configuration, _userId)
                                    {
                                        Id = key,
                                        UserId = _userId,
                                        Details =
                                            $"Date: {attachedMessage.CreationDate}, Subject: {attachedMessage.Subject?.PlainText}"
                                    };

                                if (attachedExporter.MessageType == MessageType.Mail)
                                {
                                    attachedItemResult.DetailedType = MessageType.Mail.ToString();
                                }
                                else if (attachedExporter.MessageType == MessageType.Appointment)
                                {
                                    attachedItemResult.DetailedType = MessageType.Appointment.ToString();

                                }

                                try
                                {
                                    _logger.Debug(@"Message Id {0}. Processing attached message with Id: {1}, message type is {2}", _messageId, key, attachedExporter.MessageType);
                                    // Attached mail is exported with ignoreDateRange and attached
                                    // set, and on success its bodies and files are merged into
                                    // this message. Attached appointments are saved on their own,
                                    // and only when enabled in the configuration, the user
                                    // processes calendars, and the item has not already been
                                    // processed. Other types are ignored.
                                    if (attachedExporter.MessageType == MessageType.Mail
                                        && _user.ProcessMail)
                                    {
                                        _logger.Debug(@"Message Id {MessageId}. Processing mail message", _messageId);
                                        if (attachedExporter.ProcessMailMessage(
                                                attachedStatistics, true, true, 0))
                                        {
                                            ProcessAttachmentBody(emailMessage, attachedExporter.EmailMessage);
                                        }
                                    }
                                    else if (_configuration.GroupWiseMigrateAppointmentAttachments
                                             && attachedExporter.MessageType ==
                                             MessageType.Appointment
                                             && _user.ProcessCalendar
                                             && !attachedExporter.ItemHasBeenProcessed(_userId)
                                             && attachedExporter.ProcessAppointmentMessage(
                                                 CalendarType.MainCalendar))
                                    {
                                        attachedExporter.Save(attachedStatistics, true);
                                        attachedItemResult.Save(true, true);
                                        attachedStatistics.AppointmentExportSuccess++;
                                    }

                                    // A continue inside a try still runs the finally below, so
                                    // wrappers are released and memory flushed for every
                                    // attachment.
                                    continue;
                                }
                                catch (OutOfMemoryException) // Rethrow as this is fatal
                                {
                                    throw;
                                }
                                catch (Exception aex)
                                {
                                    //Maintain a count of this failure
                                    if (attachedExporter.MessageType == MessageType.Mail)
                                    {
                                        attachedStatistics.EmailExportFailure++;
                                    }
                                    else if (attachedExporter.MessageType ==
                                             MessageType.Appointment)
                                    {
                                        attachedStatistics.AppointmentExportFailure++;
                                    }

                                    attachedItemResult.Code = 500;
                                    attachedItemResult.Reason = aex.Message;
                                    attachedItemResult.Save(true, true);

                                    _logger.Warn(aex, @"Message ID: {AttachmentMessageMessageID}. Exception processing attached message, message will be skipped",
                                        att.Message.MessageID);
                                    continue;
                                }
                            }
                        }
                    }
                    finally
                    {
                        // Each iteration releases its attachment and message wrappers and does a
                        // light memory flush. After a large attachment this keeps the loop's
                        // footprint small.
                        ComObjectReleaseUtil.Release(ref att);
                        ComObjectReleaseUtil.Release(ref attachedMessage);
                        MemoryUtils.FlushMemory(false);
                    }
                }
            }
            finally
            {
                ComObjectReleaseUtil.Release(ref attachments);
                // A full flush runs only when file data was read into memory. When only
                // placeholders or embedded messages were handled, it is skipped.
                if (gc)
                {
                    MemoryUtils.FlushMemory(true);
                }
            }
        }

        /// <summary>
        /// Loads an HTML attachment as the HTML body, using the charset found by ReadCharset. If
        /// that charset is rejected, it tries again with windows-1252.
        /// </summary>
        private void SetHtmlBody(IInternalMailMessage emailMessage, Interop.GroupwareTypeLibrary.Attachment2 attachment)
        {
            var attachmentBytes = ReadAttachment(attachment);
            var charSet = ReadCharset(attachmentBytes);
            try
            {
                emailMessage.SetHtmlBodyWithCharset(charSet, attachmentBytes);
            }
            catch (Exception)
            {
                emailMessage.SetHtmlBodyWithCharset("windows-1252", attachmentBytes);
            }
        }

        /// <summary>
        /// Scans the HTML text line by line for the first "charset" followed by a usable value. It
        /// skips "charset" and the character after it, then keeps letters, digits, '_', '-' and
        /// ':'. For example, charset=utf-8"&gt; yields utf-8. A value found in
        /// EncodingHelper.CharSets is returned as written; any other non-empty value, no match, or
        /// a read error gives windows-1252.
        /// </summary>
        private string ReadCharset(byte[] attachmentBytes)
        {
            try
            {
                using (var ms = new MemoryStream(attachmentBytes))
                {
                    using (TextReader tr = new StreamReader(ms))
                    {
                        string line;
                        int index;
                        while ((line = tr.ReadLine()) != null)
                        {
                            index = line.IndexOf(@"charset");
                            if (index != -1)
                            {
                                var sb = new StringBuilder();
                                var Chars = line.Substring(index + 8);
                                int i = 0;
                                while (i < Chars.Length - 1)
                                {
                                    var c = Chars[i++];
                                    if (!char.IsLetterOrDigit(c)
                                        && c != '_' && c != '-' && c != ':')
                                    {
                                        break;
                                    }

                                    sb.Append(c);
                                }

                                // An empty value, such as from a line ending just after charset=,
                                // lets the scan continue to later lines.
                                if (sb.Length > 0)
                                {
                                    string charSet = sb.ToString();
                                    if (EncodingHelper.CharSets.ContainsKey(
                                            charSet.ToLowerInvariant()))
                                    {
                                        _logger.Debug("Parsed and located charset of '{PotentialCharset}' from attachment", charSet);
                                        return charSet;
                                    }

                                    _logger.Debug("Parsed of charset '{PotentialCharset}' from attachment, but unable to match using default", charSet);
                                    return @"windows-1252";
                                }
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
        /// Merges an attached mail into the outer message. Plain and HTML bodies are appended as
        /// alternative bodies when both exist, an HTML-only body replaces the HTML body, and a
        /// plain-only body is appended after a forwarded header. The attached mail's data
        /// attachments, indexed from 0, are then copied across.
        /// </summary>
        private void ProcessAttachmentBody(IInternalMailMessage emailMessage,
            IInternalMailMessage attachedMessage)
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
                _logger.Debug(@"Message Id {MessageId}. ProcessAttachmentMessage. Appending body to original message", _messageId);
                emailMessage.AppendToBody(Environment.NewLine);
                emailMessage.AppendToBody(attachedMessage.GetForwardedHeader());
                emailMessage.AppendToBody(attachedMessage.GetPlainTextBody());
            }

            var attachedMessageAttachmentCount = attachedMessage.NumAttachments;
            for (var j = 0; j < attachedMessageAttachmentCount; j++)
            {
                _logger.Debug(@"Message Id {MessageId}. ProcessAttachmentMessage. Adding other data attachment: {AttachedMessageGetAttachmentFilename(j)}", _messageId, attachedMessage.GetAttachmentFilename(j));
                emailMessage.AddDataAttachment(attachedMessage.GetAttachmentFilename(j),
                    attachedMessage.GetAttachmentData(j));
            }
        }

        /// <summary>
        /// Builds the outer plain text, followed by two CRLFs when it is present, then the attached
        /// mail's forwarded header and plain body. With alternate set, the result is added as an
        /// alternative body; without it, the result replaces Body.
        /// </summary>
        private void AddPlainTextAttachmentBody(IInternalMailMessage emailMessage,
            IInternalMailMessage attachedMessage, bool alternate)
        {
            _logger.Debug(@"Message Id {MessageId}. AddPlainTextAttachmentBody. Appending plain text body to original message", _messageId);
            var bodyMessageData = new StringBuilder();
            if (emailMessage.HasPlainTextBody())
            {
                bodyMessageData.Append(emailMessage.GetPlainTextBody());
                bodyMessageData.AppendWindowsEndOfLine();
                bodyMessageData.AppendWindowsEndOfLine();
            }

            bodyMessageData.Append(attachedMessage.GetForwardedHeader());
            bodyMessageData.Append(attachedMessage.GetPlainTextBody());

            if (alternate)
            {
                emailMessage.AddPlainTextAlternativeBody(bodyMessageData.ToString());
            }
            else
            {
                emailMessage.Body = bodyMessageData.ToString();
            }
        }

        /// <summary>
        /// Like the plain-text version, but the starting text is the outer HTML body. If there is
        /// none, the plain body converted by GetModifiedHtmlBody is used, so an existing text body
        /// is kept in the HTML part.
        /// </summary>
        private void AddHtmlAttachmentBody(IInternalMailMessage emailMessage, IInternalMailMessage attachedMessage, bool alternate)
        {
            _logger.Debug(@"Message Id {MessageId}. AddHtmlAttachmentBody. Appending HTML body to original message", _messageId);
            var bodyMessageData = new StringBuilder();
            if (emailMessage.HasHtmlBody())
            {
                bodyMessageData.Append(emailMessage.GetHtmlBody());
                bodyMessageData.AppendWindowsEndOfLine();
                bodyMessageData.AppendWindowsEndOfLine();
            }
            else if (emailMessage.HasPlainTextBody())
            {
                bodyMessageData.Append(GetModifiedHtmlBody(emailMessage.GetPlainTextBody()));
                bodyMessageData.AppendWindowsEndOfLine();
                bodyMessageData.AppendWindowsEndOfLine();
            }

            bodyMessageData.Append(attachedMessage.GetHtmlForwardedHeader());
            bodyMessageData.Append(attachedMessage.GetHtmlBody());

            if (alternate)
            {
                emailMessage.AddHtmlAlternativeBody(bodyMessageData.ToString());
            }
            else
            {
                emailMessage.SetHtmlBody(bodyMessageData.ToString());
            }
        }

        /// <summary>
        /// Turns plain text into simple HTML by splitting on CRLF and ending each line with
        /// &lt;br/&gt;. For example, "a\r\nb" becomes "a&lt;br/&gt;b&lt;br/&gt;". A null input
        /// gives a single &lt;br/&gt;, and a lone \n is not treated as a break.
        /// </summary>
        private string GetModifiedHtmlBody(string messageText)
        {
            if (messageText == null)
            {
                messageText = string.Empty;
            }

            var lines = Regex.Split(messageText, "\\r\\n");

            var bodyMessageData = new StringBuilder();
            foreach (var line in lines)
            {
                bodyMessageData.Append(line);
                bodyMessageData.Append("<br/>");
            }

            return bodyMessageData.ToString();
        }

        private byte[] ReadAttachment(Interop.GroupwareTypeLibrary.Attachment2 attachment)
        {
            return ReadAttachment(attachment, 0);
        }

        /// <summary>
        /// Saves the attachment to a temporary file and returns its bytes, deleting the file in
        /// finally. Out-of-memory errors are rethrown at once. Other errors flush memory and retry;
        /// attempts run with counts 0 to 5, and the sixth failure becomes a
        /// GroupWiseExporterException naming the attachment.
        /// </summary>
        private byte[] ReadAttachment(Interop.GroupwareTypeLibrary.Attachment2 attachment, int retryCount)
        {
            _logger.Debug(@"Message Id {MessageId}. ReadAttachment", _messageId);
            var filename = _configuration.StorageContext.GetTempFileName(_configuration.ApplicationName);
            try
            {
                attachment.Save(filename);
                return File.ReadAllBytes(filename);
            }
            catch (OutOfMemoryException oom)
            {
                _logger.Error(oom, @"OutOfMememoryException reading attachment messageId {MessageId}", _messageId);
                throw;
            }
            catch (Exception ex)
            {
                MemoryUtils.FlushMemory(false);
                if (retryCount > 4)
                {
                    _logger.Warn(@"Message with ID {0}, Unable to save attachment '{1}' to disk. {2}", _messageId,
                        attachment.DisplayName, ex.Message);
                    throw new GroupWiseExporterException($@"Unable to migrate corrupt attachment '{attachment.DisplayName}'. {ex.Message}", ex);
                }

                return ReadAttachment(attachment, retryCount + 1);
            }
            finally
            {
                // Deletion errors are ignored so that a file that cannot be removed does not hide
                // the result or the original exception.
                try
                {
                    File.Delete(filename);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Reads a named string field and returns its value as text. A lookup failure or a field
        /// that does not exist gives an empty string, and the field wrapper is released once the
        /// value is read.
        /// </summary>
        public static string GetFieldValue(string name, Interop.GroupwareTypeLibrary.Fields fields)
        {
            Interop.GroupwareTypeLibrary.Field field = null;
            string value = string.Empty;
            try
            {
                field = fields.Item(name, Interop.GroupwareTypeLibrary.FieldTypeConstants.GWFT_STRING);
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
        /// Joins the non-empty values of the named fields with Windows line endings, in the order
        /// given. Fields that are missing or empty add nothing.
        /// </summary>
        public static string GetConcatenatedFieldValues(string[] names, Interop.GroupwareTypeLibrary.Fields fields)
        {
            var concatinatedString = new StringBuilder();
            foreach (var name in names)
            {
                var value = GetFieldValue(name, fields);
                if (!string.IsNullOrEmpty(value))
                {
                    concatinatedString.AppendWindowsEndOfLine(value);
                }
            }

            return concatinatedString.ToString();
        }

        /// <summary>
        /// Logs, at Trace level, every custom field with its value. Unnamed fields fall back to
        /// their definition's name, or are logged as missing a name. A failure on one field is
        /// noted and the loop continues, and any such failure ends with a single warning.
        /// </summary>
        public static void PrintFields(Interop.GroupwareTypeLibrary.Fields fields)
        {
            var success = true;
            try
            {
                var enumeration = fields.GetEnumerator();
                while (enumeration.MoveNext())
                {
                    Interop.GroupwareTypeLibrary.Field2 field = null;
                    try
                    {
                        field = (Interop.GroupwareTypeLibrary.Field2)enumeration.Current;
                        if (!string.IsNullOrEmpty(field.Name))
                        {
                            _logger.Trace("Field name: {FieldName}, Field value: {FieldValue}",
                                field.Name, field.Value);
                        }
                        else
                        {
                            var defExists = false;
                            Interop.GroupwareTypeLibrary.FieldDefinition2 fieldDef2 = null;
                            try
                            {
                                if (field.FieldDefinition != null)
                                {
                                    fieldDef2 = (Interop.GroupwareTypeLibrary.FieldDefinition2)field.FieldDefinition;
                                    if (fieldDef2 != null)
                                    {
                                        defExists = true;
                                        _logger.Trace(
                                            "Field Definition - Field name: {FieldDefName}, Field value: {FieldValue}",
                                            fieldDef2.Name, field.Value);
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                            finally
                            {
                                ComObjectReleaseUtil.Release(ref fieldDef2);
                            }

                            if (!defExists)
                            {
                                _logger.Trace("Missing Name - Field name: {FieldName}, Field value: {FieldValue}",
                                    field.Name, field.Value);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        success = false;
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

            if (!success)
            {
                _logger.Warn("Unable to trace all Fields");
            }
        }

        /// <summary>
        /// Formats the sender as "Name (address)". Each half falls back on its own, so a readable
        /// name with an unreadable address gives, for example, "Ann (Unknown Address)".
        /// </summary>
        public static string GetMessageSender(Interop.GroupwareTypeLibrary.Message2 message)
        {
            var sender = new StringBuilder();
            try
            {
                sender.Append(message.Sender.DisplayName);
            }
            catch (Exception)
            {
                sender.Append(@"Unknown Name");
            }

            try
            {
                sender.Append(@" (" + message.Sender.EmailAddress + @")");
            }
            catch (Exception)
            {
                sender.Append(@" (Unknown Address)");
            }

            return sender.ToString();
        }

        /// <summary>
        /// These getters return the property, or "Unknown" when reading it throws, which suits log
        /// lines about items that may be damaged.
        /// </summary>
        public static string GetMessageSubject(Interop.GroupwareTypeLibrary.Message2 message)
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


        public static string GetMessageClassName(Interop.GroupwareTypeLibrary.Message2 message)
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

        public static string GetMessageID(Interop.GroupwareTypeLibrary.Message2 message)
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
        /// Formats the date with the current culture's default format, so the text depends on the
        /// machine's settings.
        /// </summary>
        public static string GetMessageCreationDate(Interop.GroupwareTypeLibrary.Message2 message)
        {
            try
            {
                var creationDate = message.CreationDate;
                return creationDate.ToString();
            }
            catch (Exception)
            {
                return StrUnknown;
            }
        }

        /// <summary>
        /// The delivered date is on the Mail7 interface. If the cast or the read throws, "Unknown"
        /// is returned.
        /// </summary>
        public static string GetMessageDeliveredDate(Interop.GroupwareTypeLibrary.Message2 message)
        {
            try
            {
                var deliveredDate = ((Interop.GroupwareTypeLibrary.Mail7)message).DeliveredDate;
                return deliveredDate.ToString();
            }
            catch (Exception)
            {
                return StrUnknown;
            }
        }
    }
}
