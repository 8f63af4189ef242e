/*
 * Holds history items plus maximum values for average export, import and throughput; these
 * maximums are set by the caller and are not computed from Items here.
 */
using System.Collections.Generic;
using System.Web;

namespace PoweredBy.Web.Models.Statistics
{
    public class MigrationProcessHistoryModel
    {
        public MigrationProcessHistoryModel() { }
        public List<MigrationProcessHistoryItemModel> Items { get; set; }
        public double AverageExportMax { get; set; }
        public double AverageImportMax { get; set; }
        public long AverageThroughputMax { get; set; }
    }
}
