using mireza.Common.DI;
using mireza.Migration.Core;
using mireza.Migration.ExchangeWS;
using Independentsoft.Exchange;
using NLog;
using System;
using System.Collections.Generic;
using Common = mireza.Common;
using ExchangeService = mireza.Migration.ExchangeWS.ExchangeService;
using UserConfiguration = mireza.Migration.Core.UserConfiguration;
using MessageType = mireza.Migration.Core.MessageType;
using Task = Independentsoft.Exchange.Task;

/// <summary>
/// Exports the tasks of every task folder of a mailbox into the internal store. The source file
/// was missing; written after NoteExporter (same folder walk, history check, result records and
/// statistics), with TaskItemConverter for the conversion. Called from ExchangeWsUserExporter.ExportTasks.
/// </summary>
sealed class TaskFolderExporter : ExchangeFolderExporter
{
    private static readonly Logger logger = LogManager.GetLogger("ExchangeMigrationTaskExporter");

    private readonly CategoryManager categoryManager;
    private readonly Common.HybridSet<string> allSavedTasks = new Common.HybridSet<string>(false);

    public TaskFolderExporter(Configuration configuration, ExchangeService exchangeService,
        UserConfiguration u, ExchangeFolderScanner exchangeFolderScanner, CategoryManager categoryManager) : base(configuration)
    {
        this.exchangeService = exchangeService;
        _user = u;
        _userId = u.ImportName;
        exportState = exchangeFolderScanner;
        this.categoryManager = categoryManager;
    }

    /// <summary>Exports the tasks of all task folders; any failure is logged and rethrown.</summary>
    public void ExportTasks(UserStatistics statistics)
    {
        try
        {
            List<ExchangeFolder> folders = exportState.GetTaskFolders();
            logger.Debug("task folders.Count={0}", folders.Count);
            ExportFolderItems(statistics, folders, PropertyPathSets.GetItemBaseProperties(), new IsEqualTo(MapiPropertyTag.PR_MESSAGE_CLASS, "IPM.Task"), StoreTask);
        }
        catch (Exception e)
        {
            logger.Warn(e, "ExportTasks failed;{0}", e.Message);
            throw;
        }
    }

    private void StoreTask(Item matchedItem, UserStatistics statistics, ExchangeFolder folder)
    {
        var id = TaskItemConverter.BuildItemIdentifier(matchedItem.ItemId, _userId);
        if (DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(_configuration, _userId, id))
        {
            ItemResult.SaveAlreadyMigratedResult(_configuration, statistics, id, _userId, MessageType.Task, true, true);
            return;
        }

        var item = new ItemResultExport(_configuration, _userId)
        {
            Id = id,
            UserId = _userId,
            DetailedType = MessageType.Task.ToString()
        };

        // Recorded before the fetch, so a task that fails is not retried in this run.
        if (!allSavedTasks.Add(id))
            return;

        var saved = true;
        try
        {
            if (!new InternalTask(_configuration, _userId) { Id = id }.Exists())
            {
                var task = exchangeService.GetItem(matchedItem.ItemId) as Task
                           ?? throw new InvalidOperationException("Item " + matchedItem.ItemId?.Id + " is not a task.");
                var folderName = folder.FolderType.Equals(BasicFolderType.RootFolder) ? string.Empty : folder.Name;
                InternalTask exportTask = TaskItemConverter.ToInternalTask(_configuration, task, exchangeService, categoryManager, _userId, folderName);
                exportTask.Id = id;
                item.Details = "Task: " + exportTask.Title;
                saved = exportTask.Save();
                pendingCount++;
            }
            else
            {
                item.Code = 201;
                item.Reason = "skip existing task";
            }

            if (saved)
            {
                item.Save(true, true);
                statistics.TaskExportSuccess++;
            }
        }
        catch (Exception e)
        {
            statistics.TaskExportFailure++;
            item.Code = 500;
            item.Reason = e.Message;
            item.Save(true, true);
            logger.Warn(e, "StoreTask: unexpected exception; id={0}", id);
        }
    }
}
