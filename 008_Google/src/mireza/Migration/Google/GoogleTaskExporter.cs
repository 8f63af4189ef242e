/*
 * Exports a user's Google Tasks into InternalTask records. Process reads the main calendar's time
 * zone, gets the lists through GetLists and all tasks of each list through GetTasks, and hands
 * every task to ExportTask. ExportTask skips tasks that are already processed or stored, untitled,
 * deleted, or out of date range, and saves the rest with an export result. Stored ids are the user
 * id, a separator and the task id, so they differ across users. The set of processed ids lasts as
 * long as the exporter.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using NLog;

using Google.Apis.Tasks.v1.Data;
using Task = Google.Apis.Tasks.v1.Data.Task;

using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;

namespace mireza.Migration.Google
{
    class GoogleTaskExporter : GoogleTaskBase
    {

        private static NLog.Logger _logger = LogManager.GetLogger(nameof(GoogleTaskExporter));
        /// <summary>
        /// Passed to ContinueMigration for every task, which decides whether that id still needs
        /// migrating.
        /// </summary>
        private readonly HybridSet<string> _processedIds;
        private readonly IGoogleCalendarExporter _calendarExporter;

        /// <summary>
        /// The task service acts for the user's export email address, with delegation when
        /// requested.
        /// </summary>
        public GoogleTaskExporter(Configuration configuration, mireza.Migration.Core.UserConfiguration user, IGoogleCalendarExporter calendarExporter, bool useDelegation):base(configuration)
        {            
            _user = user;
            _userId = user.ImportName;
            _calendarExporter = calendarExporter;
            var factory = new GoogleServiceFactory(_configuration);
            var email = GoogleAddressUtil.GetEmail(user, configuration, Direction.Export);
            _taskService = factory.Tasks(email, useDelegation);            
            _processedIds = new HybridSet<string>(true);
        }

       /// <summary>
       /// Fetching the default list is enough to check credentials and scopes. The result is not
       /// used.
       /// </summary>
       internal void TestConnection()
        {
            var request = _taskService.Tasklists.Get("@default");


            GoogleExtensions.ExecuteWithRetry(request, _configuration, null, ReturnBehaviour.Default, null, -1, null, ScopeMessageType.Unknown);
        }

        public void Process(mireza.Migration.Core.UserStatistics statistics)
        {
            try
            {
                _logger.Debug("Process Start");
                string timeZone = _calendarExporter.GetMainCalendarTimezone();
                _logger.Debug("Getting Task lists");
                var lists = GetLists();
                _logger.Debug(string.Format("Task lists size[{0}]", lists.Count));
                foreach (TaskList taskList in lists.Values)
                {
                    var exportedCount = 0;
                    _logger.Debug("Task list name=" + taskList.Title + ", id= " + taskList.Id);
                    // An empty Id is GetLists' marker for the default list, which must be
                    // requested by its alias.
                    var tasks = GetTasks(string.IsNullOrEmpty(taskList.Id) ? "@default" : taskList.Id);
                    _logger.Debug(string.Format("Task list size[{0}] for list[{1}]", tasks.Count, taskList.Title));
                    foreach (Task task in tasks)
                    {
                        // Tasks from the default list get an empty calendar name, and other tasks
                        // get their list title.
                        if (ExportTask(task, string.IsNullOrEmpty(taskList.Id) ? string.Empty : taskList.Title, statistics, timeZone))
                        {
                            exportedCount++;
                        }
                    }
                }
            }
            catch (Exception ex2)
            {
                _logger.Error(ex2, "Task export failed. " + ex2.Message);
                // Per-task errors are handled inside ExportTask. What reaches here, such as a
                // failed list fetch or a rethrown ImportThreadException, stops the whole export
                // after logging.
                throw;
            }
        }

       /// <summary>
       /// Collects every task of one list across all pages. It follows the same paging rule as
       /// GetLists.
       /// </summary>
       public List<Task> GetTasks(string taskListId)
        {
            var listRequest = _taskService.Tasks.List(taskListId);
            var result = new List<Task>();
            Tasks tasks = GoogleExtensions.ExecuteWithRetry(listRequest, _configuration, null, ReturnBehaviour.Default, null, -1, null, ScopeMessageType.Unknown);
            if (tasks != null && tasks.Items != null)
            {
                foreach (Task task in tasks.Items)
                {
                    result.Add(task);
                }
            }
            while (tasks != null && tasks.Items != null && tasks.Items.Count > 0 && !string.IsNullOrEmpty(tasks.NextPageToken))
            {
                listRequest.PageToken = tasks.NextPageToken;
                tasks = GoogleExtensions.ExecuteWithRetry(listRequest, _configuration, null, ReturnBehaviour.Default, null, -1, null, ScopeMessageType.Unknown);
                if (tasks != null && tasks.Items != null)
                {
                    foreach (Task task in tasks.Items)
                    {
                        result.Add(task);
                    }
                }
            }
            return result;
        }

        private bool ExportTask(Task task, string calendarName, UserStatistics statistics, string timeZone)
        {
            // Format arguments are reversed, so the user id comes first. Example: user "u1" with
            // task "t9" gives "u1", the separator, then "t9".
            string id = string.Format("{1}" + UserConfiguration.UserIdSeparator + "{0}", task.Id, _userId);
            _logger.Debug("Checking If Task Migration Should Proceed :" + id);            
            if (!ContinueMigration(_configuration, id, _processedIds, MessageType.Task, statistics, _userId))
            {
                return false;
            }
            // Obtained before the try so the failure path can record its error on this same
            // result.
            ItemResultExport itemResult = GetItemResultExport(_configuration, id, _userId, MessageType.Task);
            var saved = false;
            bool result;
            try
            {
                // An already stored task gets code 201, but saved stays false, so this result is
                // not saved and false is returned.
                if (!TaskExists(id, _userId))
                {
                    // Untitled or deleted tasks return false with nothing recorded.
                    if (!string.IsNullOrEmpty(task.Title))
                    {
                        if (!task.Deleted.HasValue || !task.Deleted.Value)
                        {
                            // A task with no due date gets the epoch time, and that value is what
                            // the range filter checks.
                            var dueDate = ToLocalDate(task.Due, timeZone);
                            if (!TaskFilter.CheckTaskDateIsInRange(_configuration, dueDate, _messageId))
                            {
                                result = false;
                                return result;
                            }
                            // ParentId is prefixed the same way as Id so it points at the exported
                            // parent. Any status other than "needsAction" counts as completed. A
                            // null status throws here and is recorded as a failure.
                            var internalTask = new InternalTask(_configuration, _userId)
                            {
                                Id = id,
                                TextContent = (string.IsNullOrEmpty(task.Notes) ? string.Empty : task.Notes),
                                ParentId = (string.IsNullOrEmpty(task.Parent) ? string.Empty : string.Format("{1}" + UserConfiguration.UserIdSeparator + "{0}", task.Parent, _userId)),
                                Position = (string.IsNullOrEmpty(task.Position) ? string.Empty : task.Position),
                                Status = task.Status.Equals("needsAction") ? TaskStatus.needsAction : TaskStatus.completed,
                                Title = (string.IsNullOrEmpty(task.Title) ? string.Empty : task.Title),
                                CalendarName = calendarName,
                                EndDate = dueDate,
                                AllDay = true,
                                CompletedDate = (task.Completed.HasValue ? task.Completed.Value : DateTimeUtility.EpochTime)
                            };
                            itemResult.Details = string.Format("Task :{0}", internalTask.Title);
                            internalTask.Save();
                            saved = true;
                        }
                    }
                }
                else
                {
                    itemResult.Code = 201;
                    itemResult.Reason = "Task already present";
                }
                if (saved)
                {
                    // The result record and the success counter are updated only after
                    // InternalTask.Save succeeds.
                    itemResult.Save(true);
                    statistics.TaskExportSuccess++;
                }
                result = saved;
            }
            catch (ImportThreadException)
            {
                // Rethrown untouched and not counted, so the thread-level handler sees it.
                throw;
            }
            catch (Exception ex2)
            {
                // Any other error counts as a failure, is saved on the item result, and the loop
                // goes on with the next task.
                statistics.TaskExportFailure++;
                ItemExporterBase.SaveItemError(itemResult, _userId, id, MessageType.Task, ex2);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// An empty string gives the epoch time. Otherwise the XML date is parsed and shifted to
        /// the Windows zone mapped from the Olson name. An unknown zone keeps the parsed value
        /// unchanged.
        /// </summary>
        private static DateTime ToLocalDate(string date, string timeZone)
        {
            DateTime lastSaved = DateTimeUtility.EpochTime;
            if (!string.IsNullOrEmpty(date))
            {
                var parsed = XmlConvert.ToDateTime(date, XmlDateTimeSerializationMode.Unspecified);
                if (TimeZoneUtil.OlsonMap.ContainsKey(timeZone))
                {
                    TimeZoneDetail detail = TimeZoneUtil.OlsonMap[timeZone];
                    lastSaved = TimeZoneUtil.OffsetDateTime(parsed, detail.WindowsName);
                }
                else
                {
                    lastSaved = parsed;
                }
            }
            return lastSaved;
        }

        /// <summary>
        /// Same rules as the string overload, with no parsing: no value gives the epoch time, and
        /// an unknown zone keeps the value as given.
        /// </summary>
        private static DateTime ToLocalDate(DateTime? date, string timeZone)
        {
            DateTime lastSaved = DateTimeUtility.EpochTime;
            if (date.HasValue)
            {
                if (TimeZoneUtil.OlsonMap.ContainsKey(timeZone))
                {
                    TimeZoneDetail detail = TimeZoneUtil.OlsonMap[timeZone];
                    lastSaved = TimeZoneUtil.OffsetDateTime(date.Value, detail.WindowsName);
                }
                else
                {
                    lastSaved = date.Value;
                }
            }
            return lastSaved;
        }

        /// <summary>
        /// Builds a throwaway InternalTask carrying only the prefixed id and asks whether it is
        /// already stored.
        /// </summary>
        private bool TaskExists(string id, string userId)
        {
            var internalTask = new InternalTask(_configuration, userId)
            {
                Id = id
            };
            return internalTask.Exists();
        }
    }
}
