using System;
using System.Linq;
using System.Collections.Generic;
using mireza.Common;
using DDay.iCal;
using DDay.iCal.Serialization;
using DDay.iCal.Serialization.iCalendar;
using System.IO;
using System.Text;

namespace mireza.Migration.Core
{
    public class ICalProcessor
    {
        /// <summary>
        /// Create iCal object.
        /// </summary>
        /// <param name="appointment">the appointment properties.</param>
        /// <returns>iCal data bytes.</returns>
        public byte[] CreateICalObject(InternalAppointment appointment)
        {
            // The null check runs before any property of the appointment is read, so a null
            // argument fails here rather than partway through building the event.
            ThrowIf.Argument.IsNull(appointment, nameof(appointment));
            iCalendar iCal = CreateICalendar(appointment);
            Event iCalEvent = new Event();
            iCalEvent.IsAllDay = appointment.AllDay;
            iCalEvent.UID = appointment.CommonId;
            iCalEvent.Location = appointment.Location;
            iCalEvent.Summary = appointment.Title;
            iCalEvent.Description = appointment.TextContent;
            // The end time uses EndTzId when it is set and otherwise falls back to the start's
            // TzId, so an appointment with an empty EndTzId has both ends in the same zone.
            iCalEvent.End = new iCalDateTime(Convert.ToDateTime(appointment.EndDate), string.IsNullOrEmpty(appointment.EndTzId) ? appointment.TzId : appointment.EndTzId);
            iCalEvent.Start = new iCalDateTime(Convert.ToDateTime(appointment.StartDate), appointment.TzId);
            iCalEvent.Sequence = appointment.Sequence;
            iCalEvent.Class = "PUBLIC";
            // Created is taken from the start date in the start's zone rather than from the
            // current time.
            iCalEvent.Created = new iCalDateTime(Convert.ToDateTime(appointment.StartDate), appointment.TzId);
            iCalEvent.Priority = (int)appointment.Priority;
            // ShowBusy true gives Opaque, so the time shows as busy; false gives Transparent.
            iCalEvent.Transparency = appointment.ShowBusy ? TransparencyType.Opaque : TransparencyType.Transparent;
            iCalEvent.Organizer = CreateOrganizer(appointment);
            iCalEvent.Attendees = CreateAttendees(appointment.ToList, appointment.CcList);
            iCalEvent.Resources = CreateResources(appointment.ResourceList);
            iCalEvent.Status = CreateEventStatus(appointment);
            // Recurrence rules are set only for non-empty rule text; otherwise the event keeps the
            // list it was created with.
            if (!string.IsNullOrEmpty(appointment.RecurranceRule))
            {
                iCalEvent.RecurrenceRules = CreateReccurencePattern(appointment.RecurranceRule);
            }

            // Attachments are built after the event exists because each one stores the event as
            // its associated object.
            iCalEvent.Attachments = CreateAttachments(appointment.Attachments, iCalEvent);
            CreateAlarms(appointment, iCalEvent);

            iCal.Events.Add(iCalEvent);
            return Serialize(iCal);
        }

