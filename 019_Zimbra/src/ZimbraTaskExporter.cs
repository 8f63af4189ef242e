using System;
using System.Linq;
using Independentsoft.Exchange;
using mireza.Migration.Core;
using mireza.Migration.Zimbra;
using NLog;

internal sealed class ZimbraTaskExporter : ExporterItemBase, IMessageMigrator
{
    private static readonly Logger logger = LogManager.GetLogger("ZimbraMAPIMessage");

    public ZimbraTaskExporter(Configuration configuration, ZimbraItem zimbraItem, UserConfiguration user, ZimbraFolder zimbraFolder, ZimbraRestClient zimbraRestClient) : base(configuration, zimbraItem, user,
        zimbraFolder, zimbraRestClient)
    {
    }

    public void Initialize(ZimbraService service, string messageGuid)
    {
        MessageType = MessageType.Calendar;

        Task = new InternalTask(_configuration, _userId)
        {
            Id = messageGuid,
            UserId = _userId,
            CalendarName = Folder.Name
        };

        _messageId = messageGuid;
    }
    
    public bool CanMigrate(UserStatistics statistics)
    {
        logger.Debug("Message: Write message: " + _messageId);

        string mimeMessage = FetchItemText(null);
        // At trace level the whole fetched iCalendar text is written to the log.
        logger.Trace("Message after update:" + Environment.NewLine + mimeMessage);

        try
        {
            var iCalParser = new ICalParser(_configuration, _user, Task, _messageId);
            // If parsing fails, this returns false without throwing, so the item is not migrated.
            if (!iCalParser.ParseICalTodo(mimeMessage)) return false;
            
            // Completed is set only when the parsed status is Completed. It is never cleared here.
            if (Task.Status.Equals(TaskStatus.Completed)) Task.Completed = true;

            if (Item.Tags != null && Item.Tags.Count > 0)
            {
                // Each tag becomes a category with the same name. This replaces any category list
                // already on the task.
                Task.Categories = Item.Tags.Select(tag => new ColoredCategory {Name = tag}).ToList();
            }

            return true;
        }
        catch (Exception e)
        {
            logger.Warn("Error saving message with GUID: " + _messageId + " message: " + e.Message);
            // The error is logged and then rethrown to the caller.
            throw;
        }
    }


    bool IMessageMigrator.ShouldSkip(string hashValue)
    {
        return ItemHasBeenProcessed(hashValue);
    }

    bool IMessageMigrator.Save(UserStatistics statistics, bool itemExisted)
    {
        return Save(statistics, itemExisted);
    }

    string IMessageMigrator.GetDisplayName()
    {
        return GetItemDetails();
    }

    long IMessageMigrator.OriginalSize => OriginalSize;

    string IMessageMigrator.MessageId => MessageId;
}
