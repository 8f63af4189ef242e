/*
 * Converts each task read from a PST file into an InternalTask, saves it, and records a per-item
 * result and the user's success or failure counts. ExportTask runs for each task in turn. It
 * checks migration history, then a set of keys already handled by this instance, then whether the
 * target task already exists, then the due-date range filter. Only after those checks does it call
 * BuildInternalTask and Save. BuildInternalTask copies fields, treats DateTime.MinValue dates and
 * empty strings as unset, turns a recurrence blob into an iCal rule and copies file attachments.
 * The key set is the only state kept between calls.
 */
using Independentsoft.Pst;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Exchange;
using mireza.Migration.Pst;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Task = Independentsoft.Pst.Task;

internal sealed class TaskExporter : ExporterBase<Task>
{
    private static readonly Logger logger = LogManager.GetLogger("TaskImport");

    /// <summary>
    /// Keys of tasks this instance has already handled, so a task met twice (for example through
    /// duplicate folder imports) is processed once; Add returns false on a repeat.
    /// </summary>
    private readonly HybridSet<string> importedTaskCache = new HybridSet<string>(false);

    /// <summary>
    /// For example, exchangeId "abc" and mailbox "u1" give "PST|TSK|abc|u1". ExportTask calls it
    /// with the base64 EntryId for history and results, while the existence check and the saved Id
    /// use task.Id, so the two keys differ.
    /// </summary>
    public static string BuildItemKey(string exchangeId, string mailbox)
    {
        return string.Format("PST|TSK|{0}|{1}", exchangeId, mailbox);
    }

    /// <summary>
    /// The user's ImportName becomes the mailbox part of every key and the owner of every saved
    /// task.
    /// </summary>
    public TaskExporter(Configuration configuration, UserConfiguration user, UserStatistics userStats)
        : base(configuration)
    {
        this._user = user;
        this.statistics = userStats;
        this._userId = user.ImportName;
    }

    public override void FolderStarted(Independentsoft.Pst.Folder folder, string path)
    {
        // nothing to do here
    }

    public override void ExportTask(Task task, UserStatistics userStats, Folder folder, string userName)
    {
        string id = BuildItemKey(Convert.ToBase64String(task.EntryId), _userId);
        logger.Debug("Handling task" + id);
        // History is checked before the key set, so a task migrated in an earlier run is recorded
        // as already migrated without touching the store.
        if (MigrationHistoryManager.HadHistoryResult(_configuration, _userId, id))
        {
            logger.Debug("Task or Task" + id + "already imported");
            ItemResult.SaveAlreadyMigratedResult(_configuration, userStats, id, _userId, MessageType.CalendarItem, true, true, "Task already imported");
            return;
        }
        ItemResultExport itemResult = new ItemResultExport(_configuration, _userId)
        {
            Id = id,
            UserId = _userId,
            DetailedType = MessageType.CalendarItem.ToString()
        };

        // A repeated key returns here without writing a result or changing statistics.
        if (!importedTaskCache.Add(id))
        {
            //already processed, could have duplicate folder import's
            return;
        }
        bool saved = true;
        try
        {
            // Existence is looked up with the task.Id key, the same Id that BuildInternalTask
            // gives the saved task.
            if (!TaskAlreadyExists(BuildItemKey(task.Id.ToString(), _userId), _userId))
            {
                DateTime itemDateToCheckInRange;
                // A DueDate equal to DateTime.MinValue means the task has no due date, so the
                // epoch is checked against the range instead.
                if (task.DueDate.Equals(DateTime.MinValue))
                    itemDateToCheckInRange = DateTimeUtility.EpochTime;
                else
                    itemDateToCheckInRange = task.DueDate;

                if (!mireza.Migration.Core.TaskFilter.CheckTaskDateIsInRange(_configuration, itemDateToCheckInRange, id))
                {
                    // Tasks outside the configured range leave without a result or a statistics
                    // change.
                    return;
                }
                logger.Debug("Converting Task " + id);
                InternalTask internalTask = BuildInternalTask(task, userName);
                logger.Debug("Saving Task " + id);
                itemResult.Details = string.Format("Task successfully converted to ICal, related subject, '{0}'", internalTask.Title); ;
                // When Save returns false, createdCount is not incremented and the item is
                // recorded as a failure.
                saved = internalTask.Save();
                if (saved)
                    createdCount++;
            }
            else
            {
                // For an existing task saved stays true, so the result below is saved as a success
                // carrying code 201 and createdCount is not incremented.
                itemResult.Code = 201;
                itemResult.Reason = "Item already exists";
            }
            if (saved)
            {
                itemResult.Save(true);
                userStats.TaskExportSuccess++;
            }
            else
            {
                userStats.TaskExportFailure++;
                itemResult.Code = 500;
                itemResult.Reason = "Task could not be saved";
                itemResult.Save(true);
                logger.Warn("Failed saving internal task " + id + ", continuing...");
            }
        }
        catch (Exception exc)
        {
            // Any exception from conversion or saving is counted as a failure with its message as
            // reason, and the caller can go on to the next task.
            userStats.TaskExportFailure++;
            itemResult.Code = 500;
            itemResult.Reason = exc.Message;
            itemResult.Save(true);
            logger.Warn(exc, "Failed saving internal task " + id + ", continuing...");
        }
    }

