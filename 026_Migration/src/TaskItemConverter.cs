using Independentsoft.Exchange;
using mireza.Migration.Core;
using mireza.Migration.ExchangeWS;
using System;
using System.Collections.Generic;
using System.Linq;
using mireza.Common;
using NLog;
using Recurrence = Independentsoft.Exchange.Recurrence;
using Task = Independentsoft.Exchange.Task;
using ExchangeService = mireza.Migration.ExchangeWS.ExchangeService;

// Ported from 006's TaskItemConverter.cs (the older copy of this converter; 026's callers use the
// name TaskItemConverter, whose file was missing). Changes: the class name; FromInternalTask/GetTask
// as 026 calls them; BodyType.Html; the task-recurrence property (PidLidTaskRecurrence) declared here
// instead of in 006's FolderMapper; CategoryManager.GetCategories(); the secondary-domain replacement
// member of the kept DomainReplacementType; the source-id property name of the kept NoteItem.
internal sealed class TaskItemConverter : AttachmentImportMessage
{
    /// <summary>PidLidTaskRecurrence: the binary recurrence blob of a task.</summary>
    private static readonly PropertyId TaskRecurrencePropertyId = new PropertyId(33046, StandardPropertySet.Task, MapiPropertyType.Binary);

    /// <summary>Extended property holding the source id of an imported item (same name NoteItem writes).</summary>
    private const string DORTATOR_ID_ATTRIBUTE = "MAP_XWB_OTHERS_MESSAGE_ID";

    private Task Task;

    public TaskItemConverter(string id, int version) : base(id, version)
    {
    }

    private static Logger Log = LogManager.GetLogger("Tasks");

    public Task GetExchangeTask()
    {
        return Task;
    }

    public Task GetTask()
    {
        return Task;
    }

    /// <summary>Builds the Exchange task for an internal task.</summary>
    public static TaskItemConverter FromInternalTask(Configuration configuration, InternalTask internalTask)
    {
        return ToExchangeTask(configuration, internalTask);
    }

    public void SetExchangeTask(Task newTask)
    {
        Task = newTask;
    }

    /// <summary>
    /// The identifier joins the item id and the calendar with a hyphen, so id "abc" in calendar
    /// "Tasks" gives "abc-Tasks".
    /// </summary>
    public static string BuildItemIdentifier(ItemId value, string calendar)
    {
        return $"{value.Id}-{calendar}";
    }

