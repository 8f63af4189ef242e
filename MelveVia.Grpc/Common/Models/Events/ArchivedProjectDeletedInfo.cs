using System;
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models.Events
{
    /// <summary>
    /// An archived project was deleted.
    /// </summary>
    public class ArchivedProjectDeletedInfo
    {
        public Guid ProjectId { get; set; }
        public Guid CustomerId { get; set; }
        public Guid UserId { get; set; }
        public Guid ConfigurationId { get; set; }
    }
}
