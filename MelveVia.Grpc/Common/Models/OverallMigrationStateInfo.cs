using System;
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models
{
    /// <summary>
    /// A migration (project configuration) changed its overall state.
    /// </summary>
    public class OverallMigrationStateInfo
    {
        public Guid CustomerId { get; set; }
        public Guid UserId { get; set; }
        public Guid ConfigurationId { get; set; }
        public string MigrationId { get; set; }
        public MigrationProcessState State { get; set; }
    }
}