    public static InternalTask ToInternalTask(Configuration configuration, Task exchangeTask, ExchangeService service, CategoryManager categoryManager, string calendar, string calendarName)
    {
        var task = new InternalTask(configuration, calendar);
        // An item without an ItemId keeps the Id that InternalTask gives it by default.
        if (exchangeTask.ItemId != null)
        {
            task.Id = BuildItemIdentifier(exchangeTask.ItemId, calendar);
        }
        task.Title = exchangeTask.Subject;
        task.CalendarName = calendarName;
        task.ActualWork = exchangeTask.ActualWork;
        if (!string.IsNullOrEmpty(exchangeTask.BillingInformation))
        {
            task.BillingInformation = exchangeTask.BillingInformation;
        }
        if (!string.IsNullOrEmpty(exchangeTask.Comment))
        {
            task.Comment = exchangeTask.Comment;
        }
        task.Companies = new List<string>(exchangeTask.Companies);
        task.Contacts = new List<string>(exchangeTask.Contacts);
        task.Importance = (mireza.Migration.Core.Importance)exchangeTask.Importance;
        task.IsTeamTask = exchangeTask.IsTeamTask;
        if (!string.IsNullOrEmpty(exchangeTask.Mileage))
        {
            task.Mileage = exchangeTask.Mileage;
        }
        task.Priority = (mireza.Migration.Core.Priority)exchangeTask.Priority;
        task.Reminder = exchangeTask.ReminderIsSet;
        task.ReminderDate = exchangeTask.ReminderTime;
        task.Sensitivity = (mireza.Migration.Core.Sensitivity)exchangeTask.Sensitivity;
        task.Status = (mireza.Migration.Core.TaskStatus)exchangeTask.Status;
        task.TotalWork = exchangeTask.TotalWork;
        if (categoryManager != null && exchangeTask.Categories != null)
        {
            // Categories missing from the cache get ColorIndex -1, which marks them as having no
            // colour.
            task.Categories = exchangeTask.Categories.Select(category => categoryManager.GetCategories().ContainsKey(category) ? new mireza.Migration.Core.ColoredCategory()
            {
                Name = category,
                ColorIndex = (int)categoryManager.GetCategories()[category].Color
            } : new mireza.Migration.Core.ColoredCategory()
            {
                Name = category,
                ColorIndex = -1
            }).ToList();
        }
        task.Completed = exchangeTask.IsComplete;
        task.Private = exchangeTask.IsPrivate;
        task.PercentageComplete = exchangeTask.PercentComplete;
        task.Priority = (mireza.Migration.Core.Priority)exchangeTask.Priority;

        //Own handling
        if (!exchangeTask.ReminderTime.Equals(DateTime.MinValue))
        {
            task.ReminderDate = exchangeTask.ReminderTime;
        }
        if (!exchangeTask.StartDate.Equals(DateTime.MinValue))
        {
            task.StartDate = exchangeTask.StartDate;
        }
        if (!exchangeTask.CompleteDate.Equals(DateTime.MinValue))
        {
            task.CompletedDate = exchangeTask.CompleteDate;
        }
        if (!exchangeTask.DueDate.Equals(DateTime.MinValue))
        {
            task.EndDate = exchangeTask.DueDate;

        }

        // BodyHtmlText is preferred. Otherwise Body is used only when its type is HTML. Plain text
        // is filled the same way, so both contents can be set.
        if (!string.IsNullOrEmpty(exchangeTask.BodyHtmlText))
        {
            task.HtmlContent = exchangeTask.BodyHtmlText;
        }
        else if (exchangeTask.Body != null && exchangeTask.Body.Text != null && exchangeTask.Body.Type == BodyType.Html)
        {
            task.HtmlContent = exchangeTask.Body.Text;
        }

        if (!string.IsNullOrEmpty(exchangeTask.BodyPlainText))
        {
            task.TextContent = exchangeTask.BodyPlainText;
        }
        else if (exchangeTask.Body != null && exchangeTask.Body.Text != null && exchangeTask.Body.Type == BodyType.Text)
        {
            task.TextContent = exchangeTask.Body.Text;
        }

        // The stored property holds the binary recurrence blob as base64. Convert.FromBase64String
        // throws FormatException if the value is not valid base64.
        var recurrence = exchangeTask.ExtendedProperties[TaskRecurrencePropertyId];
        if (recurrence != null && !string.IsNullOrEmpty(recurrence.Value))
        {
            var helper = new ExchangeWebDavICalHelper();
            byte[] buffer = Convert.FromBase64String(recurrence.Value);
            var parser = new RecurrenceParser();

            var result = parser.ParseRecurrence(buffer);
            // This runs after the dates are copied, so the helper receives the task with its start
            // and end already filled in.
            task.RecurranceRule = helper.BuildICalRecurrence(task, result, true, true);
            // A nonzero sliding flag marks a recurrence that regenerates from completion. It is
            // exported again through BuildRegenrationFromICal.
            task.SlidingRecurrence = result.SlidingFlag != 0;
        }

        //ATTACHMENTS

        AddAttachments(configuration, exchangeTask, service, categoryManager, calendar, task);
        return task;
    }

