using System.Linq;

using NLog;

using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Zimbra;

using InternalTask = mireza.Migration.Core.InternalTask;
using TaskStatus = Independentsoft.Exchange.TaskStatus;

sealed class TaskItemExporter : ZimbraItemExporterBase, IItemExportTask
{
    #region Member Variables

    private static new readonly Logger Logger = LogManager.GetLogger("mireza.Migration.Zimbra.ZimbraTask");
    #endregion

    #region Constructor

    public TaskItemExporter(Configuration configuration, ZimbraItem item, UserConfiguration userConfig, ZimbraFolder folder, ZimbraRestClient client)
        : base(configuration, item, userConfig, folder, client)
    {
    }
    #endregion

    #region IItemExportTask Members

    public void Initialize(ZimbraService zService, string id)
    {
        MessageType = MessageType.Task;
        // A new task object is created for each item, named after the current folder's calendar.
        Task = new InternalTask(_configuration, _userId);

        Task.Id = id;
        Task.UserId = _userId;
        Task.CalendarName = CurrentFolder.Name;

        _messageId = id;
    }

    public bool Prepare(UserStatistics statistics)
    {
        Logger.Debug("SaveTask(): Saving Task {0}", _messageId);

        // The fetched iCalendar text is what the parser reads below.
        string iCalPath = GetItemText(null);
        Logger.Trace("SaveTask() iCalendar Item:{0}{1}", System.Environment.NewLine, iCalPath);

        // Parse the iCal into a task object

        try
        {
            var iCalParser = new ICalParser(_configuration, _user, Task, _messageId);
            if (!iCalParser.ParseICalTodo(iCalPath))
            {
                // A parse that returns false makes SaveItem treat the item as not saved, without
                // throwing.
                return false;
            }

            // Hey Zimbra!  Can you get these two to match up?  This is the reason why we can't have nice things.
            if (Task.Status.Equals(TaskStatus.Completed))
            {
                // The parsed status and the completed flag are kept in step: a Completed status
                // also sets the flag.
                Task.Completed = true;
            }

            // Set up tags(categories) for task item
            if (CurrentItem.Tags != null && CurrentItem.Tags.Count > 0)
            {
                Task.Categories = CurrentItem.Tags.Select(t => new ColoredCategory() { Name = t }).ToList();
            }

            return true;
        }
        catch (System.Exception ex)
        {
            Logger.Warn("Item id '{0}' Save Error {1}", _messageId, ex.Message);
            // Rethrown after logging so SaveItem records the failure and counts it.
            throw;
        }
    }

    bool IItemExportTask.Accepts(string userId)
    {
        // A true result means the item was already processed, and SaveItem then skips Prepare and
        // Execute.
        return base.ItemHasBeenProcessed(userId);
    }

    bool IItemExportTask.Execute(IUserStatistics statistics, bool saveDetails, IDbAccess dbAccess)
    {
        return base.Save(statistics, saveDetails, dbAccess);
    }

    string IItemExportTask.GetDescription()
    {
        return base.GetItemDetails();
    }

    long IItemExportTask.OriginalSize
    {
        get { return base.OriginalSize; }
    }

    string IItemExportTask.MessageId
    {
        get { return base.MessageId; }
    }
    #endregion
}