        /// <summary>
        /// Create iCal Task object.
        /// </summary>
        /// <param name="task">the task properties.</param>
        /// <returns>iCal data bytes.</returns>
        public byte[] CreateICalTask(InternalTask task)
        {
            ThrowIf.Argument.IsNull(task, nameof(task));
            iCalendar iCal = CreateICalendar(task);
            // The status given here from task.Status is replaced further down by CreateTodoStatus,
            // so the written status depends on Accepted and Completed.
            Todo iCalTask = new Todo()
            {
                Status = GetToDoStatus(task.Status),
                Location = task.Location,
                GeographicLocation = new GeographicLocation(task.Location),
            };
            iCalTask.UID = task.CommonId;
            iCalTask.Summary = task.Title;
            iCalTask.Description = task.TextContent;
            iCalTask.Sequence = task.Sequence;
            iCalTask.Class = "PUBLIC";
            iCalTask.Priority = (int)task.Priority;
            // Unlike the appointment path, this always assigns the list; empty rule text yields an
            // empty list.
            iCalTask.RecurrenceRules = CreateReccurencePattern(task.RecurranceRule);
            if (task.StartDate != DateTimeUtility.EpochTime)
            {
                iCalTask.Start = new iCalDateTime(task.StartDate);
                iCalTask.Created = new iCalDateTime(task.StartDate);
            }

            // Runs after the start date block, so a set end date becomes the due date and replaces
            // the Created value written there.
            if (task.EndDate != DateTimeUtility.EpochTime)
            {
                iCalTask.Due = new iCalDateTime(task.EndDate);
                iCalTask.Created = new iCalDateTime(task.EndDate);
            }

            if (task.CompletedDate != DateTimeUtility.EpochTime)
            {
                iCalTask.Completed = new iCalDateTime(task.CompletedDate);
            }

            // This block runs last, so Created takes UpdatedDate first, then EndDate, then
            // StartDate, whichever is set. For example, with all three set, Created is
            // UpdatedDate.
            if (task.UpdatedDate != DateTimeUtility.EpochTime)
            {
                iCalTask.Created = new iCalDateTime(task.UpdatedDate);
            }

            iCalTask.Attachments = CreateAttachments(task.Attachments, iCalTask);
            iCalTask.Status = CreateTodoStatus(task);
            iCal.Todos.Add(iCalTask);

            return Serialize(iCal);
        }

        /// <summary>
        /// Builds the empty calendar shared by both create methods. A non-empty CalendarName is
        /// written as both PRODID and X-WR-CALNAME.
        /// </summary>
        private static iCalendar CreateICalendar(InternalRepeatingItem item)
        {
            iCalendar iCal = new iCalendar();
            if (!string.IsNullOrEmpty(item.CalendarName))
            {
                iCal.AddProperty("PRODID", item.CalendarName);
                iCal.AddProperty("X-WR-CALNAME", item.CalendarName);
            }

            // A time zone component is added only when TzId is a key of TimeZoneUtil.OlsonMap. For
            // any other TzId no component is added, though event times may still name that zone.
            if (!string.IsNullOrEmpty(item.TzId) && TimeZoneUtil.OlsonMap.ContainsKey(item.TzId))
            {
                iCalTimeZone timeZone = new iCalTimeZone()
                {
                    TZID = item.TzId,
                    Location = item.Location,
                };
                iCal.TimeZones.Add(timeZone);
            }

            return iCal;
        }

        /// <summary>
        /// Set attachment for item.
        /// </summary>
        /// <param name="stream"><see cref="Stream"/>.</param>
        /// <param name="item"><see cref="InternalRepeatingItem"/>.</param>
        public void SetAttachmentsFromStream(Stream stream, InternalRepeatingItem item)
        {
            ThrowIf.Argument.IsNull(stream, nameof(stream));
            ThrowIf.Argument.IsNull(item, nameof(item));
            // The stream is read as UTF-8 and only the first calendar it holds is used. When it
            // holds none, the method returns without changing the item.
            IICalendar iCalendar = DDay.iCal.iCalendar.LoadFromStream(stream, Encoding.UTF8).FirstOrDefault();
            if (iCalendar != null)
            {
                IRecurringComponent calendarObject = null;
                if (item is InternalAppointment)
                {
                    calendarObject = iCalendar.Events.FirstOrDefault();
                }
                else
                {
                    calendarObject = iCalendar.Todos.FirstOrDefault();
                }

                if (calendarObject != null)
                {
                    foreach (var attachment in calendarObject.Attachments)
                    {
                        // The parameter name is compared with a case-sensitive Equals. Attachments
                        // without X-FILENAME, or with an empty value, are skipped.
                        var parameter = attachment.Parameters.FirstOrDefault(o => o.Name.Equals("X-FILENAME"));
                        if (parameter != null)
                        {
                            string fileName = parameter.Value;
                            if (!string.IsNullOrEmpty(fileName))
                            {
                                // Only the first item attachment with the same file name receives
                                // the data. Calendar attachments with no matching name change
                                // nothing.
                                var itemAttachment = item.Attachments.FirstOrDefault(o => o.FileName.Equals(fileName));
                                if (itemAttachment != null)
                                {
                                    itemAttachment.Content = attachment.Data;
                                }
                            }
                        }
                    }
                }
            }
        }

