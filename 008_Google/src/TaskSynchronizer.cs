/*
 * Imports a user's stored tasks into Google Tasks. Synchronize loads every stored task, nests the
 * tasks into a tree by ParentId and passes the roots to MigrateList. MigrateList walks the tree
 * depth-first: it creates missing task lists, inserts each task, moves a child under its created
 * parent and records a success or failure for each task. calendarNameList is the title-to-list map
 * these steps share; it is filled at the start of Synchronize and grows as lists are created.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Google;
using Google.Apis.Tasks.v1.Data;
using Task = Google.Apis.Tasks.v1.Data.Task;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

internal sealed class TaskSynchronizer : TaskListExporter
{
    public TaskSynchronizer(Configuration configuration, UserConfiguration user) : base(configuration)
    {
        _user = user;
        _userId = user.ImportName;

        var factory = new GoogleServiceFactory(_configuration);
        TasksService = factory.Tasks(GoogleAddressUtil.GetEmail(_user, _configuration, mireza.Migration.Core.Enums.Direction.Import), false);
    }

    private static readonly Logger log = LogManager.GetLogger("google.gtask");

    private Dictionary<string, TaskList> calendarNameList;

    private void createNewTaskList(string title)
    {
        var request = TasksService.Tasklists.Insert(new TaskList() { Title = title });
        var newTask = request.ExecuteWithRetry(_configuration);

        // Keyed by the title Google returns, so later lookups by CalendarName find the new list;
        // Add throws if that title is already a key.
        calendarNameList.Add(newTask.Title, newTask);
    }

    private Task createTask(InternalTask ownCal)
    {
        // An empty CalendarName falls back to a fixed resolved list id. A name missing from
        // calendarNameList would throw, which is why MigrateList creates missing lists first.
        var calendarName = string.IsNullOrEmpty(ownCal.CalendarName) ?
            StringResolver.GetString(1459956513) :
            calendarNameList[ownCal.CalendarName].Id;

        string content = ownCal.TextContent;
        // Plain text wins; HTML is stripped only when there is no text.
        if (string.IsNullOrEmpty(content) && !string.IsNullOrEmpty(ownCal.HtmlContent))
        {
            content = StringUtil.StripHtmlAgility(ownCal.HtmlContent);
        }

        DateTime? endDate = null;
        // EpochTime marks an unset date, which is sent as null rather than as the epoch.
        if (!ownCal.EndDate.Equals(DateTimeUtility.EpochTime))
            endDate = DateTime.SpecifyKind(ownCal.EndDate, DateTimeKind.Utc);

        DateTime? completedDate = null;
        if (!ownCal.CompletedDate.Equals(DateTimeUtility.EpochTime))
            completedDate = DateTime.SpecifyKind(ownCal.CompletedDate, DateTimeKind.Utc);

        var request = TasksService.Tasks.Insert(new Task()
        {
            Title = ownCal.Title,
            Notes = string.IsNullOrEmpty(content) ? null : content,
            Due = endDate,
            Completed = completedDate,
            Status = !ownCal.CompletedDate.Equals(DateTimeUtility.EpochTime) || ownCal.Completed ? StringResolver.GetString(1459956210) : StringResolver.GetString(1459987181)
        },
        calendarName);

        var newTask = request.ExecuteWithRetry(_configuration);

        return newTask;
    }

    private Task createTask(InternalTask task, string newParentId, string previousId)
    {
        var calendarName = string.IsNullOrEmpty(task.CalendarName) ?
            StringResolver.GetString(1459956513) :
            calendarNameList[task.CalendarName].Id;

        // Moves the just-inserted task, passed as newParentId, so that its parent becomes the task
        // passed as previousId.
        var previous = TasksService.Tasks.Move(calendarName, newParentId);
        previous.Parent = previousId;
        var newTask = previous.ExecuteWithRetry(_configuration);

        return newTask;
    }

    /// <summary>
    /// Migrates all stored tasks of the user, creating missing task lists.
    /// </summary>
    public void Synchronize(UserStatistics statistics)
    {
        try
        {
            calendarNameList = GetTaskListsByTitle();

            var dataStore = DbAccessFactory.Create(_configuration, typeof(InternalTask), _userId, true);

            var idList = dataStore.GetEntries(StringResolver.GetString(1460000023), _userId).Select(x => x.Id).ToList();
            var tasks = new List<InternalTask>();
            foreach (var id in idList)
            {
                var loadedTask = new InternalTask(_configuration, _userId);
                loadedTask.Load(id);
                tasks.Add(loadedTask);
            }
            log.Debug("Synthesize parent/child relationship.");
            // Roots are the tasks whose ParentId is the empty string; their children are attached
            // recursively.
            tasks = createHierarchy(tasks, string.Empty);
            log.Debug(string.Format("Migrating {0} tasks.", idList.Count));

            // Checked once, after loading and before any task is sent.
            if (Controller.Stop)
                throw new BatchException("Migration manually stopped");

            MigrateList(dataStore, statistics, calendarNameList, tasks, null);
        }
        catch (Exception ex)
        {
            log.Error(ex, "Error in migrate " + ex.Message);
            // Logged here, then rethrown so the caller still sees the failure.
            throw;
        }
    }

    private void MigrateList(IDbAccess dataStore, UserStatistics statistics, Dictionary<string, TaskList> calendarNameList, List<InternalTask> tasks, Task parent)
    {
        Task newTask;
        var currentAction = string.Empty;
        foreach (var task in tasks)
        {
            // Reset for each task so that a failed insert passes null to its children, not the
            // previous sibling's task.
            newTask = null;
            try
            {
                log.Debug("Importing task: " + task.Id);
                currentAction = string.Format("Import '{0}'", task.Title);

                if (!string.IsNullOrEmpty(task.CalendarName) && !calendarNameList.ContainsKey(task.CalendarName))
                {
                    log.Debug("Create missing list: " + task.CalendarName);
                    createNewTaskList(task.CalendarName);
                }

                newTask = createTask(task);

                log.Debug("response: " + JsonConvert.SerializeObject(newTask));
                // A child is moved only when its parent was created; if the parent's insert
                // failed, parent is null and the child stays where its own insert put it.
                if (!string.IsNullOrEmpty(task.ParentId) && parent != null)
                {
                    newTask = createTask(task, newTask.Id, parent.Id);
                }

                ItemResultsHelper.ProcessResults(_configuration, dataStore, statistics,
                    new[] { new BatchResult(task.Id, 200, ResponseBody: "OK",
                        Verb: currentAction,
                        Content: null
                    ) },
                    MessageType.Task,
                    new[] { new ImportMessageBase(task.Id, 0) },
                    _userId, allowRemovedAccount: false, missingIsNotError: false);

            }
            catch (Exception itemExport)
            {
                log.Warn(itemExport, "Error migrating task: " + itemExport.Message);
                // The failure is recorded with status 500, and the loop goes on to this task's
                // children and then its siblings.
                ItemResultsHelper.ProcessResults(_configuration, dataStore, statistics,
                    new[] { new BatchResult( task.Id, 500, itemExport.Message,
                        Verb: currentAction,
                        Content: null)
                    },
                    MessageType.Task, _userId);
            }
            if (task.Children != null && task.Children.Count > 0)
            {
                MigrateList(dataStore, statistics, calendarNameList, task.Children, newTask);
            }
        }
    }

    private List<InternalTask> createHierarchy(List<InternalTask> tasks, string parentId)
    {
        // Siblings are ordered by Position, highest first; for example, positions 3, 1, 2 come out
        // as 3, 2, 1.
        var parentList = tasks.Where(t => parentId.Equals(t.ParentId))
            .OrderByDescending(p => p.Position).ToList();

        foreach (var parent in parentList)
        {
            // Each call rescans the full list, so building the tree takes one scan of all tasks
            // for every task placed in it.
            parent.Children = createHierarchy(tasks, parent.Id);
        }
        return parentList;
    }
}
