/*
 * Describes one archive run: start and completion times as strings alongside nullable dates,
 * source and destination, an in-progress flag and an editable label.
 */
using System;

namespace PoweredBy.Web.Models.Archive
{
    public class ArchiveModel
    {
        public int Id { get; set; }

        public string StartTime { get; set; }

        public string CompletedTime { get; set; }

        public DateTime? StartDate { get; set; }

        public DateTime? CompletedDate { get; set; }

        public string Source { get; set; }

        public string Destination { get; set; }

        public bool InProgress { get; set; }

        public string EditableLabel { get; set; }
    }
}