        private static byte[] Serialize(iCalendar iCalendar)
        {
            // The whole calendar is serialized to one string before it is encoded, so the output
            // is UTF-8 whatever the content.
            string iCalData = new iCalendarSerializer(new SerializationContext()).SerializeToString(iCalendar);
            return Encoding.UTF8.GetBytes(iCalData);
        }

        private void CreateAlarms(InternalAppointment appointment, Event iCalEvent)
        {
            // Alarms are written only when the reminder flag is set; each extra reminder becomes
            // one alarm triggered its minute count before the start, e.g. 15 gives -00:15:00.
            if (appointment.Reminder)
            {
                foreach (var reminder in appointment.ExtraReminders)
                {
                    // Each entry in ExtraReminders adds one alarm; the base reminder flag adds
                    // none of its own.
                    DDay.iCal.Alarm alam = new DDay.iCal.Alarm()
                    {
                        Trigger = new Trigger(TimeSpan.FromMinutes(-reminder.AlarmMinutes)),
                        Action = GetAlarmAction(reminder.AlarmType),
                    };
                    iCalEvent.Alarms.Add(alam);
                }
            }
        }

        /// <summary>
        /// Only the exact strings "EMAIL" and "AUDIO" select another action; any other value,
        /// including null or lower case, gives Display.
        /// </summary>
        private AlarmAction GetAlarmAction(string alarmType)
        {
            AlarmAction alarmAction = AlarmAction.Display;
            switch (alarmType)
            {
                case "EMAIL":
                    alarmAction = AlarmAction.Email;
                    break;
                case "AUDIO":
                    alarmAction = AlarmAction.Audio;
                    break;
            }

            return alarmAction;
        }

        /// <summary>
        /// Each attachment is tagged with X-FILENAME so SetAttachmentsFromStream can match it by
        /// name later. An empty input list gives an empty result.
        /// </summary>
        private IList<IAttachment> CreateAttachments(List<ItemAttachment> attachments, ICalendarObject calendarObject)
        {
            List<IAttachment> calendarAttachments = new List<IAttachment>();
            foreach (var attachment in attachments)
            {
                Attachment att = new Attachment()
                {
                    AssociatedObject = calendarObject,
                    Data = attachment.Content,
                    ValueEncoding = Encoding.UTF8,
                };
                att.Parameters.Add("X-FILENAME", attachment.FileName);
                calendarAttachments.Add(att);
            }

            return calendarAttachments;
        }

        /// <summary>
        /// Completed is checked after Accepted, so it wins when both are set. For example, Accepted
        /// and Completed give Completed, Accepted alone gives InProcess, and neither gives
        /// NeedsAction.
        /// </summary>
        private TodoStatus CreateTodoStatus(InternalTask task)
        {
            TodoStatus status = TodoStatus.NeedsAction;

            if (task.Accepted)
            {
                status = TodoStatus.InProcess;
            }

            if (task.Completed)
            {
                status = TodoStatus.Completed;
            }

            return status;
        }

        /// <summary>
        /// A Tentative free/busy type overrides acceptance. For example, an accepted appointment
        /// with FreeBusyType.Tentative is still written as Tentative.
        /// </summary>
        private EventStatus CreateEventStatus(InternalAppointment appointment)
        {
            EventStatus status = EventStatus.Tentative;
            if (appointment.Accepted)
            {
                status = EventStatus.Confirmed;
            }

            if (appointment.FreeBusyType == FreeBusyType.Tentative)
            {
                status = EventStatus.Tentative;
            }

            return status;
        }

