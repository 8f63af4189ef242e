/*
 * Identifies an archive run by configuration Guid and integer archive id.
 */
using System;

namespace PoweredBy.Web.Models.Archive
{
    public class DownloadMigrationResultsParameters
    {
        public Guid ConfigurationId { get; set; }

        public int ArchiveId { get; set; }
    }
}
