/*
 * Copies a user's cached tasks into Google Tasks through the Tasks API. ImportAll loads the stored
 * InternalTask records for the user and nests them into a parent/child tree with BuildHierarchy.
 * ImportTasks then walks that tree depth-first: it creates any missing task list, inserts each
 * task, and moves subtasks under the Google task just created for their parent. The _taskLists
 * dictionary is shared state, keyed by list title, and must be filled by ImportAll before any
 * insert, because CreateTaskList and the list-id lookups read and extend it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Google;
using Google;
using Google.Apis.Tasks.v1;
using Google.Apis.Tasks.v1.Data;
using Newtonsoft.Json;
using NLog;
using Task = Google.Apis.Tasks.v1.Data.Task;
using TaskList = Google.Apis.Tasks.v1.Data.TaskList;

internal sealed class GoogleTaskImporter : TaskListExporter
{
    private static readonly Logger Log = LogManager.GetLogger(nameof(GoogleTaskImporter));

    /// <summary>
    /// Maps list title to Google TaskList; the same instance is passed to ImportTasks as
    /// taskListsMapping, so lists added by CreateTaskList are seen by later ContainsKey checks.
    /// </summary>
    private Dictionary<string, TaskList> _taskLists;

    public GoogleTaskImporter(Configuration configuration, UserConfiguration user) : base(configuration)
    {
      _user = user;
      _userId = user.ImportName;
      var serviceFactory = new GoogleServiceFactory(_configuration);
      // The service is bound to the address resolved for the Import direction, so every API call
      // in this class acts on that mailbox.
      tasksService = serviceFactory.Tasks(GoogleAddressUtil.GetEmail(_user, _configuration, mireza.Migration.Core.Enums.Direction.Import), false);
    }

    private void CreateTaskList(string title)
    {
      var insert = tasksService.Tasklists.Insert(new TaskList {Title = title });
      var currentTaskList = insert.ExecuteWithRetry(_configuration);
      // Keyed by the title the API returns, which InsertTask then looks up through
      // task.CalendarName.
      _taskLists.Add(currentTaskList.Title, currentTaskList);
    }

    private Task InsertTask(InternalTask task)
    {
      // An empty CalendarName targets the user's default list; any other name must already be in
      // _taskLists, which ImportTasks ensures before calling this.
      var taskListId = string.IsNullOrEmpty(task.CalendarName) ? "@default" :_taskLists[task.CalendarName].Id;

      var taskBody = task.TextContent;
      if ((string.IsNullOrEmpty(taskBody)) && (!string.IsNullOrEmpty(task.HtmlContent)))
      {
          taskBody = StringUtil.StripHtmlAgility(task.HtmlContent);
      }
      string dueDate = null;
      // EpochTime marks an unset date; such dates are sent as null rather than as a 1970
      // timestamp.
      if (!task.EndDate.Equals(DateTimeUtility.EpochTime))
      {
            dueDate = DateTimeUtility.GetRFC3339StringForGoogleTasks(task.EndDate);
      }
      string completedDate = null;
      if (!task.CompletedDate.Equals(DateTimeUtility.EpochTime))
      {
          completedDate = DateTimeUtility.GetRFC3339StringForGoogleTasks(task.CompletedDate);
      }

      var item = new Task
      {
          Title = task.Title,
          Notes = string.IsNullOrEmpty(taskBody) ? null : taskBody,
          Due = dueDate,
          Completed = completedDate,
          Status = task.CompletedDate.Equals(DateTimeUtility.EpochTime) && !task.Completed ? "needsAction" : "completed",
      };

      var insert = tasksService.Tasks.Insert(item, taskListId);
      var createdItem = insert.ExecuteWithRetry(_configuration);
      return createdItem;
    }

    private Task MoveTask(InternalTask task, string taskId, string parentId)
    {
      var taskListId = string.IsNullOrEmpty(task.CalendarName) ? "@default" : _taskLists[task.CalendarName].Id;

      // No previous sibling is set, so the moved task becomes the first child of parentId, which
      // is why siblings are processed in descending Position.
      var move = tasksService.Tasks.Move(taskListId, taskId);
      move.Parent = parentId;

      var createdItem = move.ExecuteWithRetry(_configuration);
      return createdItem;
    }

    public void ImportAll(IUserStatistics statistics)
    {
      try
      {
        _taskLists = GetTaskLists();
        List<InternalTask> internalTasks;
        var db = DbAccessFactory.Create(_configuration, typeof(InternalTask), _userId, true, false, false);
        // Only ids are read here; each record is then loaded in full below.
        var  cachedItems = new List<string>(db.GetEntries("UserId",_userId).Select(a => a.Id));
        internalTasks = new List<InternalTask>();
        foreach (var task in cachedItems)
        {
          var gmailLabel = new InternalTask(_configuration, _userId);
          gmailLabel.Load(task);
          // Tasks are imported by moving the top level tasks first in position order and then its children.
          // Therefore, the tasks are imported in position order in their new parent thread
          internalTasks.Add(gmailLabel);
        }
        Log.Debug("Processing Tasks");
        internalTasks = BuildHierarchy(internalTasks, string.Empty);

        Log.Debug("Total Tasks to import={0}",cachedItems.Count);
        // Cancellation is checked once, after loading and before any API write.
        if (Controller.Stop)
        {
          throw new GoogleImporterException("User cancelled import. Stopping...");
        }
        ImportTasks(db, statistics, _taskLists,internalTasks,null);
     }
      catch (Exception ex)
      {
        // Logged and rethrown, so the caller still sees the failure.
        Log.Error(ex, "Unhandled exception {0}", ex.Message );
        throw;
      }
    }

    private void ImportTasks(IDbAccess db, IUserStatistics statistics, Dictionary<string, TaskList> taskListsMapping, List<InternalTask> tasks, Task parentTask)
    {
      Task googleTask;
      string successItem = string.Empty;
      foreach (var task in tasks)
      {
        // Reset so that, if this task fails, its children get a null parent.
        googleTask = null;
        try
        {
          Log.Debug("Processing task: {0}",task.Id) ;
          successItem = $"Imported task {task.Title}";

          // Lists are created lazily the first time a task names one that the account does not
          // have yet.
          if ((!string.IsNullOrEmpty(task.CalendarName)) && (!taskListsMapping.ContainsKey(task.CalendarName)))
          {
            Log.Debug("creating missing list: {0}", task.CalendarName);
            CreateTaskList(task.CalendarName);
          }
          googleTask = InsertTask(task);
          Log.Debug("Task created {0}",JsonConvert.SerializeObject(googleTask));

          //if this is a subtask, it need to be moved to its parent
          if (!string.IsNullOrEmpty(task.ParentId) && (parentTask != null)) 
          {
            googleTask = MoveTask(task, googleTask.Id, parentTask.Id);
          }
          ItemResultsHelper.ProcessResults(_configuration, db, statistics, new List<BatchResult>
          {
              new BatchResult(task.Id, 200, "Created", successItem),
          }, MessageType.Task, new List<IImportMessage>()
          {
              new ImportMessageBase(task.Id, 0)
          }, _userId);
      }
        catch (Exception err)
        {
          Log.Warn(err, "Unable to process task {0}", err.Message);
          ItemResultsHelper.ProcessResults(_configuration, db, statistics, new List<BatchResult>
          {
              new BatchResult(task.Id, 500, err.Message, successItem),
          }, MessageType.Task, _userId);
        }
        // Children are still processed after a parent failure; with googleTask null they are
        // inserted but not moved, staying at the top of their list.
        if ((task.Children != null) && (task.Children.Count > 0))
        {
          ImportTasks(db, statistics, taskListsMapping, task.Children, googleTask);
        }
      }
    }

    private List<InternalTask> BuildHierarchy(List<InternalTask> tasks, string parent)
    {
      // An empty parent builds the top level; each recursive call passes a task Id to collect that
      // task's direct children.
      var parentId = parent;
      // Tasks whose ParentId equals the given id are taken; at the top level, a task with a null
      // ParentId, or whose parent is not among the unprocessed entries, is taken as well.
      // Tasks are sorted by descending Position because each insert or move
      // without a previous sibling lands first, so the final order comes out ascending.
      var children = tasks.Where(u => parentId.Equals(u.ParentId)
                                      || (string.IsNullOrEmpty(parentId)
                                          && (string.IsNullOrEmpty(u.ParentId) || !tasks.Any(t => u.ParentId.Equals(t.Id)))))
                          .OrderByDescending(a => a.Position).ToList();
      foreach (var childTask in children)
      {
        // Recursion scans the full list at each level, so every task is visited once per call.
        childTask.Children = BuildHierarchy(tasks, childTask.Id);
      }

      return children;
    }

}