        /// <summary>
        /// To addresses become attendees with role CHAIR and CC addresses with REQ-PARTICIPANT, in
        /// that order. Duplicates are kept, and each address is also used as its common name.
        /// </summary>
        private IList<IAttendee> CreateAttendees(List<string> toList, List<string> ccList)
        {
            List<IAttendee> attendees = new List<IAttendee>();
            foreach (var mailAddress in toList)
            {
                Attendee attendee = new Attendee(string.Format("mailto:{0}", mailAddress))
                {
                    CommonName = mailAddress,
                    Role = "CHAIR",
                };
                attendees.Add(attendee);
            }

            foreach (var mailAddress in ccList)
            {
                Attendee attendee = new Attendee(string.Format("mailto:{0}", mailAddress))
                {
                    CommonName = mailAddress,
                    Role = "REQ-PARTICIPANT",
                };
                attendees.Add(attendee);
            }

            return attendees;
        }

        /// <summary>
        /// The common name falls back to the address only when FromName is null. An empty FromName
        /// is written as it is.
        /// </summary>
        private IOrganizer CreateOrganizer(InternalAppointment appointment)
        {
            Organizer organizer = new Organizer(string.Format("mailto:{0}", appointment.FromAddress))
            {
                CommonName = appointment.FromName ?? appointment.FromAddress,
            };
            return organizer;
        }

        /// <summary>
        /// Splits the rule text into non-empty lines and passes them through ICalHelper to drop
        /// EXRULE lines and pick out the rule items. Each item then becomes one recurrence pattern.
        /// </summary>
        private IList<IRecurrencePattern> CreateReccurencePattern(string rule)
        {
            List<IRecurrencePattern> pattern = new List<IRecurrencePattern>();
            if (!string.IsNullOrEmpty(rule))
            {
                var rulesText = ICalHelper.RemoveRange(rule.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries), "EXRULE:");
                var rules = ICalHelper.GetItems(rulesText, new[] { "RRULE", "EXDATE", "CHANGEDKEY", "-TIME" });
                foreach (var rul in rules)
                {
                    string revisedRule = rul;
                    // Trailing semicolons are trimmed before the pattern is parsed. For example,
                    // "FREQ=DAILY;;" becomes "FREQ=DAILY".
                    if (rul.EndsWith(";"))
                    {
                        revisedRule = rul.TrimEnd(';');
                    }

                    var recurrence = new RecurrencePattern(revisedRule);
                    pattern.Add(recurrence);
                }
            }

            return pattern;
        }

        /// <summary>
        /// Copies the names into a new list, so the event does not hold the appointment's own list.
        /// </summary>
        private IList<string> CreateResources(List<string> resources)
        {
            List<string> iCalResources = new List<string>();
            foreach (var resource in resources)
            {
                iCalResources.Add(resource);
            }

            return iCalResources;
        }

        /// <summary>
        /// Maps WaitingOnOthers to Cancelled; any value not listed gives NeedsAction.
        /// </summary>
        private TodoStatus GetToDoStatus(TaskStatus status)
        {
            TodoStatus todoStatus = TodoStatus.NeedsAction;
            switch (status)
            {
                case TaskStatus.Completed:
                    todoStatus = TodoStatus.Completed;
                    break;

                case TaskStatus.InProgress:
                    todoStatus = TodoStatus.InProcess;
                    break;

                case TaskStatus.NotStarted:
                    todoStatus = TodoStatus.NeedsAction;
                    break;

                case TaskStatus.WaitingOnOthers:
                    todoStatus = TodoStatus.Cancelled;
                    break;
            }

            return todoStatus;
        }
    }
}