    /// <summary>
    /// The throwaway InternalTask carries only the Id and user; it is used just to ask the store
    /// whether that Id is present.
    /// </summary>
    private bool TaskAlreadyExists(string id, string userName)
    {
        InternalTask importedTask = new InternalTask(_configuration, userName)
        {
            Id = id
        };
        return importedTask.Exists();
    }

    /// <summary>
    /// The folderName argument becomes CalendarName; ExportTask passes its userName here.
    /// </summary>
    protected InternalTask BuildInternalTask(Independentsoft.Pst.Task task, string folderName)
    {
        InternalTask newTask = new InternalTask(_configuration, _userId)
        {
            Id = BuildItemKey(task.Id.ToString(), _userId),
            Title = task.Subject,
            CalendarName = folderName,
            ActualWork = (int)task.ActualWork
        };
        // Optional text fields are only assigned when the PST value is non-empty, leaving the
        // InternalTask defaults otherwise.
        if (!string.IsNullOrEmpty(task.BillingInformation))
        {
            newTask.BillingInformation = task.BillingInformation;
        }
        newTask.Companies = new List<string>();
        if (task.Companies != null)
        {
            newTask.Companies.AddRange(task.Companies);
        }
        newTask.Importance = task.Importance;
        newTask.IsTeamTask = task.IsTeamTask;
        if (!string.IsNullOrEmpty(task.Mileage))
        {
            newTask.Mileage = task.Mileage;
        }
        newTask.Priority = task.Priority;
        newTask.Reminder = task.IsReminderSet;
        newTask.ReminderDate = task.ReminderTime;
        newTask.Sensitivity = task.Sensitivity;
        newTask.Status = task.Status;
        newTask.TotalWork = (int)task.TotalWork;

        if (task.Categories != null)
            newTask.Categories = task.Categories.Select(c => new ColoredCategory() { Name = c }).ToList();

        newTask.Completed = task.IsComplete;
        newTask.Private = task.IsPrivate;
        newTask.PercentageComplete = task.PercentComplete;
        newTask.Priority = task.Priority;
        // Dates equal to DateTime.MinValue are treated as unset and left off the new task.
        if (!task.ReminderTime.Equals(DateTime.MinValue))
        {
            newTask.ReminderDate = task.ReminderTime;
        }
        if (!task.StartDate.Equals(DateTime.MinValue))
        {
            newTask.StartDate = task.StartDate;
        }
        if (!task.DateCompleted.Equals(DateTime.MinValue))
        {
            newTask.CompletedDate = task.DateCompleted;
        }
        if (!task.DueDate.Equals(DateTime.MinValue))
        {
            newTask.EndDate = task.DueDate;
        }
        if (!String.IsNullOrEmpty(task.BodyHtmlText))
        {
            newTask.HtmlContent = (task.BodyHtmlText);
        }
        if (!string.IsNullOrEmpty(task.Body))
        {
            newTask.TextContent = task.Body;
        }

        // The raw recurrence blob is parsed into a pattern and rendered as an iCal rule. If the
        // blob is missing or empty, or no rule is built, the task is saved without a recurrence
        // rule.
        if (task.RecurrencePattern != null)
        {
            byte[] blob = ExtendedPropertyHelper.GetReccurenceBlob(task);
            if (blob != null && blob.Length > 0)
            {
                ExchangeWebDavICalHelper iCalHelper = new ExchangeWebDavICalHelper();
                var parser = new RecurrenceParser();
                RecurrencePatternStruct recurrencePattern = parser.ParseRecurrence(blob);

                string iCalRecurrence = iCalHelper.BuildICalRecurrence(newTask, recurrencePattern, false, true);
                if (iCalRecurrence != null)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append(iCalRecurrence);
                    // A nonzero SlidingFlag marks a sliding recurrence.
                    newTask.SlidingRecurrence = (recurrencePattern.SlidingFlag != 0);
                    newTask.RecurranceRule = sb.ToString();
                    logger.Debug("Appointment recurrence Rule: " + newTask.RecurranceRule);
                }
            }
        }
        foreach (Independentsoft.Pst.Attachment attachment in task.Attachments)
        {
            // Embedded-message attachments and attachments with no data are skipped; the others
            // are added as non-inline files named by LongFileName.
            if (!attachment.Method.Equals(AttachmentMethod.EmbeddedMessage))
            {
                if (attachment.Data != null && attachment.Data.Length > 0)
                {
                    try
                    {
                        logger.Debug("Adding attachment " + attachment.FileName);
                        newTask.Attachments.Add(new ItemAttachment()
                        {
                            Content = attachment.Data,
                            FileName = attachment.LongFileName,
                            IsInline = false,
                        });

                    }
                    catch (Exception ex)
                    {
                        // A failure on one attachment is logged and the remaining attachments are
                        // still added.
                        logger.Warn(ex, "Failed to add attachment " + attachment.FileName + ", continuing... " + ex.Message);
                    }
                }
            }
        }
        return newTask;
    }
}
