/*
 * Describes one history point: an id, a text timestamp, current and average export, import and
 * throughput figures, and total sizes exported and imported.
 */
using System;
using System.Web;

namespace PoweredBy.Web.Models.Statistics
{
    public class MigrationProcessHistoryItemModel
    {
        public MigrationProcessHistoryItemModel() { }

        public int Id { get; set; }
        /// <summary>
        /// Because this property is a string, its name hides System.DateTime inside this class.
        /// </summary>
        public string DateTime { get; set; }

        public long CurrentUsers { get; set; }
        public double CurrentExport { get; set; }
        public double CurrentImport { get; set; }
        public long CurrentThroughput { get; set; }

        public double AverageExport { get; set; }
        public double AverageImport { get; set; }
        public long AverageThroughput { get; set; }

        public long TotalSizeExported { get; set; }
        public long TotalSizeImported { get; set; }
    }
}
