/*
 * Base for Google Tasks exporters. It holds a TasksService that subclasses must assign before use.
 * GetLists gathers the user's task lists keyed by title, paging through the list results. The
 * default list is fetched separately and stored under the empty-string key with its Id blanked.
 * Callers use that blank Id to tell the default list apart.
 */
using Google.Apis.Tasks.v1;
using Google.Apis.Tasks.v1.Data;
using NLog;
using System.Collections.Generic;
using mireza.Migration.Core;

namespace mireza.Migration.Google
{
    class GoogleTaskBase : ItemExporterBase
    {
        public const string TASK_COMPLETE = "completed";

        public const string TASK_IN_PROGRESS = "needsAction";

        /// <summary>
        /// Must be assigned by the subclass constructor before GetLists is called.
        /// </summary>
        protected TasksService _taskService;

        public GoogleTaskBase(Configuration configuration):base(configuration)
        {
        }       

        public Dictionary<string, TaskList> GetLists()
        {
            var listRequest = _taskService.Tasklists.List();
            
            TaskLists lists;
            var result = new Dictionary<string, TaskList>();
            var defaultList = GoogleExtensions.ExecuteWithRetry(_taskService.Tasklists.Get("@default"), _configuration, null, ReturnBehaviour.Default, null, -1, null, ScopeMessageType.Unknown);
            string defaultListId = null;
            if (defaultList != null)
            {
                defaultListId = defaultList.Id;
                // The blank Id marks the default list for callers, which map it back to the
                // "@default" alias.
                defaultList.Id = string.Empty;
                result.Add(string.Empty, defaultList);
            }
            lists = GoogleExtensions.ExecuteWithRetry(listRequest, _configuration, null, ReturnBehaviour.Default, null, -1, null, ScopeMessageType.Unknown);
            if (lists != null && lists.Items != null)
            {
                foreach (var taskList in lists.Items)
                {
                    // Skips the default list so it is not stored twice. If the default fetch
                    // returned null, defaultListId is null, Equals is always false, and every list
                    // is kept.
                    if (!taskList.Id.Equals(defaultListId))
                    {
                        // Keyed by title, so lists with the same title overwrite one another and
                        // only the last one read is kept.
                        result[taskList.Title] = taskList;
                    }
                }
            }
            // Reuses the same request with the next page token. Paging stops on a null or empty
            // page or a missing token.
            while (lists != null && lists.Items != null && lists.Items.Count > 0 && !string.IsNullOrEmpty(lists.NextPageToken))
            {
                listRequest.PageToken = lists.NextPageToken;
                lists = GoogleExtensions.ExecuteWithRetry(listRequest, _configuration, null, ReturnBehaviour.Default, null, -1, null, ScopeMessageType.Unknown);
                if (lists != null && lists.Items != null)
                {
                    foreach (var taskList in lists.Items)
                    {
                        if (!taskList.Id.Equals(defaultListId))
                        {
                            result[taskList.Title] = taskList;
                        }
                    }
                }
            }
            return result;
        }
    }
}
