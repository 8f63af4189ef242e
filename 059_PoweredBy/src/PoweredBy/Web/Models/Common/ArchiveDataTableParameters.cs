/*
 * Carries the shared table paging, search and sort fields plus a configuration and project
 * identifier.
 */
using System;

namespace PoweredBy.Web.Models.Common
{
    public class ArchiveDataTableParameters : BaseDataTableParameters
    {
        [ConfigBinding(ColumnRole.Configuration)]
        public Guid ConfigurationId { get; set; }

        public Guid ProjectId { get; set; }
    }
}
