/*
 * Builds a migration task from a Notes task document, or returns null to skip it. Repeating
 * entries marked as cancelled or rescheduled are skipped, as are tasks whose start date lies
 * outside the configured date range. Subject, body, dates, categories, reminder, status, privacy
 * and attachments are copied onto the task. For repeating tasks the base class recurrence logic
 * then writes the rule.
 */
using System;
using mireza.Common;
using mireza.Migration.Core;
using Domino;
using NLog;
using TaskStatus = mireza.Migration.Core.TaskStatus;
namespace mireza.Migration.Notes;

sealed class TaskHelper : AppointmentImporterBase
{
    public TaskHelper() { }

    static Logger Logger = LogManager.GetLogger("TaskHelper");
   
    #region Task: Task mapping by NOTES document field mapping
    /// <summary>
    /// Returns the task document ICLID.
    /// </summary>
    /// <param name="document"></param>
    /// <returns></returns>
    public static string BuildTaskId(NotesDocument document, string notesDatabaseFilePath)
    {
        try
        {
            return $"{notesDatabaseFilePath}|/|{ document.UniversalID}";
        }
        catch
        {
            return null;
        }
    }

    public static InternalTask CreateTask(Configuration config, NotesSession notesSession, NotesDocument document, string sourceServer, string folderCollectionPath)
    {
        // The full field dump is produced only when trace logging is on.
        if (Logger.IsTraceEnabled)
        {
            NoteFieldReader.ReadItems(config, document, "Task");
        }

        int calendarType = NoteFieldReader.GetItemInt(document, "CalendarType");
        string topic = NoteFieldReader.GetFirstItemText(document, "Topic");
        DateTime startDate = NoteFieldReader.GetItemDate(document, "StartDate");
        DateTime dueDate = NoteFieldReader.GetItemDate(document, "DueDate");
        string subject = NoteFieldReader.GetFirstItemText(document, "Subject");

        Logger.Debug("Task: {0}, topic: {1}, start: {2}, due: {3}", new object[] { subject, topic, startDate, dueDate });

        // The same CalendarType value 1 later triggers recurrence. Only these entries are checked
        // for cancel and reschedule markers in the topic.
        if (calendarType == 1)
        {
            if (topic.Contains("Cancelled:") || topic.Contains("Canceled:") || topic.Contains("Reschedule:"))
            {
                Logger.Debug("Task has status reschedule. Skipping");
                return null;
            }
        }

        // A start of DateTime.MinValue means the document has no start date, and such tasks skip
        // the date range check.
        if (!startDate.Equals(DateTime.MinValue))
        {
            if (startDate < config.AppointmentsFromDate || startDate > config.AppointmentsToDate)
            {
                Logger.Warn($"Task not in date range: {startDate}. Skipping");
                return null;
            }
        }

        var taskRecord = new InternalTask(config, folderCollectionPath);
        // The folder collection path, not a database path, becomes the path part of the id.
        taskRecord.Id = BuildTaskId(document, folderCollectionPath);

        if (!string.IsNullOrEmpty(subject))
        {
            taskRecord.Title = subject;
        }

        string body = NoteFieldReader.GetFirstItemText(document, "Body");
        taskRecord.TextContent = body;

        // A due date before the start is replaced by start plus 15 minutes. For example, a start
        // of 10:00 with a due of 09:00 gives 10:15.
        if (startDate > dueDate) dueDate = startDate.AddMinutes(15);

        taskRecord.StartDate = startDate;
        taskRecord.EndDate = dueDate;

        foreach (string category in NoteFieldReader.GetItemTextList(document, "Categories"))
        {
            if (!string.IsNullOrEmpty(category))
            {
                taskRecord.Categories.Add(new ColoredCategory {Name = category});
            }
        }

        int reminderSet = NoteFieldReader.GetItemInt(document, "Alarm");
        int reminderTime = NoteFieldReader.GetItemInt(document, "AlarmOffset");

        if (reminderSet == 1)
        {
            taskRecord.Reminder = true;
            // int.MinValue marks a missing offset. The offset is in minutes from the start, so -30
            // sets the reminder half an hour before it.
            if (reminderTime != int.MinValue && !taskRecord.StartDate.Equals(DateTime.MinValue))
            {
                taskRecord.ReminderDate = taskRecord.StartDate.Add(new TimeSpan(0, reminderTime, 0));
            }
        }

        DateTime completedDate = NoteFieldReader.GetItemDate(document, "CompletedDateTime");
        // A completion date takes priority over TaskState. Task states other than 1 and 2 leave
        // the default status.
        if (!completedDate.Equals(DateTime.MinValue))
        {
            taskRecord.Completed = true;
            taskRecord.CompletedDate = completedDate;
            taskRecord.Status = TaskStatus.Completed;
        }
        else
        {
            int taskState = NoteFieldReader.GetItemInt(document, "TaskState");
            if (taskState == 1)
            {
                taskRecord.Status = TaskStatus.InProgress;
            }
            else if (taskState == 2)
            {
                taskRecord.Status = TaskStatus.NotStarted;
            }
        }

        int confidential = NoteFieldReader.GetItemInt(document, "Confidential");
        if (confidential == 1)
        {
            taskRecord.Private = true;
        }

        ImportEmbeddedAttachments(config, document, taskRecord, folderCollectionPath);

        Logger.Debug("Reminder: {0}, offset: {1}, private: {2}, start: {3}, end: {4}, attachments: {5}",
            new object[] { reminderSet, reminderTime, confidential, startDate, dueDate, taskRecord.Attachments.Count });

        if (calendarType == 1)
        {
            Logger.Debug("Applying task recurrence");
            // ApplyRecurrence overwrites StartDate and EndDate from other Notes fields, so the
            // task's own dates are put back, but only when it returns true. In both cases the
            // record is returned.
            if (ApplyRecurrence(taskRecord, document, null, folderCollectionPath, config.IsExchangeWsImport()))
            {
                taskRecord.StartDate = startDate;
                taskRecord.EndDate = dueDate;
                return taskRecord;
            }
        }

        return taskRecord;
    }
    #endregion

}
