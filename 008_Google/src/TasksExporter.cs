/*
 * Exports one user's Google Tasks into internal task records. The constructor builds a Tasks API
 * client for the user's export address. ExportTasks reads the main calendar time zone once, then
 * walks each list from GetTaskListsByTitle. For each list it pages through the tasks with
 * GetTasksInList and hands every task to ProcessSingleTask. ProcessSingleTask checks progress
 * against the shared _taskLists set, skips stored, untitled, deleted or out-of-range tasks,
 * converts the due date with GetGoogleDate, and saves an InternalTask plus its item result.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using mireza.Migration.Google;
using Google.Apis.Tasks.v1;
using Google.Apis.Tasks.v1.Data;
using NLog;
using System;
using System.Collections.Generic;

#region Task Exporter

/// <summary>
/// Exports Google Tasks.
/// </summary>
internal sealed class TasksExporter : TaskListExporter
{
    #region Fields

    /// <summary>
    /// Ids already handled by this exporter, passed to ContinueMigration for every task; it is
    /// shared across all task lists processed by this instance.
    /// </summary>
    private readonly HybridSet<string> _taskLists;
    /// <summary>
    /// Supplies the main calendar time zone that ExportTasks uses to place task due dates.
    /// </summary>
    private readonly IGoogleCalendarExporter _googleCalendarExporter;

    private static Logger _logger = LogManager.GetLogger(StringResolver.GetString(1459956438));
    #endregion Fields

    #region Constructor

    /// <summary>
    /// Initialize the Tasks exporter from Google services.
    /// </summary>
    /// <param name="configuration">Settings for this system.</param>
    /// <param name="userConfiguration"> Options for this exporter</param>
    /// <param name="googleCalendarExporter"> exporter to get Google Calendar settings</param>
    /// <param name="noService">True when skipping atomatic service creation.</param>
    public TasksExporter(
            Configuration configuration,
            UserConfiguration userConfiguration,
            IGoogleCalendarExporter googleCalendarExporter,
            bool noService)

            : base(configuration)
    {
        _user = userConfiguration;
        _userId = userConfiguration.ImportName;
        _googleCalendarExporter = googleCalendarExporter;

        GoogleServiceFactory factory = new GoogleServiceFactory(_configuration);

        // The client is created for the user's export address, with noService passed through, and
        // stored in TasksService, which every later request in this class uses.
        TasksService = factory.Tasks(
                          GoogleAddressUtil.GetEmail(
                                  userConfiguration,
                                  configuration,
                                  Direction.Export),
                          noService);

        _taskLists = new HybridSet<string>(true);
    }
    #endregion Constructor

    #region Internal Methods
    /// <summary>
    /// Reads the default task list.
    /// </summary>
    internal void VerifyDefaultTaskList()
    {
        // Fetches the list named by the same resolved identifier that ExportTasks uses for lists
        // without an Id; the result is discarded, so callers only learn whether the call throws.
        TasksService.Tasklists.Get(StringResolver.GetString(1459956513)).ExecuteWithRetry(_configuration);
    }
    #endregion

    #region Public methods

    /// <summary>
    /// Query Google for the tasks of every task list.
    /// </summary>
    /// <param name="userStatistics">(optional) The migration statistics manager.</param>
    public void ExportTasks(UserStatistics userStatistics)
    {
        try
        {
            _logger.Debug("Getting Task Lists.");

            // Read once before the loop, so every task in every list is converted with the same
            // zone.
            string CalendarTimeZone
                = _googleCalendarExporter.GetMainCalendarTimezone();

            _logger.Debug("Main Calendar Time Zone: {0}");

            Dictionary<string, TaskList>
                TaskLists = GetTaskListsByTitle();

            _logger.Debug(string.Format("User has {0} taskLists", TaskLists.Count));

            foreach (TaskList List in TaskLists.Values)
            {
                int CountItems = 0;

                _logger.Debug("Processing list: " + List.Title + " " + List.Id);

                // A list with an empty Id is queried under the fallback identifier, and its tasks
                // get an empty calendar name instead of the list title in the call below.
                List<Google.Apis.Tasks.v1.Data.Task> Tasks
                    = GetTasksInList(string.IsNullOrEmpty(List.Id) ? StringResolver.GetString(1459956513) : List.Id);

                _logger.Debug(string.Format("User has {0} tasks in {1}", Tasks.Count, List.Title));

                foreach (Google.Apis.Tasks.v1.Data.Task Task in Tasks)
                {
                    // ProcessSingleTask returns true only when a task was saved, so CountItems
                    // counts saved tasks and restarts at zero for each list.
                    if (ProcessSingleTask(
                                Task,
                                string.IsNullOrEmpty(List.Id) ? string.Empty : List.Title,
                                userStatistics,
                                CalendarTimeZone))
                    {
                        CountItems++;
                    }
                }
            } // each Task List
        }
        catch (Exception ex)
        {
            // Logged here and rethrown unchanged, so the caller still receives the original
            // exception.
            _logger.Error(ex, "Failure to read tasks. " + ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Query Google for list of tasks in a list.
    /// </summary>
    /// <param name="tasklist">Id of the tasklist for request.</param>
    /// <returns>IList with Google Task list.</returns>
    public List<Google.Apis.Tasks.v1.Data.Task> GetTasksInList(string tasklist)
    {
        Tasks TaskResults;
        List<Google.Apis.Tasks.v1.Data.Task> Items
            = new List<Google.Apis.Tasks.v1.Data.Task>();

        // The same request object serves every page; only its PageToken changes between calls.
        TasksResource.ListRequest request = TasksService.Tasks.List(tasklist);
        TaskResults = request.ExecuteWithRetry(_configuration);

        if ((TaskResults != null) && (TaskResults.Items != null))
        {
            foreach (Google.Apis.Tasks.v1.Data.Task Item in TaskResults.Items)
            {
                Items.Add(Item);
            }
        }

        // Paging stops on a null page, a page with no or zero items, or a missing next-page token.
        // Example: pages of 100, 100 and 40 items, with tokens on the first two, give 240 tasks
        // after three calls.
        while (
            (TaskResults != null) && (TaskResults.Items != null) &&
            (TaskResults.Items.Count > 0) &&
            (!string.IsNullOrEmpty(TaskResults.NextPageToken)))
        {
            request.PageToken = TaskResults.NextPageToken;
            TaskResults = request.ExecuteWithRetry(_configuration);

            if ((TaskResults != null) && (TaskResults.Items != null))
            {
                foreach (Google.Apis.Tasks.v1.Data.Task Item in TaskResults.Items)
                {
                    Items.Add(Item);
                }
            }
        }

        return Items;
    }
    #endregion Public methods

    #region Private Methods

    /// <summary>
    /// Migrate a Google Task into an internal system.
    /// </summary>
    /// <param name="Task">Google Task to process.</param>
    /// <param name="calendarName">Name of the calendar the task goes in
    /// or EMPTY when not migrating.</param>
    /// <param name="userStatistics">migration statistic manager.</param>
    /// <param name="calendarTimeZone">Current main calendar time zone.</param>
    /// <returns>true when migrated.</returns>
    private bool ProcessSingleTask(
        Google.Apis.Tasks.v1.Data.Task Task,
        string calendarName,
        UserStatistics userStatistics,
        string calendarTimeZone)
    {
        // Internal ids join the Google task id and the import name, so task "t1" for import name
        // "u1" becomes "t1.u1"; parent ids below are built the same way so parent links match.
        string Id = string.Format(
            "{0}.{1}", Task.Id, _userId);

        _logger.Debug("Processing Id=" + Id);

        // ContinueMigration decides, using the shared set and statistics, whether this id is
        // processed; on false the task is skipped here without saving a result.
        if (!ItemExporterBase.ContinueMigration(_configuration, Id, _taskLists, MessageType.Task, userStatistics, _userId))
        {
            return false;
        }

        ItemResultExport ItemResultExport
            = ItemExporterBase.GetItemResultExport(
                    _configuration,
                    Id,
                    _userId,
                    MessageType.Task);
        // Stays false for duplicates and for untitled, deleted or out-of-range tasks, so those
        // return false and no result is saved at the success step.
        bool SaveResult = false;

        try
        {
            // Duplicate detection - use internal database.
            if (!TaskExists(Id, _userId))
            {
                if (!string.IsNullOrEmpty(Task.Title))
                {
                    DateTime TaskDate;

                    // A task counts as live when Deleted is absent or false.
                    if ((!Task.Deleted.HasValue) || (!Task.Deleted.Value))
                    {
                        // Due goes through the DateTime? overload; with no due date the date
                        // becomes DateTimeUtility.EpochTime, and that is the date the range filter
                        // checks.
                        TaskDate = GetGoogleDate(Task.Due, calendarTimeZone);

                        if (!TaskFilter.CheckTaskDateIsInRange(_configuration, TaskDate, _messageId))
                        {
                            return false;
                        }

                        // Null or empty text fields become empty strings. Status is Completed only
                        // for the exact text "completed" and NotStarted otherwise. A missing
                        // completion time becomes the epoch value.
                        InternalTask LocalTask = new InternalTask(_configuration, _userId)
                        {
                            Id = Id,
                            TextContent = string.IsNullOrEmpty(Task.Notes) ? string.Empty : Task.Notes,
                            ParentId = string.IsNullOrEmpty(Task.Parent) ? string.Empty : string.Format("{0}.{1}", Task.Parent, _userId),
                            Position = string.IsNullOrEmpty(Task.Position) ? string.Empty : Task.Position,
                            Status = Task.Status.Equals("completed") ? TaskStatus.Completed : TaskStatus.NotStarted,
                            Title = string.IsNullOrEmpty(Task.Title) ? string.Empty : Task.Title,
                            CalendarName = calendarName,
                            EndDate = TaskDate,
                            AllDay = true, // Tasks are date-only
                            CompletedDate = Task.Completed ?? DateTimeUtility.EpochTime
                        };

                        ItemResultExport.Details =
                            string.Format("Title={0}", LocalTask.Title);

                        // Success is assumed once Save returns without throwing; only an exception
                        // leads to the failure path below.
                        LocalTask.Save();
                        SaveResult = true;
                    }
                }
            }
            else
            {
                ItemResultExport.Code = 201;
                ItemResultExport.Reason = "Duplicate item";
            }

            if (SaveResult)
            {
                ItemResultExport.Save(true);
                userStatistics.TaskExportSuccess++;
            }

            return SaveResult;
        }
        catch (ImportThreadException)
        {
            // Rethrown ahead of the general handler, so it propagates out of the export instead of
            // being recorded as a per-item failure.
            throw;
        }
        catch (Exception ex)
        {
            // Any other exception counts as one failure and is written as an item error; the
            // caller's loop then continues with the next task.
            userStatistics.TaskExportFailure++;
            ItemExporterBase.SaveItemError(ItemResultExport, _userId, Id, MessageType.Task, ex);
            return false;
        }
    }

    /// <summary>
    /// Parses xs:dateTime text with an unspecified kind, then applies the same zone shift as the
    /// DateTime? overload; null or empty text yields the epoch value.
    /// </summary>
    private static DateTime GetGoogleDate(string Task_p, string calendarTimeZone)
    {
        DateTime TaskDate = DateTimeUtility.EpochTime;
        if (!string.IsNullOrEmpty(Task_p))
        {
            DateTime LocalTime = System.Xml.XmlConvert.ToDateTime(Task_p,

                                  System.Xml.XmlDateTimeSerializationMode.Unspecified);
            // The shift happens only when the calendar zone is a key in the Olson map, using its
            // Windows zone name; an unknown zone leaves the parsed time unchanged.
            if (TimeZoneUtil.OlsonMap.ContainsKey(calendarTimeZone))
            {
                TimeZoneDetail Location = TimeZoneUtil.OlsonMap[calendarTimeZone];

                TaskDate = TimeZoneUtil.OffsetDateTime(LocalTime, Location.WindowsName);
            }
            else
            {
                TaskDate = LocalTime;
            }
        }

        return TaskDate;
    }

    /// <summary>
    /// A null input yields DateTimeUtility.EpochTime; otherwise the value is shifted through the
    /// Olson-to-Windows zone map, or returned as given when the zone is not in the map.
    /// </summary>
    private static DateTime GetGoogleDate(DateTime? Task_p, string calendarTimeZone)
    {
        DateTime TaskDate = DateTimeUtility.EpochTime;
        if (Task_p.HasValue)
        {
            if (TimeZoneUtil.OlsonMap.ContainsKey(calendarTimeZone))
            {
                TimeZoneDetail Location = TimeZoneUtil.OlsonMap[calendarTimeZone];

                TaskDate = TimeZoneUtil.OffsetDateTime(Task_p.Value, Location.WindowsName);
            }
            else
            {
                TaskDate = Task_p.Value;
            }
        }

        return TaskDate;
    }

    /// <summary>
    /// Determine whether an request item is already in the database
    /// based on its Id.
    /// </summary>
    /// <param name="Id">Id of the task to look for</param>
    /// <param name="Account">destination account</param>
    /// <returns>True when the task exists.</returns>
    private bool TaskExists(string Id, string Account)
    {
        // A lookup record with only the account and Id set; Exists reports whether that id is
        // already stored, which ProcessSingleTask uses to detect duplicates.
        InternalTask Task = new InternalTask(_configuration, Account);
        Task.Id = Id;

        return Task.Exists();
    }
    #endregion Private Methods
}
#endregion Task Exporter
