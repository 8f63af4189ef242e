/*
 * Declares the fields shared by scheduled and task-like items: start, end and completion dates,
 * and all-day, privacy, reminder and busy flags. It also holds a recurrence rule as text, two
 * time-zone ids, title, location, text and HTML content, a completion percentage and a TaskStatus.
 * AddTo and AddCc each take one address string per call.
 */
using System;

namespace mireza.Migration.Core
{
    public interface IRepeatingItem
    {
        DateTime EndDate { get; set; }

        DateTime StartDate { get; set; }

        DateTime CompletedDate { get; set; }

        bool AllDay { get; set; }

        bool Private { get; set; }

        bool IsRecurrenceException { get; set; }

        bool Accepted { get; set; }

        bool IsOwner { get; set; }

        bool ShowBusy { get; set; }

        bool Reminder { get; set; }

        int ReminderTime { get; set; }

        int Sequence { get; set; }

        FreeBusyType FreeBusyType { get; set; }

        string RecurranceRule { get; set; }

        string TzId { get; set; }

        /// <summary>
        /// TzId and WindowsTzId are separate strings; the interface does not keep them in step.
        /// </summary>
        string WindowsTzId { get; set; }

        string Title { get; set; }

        string Location { get; set; }

        string CommonId { get; set; }

        string TextContent { get; set; }

        string HtmlContent { get; set; }

        string FromAddress { get; set; }

        double PercentageComplete { get; set; }

        TaskStatus Status { get; set; }

        void AddTo(string to);

        void AddCc(string cc);
    }
}