    public static TaskItemConverter ToExchangeTask(Configuration configuration, InternalTask internalTask)
    {
        // Exported items always start at version 0.
        TaskItemConverter task = new TaskItemConverter(internalTask.Id, 0)
        {
            Task = new Task()
        };

        task.Task.Subject = internalTask.Title;

        // Only one body is written, and HTML wins over plain text.
        if (!string.IsNullOrEmpty(internalTask.HtmlContent))
        {
            task.Task.Body = new Body(internalTask.HtmlContent, BodyType.Html);
        }
        else if (!string.IsNullOrEmpty(internalTask.TextContent))
        {
            task.Task.Body = new Body(internalTask.TextContent, BodyType.Text);
        }

        task.Task.ActualWork = internalTask.ActualWork;
        task.Task.BillingInformation = internalTask.BillingInformation;
        task.Task.Comment = internalTask.Comment;
        task.Task.Companies.AddAll(internalTask.Companies);
        // Only the category names are written, so their colours are not carried over.
        task.Task.Categories.AddAll(internalTask.Categories.Select(c => c.Name));
        task.Task.Contacts.AddAll(internalTask.Contacts);
        task.Task.Importance = (Independentsoft.Exchange.Importance)internalTask.Importance;
        task.Task.IsTeamTask = internalTask.IsTeamTask;
        task.Task.Mileage = internalTask.Mileage;
        task.Task.Priority = (int)internalTask.Priority;
        task.Task.ReminderIsSet = internalTask.Reminder;
        task.Task.Sensitivity = (Independentsoft.Exchange.Sensitivity)internalTask.Sensitivity;
        task.Task.DisplayName = internalTask.Title;


        //Own mappings
        task.Task.Priority = (int)internalTask.Priority;

        if (!string.IsNullOrEmpty(internalTask.FromAddress))
        {
            var mail = internalTask.FromAddress;
            // The owner address goes through the secondary domain replacement, which may rewrite
            // mail in place.
            DomainReplacer.ReplaceDomainAddreses(ref mail, DomainReplacementType.ToSecondaryDomainWhenUserMigratedOrAlwaysForFolders, configuration);
            task.Task.Owner = mail;
        }


        task.Task.Status = (Independentsoft.Exchange.TaskStatus)internalTask.Status;
        task.Task.TotalWork = internalTask.TotalWork;


        // The epoch time marks an unset date, which is skipped. Set dates are cut to midnight, so
        // a due time of 14:30 on a day becomes 00:00 of that day.
        if (!internalTask.EndDate.Equals(DateTimeUtility.EpochTime))
        {
            task.Task.DueDate = internalTask.EndDate.Date;
            task.Task.CommonEndDate = internalTask.EndDate.Date;
        }

        if (!internalTask.StartDate.Equals(DateTimeUtility.EpochTime))
        {
            task.Task.CommonStartDate = internalTask.StartDate.Date;
            task.Task.StartDate = internalTask.StartDate.Date;
        }

        if (!internalTask.CompletedDate.Equals(DateTimeUtility.EpochTime))
        {
            // A completion is written only when its date lies before the current UTC time. A
            // future completed date leaves IsComplete and CompleteDate unset, even when Completed
            // is true.
            if (internalTask.CompletedDate.ToUniversalTime() < DateTime.UtcNow)
            {
                task.Task.IsComplete = internalTask.Completed;
                task.Task.CompleteDate = internalTask.CompletedDate.Date;
            }
        }

        if (!internalTask.ReminderDate.Equals(DateTimeUtility.EpochTime))
        {
            // Unlike the other dates, the reminder keeps its time of day.
            task.Task.ReminderDueBy = internalTask.ReminderDate;
            task.Task.ReminderTime = internalTask.ReminderDate;
        }

        if (!string.IsNullOrEmpty(internalTask.RecurranceRule))
        {
            Log.Debug($"dortator Tasks::BuildTask: RecurranceRule {internalTask.RecurranceRule}");

            // The recurrence is anchored on the start date, or on the end date when no start is
            // set. If both are unset, the epoch time is used.
            DateTime refDateTime = internalTask.StartDate;
            if (refDateTime.Equals(DateTimeUtility.EpochTime))
                refDateTime = internalTask.EndDate;


            if (internalTask.SlidingRecurrence)
            {
                // Only the first generated entry is used, and the task becomes recurring only when
                // at least one entry comes back.
                var regens = ExchangeICalHelper.BuildRegenrationFromICal(refDateTime, internalTask.RecurranceRule);
                if (regens != null && regens.Count > 0)
                {
                    task.Task.IsRecurring = true;
                    task.Task.Recurrence = new TaskRecurrence()
                    {
                        Pattern = regens[0].Pattern,
                        Range = regens[0].Range
                    };
                }
            }
            else
            {
                var recurrence = ExchangeICalHelper.BuildRecurranceFromICal(refDateTime, internalTask.RecurranceRule);
                if (recurrence != null && recurrence.Count > 0)
                {
                    task.Task.IsRecurring = true;
                    task.Task.Recurrence = new TaskRecurrence()
                    {
                        Pattern = recurrence[0].Pattern,
                        Range = recurrence[0].Range
                    };
                }
            }
        }

        task.Task.IsPrivate = internalTask.Private;
        task.Task.PercentComplete = internalTask.PercentageComplete;

        //COSTOMER ID HANDLING
        task.Task.ExtendedProperties.Add(new ExtendedProperty(new PropertyName(DORTATOR_ID_ATTRIBUTE), internalTask.Id.GetTagOrMd5()));

        return task;
    }

}
