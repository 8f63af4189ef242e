/*
 * Holds one user's import and export throughput states, a message for each, the update time and
 * tooltip text, as plain properties.
 */
namespace PoweredBy.Web.Models.Statistics
{
    using mireza.Migration.Core;
    using System;

    public class UserAPIStatisticsModel
    {
        public APIThroughputState ImportState { get; set; }

        public APIThroughputState ExportState { get; set; }

        public string ImportMessage { get; set; }

        public string ExportMessage { get; set; }

        public string UserId { get; set; }

        public DateTime UpdatedAt { get; set; }

        public string TooltipText { get; set; }
    }
}
