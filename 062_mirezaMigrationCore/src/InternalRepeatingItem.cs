/*
 * Holds one calendar-style entry (title, times, time-zone ids, recurrence rule, reminder,
 * free/busy state, modified instances, attachments and categories) as field-backed properties on
 * top of InternalBase. Most members only store and return a value. The exceptions are FromAddress,
 * which lower-cases what it is given, HasAttachments, which is computed from the attachment list,
 * and Load, which passes this object and an id to the inherited _dbAccess so it can fill the
 * fields in. Truncate is a static helper that drops the sub-second part of a DateTime.
 */
using System;
using System.Collections.Generic;
using mireza.Common;
using NLog;

namespace mireza.Migration.Core
{
    public class InternalRepeatingItem : InternalBase
    {
        private string _fromAddress = string.Empty;
        private string _title = string.Empty;
        private string _recurranceRule = string.Empty;
        private bool _isRecurrenceException;
        private int _reminderTime;
        private string _location = string.Empty;
        /// <summary>
        /// Both dates start at DateTimeUtility.EpochTime rather than default(DateTime), so an unset
        /// start or end reads as that value and not as DateTime.MinValue.
        /// </summary>
        private DateTime _startDate = DateTimeUtility.EpochTime;
        private DateTime _endDate = DateTimeUtility.EpochTime;
        private string _allDayStartDateString = string.Empty;
        private string _allDayEndDateString = string.Empty;
        private string _commonId = string.Empty;
        private bool _allDay;
        private bool _private;
        private bool _accepted;
        private bool _showBusy;
        private bool _reminder;
        private FreeBusyType _freeBusyType;
        private bool _isOwner;
        private string _tzId = string.Empty;
        private string _endTzId = string.Empty;
        private string _windowsTzId = string.Empty;
        private int _messageSize;
        private string _calendarName = string.Empty;
        private Priority _priority = Priority.None;
        private string _textContent = string.Empty;
        private string _htmlContent = string.Empty;
        /// <summary>
        /// Starts at -1 rather than 0, so a sequence that was never assigned can be told apart from
        /// an explicit 0.
        /// </summary>
        private int _sequence = -1;
        /// <summary>
        /// The three lists start empty, but their public setters accept any value, including null.
        /// Code reading them cannot assume a non-null list; HasAttachments checks for this.
        /// </summary>
        private List<ModifiedInstance> _modifiedInstances = new List<ModifiedInstance>();
        private List<ItemAttachment> _attachments = new List<ItemAttachment>();
        private List<ColoredCategory> _categories = new List<ColoredCategory>();
        private bool _isAttachment;

        /// <summary>
        /// Only forwards the configuration and user id to InternalBase, with null as the third
        /// argument. Every field keeps the default set in its declaration.
        /// </summary>
        public InternalRepeatingItem(Configuration configuration, string userId) : base (configuration, userId, null)
        {
        }

        public string Title { get { return _title; } set { _title = value; } }

        [LongText(true)]
        public string RecurranceRule { get { return _recurranceRule; } set { _recurranceRule = value; } }

        public bool IsRecurrenceException { get { return _isRecurrenceException; } set { _isRecurrenceException = value; } }

        public int ReminderTime { get { return _reminderTime; } set { _reminderTime = value; } }

        public string FromAddress
        {
            get { return _fromAddress; }
            // Normalises on write, so the getter returns the lower-cased form and not the original
            // text.
            set
            {
                _fromAddress = value;
                // Null and empty values are stored as given, because calling ToLower on null would
                // throw.
                if (!string.IsNullOrEmpty(_fromAddress))
                {
                    // Invariant culture makes the result the same on any machine: "ABC" always
                    // becomes "abc", whatever the current culture's casing rules are.
                    _fromAddress = _fromAddress.ToLower(System.Globalization.CultureInfo.InvariantCulture);
                }
            }
        }

        public string Location { get { return _location; } set { _location = value; } }

        public DateTime StartDate { get { return _startDate; } set { _startDate = value; } }

        public DateTime EndDate { get { return _endDate; } set { _endDate = value; } }
        
        public string AllDayStartDateString { get { return _allDayStartDateString; } set { _allDayStartDateString = value; } }

        public string AllDayEndDateString { get { return _allDayEndDateString; } set { _allDayEndDateString = value; } }

        [LongText(true)]
        public string CommonId { get { return _commonId; } set { _commonId = value; } }

        public bool AllDay { get { return _allDay; } set { _allDay = value; } }

        public bool Private { get { return _private; } set { _private = value; } }

        public bool Accepted { get { return _accepted; } set { _accepted = value; } }

        public bool ShowBusy { get { return _showBusy; } set { _showBusy = value; } }

        public bool Reminder { get { return _reminder; } set { _reminder = value; } }

        public FreeBusyType FreeBusyType { get { return _freeBusyType; } set { _freeBusyType = value; } }

        public bool IsOwner { get { return _isOwner; } set { _isOwner = value; } }

        public string TzId { get { return _tzId; } set { _tzId = value; } }

        public string EndTzId { get { return _endTzId; } set { _endTzId = value; } }

        public string WindowsTzId { get { return _windowsTzId; } set { _windowsTzId = value; } }

        public int MessageSize { get { return _messageSize; } set { _messageSize = value; } }

        public string CalendarName { get { return _calendarName; } set { _calendarName = value; } }

        public Priority Priority { get { return _priority; } set { _priority = value; } }

        [LongText(true)]
        public string TextContent { get { return _textContent; } set { _textContent = value; } }

        [LongText(true)]
        public string HtmlContent { get { return _htmlContent; } set { _htmlContent = value; } }

        public int Sequence { get { return _sequence; } set { _sequence = value; } }

        public List<ModifiedInstance> ModifiedInstances { get { return _modifiedInstances; } set { _modifiedInstances = value; } }

        [SerializeAs(SerializeAsType.Json)]
        public List<ItemAttachment> Attachments { get { return _attachments; } set { _attachments = value; } }

        public List<ColoredCategory> Categories { get { return _categories; } set { _categories = value; } }

        /// <summary>
        /// Returns whatever the accessor's Load reports. The accessor is used as it is and is not
        /// created first, unlike InternalSharePointCache.Load.
        /// </summary>
        public override bool Load(string id)
        {
            return _dbAccess.Load(this, id);
        }

        public bool IsAttachment { get { return _isAttachment; } set { _isAttachment = value; } }

        [NotPersistable]
        public bool HasAttachments
        {
            // Is false both when the list is null and when it is empty; it is true only when at
            // least one attachment is present.
            get { return Attachments != null && Attachments.Count > 0; }
        }

        public static DateTime Truncate(DateTime dateTime)
        {
            // Subtracts the remainder of the ticks within the current second. For example,
            // 10:15:30.7 has a remainder of 7,000,000 ticks, so the result is 10:15:30.000.
            // AddTicks keeps the DateTimeKind unchanged.
            return dateTime.AddTicks(-(dateTime.Ticks % TimeSpan.TicksPerSecond));
        }
    }
}
