/*
 * Identifies a configuration and, by string id, one migration item for a report.
 */
using System;
using System.Web;

namespace PoweredBy.Web.Models.Progress
{
    public class GenerateReportModel
    {
        [ConfigBinding(ColumnRole.Binary)]
        public Guid ConfigurationId { get; set; }

        public string MigrationItemId { get; set; }
    }
}
