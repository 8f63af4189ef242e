/*
 * Task item built on InternalRepeatingItem that carries scheduling, progress, billing,
 * categorisation and reminder data, along with a list of child tasks. The constructor sets
 * SlidingRecurrence to false. Most strings start empty, and the lists start as empty instances.
 * Date fields default to DateTimeUtility.EpochTime, so a date that was never set reads as that
 * epoch value instead of DateTime.MinValue. Nothing in this class keeps Completed, CompletedDate,
 * Status and PercentageComplete consistent with one another.
 */
using System;
using System.Collections.Generic;
using mireza.Common;

namespace mireza.Migration.Core
{
    public class InternalTask : InternalRepeatingItem, IRepeatingItem, IHasAttachments
    {
        public InternalTask(Configuration configuration, string userId) : base(configuration, userId)
        {
            // Runs after the base constructor, and writes through the property setter.
            this.SlidingRecurrence = false;
        }

        /// <summary>
        /// Marked NotPersistable, unlike the other task fields. It starts as an empty list and is
        /// linked to ParentId only by whatever code fills it.
        /// </summary>
        private List<InternalTask> children = new List<InternalTask>();
        [NotPersistable]
        public List<InternalTask> Children { get => this.children; set => this.children = value; }

        private bool slidingRecurrence = false;
        public bool SlidingRecurrence
        {
            get { return this.slidingRecurrence; }
            set { this.slidingRecurrence = value; }
        }

        private string position = string.Empty;
        public string Position
        {
            get { return this.position; }
            set { this.position = value; }
        }

        /// <summary>
        /// Starts at 0 and is never compared with ActualWork here.
        /// </summary>
        private int totalWork = 0;
        public int TotalWork
        {
            get { return this.totalWork; }
            set { this.totalWork = value; }
        }

        /// <summary>
        /// Defaults to Sensitivity.None, as Importance defaults to Importance.None below.
        /// </summary>
        private Sensitivity sensitivity = Sensitivity.None;
        public Sensitivity Sensitivity
        {
            get { return this.sensitivity; }
            set { this.sensitivity = value; }
        }

        private string mileage = string.Empty;
        public string Mileage
        {
            get { return this.mileage; }
            set { this.mileage = value; }
        }

        private bool isTeamTask = false;
        public bool IsTeamTask
        {
            get { return this.isTeamTask; }
            set { this.isTeamTask = value; }
        }

        private Importance importance = Importance.None;
        public Importance Importance
        {
            get { return this.importance; }
            set { this.importance = value; }
        }

        /// <summary>
        /// Both this list and Companies start empty, and their setters can replace them with null.
        /// </summary>
        private List<string> contacts = new List<string>();
        public List<string> Contacts
        {
            get { return this.contacts; }
            set { this.contacts = value; }
        }

        private List<string> companies = new List<string>();
        public List<string> Companies
        {
            get { return this.companies; }
            set { this.companies = value; }
        }

        private string comment = string.Empty;
        public string Comment
        {
            get { return this.comment; }
            set { this.comment = value; }
        }

        private string billingInformation = string.Empty;
        public string BillingInformation
        {
            get { return this.billingInformation; }
            set { this.billingInformation = value; }
        }

        private int actualWork = 0;
        public int ActualWork
        {
            get { return actualWork; }
            set { actualWork = value; }
        }

        /// <summary>
        /// A double that starts at 0. No range is enforced, so callers decide the scale.
        /// </summary>
        private double percentageComplete = 0;
        public double PercentageComplete
        {
            get { return percentageComplete; }
            set { percentageComplete = value; }
        }
       
        /// <summary>
        /// Has no initializer, so it starts at the TaskStatus member whose value is 0.
        /// </summary>
        private TaskStatus status;
        public TaskStatus Status
        {
            get { return status; }
            set { status = value; }
        }

        /// <summary>
        /// Independent of CompletedDate, so setting this flag leaves the date at EpochTime unless
        /// it is set separately.
        /// </summary>
        private bool completed;
        public bool Completed
        {
            get { return completed; }
            set { completed = value; }
        }

        /// <summary>
        /// The EpochTime default means "no completion date recorded", so check for it before
        /// treating the value as a real date.
        /// </summary>
        private DateTime completedDate = DateTimeUtility.EpochTime;
        public DateTime CompletedDate
        {
            get { return completedDate; }
            set { completedDate = value; }
        }

        private DateTime updatedDate = DateTimeUtility.EpochTime;
        public DateTime UpdatedDate
        {
            get { return updatedDate; }
            set { updatedDate = value; }
        }

        /// <summary>
        /// Defaults to an empty string rather than null.
        /// </summary>
        private string parentId = string.Empty;
        public string ParentId
        {
            get { return this.parentId; }
            set { this.parentId = value; }
        }

        /// <summary>
        /// Uses the same EpochTime default as the other dates, so an unset reminder reads as the
        /// epoch.
        /// </summary>
        private DateTime reminderDate = DateTimeUtility.EpochTime;
        public DateTime ReminderDate
        {
            get { return this.reminderDate; }
            set { this.reminderDate = value; }
        }

        private string etag = string.Empty;
        public string Etag { get => this.etag; set => this.etag = value; }

        public void AddCc(string cc)
        {

        }

        public void AddTo(string to)
        {

        }
    }
}
