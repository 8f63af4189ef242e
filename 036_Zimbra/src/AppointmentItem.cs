/*
 * Turns one Zimbra calendar item into an internal appointment for migration. Initialize must run
 * first, because it stores the service used to look up folder shares and creates the
 * AppointmentMessage that Prepare fills. With index 0, Prepare loads the calendar text and splits
 * it into one ZimbraItem per event. The text comes from the shared item's MIME attachment when the
 * folder is shared, and from the item text otherwise. The first event becomes the master, and
 * recurrence exceptions from the other events are folded into its rule. With any other index,
 * Prepare applies CurrentItem alone and makes its CommonId distinct.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Zimbra;

internal sealed class AppointmentItem : ZimbraItemExporterBase, IItemExportTask
{
    /// <summary>
    /// Set by Initialize and used by LoadCalendarItems to query folder shares, so Initialize has to
    /// run before Prepare on the index 0 path.
    /// </summary>
    private ZimbraService zimbraService;
    /// <summary>
    /// Filled only when the item comes from a shared folder and its MIME attachment parses.
    /// ApplyEvent copies these onto the appointment; if this stays null, nothing is added.
    /// </summary>
    private List<ItemAttachment> attachments;
    /// <summary>
    /// Per-event items produced by SplitEvents on the index 0 path; SetItems can also replace them
    /// from outside.
    /// </summary>
    private List<ZimbraItem> zimbraItems;
    private ZimbraUser zimbraUser;
    /// <summary>
    /// Zero selects the load-and-split path in Prepare. Any other value treats CurrentItem as one
    /// already-split event and appends the index to CommonId.
    /// </summary>
    private readonly int _index;
    /// <summary>
    /// True when a calendar item holds several events but the first has no recurrence rule to take
    /// the others' exceptions; Prepare then returns false.
    /// </summary>
    private bool _recurrenceConflict;
    public AppointmentItem(Configuration configuration, ZimbraItem item, ZimbraUser value, UserConfiguration userConfiguration, ZimbraFolder zimbraFolder, ZimbraRestClient restClient, int index)
        : base(configuration, item, userConfiguration, zimbraFolder, restClient)
    {
        zimbraUser = value;
        _index = index;
    }
    private static readonly NLog.Logger _logger = NLog.LogManager.GetLogger(ResourceStrings.GetString(-1585229877));

    internal List<ZimbraItem> GetItems()
    {
        return zimbraItems;
    }

    internal void SetItems(List<ZimbraItem> items)
    {
        zimbraItems = items;
    }

    public bool IsRecurrenceConflict()
    {
        return _recurrenceConflict;
    }

    public void Initialize(ZimbraService zimbraService, string messageId)
    {
        this.zimbraService = zimbraService;
        MessageType = MessageType.Appointment;
        AppointmentMessage = new InternalAppointment(_configuration, _userId);
        AppointmentMessage.Id = messageId;
        base.AppointmentMessage.MessageId = messageId;
        AppointmentMessage.UserId = _userId;
        _messageId = messageId;
    }

    public bool Prepare(UserStatistics statistics)
    {
        _logger.Debug(ResourceStrings.GetString(-1585229845), _messageId);
        // Folders of Calendar type map to the main calendar; any other folder's name is used as
        // the calendar name.
        AppointmentMessage.CalendarName = CurrentFolder.FolderType.Equals(BasicFolderType.Calendar) ? InternalCalendar.MAIN_CALENDAR : CurrentFolder.Name;
        bool prepared;
        try
        {
            if (_index == 0)
            {
                zimbraItems = LoadCalendarItems();
                var isFirstEvent = true;
                prepared = true;
                foreach (var current in zimbraItems)
                {
                    // Only the first event is parsed into AppointmentMessage. Later events get a
                    // throwaway appointment, since only their exception rules are kept.
                    var iCalParser = new ICalParser(_configuration, _user, (IRepeatingItem)(isFirstEvent ? AppointmentMessage : new InternalAppointment(_configuration, _userId)), _messageId);
                    if (!isFirstEvent)
                    {
                        var exceptionRules = iCalParser.ParseRecurrenceExceptions(current.Content);
                        if (!string.IsNullOrEmpty(exceptionRules))
                        {
                            var appointmentMessage = AppointmentMessage;
                            // Exception text is concatenated onto the master rule. With a master
                            // and two exception events, the rule becomes the master rule, then the
                            // first event's exceptions, then the second's.
                            appointmentMessage.RecurranceRule = appointmentMessage.RecurranceRule + exceptionRules;
                        }
                    }
                    else
                    {
                        if (!ApplyEvent(iCalParser, current.Content))
                        {
                            prepared = false;
                            break;
                        }
                        if (zimbraItems.Count > 1 && string.IsNullOrEmpty(AppointmentMessage.RecurranceRule))
                        {
                            _recurrenceConflict = true;
                            prepared = false;
                            break;
                        }
                    }
                    isFirstEvent = false;
                }
            }
            else
            {
                var applied = ApplyEvent(new ICalParser(_configuration, _user, (IRepeatingItem)AppointmentMessage, _messageId), CurrentItem.Content);
                var appointmentMessage2 = AppointmentMessage;
                // Appending the separator and the index keeps CommonId distinct for each split
                // event; for example, index 2 gives the common id followed by the separator and 2.
                appointmentMessage2.CommonId = appointmentMessage2.CommonId + ResourceStrings.GetString(-1585230306) + _index;
                prepared = applied;
            }
        }
        catch (System.Exception ex)
        {
            // Logged and then rethrown, so the caller still sees the failure.
            _logger.Warn(ResourceStrings.GetString(-1585230298), _messageId, ex.Message);
            throw;
        }
        return prepared;
    }

    /// <summary>
    /// Returns false when the iCal text does not parse or the date falls outside the configured
    /// range, and the appointment may then be partly filled. Attachments and ownership are set only
    /// after both checks pass.
    /// </summary>
    private bool ApplyEvent(ICalParser iCalParser, string content)
    {
        if (!iCalParser.ParseICalEvent(content))
        {
            return false;
        }
        if (!AppointmentFilter.CheckAppointmentDateIsInRange(_configuration, (InternalRepeatingItem)AppointmentMessage))
        {
            return false;
        }
        if (attachments != null)
        {
            foreach (var current in attachments)
            {
                AppointmentMessage.Attachments.Add(current);
            }
        }
        // The user is the owner when there is no organizer address, when the lowercased address is
        // among the user's mail addresses, or when it equals the export user name ignoring case.
        AppointmentMessage.IsOwner = (string.IsNullOrEmpty(AppointmentMessage.FromAddress) || zimbraUser.MailAddresses.Contains(AppointmentMessage.FromAddress.ToLowerInvariant()) || zimbraUser.ExportUserName.Equals(AppointmentMessage.FromAddress, StringComparison.OrdinalIgnoreCase));
        return true;
    }

    public List<ZimbraItem> LoadCalendarItems()
    {
        string calendarText = null;
        var isShared = false;
        try
        {
            // Any element of the given name in the share response marks the folder as shared; only
            // the first match is needed.
            using (var enumerator = XDocument.Parse(zimbraService.GetFolderShares(ZimbraSoap.GetSoapUrl(_configuration, _configuration.ZimbraServerAddress), CurrentItem.Id)).Descendants(ZimbraFolder.Namespace + ResourceStrings.GetString(-1585230209)).GetEnumerator())
            {
                if (enumerator.MoveNext())
                {
                    isShared = true;
                }
            }
        }
        catch (System.Exception ex)
        {
            // A failed share lookup is only logged, and the item is then treated as not shared.
            _logger.Warn(ResourceStrings.GetString(-1585230204) + _messageId + ResourceStrings.GetString(-1585230144) + ex.Message + ResourceStrings.GetString(-1585230115));
        }

        if (isShared)
        {
            try
            {
                // For shared items the calendar text comes from attachment part 1 parsed as MIME.
                // Any failure here is logged and falls through to the plain item text.
                var mimeObject = MimeUtils.GetMimeObject(GetAttachmentBytes(1));
                calendarText = MimeUtils.GetAppointmentContent(mimeObject);
                if (string.IsNullOrEmpty(calendarText))
                {
                    throw new ZimbraExporterException(ResourceStrings.GetString(-1585230583));
                }
                _logger.Trace(ResourceStrings.GetString(-1585230521), Environment.NewLine, calendarText);
                attachments = MimeUtils.GetAttachments(mimeObject);
            }
            catch (System.Exception ex)
            {
                _logger.Warn(ResourceStrings.GetString(-1585230475), _messageId, ex.Message);
            }
        }

        if (string.IsNullOrEmpty(calendarText))
        {
            try
            {
                // Fallback source. Unlike the share lookup, a failure here is rethrown.
                calendarText = GetItemText(null);
                _logger.Trace(ResourceStrings.GetString(-1585230521), Environment.NewLine, calendarText);
            }
            catch (System.Exception ex)
            {
                _logger.Warn(ResourceStrings.GetString(-1585230298), _messageId, ex.Message);
                throw;
            }
        }
        if (string.IsNullOrEmpty(calendarText))
        {
            // Neither source produced text, so the item cannot be exported.
            throw new ZimbraExporterException(ResourceStrings.GetString(-1585230339));
        }
        return SplitEvents(calendarText);
    }

    /// <summary>
    /// Each parsed event becomes a ZimbraItem copying CurrentItem's metadata, with the Id suffixed
    /// by the separator and a counter starting at 1. For id "257" and two events, the ids are "257"
    /// + separator + "1" and "257" + separator + "2". No events gives an empty list, and Prepare
    /// then returns true without applying any event.
    /// </summary>
    private List<ZimbraItem> SplitEvents(string content)
    {
        var iCalParser = new ICalParser();
        var items = new List<ZimbraItem>();
        var events = iCalParser.ParseICalEvents(content);
        var idSuffix = string.Empty;
        var eventNumber = 1;
        foreach (var iCalEvent in events)
        {
            var arg = ResourceStrings.GetString(-1585230811);
            idSuffix = arg + eventNumber++;
            items.Add(new ZimbraItem
            {
                Date = CurrentItem.Date,
                Id = CurrentItem.Id + idSuffix,
                IsRead = CurrentItem.IsRead,
                MessageType = CurrentItem.MessageType,
                Subject = CurrentItem.Subject,
                Tags = CurrentItem.Tags,
                Uid = CurrentItem.Uid,
                Content = iCalEvent.Content
            });
        }
        return items;
    }

    bool IItemExportTask.Accepts(string messageId)
    {
        return base.ItemHasBeenProcessed(messageId);
    }

    bool IItemExportTask.Execute(IUserStatistics userStatistics, bool updateIfExists, IDbAccess dbClient)
    {
        return base.Save(userStatistics, updateIfExists, dbClient);
    }

    string IItemExportTask.GetDescription()
    {
        return base.GetItemDetails();
    }

    long IItemExportTask.OriginalSize => base.OriginalSize;
    string IItemExportTask.MessageId => base.MessageId;
}
