/*
 * Plain data for one scanned task: subject, dates, owner and status flags, all held in simple
 * properties without validation.
 */
using System;

namespace mireza.Migration.Core.EnvironmentScan.MailScan.Tasks
{
    public class TaskScanItem
    {
        private string subject;
        /// <summary>
        /// These dates are non-nullable, so a task without a start or due date reads as
        /// DateTime.MinValue.
        /// </summary>
        private DateTime startDate;
        private DateTime dueDate;
        private string owner;
        /// <summary>
        /// HasAttachments, IsComplete and IsRecurring are the flags that TaskStatsAggregator.Append
        /// counts into each user's stats.
        /// </summary>
        private bool hasAttachments;
        private bool isImportant;
        private bool isComplete;
        private bool isRecurring;

        /// <summary>
        /// Every field keeps its default (null, false or DateTime.MinValue) until its property is
        /// set.
        /// </summary>
        public TaskScanItem()
        {
        }

        public string Subject
        {
            get { return subject; }
            set { subject = value; }
        }

        public DateTime StartDate
        {
            get { return startDate; }
            set { startDate = value; }
        }

        public DateTime DueDate
        {
            get { return dueDate; }
            set { dueDate = value; }
        }

        public string Owner
        {
            get { return owner; }
            set { owner = value; }
        }

        public bool HasAttachments
        {
            get { return hasAttachments; }
            set { hasAttachments = value; }
        }

        public bool IsImportant
        {
            get { return isImportant; }
            set { isImportant = value; }
        }

        public bool IsComplete
        {
            get { return isComplete; }
            set { isComplete = value; }
        }

        public bool IsRecurring
        {
            get { return isRecurring; }
            set { isRecurring = value; }
        }
    }
}
