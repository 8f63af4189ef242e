/*
 * Collects a user's Google task lists into a dictionary keyed for export, fetching the default
 * list separately and then paging through all lists.
 */
using System.Collections.Generic;

using mireza.Migration.Core;
using mireza.Migration.Google;
using mireza.Migration.Google.Export;

using Google.Apis.Tasks.v1;

using NLog;

using TaskList = Google.Apis.Tasks.v1.Data.TaskList;
using TaskLists = Google.Apis.Tasks.v1.Data.TaskLists;

internal class TaskListExporter : ItemExporterBase
{
	/// <summary>
	/// Must be assigned before GetTaskLists runs, because that method uses it without a null check.
	/// </summary>
	protected TasksService tasksService;

	/// <summary>The Tasks API's alias of a user's default task list.</summary>
	protected const string TASK_DEFAULT_TASKLIST_ID = "@default";

	/// <summary>Status of a completed task in the Tasks API.</summary>
	protected const string GOOGLE_TASK_COMPLETED_STATUS = "completed";

	public TaskListExporter(mireza.Migration.Core.Configuration configuration) : base(configuration)
	{
	}

	/// <summary>
	/// The default list is keyed by the empty string with its Id blanked, and all other lists are
	/// keyed by title, so of two lists with the same title only the last one seen is kept. If the
	/// default fetch returns null, its Id stays unknown and the default list appears under its
	/// title instead.
	/// </summary>
	public Dictionary<string, TaskList> GetTaskLists()
	{
		TaskLists taskItems;

		var result = new Dictionary<string, TaskList>();
		string defaultId = null;

		var defaultTaskList = GoogleExtensions.ExecuteWithRetry(
		   this.tasksService.Tasklists.Get("@default"),
		   this._configuration,
		   null,
		   ReturnBehaviour.Default);
		if (defaultTaskList != null)
		{
			defaultId = defaultTaskList.Id;
			defaultTaskList.Id = string.Empty;
			result.Add(string.Empty, defaultTaskList);
		}

		TasklistsResource.ListRequest request = this.tasksService.Tasklists.List();

		taskItems = GoogleExtensions.ExecuteWithRetry(
			request,
			this._configuration,
			null,
			ReturnBehaviour.Default);

		if (taskItems != null && taskItems.Items != null)
		{
			foreach (TaskList taskList in taskItems.Items)
			{
				if (!taskList.Id.Equals(defaultId))
				{
					result[taskList.Title] = taskList;
				}
			}
		}

		// Paging stops at a null or empty page, or when no next-page token remains.
		while (taskItems != null && taskItems.Items != null && taskItems.Items.Count > 0 && !string.IsNullOrEmpty(taskItems.NextPageToken))
		{
			request.PageToken = taskItems.NextPageToken;

			taskItems = GoogleExtensions.ExecuteWithRetry(
				request,
				this._configuration,
				null,
				ReturnBehaviour.Default);

			if (taskItems != null && taskItems.Items != null)
			{
				foreach (TaskList taskItemInside in taskItems.Items)
				{
					if (!taskItemInside.Id.Equals(defaultId))
					{
						result[taskItemInside.Title] = taskItemInside;
					}
				}
			}
		}

		return result;
	}
}
