/*
 * Names a project and a batch, with the project's Guid.
 */
using System;

namespace PoweredBy.Web.Models.Archive
{
    public class BatchArchiveInfoModel
    {
        public string ProjectName { get; set; }

        public string BatchName { get; set; }

        public Guid ProjectId { get; set; }
    }
}
