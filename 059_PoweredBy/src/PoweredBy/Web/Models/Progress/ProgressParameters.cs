/*
 * Identifies a configuration and an archive through ConfigBinding roles; start parameters extend
 * it.
 */
using System;
using System.Web;

namespace PoweredBy.Web.Models.Progress
{
    public class ProgressParameters
    {
        [ConfigBinding(ColumnRole.Binary)]
        public Guid ConfigurationId { get; set; }

        [ConfigBinding(ColumnRole.ArchiveId)]
        public int ArchiveId { get; set; }
    }
}
