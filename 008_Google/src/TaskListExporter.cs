/*
 * Builds a map from title to task list for the user's Google Tasks lists. The default list is
 * fetched first and stored under the empty-string key with its Id cleared. Every page of the list
 * call is then added by title, skipping the entry whose id matches the default list. The
 * constructor does not assign TasksService, so it must be set before GetTaskListsByTitle runs.
 */
using Google.Apis.Tasks.v1;
using Google.Apis.Tasks.v1.Data;
using System.Collections.Generic;
using mireza.Migration.Core;
using mireza.Migration.Google;

internal class TaskListExporter : ItemExporterBase {
    protected TasksService TasksService;

    public TaskListExporter(Configuration configuration) : base(configuration) {
    }

    public Dictionary<string, TaskList> GetTaskListsByTitle() {
        var taskslists = new Dictionary<string, TaskList>();

        var defaultList = TasksService.Tasklists.Get("@default").ExecuteWithRetry(_configuration);
        string defaultListId = null;
        if (defaultList != null) {
            defaultListId = defaultList.Id;
            // The real id is saved before Id is cleared, because the loops below compare against
            // defaultListId to keep the default list out of the title entries.
            defaultList.Id = string.Empty;
            taskslists.Add(string.Empty, defaultList);
        }

        var request = TasksService.Tasklists.List();
        var taskListResult = request.ExecuteWithRetry(_configuration);
        if (taskListResult != null && taskListResult.Items != null)
            foreach (var tasklist in taskListResult.Items) {
                // Lists that share a title overwrite one another through the indexer, so the last
                // one seen wins.
                if (!tasklist.Id.Equals(defaultListId))
                    taskslists[tasklist.Title] = tasklist;
            }

        // Paging stops on a null result, an empty page or a missing next-page token.
        while (taskListResult != null && taskListResult.Items != null && taskListResult.Items.Count > 0 && !string.IsNullOrEmpty(taskListResult.NextPageToken)) {
            request.PageToken = taskListResult.NextPageToken;
            taskListResult = request.ExecuteWithRetry(_configuration);
            if (taskListResult != null && taskListResult.Items != null)
                foreach (var tasklist in taskListResult.Items) {
                    if (!tasklist.Id.Equals(defaultListId))
                        taskslists[tasklist.Title] = tasklist;
                }
        }
        return taskslists;
    }
}
