/*
 * Exports one user's Google Tasks into InternalTask records. ExportTasks reads the main calendar
 * time zone once, walks every task list from GetTaskLists, collects each list's tasks page by page
 * through ListTasks and passes each task to ExportTask. ExportTask builds a per-user message id,
 * skips tasks that ContinueMigration rejects or that already exist, then saves the task and its
 * export result. Success and failure counts go into the caller's UserStatistics. The constructor
 * must run first, because it creates the tasks service every other call uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using NLog;
using Google.Apis.Tasks.v1.Data;
using Google.Apis.Tasks.v1;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using mireza.Migration.Google;
using Task = Google.Apis.Tasks.v1.Data.Task;

internal sealed class GoogleTaskExporter : TaskListExporter
{
    private static Logger logger = LogManager.GetLogger("monitor");
    /// <summary>
    /// Passed to ContinueMigration for every task and kept for the exporter's lifetime, so it spans
    /// all task lists of one export.
    /// </summary>
    private readonly HybridSet<string> migratedMessageIds;
    private readonly IGoogleCalendarExporter calendarExporter;


    public GoogleTaskExporter(
        Configuration config,
        UserConfiguration user,
        IGoogleCalendarExporter calendarExporter,
        bool isGoogleAccount) : base(config)
    {
        _user = user;
        _userId = user.ImportName;
        this.calendarExporter = calendarExporter;
        var factory = new GoogleServiceFactory(_configuration);
        // The service is bound to the user's export-direction address.
        tasksService = factory.Tasks(GoogleAddressUtil.GetEmail(user, config, Direction.Export), isGoogleAccount);
        migratedMessageIds = new HybridSet<string>(true);
    }

   internal void CheckTaskListAccess() {
        // The fetched list is discarded; the call only shows whether the default task list can be
        // reached, throwing if the request fails.
        this.tasksService.Tasklists.Get(TASK_DEFAULT_TASKLIST_ID).ExecuteWithRetry(_configuration);
    }

    public void ExportTasks(UserStatistics stats)
    {
        try
        {
            logger.Debug("Starting task export");
            // Fetched once and reused for every task's completed-date conversion.
            string currentTimezone = calendarExporter.GetMainCalendarTimezone();
            logger.Debug("getting timezones");
            Dictionary<String, TaskList> taskLists = this.GetTaskLists();
            logger.Debug("got {0} timezones", taskLists.Count);
            foreach (TaskList taskList in taskLists.Values)
            {
                var taskExportCount = 0;
                logger.Debug("Exporting tasks for task list '{0}' ({1})", taskList.Title, taskList.Id);
                // A list with an empty id falls back to the default list id, and its tasks get an
                // empty calendar name below.
                List<Task> user_tasks = ListTasks(String.IsNullOrEmpty(taskList.Id) ? TASK_DEFAULT_TASKLIST_ID : taskList.Id);
                logger.Debug("Got {0} tasks to export from {1}", user_tasks.Count, taskList.Title);
                foreach (Task gTask in user_tasks)
                {
                    if (this.ExportTask(gTask, String.IsNullOrEmpty(taskList.Id) ? String.Empty : taskList.Title, stats, currentTimezone))
                    {
                        taskExportCount++;
                    }
                }
            }
        }
        catch (Exception exc)
        {
            logger.Error(exc, "Error exporting task: {0}", exc.Message);
            // Per-task errors are caught in ExportTask, so this mostly reports failures reading
            // lists or the time zone, plus rethrown ImportThreadException.
            throw;
        }
    }

    public List<Task> ListTasks(string taskListId)
    {
        List<Task> result = new List<Task>();

        var request = tasksService.Tasks.List(taskListId);
        // Includes hidden tasks, such as cleared completed ones, which the list call otherwise
        // omits.
        request.ShowHidden = true;
        Google.Apis.Tasks.v1.Data.Tasks tasks = request.ExecuteWithRetry(_configuration);
        // Return first page
        if (tasks != null && tasks.Items != null)
        {
            foreach (Task task in tasks.Items)
            {
                result.Add(task);
            }
        }
        {
            // The same request is reused with the next page token. Paging stops when a page has no
            // items, even if it still carries a token.
            while (tasks != null && tasks.Items != null && tasks.Items.Count > 0 && !String.IsNullOrEmpty(tasks.NextPageToken))
            {
                request.PageToken = tasks.NextPageToken;
                tasks = request.ExecuteWithRetry(_configuration);
                if (tasks != null && tasks.Items != null)
                {
                    foreach (Task task in tasks.Items)
                    {
                        result.Add(task);
                    }
                }
            }
        }

        return result;
    }

    private bool ExportTask(Task gTask, string taskList, UserStatistics stats, string currentTimezone)
    {
        // For example, task id "abc" and user "u1" give "abc_u1". ParentId below uses the same
        // format, so a child points at its parent's exported id.
        var messageId = string.Format("{0}_{1}", gTask.Id, _userId);
        logger.Debug("Exporting task messageId: {0}", messageId);

        // A rejected task returns false here before any result or statistic is recorded.
        if (!ItemExporterBase.ContinueMigration(_configuration, messageId, migratedMessageIds, MessageType.Task, stats, _userId)) return false;

        ItemResultExport iExport = ItemExporterBase.GetItemResultExport(_configuration, messageId, _userId, MessageType.Task);

        var migratedMessage = false;
        try
        {
            if (!GetTaskStatus(messageId, _userId))
            {
                if (!string.IsNullOrEmpty(gTask.Title))
                {
                    if (!gTask.Deleted.HasValue || !gTask.Deleted.Value)
                    {
                        // With isCompleted false, the due date keeps its parsed value with no zone
                        // offset. A null or empty value becomes DateTimeUtility.EpochTime.
                        DateTime dueTimestamp = ConvertStringToEpochTime(gTask.Due, currentTimezone, isCompleted: false);
                        DateTime completed = ConvertStringToEpochTime(gTask.Completed, currentTimezone, isCompleted: true);

                        // A task outside the configured date range returns false without saving a
                        // result or touching the statistics.
                        if (!TaskFilter.CheckTaskDateIsInRange(_configuration, dueTimestamp, _messageId)) return false;

                        // migrate the task
                        InternalTask itask = new InternalTask(_configuration, _userId)
                        {
                            Id = messageId,
                            TextContent = string.IsNullOrEmpty(gTask.Notes) ? string.Empty : gTask.Notes,

                            ParentId = string.IsNullOrEmpty(gTask.Parent) ? string.Empty : string.Format("{0}_{1}", gTask.Parent, _userId),
                            Position = string.IsNullOrEmpty(gTask.Position) ? string.Empty : gTask.Position,
                            Status = gTask.Status.Equals(GOOGLE_TASK_COMPLETED_STATUS) ? mireza.Migration.Core.TaskStatus.Completed : mireza.Migration.Core.TaskStatus.NotStarted,
                            Title = string.IsNullOrEmpty(gTask.Title) ? string.Empty : gTask.Title,
                            CalendarName = taskList,
                            EndDate = dueTimestamp,
                            AllDay = true,
                            CompletedDate = completed
                        };
                        iExport.Details = String.Format(" task title: {0}", itask.Title);
                        itask.Save();
                        migratedMessage = true;
                    }
                }
            }
            else
            {
                // An existing task records code 201, but migratedMessage stays false, so this
                // result is not saved and the call returns false.
                iExport.Code = 201;
                iExport.Reason = "Existing task";
            }

            if (migratedMessage)
            {
                // Reached only after itask.Save succeeded. Tasks with an empty title or a deleted
                // flag fall through and return false without any statistics.
                iExport.Save(true, true);
                stats.TaskExportSuccess++;
            }
            return migratedMessage;
        }
        catch (ImportThreadException ex)
        {
            // Propagates out of ExportTasks and stops the whole export, unlike other errors, which
            // count as one task failure.
            throw;
        }
        catch (Exception exc)
        {
            stats.TaskExportFailure++;
            ItemExporterBase.SaveItemError(iExport, messageId, MessageType.Task, exc, null);
            return false;
        }
    }

    /// <summary>
    /// Only completed dates in a time zone found in OlsonMap get shifted by that zone's Windows
    /// name. Due dates and unknown zones keep the unspecified parsed value, and an empty string
    /// yields the epoch value.
    /// </summary>
    private static DateTime ConvertStringToEpochTime(string stringDateTime, string taskTimeZone, bool isCompleted)
    {
        DateTime result = DateTimeUtility.EpochTime;
        if (string.IsNullOrEmpty(stringDateTime))
        {
            return result;
        }

        // A malformed string throws here, and ExportTask counts that task as failed.
        var unspecifiedResult = XmlConvert.ToDateTime(stringDateTime, XmlDateTimeSerializationMode.Unspecified);
        if (TimeZoneUtil.OlsonMap.ContainsKey(taskTimeZone) && isCompleted)
        {
            TimeZoneDetail timeZoneDetail = TimeZoneUtil.OlsonMap[taskTimeZone];
            result = TimeZoneUtil.OffsetDateTime(unspecifiedResult, timeZoneDetail.WindowsName);
        }
        else
        {
            result = unspecifiedResult;
        }

        return result;
    }

    /// <summary>
    /// Unlike the string overload, this shifts any present value whenever the zone is in OlsonMap;
    /// a null value returns the epoch value.
    /// </summary>
    private static DateTime ConvertStringToEpochTime(DateTime? dateTimestamp, string taskTimeZone)
    {
        DateTime result = DateTimeUtility.EpochTime;
        if (!dateTimestamp.HasValue)
        {
            return result;
        }

        if (TimeZoneUtil.OlsonMap.ContainsKey(taskTimeZone))
        {
            TimeZoneDetail timeZoneDetail = TimeZoneUtil.OlsonMap[taskTimeZone];
            result = TimeZoneUtil.OffsetDateTime(dateTimestamp.Value, timeZoneDetail.WindowsName);
        }
        else
        {
            result = dateTimestamp.Value;
        }

        return result;
    }


    /// <summary>
    /// Returns whether the task already exists
    /// </summary>
    private bool GetTaskStatus(string messageId, string userId)
    {
        // Only the id and user are set before Exists is called, so existence is judged by the
        // per-user message id alone.
        var taskExist = new InternalTask(_configuration, userId);

        // before migration, check if this task exist
        taskExist.Id = messageId;
        return taskExist.Exists();
    }

}
