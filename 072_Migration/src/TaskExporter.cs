/*
 * Converts tasks read from a PST file into InternalTask records for the user named by the import
 * name. ExportItem skips tasks found in migration history or already seen by this exporter, and
 * checks the target for an existing record. It then filters new tasks by due date, converts them
 * with ConvertTask and saves them, counting successes and failures on the passed statistics.
 * CreateAddressBook does nothing for tasks, so no container is created per folder.
 */
using mireza.Common;
using mireza.Common.DI;
using mireza.Migration.Core;
using mireza.Migration.Pst;
using global::Pri.LongPath;
using Independentsoft.Pst;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Task = Independentsoft.Pst.Task;

internal sealed class TaskExporter : PstItemExporterBase<Task>
{
    /// <summary>
    /// The import name becomes _userId, which scopes every key and record built below.
    /// </summary>
    public TaskExporter(mireza.Migration.Core.Configuration configuration, UserConfiguration user, UserStatistics statistics) : base(configuration)
    {
        _user = user;
        userStatistics = statistics;
        _userId = user.ImportName;
    }

    private static readonly Logger logger = LogManager.GetLogger(StringDecoder.Resolve(-315394878));

    private readonly HybridSet<string> replicatedItems = new HybridSet<string>(false);

    /// <summary>
    /// Joins an item identifier and the user id through a resolved format string. The base64 entry
    /// id gives the history and result key, and item.Id gives the target record id.
    /// </summary>
    public static string BuildItemKey(string entryId, string userId)
    {
        return string.Format(StringDecoder.Resolve(-315394856), entryId, userId);
    }

    public override void CreateAddressBook(Folder folder, string folderName)
    {
        // NOOP
    }

    public override void ExportItem(Task item, UserStatistics statistics, Folder folder, String folderName)
    {
        string itemKey = BuildItemKey(Convert.ToBase64String(item.EntryId), _userId);
        logger.Debug(StringDecoder.Resolve(-315394773), itemKey);

        if (DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(_configuration, _userId, itemKey))
        {
            logger.Debug(StringDecoder.Resolve(-315401390), itemKey);
            ItemResult.SaveAlreadyMigratedResult(_configuration, statistics, itemKey, _userId, MessageType.Task, true, true, StringDecoder.Resolve(-315401328));
            return;
        }

        var taskResult = new ItemResultExport(_configuration, _userId)
        {
            Id = itemKey,
            UserId = _userId,
            DetailedType = MessageType.Task.ToString()
        };

        // A key already seen during this exporter's lifetime returns without saving a result.
        if (!replicatedItems.Add(itemKey))
            return;

        bool doExport = true;
        try
        {
            // Uses the item.Id key that ConvertTask assigns as the record id.
            if (!this.TaskExists(BuildItemKey(item.Id.ToString(), _userId), _userId))
            {
                // Do not export this item when it is out of configured export range
                DateTime useDate = item.DueDate.Equals(DateTime.MinValue) ? DateTimeUtility.EpochTime : item.DueDate;
                // A task with no due date (DateTime.MinValue) is filtered by the epoch date
                // instead. A filtered task returns with no result and no statistics change.
                if (!TaskFilter.CheckTaskDateIsInRange(_configuration, useDate, itemKey))
                    return;

                logger.Debug(StringDecoder.Resolve(-315394801), itemKey);

                // folderName is passed on unchanged as the task's CalendarName, including an empty
                // string.
                var task = this.ConvertTask(item, folderName);

                logger.Debug(StringDecoder.Resolve(-315394719), itemKey);

                taskResult.Details = string.Format(StringDecoder.Resolve(-315401233), task.Title);
                doExport = task.Save();
                // Save's return value both gates the created counter and selects the success or
                // failure branch below.
                if (doExport)
                    contactsCreated++;
            }
            else
            {
                // Code 201 marks a task already present in the target. With doExport still true,
                // it is saved and counted as a success.
                taskResult.Code = 201;
                taskResult.Reason = StringDecoder.Resolve(-315394693);
            }

            if (doExport)
            {
                taskResult.Save(true, true);
                statistics.TaskExportSuccess++;
            }
            else
            {
                // A false Save is reported as a 500 failure with a fixed reason, the same code
                // used for exceptions.
                statistics.TaskExportFailure++;
                taskResult.Code = 500;
                taskResult.Reason = "Task could not be saved";
                taskResult.Save(true, true);
            }
        }
        catch (Exception e)
        {
            // Exceptions from filtering, conversion or saving give a 500 result carrying the
            // exception message, and the exception itself is logged.
            statistics.TaskExportFailure++;
            taskResult.Code = 500;
            taskResult.Reason = e.Message;
            taskResult.Save(true, true);
            logger.Warn(e, StringDecoder.Resolve(-315394723), itemKey);
        }
    }

    private bool TaskExists(string id, string userId)
    {
        InternalTask task = new InternalTask(_configuration, userId);
        task.Id = id;
        return task.Exists();
    }

