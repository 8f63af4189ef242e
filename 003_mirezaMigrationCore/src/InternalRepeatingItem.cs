/*
 * Holds one recurring calendar item: title, sender address, location, start and end times with
 * their time zones, recurrence rule, modified instances, attachments, categories, reminder
 * settings and several flags. Both dates start at DateTimeUtility.EpochTime. They are read back
 * truncated to whole seconds, while the fields keep the exact value that was set. FromAddress is
 * lowercased with the invariant culture when written. Load reads through the existing accessor
 * using the id it is given.
 */
using System;
using System.Collections.Generic;
using mireza.Common;
using mireza.Miscellaneous;

namespace mireza.Migration.Core
{
  public class InternalRepeatingItem : InternalBase
  {
    private string _htmlContent=string.Empty;
    private string _textContent=string.Empty;
    private string _title=string.Empty, _from=string.Empty, _location=string.Empty;
    /// <summary>
    /// Starts at DateTimeUtility.EpochTime rather than DateTime.MinValue, so an unset date reads as
    /// that epoch.
    /// </summary>
    private DateTime _startDate = DateTimeUtility.EpochTime, _EndDate = DateTimeUtility.EpochTime;
    private string _commonId=string.Empty;
    private bool _allDay, _private, _accepted, _showbusy, _reminder;
    private FreeBusyType _freeBusyType;
    /// <summary>
    /// Three separate zone ids are kept: TzId, EndTzId for the end time, and WindowsTzId. All start
    /// empty.
    /// </summary>
    private string _tzID=string.Empty, _endtzID=string.Empty, _winTzID=string.Empty;
    private bool _isOwner;
    private string _recurranceRule=string.Empty;
    private string _calendarName=string.Empty;
    /// <summary>
    /// Starts at -1 until a sequence is assigned.
    /// </summary>
    private int _sequence=-1;
    private bool _receipientIsAttendee;
    private int _messageSize, _reminderTime;
    /// <summary>
    /// Starts at Priority.None rather than the enum's default value.
    /// </summary>
    private Priority _priority=Priority.None;
    private List<ItemAttachment> _attachments = new List<ItemAttachment>();
    /// <summary>
    /// Modified instances, attachments and categories each start as an empty list, but their
    /// setters accept null.
    /// </summary>
    private List<ModifiedInstance> _modifiedInstances = new List<ModifiedInstance>();
    private List<ColoredCategory> _categories = new List<ColoredCategory>();
    private bool _isException;
    private bool _isAttachment;

    public InternalRepeatingItem(Configuration configuration, string userId) : base(configuration, userId)
    {
    }

    public string Title { get { return _title; } set { _title = value; } }
    [LongText(true)]
    public string RecurranceRule { get { return _recurranceRule; } set { _recurranceRule = value; } }

    public bool IsRecurrenceException { get { return _isException; } set { _isException = value; } }
    /// <summary>
    /// S how many minutes before the start time of the event is the user supposed to be reminded of an upcoming event
    /// </summary>
    public int ReminderTime { get { return _reminderTime; } set { _reminderTime = value; } }

    public string FromAddress
    {
      get { return _from; }
      // Stores the value lowercased with the invariant culture, so "ABC" becomes "abc" regardless
      // of machine locale. Null and empty values are stored as given.
      set
      {
        _from = value;
        if (!string.IsNullOrEmpty(_from))
          _from = _from.ToLower(System.Globalization.CultureInfo.InvariantCulture);
      }
    }

    public string Location { get { return _location; } set { _location = value; } }

    /// <summary>
    /// The getter truncates, so a start set to 12:00:00.750 reads back as 12:00:00, while
    /// _startDate still holds the 750 ms.
    /// </summary>
    public DateTime StartDate { get { return Truncate(_startDate); } set { _startDate = value; } }

    /// <summary>
    /// Truncated on read in the same way as StartDate.
    /// </summary>
    public DateTime EndDate { get { return Truncate(_EndDate); } set { _EndDate = value; } }

    [LongText(true)]
    public string CommonId { get { return _commonId; } set { _commonId = value; } }

    public bool AllDay { get { return _allDay; } set { _allDay = value; } }

    public bool Private { get { return _private; } set { _private = value; } }

    public bool Accepted { get { return _accepted; } set { _accepted = value; } }

    public bool ShowBusy { get { return _showbusy; } set { _showbusy = value; } }

    public bool Reminder { get { return _reminder; } set { _reminder = value; } }

    public FreeBusyType FreeBusyType { get { return _freeBusyType; } set { _freeBusyType = value; } }

    public bool IsOwner { get { return _isOwner; } set { _isOwner = value; } }

    public string TzId { get { return _tzID; } set { _tzID = value; } }


    public string EndTzId
    {
      get { return _endtzID; }
      set { _endtzID = value; }
    }


    public string WindowsTzId
    {
      get { return _winTzID; }
      set { _winTzID = value; }
    }

    public int MessageSize { get { return _messageSize; } set { _messageSize = value; } }

    public string CalendarName { get { return _calendarName; } set { _calendarName = value; } }
    public Priority Priority { get { return _priority; } set { _priority = value; } }
    [LongText(true)]
    public string TextContent { get { return _textContent; } set { _textContent = value; } }
    [LongText(true)]
    public string HtmlContent { get { return _htmlContent; } set { _htmlContent = value; } }

    public int Sequence
    {
      get { return _sequence; }
      set { _sequence = value; }
    }

    public List<ModifiedInstance> ModifiedInstances
    {
      get { return _modifiedInstances; }
      set { _modifiedInstances = value; }
    }

    public List<ItemAttachment> Attachments { get { return _attachments; } set { _attachments = value; } }

    public List<ColoredCategory> Categories { get { return _categories; } set { _categories = value; } }

    public override bool Load(string id)
    {
      // Loads through the existing _dbAccess with the given id, without creating an accessor
      // first.
      return _dbAccess.Load(this, id);
    }

    public bool IsAttachment
    {
      get { return _isAttachment; }
      set { _isAttachment = value;}
    }

    [NotPersistable]
    public bool HasAttachments => Attachments != null && Attachments.Count > 0;

    /// <summary>
    /// Removes the ticks past the last whole second. At 10,000,000 ticks per second, a time 0.75 s
    /// past a second has 7,500,000 ticks removed. AddTicks keeps the value's DateTimeKind.
    /// </summary>
    public static DateTime Truncate(DateTime dateTime)
    {
      return dateTime.AddTicks(-(dateTime.Ticks % TimeSpan.TicksPerSecond));
    }
  }
}
