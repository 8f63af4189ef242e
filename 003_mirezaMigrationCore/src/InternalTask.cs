/*
 * Carries a task's fields between export and import, on top of the recurrence and attachment
 * support it inherits. Every field has a starting value: strings are empty, lists are empty, enums
 * are None, and dates are DateTimeUtility.EpochTime. A freshly built task can therefore be read
 * without null checks on those members. Children holds subtasks as InternalTask objects and is the
 * one property marked NotPersistable. ParentId is a separate string property. Nothing ties
 * Completed, Status, PercentageComplete and CompletedDate together, so each one must be set on its
 * own.
 */
using System;
using System.Collections.Generic;
using mireza.Common;

namespace mireza.Migration.Core
{
    public class InternalTask : InternalRepeatingItem, IRepeatingItem, IHasAttachments
    {
        /// <summary>
        /// No setter here updates any other field, so setting Completed does not change Status or
        /// CompletedDate.
        /// </summary>
        private bool _completed;
        private TaskStatus _status;
        private bool _slidingReccurence;
        private int _totalWork;
        private bool _isTeamTask;
        private int _actualWork;
        /// <summary>
        /// Stored exactly as given, with no range check.
        /// </summary>
        private double _percentComplete;
        private string _etag = string.Empty;
        /// <summary>
        /// An unassigned date reads as EpochTime rather than DateTime.MinValue. Code that needs to
        /// detect a date that was never set must compare against EpochTime.
        /// </summary>
        private DateTime _reminderDate = DateTimeUtility.EpochTime;
        private DateTime _completedDate = DateTimeUtility.EpochTime;
        private DateTime _updatedDate = DateTimeUtility.EpochTime;
        private string _parentId = string.Empty;
        private string _billingInformation = string.Empty;
        private string _comment = string.Empty;
        /// <summary>
        /// These lists start empty per instance, but the setters accept null and store it as given.
        /// </summary>
        private List<string> _companies = new List<string>();
        private List<string> _contacts = new List<string>();
        /// <summary>
        /// Importance, Priority and Sensitivity all start at None until a value is assigned.
        /// </summary>
        private Importance _importance = Importance.None;
        private string _mileage = String.Empty;
        
        private Priority _priority = Priority.None;
        private Sensitivity _sensitivity = Sensitivity.None;
        private string _position = String.Empty;

        /// <summary>
        /// The constructor sets SlidingRecurrence to false, which is the same value the field
        /// already starts with.
        /// </summary>
        public InternalTask(Configuration configuration, String userId) : base(configuration, userId)
        {
            SlidingRecurrence = false;
        }
        
        [NotPersistable]
        public List<InternalTask> Children { get; set; } = new List<InternalTask>();

        public bool SlidingRecurrence
        {
            get { return _slidingReccurence; }
            set { _slidingReccurence = value; }
        }

        public String Position
        {
            get { return _position; }
            set { _position = value; }
        }

        public int TotalWork
        {
            get { return _totalWork; }
            set { _totalWork = value; }
        }

        public Sensitivity Sensitivity
        {
            get { return _sensitivity; }
            set { _sensitivity = value; }
        }

        public Priority Priority
        {
            get { return _priority; }
            set { _priority = value; }
        }

        public String Mileage
        {
            get { return _mileage; }
            set { _mileage = value; }
        }

        public bool IsTeamTask
        {
            get { return _isTeamTask; }
            set { _isTeamTask = value; }
        }

        public Importance Importance
        {
            get { return _importance; }
            set { _importance = value; }
        }

        public List<string> Contacts
        {
            get { return _contacts; }
            set { _contacts = value; }
        }

        public List<string> Companies
        {
            get
            {
                return _companies;
            }
            set { _companies = value; }
        }


        public String Comment
        {
            get
            {
                return _comment;
            }
            set { _comment = value; }
        }


        public String BillingInformation
        {
            get
            {
                return _billingInformation;
            }
            set { _billingInformation = value; }
        }

        public int ActualWork
        {
            get { return _actualWork; }
            set { _actualWork = value; }
        }

        public double PercentageComplete
        {
            get { return _percentComplete; }
            set { _percentComplete = value; }
        }

        public TaskStatus Status
        {
            get { return _status; }
            set { _status = value; }
        }

        public bool Completed
        {
            get { return _completed; }
            set { _completed = value; }
        }

        public DateTime CompletedDate
        {
            get { return _completedDate; }
            set { _completedDate = value; }
        }

        public DateTime UpdatedDate
        {
            get { return _updatedDate; }
            set { _updatedDate = value; }
        }

        /// <summary>
        /// Starts as an empty string. It is independent of Children, and neither property updates
        /// the other.
        /// </summary>
        public String ParentId
        {
            get
            {
                return _parentId;
            }
            set
            {
                _parentId = value;
            }
        }

        public DateTime ReminderDate
        {
            get { return _reminderDate; }
            set { _reminderDate = value; }
        }

        /// <summary>
        /// Starts empty, so a task whose Etag was never assigned reads as "".
        /// </summary>
        public String Etag
        {
            get { return _etag; }
            set { _etag = value; }
        }

        public void AddCc(string cc)
        {
            
        }

        public void AddTo(string to)
        {
            
        }
        
    }
}
