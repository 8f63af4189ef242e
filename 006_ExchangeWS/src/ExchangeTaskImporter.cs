/*
 * Imports the pending task records for one _materID into Exchange Web Services. ImportTasks reads
 * the undone task entries from the database, loads each as an InternalTask, resolves or creates
 * the target task folder by the task's CalendarName, and hands the task to ProcessTask.
 * ProcessTask skips any task the folder mapper already records. Otherwise it creates the item,
 * uploads its attachments and records the new item id in the mapper. Every outcome (skipped,
 * migrated or failed) is reported through ItemResultsHelper with the shared UserStatistics and
 * database access.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.ExchangeWS;
using Independentsoft.Exchange;
using NLog;
using System;
using System.Collections.Generic;

internal sealed class ExchangeTaskImporter : MigrationItemBase
{
    protected ExchangeService Service;
    /// <summary>
    /// Holds both the folder lookup and the map from source task id to created item id, so the
    /// duplicate check in ProcessTask depends on this shared instance.
    /// </summary>
    protected FolderMapper ItemRegistry;
    private string _materID;

    public ExchangeTaskImporter(Configuration config, ExchangeService service,
        string materID, FolderMapper itemMap,
        CategoryManager categoryManager)
        : base(config)
    {
        Service = service;
        _materID = materID;
        ItemRegistry = itemMap;
        // Stored in the base class field that AddCategories writes through; it must be set here
        // because the base constructor leaves it unset.
        ItemWriter = categoryManager;
    }

    private static Logger logger = LogManager.GetLogger(nameof(ExchangeTaskImporter));

    public void ImportTasks(UserStatistics result)
    {
        logger.Debug("Import Task");

        InternalTask task;

        var databaseAccess = DbAccessFactory.Create(MigrationConfig, typeof(InternalTask), _materID, true, false);

        // Only entries matching Constants.UndoneTask for this _materID are fetched.
        var tasks = databaseAccess.GetEntries(Constants.UndoneTask, _materID);

        // The status is set to Starting before the loop, so it is set even when no entries are
        // returned.
        result.UpdateStatus(nameof(Task), MigrationState.Starting);

        foreach (var tableEntry in tasks)
        {
            // A fresh InternalTask is built and loaded for each entry, so no task data carries
            // over between iterations.
            task = new InternalTask(MigrationConfig, _materID);
            task.Load(tableEntry.Id);

            // The folder is resolved per task because tasks with different CalendarName values go
            // to different folders; exceptions here or in Load are not caught and end the loop.
            var folderid = ItemRegistry.GetOrCreateTasks(task.CalendarName);

            ProcessTask(task, result, databaseAccess, folderid);
        }
    }

    private void ProcessTask(InternalTask task, UserStatistics result, IDbAccess databaseAccess, FolderId fid)
    {
        try
        {
            // A task already present in the registry is not created again. It is reported with
            // code 201 and "Already Exist", and a bare ImportMessageBase carrying only its id
            // stands in for the message.
            if (ItemRegistry.ContainsTaskItem(task.Id))
            {
                ItemResultsHelper.ProcessResults(MigrationConfig,
                    databaseAccess,
                    result,
                    new[]
                    {
                        new BatchResult(task.Id, 201, "Already Exist",
                            $"{task.Title}",
                            null)
                    },
                    MessageType.MessageTask,
                    new IImportMessage[]
                    {
                        new ImportMessageBase(task.Id, 0L)
                    },
                    _materID,
                    false, false);
            }
            else
            {
                logger.Debug("Processing " + task.Id);

                var itemrequired = ExchangeImportItem.Create(MigrationConfig, task);

                if (PlatformVersionHelper.IsExchangeWSImportVersionNewerThan2007(MigrationConfig.
                        MigrationPlatformImport))
                {
                    // Category registration runs before the item is created, and only when the
                    // import platform is newer than 2007 according to the helper.
                    AddCategories(task.Categories, null);
                }

                // The returned id is needed both to attach files and to record the task in the
                // registry.
                var itemId = Service.CreateItem((Independentsoft.Exchange.Item)itemrequired.ToItem(), fid, 0);

                // Attachments go up in a single call after the item exists. Each content length is
                // added to MessageSize, so two attachments of 1000 and 500 bytes add 1500.
                if (task.Attachments.Count > 0)
                {
                    var attachments = new List<Independentsoft.Exchange.Attachment>();

                    for (var i = 0; i < task.Attachments.Count; i++)
                    {
                        var attachment = task.Attachments[i];
                        attachments.Add(new Independentsoft.Exchange.FileAttachment(attachment.Content, attachment.FileName));
                        itemrequired.MessageSize += attachment.Content.Length;
                    }

                    logger.Debug(string.Format("Adding {0} attachments", attachments.Count));

                    Service.CreateAttachment(attachments, itemId, 0);
                }

                // The id is recorded only after creation and the attachment upload both succeed,
                // so a failure in either leaves no registry entry for this task.
                ItemRegistry.GetTaskItems()[task.Id] = itemId;

                // Success is reported as 200 "Migrated", passing itemrequired so its MessageSize,
                // including the attachments, goes along with the result.
                ItemResultsHelper.ProcessResults(MigrationConfig,
                     databaseAccess,
                     result,
                     new[]
                     {
                        new BatchResult(task.Id, 200,
                            "Migrated",
                            $"{task.Title}",
                            null)
                     },
                     MessageType.MessageTask,
                     new IImportMessage[] { itemrequired },
                     _materID,
                     true, false);
            }
        }
        catch (Exception e)
        {
            // Any exception from the steps above becomes a 500 result carrying the exception
            // message, and the loop in ImportTasks continues with the next task.
            ItemResultsHelper.ProcessResults(MigrationConfig,
                                databaseAccess,
                                result,
                                new[]
                                {
                                    new BatchResult(task.Id, 500,
                                        e.Message,
                                        $"{task.Title}",
                                        null)
                                },
                                MessageType.MessageTask,
                                _materID);
        }
    }
}
