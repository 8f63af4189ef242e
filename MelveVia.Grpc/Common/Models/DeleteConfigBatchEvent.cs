using System;
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models
{
    /// <summary>
    /// Deletes a batch configuration of a project.
    /// </summary>
    public class DeleteConfigBatchEvent
    {
        public Guid ConfigurationId { get; set; }
        public Guid CustomerId { get; set; }
        public Guid UserId { get; set; }
        public Guid ProjectId { get; set; }
        public int ArchiveId { get; set; }
    }
}