    /// <summary>
    /// Gets the task.
    /// </summary>
    /// <param name="task">The task.</param>
    /// <param name="calendar">The calendar.</param>
    /// <returns>The internal task</returns>
    protected InternalTask ConvertTask(Task task, string calendar)
    {
        // Copies the PST task field by field onto a new record whose id matches the key that
        // TaskExists checks.
        InternalTask inTask = new InternalTask(_configuration, _userId);
        inTask.Id = BuildItemKey(task.Id.ToString(), _userId);
        inTask.Title = task.Subject;

        inTask.CalendarName = calendar;
        // The casts truncate ActualWork and TotalWork to int.
        inTask.ActualWork = (int)task.ActualWork;

        if (!string.IsNullOrEmpty(task.BillingInformation))
        {
            inTask.BillingInformation = task.BillingInformation;
        }

        // Companies is always a list, left empty when the task has none.
        inTask.Companies = new List<string>();
        if (task.Companies != null)
        {
            inTask.Companies.AddRange(task.Companies);
        }

        // Importance, Priority, Sensitivity and Status are converted by numeric cast, so they
        // depend on the two enums sharing the same underlying values.
        inTask.Importance = (mireza.Migration.Core.Importance)task.Importance;

        inTask.IsTeamTask = task.IsTeamTask;

        if (!string.IsNullOrEmpty(task.Mileage))
        {
            inTask.Mileage = task.Mileage;
        }

        inTask.Priority = (mireza.Migration.Core.Priority)task.Priority;
        inTask.Reminder = task.IsReminderSet;
        inTask.ReminderDate = task.ReminderTime;
        inTask.Sensitivity = (mireza.Migration.Core.Sensitivity)task.Sensitivity;
        inTask.Status = (mireza.Migration.Core.TaskStatus)task.Status;
        inTask.TotalWork = (int)task.TotalWork;

        if (task.Categories != null)
        {
            inTask.Categories = task.Categories.Select(c => new ColoredCategory { Name = c }).ToList();
        }

        inTask.Completed = task.IsComplete;
        inTask.Private = task.IsPrivate;
        inTask.PercentageComplete = task.PercentComplete;
        inTask.Priority = (mireza.Migration.Core.Priority)task.Priority;

        // Dates equal to DateTime.MinValue count as unset and are not copied; a set due date
        // becomes EndDate.
        DateTime checkTime = task.ReminderTime;
        if (!checkTime.Equals(DateTime.MinValue))
        {
            inTask.ReminderDate = task.ReminderTime;
        }

        checkTime = task.StartDate;
        if (!checkTime.Equals(DateTime.MinValue))
        {
            inTask.StartDate = task.StartDate;
        }

        checkTime = task.DateCompleted;
        if (!checkTime.Equals(DateTime.MinValue))
        {
            inTask.CompletedDate = task.DateCompleted;
        }

        checkTime = task.DueDate;
        if (!checkTime.Equals(DateTime.MinValue))
        {
            inTask.EndDate = task.DueDate;
        }

        // Body fields are copied only when non-empty; otherwise the record keeps its defaults.
        if (!string.IsNullOrEmpty(task.BodyHtmlText))
        {
            inTask.HtmlContent = task.BodyHtmlText;
        }

        if (!string.IsNullOrEmpty(task.Body))
        {
            inTask.TextContent = task.Body;
        }

        // Set recurrence settings.
        if (task.RecurrencePattern != null)
        {
            // The blob is parsed only when a pattern exists and the blob is non-empty.
            // SlidingRecurrence is set, true for a non-zero sliding flag, only when
            // BuildICalRecurrence returns a rule. Unlike appointments, no modified instances are
            // appended.
            byte[] recuranceData = ExtendedPropertyHelper.GetReccurenceBlob(task);
            if (recuranceData != null && recuranceData.Length > 0)
            {
                var ewh = new ExchangeWebDavICalHelper();
                RecurrencePatternStruct recurrencePattern = new RecurrenceParser().ParseRecurrence(recuranceData);
                string icalRecurrence = ewh.BuildICalRecurrence(inTask, recurrencePattern, false, true);
                if (icalRecurrence != null)
                {
                    StringBuilder recurranceRule = new StringBuilder();
                    recurranceRule.Append(icalRecurrence);
                    inTask.SlidingRecurrence = recurrencePattern.SlidingFlag != 0;

                    inTask.RecurranceRule = recurranceRule.ToString();
                    logger.Debug(StringDecoder.Resolve(-315394664), inTask.RecurranceRule);
                }
            }
        }

        // Add attachments
        foreach (Independentsoft.Pst.Attachment attachment in task.Attachments)
        {
            // Skips embedded messages and attachments without data. Others are added as non-inline
            // under LongFileName, and a failed add is logged with its exception while conversion
            // continues.
            if (!attachment.Method.Equals(AttachmentMethod.EmailAttachedInMessage) && attachment.Data != null && attachment.Data.Length > 0)
            {
                try
                {
                    logger.Debug(StringDecoder.Resolve(-315407223), attachment.FileName);
                    inTask.Attachments.Add(new ItemAttachment
                    {
                        Content = attachment.Data,
                        FileName = attachment.LongFileName,
                        IsInline = false
                    });
                }
                catch (Exception exchangeAttachmentException)
                {
                    logger.Warn(exchangeAttachmentException, StringDecoder.Resolve(-315407161), attachment.FileName, exchangeAttachmentException.Message);
                }
            }
        }

        return inTask;
    }
}
